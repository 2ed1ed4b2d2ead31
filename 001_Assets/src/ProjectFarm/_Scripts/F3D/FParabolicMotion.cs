/*
 * Moves its GameObject along a ballistic arc from where it sits when Init runs to FinalPosition,
 * peaking at MaxHeight and arriving after FlightTime seconds. Init solves the launch velocity and
 * gravity once. Update then computes the position from total elapsed time each frame, rather than
 * by stepping, so the end point does not drift. Along the way it marks an attached FCollectable as
 * collectable after CollectableDelay, and on landing it can pass the item to AutoMagnetTarget.
 */
using UnityEngine;

public class FParabolicMotion : MonoBehaviour
{
#region Public : Inspector

	// Inspector

	public Vector3		FinalPosition = Vector3.zero;
	public float 		MaxHeight = 1.0f;
	public float 		FlightTime = 1.0f;
	public float 		CollectableDelay = 0.0f;
	
	public GameObject	AutoMagnetTarget;
	
	public bool			MobMode;
	
	public bool			DestroyWhenDone = true;
	public bool			InitOnStart = true;

#endregion

#region Public : Props
	
	/// <summary>
	/// True at once when the delay is effectively zero; otherwise true once elapsed flight time
	/// reaches the delay.
	/// </summary>
	public bool	IsCollectable { get { return CollectableDelay < FUtil.Epsilon || mTime >= CollectableDelay; } }

#endregion
	
#region Protected

	protected Vector3	mInitialPosition;
	protected Vector3	mInitialVelocity;
	protected float		mTime;

	protected float		mGravity;
	
	protected bool		mActive = false;

#endregion
	
#region Main

	void	Start()
	{
		if (InitOnStart) Init();
	}

	public void	Init()
	{
		mInitialPosition = gameObject.transform.position;		
		
		// see if our max height is in fact our target altitude.
		if (MaxHeight < FinalPosition.y) MaxHeight = FinalPosition.y;
		// Both clamps keep MaxHeight at or above the start and end heights, so the square root
		// below never gets a negative argument.
		if (MaxHeight < mInitialPosition.y) MaxHeight = mInitialPosition.y;
			
		if (FlightTime > 0.001f)
		{
			float	f = (FinalPosition.x - mInitialPosition.x) / FlightTime;
			// Vertical launch speed that makes the arc peak at MaxHeight. Example: start y 0, end
			// y 0, MaxHeight 1 and FlightTime 1 give sqrt(1) = 1, so g = -2 * (-1 - 1) = 4.
			float	g = -2.0f * (-Mathf.Sqrt(-FlightTime * FlightTime * (MaxHeight - FinalPosition.y) * (mInitialPosition.y - MaxHeight)) + mInitialPosition.y * FlightTime - FlightTime * MaxHeight) / (FlightTime * FlightTime);
			float	h = (FinalPosition.z - mInitialPosition.z) / FlightTime;
			
			mInitialVelocity = new Vector3(f, g, h);	
			
			float	d = MaxHeight - mInitialPosition.y;
			// Gravity is picked so the upward speed g reaches zero exactly at MaxHeight: with the
			// example, 0.5 * 16 / 1 = 8, so y(t) = 4t - 4t^2, which is 1 at t = 0.5 and 0 at t =
			// 1. When the start is already the peak, g is 0 and gravity only drops the object from
			// start height to end height over FlightTime.
			if (d > 0.001f)
				mGravity = 0.5f * (g * g) / d;
			else
				mGravity = 2.0f * (mInitialPosition.y - FinalPosition.y) / (FlightTime * FlightTime);
		}
		else
		{
			// A near-zero flight time skips the arc: the object is placed on the target now, and
			// the first Update where mTime reaches FlightTime finishes the landing.
			mInitialPosition = Vector3.zero;
			gameObject.transform.position = FinalPosition;
		}
		
		mTime = 0.0f;
		mActive = true;
	}

	void	Update()
	{
		// Nothing moves until Init has run, so with InitOnStart off a caller must call Init.
		if (!mActive) return;
	
		float	lastTime = mTime;		
		float	dt = Time.deltaTime;
		mTime += dt;

		// Fires only on the frame the delay is crossed.
		if (lastTime < CollectableDelay && mTime >= CollectableDelay)
			MakeCollectable();

		// see if it is time to kill ourselves
		if (mTime >= FlightTime) 
		{
			gameObject.transform.position = FinalPosition;

			MakeCollectable();
			CheckForAutoMagnet();
			
			// Destroy(this) removes only this component, so the landed object stays in the scene.
			if (DestroyWhenDone)
				Destroy(this);
			else
				mActive = false;
			
			return;
		}
					
		// now do update, x and z move at constant velocity, y is d = vi * t - 0.5 g * t^2
		float	x = mInitialPosition.x + (mTime * mInitialVelocity.x);
		float	y = mInitialPosition.y + (mTime * mInitialVelocity.y) - (0.5f * mGravity * mTime * mTime);
		float	z = mInitialPosition.z + (mTime * mInitialVelocity.z);
		
		Vector3	pos = new Vector3(x, y, z);
		
		gameObject.transform.position = pos;

	}
	
#endregion

#region Internal
	
	void	MakeCollectable()
	{
		FCollectable	c = gameObject.GetComponent<FCollectable>();
		if (c != null) c.IsCollectable = true;
	}
	
	void	CheckForAutoMagnet()
	{
		if (AutoMagnetTarget == null) return;
		
		FCollectable	c = gameObject.GetComponent<FCollectable>();
		if (c == null) return;

		c.Collect(AutoMagnetTarget);
	}

#endregion


}
