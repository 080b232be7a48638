/*
 * Marks an area of terrain for the player car's tire tracks. When the player car leaves this
 * trigger, ChangeTerrain hands the car's tire tracks this entity's ID along with its settings.
 * Those settings are the track angle and velocity on/off thresholds, the colour, the enabled flag
 * and the sound clips. Entering does nothing.
 */
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    public class GameEntityTerrainTrigger : GameEntityCollidable
    {
        [Header("Terrain Trigger Data")]
        [SerializeField]
        private bool m_TireTrackEnabled = true;
        /// <summary>
        /// Angle and velocity each come as an on/off pair, by default with the on value above the
        /// off value (30 and 10, 0.7 and 0.3).
        /// </summary>
        [SerializeField]
        protected float m_TireTrackAngleOnThreshold = 30f;
        [SerializeField]
        protected float m_TireTrackAngleOffThreshold = 10f;
        [SerializeField]
        private float m_TireTrackVelocityOnThreshold = 0.7f;
        [SerializeField]
        private float m_TireTrackVelocityOffThreshold = 0.3f;
        [SerializeField]
        private Color m_TireTrackColor = GameScene.TireTracks.DEFAULT_COLOR;
        [SerializeField]
        private AudioClip[] m_TrackSFXs;
        [SerializeField]
        private AudioClip m_TrackSFXStart;
        [SerializeField]
        private AudioClip m_TrackSFXLoop;
        [SerializeField]
        private AudioClip m_TrackSFXEnd;

        public override CollisionMediator.eColliderType ColliderType()
        {
            return CollisionMediator.eColliderType.TRIGGER;
        }

        /// <summary>
        /// Left empty, so entering has no effect and no base enter handling runs.
        /// </summary>
        public override void DoTriggerEnter(ICollisionHandler other)
        {

        }

        public override void DoTriggerExit(ICollisionHandler other)
        {
            base.DoTriggerExit(other);

            // Only the player car triggers the change; other colliders get just the base exit
            // handling.
            if (other.ColliderType() == CollisionMediator.eColliderType.PLAYER_CAR)
            {
                PlayerCar.MovementController.TireTracks.ChangeTerrain(
                    ID,
                    m_TireTrackAngleOnThreshold,
                    m_TireTrackAngleOffThreshold,
                    m_TireTrackVelocityOnThreshold,
                    m_TireTrackVelocityOffThreshold,
                    m_TireTrackColor,
                    m_TireTrackEnabled,
                    m_TrackSFXs,
                    m_TrackSFXStart,
                    m_TrackSFXLoop,
                    m_TrackSFXEnd
                    );
            }
        }
    }
}
