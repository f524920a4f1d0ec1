/*
 * Each frame turns this object toward the world camera, either fully or only around the world Y
 * axis, and does nothing while no world exists.
 */
using UnityEngine;

//This class forces billboarded gameObjects to face the camera.
public class FBillboard : MonoBehaviour {
	public enum RotationTypes {
		Full = 0,
		RotateAroundWorldY = 1
	};

	public RotationTypes RotationType = RotationTypes.RotateAroundWorldY;

	void Update () {
		if(FApp.World == null) {
			return;
		}

		Camera cam = FApp.World.Camera;
		if (RotationType == RotationTypes.Full)
		{
			// An orthographic camera has no meaningful position to face, so every billboard takes
			// the reverse of the camera's forward.
			if(cam.orthographic) {
				transform.LookAt(transform.position - cam.transform.forward, cam.transform.up);
			}else {
				transform.LookAt(cam.transform.position, cam.transform.up);
			}
		}
		else if (RotationType == RotationTypes.RotateAroundWorldY)
		{
			Vector3 toCamera;
			if(cam.orthographic) {
				toCamera = -cam.transform.forward;
			}else {
				toCamera = cam.transform.position - transform.position;
			}

			// Both directions are flattened to the horizontal plane; the cross product's Y sign
			// turns the unsigned angle into a signed world-Y rotation.
			toCamera.y = 0;
			Vector3 forward = transform.forward;
			forward.y = 0;
			float angle = Vector3.Angle(toCamera, forward);
			//set signed angle
			if(Vector3.Cross(forward, toCamera).y < 0)
				angle = -angle;
			transform.Rotate(Vector3.up, angle, Space.World);
		}
	}
}
