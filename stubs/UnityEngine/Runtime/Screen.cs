// Stand-in for the Unity engine's Screen: the window size the host sets (1024x768 by default) and its dpi.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; internal set; } = 1024;

		public static int height { get; internal set; } = 768;

		public static float dpi
		{
			get { return 96.0f; }
		}
	}
}
