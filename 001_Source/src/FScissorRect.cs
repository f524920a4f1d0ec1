/*
 * Limits a camera to a viewport sub-rectangle but keeps its full-screen projection, so the rect
 * crops the image instead of squeezing it; setting scissorRect applies this to the attached
 * Camera.
 */
using UnityEngine;

public class FScissorRect : MonoBehaviour
{
	protected Rect mScissorRect = new Rect(0f, 0f, 1f, 1f);
	
	public Rect scissorRect
	{
		get { return mScissorRect; }
		set
		{
			mScissorRect = value;
			SetScissorRect(this.GetComponent<Camera>(), mScissorRect);
		}
	}
	
	public static void SetScissorRect(Camera cam, Rect r)
	{
		// Clamps the rect into the 0..1 viewport, so x of -0.2 with width 0.5 becomes x 0 with
		// width 0.3.
		if (r.x < 0)
		{
			r.width += r.x;
			r.x = 0;
		}
		if (r.y < 0)
		{
			r.height += r.y;
			r.y = 0;
		}
		r.width = Mathf.Min(1 - r.x, r.width);
		r.height = Mathf.Min(1 - r.y, r.height);
		cam.rect = new Rect(0, 0, 1, 1);
		cam.ResetProjectionMatrix();
		Matrix4x4 sourceMatrix = cam.projectionMatrix;
		cam.rect = r;
		Matrix4x4 scaleMatrix = Matrix4x4.TRS(
			new Vector3(1/r.width-1, 1/r.height-1, 0),
			Quaternion.identity,
			new Vector3(1/r.width, 1/r.height, 1));
		Matrix4x4 offsetMatrix = Matrix4x4.TRS(
			new Vector3(-r.x*2f/r.width, -r.y*2f/r.height, 0f),
			Quaternion.identity,
			Vector3.one);
		cam.projectionMatrix = offsetMatrix * scaleMatrix * sourceMatrix;
	}
}
