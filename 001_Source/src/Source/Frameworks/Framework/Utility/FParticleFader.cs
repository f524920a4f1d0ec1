/*
 * Fades out every particle system on this object and its descendants over Duration seconds, then
 * destroys the object. Each Update advances one shared timer, re-applies the faded alpha to each
 * renderer's _Color, and then checks whether time is up.
 */
using UnityEngine;

public class FParticleFader : MonoBehaviour
{
	//---------------------------------------------------
	protected float mDuration = 0.0f;
	protected float mAlphaTimer = 0.0f;

	//---------------------------------------------------
	public float Duration
	{
		get
		{
			return mDuration;
		}
		set
		{
			// A zero duration is replaced by 1 second, so the fade ratio below never divides by
			// zero. If Duration is never assigned, mDuration keeps its initial 0 and the timer
			// passes it on the first Update.
			if ( value == 0.0f )
			{
				this.mDuration = 1.0f;
			}
			else
			{
				this.mDuration = value;
			}
		}
	}

	//---------------------------------------------------
	void Start()
	{
		mAlphaTimer = 0;
	}

	//---------------------------------------------------
	void Update()
	{
		mAlphaTimer += Time.deltaTime;
		FadeParticleSystemRecursive( this.gameObject );
		if ( mAlphaTimer > this.Duration )
		{
			GameObject.Destroy( this.gameObject );
		}
	}

	//---------------------------------------------------
	protected void FadeParticleSystemRecursive( GameObject obj )
	{
		float alpha = 1.0f;
		Color c = Color.black;

		// Fade this particle system if it exists
		ParticleSystem ps = obj.GetComponent<ParticleSystem>();
		if ( ps != null )
		{
			// NaN check
			if ( this.Duration != 0.0f )
			{
				if ( ps.transform.GetComponent<Renderer>().material.HasProperty( "_Color" ) )
				{
					// _Color
					alpha = ps.startColor.a;
					c = ps.transform.GetComponent<Renderer>().material.color;
					// Alpha falls linearly from the system's start alpha to 0 and is clamped at
					// the end. With start alpha 0.8, Duration 2 and timer 0.5, the ratio is 0.25
					// and alpha is 0.6.
					c.a = Mathf.Lerp( alpha, 0.0f, Mathf.Min( 1.0f, mAlphaTimer / this.Duration ) );
					ps.transform.GetComponent<Renderer>().material.SetColor( "_Color", c );
				}
			}
		}

		// Recurses depth-first, so nested particle systems fade in step with the root.
		for ( int i = 0; i < obj.transform.childCount; i++ )
		{
			GameObject newObj = obj.transform.GetChild( i ).gameObject;
			this.FadeParticleSystemRecursive( newObj );
		}
	}
}
