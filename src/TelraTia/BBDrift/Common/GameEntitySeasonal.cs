/*
 * Shows a seasonal collectible only while a seasonal world event runs. On each init it scans the
 * event's targets in order and takes the first name found in COIN_NAME_TO_SPRITE. It switches the
 * cached sprite to the mapped sprite name and reports that name as its ID. With no match, or no
 * seasonal event, the object is deactivated.
 */
using TelraTia.BBDrift.WorldWideEvents;
using System.Collections.Generic;

namespace TelraTia.BBDrift.Common
{
    public class GameEntitySeasonal : GameEntityCollidable
    {
        /// <summary>
        /// Keys are target names the event may list; values are sprite names passed to
        /// SwitchSprite.
        /// </summary>
        private readonly Dictionary<string, string> COIN_NAME_TO_SPRITE = new Dictionary<string, string>()
        {
            { "Snowflake",   "CadillacDamaged" },
            { "Gift",        "ConvertibleDamaged" },
            { "Champaign",   "CXRDamaged" },
            { "Pig",         "NarzalDamaged" },
            { "Flower",      "PickupDamaged" },
            { "Fish",        "Regal_Damaged" },
            { "Egg",         "SedanneDamaged" },
            { "Globe",       "StationWagonDamaged" },
            { "Sun",         "Cadillac" },
            { "Fireworks",   "Convertible" },
            { "Leaf",        "Pickup" },
            { "Pumpkin",     "Sedanne" },
        };

        protected AlriLix m_Sprite;
        protected string m_CurrentName;

        /// <summary>
        /// Falls back to the base ID whenever no seasonal name is set, including after an init that
        /// found no match.
        /// </summary>
        public override string ID
        {
            get
            {
                if (!string.IsNullOrEmpty(m_CurrentName))
                {
                    return m_CurrentName;
                }
                return base.ID;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Caches the first AlriLix under the pre-collision visuals; InternalInit switches its
            // sprite.
            m_Sprite = m_PreCollisionVisuals.GetComponentInChildren<AlriLix>();
        }

        protected override void InternalInit()
        {
            base.InternalInit();
            // Reset on each init so a reused object does not keep a previous event's name.
            m_CurrentName = string.Empty;
            if (EventManager.Instance.HasCurrentEvent && EventManager.Instance.CurrentEventType == EventManager.eEventType.SEASONAL)
            {
                string[] targets = EventManager.Instance.GetCurrentTargets();
                // Example: targets of Gift then Sun pick Gift, since the loop stops at the first
                // match.
                for (int i = 0; i < targets.Length; ++i)
                {
                    if (COIN_NAME_TO_SPRITE.ContainsKey(targets[i]))
                    {
                        m_CurrentName = targets[i];
                        m_Sprite.SwitchSprite(COIN_NAME_TO_SPRITE[m_CurrentName]);
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(m_CurrentName))
            {
                gameObject.SetActive(false);
            }
        }
    }
}
