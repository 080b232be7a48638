namespace TelraTia.BBDrift.GameScene
{
    using UnityEngine;
    using TelraTia.BudgeAnimations;
    using TelraTia.BBDrift.GameScene.Health;
    using TelraTia.BBDrift.Common;

    /// <summary>
    /// A state that makes the car invulnerable and blocks pausing while its animation plays, then goes to the end state.
    /// </summary>
    public class TransitionState : BaseCarState
    {
        // -- FIELDS --

        [SerializeField] protected HealthComponent m_HealthComponent;
        [SerializeField] protected CarContext.eCarStates m_OnEndState;

        private PauseController m_PauseController;

        // -- METHODS --

        /// <summary>
        /// Called when the MonoBehaviour awakes.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if(!InGameServiceLocator.IsInstanceNull)
            {
                m_PauseController = InGameServiceLocator.Instance.GetService<PauseController>();
            }
        }

        /// <summary>
        /// Called when the state begins.
        /// </summary>
        public override void OnBegin()
        {
            base.OnBegin();

            // Make the car invulnerable
            if(m_HealthComponent != null)
            {
                m_HealthComponent.Invulnerable = true;
            }
            else
            {
                Debudge.LogWarning(CAR_STATE_TAG, "Health component reference missing!");
            }

            // We need to block pausing until we're done
            if(m_PauseController != null)
            {
                if(m_PauseController.IsPaused)
                {
                    m_PauseController.OnResume += BlockPausing;
                }
                else
                {
                    BlockPausing();
                }
            }
            else
            {
                Debudge.LogWarning(CAR_STATE_TAG, "Pause controller reference missing!");
            }
        }

        /// <summary>
        /// Called when the state ends.
        /// </summary>
        public override void OnEnd()
        {
            base.OnEnd();
            if(m_HealthComponent != null)
            {
                m_PlayerCar.RemoveInvulnerablity();
            }
            else
            {
                Debudge.LogWarning(CAR_STATE_TAG, "Health component reference missing!");
            }

            // Allow pausing again
            if(m_PauseController != null)
            {
                m_PauseController.CanPause = true;
                m_PauseController.OnResume -= BlockPausing;
            }
            else
            {
                Debudge.LogWarning(CAR_STATE_TAG, "Pause controller reference missing!");
            }
            
        }

        /// <summary>
        /// Call when transition between back and forth states to the robot.
        /// </summary>
        public virtual void GoToEndState()
        {
            CurrentContext.SetCurrentState(m_OnEndState.ToString());
        }

        /// <summary> 
        /// Called when an animation has completed playing.
        /// </summary>
        /// <param name="animationName"> The name of the animation. </param>
        protected override void AnimationEnded(string animationName)
        {
            base.AnimationEnded(animationName);
            if(animationName == AnimationName)
            {
                GoToEndState();
            }
        }

        protected void BlockPausing()
        {
            if(m_PauseController != null)
            {
                m_PauseController.CanPause = false;
                m_PauseController.OnResume -= BlockPausing;
            }
        }
    }
}
