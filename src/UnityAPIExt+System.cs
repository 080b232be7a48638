/// <summary>
/// Plain data types shared across the program. They are a touch event record holding Unity touch
/// fields, a struct of four unsigned integers, and enums whose names follow iOS user-notification
/// options.
/// </summary>
public struct TouchEvent
{
	public int fingerId;
	public UnityEngine.Vector2 position;
	public UnityEngine.Vector2 deltaPosition;
	public float deltaTime;
	public int tapCount;
	public UnityEngine.TouchPhase phase;
}

internal struct SwrveABCDStruct
{
	public uint A;
	public uint B;
	public uint C;
	public uint D;
}

#region iOS Push Notifications

public enum UIUserNotificationActivationMode {
	UIUserNotificationActivationModeForeground = 0,
	UIUserNotificationActivationModeBackground = 1
}

public enum UIUserNotificationActionBehavior {
	UIUserNotificationActionBehaviorDefault = 0,
	UIUserNotificationActionBehaviorTextInput = 1
}

public enum UIUserNotificationActionContext {
	UIUserNotificationActionContextDefault = 0,
	UIUserNotificationActionContextMinimal = 1
}

/// <summary>
/// These values run in sequence from 0 and are not bit flags, unlike the category options below.
/// </summary>
public enum UNUserNotificationAction {
	UNNotificationActionOptionAuthenticationRequired = 0,
	UNNotificationActionOptionDestructive = 1,
	UNNotificationActionOptionForeground = 2
}

public enum UNNotificationCategoryOptions
{
	UNNotificationCategoryOptionNone =  0,
	/// <summary>
	/// These are bit flags combined with bitwise OR, so None is 0, CustomDismissAction is 1,
	/// AllowInCarPlay is 2, and both together give 3.
	/// </summary>
	UNNotificationCategoryOptionCustomDismissAction = 1 << 0,
	UNNotificationCategoryOptionAllowInCarPlay = 1 << 1,
}

#endregion // iOS Push Notifications
