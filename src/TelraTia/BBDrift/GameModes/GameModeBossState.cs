using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameModes.Bosses;
using TelraTia.BBDrift.VFX;
using UnityEngine;

namespace TelraTia.BBDrift.GameModes
{
    /// <summary>
    /// A boss fight: its main part lasts until the boss is defeated. When the player enters the boss's trigger
    /// zone the boss is introduced (banner, boss music, the boss colour ramp); the subclasses register their boss,
    /// hook its death, restrict the player's zone and start the rain.
    /// </summary>
    public class GameModeBossState : GameModeState
    {
        #region Fields

        [SerializeField] protected InGameInfoPanel m_InfoPanel = null;
        [SerializeField] protected string m_BossIntroLocalizedKey = null;
        [SerializeField] protected RainController m_RainController = null;
        [SerializeField] protected AudioClip m_BossMusic = null;

        [Header("Colorize")]
        [SerializeField] protected MultiColorRampData.sColorRamp m_MainRamp = null;
        [SerializeField] protected MultiColorRampData.sColorRamp m_BossRamp = null;
        [SerializeField] protected float m_ColorizeDuration = 1f;

        protected GameEntity m_Boss;
        protected bool m_IsBossDefeated;

        #endregion

        public GameModeBossState() : base()
        {
        }

        public override float RemainingDistanceInUnits
        {
            get { return -1; }
        }

        #region State Overrides

        public override void OnBegin()
        {
            m_Boss = null;
            m_IsBossDefeated = false;

            base.OnBegin();
        }

        /// <summary>
        /// Waits for the player to reach the boss trigger zone of the spawned entities to introduce the boss.
        /// </summary>
        public override void OnGameEntitiesSpawned(List<GameEntity> spawnedEntities)
        {
            base.OnGameEntitiesSpawned(spawnedEntities);

            for (int i = 0; i < spawnedEntities.Count; ++i)
            {
                BossTriggerZone bossTriggerZone = spawnedEntities[i].GetComponentInChildren<BossTriggerZone>();
                if (bossTriggerZone != null)
                {
                    bossTriggerZone.OnBossTriggered += ShowBossIntroSequence;
                }
            }
        }

        protected override bool IsMainConditionComplete()
        {
            return m_IsBossDefeated;
        }

        #endregion

        #region Boss

        /// <summary>
        /// Keeps the boss of this fight.
        /// </summary>
        public virtual void RegisterBoss(GameEntity bossEntity)
        {
            m_Boss = bossEntity;
        }

        /// <summary>
        /// Shows the boss banner, starts the boss music and recolours to the boss ramp.
        /// </summary>
        protected virtual void ShowBossIntroSequence(string bossName)
        {
            if (m_InfoPanel != null)
            {
                m_InfoPanel.BeginSequence(bossName, m_BossIntroLocalizedKey);
            }

            InGameServiceLocator.Instance.GetService<GameModeController>().TelemetryData.BossStarted();

            if (GameModeContext.Colorizer != null)
            {
                GameModeContext.Colorizer.BeginTransition(m_MainRamp, m_BossRamp, m_ColorizeDuration);
            }

            PlayBossMusic();
        }

        /// <summary>
        /// Ends the fight: the player's zone is free again and the colours go back to the main ramp.
        /// </summary>
        protected virtual void OnBossDefeated()
        {
            m_IsBossDefeated = true;

            m_PlayerCar.MovementController.RestrictZoneAroundEdge(0f, 0f, 0f, 0f);

            if (GameModeContext.Colorizer != null)
            {
                GameModeContext.Colorizer.BeginTransition(m_BossRamp, m_MainRamp, m_ColorizeDuration);
            }
        }

        protected void PlayBossMusic()
        {
            if (m_BossMusic != null)
            {
                AudioManager.Instance.PlayMusic(m_BossMusic);
            }
        }

        #endregion
    }
}
