namespace TelraTia.BBDrift
{
    /// <summary>
    /// Sets the analytics service's user properties. The analytics service cannot be had here: nothing is recorded
    /// outside the game.
    /// </summary>
    public class UserPropertyTracking : Singleton<UserPropertyTracking>
    {
        #region Runs

        public void RunStarted()
        {
        }

        public void RunEnded(string boss)
        {
        }

        public void RewardGiven(string boss, int softCurrency, int hardCurrency)
        {
        }

        public void OnPlayerDeath(string boss)
        {
        }

        public void OnPlayerContinue(string boss)
        {
        }

        #endregion

        #region Bosses

        public void BossFightStarted(string boss, string character, int characterLevel)
        {
        }

        public void BossFightEnded(string boss)
        {
        }

        public void BossDefeated(string boss)
        {
        }

        #endregion

        #region Characters and purchases

        public void CharacterEvolved(string character, int evolutionLevel)
        {
        }

        public void CharacterPurchasedWithMoney(string character)
        {
        }

        public void UserMadePurchase()
        {
        }

        public void UpsellSeen()
        {
        }

        #endregion

        #region Events

        public void EventTierCompleted(string eventName, int tier)
        {
        }

        #endregion
    }
}
