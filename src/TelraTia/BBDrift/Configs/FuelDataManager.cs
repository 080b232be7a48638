/*
 * Singleton owning the fuel configuration and a FuelRewardObserver; Initialize loads the
 * configuration before creating the observer, and PrewarmFuelData requests the instance at
 * startup.
 */
using UnityEngine;
using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.Configs
{
    public class FuelDataManager : Singleton<FuelDataManager>
    {
        private FuelConfiguration m_FuelConfiguration;
        private FuelRewardObserver m_FuelObserver;

        public FuelConfiguration FuelConfig {  get {  return m_FuelConfiguration; } }
        public FuelRewardObserver FuelObserver { get { return m_FuelObserver; } }

        protected override void Initialize()
        {
            base.Initialize();
            this.m_FuelConfiguration = ScriptableObject.CreateInstance<FuelConfiguration>();
            this.m_FuelConfiguration.Load();
            m_FuelObserver = new FuelRewardObserver();
        }

        /// <summary>
        /// Unity calls this static method after the first scene loads at startup.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void PrewarmFuelData()
        {
            Singleton<FuelDataManager>.PrewarmInstance();
        }
    }
}
