/*
 * Fires gameplay projectiles taken from the shared road object pool and hands each spawned one to
 * the ProjectileController service.
 */
using UnityEngine;
using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.GameScene {
    public class FiringComponent : BaseFiringComponent {
        protected RoadObjectPool m_Pool;

        public override void Init(FiringData data = default(FiringData)) {
            // The pool is fetched before base.Init. Init must run before the first shot, or
            // GetProjectile has no pool.
            m_Pool = InGameServiceLocator.Instance.GetService<RoadObjectPool>();
            base.Init(data);
        }

        protected override GameObject GetProjectile() {
            return m_Pool.GetProjectile(m_CurrentFiringData.ProjectilePrefab);
        }

        protected override void InitProjectile(ProjectileComponent projectile) {
            // Speed includes the vehicle speed sampled in UpdateFiring.
            projectile.Init(m_CurrentFiringData.MaxLifetime, m_CurrentFiringData.Speed + m_MovingSpeed, m_CurrentFiringData.Damage, !m_IsTrishotFiring);
        }

        protected override void OnProjectileSpawned(ProjectileComponent projectile) {
            InGameServiceLocator.Instance.GetService<ProjectileController>().Add(projectile);
        }
    }
}
