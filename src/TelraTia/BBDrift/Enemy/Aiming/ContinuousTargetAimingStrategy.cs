using UnityEngine;

namespace TelraTia.BBDrift.Enemy.Aiming
{
    /// <summary>
    /// Aims at one target of a continuous barrage: the crosshair starts on the target and keeps following it at
    /// the aiming speed, also when looking ahead in time.
    /// </summary>
    public class ContinuousTargetAimingStrategy : BaseAimingStrategy
    {
        public ContinuousTargetAimingStrategy(Transform target, float speed)
        {
            Initialize(target, speed);
            m_CurrentPosition = m_Target.position;
        }

        public override Vector2 GetUpdatedPosition(Vector2 currentPosition, float timeOffset = 0)
        {
            m_CurrentPosition = Vector2.MoveTowards(currentPosition, m_Target.position, m_Speed * (m_DeltaTime + timeOffset));

            return m_CurrentPosition;
        }
    }
}
