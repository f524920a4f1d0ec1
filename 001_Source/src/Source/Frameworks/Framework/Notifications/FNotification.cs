using UnityEngine;

/// <summary>
/// Manage ios/android specific notifications
/// </summary>
public class FNotification
{
	// -------------------------------------------------------
	/// <summary>
	/// Use to create a local notification (as opposed to a remote (push) notification)
	/// </summary>
	public static void Create( string message, float secondsFromNow, int badgeNumber )
	{
#if UNITY_ANDROID
		AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
		currentActivity.Call("notificationCreate", message, secondsFromNow);
#elif UNITY_IPHONE

#endif
	}

	// -------------------------------------------------------
	/// <summary>
	/// Cancel all local notifications
	/// </summary>
	public static void ClearAll()
	{
#if UNITY_ANDROID
		AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
		currentActivity.Call("notificationClearAll");
#elif UNITY_IPHONE
#endif
	}

	// -------------------------------------------------------
	/// <summary>
	/// Manage the phone's display badge text
	/// </summary>
	public static void SetBadgeNumber( int badgeNumber )
	{
#if UNITY_ANDROID
#elif UNITY_IPHONE
#endif
	}
}
