/*
 * A mission whose description fills the localized format with the localized filler alone, dropping
 * the objective count that the base description passes first.
 */
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.GameEvents;

namespace TelraTia.BBDrift
{
    public class EvolveBumblebee : BaseMission
    {
        public EvolveBumblebee(MissionData configData, int currentIndex, int currentTier, int bossIndex) : base(configData, currentIndex, currentTier, bossIndex) { }

        public override string Description
        {
            get
            {
                // Here the filler is argument {0}, so this mission's format string must refer to
                // {0}. A reference to {1} makes string.Format throw.
                return string.Format(LocalizationManager.Instance.GetLocalizedString(ConfigData.DescriptionFormat), LocalizationManager.Instance.GetLocalizedString(ConfigData.FillerKey));
            }
        }
    }
}
