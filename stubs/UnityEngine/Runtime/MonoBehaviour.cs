// Stand-in for the Unity engine's MonoBehaviour: life-cycle messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) found by reflection, and coroutines.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		private static Dictionary<string, MethodInfo> sMessages = new Dictionary<string, MethodInfo>();

		private bool mAwoken;
		private bool mEnableSent;
		internal bool mStarted;

		internal override void ResetClone()
		{
			mAwoken = false;
			mEnableSent = false;
			mStarted = false;
		}

		internal static MethodInfo FindMessage(System.Type type, string message)
		{
			string key = type.AssemblyQualifiedName + ":" + message;
			MethodInfo method;
			if (sMessages.TryGetValue(key, out method))
			{
				return method;
			}
			for (System.Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == message && m.GetParameters().Length == 0 && !m.IsGenericMethod)
					{
						method = m;
						break;
					}
				}
				if (method != null)
				{
					break;
				}
			}
			sMessages[key] = method;
			return method;
		}

		internal void SendLifeCycle(string message)
		{
			MethodInfo method = FindMessage(GetType(), message);
			if (method == null)
			{
				return;
			}
			try
			{
				object result = method.Invoke(this, null);
				// Unity runs only some messages, Start among them, as coroutines, and never Awake
				// or Update; here any life-cycle method that returns an IEnumerator is started as
				// one.
				if (result is IEnumerator routine && !mDestroyed)
				{
					StartCoroutine(routine);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}

		// a message with one argument (OnApplicationPause(bool), a native plugin's string), as Unity's SendMessage delivers it
		internal void SendMessageWithArgument(string message, object argument)
		{
			for (System.Type t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new System.Type[] { argument.GetType() }, null);
				if (method != null)
				{
					try
					{
						method.Invoke(this, new object[] { argument });
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException ?? e);
					}
					// When no method matches, Unity's SendMessage by default logs that the message
					// had no receiver; here nothing happens.
					return;
				}
			}
		}

		internal void OnActivated()
		{
			if (mDestroyed)
			{
				return;
			}
			if (!mAwoken)
			{
				mAwoken = true;
				PlayerHost.Register(this);
				SendLifeCycle("Awake");
			}
			if (!mEnableSent && isActiveAndEnabled)
			{
				mEnableSent = true;
				SendLifeCycle("OnEnable");
			}
		}

		internal void OnDeactivated()
		{
			if (mEnableSent)
			{
				mEnableSent = false;
				SendLifeCycle("OnDisable");
			}
			PlayerHost.StopCoroutines(this, null);
		}

		internal override void OnEnabledChanged()
		{
			if (!mAwoken)
			{
				return;
			}
			if (isActiveAndEnabled && !mEnableSent)
			{
				mEnableSent = true;
				SendLifeCycle("OnEnable");
			}
			else if (!isActiveAndEnabled && mEnableSent)
			{
				mEnableSent = false;
				SendLifeCycle("OnDisable");
			}
		}

		internal void OnRemoved()
		{
			if (mEnableSent)
			{
				mEnableSent = false;
				SendLifeCycle("OnDisable");
			}
			PlayerHost.StopCoroutines(this, null);
			if (mAwoken)
			{
				SendLifeCycle("OnDestroy");
			}
			PlayerHost.Unregister(this);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				throw new System.NullReferenceException("routine is null");
			}
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + gameObject.name + "' is inactive!");
				return new Coroutine(this, routine, true);
			}
			return PlayerHost.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				routine.Stop();
			}
		}

		public void StopCoroutine(IEnumerator routine)
		{
			PlayerHost.StopCoroutines(this, routine);
		}

		public void StopAllCoroutines()
		{
			PlayerHost.StopCoroutines(this, null);
		}
	}
}
