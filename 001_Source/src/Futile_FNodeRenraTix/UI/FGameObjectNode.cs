/*
 * Wraps a GameObject as a node. The object is either loaded from Resources by name and cloned, or
 * passed in and optionally cloned. It is active only while the node is on stage and has a visible
 * concatenated alpha. Each redraw sets its local position and scale from the node's concatenated
 * matrix, depth and extents. Anim calls go to both the base node and the object and return the
 * longer length or state, and DelayedDispose also destroys the object.
 */
using UnityEngine;

// A node showing a Unity GameObject (a model or an effect) in the UI: the object follows the node's place and size on its stage
public class FGameObjectNode : FNode
{
	/// <summary>
	/// May be null when the load fails or a null object is passed; every member checks for that
	/// before touching it.
	/// </summary>
	protected GameObject mGameObject;
	protected GameObject mBasePrefab;
	protected FAnimDef mAnimDef;
	protected float mAnchorX;
	protected float mAnchorY;
	protected Vector3 mCanonicalRotation;
	/// <summary>
	/// -1 means there is no canonical size: Width and Height report 0 through Mathf.Max, and the
	/// redraw skips size scaling on that axis.
	/// </summary>
	protected float mCanonicalSizeX = -1.0f;
	protected float mCanonicalSizeY = -1.0f;

	public FGameObjectNode(string prefabName) : base()
	{
		// The `as` cast gives null when nothing of that name loads or it is not a GameObject; the
		// node then simply has no object.
		mBasePrefab = Resources.Load(prefabName) as GameObject;
		// The loaded asset is always cloned, so later changes to position, scale or activity touch
		// only the instance.
		SetGameObject(mBasePrefab, true);
		if (mGameObject != null)
		{
			Name = mGameObject.name;
		}
	}

	public FGameObjectNode(GameObject gameObj, bool clone = false, GameObject basePrefab = null) : base()
	{
		SetGameObject(gameObj, clone);
		// Only recorded and exposed through BasePrefab; nothing here uses it.
		mBasePrefab = basePrefab;
		if (mGameObject != null)
		{
			Name = mGameObject.name;
		}
	}

	public GameObject GameObj
	{
		get { return mGameObject; }
	}

	public GameObject BasePrefab
	{
		get { return mBasePrefab; }
	}

	public FAnimDef AnimDef
	{
		get { return mAnimDef; }
		set { mAnimDef = value; }
	}

	// the object's offset from the node's center, in canonical units
	public float AnchorX
	{
		get { return mAnchorX; }
		set { mAnchorX = value; }
	}

	public float AnchorY
	{
		get { return mAnchorY; }
		set { mAnchorY = value; }
	}

	// the object's rotation (Euler angles) when shown
	public Vector3 CanonicalRotation
	{
		get { return mCanonicalRotation; }
		set
		{
			mCanonicalRotation = value;
			if (mGameObject != null)
			{
				mGameObject.transform.localEulerAngles = mCanonicalRotation;
			}
		}
	}

	// the object's size in its own units: the node scales it so that this size fills the node (negative: unscaled)
	public float CanonicalSizeX
	{
		get { return mCanonicalSizeX; }
		set { mCanonicalSizeX = value; }
	}

	public float CanonicalSizeY
	{
		get { return mCanonicalSizeY; }
		set { mCanonicalSizeY = value; }
	}

	public override float Width
	{
		get { return HasExtents ? mExtents.width : Mathf.Max(mCanonicalSizeX, 0.0f); }
		// Writes are ignored: the size always comes from the extents, or else from the canonical
		// size.
		set { }
	}

	public override float Height
	{
		get { return HasExtents ? mExtents.height : Mathf.Max(mCanonicalSizeY, 0.0f); }
		set { }
	}

	protected void SetGameObject(GameObject gameObj, bool clone)
	{
		if (gameObj == null)
		{
			mGameObject = null;
			return;
		}
		mGameObject = clone ? (GameObject)Object.Instantiate(gameObj) : gameObj;
		// A new object starts inactive unless the node is already on stage, so it never shows
		// before HandleAddedToStage.
		mGameObject.SetActive(mOnStage);
	}

	public void DestroyGameObject()
	{
		if (mGameObject != null)
		{
			Object.Destroy(mGameObject);
			// Cleared so that later redraws and anim calls skip it instead of using a destroyed
			// object.
			mGameObject = null;
		}
	}

