/*
 * Animates one mortar shot from aiming to firing. While an aiming strategy moves the crosshair,
 * the crosshair shrinks, turns and changes colour. A flashing warning plays before the shot fires,
 * and a shadow travels from the cannon to the target. StartShot sets up the shot and begins aiming
 * either now or after a delay; three timers then chain the aiming, the short pre-fire delay and
 * the shadow, and they advance only when the owner calls UpdateShot. When the delay timer ends,
 * the onDone callback receives the shot once; StopShot halts everything, drops the callback and
 * deactivates the object.
 */
using System;
using UnityEngine;

using TelraTia.BBDrift.Enemy.Aiming;
using DG.Tweening;
using DG.Tweening.Core.Easing;

namespace TelraTia.BBDrift.Enemy
{
    public class MortarShot : MonoBehaviour
    {
        /// <summary>
        /// Crosshair anchor position with its z component dropped.
        /// </summary>
        public Vector2 AimPosition { get { return m_CrosshairAnchor.position; } }

        private const float                 SHOT_DELAY_TIME = 0.5f;
        private const float                 SHOT_DELAY_FLASH_FREQUENCY = 5f;

        /// <summary>
        /// x is the crosshair scale at the start of aiming, y the scale at the end.
        /// </summary>
        private static readonly Vector2     DEFAULT_CROSSHAIR_SCALE_RANGE = new Vector2(1f, 0.5f);
        private const float                 SHADOW_START_SCALE = 0.75f;
        private const float                 SHADOW_MID_SCALE = 0.5f;
        private const float                 SHADOW_END_SCALE = 1f;

        private const string                SHADOW_SHADER_PROPERTY = "_AlphaCutoff";
        private const float                 MIN_ALPHA_CUTOFF = 0;
        private const float                 MAX_ALPHA_CUTOFF = 0.2f;

        [Header("Crosshair")]
        [SerializeField]
        private Transform                   m_CrosshairAnchor;
        [SerializeField]
        private AlriLix                 m_CrosshairSprite;
        [SerializeField]
        private Vector2                     m_CrosshairScaleRange = DEFAULT_CROSSHAIR_SCALE_RANGE;
        [SerializeField]
        private Color                       m_StartColor = Color.white;
        [SerializeField]
        private Color                       m_EndColor = Color.red;
        private Vector3                     m_CrosshairPosition;
        private Vector3                     m_CrosshairScale;
        private Vector3                     m_CrosshairRotation;

        [Header("Shadow")]
        [SerializeField]
        private Renderer                    m_ShadowRenderer;
        [SerializeField]
        private Transform                   m_ShadowAnchor;
        [SerializeField]
        private Transform                   m_ShotOrigin;
        [SerializeField]
        private Transform                   m_ShotDestination;
        private Vector3                     m_ShadowScale;

        [Header("SFX")]
        [SerializeField]
        private AudioClip                   m_WarningSFX;

        private Transform                   m_CanonTransform;

        /// <summary>
        /// These timers advance only through UpdateShot.
        /// </summary>
        private BBDriftTimer                m_AimTimer = new BBDriftTimer(0, true);
        private BBDriftTimer                m_ShotDelayTimer = new BBDriftTimer(0, true);

        private BBDriftTimer                m_ShadowTimer = new BBDriftTimer(0, true);
        private float                       m_EasedRatio;
        private float                       m_CurrentShadowScale;

        private IAimingStrategy             m_AimingStrategy;

        /// <summary>
        /// Handle of the pending delayed BeginAiming, kept so StopShot can cancel it; -1 when none
        /// is pending.
        /// </summary>
        private int                         m_DelayID = -1;
        private Action<MortarShot>          m_OnShotDone;

        #region MonoBehaviour Methods

        private void Awake()
        {
            // The end of aiming starts the delay timer, and the end of the delay timer fires
            // OnShoot; OnDestroy removes each of these subscriptions.
            m_AimTimer.m_OnUpdate += OnAimingUpdate;
            m_AimTimer.m_OnDone += OnAimingDone;

            m_ShotDelayTimer.m_OnUpdate += OnShotDelayUpdate;
            m_ShotDelayTimer.m_OnDone += OnShoot;

            m_ShadowTimer.m_OnUpdate += OnShadowUpdate;
        }

