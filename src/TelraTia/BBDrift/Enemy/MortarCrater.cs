/*
 * A collidable crater with a mine, used by the mortar shot controller as its crater prefab.
 * Activate shows its sprite, mine and collider, plays the emerge sound and explosion, and stores a
 * despawn callback; Deactivate hides them again and fires that callback once. A trigger contact
 * hides the mine, plays the mine explosion and shakes the camera.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene.Cameras;
using System;
using UnityEngine;

namespace TelraTia.BBDrift.Enemy
{
    public class MortarCrater : GameEntityCollidable
    {
        [SerializeField]
        private VisibilityUpdater m_VisibilityUpdater;

        [SerializeField]
        private AlriLix m_CraterSprite;

        [SerializeField]
        private ParticleSystem m_ExplosionParticles;

        [Space]
        [SerializeField]
        private GameObject m_MineVisuals;

        [SerializeField]
        private ParticleSystem m_MineExplosionParticles;

        [Header("SFX")]
        [SerializeField]
        private AudioClip m_OnMineEmergeSFX;

        private Action<MortarCrater> m_Despawn;

        protected override void Awake()
        {
            base.Awake();

            // Starts hidden with the collider off; m_Despawn is still null here, so no callback
            // runs.
            Deactivate();
            if (m_VisibilityUpdater == null)
            {
                m_VisibilityUpdater = GetComponent<VisibilityUpdater>();
            }

            // Leaving view deactivates the crater, which also despawns it if it was active.
            m_VisibilityUpdater.BecameInvisible += Deactivate;
        }

        public bool WillSpawnOnPlayer()
        {
            // The Vector2 distance drops the z axis: a player at (3,4,10) and a crater at (0,0,0)
            // are 5 apart, so with Radius 5 this returns true.
            return Vector2.Distance(
                    PlayerCar.transform.position,
                    transform.position
                    ) <= Radius;
        }

        public void PlayExplosion()
        {
            m_ExplosionParticles.Play();
        }

        public void Activate(Action<MortarCrater> onDespawn)
        {
            m_Despawn = onDespawn;
            m_CraterSprite.MeshRenderer.enabled = true;
            m_Collider.enabled = true;
            m_MineVisuals.SetActive(true);
            AudioManager.Instance.PlaySFX(m_OnMineEmergeSFX);
            PlayExplosion();
        }

        public void Deactivate()
        {
            m_CraterSprite.MeshRenderer.enabled = false;
            m_MineVisuals.SetActive(false);
            m_Collider.enabled = false;
            if (m_Despawn != null)
            {
                // Clearing the field before the call makes the callback one-shot, so a second
                // Deactivate, for example on becoming invisible after an earlier despawn, only
                // hides the visuals again.
                var despawn = m_Despawn;
                m_Despawn = null;
                despawn(this);
            }
        }

        public override void DoTriggerEnter(ICollisionHandler other)
        {
            base.DoTriggerEnter(other);
            m_MineVisuals.SetActive(false);
            m_MineExplosionParticles.Play();
            InGameServiceLocator.Instance.GetService<CamerasController>().Shake(2f, 0.25f);
        }
    }
}
