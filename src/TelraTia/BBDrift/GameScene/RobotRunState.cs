namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// The state of the robot when he/she is running.
    /// </summary>
    public class RobotRunState : BaseCarState
    {
        // -- CONSTANTS --

        /// <summary>
        /// The name of the run animation.
        /// </summary>
        private const string ANIMATION_NAME = "_RunCycle";
        /// <summary>
        /// The prefix for backwards run.
        /// </summary>
        private const string RUN_BACK = "_RunCycleBack";
        /// <summary>
        /// The name of the taking damage animation.
        /// </summary>
        private const string TAKE_DAMAGE_ANIMATION_NAME = "_Damage";

        private const string FORWARD_STRAFE_LEFT_ANIMATION_NAME = "_StrafeLeft";
        private const string FORWARD_STRAFE_RIGHT_ANIMATION_NAME = "_StrafeRight";
        private const string BACKWARD_STRAFE_LEFT_ANIMATION_NAME = "_StrafeLeftBack";
        private const string BACKWARD_STRAFE_RIGHT_ANIMATION_NAME = "_StrafeRightBack";

        private const float BACKWARD_CROSSFADE = 0.1f;
        private const float ANIMATION_ENDED_CROSSFADE = 0.05f;
        private const float DIRECTION_CHANGE_TIME = 0.5f;

        // -- FIELDS --

        [UnityEngine.SerializeField]
        protected BaseFiringComponent m_FiringComponent;
        /// <summary>
        /// If true, the legs should be facing forwards.
        /// </summary>
        private bool m_IsForward;
        /// <summary>
        /// The timer used for direction changes.
        /// </summary>
        private float m_CurrentDirectionTime;

        // -- PROPERTIES --

        /// <summary>
        /// Property that gets the name of the animation corresponding to this state.
        /// </summary>
        protected override string AnimationName { get { return ((CarContext)CurrentContext).CurrentCharacterData.AnimationPrefix + ANIMATION_NAME; } }

        /// <summary>
        /// Property that gets the corresponding speed of the car to play the animation such that it matches perfectly.
        /// </summary>
        protected override float CorrespondingCarSpeedForAnimation { get { return ((CarContext)CurrentContext).CurrentCharacterData.m_RunAnimationSpeed; } }

        /// <summary>
        /// Property that returns true if the animations should scale with the context's car speed.
        /// </summary>
        protected override bool AnimationScalesWithSpeed { get { return true; } }

        /// <summary>
        /// Property that returns whether to show the legs during this state.
        /// </summary>
        protected override bool ShowLegs { get { return true; } }

        // -- METHODS --

        /// <summary>
        /// Called when the state begins.
        /// </summary>
        public override void OnBegin()
        {
            base.OnBegin();
            StartFiring();
        }

        /// <summary>
        /// Called when the state ends.
        /// </summary>
        public override void OnEnd()
        {
            base.OnEnd();
            EndFiring();
        }

        /// <summary>
        /// Starts the firing.
        /// </summary>
        public void StartFiring()
        {
            if(m_FiringComponent != null)
            {
                m_FiringComponent.CanFire = true;
            }
        }

        /// <summary>
        /// Stops the firing.
        /// </summary>
        public void EndFiring()
        {
            if(m_FiringComponent != null)
            {
                m_FiringComponent.CanFire = false;
            }
        }

        /// <summary>
        /// Plays the taking damage animation over the current animation on the top and bottom.
        /// </summary>
        public void TakeDamage()
        {
            // Play the damage animation above everything else
            for(int idx = 0; idx < m_Animators.Length; ++idx)
            {
                m_Animators[idx].Play(((CarContext)CurrentContext).CurrentCharacterData.AnimationPrefix + TAKE_DAMAGE_ANIMATION_NAME, null);
            }
        }

        /// <summary>
        /// Sets the direction of the legs given the velocity
        /// </summary>
        /// <param name="isForward"> If true, the legs should face forwards. </param>
        /// <param name="velocity"> The velocity the legs should align with. </param>
        public void SetLegsDirection(bool isForward, UnityEngine.Vector2 velocity)
        {
            m_CurrentDirectionTime += UnityEngine.Time.deltaTime;
            if(m_IsForward != isForward && m_CurrentDirectionTime >= DIRECTION_CHANGE_TIME)
            {
                m_CurrentDirectionTime = 0.0f;
                m_IsForward = isForward;
            }

            if (m_IsForward)
            {
                PlayStateAnimation(BACKWARD_CROSSFADE);
                ((CarContext)CurrentContext).LegsTransform.up = velocity;
            }
            else
            {
                RunBackwardAnimation();
                ((CarContext)CurrentContext).LegsTransform.up = -velocity;
            }

            // Set the speed of the current animation to match our current car speed
            for (int idx = 0; idx < m_Animators.Length; ++idx)
            {
                m_Animators[idx].Speed = AnimationSpeedRatio;
            }
        }


        /// <summary> 
        /// Called when an animation has completed playing.
        /// </summary>
        /// <param name="animationName"> The name of the animation. </param>
        protected override void AnimationEnded(string animationName)
        {
            base.AnimationEnded(animationName);

            string determiningAnimationName = $"{((CarContext)CurrentContext).CurrentCharacterData.AnimationPrefix}{RUN_BACK}";
            if(animationName != determiningAnimationName && animationName != AnimationName)
            {
                PlayStateAnimation(ANIMATION_ENDED_CROSSFADE);
            }
        }

        /// <summary>
        /// Plays the backwards run animation.
        /// </summary>
        private void RunBackwardAnimation()
        {
            string backwardsRun = ((CarContext)CurrentContext).CurrentCharacterData.AnimationPrefix + RUN_BACK;
            for (int idx = 0; idx < m_Animators.Length; ++idx)
            {
                if (m_Animators[idx].CurrentAnimation != backwardsRun)
                {
                    System.Collections.Hashtable parameters = new System.Collections.Hashtable();
                    parameters.Add(BudgeAnimations.BudgeAnimator.eAnimationParameters.WRAP_MODE, UnityEngine.WrapMode.Loop);
                    parameters.Add(BudgeAnimations.BudgeAnimator.eAnimationParameters.CROSSFADE, true);
                    parameters.Add(BudgeAnimations.BudgeAnimator.eAnimationParameters.CROSSFADE_DURATION, BACKWARD_CROSSFADE);
                    parameters.Add(BudgeAnimations.BudgeAnimator.eAnimationParameters.SPEED, AnimationSpeedRatio);
                    m_Animators[idx].Play(backwardsRun, parameters);
                }
            }
        }
    }
}
