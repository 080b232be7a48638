namespace Budge.Advertisements.Services
{
    /// <summary>
    /// What a rewarded ad gave; its result comes with it.
    /// </summary>
    public class AdRewardInfo
    {
        public enum eRewardResult
        {
            REWARD_SUCCESS,
            REWARD_FAILED
        }
    }
}
