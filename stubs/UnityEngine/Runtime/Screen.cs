// Stand-in for the Unity engine's Screen: the window size the host sets (2048x1536, a tablet, by default) and its dpi.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; internal set; } = 2048;

		public static int height { get; internal set; } = 1536;

		public static float dpi
		{
			get { return 96.0f; }
		}
	}
}
