using UnityEngine;

public partial class FCameraTouchableInterface
{
	// Where the camera's view axis meets the ground plane (y = 0), and how far that is from the camera.
	protected bool GetLookAtTerrainPoint( out Vector3 terrainPoint, out float distanceCameraToTerrain )
	{
		terrainPoint = Vector3.zero;
		distanceCameraToTerrain = 0.0f;
		if ( mCamera == null )
		{
			return false;
		}

		Vector3 origin = mCamera.transform.position;
		Vector3 forward = mCamera.transform.forward.normalized;
		if ( forward.y > -FUtil.Epsilon )
		{
			return false;
		}

		distanceCameraToTerrain = origin.y / -forward.y;
		terrainPoint = origin + forward * distanceCameraToTerrain;
		return true;
	}
}