        private void OnDestroy()
        {
            m_AimTimer.m_OnUpdate -= OnAimingUpdate;
            m_AimTimer.m_OnDone -= OnAimingDone;

            m_ShotDelayTimer.m_OnUpdate -= OnShotDelayUpdate;
            m_ShotDelayTimer.m_OnDone -= OnShoot;

            m_ShadowTimer.m_OnUpdate -= OnShadowUpdate;
        }

        #endregion

        #region Public Methods

        public void StartShot(IAimingStrategy aimingStrategy, float aimTime
                            , Transform canonTransform, float delay = 0, Action<MortarShot> onDone = null)
        {
            m_AimingStrategy = aimingStrategy;
            m_CrosshairPosition = m_AimingStrategy.CurrentPosition;
            // Keeps the anchor's own z so only x and y follow the strategy.
            m_CrosshairPosition.z = m_CrosshairAnchor.position.z;
            m_CrosshairAnchor.position = m_CrosshairPosition;

            m_CanonTransform = canonTransform;

            if (delay > 0) {
                // The object is activated only when BeginAiming runs, so a delayed shot is left as
                // it was until then.
                m_DelayID = DelayCall.BySeconds(delay, delegate() { BeginAiming(aimTime); });
            } else {
                BeginAiming(aimTime);
            }

            // Stored after aiming may already have begun; completion comes only through timers
            // ticked by UpdateShot, so the callback is in place before it can fire.
            m_OnShotDone = onDone;
        }

        public void UpdateShot()
        {
            m_AimTimer.Update();
            m_ShotDelayTimer.Update();

            m_ShadowTimer.Update();
        }

        public void StopShot()
        {
            m_AimTimer.Stop();
            m_ShotDelayTimer.Stop();

            m_ShadowTimer.Stop();

            DelayCallUtilities.SafeCancel(ref m_DelayID);

            // One last visual pass after the timers stop, so the crosshair and shadow match the
            // stopped timers before the object is deactivated.
            OnAimingUpdate();

            OnShadowUpdate();

            m_OnShotDone = null;

            gameObject.SetActive(false);
        }

        #endregion

        #region Private Methods

        private void BeginAiming(float aimTime)
        {
            gameObject.SetActive(true);
            
            m_ShotOrigin.position = m_CanonTransform.position;
            // The destination comes from the strategy with aimTime passed in, whereas per-frame
            // updates pass 0.
            m_ShotDestination.position = m_AimingStrategy.GetUpdatedPosition(m_CrosshairAnchor.position, aimTime);

            m_AimTimer.Start(aimTime);
            // Applies the start state at once instead of waiting for the first UpdateShot.
            OnAimingUpdate();

            // The shadow runs through the aiming and the pre-fire delay, so it reaches its end as
            // the shot fires.
            m_ShadowTimer.Start(aimTime + SHOT_DELAY_TIME);
            OnShadowUpdate();
        }

        private void OnAimingUpdate()
        {
            if (m_AimingStrategy != null) {
                m_AimingStrategy.UpdateTime(m_AimTimer.TimeSpent);

                m_CrosshairPosition = m_AimingStrategy.GetUpdatedPosition(m_CrosshairAnchor.position, 0);
                m_CrosshairPosition.z = m_CrosshairAnchor.position.z;
                m_CrosshairAnchor.position = m_CrosshairPosition;

                // Example halfway through aiming with the default range: scale 0.75, rotation 45
                // degrees, colour halfway between the start and end colours.
                float newScale = Mathf.Lerp(m_CrosshairScaleRange.x, m_CrosshairScaleRange.y, m_AimTimer.Ratio);
                m_CrosshairScale.x = newScale;
                m_CrosshairScale.y = newScale;
                m_CrosshairScale.z = 1;
                m_CrosshairAnchor.localScale = m_CrosshairScale;

                m_CrosshairRotation.x = 0;
                m_CrosshairRotation.y = 0;
                m_CrosshairRotation.z = Mathf.Lerp(0, 90, m_AimTimer.Ratio);
                m_CrosshairAnchor.localRotation = Quaternion.Euler(m_CrosshairRotation);

                m_CrosshairSprite.color = Color.Lerp(m_StartColor, m_EndColor, m_AimTimer.Ratio);
            }
        }

