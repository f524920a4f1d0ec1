// Stand-in for the Unity engine's Object: name, alive check (== null after Destroy), Destroy at end of frame, Instantiate.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private static List<Object> sPendingDestroy = new List<Object>();

		private string mName = "";
		internal bool mDestroyed;
		internal bool mDestroyQueued;

		public virtual string name
		{
			get { return mName; }
			set { mName = value ?? ""; }
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			return this == (other as Object);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		private static bool IsAlive(Object o)
		{
			return !ReferenceEquals(o, null) && !o.mDestroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null);
			bool bNull = ReferenceEquals(b, null);
			if (aNull && bNull)
			{
				return true;
			}
			if (bNull)
			{
				return !IsAlive(a);
			}
			if (aNull)
			{
				return !IsAlive(b);
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return IsAlive(o);
		}

		public static void Destroy(Object obj)
		{
			if (!IsAlive(obj) || obj.mDestroyQueued)
			{
				return;
			}
			obj.mDestroyQueued = true;
			sPendingDestroy.Add(obj);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj);
		}

		/// <summary>
		/// Does nothing here; in Unity it keeps the object's root alive when another scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj)
		{
			// One scene is ever loaded: everything lives until destroyed.
		}

		internal static void FlushDestroys()
		{
			while (sPendingDestroy.Count > 0)
			{
				List<Object> list = new List<Object>(sPendingDestroy);
				sPendingDestroy.Clear();
				for (int i = 0; i < list.Count; i++)
				{
					if (!list[i].mDestroyed)
					{
						list[i].DestroyNow();
					}
				}
			}
		}

		internal virtual void DestroyNow()
		{
			mDestroyed = true;
		}

		internal Object ShallowCopy()
		{
			return (Object)MemberwiseClone();
		}

		internal virtual Object CloneObject()
		{
			Object copy = (Object)MemberwiseClone();
			copy.mDestroyQueued = false;
			copy.name = mName + "(Clone)";
			return copy;
		}

		public static Object Instantiate(Object original)
		{
			if (!IsAlive(original))
			{
				throw new System.ArgumentException("The Object you want to instantiate is null.");
			}
			return original.CloneObject();
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

	}
}
