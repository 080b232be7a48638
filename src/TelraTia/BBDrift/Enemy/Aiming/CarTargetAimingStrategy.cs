using UnityEngine;

namespace TelraTia.BBDrift.Enemy.Aiming
{
    /// <summary>
    /// Aims at the car: the crosshair starts on it and chases it at the aiming speed. The car steers, so no
    /// position ahead in time is foreseen: the shot lands where the crosshair is when the aim ends.
    /// </summary>
    public class CarTargetAimingStrategy : BaseAimingStrategy
    {
        public CarTargetAimingStrategy(Transform target, float speed)
        {
            Initialize(target, speed);
            m_CurrentPosition = m_Target.position;
        }

        public override Vector2 GetUpdatedPosition(Vector2 currentPosition, float timeOffset = 0)
        {
            m_CurrentPosition = Vector2.MoveTowards(currentPosition, m_Target.position, m_Speed * m_DeltaTime);

            return m_CurrentPosition;
        }
    }
}
