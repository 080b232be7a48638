/*
 * Static helpers that route UI requests through the flow manager and native popups, plus a table
 * of string keys. Message boxes are built by putting text into a dictionary of flow parameters and
 * calling FlowManager.Instance.TriggerAction with additive scene loading. Yes/no boxes also add
 * localized button labels. Native popups localize a title, message and button before handing them
 * to Utils.ShowNativePopup. Calls read the LocalizationManager and FlowManager singletons, so both
 * must exist before these methods run.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public static class FlowManagerUtility
{
    #region Variables

    /// <summary>
    /// Localization keys, looked up through LocalizationManager rather than passed to the flow
    /// manager.
    /// </summary>
    private const string              CONFIRM_BUTTON_MSG_KEY                = "CONFIRM_BUTTON_MSG";
    private const string              NO_INTERNET_POPUP_TITLE_KEY           = "NO_INTERNET_POPUP_TITLE";
    private const string              NO_INTERNET_POPUP_MSG_KEY             = "NO_INTERNET_POPUP_MSG";
    private const string              RESET_GAME_MSG_KEY                    = "Reset_PopUp";

    /// <summary>
    /// Message-box keys: MESSAGE_BOX_POPUP_KEY and YES_NO_POPUP_KEY are flow actions, the text,
    /// title and YES/NO keys name entries in the parameter dictionary, and the *_MSG keys are
    /// localization keys for the button labels.
    /// </summary>
    private const string              MESSAGE_BOX_POPUP_KEY                 = "GO_TO_MESSAGE_BOX_POPUP";
    private const string              MESSAGE_BOX_TEXT_KEY                  = "MESSAGE";
    private const string              NO_BUTTON_KEY                         = "NO";
    private const string              NO_BUTTON_MSG                         = "CANCEL_BUTTON_MSG";
    private const string              RESET_POPUP_KEY                       = "";
    private const string              TITLE_MESSAGE_BOX_KEY                 = "TITLE";
    private const string              YES_BUTTON_KEY                        = "YES";
    private const string              YES_BUTTON_MSG                        = "CONFIRM_BUTTON_MESSAGE";
    private const string              YES_NO_MESSAGE_BOX_TEXT_KEY           = "MESSAGE";
    private const string              YES_NO_POPUP_KEY                      = "GO_TO_YES_NO_MESSAGE_BOX_POPUP";

    /// <summary>
    /// Public keys, none of which is read in this file. Several values differ from their names, for
    /// example GO_TO_OUT_OF_FUEL_UPSELL ends in _POPUP and GAME_OVER_REWARD_VIEW is
    /// GAME_OVER_REWARD, so anything matching on them must use the value, not the identifier.
    /// </summary>
    public const string               GAME_SCENE                            = "GAME_SCENE";
    public const string               STORE_VIEW                            = "STORE";

    public const string               GO_TO_CHARACTER_SELECT                = "GO_TO_CHARACTER_SELECT";
    public const string               CHARACTER_SELECT                      = "CHARACTER_SELECT";
    public const string               GO_TO_MISSIONS                        = "GO_TO_MISSIONS";
    public const string               GO_TO_MAIN_MENU                       = "GO_TO_MAIN_MENU";
    public const string               GO_TO_GAME_OVER                       = "GO_TO_GAME_OVER";
    public const string               GAME_OVER                             = "GAME_OVER";
    public const string               REWARD_HERE                           = "REWARD_HERE";
    public const string               REVIVE_PLAYER                         = "REVIVE_PLAYER";
    public const string               GO_TO_CONTINUE                        = "GO_TO_CONTINUE";
    public const string               GO_TO_REWARD_VIEW                     = "GO_TO_REWARD_VIEW";
    public const string               GO_TO_PAYOFF_LEADERBOARDS             = "GO_TO_PAYOFF_LEADERBOARDS";
    public const string               GO_TO_PAYOFF_MISSIONS                 = "GO_TO_PAYOFF_MISSIONS";
    public const string               GAME_OVER_CONTINUE                    = "GAME_OVER_CONTINUE";
    public const string               GAME_OVER_REWARD_VIEW                 = "GAME_OVER_REWARD";
    public const string               PAYOFF_LEADERBOARDS                   = "PAYOFF_LEADERBOARDS";
    public const string               GO_TO_FAILED_AD                       = "GO_TO_FAILED_AD";
    public const string               FAILED_AD                             = "FAILED_AD";
    public const string               GO_TO_STORE                           = "GO_TO_STORE";
    public const string               GO_TO_EVENTS_VIEW                     = "GO_TO_EVENTS";
    public const string               EVENTS_VIEW                           = "EVENTS";
    public const string               IS_EVENT_REWARD                       = "IS_EVENT_REWARD";
    public const string               GO_TO_START_AD_LEGAL_MESSAGE          = "GO_TO_START_AD_LEGAL_MESSAGE";
    public const string               NARRATIVE_POPUP                       = "NARRATIVE_POPUP";
    public const string               FREE_HARD_CURRENCY_POPUP              = "FREE_HARD_CURRENCY_POPUP";
    public const string               GO_TO_NARRATIVE_POPUP                 = "GO_TO_NARRATIVE_POPUP";
    public const string               GO_TO_BOOSTS                          = "GO_TO_BOOSTS";
    public const string               GO_TO_FREE_CRATE_PROMPT_VIEW          = "GO_TO_FREE_CRATE_PROMPT_VIEW";
    public const string               GO_TO_BOSS_LEADERBOARD                = "GO_TO_BOSS_LEADERBOARD";
    public const string               GO_TO_OUT_OF_FUEL_UPSELL              = "GO_TO_OUT_OF_FUEL_UPSELL_POPUP";
    public const string               GO_TO_FUEL_DOUBLE_CHARGE_POPUP        = "GO_TO_FUEL_DOUBLE_CHARGE_POPUP";
    public const string               GO_TO_FREE_HARD_CURRENCY_POPUP        = "GO_TO_FREE_HARD_CURRENCY_POPUP";
    public const string               GO_TO_FASTER_FUEL_UPSELL_POPUP        = "GO_TO_FASTER_FUEL_UPSELL_POPUP";
    public const string               GO_TO_EVENT_END_POPUP                 = "GO_TO_EVENT_END_POPUP";
    public const string               GO_TO_STARTER_PACK_UPSELL_POPUP       = "GO_TO_STARTER_PACK_UPSELL_POPUP";
    public const string               GO_TO_TIME_BASED_REWARD_POPUP         = "GO_TO_TIME_BASED_REWARD_POPUP";
    public const string               GO_TO_ADVERTISEMENT_WARNING           = "GO_TO_ADVERTISEMENT_WARNING";

    public const string               EVENT_END_POPUP                       = "EVENT_END_POPUP";
    public const string               UPSELL_CHARACTER_POPUP_KEY            = "UPSELL_CHARACTER_POPUP";
    public const string               OUT_OF_FUEL_UPSELL_POPUP              = "OUT_OF_FUEL_UPSELL_POPUP";
    public const string               GO_TO_CURRENCY_CONVERSION_POPUP       = "GO_TO_CURRENCY_CONVERSION_POPUP";
    public const string               GO_TO_UPSELL_CHARACTER_POPUP          = "GO_TO_UPSELL_CHARACTER_POPUP";
    public const string               GO_TO_GEM_PACK_UPSELL                 = "GO_TO_GEM_PACK_UPSELL";
    public const string               IS_UPSELL_KEY                         = "IS_UPSELL_MOMENT";

    public const string               SETTINGS_VIEW_KEY                     = "SETTINGS";
    public const string               GO_TO_SETTINGS                        = "GO_TO_SETTINGS";

    // Ad Locations
    public const string               AD_PAYOFF                             = "PAYOFF";
    public const string               AD_HOME_BUTTON                        = "HOME_BUTTON";
    public const string               AD_MISSIONS                           = "MISSIONS";
    public const string               AD_DOUBLE_REWARD                      = "DOUBLE_REWARD";
    public const string               AD_DOUBLE_TIME_BASED_REWARD           = "DOUBLE_TIME_BASED_REWARD";
    public const string               AD_FREE_CRATE                         = "FREE_CRATE";
    public const string               AD_MISSION_TIMER_SKIP                 = "MISSION_TIMER_SKIP";
    public const string               AD_FASTER_REFUEL                      = "FASTER_REFUEL";
    public const string               AD_OUT_OF_FUEL                        = "OUT_OF_FUEL";

    public const string               CHARTBOOST_AGE_GATE_POPUP             = "CHARTBOOST_AGE_GATE_POPUP";

    public const string               GO_TO_PENDING_PURCHASES               = "GO_TO_PENDING_PURCHASES";
    /// <summary>
    /// YES here and YES_BUTTON_KEY share the same value, so a parameter stored under either one
    /// reads back under both.
    /// </summary>
    public const string               YES_NO_MESSAGE_BOX_POPUP              = "YES_NO_MESSAGE_BOX_POPUP";
    public const string               CLOSE                                 = "CLOSE";
    public const string               CANCEL                                = "CANCEL";
    public const string               OK                                    = "OK";
    public const string               YES                                   = "YES";

    public const string               NATIVE_MOVIE_PLAYER_VIEW_KEY          = "NATIVE_MOVIE_PLAYER";
    public const string               GAME_SCENE_FLOW_KEY                   = "GO_TO_GAME_SCENE";
    public const string               MIXED_AUDIENCE_SCENE_KEY              = "MIXED_AUDIENCE";
    #endregion

    /// <summary>
    /// Clears any back-button handler before triggering the character-select action, so a handler
    /// set by the screen being left is no longer attached after the switch.
    /// </summary>
    public static void ReturnToCharacterSelect()
    {
        FlowManager.Instance.OnBackButtonPressed = null;
        FlowManager.Instance.TriggerAction(GO_TO_CHARACTER_SELECT, null, null, LoadSceneMode.Additive);
    }

    /// <summary>
    /// Builds a new dictionary holding the message under MESSAGE, copies every caller entry into
    /// it, and triggers the plain message-box action. The caller's dictionary is not changed.
    /// </summary>
    public static void ShowMessageBox(string message, Dictionary<string, object> parameters = null)
    {
        Dictionary<string, object> flowParameters = new Dictionary<string, object>();
        // The message goes in first, so if the caller's parameters also contain a MESSAGE key,
        // Dictionary.Add throws ArgumentException instead of replacing the text.
        flowParameters.Add(MESSAGE_BOX_TEXT_KEY, message);

        if (parameters != null)
        {
            foreach (string key in parameters.Keys)
            {
                flowParameters.Add(key, parameters[key]);
            }
        }

        FlowManager.Instance.TriggerAction(MESSAGE_BOX_POPUP_KEY, flowParameters, null, LoadSceneMode.Additive);
    }

    /// <summary>
    /// Shows the localized reset prompt as a yes/no box. It passes string.Empty as the action key
    /// instead of the default YES_NO_POPUP_KEY, and passes no extra parameters.
    /// </summary>
    public static void ShowResetPopup()
    {
        string message = LocalizationManager.Instance.GetLocalizedString(RESET_GAME_MSG_KEY);
        ShowYesNoMessageBox(message, string.Empty, null);
	}

    /// <summary>
    /// Localizes the Yes and No labels, adds the message, an empty title and both labels to the
    /// parameters, then triggers actionKey. If parameters is given, that same dictionary is filled
    /// in place, so the caller sees the added entries afterwards. If it already holds MESSAGE,
    /// TITLE, YES or NO, for example because it is reused for a second call, Add throws
    /// ArgumentException.
    /// </summary>
    public static void ShowYesNoMessageBox(string message, string actionKey = YES_NO_POPUP_KEY, Dictionary<string, object> parameters = null)
    {
        string yesMessage = "Yes";
        string noMessage = "No";

        yesMessage = LocalizationManager.Instance.GetLocalizedString(YES_BUTTON_MSG);
        noMessage = LocalizationManager.Instance.GetLocalizedString(NO_BUTTON_MSG);

        Dictionary<string, object> flowParameters = parameters != null ? parameters : new Dictionary<string, object>();
        flowParameters.Add(MESSAGE_BOX_TEXT_KEY, message);
        // The title is always blank; a caller cannot supply one, because a TITLE entry in
        // parameters would collide with this Add.
        flowParameters.Add(TITLE_MESSAGE_BOX_KEY, string.Empty);
        flowParameters.Add(YES_BUTTON_KEY, yesMessage);
        flowParameters.Add(NO_BUTTON_KEY, noMessage);

        FlowManager.Instance.TriggerAction(actionKey, flowParameters, null, LoadSceneMode.Additive);
    }

    /// <summary>
    /// Shows the no-internet dialog as a native popup with the default confirm-button label.
    /// </summary>
    public static void ShowNoWifiPopup()
    {
        FlowManagerUtility.ShowNativePopup(NO_INTERNET_POPUP_TITLE_KEY, NO_INTERNET_POPUP_MSG_KEY);
    }

    /// <summary>
    /// Overload that uses CONFIRM_BUTTON_MSG_KEY as the button key.
    /// </summary>
    public static void ShowNativePopup(string titleKey, string messageKey)
    {
        ShowNativePopup(titleKey, messageKey, CONFIRM_BUTTON_MSG_KEY);
    }

    /// <summary>
    /// The arguments are localization keys, not display text. Title and message fall back to their
    /// raw keys when localization returns null or empty; for example, an untranslated
    /// NO_INTERNET_POPUP_TITLE is shown as that key verbatim. The button label has no such fallback
    /// and is passed on as returned.
    /// </summary>
    public static void ShowNativePopup(string titleKey, string messageKey, string buttonKey)
    {
        string titleMessage = LocalizationManager.Instance.GetLocalizedString(titleKey);
        string message = LocalizationManager.Instance.GetLocalizedString(messageKey);
        string buttonMessage = LocalizationManager.Instance.GetLocalizedString(buttonKey);

        Utils.ShowNativePopup(
                string.IsNullOrEmpty(titleMessage) ? titleKey : titleMessage,
                string.IsNullOrEmpty(message) ? messageKey : message,
                buttonMessage, null, null, true
                );
    }
}
