/*
 * Transition from car to robot that plays the character's prefix plus _Transform_CartoBot with
 * default wrap. It keeps the legs visible and hands the base transition the character's
 * car-to-robot animation speed value.
 */
using TelraTia.BudgeAnimations;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class CarToRobotState : TransitionState
    {
        private const string ANIMATION_NAME = "_Transform_CartoBot";

        protected override string AnimationName
        {
            get
            {
                return ((CarContext)CurrentContext).CurrentCharacterData.AnimationPrefix + ANIMATION_NAME;
            }
        }

        protected override WrapMode StateWrapMode
        {
            get
            {
                return WrapMode.Default;
            }
        }

        protected override float CorrespondingCarSpeedForAnimation
        {
            get
            {
                // Per-character value, read from CharacterData each time it is requested.
                return ((CarContext)CurrentContext).CurrentCharacterData.m_CarToRobotAnimationSpeed;
            }
        }

        protected override bool ShowLegs
        {
            get
            {
                return true;
            }
        }
    }
}
