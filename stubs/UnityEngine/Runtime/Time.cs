// Stand-in for the Unity engine's Time: game time advanced by the player loop (PlayerHost.RunFrame).
namespace UnityEngine
{
	public static class Time
	{
		private static float sTimeScale = 1.0f;

		public static float deltaTime { get; private set; }

		public static float time { get; private set; }

		public static float realtimeSinceStartup { get; private set; }

		public static int frameCount { get; private set; }

		public static float timeScale
		{
			get { return sTimeScale; }
			set { sTimeScale = value < 0.0f ? 0.0f : value; }
		}

		internal static void BeginFrame(float unscaledStep)
		{
			// realtimeSinceStartup grows only by each host-given step here, unlike Unity, which
			// reads wall-clock time.
			realtimeSinceStartup += unscaledStep;
			deltaTime = unscaledStep * sTimeScale;
			time += deltaTime;
		}

		internal static void EndFrame()
		{
			frameCount++;
		}
	}
}
