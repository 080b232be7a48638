using UnityEngine;

namespace TelraTia.BBDrift.Character
{
    /// <summary>
    /// The level-notch bar of one stat: the notches up to the level are lit, in the colour ramp of the character;
    /// the upgrade effect stands on the last lit notch, moved along the bar by <see cref="VFXOffsetFromNotch"/>.
    /// </summary>
    public class StatRow : MonoBehaviour
    {
        #region Variables

        [SerializeField]
        private CarUtilities.eStat m_StatType;

        [SerializeField]
        private GameObject[] m_LitNotches;

        [SerializeField]
        private MultiColorRampInitilizer m_ColorRamp;

        [SerializeField]
        private Transform m_UpgradeVFX;

        private int m_Level;
        private float m_VFXOffsetFromNotch;

        #endregion

        #region Properties

        public CarUtilities.eStat StatType
        {
            get { return m_StatType; }
        }

        public float VFXOffsetFromNotch
        {
            set
            {
                m_VFXOffsetFromNotch = value;
                PlaceUpgradeVFX();
            }
        }

        #endregion

        #region Public Methods

        public void SetCurrentLevel(int level, CarUtilities.eCars character)
        {
            m_Level = level;

            for (int i = 0; i < m_LitNotches.Length; i++)
            {
                m_LitNotches[i].SetActive(i < level);
            }

            if (m_ColorRamp != null)
            {
                m_ColorRamp.SetProfile(CarUtilities.CAR_TO_COLORAMP[character], true);
            }

            PlaceUpgradeVFX();
        }

        #endregion

        #region Private Methods

        private void PlaceUpgradeVFX()
        {
            if (m_UpgradeVFX != null && m_Level > 0 && m_Level <= m_LitNotches.Length)
            {
                m_UpgradeVFX.position = m_LitNotches[m_Level - 1].transform.position + Vector3.right * m_VFXOffsetFromNotch;
            }
        }

        #endregion
    }
}
