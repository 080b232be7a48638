/*
 * Central compile-time settings shared across the game: service identifiers and ad locations,
 * resource and prefab paths, store and localization keys, layer and tag names, and unit-conversion
 * factors.
 */
using ChartboostSDK;

public class GameConstants {
  public const string DATA_SERVER_CLIENT_APP_NAME = "TransformersBumblebee1.4.1";
  public const string FLURRY_KEY = "FLURRY_API_KEY_PLACEHOLDER";
  public const string MOREAPPS_PREFAB_PATH_MAIN_MENU = "Prefabs/MoreApps/MoreAppsButtonMainMenu";
  public const string MOREAPPS_PREFAB_PATH_INGAME = "Prefabs/MoreApps/MoreAppsButtonInGame";
  public const bool CHARTBOOST_SHOW_INTERSTITIALS = true;
  public const string ALL_PACKS = "UnlockEverything";
  public const string STORE_PRODUCTS_XML_URL = "";
  public const string STORE_KEY = "STORE_PUBLIC_KEY_PLACEHOLDER";
  public const string APPSTORE_APP_ID = "APPSTORE_APP_ID_PLACEHOLDER";
  public const string PRIVACY_POLICY_URL = "https://www.studio.example/?p=privacy&hide_topbar=yes";
  public const string AGE_GATE_POPUP_KEY = "GO_TO_AGE_GATE";
  public const string PURCHASE_RESTRICTED_KEY = "STORE_IAP_DISABLED";
  public const string STORE_PRODUCT_KEY = "Product";
  public const string DISTANCE_LAYER = "Distance";
  public const string CAMERA_LAYER = "Camera";
  public const string WALL_TAG = "Wall";
  /// <summary>
  /// Equals 1000 m / 3600 s rounded, so 90 km/h times this gives about 25 m/s.
  /// </summary>
  public const float KILOMETERS_PER_HOUR_TO_METERS_PER_SECOND = 0.27778f;
  public const float ROAD_CENTER_X = 0f;
  public const float VELOCITY_IMPULSE_DECAY_RATE = 0.02f;
  /// <summary>
  /// Cosine of 45 degrees (√2/2); a dot product of two unit vectors above this means they are less
  /// than 45 degrees apart.
  /// </summary>
  public const float DOT_PRODUCT_45_DEGREES = 0.70710677f;
  public const float MAX_IMPULSE_FORCE = 2000f;
  public const float SECONDS_PER_MINUTE = 60f;
  public const float SECONDS_PER_HOUR = 3600f;
  public const float SECONDS_PER_DAY = 86400f;
  public const string RESOURCES_BUNDLE = "bumblebee_resources";
  /// <summary>
  /// Static rather than const because CBLocation is an object; both locations are built once, when
  /// the class is first initialized.
  /// </summary>
  public static CBLocation CHARTBOOST_LAUNCH = CBLocation.locationFromName("TBBR_Launch");
  public static CBLocation CHARTBOOST_MAIN_MENU = CBLocation.locationFromName("TBBR_MainMenu");
}
