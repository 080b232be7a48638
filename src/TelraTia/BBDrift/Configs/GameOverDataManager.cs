/*
 * Singleton that creates and loads a GameOverConfiguration in Initialize and exposes its Data,
 * each read returning a copy of the struct.
 */
using UnityEngine;
using TelraTia.JsonUtilities;
using TelraTia.Extensions;
using TelraTia.BBDrift.Common;
using Newtonsoft.Json;

namespace TelraTia.BBDrift.Configs
{
    public class GameOverDataManager : Singleton<GameOverDataManager>
    {
        private GameOverConfiguration m_Config;

        public GameOverConfiguration.GameOverConfigData Data { get { return m_Config.Data; } }

        protected override void Initialize()
        {
            base.Initialize();
            this.m_Config = ScriptableObject.CreateInstance<GameOverConfiguration>();
            this.m_Config.Load();
        }
    }
}
