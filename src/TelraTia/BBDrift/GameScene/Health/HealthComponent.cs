/*
 * Tracks an entity's current and maximum health and raises events for initialization, hits, heals
 * and depletion. Hits and heals clamp health to 0..MaxHealth and report only the amount actually
 * applied.
 */
namespace TelraTia.BBDrift.GameScene.Health
{
    using System;
    using UnityEngine;

    public class HealthComponent : MonoBehaviour
    {
        public event Action OnInitialized;
        public event Action OnHealthDepleted;
        public event Action<float> OnHit;
        public event Action<float> OnHealed;

        public bool IsInitialized => m_IsInitialized;
        public bool Invulnerable { get { return m_IsInvulnerable; } set { m_IsInvulnerable = value; } }
        public bool LockInvulnerable { get { return m_LockedInvulnerable; } set { m_LockedInvulnerable = value; } }

        public float MaxHealth { get; private set; }
        public float CurrentHealth { get; private set; }
        /// <summary>
        /// Before Initialize both values are 0, so this is NaN.
        /// </summary>
        public float Ratio { get { return CurrentHealth / MaxHealth; } }

        protected bool m_IsInitialized;
        protected bool m_IsInvulnerable;
        protected bool m_LockedInvulnerable;
        protected bool m_UseGodMode;

        public void Initialize(float maxHealth, bool useGodMode = false)
        {
            MaxHealth = maxHealth;
            CurrentHealth = maxHealth;
            m_IsInitialized = true;
            m_UseGodMode = useGodMode;

            if(OnInitialized != null)
            {
                OnInitialized.Invoke();
            }
        }

        public void Hit(float damage)
        {
            // Invulnerable hits still raise OnHit with 0, so listeners see the hit without any
            // health change.
            if(m_IsInvulnerable || m_LockedInvulnerable)
            {
                if (OnHit != null)
                {
                    OnHit.Invoke(0.0f);
                }
                return; ;
            }
            // Example: health 30 and damage 50 gives -20, which clamps to 0 with overflow 20, so
            // OnHit gets 30 and OnHealthDepleted fires.
            if (damage != 0.0f && CurrentHealth > 0)
            {
                CurrentHealth -= damage;
                float damageOverflow = ClampCurrentHealth();
                if(OnHit != null)
                {
                    OnHit.Invoke(damage - damageOverflow);
                }
                if(CurrentHealth == 0 && OnHealthDepleted != null)
                {
                    OnHealthDepleted.Invoke();
                }
            }
        }

        public void Heal(float amount)
        {
            // Example: health 90 of 100 and a heal of 25 gives 115, which clamps to 100 with
            // overflow 15, so OnHealed gets 10.
            if (amount != 0 && CurrentHealth < MaxHealth)
            {
                CurrentHealth += amount;
                float healOverflow = ClampCurrentHealth();
                if (OnHealed != null)
                {
                    OnHealed.Invoke(amount - healOverflow);
                }
            }
        }

        public void ForceHealthTo(float ratio)
        {
            // Lerp clamps the ratio to 0..1 and the result is rounded to a whole number: max 150
            // at ratio 0.333 gives 50. No event is raised.
            float amount = Mathf.RoundToInt(Mathf.Lerp(0, MaxHealth, ratio));
            CurrentHealth = amount;
        }

        /// <summary>
        /// Returns how far health lay outside the range before clamping.
        /// </summary>
        private float ClampCurrentHealth()
        {
            float clampedHP = Mathf.Clamp(CurrentHealth, 0, MaxHealth);
            float overflow = Mathf.Abs(CurrentHealth - clampedHP);
            CurrentHealth = clampedHP;

            return overflow;
        }
    }
}
