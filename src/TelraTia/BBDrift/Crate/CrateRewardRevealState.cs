/*
 * Shows the crate on screen and starts the state's base sequence and its smoke particles, then
 * shakes the camera after a delay. The state is done when the crate animation completes, and it
 * then leads to the idle state.
 */
using TelraTia.BBDrift.Utilities;
using TelraTia.BBDrift.Utilities.Cameras;
using UnityEngine;
using UnityEngine.UI;

namespace TelraTia.BBDrift.Crate
{
    public class CrateRewardRevealState : CrateRewardState
    {
        #region Inspector
        [Header("Camera Shake")]
        [SerializeField] private CameraShakeController m_CameraShake = null;
        /// <summary>
        /// Seconds after OnBegin before the shake starts, its strength and its length, all passed
        /// to CameraShakeController.Shake.
        /// </summary>
        [SerializeField] private float m_CameraShakeDelay = 0.2f;
        [SerializeField] private float m_CameraShakeIntensity = 1f;
        [SerializeField] private float m_CameraShakeTime = 0.1f;
        #endregion

        #region Private Vars
        private int m_DelayCallId = -1;
        #endregion

        public override string GetNextStateId()
        {
            return eCrateRewardStateId.IDLE_STATE;
        }

        public override void OnBegin()
        {
            // The crate is moved back on screen before the base OnBegin, which starts the state's
            // sequence.
            m_CrateRewardContext.ShowCrate(true);
            base.OnBegin();
            PlaySmokeParticles();

            m_DelayCallId = DelayCall.BySeconds(m_CameraShakeDelay, ShakeCamera);
        }

        public override void StopStateSequences()
        {
            base.StopStateSequences();
            // Cancels the pending shake, so skipping the reveal doesn't shake the camera in the
            // next state.
            DelayCallUtilities.SafeCancel(ref m_DelayCallId);
        }

        protected override void CrateAnimationComplete(string clipName)
        {
            base.CrateAnimationComplete(clipName);
            m_IsDone = true;
        }

        private void ShakeCamera()
        {
            m_CameraShake.Shake(m_CameraShakeIntensity, m_CameraShakeTime);
        }
    }
}
