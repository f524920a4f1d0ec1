using System;
using UnityEngine;

public class FEmail
{
	public static bool SendWithImageAndFiles(string recipient, string bccRecipient, string title, string body, string imageFilename, float jpgCompressionQuality, string[] additionalFiles, string sendMethod = null, string cancelMethod = null)
	{
		bool result = false;
		
		#if (UNITY_ANDROID && !UNITY_EDITOR)
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		IntPtr methodID = AndroidJNIHelper.GetMethodID(jo.GetRawClass(), "EmailSendWithImageAndFiles", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;F[Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)Ljava/lang/Boolean;");
		IntPtr ptr = AndroidJNIHelper.ConvertToJNIArray(additionalFiles);
		jvalue[] jniArgs = new jvalue[9];
		jniArgs[0].l = AndroidJNI.NewStringUTF(recipient);
		jniArgs[1].l = AndroidJNI.NewStringUTF(bccRecipient);
		jniArgs[2].l = AndroidJNI.NewStringUTF(title);
		jniArgs[3].l = AndroidJNI.NewStringUTF(body);
		jniArgs[4].l = AndroidJNI.NewStringUTF(imageFilename);
		jniArgs[5].f = jpgCompressionQuality;
		jniArgs[6].l = ptr;
		jniArgs[7].l = AndroidJNI.NewStringUTF(sendMethod);
		jniArgs[8].l = AndroidJNI.NewStringUTF(cancelMethod);
		
		result = AndroidJNI.CallBooleanMethod(jo.GetRawObject(), methodID, jniArgs);
		#endif
		
		return result;
	}
}
