// Stand-in for the Unity engine's Input: mouse and keys as fed by the host (PlayerHost.SetMouse / PressKey).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static Vector2 sHostMouse;
		private static bool sHostDown;
		private static bool sDown;
		private static bool sWasDown;
		private static HashSet<KeyCode> sPendingKeys = new HashSet<KeyCode>();
		private static HashSet<KeyCode> sKeys = new HashSet<KeyCode>();
		private static HashSet<KeyCode> sLastKeys = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; private set; }

		internal static void SetMouse(Vector2 position, bool down)
		{
			sHostMouse = position;
			sHostDown = down;
		}

		internal static void PressKey(KeyCode key)
		{
			sPendingKeys.Add(key);
		}

		internal static void BeginFrame()
		{
			mousePosition = new Vector3(sHostMouse.x, sHostMouse.y, 0.0f);
			sWasDown = sDown;
			sDown = sHostDown;
			HashSet<KeyCode> swap = sLastKeys;
			sLastKeys = sKeys;
			sKeys = swap;
			sKeys.Clear();
			sKeys.UnionWith(sPendingKeys);
			sPendingKeys.Clear();
		}

		public static bool GetMouseButton(int button)
		{
			// Only button 0 is fed by the host, while Unity also reports the right (1) and middle
			// (2) buttons.
			return button == 0 && sDown;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && sDown && !sWasDown;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && !sDown && sWasDown;
		}

		public static bool GetKey(KeyCode key)
		{
			return sKeys.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return sKeys.Contains(key) && !sLastKeys.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return !sKeys.Contains(key) && sLastKeys.Contains(key);
		}
	}
}
