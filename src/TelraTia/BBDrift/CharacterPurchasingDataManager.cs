/*
 * Answers how much a character costs and in which currency, using the purchasing config that
 * Initialize creates and loads. GetPurchasingPriceForCharacter looks the character up, falling
 * back to the BUMBLEBEE entry, then lets FTUXManager override the price before mapping the
 * configured purchase type to a currency type and amount. Config must be loaded before any price
 * is asked for.
 */
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.BossProgression;

using System;

using UnityEngine;

namespace TelraTia.BBDrift
{
    public class CharacterPurchasingDataManager : Singleton<CharacterPurchasingDataManager>
    {
        public CharacterPurchasingConfig Config { get; private set; }
        public int GetPurchasingPriceForCharacter(CarUtilities.eCars character, out Type currencyType) {
            CharacterPurchasingConfig.CharacterPurchaseData data = Config.Data.Characters.Find(x => x.Car == character);
            if (data == null) {
                Debudge.LogError(string.Format("{0} was missing when getting its purchase price.", character));
                data = Config.Data.Characters.Find(x => x.Car == CarUtilities.eCars.BUMBLEBEE);
            }

            FTUXManager unlockStuff = SingletonComponent<FTUXManager>.Instance;
            // While FTUXManager forces a second character unlock for this very character and gives
            // no free currency, the price becomes the hard currency reward of the boss at
            // difficulty 1, and the config entry is ignored.
            if (unlockStuff.IsForcingSecondCharacterUnlock && unlockStuff.ForcedPurchaseCharacter == character && !unlockStuff.GiveFreeCurrencyForSecondCharacter) {
                //return hard currency
                BossData boss = Singleton<BossDataManager>.Instance.GetBossAtDifficulty(1);
                currencyType = typeof(HardCurrency);
                return boss.Reward.HardCurrency;
            } else {
                if (data.PurchasableWithTyped == CharacterPurchasingConfig.ePurchaseType.HARD_CURRENCY) {
                    currencyType = typeof(HardCurrency);
                    return data.PurchasePriceHardCurrency;

                } else if (data.PurchasableWithTyped == CharacterPurchasingConfig.ePurchaseType.SOFT_CURRENCY) {
                    currencyType = typeof(SoftCurrency);
                    return data.PurchasePriceSoftCurrency;

                } else if (data.PurchasableWithTyped == CharacterPurchasingConfig.ePurchaseType.MONEY) {
                    // MONEY reports no in-game currency: currencyType is null and the price is 0.
                    currencyType = null;
                    return 0;
                }
            }
            currencyType = null;
            Debudge.LogError("Character is unpurchasable in configs : " + character);
            return 0;
        }

        protected override void Initialize() {
            base.Initialize();

            Config = ScriptableObject.CreateInstance<CharacterPurchasingConfig>();
            Config.Load();
        }
    }
}
