// Stand-in for the Unity engine's Android bridge (AndroidJNI, AndroidJavaClass, ...): there is no Java VM on this desktop host, so calls do nothing and return default values (an inert object where a Java object is asked for).
using System;

namespace UnityEngine
{
	public struct jvalue
	{
		public IntPtr l;
	}

	public static class AndroidJNI
	{
		public static IntPtr NewStringUTF(string bytes)
		{
			return IntPtr.Zero;
		}

		public static bool CallBooleanMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
		{
			return false;
		}

		public static void CallVoidMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
		{
		}
	}

	public static class AndroidJNIHelper
	{
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature)
		{
			return IntPtr.Zero;
		}

		public static IntPtr ConvertToJNIArray(Array array)
		{
			return IntPtr.Zero;
		}
	}

	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className)
		{
		}

		/// <summary>
		/// Inert object for AndroidJavaObject, else default; Unity reads or calls the Java static
		/// member.
		/// </summary>
		private static T Answer<T>()
		{
			if (typeof(T) == typeof(AndroidJavaObject))
			{
				return (T)(object)new AndroidJavaObject("java.lang.Object");
			}
			return default(T);
		}

		public IntPtr GetRawObject()
		{
			return IntPtr.Zero;
		}

		public IntPtr GetRawClass()
		{
			return IntPtr.Zero;
		}

		public void Call(string methodName, params object[] args)
		{
		}

		public T GetStatic<T>(string fieldName)
		{
			return Answer<T>();
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Answer<T>();
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
			: base(className)
		{
		}
	}
}
