/*
 * Reconfigures a child flying boss for a scripted first-encounter fight and ends that fight early
 * once the boss's health falls far enough. Init finds the boss, loads a replacement pattern set
 * from an asset bundle, applies difficulty, anchor, damage and health overrides, and subscribes to
 * the boss's hits and to the FTUX handler's panel-done event. OnHit compares the health ratio with
 * a threshold and calls TriggerEndOfFight, which moves the state from ACTIVE to LEAVING so the
 * end-of-fight steps run once. FlyAway runs when the handler raises its panel-done event.
 */
namespace TelraTia.BBDrift.GameScene
{
    using UnityEngine;
    using TelraTia.BBDrift.Common;
    using TelraTia.BBDrift.Enemy;
    using TelraTia.BBDrift.FTUX;
    using TelraTia.BBDrift.GameScene.Health;

    public class BossFTUXOverride : MonoBehaviour
    {
        private const float FLY_AWAY_DELAY = 2.0f;
        private const float OVERRIDE_TOP_BUFFER = 0.35f;
        private const float OVERRIDE_SCREEN_HEIGHT_AVAILABLE = 0.05f;
        private const float END_FIGHT_MMUSIC_VOLUME = 0.5f;

        private const string OVERRIDE_PATTERN_ASSET_PATH = "Prefabs/Projectiles/OverrideHeliPatterns/FTUXMegatron";

        /// <summary>
        /// The flyAway SFX to play when megatron is done with the FTUX.
        /// </summary>
        [SerializeField]
        private AudioClip m_FlyAway = null;

        private FlyingBossEntity m_FlyingBoss;
        private HealthComponent m_HealthComponent;
        private BossFTUXState m_State;
        private GameOverFTUXHandler m_FTUXHandler;
        /// <summary>
        /// Replaced in SetMinHealthThreshold by the FTUXManager value; with 0.5 the fight ends once
        /// health is at or below half.
        /// </summary>
        private float m_FirstBossMinHealthRatioBeforeForceEnd = 0.5f;

        /// <summary>
        /// ACTIVE is the zero value, so it is also what m_State holds before Init assigns it.
        /// </summary>
        public enum BossFTUXState : int
        {
            ACTIVE = 0,
            LEAVING
        }

        public void Init()
        {
            m_FlyingBoss = GetComponentInChildren<FlyingBossEntity>();

            if (m_FlyingBoss != null)
            {
                HelicopterScriptedPattern overridePattern = AssetBundleHelper.Instance.GetAssetFromBundle<HelicopterScriptedPattern>("bumblebee_resources", OVERRIDE_PATTERN_ASSET_PATH, false);
                // If the asset isn't found, the boss keeps the scripted patterns it already had.
                if (overridePattern != null)
                {
                    m_FlyingBoss.SetScriptedPatterns(overridePattern.m_Patterns);
                }

                OverrideDifficulty();
                m_FlyingBoss.OverrideBossAnchors(OVERRIDE_TOP_BUFFER, OVERRIDE_SCREEN_HEIGHT_AVAILABLE);

                OverrideFiringComponent();
                // Health is re-initialized before SetMinHealthThreshold reads HealthComponent and
                // attaches OnHit, so the threshold is measured against the FTUX health.
                OverrideHealth();

                SetMinHealthThreshold();

                m_State = BossFTUXState.ACTIVE;
            }

            m_FTUXHandler = InGameServiceLocator.Instance.GetService<GameOverFTUXHandler>();

            // Removing before adding keeps FlyAway subscribed once even if Init runs more than
            // once.
            m_FTUXHandler.OnMegatronFTUXPanelDone -= FlyAway;
            m_FTUXHandler.OnMegatronFTUXPanelDone += FlyAway;
        }

        public void TriggerEndOfFight()
        {
            // The state guard makes this one-shot: every later hit under the threshold calls it
            // again, but nothing happens once LEAVING.
            if (m_State == BossFTUXState.ACTIVE)
            {
                m_State = BossFTUXState.LEAVING;

                SetInvulnerable();

                m_FTUXHandler.FTUXMegatronEndFight();

                m_FlyingBoss.OnPlayerDied();

                // Music is only lowered here; FlyAway later fades it again and plays the departure
                // sound.
                AudioManager.Instance.SetMusicVolume(END_FIGHT_MMUSIC_VOLUME);
            }
        }

        public void FlyAway()
        {
            AudioManager.Instance.FadeMusicVolume(0.5f, 0f);
            AudioManager.Instance.PlaySFX(m_FlyAway);
            m_FlyingBoss.FlyAway();
        }

        private void OverrideFiringComponent()
        {
            float damageOverride = FTUXManager.Instance.FTUXBossOverrideDamage;

            m_FlyingBoss.FiringComponent.OverrideDamage(damageOverride);
        }

        private void OverrideHealth()
        {
            float healthOverride = FTUXManager.Instance.FTUXBossOverrideHealth;
            // A zero or negative override leaves the boss's configured health untouched.
            if (healthOverride > 0f)
            {
                m_FlyingBoss.HealthComponent.Initialize(healthOverride, false);
            }
        }

        private void SetInvulnerable()
        {
            m_FlyingBoss.SetInvulnerable();
        }

        private void OverrideDifficulty()
        {
            m_FlyingBoss.OverrideDifficulty(BossDataManager.Instance.FinalBossDifficulty);
        }

        private void SetMinHealthThreshold()
        {
            m_FirstBossMinHealthRatioBeforeForceEnd = FTUXManager.Instance.FirstBossMinHealthRatioBeforeForceEnd;
            m_HealthComponent = m_FlyingBoss.HealthComponent;
            m_HealthComponent.OnHit += OnHit;
        }

        private void OnHit(float amount)
        {
            // Example with a 0.5 threshold: a ratio of 0.52 keeps the fight going, while a hit
            // that leaves 0.5 or less ends it.
            if (m_HealthComponent.Ratio <= m_FirstBossMinHealthRatioBeforeForceEnd)
            {
                TriggerEndOfFight();
            }
        }
    }
}
