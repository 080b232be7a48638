using UnityEngine;

namespace TelraTia.BBDrift.Configs
{
    /// <summary>
    /// Holds the store's configurations: the coin packs sold for crystals and the order of the store's sections.
    /// </summary>
    public class StoreConfigDataManager : SingletonComponent<StoreConfigDataManager>
    {
        public CurrencyPackConfiguration CurrencyPackConfig { get; private set; }

        public StoreOrderingConfiguration OrderingConfig { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            CurrencyPackConfig = ScriptableObject.CreateInstance<CurrencyPackConfiguration>();
            CurrencyPackConfig.Load();

            OrderingConfig = ScriptableObject.CreateInstance<StoreOrderingConfiguration>();
            OrderingConfig.Load();
        }
    }
}
