/*
 * Applies the color ramp profile chosen for a difficulty to a MultiColorRampInitilizer, using a
 * profile asset loaded from Resources.
 */
namespace TelraTia.BBDrift.Common
{
    using UnityEngine;
    using BudgeRenderUtils;

    public class ProgressionColorRamp : MonoBehaviour
    {
        private const string ProgressionRampPath = "DynamicConfigs/ProgressionColorRampProflie";
        /// <summary>
        /// Static cache, so one loaded asset is shared by every instance.
        /// </summary>
        private static ProgressionColorRampProfiles m_ColorRampProfiles;

        public static ProgressionColorRampProfiles m_StaticRampProfile
        {
            get
            {
                // If the load finds nothing the cache stays null and the load is retried on the
                // next access.
                if (m_ColorRampProfiles == null)
                {
                    m_ColorRampProfiles = Resources.Load<ProgressionColorRampProfiles>(ProgressionRampPath);
                }

                return m_ColorRampProfiles;
            }
        }

        [SerializeField]
        private MultiColorRampInitilizer m_MultiColorRampInitializer;

        public void ResetProgressionRamp()
        {
            m_MultiColorRampInitializer.SetProfile(string.Empty, false);
        }

        public void UpdateProgressionVisuals(int difficulty)
        {
            // Without an initializer the update is skipped entirely.
            if (m_MultiColorRampInitializer != null)
            {
                string rampProfile = m_StaticRampProfile.GetProfileForDifficulty(difficulty);

                m_MultiColorRampInitializer.SetProfile(rampProfile, false);
            }
        }
    }
}
