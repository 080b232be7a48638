/*
 * Keeps per-player counters for game loops and related events in a singleton: ads, fuel, upgrades,
 * purchases, upsells and app launches. Each int setter writes its value to SaveManager under its
 * own key straight away, and Initialize reloads them all, so the values survive restarts.
 * HasCompletedLoop and FailedLastLoop live only in memory. It also listens to the hard currency
 * funds, and any drop resets LoopsSinceHardCurrencyPurchase to 0. Each call to Initialize counts
 * one app launch.
 */
using TelraTia.BBDrift.Currencies;
using TelraTia.VirtualCurrencies;

namespace TelraTia.BBDrift
{
    public class GameStatistics : Singleton<GameStatistics>
    {
        /// <summary>
        /// Each key names one saved value. Renaming a key makes existing saves load the fallback
        /// value for it.
        /// </summary>
        const string GAME_LOOPS_COMPLETED = "GAME_LOOPS_COMPLETED";
        const string GAME_LOOPS_SINCE_AD = "GAME_LOOPS_SINCE_AD";
        const string GAME_LOOPS_SINCE_AD_PROMPT = "GAME_LOOPS_SINCE_AD_PROMPT";
        const string GAME_LOOPS_SINCE_EMPTY_FUEL = "GAME_LOOPS_SINCE_EMPTY_FUEL";
        const string STAT_UPGRADES_SINCE_LAST_SPAWN = "STAT_UPGRADES_SINCE_LAST_SPAWN";
        const string GAME_LOOPS_SINCE_STAT_UPGRADE = "GAME_LOOPS_SINCE_STAT_UPGRADE";
        const string GAME_LOOPS_SINCE_HC_PURCHASE = "GAME_LOOPS_SINCE_HC_PURCHASE";
        const string TIMES_PROMPTED_FUEL_AD = "TIMES_PROMPTED_FUEL_AD";
        const string TRIED_TO_SHOW_AD = "TRIED_TO_SHOW_AD";
        const string GAME_LOOPS_SINCE_LAST_IN_APP_PURCHASE = "GAME_LOOPS_SINCE_LAST_IN_APP_PURCHASE";
        const string GAME_LOOPS_SINCE_LAST_DOUBLE_CURRENCY = "GAME_LOOPS_SINCE_LAST_DOUBLE_CURRENCY";
        const string GAME_LOOPS_SINCE_LAST_CHARACTER_UPSELL = "GAME_LOOPS_SINCE_LAST_CHARACTER_UPSELL";
        const string GAME_LOOPS_SINCE_LAST_BACKUP_UPSELL = "GAME_LOOPS_SINCE_LAST_BACKUP_UPSELL";
        const string GAME_LOOPS_SINCE_LAST_CHARACTER_UNLOCK = "GAME_LOOPS_SINCE_LAST_CHARACTER_UNLOCK";
        const string NUM_APP_LAUNCHES = "NUM_APP_LAUNCHES";
        /// <summary>
        /// Used as the load fallback for two counters, so they start at -1 rather than 0. This
        /// keeps a fresh save distinct from a counter that was just reset to 0.
        /// </summary>
        const int DEFAULT_NON_ZERO_LOOP_COUNT = -1;

        int m_LoopsCompleted;
        int m_LoopsSinceAdPrompt;
        int m_LoopsSinceAds;
        int m_LoopsSinceEmptyFuel;
        int m_StatUpgradesSinceLastHardCurrencySpawn;
        int m_LoopsSinceStatUpgrade;

        /// <summary>
        /// The last hard-currency amount seen. Each change is compared with it to detect a drop.
        /// </summary>
        float m_PreviousHardCurrencyFunds;
        int m_LoopsSinceHardCurrencyPurchase;

        /// <summary>
        /// These two flags are never saved, so they start false in every session.
        /// </summary>
        bool m_HasCompletedLoop;
        bool m_FailedLastLoop;
        int m_LoopsSinceLastInAppPurchaseForStarterPack;
        int m_LoopsSinceLastDoubleCurrency;
        int m_LoopsSinceLastCharacterUpsell;
        int m_LoopsSinceLastBackupUpsell;
        int m_LoopsSinceLastCharacterUnlock;
        int m_NumAppLaunches;

