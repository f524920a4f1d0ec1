// Stand-in for the Unity engine's Application: data path, platform, log event, OpenURL (printed) and Quit (a flag the host reads).
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		internal static bool mQuitRequested;
		private static string sPersistentDataPath;

		public static int targetFrameRate = -1;

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static RuntimePlatform platform
		{
			get
			{
				if (System.OperatingSystem.IsWindows())
				{
					return RuntimePlatform.WindowsPlayer;
				}
				return System.OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
			}
		}

		public static string persistentDataPath
		{
			get
			{
				if (sPersistentDataPath == null)
				{
					// Unity builds this path from the company and product names; here an
					// environment variable or a fixed user-profile folder gives it.
					string path = System.Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
					if (string.IsNullOrEmpty(path))
					{
						path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".local", "share", "Valleza");
					}
					Directory.CreateDirectory(path);
					sPersistentDataPath = path;
				}
				return sPersistentDataPath;
			}
		}

		public static void OpenURL(string url)
		{
			System.Console.Out.WriteLine("OpenURL " + url);
		}

		public static void Quit()
		{
			// Unity closes the player; here only a flag is set.
			mQuitRequested = true;
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logMessageReceived;
			if (handler != null)
			{
				handler(condition, stackTrace, type);
			}
		}
	}
}
