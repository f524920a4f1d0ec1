/*
 * Holds display data for one object instance: base objects, anchor offset, animation definition,
 * and size, rotation and scale for different views. The hero picker and meta map rotations fall
 * back to the canonical rotation until they are set.
 */
using UnityEngine;

public class FGOTreeInstance {
	public Vector2 mCanonicalSize = new Vector2(-1.0f, 1.0f);
	protected Vector3 mCanonicalRotation = Vector3.zero;
	/// <summary>
	/// An x of float.MaxValue marks the rotation as unset.
	/// </summary>
	protected Vector3 mHeroPickerRotation = new Vector3(float.MaxValue, 0.0f, 0.0f);
	protected Vector3 mHeroPickerScale = Vector3.one;
	protected Vector3 mMetaMapRotation = new Vector3(float.MaxValue, 0.0f, 0.0f);
	protected Vector3 mMetaMapScale = Vector3.one;

	public GameObject Base { get; set; }

	public GameObject BasePrefab { get; set; }

	public Vector2 AnchorOffset { get; set; }

	public FAnimDef AnimDef { get; set; }

	public Vector2 CanonicalSize { get { return mCanonicalSize; } set { mCanonicalSize = value; } }

	public Vector3 CanonicalRotation { get { return mCanonicalRotation; } set { mCanonicalRotation = value; } }

	/// <summary>
	/// Returns the canonical rotation while unset. Assigning a vector whose x is float.MaxValue
	/// brings the fallback back.
	/// </summary>
	public Vector3 HeroPickerRotation {
		get {
			if (mHeroPickerRotation.x != float.MaxValue) {
				return mHeroPickerRotation;
			}
			return mCanonicalRotation;
		}
		set { mHeroPickerRotation = value; }
	}

	public Vector3 HeroPickerScale { get { return mHeroPickerScale; } set { mHeroPickerScale = value; } }

	/// <summary>
	/// Uses the same float.MaxValue fallback to the canonical rotation as HeroPickerRotation.
	/// </summary>
	public Vector3 MetaMapRotation {
		get {
			if (mMetaMapRotation.x != float.MaxValue) {
				return mMetaMapRotation;
			}
			return mCanonicalRotation;
		}
		set { mMetaMapRotation = value; }
	}

	public Vector3 MetaMapScale { get { return mMetaMapScale; } set { mMetaMapScale = value; } }
}
