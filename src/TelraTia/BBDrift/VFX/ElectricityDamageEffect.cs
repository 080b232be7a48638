using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.VFX
{
    /// <summary>
    /// Electric arcs over a damaged enemy: while enabled, the first <see cref="TargetActive"/> arcs run and the
    /// others stay off, so that more of them crackle as the enemy takes damage.
    /// </summary>
    public class ElectricityDamageEffect : MonoBehaviour
    {
        [SerializeField] private List<Electricity> m_Arcs = new List<Electricity>();

        private bool m_IsEnabled;
        private int m_TargetActive;

        /// <summary>
        /// The number of arcs that run while the effect is enabled.
        /// </summary>
        public int TargetActive
        {
            get { return m_TargetActive; }
            set
            {
                m_TargetActive = Mathf.Max(0, value);
                RefreshArcs();
            }
        }

        public void SetEnabled(bool enabled)
        {
            m_IsEnabled = enabled;
            RefreshArcs();
        }

        private void RefreshArcs()
        {
            for (int i = 0; i < m_Arcs.Count; ++i)
            {
                bool isActive = m_IsEnabled && i < m_TargetActive;

                m_Arcs[i].gameObject.SetActive(isActive);
                m_Arcs[i].SetEnabled(isActive);
            }
        }
    }
}