	public override void DelayedDispose()
	{
		base.DelayedDispose();
		DestroyGameObject();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		if (mGameObject != null)
		{
			mGameObject.SetActive(true);
		}
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		if (mGameObject != null)
		{
			mGameObject.SetActive(false);
		}
	}

	// places the object where the node is on its stage, scaled from its canonical size to the node's size
	public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
	{
		if (mGameObject == null)
		{
			return;
		}
		// Alpha only switches the object on or off; it does not fade it.
		mGameObject.SetActive(mConcatenatedAlpha > 0.0f);

		// The column lengths of the matrix give the node's world scale whatever its rotation, e.g.
		// a=0, b=2 gives 2.
		float scaleX = new Vector2(mConcatenatedMatrix.a, mConcatenatedMatrix.b).magnitude;
		float scaleY = new Vector2(mConcatenatedMatrix.c, mConcatenatedMatrix.d).magnitude;
		float sizeScaleX = 1.0f;
		float sizeScaleY = 1.0f;
		if (HasExtents && mCanonicalSizeX > 0.0f)
		{
			sizeScaleX = mExtents.width / mCanonicalSizeX;
		}
		if (HasExtents && mCanonicalSizeY > 0.0f)
		{
			sizeScaleY = mExtents.height / mCanonicalSizeY;
		}
		// Taking the smaller factor keeps the model's proportions: extents 200x100 with canonical
		// 100x100 give 2 and 1, so the model scales by 1.
		float modelScale = Mathf.Min(sizeScaleX, sizeScaleY);

		// The anchor offset is scaled like the model, so it stays the same fraction of the shown
		// size.
		Vector2 anchor = new Vector2(mAnchorX * modelScale * scaleX, mAnchorY * modelScale * scaleY);
		// The z comes from the negated depth, so a node with a greater depth gets a smaller z.
		mGameObject.transform.localPosition = new Vector3(mConcatenatedMatrix.tx + anchor.x, mConcatenatedMatrix.ty + anchor.y, -mDepth);
		// The z scale reuses the x factor, so the model is not flattened in depth.
		mGameObject.transform.localScale = new Vector3(modelScale * scaleX, modelScale * scaleY, modelScale * scaleX);
	}

	public override float PlayAnim(string name, bool recursive)
	{
		float length = base.PlayAnim(name, recursive);
		if (mGameObject != null)
		{
			float lastUpdateAnimTime;
			// The out value is not used; only the longer of the two lengths matters.
			length = Mathf.Max(length, mGameObject.PlayAnim(name, out lastUpdateAnimTime));
		}
		return length;
	}

	public override float GetAnimLength(string name, bool recursive)
	{
		float length = base.GetAnimLength(name, recursive);
		if (mGameObject != null)
		{
			length = Mathf.Max(length, mGameObject.GetAnimLength(name));
		}
		return length;
	}

	public override void SetAnimSpeed(float speed, bool recursive)
	{
		base.SetAnimSpeed(speed, recursive);
		if (mGameObject != null)
		{
			mGameObject.SetAnimSpeed(speed);
		}
	}

	public override FAnimState PlayAnimType(int animType, float animSpeed, bool recursive, IAnimTagResponder responder)
	{
		// -1 for the entry index and the action id passes "no choice" on to FAnimRunner.PlayAnim.
		return PlayAnimType(animType, -1, animSpeed, -1, recursive, responder);
	}

	public FAnimState PlayAnimType(int animType, int optionalAnimEntryIndex, float animSpeed, int actionID, bool recursive, IAnimTagResponder responder = null)
	{
		FAnimState animState = base.PlayAnimType(animType, animSpeed, recursive, responder);
		if (mGameObject == null || mAnimDef == null)
		{
			return animState;
		}
		// The runner is added on first use and reused afterwards, getting the current AnimDef and
		// responder on every call.
		FAnimRunner animRun = mGameObject.GetComponent<FAnimRunner>();
		if (animRun == null)
		{
			animRun = mGameObject.AddComponent<FAnimRunner>();
		}
		animRun.AnimDef = mAnimDef;
		animRun.TagResponder = responder;
		FAnimState ownState = animRun.PlayAnim(animType, optionalAnimEntryIndex, animSpeed, actionID, recursive);
		// Keeps the state with the longer Duration, or the object's own state when the base
		// returned null.
		if (animState == null || (ownState != null && ownState.Duration > animState.Duration))
		{
			animState = ownState;
		}
		return animState;
	}
}
