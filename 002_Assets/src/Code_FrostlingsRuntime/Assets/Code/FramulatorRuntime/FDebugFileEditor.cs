/*
 * Opens a file editor on Android by calling the current Unity activity's EditUserConfig Java
 * method through JNI, passing the file name and the save method name as Java strings.
 */
using UnityEngine;

public class FDebugFileEditor
{
	public static void Show(string filename, string saveMethod = null, string cancelMethod = null)
	{
		AndroidJavaClass ajcUnity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject ajoActivity = ajcUnity.GetStatic<AndroidJavaObject>("currentActivity");

		System.IntPtr methodID = AndroidJNIHelper.GetMethodID(ajoActivity.GetRawClass(), "EditUserConfig",
						"(Ljava/lang/String;Ljava/lang/String;)Ljava/lang/Boolean;");

		jvalue[] args = new jvalue[2];
		args[0].l = AndroidJNI.NewStringUTF(filename);
		args[1].l = AndroidJNI.NewStringUTF(saveMethod);

		AndroidJNI.CallBooleanMethod(ajoActivity.GetRawObject(), methodID, args);
	}
}
