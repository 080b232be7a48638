/*
 * Shared base for states that run the currency icon sequences. It gives the spacing between icons
 * and the list of icons still animating.
 */
using System.Collections.Generic;
using TelraTia.BBDrift.Utilities;

namespace TelraTia.BBDrift.Crate
{
    public class CrateRewardIconSequenceState : CrateRewardState
    {
        /// <summary>
        /// Seconds between the starts of neighbouring icons, so three icons start at 0, 0.5 and 1.0
        /// seconds.
        /// </summary>
        protected const float SEQUENCE_DELAY = 0.5f;

        protected List<FreeCrateCurrencyRewardIcon> m_AnimatingIcons = new List<FreeCrateCurrencyRewardIcon>();
    }
}
