/*
 * Marks a spot for the rammer: a trigger-type collidable holding two flags, pausing and falling
 * down a cliff. Saved entity data can override these flags, and other code reads them through
 * read-only properties. Its trigger-enter and destroy overrides are empty, so no base behaviour
 * runs for them.
 */
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    public class GameEntityRammerTrigger : GameEntityCollidable
    {
        private const string PAUSE_SAVE_KEY = "PAUSE";
        private const string CLIFF_ACTIVATION_KEY = "FALLS_DOWN_CLIFF";

        [Header("Rammer")]
        [SerializeField]
        protected bool m_Pause = false;
        [SerializeField]
        protected bool m_TriggersRammerFallingDownCliff = false;

        public bool Pause
        {
            get
            {
                return m_Pause;
            }
        }

        public bool TriggersRammerFallingDownCliff
        {
            get
            {
                return m_TriggersRammerFallingDownCliff;
            }
        }

        /// <summary>
        /// Base data loads first; each flag is replaced only when its key exists in the bool data,
        /// otherwise the serialized value stays.
        /// </summary>
        public override void LoadEntityData()
        {
            base.LoadEntityData();
            if (Data.m_BoolData.ContainsKey(PAUSE_SAVE_KEY))
            {
                m_Pause = Data.m_BoolData[PAUSE_SAVE_KEY];
            }
            if (Data.m_BoolData.ContainsKey(CLIFF_ACTIVATION_KEY))
            {
                m_TriggersRammerFallingDownCliff = Data.m_BoolData[CLIFF_ACTIVATION_KEY];
            }
        }

        public override CollisionMediator.eColliderType ColliderType()
        {
            return CollisionMediator.eColliderType.TRIGGER;
        }

        public override void DoTriggerEnter(ICollisionHandler other)
        {
        }

        public override void OnDestroyEntity(Vector2 velocity, Vector2 contactPoint)
        {
        }
    }
}
