/*
 * Places an aim point at the target's position plus an offset that swings smoothly back and forth
 * on each axis over time. Each axis has its own frequency, range and phase.
 */
using UnityEngine;

namespace TelraTia.BBDrift.Enemy.Aiming
{
    public class RandomWanderAimingStrategy : BaseAimingStrategy
    {
        protected Vector2 m_WanderRange;
        protected Vector2 m_RandomSpeed;
        protected Vector2 m_RandomOffset;

        public RandomWanderAimingStrategy(Transform target, Vector2 speed, Vector2 wanderRange, Vector2 randomOffset)
        {
            Initialize(target, 0);
            m_WanderRange = wanderRange;
            m_RandomSpeed = speed;
            m_RandomOffset = randomOffset;
        }

        public override Vector2 GetUpdatedPosition(Vector2 currentPosition, float timeOffset = 0)
        {
            // Sine and cosine run from -1 to 1, so this maps them to 0..1. m_RandomSpeed is in
            // cycles per second and m_RandomOffset shifts the phase in seconds; at phase 0, x is
            // 0.5 and y is 1.
            float x = 0.5f * (1 + Mathf.Sin(Mathf.PI * 2 * (Time.time + timeOffset + m_RandomOffset.x) * m_RandomSpeed.x));
            float y = 0.5f * (1 + Mathf.Cos(Mathf.PI * 2 * (Time.time + timeOffset + m_RandomOffset.y) * m_RandomSpeed.y));

            // A ratio of 0.5 gives no offset, and 0 or 1 gives the full negative or positive
            // range.
            float newX = Mathf.Lerp(-m_WanderRange.x, m_WanderRange.x, x);
            float newY = Mathf.Lerp(-m_WanderRange.y, m_WanderRange.y, y);

            m_CurrentPosition = m_Target.position;
            m_CurrentPosition.x += newX;
            m_CurrentPosition.y += newY;


            return m_CurrentPosition;
        }
    }
}
