/*
 * Keeps the list of live projectiles and updates them from the execution-order callbacks. OnAwake
 * resolves the enemy layer and subscribes to world shifts. Each physics update lowers lifetimes
 * and releases flagged projectiles to the pool, then moves the rest; the late physics update gives
 * distance-collider projectiles their move. The RemoveAll methods only start destruction, and
 * projectiles leave the list on a later pass once WaitingRemoval is set.
 */
using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using UnityEngine;
using TelraTia.BBDrift.ExecutionOrder;

namespace TelraTia.BBDrift.GameScene
{
    public class ProjectileController : MonoBehaviour, IOrderableExecution
    {
        // ----------------------------------------
        // PRIVATE MEMBERS
        private const string ENEMY_LAYER_NAME = "EnemyProjectile";

        // ----------------------------------------
        // PUBLIC MEMBERS
        protected List<ProjectileComponent> m_Projectiles = new List<ProjectileComponent>();

        private int ENEMY_PROJECTILE_LAYER;

        // ----------------------------------------
        // EXTERNAL REFERENCES
        [SerializeField]
        private WorldShifter m_Shifter = null;
        // ----------------------------------------
        // GETTER/SETTERS

        public bool IsEnabled { get { return enabled; } }

        public string Name { get { return name; } }

        // ----------------------------------------
        // MONOBEHAVIOURS

        // ----------------------------------------
        // PUBLIC METHODS		

        public void OnAwake()
        {
            // NameToLayer returns -1 for an unknown layer name, and then no projectile matches in
            // RemoveAllEnnemyProjectiles.
            ENEMY_PROJECTILE_LAYER = LayerMask.NameToLayer(ENEMY_LAYER_NAME);
            m_Shifter.OnWorldShifted += OnWorldShifted;
        }

        public void OnStart()
        {
        }

        public void OnUpdate()
        {
        }

        public void OnLateUpdate()
        {
        }

        public void OnPhysicsUpdate()
        {
            // Removal runs before movement, so a projectile released this step is not moved.
            DecrementProjectileLifetimes();
            UpdateProjectilePositions();
        }

        public void OnLateFixedUpdate()
        {
        }

        public void OnLatePhysicsUpdate()
        {
            for (int i = 0; i < m_Projectiles.Count; ++i)
            {
                m_Projectiles[i].LatePhysicsUpdateProjectileComponent(Time.deltaTime);
            }
        }

        public void OnFixedUpdate()
        {
        }

        public void Add(ProjectileComponent projectile)
        {
            projectile.transform.parent = transform;

            m_Projectiles.Add(projectile);
        }

        public void RemoveAllEnnemyProjectiles()
        {
            for (int i = 0; i < m_Projectiles.Count; ++i)
            {
                if (m_Projectiles[i].gameObject.layer == ENEMY_PROJECTILE_LAYER)
                {
                    m_Projectiles[i].DestroyProjectile();
                }
            }
        }

        public void RemoveAllProjectiles()
        {
            for (int i = 0; i < m_Projectiles.Count; ++i)
            {
                m_Projectiles[i].DestroyProjectile();
            }
        }

        // ----------------------------------------
        // PRIVATE METHODS

        protected void UpdateProjectilePositions()
        {         
            for (int i = 0; i < m_Projectiles.Count; ++i)
            {
                m_Projectiles[i].FixedUpdateProjectileComponent(Time.deltaTime);
            }
        }

        protected void DecrementProjectileLifetimes()
        {
            for (int i = 0; i < m_Projectiles.Count; ++i)
            {
                m_Projectiles[i].Lifetime -= Time.deltaTime;
                // Removing at index i shifts the next projectile into that slot, so --i makes the
                // loop visit it.
                if (m_Projectiles[i].WaitingRemoval)
                {
                    m_Projectiles[i].OnProjectileRemoved();

                    RemoveProjectile(m_Projectiles[i]);
                    --i;
                }
            }
        }

        protected void RemoveProjectile(ProjectileComponent projectile)
        {
            m_Projectiles.Remove(projectile);
            // FollowTransform is cleared so a reused instance starts without an old reference; the
            // pool is chosen by the projectile's ID.
            projectile.FollowTransform = null;

            // Reset Component
            InGameServiceLocator.Instance.GetService<RoadObjectPool>().ReleaseProjectile(projectile.ID, projectile.gameObject);
        }

        private void OnWorldShifted(Vector3 distance)
        {
            foreach (ProjectileComponent projectile in m_Projectiles)
            {
                // Each projectile is offset by the same distance as the world, keeping its place
                // relative to it.
                projectile.transform.position += distance;
            }
        }
    }
}
