/*
 * Keeps a TrailRenderer's widths proportional to the object's world x scale, and rescales them in
 * LateUpdate only when that scale changes.
 */
using UnityEngine;

public class FTrailScaler : MonoBehaviour
{
	protected float mInitialStartWidth = 0.0f;
	protected float mInitialEndWidth = 0.0f;
	protected float mLastScale = 1.0f;
	
	// Use this for initialization
	public void Awake()
	{
		TrailRenderer tr = this.GetComponent<TrailRenderer>();
		if (tr == null) {
			Destroy(this);
			return;
		}
		
		mInitialStartWidth = tr.startWidth;
		mInitialEndWidth = tr.endWidth;
		
		UpdateForScale( transform.lossyScale.x );
	}
	
	// Update is called once per frame
	public void LateUpdate()
	{
		float s = transform.lossyScale.x;
		if ( s != mLastScale )
			UpdateForScale(s);
	}
	
	protected void UpdateForScale(float scale)
	{
		TrailRenderer tr = this.GetComponent<TrailRenderer>();
		// Scales the widths captured in Awake, so a start width of 0.5 at scale 2 gives 1 without
		// compounding.
		tr.startWidth = mInitialStartWidth * scale;
		tr.endWidth = mInitialEndWidth * scale;
		mLastScale = scale;
	}
}