        private void OnAimingDone()
        {
            AudioManager.Instance.PlaySFX(m_WarningSFX);
            m_ShotDelayTimer.Start(SHOT_DELAY_TIME);
        }

        private void OnShotDelayUpdate()
        {
            // Flashes at 5 Hz, so the ratio swings from 0 to 1 and back every 0.2 s. At Time.time
            // 0.05 the sine is 1 and the colour is m_EndColor. This follows game time, not the
            // timer's progress.
            float ratio = 0.5f * (1f + Mathf.Sin(2f * Mathf.PI * SHOT_DELAY_FLASH_FREQUENCY * Time.time));
            m_CrosshairSprite.color =  Color.Lerp(m_StartColor, m_EndColor, ratio);
        }

        private void OnShoot()
        {
            // Cleared before the call so it fires only once per StartShot.
            if (m_OnShotDone != null) {
                Action<MortarShot> handler = m_OnShotDone;
                m_OnShotDone = null;
                
                handler(this);
            }
        }

        private void OnShadowUpdate()
        {
            // Triangle ratio: 0 at the start, 1 at the midpoint and 0 at the end. Timer ratios
            // 0.25 and 0.75 both give 0.5, which is then eased with OutQuart.
            float newRatio = 2f * (m_ShadowTimer.Ratio < 0.5f ? m_ShadowTimer.Ratio : (1 - m_ShadowTimer.Ratio));
            m_EasedRatio = EaseManager.Evaluate(Ease.OutQuart, EaseManager.ToEaseFunction(Ease.OutQuart), newRatio, 1f, 0, 0);

            UpdateShadowScale();
            UpdateShadowAlpha();
            UpdateShadowPosition();
        }

        private void UpdateShadowScale()
        {
            // In the first half the scale shrinks from 0.75 toward 0.5; in the second half it
            // grows from 0.5 back to 1. Both branches give 0.5 at the midpoint, where the eased
            // ratio is 1, so switching between them causes no jump.
            float startScale = m_ShadowTimer.Ratio < 0.5f ? SHADOW_START_SCALE : SHADOW_END_SCALE;
            m_CurrentShadowScale = Mathf.Lerp(startScale, SHADOW_MID_SCALE, m_EasedRatio);            

            m_ShadowScale.x = m_CurrentShadowScale;
            m_ShadowScale.y = m_CurrentShadowScale;
            m_ShadowScale.z = 1;

            m_ShadowAnchor.localScale = m_ShadowScale;
        }

        private void UpdateShadowAlpha()
        {
            // The cutoff is 0 at both ends and peaks at 0.2 at the midpoint.
            float shaderValue = Mathf.Lerp(MIN_ALPHA_CUTOFF, MAX_ALPHA_CUTOFF, m_EasedRatio);
            // Renderer.material gives this renderer its own material instance, so the cutoff does
            // not leak to other renderers sharing the material.
            m_ShadowRenderer.material.SetFloat(SHADOW_SHADER_PROPERTY, shaderValue);
        }

        private void UpdateShadowPosition()
        {
            // With CarTargetAimingStrategy the shadow heads for the live crosshair; otherwise it
            // heads for the destination fixed in BeginAiming. Travel uses the raw timer ratio, not
            // the eased one.
            Vector3 targetDestination = (m_AimingStrategy is CarTargetAimingStrategy ? m_CrosshairAnchor.position : m_ShotDestination.position);
            m_ShadowAnchor.transform.position = Vector3.Lerp(m_ShotOrigin.position, targetDestination, m_ShadowTimer.Ratio);
        }

        #endregion
    }
}
