/*
 * A bomb falls from a given height while it moves straight up at the player car's vertical speed,
 * shown by a growing shadow and a warning marker that shrinks, reddens and spins. Init borrows an
 * explodable entity from the RoadObjectPool, keeps it inactive under the impact visuals and gives
 * it the bomb damage; the projectile's own collider stays off and its own damage is 0. While
 * falling, each fixed step moves the bomb through the base class and lowers the height. At zero,
 * OnHittingGround switches to the impact visuals, activates and destroys the entity, shakes the
 * camera and plays a sound. After that the step only fades the impact visual.
 */
#define DEBUG_LOGS
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene.Cameras;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class SkyProjectileComponent : ProjectileComponent
    {
        // ----------------------------------------
        // PRIVATE MEMBERS
        [SerializeField]
        [Range(0.1f , 5)]
        protected float m_ImpactVisualFadeTime = 0.5f;

        [SerializeField]
        protected float m_MinShadowSize = 0.02f;

        [SerializeField]
        protected float m_MaxShadowSize = 0.1f;

        [SerializeField]
        protected float m_MinWarningSize = 0.3f;

        [SerializeField]
        protected float m_MaxWarningSize = 3f;

        [SerializeField]
        protected Color m_FromColor = Color.white;

        [SerializeField]
        protected Color m_ToColor = Color.red;

        [SerializeField]
        protected GameObject m_WarningVisuals = null;

        [SerializeField]
        protected GameObject m_FallingVisuals = null;

        [SerializeField]
        protected GameObject m_ImpactVisuals = null;

        [SerializeField]
        protected AlriLix m_FadeOnImpactVisual = null;

        [SerializeField]
        protected float m_WarningRotationsBeforeLanding = 1f;

        private const float Z_GRAVITY = 20.0f;

        [SerializeField]
        protected string m_ExplodableEntityPath = null;

        [SerializeField]
        protected AlriLix m_WarningSprite = null;

        protected GameEntityExplodable m_ExplodableEntity = null;

        protected float m_StartHeight;
        protected float m_CurrentHeight;
        protected RoadObjectPool m_Pool = null;

        private BBDriftTimer m_FadeTimer = new BBDriftTimer(1, true);

        private float m_FallTime;
        private bool m_IsFalling;

        [SerializeField]
        protected AudioClip[] m_BombExplosionSFX = null;

        // ----------------------------------------
        // PUBLIC MEMBERS

        // ----------------------------------------
        // GETTER/SETTERS

        // ----------------------------------------
        // MONOBEHAVIOURS

        protected void OnDestroy()
        {
            if (null != m_Pool)
            {
                // Gives back the entity borrowed in Init; m_Pool is set only by Init, so an
                // instance that never flew skips this.
                m_Pool.ReleaseEntity(m_ExplodableEntityPath, m_ExplodableEntity);
            }
        }

        // ----------------------------------------
        // PUBLIC METHODS		
        public void Init(float height, float bombDamage)
        {
            m_Speed = InGameServiceLocator.Instance.GetService<PlayerCar>().VerticalSpeed;
            // Lifetime 100 and damage 0 go to the base; the bomb damage is handed to the
            // explodable entity instead.
            base.Init(100, m_Speed, 0, true);
            m_ImpactVisuals.SetActive(false);

            m_FallingVisuals.transform.localScale = new Vector3(m_MinShadowSize, m_MinShadowSize, 1);
            m_FallingVisuals.SetActive(true);

            m_WarningSprite.color = m_FromColor;
            m_WarningVisuals.transform.localScale = new Vector3(m_MaxWarningSize, m_MaxWarningSize, 1);
            Vector3 eulerAngles = m_WarningVisuals.transform.localEulerAngles;
            eulerAngles.z = 0;
            m_WarningVisuals.transform.localEulerAngles = eulerAngles;

            m_StartHeight = height;
            m_CurrentHeight = m_StartHeight;
            m_IsFalling = true;
            m_FallTime = 0f;
            // Base Init re-enabled the collider, so it is switched off again for the whole fall.
            m_Collider.enabled = false;
            m_WarningVisuals.SetActive(true);
            m_Direction = new Vector2(0, 1);

            m_Pool = InGameServiceLocator.Instance.GetService<RoadObjectPool>();

            m_ExplodableEntity = m_Pool.GetEntity(m_ExplodableEntityPath) as GameEntityExplodable;
            m_ExplodableEntity.gameObject.SetActive(false);
            m_ExplodableEntity.Initialize(null, null);
            m_ExplodableEntity.OverridePlayerExplosionDamage(bombDamage);
            // Parented under the impact visuals, the entity moves with the bomb until it is reset
            // to the local origin on impact.
            m_ExplodableEntity.transform.SetParent(m_ImpactVisuals.transform);

            if (null != m_FadeOnImpactVisual)
            {
                m_FadeOnImpactVisual.gameObject.SetActive(false);
                m_FadeOnImpactVisual.Alpha = 1;
            }
        }

        public override void FixedUpdateProjectileComponent(float deltaTime)
        {
            // After landing the base step is no longer called, so the bomb stops moving.
            if (m_IsFalling)
            {
                base.FixedUpdateProjectileComponent(deltaTime);
                bool hasLanded = CalculateHeight(deltaTime);
                if (hasLanded)
                {
                    OnHittingGround();
                }
            }
            else
            {
                if (null != m_FadeTimer && null != m_FadeOnImpactVisual)
                {
                    m_FadeTimer.Update();
                    // Alpha is 1 minus the timer's ratio, fading the impact visual over
                    // m_ImpactVisualFadeTime.
                    m_FadeOnImpactVisual.Alpha = 1 - m_FadeTimer.Ratio;
                }
            }
            
        }

        private bool CalculateHeight(float deltaTime)
        {
            m_FallTime += deltaTime;
            // Height drops by Z_GRAVITY times fall time squared; from a start height of 5 it
            // reaches 0 after 0.5 s, since 0.25 * 20 = 5.
            m_CurrentHeight = m_StartHeight - (m_FallTime * m_FallTime * Z_GRAVITY);
            // Fraction of the drop done: 0 at spawn and about 1 at landing. On the last step it
            // can pass 1; the Lerp calls clamp it, but the rotation below does not.
            float ratio = (m_StartHeight - m_CurrentHeight) / m_StartHeight;

            float shadowSize = Mathf.Lerp(m_MinShadowSize, m_MaxShadowSize, ratio);
            float warningSize = Mathf.Lerp(m_MaxWarningSize, m_MinWarningSize, ratio);
            
            m_WarningSprite.color = Color.Lerp(m_FromColor, m_ToColor, ratio);
            m_WarningVisuals.transform.localScale = new Vector3(warningSize, warningSize, 1);
            m_FallingVisuals.transform.localScale = new Vector3(shadowSize, shadowSize, 1);
            
            if (0 != m_WarningRotationsBeforeLanding)
            {
                Vector3 eAngle = m_WarningVisuals.transform.localEulerAngles;
                // A setting of 1 turns the marker a full 360 degrees by the time it lands.
                eAngle.z = ratio * 360 * m_WarningRotationsBeforeLanding;
                m_WarningVisuals.transform.localEulerAngles = eAngle;
            }

            if (m_CurrentHeight <= 0)
            {
                return true;
            }
            return false;
        }

        private void OnHittingGround()
        {
            Vector3 position = transform.position;
            position.z = -4.9f;
            transform.position = position;

            m_FallingVisuals.SetActive(false);
            m_WarningVisuals.SetActive(false);
            m_ImpactVisuals.SetActive(true);

            m_ExplodableEntity.transform.localPosition = Vector3.zero;
            m_ExplodableEntity.gameObject.SetActive(true);
            m_ExplodableEntity.OnDestroyEntity(Vector2.zero, Vector2.zero);
            m_IsFalling = false;

            InGameServiceLocator.Instance.GetService<CamerasController>().Shake(0.1f,0.1f);

            AudioManager.Instance.PlayPaningSFX(m_BombExplosionSFX[Random.Range(0, m_BombExplosionSFX.Length)], transform.position.x, 0.05f);

            if (null != m_FadeOnImpactVisual)
            {
                m_FadeOnImpactVisual.gameObject.SetActive(true);
                m_FadeTimer.Start(m_ImpactVisualFadeTime);
                m_FadeTimer.m_OnDone = OnVisualsFadeDone;
            }
            
        }

        private void OnVisualsFadeDone()
        {
            m_FadeOnImpactVisual.gameObject.SetActive(false);
        }

        // ----------------------------------------
        // PRIVATE METHODS
    } // end of class
} // namespace
