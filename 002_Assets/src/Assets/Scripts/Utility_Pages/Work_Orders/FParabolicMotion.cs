/// <summary>
/// Moves its game object along a parabola from its current position to FinalPosition in FlightTime
/// seconds, rising to MaxHeight. Init works out a starting velocity and gravity, and Update then
/// applies the closed-form position for the elapsed time on each frame.
/// </summary>
public class FParabolicMotion : UnityEngine.MonoBehaviour
{
	
	public UnityEngine.Vector3 FinalPosition;
	public float MaxHeight;
	public float FlightTime;
	public float CollectableDelay;
	public bool DestroyWhenDone = true;
	public bool InitOnStart = true;
	
	public UnityEngine.GameObject AutoMagnetTarget;

	public bool MobMode = false;
	
	protected UnityEngine.Vector3 mInitialPosition;
	protected UnityEngine.Vector3 mInitialVelocity;
	protected float mTime;
	protected float mGravity;
	protected bool mActive;
	
	public bool IsCollectable
	{
		// A delay below epsilon makes the object collectable at once.
		get { return CollectableDelay < FUtil.Epsilon || mTime >= CollectableDelay; }
	}
	
	// Use this for initialization
	void Start () 
	{
		if (InitOnStart)
		{
			Init();
		}
	}
	
	public void Init()
	{
		mInitialPosition = gameObject.transform.position;
		
		// MaxHeight is raised to at least both endpoints' heights so the square root below never
		// gets a negative product.
		if (MaxHeight < FinalPosition.y)
		{
			MaxHeight = FinalPosition.y;
		}
		
		if (MaxHeight < mInitialPosition.y)
		{
			MaxHeight = mInitialPosition.y;
		}
		
		if (FlightTime > 0.001f)
		{
			float hVelocity = (FinalPosition.x - mInitialPosition.x) / FlightTime;
			// With h = MaxHeight - y0 and d = MaxHeight - yFinal, the rise takes 2h/v and the fall
			// 2*sqrt(dh)/v, so v = 2(h + sqrt(dh)) / FlightTime. Example: y0 = 0, yFinal = 0,
			// MaxHeight = 5, FlightTime = 2 gives v = 10 and gravity = 10, with the apex of 5 at t
			// = 1.
			float vVelocity = 2.0f * (UnityEngine.Mathf.Sqrt((MaxHeight - FinalPosition.y) * (MaxHeight - mInitialPosition.y)) + MaxHeight - mInitialPosition.y) / FlightTime;

			float depthVelocity = (FinalPosition.z - mInitialPosition.z) / FlightTime;
			mInitialVelocity = new UnityEngine.Vector3(hVelocity, vVelocity, depthVelocity);
			
			float hMaxDistance = MaxHeight - mInitialPosition.y;
			if (hMaxDistance > 0.001f)
			{
				// v1y^2 = 2a(h1-h0) = 2a*h
				mGravity = 0.5f * (vVelocity * vVelocity) / hMaxDistance;
			}
			else
			{
				// v1y = v0y - a*t -> t = FlightTime
				// h = h0 + v0y*t - 1/2 * a * t^2
				// h = h0 + (2*(h-h0)/FlightTime) - 1/2 * a * FlightTime^2
				// h-h0 = 2(h-h0) - 1/2*a*FlightTime^2
				// -(h-h0) = -1/2 * a * FlightTime^2
				// a = 2*(h-h0)/(FlightTime^2);
				mGravity = 2.0f * (mInitialPosition.y - FinalPosition.y) / (FlightTime * FlightTime);
			}
		}
		else
		{
			// no flight time, so instantly at final location
			mInitialPosition = UnityEngine.Vector3.zero;
			gameObject.transform.position = FinalPosition;
		}
		
		mTime = 0.0f;
		mActive = true;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (!mActive)
		{
			return;
		}
		
		float dt = UnityEngine.Time.deltaTime;
		mTime += dt;
		
		if (mTime >= FlightTime)
		{
			gameObject.transform.position = FinalPosition;
			
			if (DestroyWhenDone)
			{
				// Only this component is destroyed, so the game object stays at FinalPosition.
				UnityEngine.Object.Destroy(this);
			}
			else
			{
				mActive = false;
			}
			
			return;
		}
		
		// pos = pos0 + v0*t + 1/2 * a * t^2
		float x = mInitialPosition.x + mTime * mInitialVelocity.x;
		float y = mInitialPosition.y + mTime * mInitialVelocity.y - 0.5f * mGravity * mTime * mTime;
		float z = mInitialPosition.z + mTime * mInitialVelocity.z;
		UnityEngine.Vector3 pos = new UnityEngine.Vector3(x, y, z);
		
		gameObject.transform.position = pos;
	}
}
