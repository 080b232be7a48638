/*
 * Specializes the flying boss for the Heli. It loads HeliConfig, hands it and the current
 * difficulty to the firing component, and sets health from the config scaled by the global boss
 * health multiplier. An engine sound loop runs from the end of the intro until death or
 * destruction, keyed by type name plus instance id so the same key starts and stops it.
 */
#pragma warning disable 0649
#pragma warning disable 0414

using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Enemy;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// Class that wraps behaviour for Heli boss enemy.
    /// </summary>
    public class HeliEntity : FlyingBossEntity
    {
        [Header("Engine SFX")]
        [SerializeField]
        private AudioClip m_StartSFX;
        [SerializeField]
        private AudioClip m_LoopSFX;
        [SerializeField]
        private AudioClip m_EndSFX;

        protected HeliConfig m_Configs;

        protected override void LoadConfigs()
        {
            base.LoadConfigs();

            // Runs after the base configs are loaded, so the Heli config is available for the
            // InitFiring and InitHealth overrides.
            m_Configs = ConfigLoader.Instance.HeliConfig;
        }

        protected override void InitFiring()
        {
            // The firing component is configured before the base firing setup runs.
            m_FiringComponent.Init(m_Configs, m_CurrentDifficulty);

            base.InitFiring();
        }

        public override void OnIntroDone()
        {
            base.OnIntroDone();
            // Start engine loop
            AudioManager.Instance.PlayLoopingSFX(GetType().Name + GetInstanceID(), m_StartSFX, m_LoopSFX, m_EndSFX);
        }

        protected override void InitHealth()
        {
            // Health is indexed by difficulty without clamping, so the list needs an entry for
            // every difficulty used.
            m_HealthComponent.Initialize(m_Configs.Health[m_CurrentDifficulty] * GlobalDifficultyScaler.Instance.BossHealthMultiplier);
        }

        protected override void OnDestroy()
        {
            // Unlike OnDeath, this path skips stopping the loop when no audio manager instance
            // exists.
            if (!AudioManager.IsInstanceNull)
            {
                // Stop engine loop
                AudioManager.Instance.StopLoopingSFX(GetType().Name + GetInstanceID());
            }

            base.OnDestroy();
        }

        protected override void OnDeath()
        {
            // Stop engine loop
            AudioManager.Instance.StopLoopingSFX(GetType().Name + GetInstanceID());

            base.OnDeath();
        }
    }
}
