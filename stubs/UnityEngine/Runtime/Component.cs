// Stand-in for the Unity engine's Component: a part attached to one GameObject.
namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject mGameObject;

		public GameObject gameObject
		{
			get { return mGameObject; }
		}

		public override string name
		{
			get { return mGameObject != null ? mGameObject.name : base.name; }
			set
			{
				if (mGameObject != null)
				{
					mGameObject.name = value;
				}
				else
				{
					base.name = value;
				}
			}
		}

		public Transform transform
		{
			get { return mGameObject != null ? mGameObject.transform : null; }
		}

		public T GetComponent<T>()
		{
			return mGameObject.GetComponent<T>();
		}

		internal override void DestroyNow()
		{
			if (mGameObject != null && !mGameObject.mDestroyed)
			{
				mGameObject.RemoveComponent(this);
			}
			else
			{
				base.DestroyNow();
			}
		}

		internal virtual void ResetClone()
		{
		}

		internal override Object CloneObject()
		{
			return mGameObject.CloneObject() is GameObject go ? go.ComponentList[mGameObject.ComponentList.IndexOf(this)] : null;
		}
	}
}
