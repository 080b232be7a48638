using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.PlayerInsights;
using TelraTia.UnityIAP.Products;
using TelraTia.VirtualCurrencies;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// Gives what a purchased store product contains: the currencies of a pack, or a character.
    /// </summary>
    public static class PurchaseUtilities
    {
        /// <summary>
        /// Gives the currencies the product holds (its product valuation) and counts its price in the player's spending.
        /// </summary>
        public static void PurchaseCurrencyPack(StoreProduct product, string location)
        {
            FundsCollection contents = PlayerFunds.Appraise(product.ID);
            GiveCurrency<SoftCurrency>(contents, location);
            GiveCurrency<HardCurrency>(contents, location);
            GiveCurrency<Fuel>(contents, location);

            PlayerProfile profile = Singleton<PlayerProfile>.Instance;
            profile.CurrentPlayerProfile.NetSpending += (float)product.Price;
            profile.SaveProfile();
        }

        public static void UnlockCharacter(CarUtilities.eCars character)
        {
            SingletonComponent<PlayerCarsDataManager>.Instance.UnlockCar(character, false);
        }

        /// <summary>
        /// The character a character pack unlocks.
        /// </summary>
        public static CarUtilities.eCars GetCharacterCarFromStorePack(StoreProduct product)
        {
            return SingletonComponent<CharacterPackManager>.Instance.CharacterPacksConfig.Data.Packs.Find(x => x.Key == product.ID).Character;
        }

        private static void GiveCurrency<T>(FundsCollection contents, string location) where T : ICurrency
        {
            int amount = contents.GetAmount<T>();
            if (amount > 0)
            {
                PlayerFunds.GiveCurrency<T>(location, amount);
            }
        }
    }
}
