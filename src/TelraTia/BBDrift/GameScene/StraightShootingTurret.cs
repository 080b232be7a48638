/*
 * Fires bursts of m_ProjectilesPerShot volleys, m_DelayBetweenProjectiles apart, then waits
 * m_DelayBetweenShots before the next burst. Becoming visible starts the first burst. Each timer
 * ends by calling back into BeginShot or ShootProjectile.
 */
namespace TelraTia.BBDrift.GameScene
{
    using Common;
    using UnityEngine;

    public class StraightShootingTurret : BaseTurret
    {
        #region Inner variables
        [SerializeField]
        private int m_ProjectilesPerShot;

        [SerializeField]
        private float m_DelayBetweenProjectiles;

        [SerializeField]
        private float m_DelayBetweenShots;

        private BBDriftTimer m_ShotTimer;
        private BBDriftTimer m_ProjectileDelayTimer;
        private int m_ProjectilesShot;
        #endregion



        public override void OnPhysicsUpdate()
        {
            base.OnPhysicsUpdate();
            m_ShotTimer.Update();
            m_ProjectileDelayTimer.Update();
        }

        public override void Init()
        {
            base.Init();
            m_ProjectilesShot = 0;

            // Init turret
            m_ShotTimer = new BBDriftTimer(m_DelayBetweenShots, true);
            m_ShotTimer.m_OnDone = BeginShot;

            m_ProjectileDelayTimer = new BBDriftTimer(m_DelayBetweenProjectiles, true);
            m_ProjectileDelayTimer.m_OnDone = ShootProjectile;
        }

        protected override void BecameVisible()
        {
            base.BecameVisible();
            BeginShot();
        }

        protected virtual void BeginShot()
        {
            m_ProjectilesShot = 0;
            ShootProjectile();
        }

        protected virtual void EndShot()
        {
            m_ShotTimer.Start();
        }

        protected virtual void ShootProjectile()
        {
            // Returning without starting a timer ends the firing chain once the player has passed.
            if (PlayerPassedAndStopShooting)
            {
                return;
            }
            m_ProjectilesShot++;
            foreach (FiringComponent comp in m_FiringComponents)
            {
                comp.ForceFire();
            }
            
            // For example, 3 projectiles 0.1 s apart fire at 0, 0.1 and 0.2 s, and then the shot
            // timer starts.
            if (m_ProjectilesShot == m_ProjectilesPerShot)
            {
                EndShot();
            } else
            {
                m_ProjectileDelayTimer.Start();
            }
        }
    }
}
