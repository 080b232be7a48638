using UnityEngine;
using UnityEngine.Playables;

namespace TelraTia.BBDrift.Crate
{
    /// <summary>
    /// One step of the crate-opening sequence of a <see cref="CrateRewardContext"/>. On begin it plays its crate
    /// timeline (bound to the crate by the context); when the timeline has played to its end the step is done and the
    /// sequence goes on to the next step. Steps that end otherwise (the intro text, a tap, the reward icons) have no
    /// crate timeline that ends, or override <see cref="CrateAnimationComplete"/>.
    /// </summary>
    public abstract class CrateRewardState : State
    {
        #region Inspector
        [SerializeField] private string m_StateId = null;
        [SerializeField] private string m_NextStateId = null;
        [SerializeField] protected PlayableDirector m_CrateTimeline = null;
        [SerializeField] private ParticleSystem m_SmokeParticles = null;
        #endregion

        #region Private Vars
        protected CrateRewardContext m_CrateRewardContext;
        private bool m_IsPlayingCrateTimeline;
        #endregion

        #region Properties
        public PlayableDirector Timeline { get { return m_CrateTimeline; } }
        #endregion

        #region Unity Methods
        protected override void Awake()
        {
            base.Awake();

            StateId = m_StateId;
            m_CrateRewardContext = GetComponentInParent<CrateRewardContext>();
        }
        #endregion

        #region State Methods
        public override void OnBegin()
        {
            base.OnBegin();

            if (m_CrateTimeline != null)
            {
                m_CrateTimeline.time = 0;
                m_CrateTimeline.Play();
                m_IsPlayingCrateTimeline = true;
            }
        }

        public override void OnEnd()
        {
            base.OnEnd();

            m_IsPlayingCrateTimeline = false;
        }

        public override void LateUpdateState()
        {
            base.LateUpdateState();

            if (m_IsPlayingCrateTimeline && (m_CrateTimeline.state != PlayState.Playing || m_CrateTimeline.time >= m_CrateTimeline.duration))
            {
                m_IsPlayingCrateTimeline = false;
                CrateAnimationComplete(m_CrateTimeline.playableAsset != null ? m_CrateTimeline.playableAsset.name : string.Empty);
            }
        }

        public override string GetNextStateId()
        {
            return m_NextStateId;
        }
        #endregion

        #region Public/Protected Methods
        /// <summary>
        /// Stops the step's sequences at once (a tap skips the step).
        /// </summary>
        public virtual void StopStateSequences()
        {
            m_IsPlayingCrateTimeline = false;

            if (m_CrateTimeline != null)
            {
                m_CrateTimeline.Stop();
            }
        }

        /// <summary>
        /// Called once the step's crate timeline has played to its end: the step is done.
        /// </summary>
        protected virtual void CrateAnimationComplete(string clipName)
        {
            m_IsDone = true;
        }

        protected void PlaySmokeParticles()
        {
            if (m_SmokeParticles != null)
            {
                m_SmokeParticles.Play();
            }
        }
        #endregion
    }
}
