namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// The state of the robot when he/she is turning back into a car.
    /// </summary>
    public class RobotToCarState : TransitionState
    {
        // -- CONSTANTS --

        /// <summary>
        /// The name of the animation.
        /// </summary>
        private const string ANIMATION_NAME = "_Transform_BottoCar";

        // -- PROPERTIES --

        /// <summary>
        /// Property that gets the name of the animation corresponding to this state.
        /// </summary>
        protected override string AnimationName { get { return ((CarContext)CurrentContext).CurrentCharacterData.AnimationPrefix + ANIMATION_NAME; } }

        /// <summary>
        /// Property that gets the wrap mode of this state.
        /// </summary>
        protected override UnityEngine.WrapMode StateWrapMode { get { return UnityEngine.WrapMode.Default; } }

        /// <summary>
        /// Property that gets the corresponding speed of the car to play the animation such that it matches perfectly.
        /// </summary>
        protected override float CorrespondingCarSpeedForAnimation { get { return ((CarContext)CurrentContext).CurrentCharacterData.m_RobotToCarSpeed; } }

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

            StartEngineSFX();
        }

        /// <summary>
        /// Starts the car engine start sound effect.
        /// </summary>
        private void StartEngineSFX()
        {
            // We should play the audio
            if(ShouldPlayAudio)
            {
                CarContext context = (CarContext)CurrentContext;
                AudioManager.Instance.PlaySFX(context.CurrentCharacterData.m_EngineStartSFX, false, context.CurrentCharacterData.m_EngineSFXStartDelay, 1.0f);
            }
            
        }
    }
}
