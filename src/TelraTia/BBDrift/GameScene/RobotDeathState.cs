namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// The state of the robot when the car is dead.
    /// </summary>
    public class RobotDeathState : DeathState
    {
        // -- CONSTANTS --

        /// <summary>
        /// The name of the death animation.
        /// </summary>
        private const string DEATH_ANIMATION_NAME = "_Fall";

        // -- PROPERTIES --

        /// <summary>
        /// Property that gets the name of the animation corresponding to this state.
        /// </summary>
        protected override string AnimationName { get { return ((CarContext)CurrentContext).CurrentCharacterData.AnimationPrefix + DEATH_ANIMATION_NAME; } }

        /// <summary>
        /// Property that gets the wrap mode of this state.
        /// </summary>
        protected override UnityEngine.WrapMode StateWrapMode { get { return UnityEngine.WrapMode.Once; } }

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
            m_Animators[(int)eCarRendererPart.LEGS].transform.up = UnityEngine.Vector2.up;
        }

    }
}
