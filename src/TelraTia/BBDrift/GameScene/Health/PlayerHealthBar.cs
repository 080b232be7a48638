/*
 * Player health bar drawn as two shader-driven sprites: the main fill, and a difference strip
 * behind it coloured for health lost or gained. After each change there is a 0.25 s pause, then
 * the two bars converge on the new ratio over 0.5 s. On a loss the fill drops at once and the
 * strip shrinks after it; on a gain the strip jumps ahead and the fill catches up. Below 20%
 * health the fill's alpha pulses.
 */
namespace TelraTia.BBDrift.GameScene.Health
{
    using UnityEngine;

    public class PlayerHealthBar : BaseHealthBar
    {
        [SerializeField] private Color m_HealthGainedColor;
        [SerializeField] private Color m_HealthRemovedColor;
        [SerializeField] AlriLix m_HealthBarSprite;
        [SerializeField] private AlriLix m_HealthBarBackgroundSprite;
        [SerializeField] private AlriLix m_HealthDifferenceSprite;

        private float m_AnimationStartTime;
        private float m_AnimationStartRatio = 1.0f;
        private float m_HealthBarWidth;

        private Color m_BarData = new Color(1.0f, 1.0f, 1.0f);
        private Color m_HealthDifferenceData = new Color(1.0f, 1.0f, 1.0f);

        private bool m_IsLoosingHP = true;

        private const float MIN_HEALTH_BAR_REMAINING = 0.04f;
        private const float HEALTH_CHANGE_ANIMATION_TIME = 0.5f;
        private const float HEALTH_CHANGE_ANIMATION_START_DELAY = 0.25f;
        private const float ALPHA_SIN_AMPLITUDE = 0.5f;
        private const float ALPHA_SIN_BASE = 0.5f;
        private const float LOW_HP_ANIM_SPEED = 6.0f;

        /// <summary>
        /// Negative during the start delay; reaches HEALTH_CHANGE_ANIMATION_TIME 0.75 s after the
        /// last change.
        /// </summary>
        private float CurrentAnimationTime { get { return Time.time - m_AnimationStartTime - HEALTH_CHANGE_ANIMATION_START_DELAY; } }

        /// <summary>
        /// AnimateLowHP must run first because it writes the alpha that DrawFillBar pushes to the
        /// sprite.
        /// </summary>
        private void LateUpdate()
        {
            AnimateLowHP();
            DrawFillBar();
        }

        protected override void OnHit(float damage)
        {
            AnimateHPChange(-damage);
        }

        protected override void OnHeal(float amount)
        {
            AnimateHPChange(amount);
        }

        protected override void OnLayoutUI() { }

        private void DrawFillBar()
        {
            float gainedAnimationRemaping;
            float lostAnimationRemapping;
            float animationSabilizeTime;

            // Holds the x extent, which is half the sprite's width, so the edges below are the
            // centre minus and plus it.
            m_HealthBarWidth = m_HealthBarSprite.MeshRenderer.bounds.extents.x;

            // Lerp clamps t to 0..1, so each bar holds its start value while its remap is negative
            // and settles on the current ratio once the remap exceeds 1.
            if (m_IsLoosingHP == false)
            {
                gainedAnimationRemaping = CurrentAnimationTime / HEALTH_CHANGE_ANIMATION_TIME;
                lostAnimationRemapping = gainedAnimationRemaping;
                animationSabilizeTime = 1.0f;
                if(CurrentAnimationTime < 0.0f)
                {
                    lostAnimationRemapping = 0.0f;
                }
            }
            else
            {
                gainedAnimationRemaping = CurrentAnimationTime / HEALTH_CHANGE_ANIMATION_TIME;
                lostAnimationRemapping = 1.0f;
                animationSabilizeTime = gainedAnimationRemaping;
                if (CurrentAnimationTime < 0.0f)
                {
                    animationSabilizeTime = 0.0f;
                }
            }

            m_BarData.g = m_HealthBarSprite.gameObject.transform.position.x - m_HealthBarWidth;
            m_BarData.b = m_HealthBarSprite.gameObject.transform.position.x + m_HealthBarWidth;
            // Unlike the difference strip, the fill keeps a 4% minimum while any health remains.
            m_BarData.r = Mathf.Lerp(m_AnimationStartRatio, m_HealthComponent.Ratio, lostAnimationRemapping);

            if (m_BarData.r > 0)
            {
                m_BarData.r = Mathf.Max(MIN_HEALTH_BAR_REMAINING, m_BarData.r);
            }
            m_HealthBarSprite.color = m_BarData;

            m_HealthDifferenceData.g = m_HealthDifferenceSprite.gameObject.transform.position.x - m_HealthBarWidth;
            m_HealthDifferenceData.b = m_HealthDifferenceSprite.gameObject.transform.position.x + m_HealthBarWidth;
            m_HealthDifferenceData.r = Mathf.Lerp(m_AnimationStartRatio, m_HealthComponent.Ratio, animationSabilizeTime);
            m_HealthDifferenceSprite.color = m_HealthDifferenceData;
        }

        private void AnimateHPChange(float difference)
        {
            if(difference != 0.0f)
            {
                m_IsLoosingHP = (difference < 0.0f);
                if (m_IsLoosingHP)
                {
                    // Setting sharedMaterial changes the colour for every renderer that uses that
                    // material.
                    m_HealthDifferenceSprite.MeshRenderer.sharedMaterial.color = m_HealthRemovedColor;
                }
                else
                {
                    m_HealthDifferenceSprite.MeshRenderer.sharedMaterial.color = m_HealthGainedColor;
                }

                // The start ratio is the health before this change, e.g. health 60 of 100 after a
                // hit of 20 gives 0.8. A change arriving inside the delay keeps the earlier start,
                // so the animation spans both changes.
                if (CurrentAnimationTime > 0.0f)
                {
                    m_AnimationStartRatio = Mathf.Clamp01((HealthComponent.CurrentHealth - difference) / HealthComponent.MaxHealth);
                }
                m_AnimationStartTime = Time.time;
            }
        }

        private void AnimateLowHP()
        {
            float newAlpha = 1.0f;
            if (m_HealthComponent.Ratio <= 0.2f)
            {
                // Alpha swings between 0 and 1 with a period of about 1.05 s (2π/6); once the
                // change animation has ended, the strip colour is set back to the loss colour.
                newAlpha = ALPHA_SIN_BASE + ALPHA_SIN_AMPLITUDE * Mathf.Sin(LOW_HP_ANIM_SPEED * Time.time + Mathf.PI);
                if (CurrentAnimationTime >= HEALTH_CHANGE_ANIMATION_TIME + HEALTH_CHANGE_ANIMATION_START_DELAY)
                {
                    m_HealthDifferenceSprite.MeshRenderer.sharedMaterial.color = m_HealthRemovedColor;
                }
            }
            m_BarData.a = newAlpha;
        }
    }
}
