using UnityEngine;

namespace TelraTia.BBDrift.Enemy.Aiming
{
    /// <summary>
    /// Moves a mortar crosshair toward its target at a set speed: the shot's aim timer feeds it the time spent
    /// aiming, and each update moves the crosshair by the time elapsed since the previous one.
    /// </summary>
    public abstract class BaseAimingStrategy : IAimingStrategy
    {
        protected Vector2 m_CurrentPosition;
        protected Transform m_Target;
        protected float m_Speed;

        /// <summary>
        /// The aiming time elapsed between the last two <see cref="UpdateTime"/> calls.
        /// </summary>
        protected float m_DeltaTime;

        private float m_AimTime;

        public Vector2 CurrentPosition
        {
            get { return m_CurrentPosition; }
        }

        public void Initialize(Transform target, float speed)
        {
            m_Target = target;
            m_Speed = speed;
            m_DeltaTime = 0f;
            m_AimTime = 0f;
        }

        /// <summary>
        /// Takes the time spent aiming so far.
        /// </summary>
        public void UpdateTime(float time)
        {
            m_DeltaTime = Mathf.Max(0f, time - m_AimTime);
            m_AimTime = time;
        }

        /// <summary>
        /// The crosshair position after this update, from the given one; <paramref name="timeOffset"/> looks that
        /// much further ahead in time.
        /// </summary>
        public abstract Vector2 GetUpdatedPosition(Vector2 currentPosition, float timeOffset = 0);
    }
}
