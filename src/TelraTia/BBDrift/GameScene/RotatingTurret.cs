/*
 * Rotates a turret about z in steps of m_DegreesBeforePausing, alternating between rotating and
 * paused phases, and fires in whichever phases the shooting pattern selects. StateChanged is the
 * only place that switches phase. It is reached when a step completes, when the shot timer that
 * times each pause runs out, and when the turret becomes visible. Each volley schedules the next
 * through a fresh projectile delay timer until StateChanged stops it.
 */
namespace TelraTia.BBDrift.GameScene
{
    using Common;
    using UnityEngine;

    public class RotatingTurret : BaseTurret
    {
        #region Inspector variables
        [SerializeField]
        private float m_TurretRotationSpeed;

        [Range(1, 360), SerializeField]
        private int m_DegreesBeforePausing;

        [SerializeField]
        private int m_ProjectilesPerShot;

        [SerializeField]
        private float m_DelayBetweenShots;

        [SerializeField]
        private ShootingPattern m_ShootingPattern;

        [SerializeField]
        private bool m_PauseOnStart = true;

        private enum ShootingPattern
        {
            PAUSED_ONLY,
            ROTATING_ONLY,
            BOTH
        }
        #endregion
        #region Inner variables
        private BBDriftTimer m_ShotTimer;
        private BBDriftTimer m_ProjectileDelayTimer;
        private Vector3 m_CurrentRotation;
        private bool m_IsRotating;
        #endregion

        public override void OnPhysicsUpdate()
        {
            base.OnPhysicsUpdate();
            if (m_GameEntity.IsInitialized && !PlayerPassedAndStopShooting)
            {
                if (m_IsRotating)
                {
                    m_CurrentRotation.z += m_TurretRotationSpeed * Time.deltaTime;
                    // Rounding up makes a pause trigger on the frame the angle reaches a multiple;
                    // with 90 degrees per step, a z of 89.5 gives 90. z is then snapped to 90 so
                    // later steps stay aligned. Every branch of StateChanged taken while rotating
                    // stops the rotation, so the snapped angle does not trigger again.
                    int iz = Mathf.CeilToInt(m_CurrentRotation.z);

                    transform.rotation = Quaternion.Euler(m_CurrentRotation);

                    if (iz != 0 && iz % m_DegreesBeforePausing == 0)
                    {
                        // trigger pause
                        StateChanged();
                        m_CurrentRotation.z = iz;
                        transform.rotation = Quaternion.Euler(m_CurrentRotation);
                    }
                }
                m_ShotTimer.Update();

                if (m_ProjectileDelayTimer != null)
                {
                    m_ProjectileDelayTimer.Update();
                }
            }
        }

        protected override void BecameVisible()
        {
            base.BecameVisible();
            StateChanged();
        }

        public override void Init()
        {
            base.Init();

            // Becoming visible calls StateChanged, which flips this flag, so a value of true here
            // makes the turret pause when it first becomes visible.
            m_IsRotating = m_PauseOnStart;
            m_CurrentRotation = Vector3.zero;

            // Init turret
            m_ProjectileDelayTimer = null;
            transform.rotation = Quaternion.Euler(m_CurrentRotation);

            m_ShotTimer = new BBDriftTimer(m_DelayBetweenShots, true);
            m_ShotTimer.m_OnDone = StateChanged;
        }

        private void StateChanged()
        {
            // ROTATING_ONLY and BOTH fire when rotation resumes; PAUSED_ONLY and BOTH fire when it
            // pauses. Each pause starts m_ShotTimer, and when that timer ends it calls back here
            // to resume rotation.
            if (!m_IsRotating && (m_ShootingPattern == ShootingPattern.ROTATING_ONLY || m_ShootingPattern == ShootingPattern.BOTH))
            {
                m_IsRotating = true;
                ShootProjectile();
            } else if (m_IsRotating && m_ShootingPattern == ShootingPattern.ROTATING_ONLY)
            {
                m_IsRotating = false;
                m_ShotTimer.Start();
                if (m_ProjectileDelayTimer != null)
                {
                    m_ProjectileDelayTimer.Stop();
                }
            } else if (!m_IsRotating && m_ShootingPattern == ShootingPattern.PAUSED_ONLY)
            {
                m_IsRotating = true;
                if (m_ProjectileDelayTimer != null)
                {
                    m_ProjectileDelayTimer.Stop();
                }
            } else if (m_IsRotating && (m_ShootingPattern == ShootingPattern.PAUSED_ONLY || m_ShootingPattern == ShootingPattern.BOTH))
            {
                m_IsRotating = false;
                ShootProjectile();
                m_ShotTimer.Start();
            }
        }

        protected virtual void ShootProjectile()
        {
            foreach (FiringComponent comp in m_FiringComponents)
            {
                comp.ForceFire();
            }

            float delayTimer = 0;
            if (m_ShootingPattern == ShootingPattern.ROTATING_ONLY
                || (m_ShootingPattern == ShootingPattern.BOTH && m_IsRotating))
            {
                // Spreads the volleys across one step: 90 degrees at 45 per second with 3
                // projectiles gives about 0.67 s. A pause is split the same way, so 1.5 s over 3
                // projectiles gives 0.5 s. m_IsRotating has already been updated by StateChanged
                // when this check runs.
                delayTimer = Mathf.Abs(m_DegreesBeforePausing / m_TurretRotationSpeed / m_ProjectilesPerShot);
            }
            else if (m_ShootingPattern == ShootingPattern.PAUSED_ONLY
                || (m_ShootingPattern == ShootingPattern.BOTH && !m_IsRotating))
            {
                delayTimer = m_DelayBetweenShots / m_ProjectilesPerShot;
            }

            // Each call replaces the previous timer, so only the newest chain keeps firing.
            m_ProjectileDelayTimer = new BBDriftTimer(delayTimer, true);
            m_ProjectileDelayTimer.m_OnDone = ShootProjectile;
            m_ProjectileDelayTimer.Start();
        }
    }
}
