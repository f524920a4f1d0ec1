using UnityEngine;

// gives every particle system below root an FParticleScaler, so its particles follow the object's scale
public static class FParticleScalerHelper
{
	public static void AddParticleScalerRecursive(GameObject root)
	{
		if (root == null)
		{
			return;
		}
		foreach (ParticleSystem particles in root.GetComponentsInChildren<ParticleSystem>(true))
		{
			if (particles.GetComponent<FParticleScaler>() == null)
			{
				particles.gameObject.AddComponent<FParticleScaler>();
			}
		}
	}
}
