using System;
using System.Collections.Generic;
using System.Globalization;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.FTUX;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// Decides when the store, fuel, starter-pack and backup upsells and the forced ads may show, keeps their
    /// timestamps in the save, and opens the upsells through the flow.
    /// </summary>
    public class UpsellController : Singleton<UpsellController>, IObserver
    {
        #region Constants

        private const string LAST_FUEL_AD_WATCHED_KEY = "UPSELL_LAST_FUEL_AD_WATCHED";
        private const string LAST_BACKUP_AD_KEY = "UPSELL_LAST_BACKUP_AD";
        private const string FASTER_FUEL_PURCHASE_DATE_KEY = "UPSELL_FASTER_FUEL_PURCHASE_DATE";
        private const string PURCHASED_FUEL_WITH_HARD_CURRENCY_KEY = "UPSELL_PURCHASED_FUEL_WITH_HARD_CURRENCY";
        private const string LAST_OPENED_STORE_KEY = "UPSELL_LAST_OPENED_STORE";
        private const string LAST_CHARACTER_UNLOCK_DATE_KEY = "UPSELL_LAST_CHARACTER_UNLOCK_DATE";
        private const string STORE_CHARACTER_PACK_APPEARANCE_DATE_KEY = "UPSELL_STORE_CHARACTER_PACK_APPEARANCE_DATE";
        private const string HAS_PURCHASED_STARTER_PACK_KEY = "UPSELL_HAS_PURCHASED_STARTER_PACK";

        private const string GO_TO_STORE_ACTION = "GO_TO_STORE";
        private const string UPSELL_REQUIRED_HARD_CURRENCY_PARAM = "UPSELL_REQUIRED_HARD_CURRENCY";
        private const string UPSELL_REQUIRED_SOFT_CURRENCY_PARAM = "UPSELL_REQUIRED_SOFT_CURRENCY_KEY";
        private const string GO_TO_UPSELL_CHARACTER_POPUP_ACTION = "GO_TO_UPSELL_CHARACTER_POPUP";
        private const string CAR_TYPE_PARAM = "CAR_TYPE";
        private const string FORCED_PURCHASE_UPSELL_PARAM = "FORCED_PURCHASE_UPSELL";

        #endregion

        #region Fields

        private int m_RequiredSoftCurrency;
        private Action m_OnSoftCurrencyPurchased;
        private View m_UpsellStore;

        #endregion

        #region Properties

        public UpsellConfiguration Config { get; private set; }

        /// <summary>
        /// Set when the player can newly afford a locked character.
        /// </summary>
        public bool HaveNewlyAffordCharacter { get; set; }

        public int LoopsBetweenForcedAds
        {
            get { return Config.UpsellConfigData.LoopsBetweenForcedAds; }
        }

        /// <summary>
        /// Time before the empty-fuel ad may show again (zero or less: it may show).
        /// </summary>
        public TimeSpan TimeLeftUntilNextEmptyFuelAd
        {
            get
            {
                DateTime next = LoadDate(LAST_FUEL_AD_WATCHED_KEY, DateTime.MinValue)
                    .AddHours(FuelDataManager.Instance.FuelConfig.ActiveConfig.EmptyFuelAdIntervalHours);
                return next - DateTime.Now;
            }
        }

        public DateTime LastFuelAdWatched
        {
            set { SaveDate(LAST_FUEL_AD_WATCHED_KEY, value); }
        }

        public DateTime LastBackupAd
        {
            set { SaveDate(LAST_BACKUP_AD_KEY, value); }
        }

        public DateTime FasterFuelPurchaseDate
        {
            set { SaveDate(FASTER_FUEL_PURCHASE_DATE_KEY, value); }
        }

        /// <summary>
        /// Time left of the purchased faster fuel refill (zero or less: none is running).
        /// </summary>
        public TimeSpan TimeLeftForPurchasedFasterFuel
        {
            get
            {
                DateTime end = LoadDate(FASTER_FUEL_PURCHASE_DATE_KEY, DateTime.MinValue)
                    .AddHours(FuelDataManager.Instance.FuelConfig.ActiveConfig.UpsellFasterRefillDurationHours);
                return end - DateTime.Now;
            }
        }

        public int PurchasedFuelWithHardCurrencyCount
        {
            get { return SaveManager.Instance.Load(PURCHASED_FUEL_WITH_HARD_CURRENCY_KEY, 0); }
            set { SaveManager.Instance.Save(PURCHASED_FUEL_WITH_HARD_CURRENCY_KEY, value); }
        }

        public DateTime LastOpenedStore
        {
            set { SaveDate(LAST_OPENED_STORE_KEY, value); }
        }

        public DateTime LastCharacterUnlockDate
        {
            get { return LoadDate(LAST_CHARACTER_UNLOCK_DATE_KEY, DateTime.MinValue); }
            set { SaveDate(LAST_CHARACTER_UNLOCK_DATE_KEY, value); }
        }

        /// <summary>
        /// When the store's character pack first showed; null until it has.
        /// </summary>
        public DateTime? StoreCharacterPackAppearanceDate
        {
            get
            {
                if (!SaveManager.Instance.ContainsKey(STORE_CHARACTER_PACK_APPEARANCE_DATE_KEY))
                {
                    return null;
                }

                return LoadDate(STORE_CHARACTER_PACK_APPEARANCE_DATE_KEY, DateTime.MinValue);
            }
            set
            {
                if (value.HasValue)
                {
                    SaveDate(STORE_CHARACTER_PACK_APPEARANCE_DATE_KEY, value.Value);
                }
                else
                {
                    SaveManager.Instance.Remove(STORE_CHARACTER_PACK_APPEARANCE_DATE_KEY);
                }
            }
        }

        public bool HasPurchasedStarterPack
        {
            get { return SaveManager.Instance.Load(HAS_PURCHASED_STARTER_PACK_KEY, false); }
            set { SaveManager.Instance.Save(HAS_PURCHASED_STARTER_PACK_KEY, value); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Whether the backup (continue) may be offered for an ad: its cooldown since the last one has passed.
        /// </summary>
        public bool IsBackupContinueAd()
        {
            DateTime lastBackupAd = LoadDate(LAST_BACKUP_AD_KEY, DateTime.MinValue);
            return DateTime.Now - lastBackupAd >= TimeSpan.FromMinutes(Config.UpsellConfigData.BackupAdCooldownMinutes);
        }

        /// <summary>
        /// Time left of a store pack that is available for the given time from its first appearance; the whole time
        /// while it has not appeared yet.
        /// </summary>
        public TimeSpan TimeLeftForStorePack(TimeSpan available)
        {
            DateTime? appearance = StoreCharacterPackAppearanceDate;
            if (!appearance.HasValue)
            {
                return available;
            }

            return appearance.Value + available - DateTime.Now;
        }

        /// <summary>
        /// Opens the store on the crystal packs, for a purchase that needs the given amount of crystals.
        /// </summary>
        public void ShowGemPacksUpsell(int requiredHardCurrency)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(UPSELL_REQUIRED_HARD_CURRENCY_PARAM, requiredHardCurrency);

            ShowUpsell(GO_TO_STORE_ACTION, parameters, null);
        }

        /// <summary>
        /// Opens the store on the coin packs, for a purchase that needs the given amount of coins; onPurchased is
        /// called when the player leaves the store with those coins.
        /// </summary>
        public void ShowNotEnoughSoftCurrencyUpsell(int requiredSoftCurrency, Action onPurchased)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(UPSELL_REQUIRED_SOFT_CURRENCY_PARAM, requiredSoftCurrency);

            m_RequiredSoftCurrency = requiredSoftCurrency;
            m_OnSoftCurrencyPurchased = onPurchased;
            ShowUpsell(GO_TO_STORE_ACTION, parameters, () =>
            {
                m_UpsellStore = FlowManager.Instance.CurrentView;
                FlowManager.Instance.RegisterObserver(this);
            });
        }

        /// <summary>
        /// Once the flow has left the store of a coin upsell, makes the purchase that waited for the coins if the
        /// player bought them.
        /// </summary>
        public void OnNotify(ISubject subject, object args)
        {
            if (m_UpsellStore != null)
            {
                return;
            }

            FlowManager.Instance.UnregisterObserver(this);
            if (PlayerFunds.GetAmount<SoftCurrency>() >= m_RequiredSoftCurrency && m_OnSoftCurrencyPurchased != null)
            {
                m_OnSoftCurrencyPurchased();
            }
        }

        /// <summary>
        /// Offers the onboarding's forced second character.
        /// </summary>
        public void ShowFTUXCharacterUpsell()
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(CAR_TYPE_PARAM, SingletonComponent<FTUXManager>.Instance.ForcedPurchaseCharacter);
            parameters.Add(FORCED_PURCHASE_UPSELL_PARAM, true);

            ShowUpsell(GO_TO_UPSELL_CHARACTER_POPUP_ACTION, parameters, null);
        }

        #endregion

        #region Initialization

        protected override void Initialize()
        {
            base.Initialize();

            Config = ScriptableObject.CreateInstance<UpsellConfiguration>();
            Config.Load();
        }

        #endregion

        #region Private Methods

        private void ShowUpsell(string action, Dictionary<string, object> parameters, Action callback)
        {
            Singleton<UserPropertyTracking>.Instance.UpsellSeen();
            FlowManager.Instance.TriggerAction(action, parameters, callback, LoadSceneMode.Additive);
        }

        private static DateTime LoadDate(string key, DateTime defaultDate)
        {
            string date = SaveManager.Instance.Load(key, string.Empty);
            return string.IsNullOrEmpty(date) ? defaultDate : DateTime.Parse(date, CultureInfo.InvariantCulture);
        }

        private static void SaveDate(string key, DateTime date)
        {
            SaveManager.Instance.Save(key, date.ToString(CultureInfo.InvariantCulture));
        }

        #endregion
    }
}
