/*
 * Fires preview projectiles from a pool created on first use, parents them under itself and moves
 * them straight up each fixed step. Each one is released once it passes a local height of 25.
 * Projectiles stay in m_CurrentProjectiles from GetProjectile until release, and nothing else
 * registers them.
 */
using UnityEngine;

using System.Collections.Generic;
using TelraTia.Patterns.Pooling;

namespace TelraTia.BBDrift.GameScene {
    public class CharacterPreviewFiringComponent : BaseFiringComponent {
        private const float TOP_CLIP_POSITION = 25f;
        private const int POOL_SIZE = 3;

        [SerializeField] CarContext m_CarContext;
        [SerializeField] GameObject m_ProjectilePoolHolder;
        private GameObjectPool m_Pool;
        private List<ProjectileComponent> m_CurrentProjectiles = new List<ProjectileComponent>();

        private void FixedUpdate() {
            // Projectiles that are due are collected first and removed afterwards, because
            // removing them inside the loop would skip entries. Inside FixedUpdate, Time.deltaTime
            // is the fixed step.
            List<ProjectileComponent> toRecycle = new List<ProjectileComponent>();
            for (int i = 0; i != m_CurrentProjectiles.Count; i++) {
                m_CurrentProjectiles[i].transform.position += Vector3.up * m_CurrentProjectiles[i].Speed * Time.deltaTime;
                if (m_CurrentProjectiles[i].transform.localPosition.y >= TOP_CLIP_POSITION) {
                    toRecycle.Add(m_CurrentProjectiles[i]);
                }
            }
            for (int i = 0; i != toRecycle.Count; i++) {
                m_Pool.Release(toRecycle[i].gameObject);
                m_CurrentProjectiles.Remove(toRecycle[i]);
            }
        }

        protected override GameObject GetProjectile() {
            // The pool is built once from the prefab path in use at the first shot. Later prefab
            // changes do not rebuild it.
            InitPool(ProjectilePrefab);

            GameObject projectile = m_Pool.Get();
            projectile.transform.parent = this.transform;
            projectile.transform.localScale = Vector3.one;

            m_CurrentProjectiles.Add(projectile.GetComponent<ProjectileComponent>());
            return projectile;
        }

        protected override void InitProjectile(ProjectileComponent projectile) {
            projectile.InitPreview(Speed);
        }

        protected override void OnProjectileSpawned(ProjectileComponent projectile) {

        }

        private void InitPool(string prefab) {
            if (m_Pool == null) {
                GameObjectPool pool = m_ProjectilePoolHolder.AddComponent<GameObjectPool>();
                // The prefab is loaded from the asset bundle, and three instances are created up
                // front.
                pool.Prefab = AssetBundleHelper.Instance.GetAssetFromBundle<GameObject>("bumblebee_resources", prefab, false);
                pool.Fill(POOL_SIZE);

                m_Pool = pool;
            }
        }
    }
}
