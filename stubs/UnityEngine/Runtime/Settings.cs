// Stand-in for the Unity engine's settings and device services: SystemInfo, QualitySettings, RenderSettings, Social (no signed-in user).
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		private class LocalUser : ILocalUser
		{
			public bool authenticated
			{
				get { return false; }
			}
		}

		private static ILocalUser sLocalUser = new LocalUser();

		public static ILocalUser localUser
		{
			get { return sLocalUser; }
		}
	}

	public static class SystemInfo
	{
		public static string deviceModel
		{
			get { return System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString() + " PC"; }
		}

		public static string deviceName
		{
			get { return System.Environment.MachineName; }
		}

		public static string operatingSystem
		{
			get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; }
		}

		public static string deviceUniqueIdentifier
		{
			get
			{
				// The identifier here is a lowercase hex SHA-1 of the machine and user names, so
				// it changes with either; Unity takes it from hardware or platform IDs.
				byte[] key = System.Text.Encoding.UTF8.GetBytes(System.Environment.MachineName + "/" + System.Environment.UserName);
				return System.Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(key)).ToLowerInvariant();
			}
		}
	}

	public static class QualitySettings
	{
		private static int sLevel = 2;

		public static int antiAliasing;

		public static void SetQualityLevel(int index)
		{
			sLevel = index;
		}

		public static int GetQualityLevel()
		{
			return sLevel;
		}
	}

	public static class RenderSettings
	{
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1.0f);
	}
}
