/*
 * A currency pickup that decides at initialization whether it is hard or soft currency by asking
 * the hard currency spawn controller, then swaps in the matching animation, particles and
 * attribute ID. When collected it plays the matching sound and gives that currency to the
 * collector. If no spawn controller is found, the flag and the visuals are left unchanged.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.GameScene;
using TelraTia.BudgeAnimations;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class DynamicHardCurrencyPickup : Pickup
    {
        [SerializeField]
        private string m_SoftCurrencyAnimation;

        [SerializeField]
        private string m_HardCurrencyAnimation;

        [Space]
        [SerializeField]
        private ParticleSystem m_SoftCurrencyParticles;

        [SerializeField]
        private ParticleSystem m_HardCurrencyParticles;

        [SerializeField]
        private AudioClip m_SoftCurrencySFX;

        [SerializeField]
        private AudioClip m_HardCurrencySFX;

        private BudgeAnimatorStarter m_AnimatorStarter;

        private bool m_IsHardCurrency = false;

        /// <summary>
        /// Hard currency uses a fixed amount from the pickups config. Soft currency asks the data
        /// manager for its amount each time the property is read.
        /// </summary>
        private int GivenAmount
        {
            get
            {
                if(m_IsHardCurrency)
                {
                    return Singleton<PickupsDataManager>.Instance.PickupsConfigData.HardCurrencyPickupAmount;
                }

                return Singleton<PickupsDataManager>.Instance.GivenSoftCurrencyAmount();
            }
        }

        protected override void Awake()
        {
            base.Awake();

            m_AnimatorStarter = GetComponentInChildren<BudgeAnimatorStarter>();
        }

        protected override void InternalInit()
        {
            base.InternalInit();

            var hcSpawner = InGameServiceLocator.Instance.GetService<HardCurrencySpawnController>();

            if( hcSpawner != null )
            {
                m_IsHardCurrency = hcSpawner.ShouldSpawnHardCurrency();

                if( m_IsHardCurrency )
                {
                    m_AnimatorStarter.AnimationToStart = m_HardCurrencyAnimation;
                    m_BakedInParticles = m_HardCurrencyParticles;
                    // This is reported right away, so the controller lowers its pool and picks the
                    // next spawn point before another pickup asks.
                    hcSpawner.HardCurrencySpawned();

                    Data.m_AttributeID = "HardCurrencyPickup";
                }
                else
                {
                    m_AnimatorStarter.AnimationToStart = m_SoftCurrencyAnimation;
                    m_BakedInParticles = m_SoftCurrencyParticles;

                    Data.m_AttributeID = "SoftCurrencyPickup";
                }
            }
        }

        protected override void OnPickedUp()
        {
            base.OnPickedUp();

            // This relies on the flag set in InternalInit, and base.OnPickedUp runs first.
            if( m_IsHardCurrency )
            {
                AudioManager.Instance.PlaySFX( m_HardCurrencySFX );
                m_Collector.GiveCurrency<HardCurrency>( GivenAmount );
            }
            else
            {
                AudioManager.Instance.PlaySFX( m_SoftCurrencySFX );
                m_Collector.GiveCurrency<SoftCurrency>( GivenAmount );
            }
        }
    }
}
