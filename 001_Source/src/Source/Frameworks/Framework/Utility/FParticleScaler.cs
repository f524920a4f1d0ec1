/*
 * Keeps a particle system's start size and start speed proportional to the object's world X scale.
 * Awake records the unscaled values once. LateUpdate reapplies them, multiplied by the current
 * scale, only when the scale has changed.
 */
using UnityEngine;

// ---------------------------------------------------
public class FParticleScaler : MonoBehaviour
{
	// ---------------------------------------------------
	protected float mInitialStartSize;
	protected float mInitialStartSpeed;
	protected float mLastScale = 1.0f;

	// ---------------------------------------------------
	public void Awake()
	{
		// Without a ParticleSystem the component removes itself, so the other methods can assume
		// one exists.
		if ( GetComponent<ParticleSystem>() == null )
		{
			Destroy( this );
			return;
		}
		mInitialStartSize = GetComponent<ParticleSystem>().startSize;
		mInitialStartSpeed = GetComponent<ParticleSystem>().startSpeed;
		UpdateForScale( transform.lossyScale.x );
	}

	// ---------------------------------------------------
	public void LateUpdate()
	{
		float scale = transform.lossyScale.x;
		if ( scale != mLastScale )
			UpdateForScale( scale );
	}

	// ---------------------------------------------------
	protected void UpdateForScale( float scale )
	{
		// The values always come from those captured in Awake, so repeated changes don't compound.
		// Start size 0.5 at scale 2 gives 1.0, and going back to scale 1 gives 0.5 again.
		GetComponent<ParticleSystem>().startSize = mInitialStartSize * scale;
		GetComponent<ParticleSystem>().startSpeed = mInitialStartSpeed * scale;
		mLastScale = scale;
	}
}
