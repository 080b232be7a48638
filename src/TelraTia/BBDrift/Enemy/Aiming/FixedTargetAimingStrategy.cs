/*
 * Steps an aim point in a straight line from the position the caller passes in toward the target,
 * moving at most speed times the step time on each call.
 */
using UnityEngine;

namespace TelraTia.BBDrift.Enemy.Aiming
{
    public class FixedTargetAimingStrategy : BaseAimingStrategy
    {
        public FixedTargetAimingStrategy(Transform target, float speed)
        {
            Initialize(target, speed);
            m_CurrentPosition = m_Target.position;
            m_CurrentPosition.x = 0;
        }

        public override Vector2 GetUpdatedPosition(Vector2 currentPosition, float timeOffset = 0)
        {
            m_CurrentPosition = Vector3.MoveTowards(currentPosition, m_Target.position, m_Speed * (m_DeltaTime + timeOffset));

            return m_CurrentPosition;
        }
    }
}
