using UnityEngine;

// gives every trail renderer below root an FTrailScaler, so its width follows the object's scale
public static class FTrailScalerHelper
{
	public static void AddTrailScalerRecursive(GameObject root)
	{
		if (root == null)
		{
			return;
		}
		foreach (TrailRenderer trail in root.GetComponentsInChildren<TrailRenderer>(true))
		{
			if (trail.GetComponent<FTrailScaler>() == null)
			{
				trail.gameObject.AddComponent<FTrailScaler>();
			}
		}
	}
}
