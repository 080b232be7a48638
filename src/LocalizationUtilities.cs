/*
 * Collects the localization keys the UI looks up, plus tables that map cars and pickups to their
 * name keys. The constants are keys, not displayed text; BOOST_TO_DESCRIPTION is the only member
 * that resolves text itself, calling LocalizationManager each time it runs.
 */
using System.Collections.Generic;
using TelraTia.BBDrift;

public static class LocalizationUtilities {
  
  public const string PLAY_BUTTON_KEY = "TITLE_PLAY";
  public const string TITLE_STAT_ARMOUR = "TITLE_STAT_ARMOUR";
  public const string TITLE_STAT_BLASTER = "TITLE_STAT_BLASTER";
  /// <summary>
  /// Unlike the other keys, these two end with an underscore.
  /// </summary>
  public const string DECEPTICON_NAME_PREFIX = "DECEPTICON_NAME_";
  public const string DECEPTICON_BIO_PREFIX = "DECEPTICON_BIO_";
  public const string PAYOFF_TOREACH = "PAYOFF_TOREACH";
  public const string PAYOFF_TOREACH_AT = "PAYOFF_TOREACH_AT";
  public const string PAYOFF_TOREACH_IN = "PAYOFF_TOREACH_IN";
  public const string TITLE_BOOSTS = "TITLE_BOOSTS";
  public const string CONFIRMATION_QUIT_01 = "CONFIRMATION_QUIT_01";
  public const string CONFIRMATION_QUIT_02 = "CONFIRMATION_QUIT_02";
  public const string UPSELL_EVOLUTION = "UPSELL_EVOLUTION";
  public const string UPSELL_OPRIME = "UPSELL_OPRIME";
  public const string UPSELL_ARCEE = "UPSELL_ARCEE";
  /// <summary>
  /// The constant name and its key differ, so search by the key value when tracing uses in the
  /// string tables.
  /// </summary>
  public const string UPSELL_CAMARO = "UPSELL_UNDERCOVERBEE";
  public const string UPSELL_SIDESWIPE = "UPSELL_SIDESWIPE";

  public const string CURRENCY_SC = "CURRENCY_SC";
  public const string CURRENCY_HC = "CURRENCY_HC";
  public const string CURRENCY_FUEL = "CURRENCY_FUEL";
  public const string CRATE_BOSS = "CRATE_BOSS";
  public const string CRATE_EVENT = "CRATE_EVENT";
  public const string CRATE_FREE = "CRATE_FREE";
  public const string AD_FUEL_LOW = "AD_FUEL_LOW";
  public const string AD_FUEL_EMPTY = "AD_FUEL_EMPTY";
  public const string AD_FUEL_FASTER_PERCENTAGE = "AD_FUEL_FASTER_PERCENTAGE";
  public const string AD_FUEL_FASTER_DURATION = "AD_FUEL_FASTER_DURATION";
  public const string AD_FUEL_WATCHAD_GET = "AD_FUEL_WATCHAD_GET";
  public const string UPSELL_FUEL_REFUELFULL = "UPSELL_FUEL_REFUELFULL";
  public const string WATCH_AD = "WATCH_AD";

  public const string STORE_NOTENOUGH_POPUP = "STORE_NOTENOUGH_POPUP";
  public const string STORE_CONVERT_POPUP = "STORE_CONVERT_POPUP";

  /// <summary>
  /// Here too the key value differs from the constant name, as it does for the double-coin and boss
  /// keys below.
  /// </summary>
  public const string FUEL_PACK_WEEK_TEXT = "FASTER_FUEL_WEEK_TEXT";

  public const string STORE_STARTERPACK_NAME = "STORE_STARTERPACK_NAME";
  public const string STORE_CHARACTER_PACK = "STORE_CHARACTER_PACK";

  public const string DOUBLECOINS_PACK_NAME = "DOUBLE_COIN_PACK_NAME";
  public const string DOUBLECOINS_PACK_TEXT_01 = "DOUBLE_COIN_PACK_TEXT_01";
  public const string DOUBLECOINS_PACK_TEXT_02 = "DOUBLE_COIN_PACK_TEXT_02";

  public const string EVENT_TIME_LEFT = "EVENT_TIME_LEFT";

  public const string AD_FAIL_MSG = "AD_FAIL_MSG";

  public const string PAUSE_HOLDPLAY = "PAUSE_HOLDPLAY";
  public const string PAUSE_HOLDCONTINUE = "PAUSE_HOLDCONTINUE";

  public const string CONTINUE_WARNING = "CONTINUE_WARNING";

  public const string BOSS_INCOMING = "BOSS_INCOMING_TEXT";
  public const string BOSS_DEFEATED = "BOSS_DEFEATED_TEXT";
  

