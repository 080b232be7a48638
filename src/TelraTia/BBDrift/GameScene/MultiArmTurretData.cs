/*
 * Keeps one enable flag per turret firing component in the entity's bool data, keyed by a fixed
 * prefix plus index, and shows or hides each component from its flag.
 */
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class MultiArmTurretData : MonoBehaviour
    {
        private const string FIRING_COMPONENT_INDEX_PREFIX = "Enable_FiringComponent_At_Index_";

        [SerializeField]
        private Common.GameEntity m_Entity;
        [SerializeField]
        private BaseTurret m_Turret;

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset.
        /// </summary>
        private void Reset()
        {
            AddDataToEntity();
        }

        private void AddDataToEntity()
        {
            for (int i = 0; i != m_Turret.FiringComponents.Length; i++)
            {
                // Existing flags are kept; only missing indices get a default of true.
                if (!m_Entity.Data.m_BoolData.ContainsKey(FIRING_COMPONENT_INDEX_PREFIX + i))
                {
                    m_Entity.Data.m_BoolData.Add(FIRING_COMPONENT_INDEX_PREFIX + i, true);
                }
            }
        }

        public void ShowOrHideFiringComponents()
        {
            for (int i = 0; i != m_Turret.FiringComponents.Length; i++)
            {
                // Every index up to the current component count must already have a flag, as added
                // by AddDataToEntity.
                bool show = m_Entity.Data.m_BoolData[FIRING_COMPONENT_INDEX_PREFIX + i];

                m_Turret.FiringComponents[i].gameObject.SetActive(show);
            }
        }
    }
}