        /// <summary>
        /// The setter saves the value and sets HasCompletedLoop to true on every assignment, even
        /// when assigning 0 or the same value.
        /// </summary>
        public int LoopsCompleted
        {
            get
            {
                return m_LoopsCompleted;
            }

            set
            {
                m_LoopsCompleted = value;
                SaveManager.Instance.Save(GAME_LOOPS_COMPLETED, m_LoopsCompleted);
                m_HasCompletedLoop = true;
            }
        }

        /// <summary>
        /// Like the other int counters, each assignment saves right away, even if the value is
        /// unchanged. So `LoopsSinceAdPrompt++` costs one save.
        /// </summary>
        public int LoopsSinceAdPrompt
        {
            get { return m_LoopsSinceAdPrompt; }
            set
            {
                m_LoopsSinceAdPrompt = value;
                SaveManager.Instance.Save(GAME_LOOPS_SINCE_AD_PROMPT, m_LoopsSinceAdPrompt);
            }
        }

        public int LoopsSinceAds
        {
            get { return m_LoopsSinceAds; }
            set
            {
                m_LoopsSinceAds = value;
                SaveManager.Instance.Save(GAME_LOOPS_SINCE_AD, m_LoopsSinceAds);
            }
        }
        public int LoopsSinceEmptyFuel
        {
            get { return m_LoopsSinceEmptyFuel; }
            set
            {
                m_LoopsSinceEmptyFuel = value;
                SaveManager.Instance.Save(GAME_LOOPS_SINCE_EMPTY_FUEL, m_LoopsSinceEmptyFuel);
            }
        }

        public int StatUpgradesSinceLastHardCurrencySpawn
        {
            get { return m_StatUpgradesSinceLastHardCurrencySpawn; }
            set
            {
                m_StatUpgradesSinceLastHardCurrencySpawn = value;
                SaveManager.Instance.Save(STAT_UPGRADES_SINCE_LAST_SPAWN, m_StatUpgradesSinceLastHardCurrencySpawn);
            }
        }

        public int LoopsSinceStatUpgrade
        {
            get { return m_LoopsSinceStatUpgrade; }
            set
            {
                m_LoopsSinceStatUpgrade = value;
                SaveManager.Instance.Save(GAME_LOOPS_SINCE_STAT_UPGRADE, m_LoopsSinceStatUpgrade);
            }
        }

        public int LoopsSinceHardCurrencyPurchase
        {
            get { return m_LoopsSinceHardCurrencyPurchase; }
            set
            {
                m_LoopsSinceHardCurrencyPurchase = value;
                SaveManager.Instance.Save(GAME_LOOPS_SINCE_HC_PURCHASE, m_LoopsSinceHardCurrencyPurchase);
            }
        }

        /// <summary>
        /// Becomes true when LoopsCompleted is assigned, and can also be set directly. It is never
        /// saved.
        /// </summary>
        public bool HasCompletedLoop
        {
            get
            {
                return m_HasCompletedLoop;
            }
            set
            {
                m_HasCompletedLoop = value;
            }
        }

        /// <summary>
        /// Only in memory; this class never sets it itself.
        /// </summary>
        public bool FailedLastLoop
        {
            get
            {
                return m_FailedLastLoop;
            }
            set
            {
                m_FailedLastLoop = value;
            }
        }

        public int LoopsSinceLastInAppPurchaseForStarterPack
        {
            get
            {
                return m_LoopsSinceLastInAppPurchaseForStarterPack;
            }
            set
            {
                m_LoopsSinceLastInAppPurchaseForStarterPack = value;
                SaveManager.Instance.Save(GAME_LOOPS_SINCE_LAST_IN_APP_PURCHASE, m_LoopsSinceLastInAppPurchaseForStarterPack);
            }
        }

        public int LoopsSinceLastDoubleCurrency
        {
            get
            {
                return m_LoopsSinceLastDoubleCurrency;
            }
            set
            {
                m_LoopsSinceLastDoubleCurrency = value;
                SaveManager.Instance.Save(GAME_LOOPS_SINCE_LAST_DOUBLE_CURRENCY, m_LoopsSinceLastDoubleCurrency);
            }
        }

        public int LoopsSinceLastCharacterUpsell
        {
            get { return m_LoopsSinceLastCharacterUpsell; }
            set
            {
                m_LoopsSinceLastCharacterUpsell = value;
                SaveManager.Instance.Save(GAME_LOOPS_SINCE_LAST_CHARACTER_UPSELL, m_LoopsSinceLastCharacterUpsell);
            }
        }

