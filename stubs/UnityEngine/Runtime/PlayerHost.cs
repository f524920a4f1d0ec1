// Stand-in for the Unity player loop's engine side: the host program calls RunFrame and feeds input through here.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class PlayerHost
	{
		public const float cFrameTime = 1.0f / 60.0f;

		public static System.Func<string> ScreenPrinter;

		private static List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		private static List<Coroutine> sCoroutines = new List<Coroutine>();

		public static bool QuitRequested
		{
			get { return Application.mQuitRequested; }
		}

		public static void SetMouse(Vector2 position, bool down)
		{
			Input.SetMouse(position, down);
		}

		public static void PressKey(KeyCode key)
		{
			Input.PressKey(key);
		}

		public static bool TypeText(string text)
		{
			return TouchScreenKeyboard.HostType(text);
		}

		public static void SetScreenSize(int width, int height)
		{
			Screen.width = width;
			Screen.height = height;
		}

		public static void RunFrame()
		{
			Input.BeginFrame();
			// Each frame advances game time by exactly one sixtieth of a second, where Unity
			// measures the real time between frames.
			Time.BeginFrame(cFrameTime);
			List<MonoBehaviour> behaviours = new List<MonoBehaviour>(sBehaviours);
			foreach (MonoBehaviour mb in behaviours)
			{
				if (!mb.mStarted && mb.isActiveAndEnabled)
				{
					mb.mStarted = true;
					mb.SendLifeCycle("Start");
				}
			}
			// Unity's player loop also sends FixedUpdate and steps physics before Update; this
			// frame does neither.
			SendToStarted(behaviours, "Update");
			RunCoroutines(false);
			SendToStarted(behaviours, "LateUpdate");
			RunCoroutines(true);
			Object.FlushDestroys();
			Time.EndFrame();
		}

		// the app goes to the background (true) or comes back (false): every active MonoBehaviour gets OnApplicationPause
		public static void SetApplicationPause(bool paused)
		{
			foreach (MonoBehaviour mb in new List<MonoBehaviour>(sBehaviours))
			{
				if (mb.isActiveAndEnabled)
				{
					mb.SendMessageWithArgument("OnApplicationPause", paused);
				}
			}
		}

		// a native plugin's callback (UnitySendMessage): the named object's behaviours get method(message)
		public static bool SendNativeMessage(string objectName, string method, string message)
		{
			GameObject target = GameObject.Find(objectName);
			if (target == null)
			{
				return false;
			}
			foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
			{
				mb.SendMessageWithArgument(method, message);
			}
			return true;
		}

		private static void SendToStarted(List<MonoBehaviour> behaviours, string message)
		{
			foreach (MonoBehaviour mb in behaviours)
			{
				if (mb.mStarted && mb.isActiveAndEnabled)
				{
					mb.SendLifeCycle(message);
				}
			}
		}

		private static void RunCoroutines(bool endOfFrame)
		{
			List<Coroutine> list = new List<Coroutine>(sCoroutines);
			foreach (Coroutine c in list)
			{
				if (!c.mDone && (!c.mOwner || !c.mOwner.gameObject.activeInHierarchy))
				{
					c.Stop();
				}
				if (!c.mDone && c.IsReady(endOfFrame))
				{
					c.Step();
				}
			}
			sCoroutines.RemoveAll(c => c.mDone);
		}

		internal static void Register(MonoBehaviour mb)
		{
			sBehaviours.Add(mb);
		}

		internal static void Unregister(MonoBehaviour mb)
		{
			sBehaviours.Remove(mb);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine(owner, routine, false);
			sCoroutines.Add(c);
			c.Step();
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in sCoroutines)
			{
				if (ReferenceEquals(c.mOwner, owner) && (routine == null || c.mRoutine == routine))
				{
					c.Stop();
				}
			}
		}

	}
}