  /// <summary>
  /// Maps each listed car to its name key; indexing with a car not listed throws
  /// KeyNotFoundException, so TryGetValue is needed where that can happen. readonly fixes only the
  /// reference; entries can still be added or changed at run time.
  /// </summary>
  public static readonly Dictionary<CarUtilities.eCars, string> CAR_TYPE_TOSTRING = new Dictionary<CarUtilities.eCars, string> {
    { CarUtilities.eCars.BUMBLEBEE, "AUTOBOT_NAME_BUMBLEBEE" },
    { CarUtilities.eCars.CAMARO, "AUTOBOT_NAME_UNDERCOVERBUMBLEBEE" },
    { CarUtilities.eCars.OPTIMUS_PRIME, "AUTOBOT_NAME_OPTIMUS_PRIME" },
    { CarUtilities.eCars.ARCEE, "AUTOBOT_NAME_ARCEE" },
    { CarUtilities.eCars.SIDESWIPE,"AUTOBOT_NAME_SIDESWIPE" }
		,{ CarUtilities.eCars.JAZZ,"AUTOBOT_NAME_JAZZ" }
		,{ CarUtilities.eCars.RATCHET,"AUTOBOT_NAME_RATCHET" }
		,{ CarUtilities.eCars.MOONRACER,"AUTOBOT_NAME_MOONRACER" }
		,{ CarUtilities.eCars.MIRAGE,"AUTOBOT_NAME_MIRAGE" }
		,{ CarUtilities.eCars.NOVASTAR,"AUTOBOT_NAME_NOVASTAR" }
		,{ CarUtilities.eCars.PROWL,"AUTOBOT_NAME_PROWL" }
  };

  /// <summary>
  /// Holds name keys for the same eight pickups that BOOST_TO_DESCRIPTION covers; the values are
  /// keys, still to be passed to the localization lookup.
  /// </summary>
  public static readonly Dictionary<CarUtilities.ePickup, string> BOOST_TO_NAME = new Dictionary<CarUtilities.ePickup, string> {
      { CarUtilities.ePickup.MAGNET_PICKUP, "NAME_BOOST_MAGNET" },
      { CarUtilities.ePickup.REPAIR_PICKUP, "NAME_BOOST_HEALTH" },
      { CarUtilities.ePickup.DAMAGE_PICKUP, "NAME_BOOST_DAMAGE" },
      { CarUtilities.ePickup.SCORE_PICKUP, "NAME_BOOST_MULTIPLY" },
      { CarUtilities.ePickup.TRI_SHOT_PICKUP, "NAME_BOOST_TRISHOT" },
      { CarUtilities.ePickup.LASER_PICKUP, "NAME_BOOST_LASER" },
      { CarUtilities.ePickup.SHIELD_PICKUP, "NAME_BOOST_SHIELD" },
      { CarUtilities.ePickup.HOMING_PICKUP, "NAME_BOOST_MISSILE" }
  };

  /// <summary>
  /// Builds a new dictionary of already-localized descriptions on every call, so the text follows
  /// the language active at call time; it is a method rather than a static table because it needs
  /// LocalizationManager.Instance when run, not when the class loads.
  /// </summary>
  public static Dictionary<CarUtilities.ePickup, string> BOOST_TO_DESCRIPTION() {
    var dictionary = new Dictionary<CarUtilities.ePickup, string>();
    // The magnet text is a format template: {0} receives the localized CURRENCY_SC text and {1}
    // the CURRENCY_HC text; a template using an index of 2 or more makes string.Format throw
    // FormatException.
    dictionary.Add(CarUtilities.ePickup.MAGNET_PICKUP, string.Format(LocalizationManager.Instance.GetLocalizedString("TEXT_BOOST_MAGNET"),
                                                                     LocalizationManager.Instance.GetLocalizedString(CURRENCY_SC),
                                                                     LocalizationManager.Instance.GetLocalizedString(CURRENCY_HC)));
    // Dictionary.Add throws on a repeated key, so each pickup must be added exactly once.
    dictionary.Add(CarUtilities.ePickup.REPAIR_PICKUP, LocalizationManager.Instance.GetLocalizedString("TEXT_BOOST_HEALTH"));
    dictionary.Add(CarUtilities.ePickup.DAMAGE_PICKUP, LocalizationManager.Instance.GetLocalizedString("TEXT_BOOST_DAMAGE"));
    dictionary.Add(CarUtilities.ePickup.SCORE_PICKUP, LocalizationManager.Instance.GetLocalizedString("TEXT_BOOST_MULTIPLY"));
    dictionary.Add(CarUtilities.ePickup.TRI_SHOT_PICKUP, LocalizationManager.Instance.GetLocalizedString("TEXT_BOOST_TRISHOT"));
    dictionary.Add(CarUtilities.ePickup.LASER_PICKUP, LocalizationManager.Instance.GetLocalizedString("TEXT_BOOST_LASER"));
    dictionary.Add(CarUtilities.ePickup.SHIELD_PICKUP, LocalizationManager.Instance.GetLocalizedString("TEXT_BOOST_SHIELD"));
    dictionary.Add(CarUtilities.ePickup.HOMING_PICKUP, LocalizationManager.Instance.GetLocalizedString("TEXT_BOOST_MISSILE"));

    return dictionary;
  }
}