        public int LoopsSinceLastBackupUpsell
        {
            get { return m_LoopsSinceLastBackupUpsell; }
            set
            {
                m_LoopsSinceLastBackupUpsell = value;
                SaveManager.Instance.Save(GAME_LOOPS_SINCE_LAST_BACKUP_UPSELL, m_LoopsSinceLastBackupUpsell);
            }
        }

        public int LoopsSinceLastCharacterUnlock
        {
            get { return m_LoopsSinceLastCharacterUnlock; }
            set
            {
                m_LoopsSinceLastCharacterUnlock = value;
                SaveManager.Instance.Save(GAME_LOOPS_SINCE_LAST_CHARACTER_UNLOCK, m_LoopsSinceLastCharacterUnlock);
            }
        }

        public int NumAppLaunches
        {
            get { return m_NumAppLaunches; }
            set
            {
                m_NumAppLaunches = value;
                SaveManager.Instance.Save(NUM_APP_LAUNCHES, m_NumAppLaunches);
            }
        }

        /// <summary>
        /// Loads straight into the backing fields so that loading does not save every value again.
        /// Only NumAppLaunches goes through its property, so its increment is saved. For example, a
        /// saved value of 4 becomes 5, and 5 is stored.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            m_LoopsCompleted = SaveManager.Instance.Load(GAME_LOOPS_COMPLETED, 0);
            m_LoopsSinceEmptyFuel = SaveManager.Instance.Load(GAME_LOOPS_SINCE_EMPTY_FUEL, 0);
            m_LoopsSinceAds = SaveManager.Instance.Load(GAME_LOOPS_SINCE_AD, 0);
            m_LoopsSinceAdPrompt = SaveManager.Instance.Load(GAME_LOOPS_SINCE_AD_PROMPT, 0);

            // These two counters use the -1 fallback instead of 0.
            m_LoopsSinceStatUpgrade = SaveManager.Instance.Load(GAME_LOOPS_SINCE_STAT_UPGRADE, DEFAULT_NON_ZERO_LOOP_COUNT);
            m_LoopsSinceHardCurrencyPurchase = SaveManager.Instance.Load(GAME_LOOPS_SINCE_HC_PURCHASE, DEFAULT_NON_ZERO_LOOP_COUNT);

            m_StatUpgradesSinceLastHardCurrencySpawn = SaveManager.Instance.Load(STAT_UPGRADES_SINCE_LAST_SPAWN, 0);
            m_LoopsSinceLastInAppPurchaseForStarterPack = SaveManager.Instance.Load(GAME_LOOPS_SINCE_LAST_IN_APP_PURCHASE, 0);
            m_LoopsSinceLastDoubleCurrency = SaveManager.Instance.Load(GAME_LOOPS_SINCE_LAST_DOUBLE_CURRENCY, 0);
            m_LoopsSinceLastCharacterUpsell = SaveManager.Instance.Load(GAME_LOOPS_SINCE_LAST_CHARACTER_UPSELL, 0);
            m_LoopsSinceLastBackupUpsell = SaveManager.Instance.Load(GAME_LOOPS_SINCE_LAST_BACKUP_UPSELL, 0);
            m_LoopsSinceLastCharacterUnlock = SaveManager.Instance.Load(GAME_LOOPS_SINCE_LAST_CHARACTER_UNLOCK, 0);
            // The baseline is read before subscribing on the line below, so the first change event
            // is compared with the real current amount.
            m_PreviousHardCurrencyFunds = PlayerFunds.GetAmount<HardCurrency>();

            m_NumAppLaunches = SaveManager.Instance.Load(NUM_APP_LAUNCHES, 0);
            // Goes through the property, so the new launch count is saved.
            NumAppLaunches++;

            PlayerFunds.AddValueChanged<HardCurrency>(OnHardCurrencyChanged);
        }

        /// <summary>
        /// Only a decrease resets the counter, and the reset is saved through the property. For
        /// example, 50 → 30 sets LoopsSinceHardCurrencyPurchase to 0, while 30 → 80 only updates
        /// the baseline. An unchanged amount does nothing.
        /// </summary>
        void OnHardCurrencyChanged(IFunds hardCurrencyFunds)
        {
            var newFundAmount = hardCurrencyFunds.GetAmount();

            if (m_PreviousHardCurrencyFunds > newFundAmount)
            {
                LoopsSinceHardCurrencyPurchase = 0;
            }

            m_PreviousHardCurrencyFunds = newFundAmount;
        }
    }
}
