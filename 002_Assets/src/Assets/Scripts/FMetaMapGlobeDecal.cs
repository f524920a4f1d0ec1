/*
 * Places a decal on the globe at start and then, every frame, shows or hides it by whether it lies
 * near the centre of the main camera's view. Showing and hiding are animated: Enable starts a
 * tween on AnimScale, Update copies AnimScale into the uniform localScale, and the two completion
 * callbacks settle mScaleState. Update calls Enable every frame, and mScaleState is what turns
 * repeat calls into no-ops.
 */
using System;
using UnityEngine;

public class FMetaMapGlobeDecal : MonoBehaviour
{
	private const float cEnableThreshold = 0.85f;

	public enum ScaleState
	{
		On,
		ScalingUp,
		ScalingDown,
		Off,
	}
	
	// Use this for initialization
	private void Start()
	{
			//Now translate the position
		Vector3 position = gameObject.transform.position;
		Quaternion q;
		q = new Quaternion();
		
		// The placed position is used only as a direction from the world origin. The decal is
		// turned to face the origin and pushed out along that direction to a radius of 35.4; for
		// example, (0,0,10) gives newUp (0,0,-1) and ends at (0,0,35.4).
		Vector3 newUp = -position;
		newUp.Normalize();
		q.SetLookRotation(newUp,Vector3.up);
		position = -newUp * 35.4f;
		
		gameObject.transform.rotation = q;
		gameObject.transform.position = position;
	
		Vector3 DirToCam = gameObject.transform.position - Camera.main.transform.position;
		DirToCam.Normalize();
		float dotprod = Vector3.Dot(Camera.main.transform.forward,DirToCam);
		// The dot product is the cosine of the angle between the view axis and the decal, so below
		// 0.85 means more than about 32 degrees off-centre. Starting such a decal in Off, rather
		// than On, lets Update's first Enable(true) scale it up instead of returning early.
		if(dotprod < cEnableThreshold)
        {
        	gameObject.GetComponent<Renderer>().enabled = false;
        	mScaleState = ScaleState.Off;
        }
	}

	// Update is called once per frame
	private void Update()
	{
		Vector3 DirToCam = gameObject.transform.position - Camera.main.transform.position;
		DirToCam.Normalize();
		float dotprod = Vector3.Dot(Camera.main.transform.forward,DirToCam);
		if(dotprod > cEnableThreshold)
		{
			Enable(true);
		}
		else
		{
			Enable(false);
		}

		// Scale comes only from AnimScale, which the tweens write.
		float Scale = 1.0f * mAnimScale;
		
		gameObject.transform.localScale = new Vector3(Scale,Scale,Scale);
	}
	
	protected ScaleState mScaleState = ScaleState.On;

	protected float mAnimScale = 1.0f;
	public float AnimScale {
		get {
			return mAnimScale;
		}
		set {
			mAnimScale = value;
		}
	}
	

	/// <summary>
	/// A call that matches the current or in-progress direction returns at once, so only a change
	/// of direction starts a tween. Tweens on this component are killed first so that two of them
	/// never drive AnimScale together. Showing restarts from 0 and grows over 2 s; hiding shrinks
	/// from the current scale over 1 s.
	/// </summary>
	private void Enable(bool enable)
	{
		if(enable)
		{
			if((mScaleState == ScaleState.On) ||(mScaleState == ScaleState.ScalingUp)) {
				return;
			}
		}
		
		if(!enable)
		{
			if((mScaleState == ScaleState.Off) ||(mScaleState == ScaleState.ScalingDown)) {
				return;
			}
		}

		if(enable)
		{
			mAnimScale = 0.0f;
			Go.killAllTweensWithTarget(this);                
			AbstractGoTween tween;
			GoTweenConfig tweenConfig;
			tweenConfig = new GoTweenConfig()
				.floatProp("AnimScale",1.0f,false)
					.setEaseType(GoEaseType.ElasticOut)
				.onComplete(ScaleUpComplete);

			tween = new GoTween(this,2.0f,tweenConfig);    
			Go.addTween(tween);  

			gameObject.GetComponent<Renderer>().enabled = true;
			mScaleState = ScaleState.ScalingUp;
		}
		else
		{
			Go.killAllTweensWithTarget(this);                
			AbstractGoTween tween;
			GoTweenConfig tweenConfig;
			tweenConfig = new GoTweenConfig()
				.floatProp("AnimScale",0.0f,false)
					.setEaseType(GoEaseType.ElasticIn)
				.onComplete(ScaleDownComplete);

			tween = new GoTween(this,1.0f,tweenConfig);    
			Go.addTween(tween);  
			mScaleState = ScaleState.ScalingDown;
		}
	}
	
	public void ScaleUpComplete(AbstractGoTween onComplete)
	{
		mScaleState = ScaleState.On;
	}
	
	/// <summary>
	/// The renderer is disabled only here, after the shrink has played.
	/// </summary>
	public void ScaleDownComplete(AbstractGoTween onComplete)
	{
		mScaleState = ScaleState.Off;
		gameObject.GetComponent<Renderer>().enabled = false;
	}
}
