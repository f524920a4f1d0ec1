/*
 * Orbits the camera about the vertical axis in response to horizontal mouse drags, keeping the
 * heading between -3π/2 and -π, and tints the background by where the heading sits in that range.
 * Start stores the camera's position in its own rotated frame. UpdateInput turns drag speed into
 * an angular velocity. Update integrates that velocity into mCurrentHeading, rebuilds the camera's
 * rotation and position from it, and picks the clear color.
 */
using System;
using UnityEngine;

public class FMetaMapGlobeScroll : MonoBehaviour
{
	protected float mMinHeading;
	protected float mCurrentHeading;
	protected float mMaxHeading;

	protected Vector3 mOffset;
	private const float cOneOver255 = 1.0f / 255.0f;
	/// <summary>
	/// Components are written on a 0–255 scale and mapped to Unity's 0–1 range.
	/// </summary>
	protected static Color cNightColor = new Color(22.0f * cOneOver255,24.0f * cOneOver255,72.0f * cOneOver255,1);
	protected static Color cNoonColor = new Color(143.0f * cOneOver255,201.0f * cOneOver255,231.0f * cOneOver255,1);
	protected static Color cSunriseColor = new Color(253.0f * cOneOver255,206.0f * cOneOver255,87.0f * cOneOver255,1);
	
	// Use this for initialization
	private void Start()
	{
		//Start pointing at the day side of the map
		mMaxHeading = (float)-Math.PI;		//180degs.
		mCurrentHeading = mMaxHeading;
		mMinHeading = (float)-Math.PI - (float)Math.PI/2.0f;		//270degs.
		
		mAngularVelocity = Vector3.zero;
		
		Quaternion q = GetComponent<Camera>().transform.rotation;
		
		Matrix4x4 mat;
		mat = new Matrix4x4();
		mat.SetTRS(Vector3.zero, q, Vector3.one);
		
		// Un-rotating the starting position gives an offset that, rotated by any later heading in
		// Update, keeps the camera at the same distance and relative placement.
		mOffset = mat.inverse.MultiplyVector(GetComponent<Camera>().transform.position);
	}

	protected Vector3 mAngularVelocity;
	protected Vector2 mLastTouchPos;

	private void UpdateInput()
	{
		// A press zeroes the velocity so the view stops under the pointer. While the button is
		// held, the velocity tracks each frame's horizontal movement at 0.1 degrees per
		// pixel-per-second: 20 px in a 0.02 s frame is 1000 px/s, giving 100 deg/s or about 1.745
		// rad/s.
		if(Input.GetMouseButtonDown(0))
		{
			mAngularVelocity.y = 0;
			
			mLastTouchPos.x = Input.mousePosition.x;
			mLastTouchPos.y = Input.mousePosition.y;
		}
		else if(Input.GetMouseButtonUp(0))
		{
			Vector2 actDelta;
			Vector2 targetVelocity;
			float deltaTime = Time.deltaTime;

			actDelta.x = Input.mousePosition.x - mLastTouchPos.x;
			actDelta.y = Input.mousePosition.y - mLastTouchPos.y;
			
			targetVelocity.x = actDelta.x / deltaTime;
			targetVelocity.y = actDelta.y / deltaTime;
			
			// The release velocity is not reset afterwards, so the view keeps turning after the
			// button goes up until the next press.
			mAngularVelocity.y = targetVelocity.x * 0.1f * (float)(Math.PI/180.0f);
			
			
		}
		else if(Input.GetMouseButton(0))
		{
			Vector2 actDelta;
			Vector2 targetVelocity;
			float deltaTime = Time.deltaTime;
			
			actDelta.x = Input.mousePosition.x - mLastTouchPos.x;
			actDelta.y = Input.mousePosition.y - mLastTouchPos.y;
			
			mLastTouchPos.x = Input.mousePosition.x;
			mLastTouchPos.y = Input.mousePosition.y;
			
			targetVelocity.x = actDelta.x / deltaTime;
			targetVelocity.y = actDelta.y / deltaTime;
			
			mAngularVelocity.y = targetVelocity.x * 0.1f * (float)(Math.PI/180.0f);
		}
	}

	// Update is called once per frame
	private void Update()
	{
		UpdateInput();
		
		float RotationAmount = mAngularVelocity.y * Time.deltaTime;
		// While the button is held, a step past a bound is applied at one tenth, so the heading
		// can overshoot with resistance. Without the button, the heading is pinned to the bound,
		// which also snaps back any overshoot on the first frame after release.
		if((mCurrentHeading + RotationAmount) > mMaxHeading)
		{
			if(Input.GetMouseButton(0))
			{
				mCurrentHeading += RotationAmount * 0.1f;
			}
			else
			{
				mCurrentHeading = mMaxHeading;
			}
		}
		else if((mCurrentHeading + RotationAmount) < mMinHeading)
		{
			if(Input.GetMouseButton(0))
			{
				mCurrentHeading += RotationAmount * 0.1f;
			}
			else
			{
				mCurrentHeading = mMinHeading;
			}
		}
		else
		{
			mCurrentHeading += RotationAmount;
		}
		
		//Find the correct rotation for the camera...
		Vector3 newLookDir = new Vector3(Mathf.Sin(mCurrentHeading),0,Mathf.Cos(mCurrentHeading));
		
		Quaternion q;
		q = new Quaternion();
		q.SetLookRotation(newLookDir);
		
		GetComponent<Camera>().transform.rotation = q;
		
		Matrix4x4 mat;
		mat = new Matrix4x4();
		mat.SetTRS(Vector3.zero, q, Vector3.one);
		Vector3 newPos = mat.MultiplyVector(mOffset);
		
		GetComponent<Camera>().transform.position = newPos;
		
		//Find clear color for the camera that is based on the position on the globe,
		
		//Compute this lerp between our sunrise/sunset/noon? colors?
		float t = (mCurrentHeading - mMinHeading) / (mMaxHeading - mMinHeading);
		Color NewColor;
		NewColor = new Color();

		if(t < 0.5f)
		{
			NewColor = Color.Lerp(cNightColor,cNoonColor,t*2.0f);
		}
		else
		{
			NewColor = Color.Lerp(cNoonColor,cSunriseColor,(t*2.0f)-1.0f);
		}
		
		//Now set the background color
	    GetComponent<Camera>().backgroundColor = NewColor;
	}
}
