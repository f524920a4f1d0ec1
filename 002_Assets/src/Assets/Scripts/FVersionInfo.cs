using System;
using UnityEngine;

public class FVersionInfo
{
	protected static string mVersionString;
	protected static int mBuildNumber = -1;
	protected static int mCoreBuildNumber = -1;
	
	public static string BuildVariant = "worldwide";		// Sets the build variant for a standard worldwide build

	public static string GooglePlayPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

	public static string FacebookAppID = "YOUR_FACEBOOK_APP_ID";
	public static string Branch = "unset";

	public static int BuildNumber { get { return mBuildNumber; } }
	public static int CoreBuildNumber { get { return mCoreBuildNumber; } }

	public static void Init()
	{
		#if UNITY_ANDROID
		{
			AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activityContext = jc.GetStatic<AndroidJavaObject>("currentActivity");
			activityContext.Call("UpdateVersion");
		}
		#endif
	}

	public static string GetVersionString()
	{
		if (mVersionString == null)
			CacheVersionString();	// shouldn't happen after the first call, here just in case something's wrong
		
		if (mVersionString == null)
			return "(unknown)";	// something is totes wrong
		
		return mVersionString;
	}

	public static void SetVersionString(string versionStr)
	{
		mVersionString = versionStr;
	}

	public static void SetBuildNumber(string buildNumberStr)
	{
		if (Int32.TryParse(buildNumberStr, out mBuildNumber))
			mCoreBuildNumber = mBuildNumber % 1000000;
		else
		{
			mBuildNumber = -1;
			mCoreBuildNumber = -1;
		}
	}

	protected static void CacheVersionString()
	{
	}
}
