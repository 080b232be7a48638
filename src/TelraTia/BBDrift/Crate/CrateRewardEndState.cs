/*
 * Ends the crate flow: when this state's crate animation finishes, it has the context commit the
 * reward totals and fire the completion callback.
 */
namespace TelraTia.BBDrift.Crate
{
    public class CrateRewardEndState : CrateRewardState
    {
        protected override void CrateAnimationComplete(string clipName)
        {
            base.CrateAnimationComplete(clipName);
            m_CrateRewardContext.CompleteSequence();
        }
    }
}
