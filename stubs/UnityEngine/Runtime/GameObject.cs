// Stand-in for the Unity engine's GameObject: a named, layered node of the scene holding components.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		private static List<GameObject> sAll = new List<GameObject>();

		private List<Component> mComponents = new List<Component>();
		private Transform mTransform;
		private bool mActiveSelf = true;
		internal bool mIsTemplate;
		internal List<System.Type> mTemplateTypes;

		/// <summary>
		/// Unity rejects a layer outside 0 to 31 with an error; this field keeps any int.
		/// </summary>
		public int layer;

		/// <summary>
		/// Unity's tag is a property that throws when set to a tag the project does not define;
		/// this field takes any string.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params System.Type[] components) : this(name, false)
		{
			for (int i = 0; i < components.Length; i++)
			{
				AddComponent(components[i]);
			}
		}

		internal GameObject(string name, bool isTemplate)
		{
			this.name = name;
			mIsTemplate = isTemplate;
			mTransform = new Transform();
			mTransform.mGameObject = this;
			mComponents.Add(mTransform);
			if (!isTemplate)
			{
				sAll.Add(this);
			}
		}

		internal static List<GameObject> AllLive()
		{
			return new List<GameObject>(sAll);
		}

		internal List<Component> ComponentList
		{
			get { return mComponents; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return mTransform; }
		}

		public bool activeSelf
		{
			get { return mActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!mActiveSelf || mIsTemplate || mDestroyed)
				{
					return false;
				}
				Transform parent = mTransform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (mActiveSelf == value)
			{
				return;
			}
			ChangeHierarchy(() => mActiveSelf = value);
		}

		internal void ChangeHierarchy(System.Action change)
		{
			if (mIsTemplate)
			{
				change();
				return;
			}
			List<MonoBehaviour> before = CollectActive();
			change();
			List<MonoBehaviour> after = CollectActive();
			for (int i = 0; i < before.Count; i++)
			{
				if (!after.Contains(before[i]))
				{
					before[i].OnDeactivated();
				}
			}
			for (int i = 0; i < after.Count; i++)
			{
				if (!before.Contains(after[i]))
				{
					after[i].OnActivated();
				}
			}
		}

		private List<MonoBehaviour> CollectActive()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>(true))
			{
				if (mb.gameObject.activeInHierarchy)
				{
					list.Add(mb);
				}
			}
			return list;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(System.Type type)
		{
			if (type == typeof(Transform))
			{
				return mTransform;
			}
			Component c = (Component)System.Activator.CreateInstance(type, true);
			c.mGameObject = this;
			mComponents.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && activeInHierarchy)
			{
				mb.OnActivated();
			}
			return c;
		}

		internal void RemoveComponent(Component c)
		{
			if (c == mTransform)
			{
				return;
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				mb.OnRemoved();
			}
			mComponents.Remove(c);
			c.mDestroyed = true;
		}

		public T GetComponent<T>()
		{
			for (int i = 0; i < mComponents.Count; i++)
			{
				if (mComponents[i] is T t && !mComponents[i].mDestroyed)
				{
					return t;
				}
			}
			return default(T);
		}

		public Component GetComponent(System.Type type)
		{
			for (int i = 0; i < mComponents.Count; i++)
			{
				if (type.IsInstanceOfType(mComponents[i]) && !mComponents[i].mDestroyed)
				{
					return mComponents[i];
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			CollectComponents(list, false, true);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectComponents(list, true, includeInactive);
			return list.ToArray();
		}

		private void CollectComponents<T>(List<T> list, bool recurse, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			for (int i = 0; i < mComponents.Count; i++)
			{
				if (mComponents[i] is T t && !mComponents[i].mDestroyed)
				{
					list.Add(t);
				}
			}
			if (recurse)
			{
				for (int i = 0; i < mTransform.childCount; i++)
				{
					mTransform.GetChild(i).gameObject.CollectComponents(list, true, includeInactive);
				}
			}
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in sAll)
				{
					if (go.mTransform.parent == null && go.name == rootName && go.activeInHierarchy)
					{
						Transform found = slash < 0 ? go.mTransform : go.mTransform.Find(path.Substring(slash + 1));
						if (found != null && found.gameObject.activeInHierarchy)
						{
							return found.gameObject;
						}
					}
				}
				return null;
			}
			foreach (GameObject go in sAll)
			{
				if (go.name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		internal override void DestroyNow()
		{
			if (mDestroyed)
			{
				return;
			}
			for (int i = mTransform.childCount - 1; i >= 0; i--)
			{
				mTransform.GetChild(i).gameObject.DestroyNow();
			}
			for (int i = mComponents.Count - 1; i >= 1; i--)
			{
				RemoveComponent(mComponents[i]);
			}
			mTransform.SetParent(null, false);
			sAll.Remove(this);
			mTransform.mDestroyed = true;
			mDestroyed = true;
		}

		internal override Object CloneObject()
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CloneTree(map, null);
			copy.name = name + "(Clone)";
			copy.mTransform.position = mTransform.position;
			copy.mTransform.rotation = mTransform.rotation;
			foreach (Object clone in map.Values)
			{
				if (clone is Component && !(clone is Transform))
				{
					RemapFields(clone, map);
				}
			}
			copy.ActivateTree();
			return copy;
		}

		private GameObject CloneTree(Dictionary<Object, Object> map, Transform parent)
		{
			GameObject copy = new GameObject(name, false);
			copy.layer = layer;
			copy.tag = tag;
			copy.mActiveSelf = mIsTemplate ? true : mActiveSelf;
			map[this] = copy;
			map[mTransform] = copy.mTransform;
			copy.mTransform.CopyLocalFrom(mTransform);
			copy.mTransform.AttachSilently(parent);
			for (int i = 1; i < mComponents.Count; i++)
			{
				Component c = (Component)mComponents[i].ShallowCopy();
				c.mGameObject = copy;
				c.mDestroyed = false;
				c.mDestroyQueued = false;
				c.ResetClone();
				copy.mComponents.Add(c);
				map[mComponents[i]] = c;
			}
			if (mTemplateTypes != null)
			{
				foreach (System.Type type in mTemplateTypes)
				{
					Component c = (Component)System.Activator.CreateInstance(type, true);
					c.mGameObject = copy;
					copy.mComponents.Add(c);
				}
			}
			for (int i = 0; i < mTransform.childCount; i++)
			{
				mTransform.GetChild(i).gameObject.CloneTree(map, copy.mTransform);
			}
			return copy;
		}

		private static void RemapFields(Object clone, Dictionary<Object, Object> map)
		{
			for (System.Type type = clone.GetType(); type != null && type != typeof(Component); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (typeof(Object).IsAssignableFrom(field.FieldType))
					{
						Object value = field.GetValue(clone) as Object;
						if (!ReferenceEquals(value, null) && map.TryGetValue(value, out Object replacement))
						{
							field.SetValue(clone, replacement);
						}
					}
				}
			}
		}

		private void ActivateTree()
		{
			if (!activeInHierarchy)
			{
				return;
			}
			foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>())
			{
				mb.OnActivated();
			}
		}
	}
}
