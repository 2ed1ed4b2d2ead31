/*
 * Animates a label's integer value toward a goal, like a pinball score. SetNumber or AddNumber
 * picks a direction and a velocity. HandleUpdate, subscribed to Futile's update signal only while
 * the label is on stage, then advances a float value each frame and rounds it to the shown
 * integer. Stop snaps the value to the goal, and SyncNumber rewrites the text only when that
 * integer has changed.
 */
using UnityEngine;

public class FUIPinballText : FLabel
{
	public enum Modes
	{
		None,
		Pause,
		Up,
		Down
	};

	protected float mRealNumber;
	protected int mNumber;
	protected int mGoal;
	protected float mVelocity;
	protected float mTimeTaken;

	public float MinimumVelocityUp = 10.0f;
	public float MinimumVelocityDown = -10.0f;

	public bool TruncateHighValue = false;
	public string FormatString = "{0:0}";

	public Modes Mode { get; set; }
	public int Number { get { return mNumber; } }
	public int Goal { get { return mGoal; } }
	public bool Done { get { return Mode == Modes.None; } }
	public bool Paused { get; set; }
	
	public FUIPinballText(string name, string fontName, string text) : base(name, fontName, text)
	{
		InitPinball();
	}
	
	public FUIPinballText(string fontName, string text) : base(fontName, text)
	{
		InitPinball();
	}
	
	protected void InitPinball()
	{
		mNumber = 0;
		mGoal = 0;
		mRealNumber = 0.0f;
		Paused = false;
		
		Text = "0";
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		Futile.Instance.SignalUpdate += HandleUpdate;
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		Futile.Instance.SignalUpdate -= HandleUpdate;
	}
	
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		
		if(Mode == Modes.None)
			return;
		if(Paused)
			return;
		
		mTimeTaken += Time.deltaTime;
		
		float deltaNumber = mVelocity * Time.deltaTime;
		
		mRealNumber += deltaNumber;
		
		int oldNumber = mNumber;
		
		// Counting up rounds up and counting down rounds down, so the shown number leaves its
		// start on the first frame. For example, going from 0 to 10 over 1 s gives velocity 10, so
		// after 0.05 s the real value 0.5 shows as 1. Any overshoot is snapped back by Stop.
		if(Mode == Modes.Up)
		{
			mNumber = Mathf.CeilToInt(mRealNumber);
		
			if(mNumber >= mGoal)
				Stop();
		}
		else
		{
			mNumber = Mathf.FloorToInt(mRealNumber);
			
			if(mNumber <= mGoal)
				Stop();
		}
		
		SyncNumber(oldNumber);
	}
	
	protected void SyncNumber(int oldNumber)
	{
		if(mNumber != oldNumber)
		{
			// With truncation on, 2500000 shows as "2.500M".
			if(TruncateHighValue && mNumber > 1000000)
			{
				Text = string.Format("{0:0.000}", mNumber / 1000000.0f) + "M";
			}
			else
			{
				if(!string.IsNullOrEmpty(FormatString))
				{
					Text = FLoc.FormatRaw(FormatString, mNumber);
				}
				else
				{
					Text = mNumber.ToString();
				}
			}
		}
	}
	
	protected void Stop()
	{
		Mode = Modes.None;
		mVelocity = 0.0f;
		mNumber = mGoal;
		mRealNumber = mNumber;
	}
	
	public void AddNumber(int number, float length = 1.0f, bool immediate = false, string soundSet = "")
	{
		// This adds to the goal rather than the shown number, so calls made during an animation
		// accumulate.
		SetNumber(number + mGoal, length, immediate, soundSet);
	}
	
	public void SetNumber(int n, float length = 1.0f, bool immediate = false, string soundSet = "")
	{
		// A near-zero length also takes this path, which keeps the velocity division below from
		// dividing by zero.
		if(immediate || Mathf.Abs(length) < float.Epsilon)
		{
			int oldNumber = mNumber;
			mGoal = n;
			Stop();
			SyncNumber(oldNumber);
		}
		else
		{
			Modes oldMode = Mode;
			
			mGoal = n;
			
			if(mGoal > mNumber)
			{
				Mode = Modes.Up;
				if(!string.IsNullOrEmpty(soundSet))
					FApp.SoundManager.PlaySoundSet(soundSet);
			}
			else if(mGoal < mNumber)
			{
				Mode = Modes.Down;
				if(!string.IsNullOrEmpty(soundSet))
					FApp.SoundManager.PlaySoundSet(soundSet);
			}
			else
			{
				Mode = Modes.None;
			}
		
			// Velocity is recomputed only when the direction changes, so a new goal in the same
			// direction keeps the earlier speed.
			if(Mode != oldMode)
			{
				switch(Mode)
				{
				case Modes.None:
					mVelocity = 0.0f;
					break;
				case Modes.Up:
				case Modes.Down:
					mTimeTaken = 0.0f;
					mVelocity = (float)(mGoal - mNumber) / length;
					break;
				}
			}
		}
	}
	
	public void Finish()
	{
		Stop();
	}
}
