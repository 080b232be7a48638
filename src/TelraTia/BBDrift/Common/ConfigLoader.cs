using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Enemy;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.Score;
using TelraTia.Configurations;
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// Holds the gameplay tuning configurations: each one is created and loaded on its first use.
    /// </summary>
    public class ConfigLoader : Singleton<ConfigLoader>
    {
        private DynamicHardCurrencyConfig m_HardCurrencyConfig;
        private HelicopterPatternConfig m_HelicopterPatternConfig;
        private HeliConfig m_HeliConfig;
        private PlaneConfig m_PlaneConfig;
        private MortarConfig m_MortarConfig;
        private MortarPatternConfig m_MortarPatternConfig;
        private EnemyConfig m_EnemyConfig;
        private GameModeControllerConfig m_GameModeConfig;
        private BoostConfig m_BoostConfig;
        private FTUXConfig m_FTUXConfig;
        private ScoreConfig m_ScoreConfig;
        private SegmentConfig m_SegmentConfig;

        #region Properties

        public DynamicHardCurrencyConfig HardCurrencyConfig
        {
            get { return GetConfig(ref m_HardCurrencyConfig); }
        }

        public HelicopterPatternConfig HelicopterPatternConfig
        {
            get { return GetConfig(ref m_HelicopterPatternConfig); }
        }

        public HeliConfig HeliConfig
        {
            get { return GetConfig(ref m_HeliConfig); }
        }

        public PlaneConfig PlaneConfig
        {
            get { return GetConfig(ref m_PlaneConfig); }
        }

        public MortarConfig MortarConfig
        {
            get { return GetConfig(ref m_MortarConfig); }
        }

        public MortarPatternConfig MortarPatternConfig
        {
            get { return GetConfig(ref m_MortarPatternConfig); }
        }

        public EnemyConfig EnemyConfig
        {
            get { return GetConfig(ref m_EnemyConfig); }
        }

        public GameModeControllerConfig GameModeConfig
        {
            get { return GetConfig(ref m_GameModeConfig); }
        }

        public BoostConfig BoostConfig
        {
            get { return GetConfig(ref m_BoostConfig); }
        }

        public FTUXConfig FTUXConfig
        {
            get { return GetConfig(ref m_FTUXConfig); }
        }

        public ScoreConfig ScoreConfig
        {
            get { return GetConfig(ref m_ScoreConfig); }
        }

        public SegmentConfig SegmentConfig
        {
            get { return GetConfig(ref m_SegmentConfig); }
        }

        #endregion

        private static T GetConfig<T>(ref T config) where T : DynamicConfiguration
        {
            if (config == null)
            {
                config = ScriptableObject.CreateInstance<T>();
                config.Load();
            }

            return config;
        }
    }
}
