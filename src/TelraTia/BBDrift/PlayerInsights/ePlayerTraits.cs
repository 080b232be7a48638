/*
 * Three enums classifying a player's ad watching, billing status and upsell moment, each with NONE
 * first as the default value 0.
 */
namespace TelraTia.BBDrift.PlayerInsights
{
    public enum eAdWatchStatus
    {
        NONE,
        WATCHER,
        SKIPPER
    }

    public enum ePlayerBillingStatus
    {
        NONE,
        PAYER,
        NON_PAYER
    }

    public enum eUpsellMoment
    {
        NONE,
        STORE_CLOSED,
        AD_PROMPT_DISMISSED
    }
}
