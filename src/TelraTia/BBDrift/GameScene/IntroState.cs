using TelraTia.BudgeAnimations;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class IntroState : BaseCarState
    {
        private const string ANIMATION_NAME_START = "_RunCycle";
        private const string ANIMATION_NAME_TRANSITION = "_Transform_BottoCar";
        private const string ANIMATION_END_NAME = "_Idle";

        private const float INTRO_DISTANCE = 25.0f;

        private const float INTRO_END_RUN_SPEED = 10.0f;
        private const float INTRO_START_RUN_SPEED = 5.0f;

        private Transform m_CameraMover;

        private float m_endPosition;

        private bool m_HasReachedTheEnd;

        private float m_TravelledDistance;

        private string m_CurrentAnimation = ANIMATION_NAME_START;

        private float m_IntroDistance = INTRO_DISTANCE;

        protected override string AnimationName
        {
            get
            {
                // m_CurrentAnimation starts as the run cycle, so the intro plays the character
                // prefix plus _RunCycle.
                return ((CarContext)CurrentContext).CurrentCharacterData.AnimationPrefix + m_CurrentAnimation;
            }
        }

        protected override bool ShowLegs
        {
            get
            {
                return true;
            }
        }

        public override void OnBegin()
        {
            base.OnBegin();

            if (m_PlayerCar != null)
            {
                m_endPosition = m_PlayerCar.transform.position.y + m_IntroDistance;

                m_PlayerCar.MovementController.ControlBlocked = false;

                m_CameraMover = m_PlayerCar.MovementController.CameraMover;

                m_HasReachedTheEnd = false;
                m_TravelledDistance = 0.0f;
            }
        }

        public override void LateUpdateState()
        {
            base.LateUpdateState();

            ShortRunToCarIntroUpdate();
        }

        protected void ShortRunToCarIntroUpdate()
        {
            if (!m_HasReachedTheEnd && m_PlayerCar != null)
            {
                if (m_PlayerCar.transform.position.y >= m_endPosition)
                {
                    // The flag keeps GoToCar and OnEnd from running again on later frames.
                    m_HasReachedTheEnd = true;

                    m_PlayerCar.GoToCar(true);

                    OnEnd();
                }
            }

            // Camera movement continues every frame, including after the finish line is reached.
            float t_UpdateDistance = LerpedRunSpeed() * Time.deltaTime;

            m_CameraMover.transform.position += (Vector3.up * t_UpdateDistance);

            m_TravelledDistance += t_UpdateDistance;
        }

        private float LerpedRunSpeed()
        {
            // Speed rises linearly from 5 at the start: 12.5 units travelled gives 7.5, 25 gives
            // 10, and it keeps growing past that, with 50 giving 15.
            return (m_TravelledDistance / INTRO_DISTANCE * INTRO_START_RUN_SPEED) + INTRO_START_RUN_SPEED;
        }
    }
}
