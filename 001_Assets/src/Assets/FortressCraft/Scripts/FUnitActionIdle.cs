using UnityEngine;

/// <summary>
/// Derivative of FUnitAction that provides an idle action
/// </summary>
public class FUnitActionIdle : FUnitAction
{
	public FUnitActionIdle ()
	{
	}
	
	public override void Initialize(FUnit unit)
	{
		base.Initialize(unit);
		mName = "Idle";
		mType = Types.Idle;
	}
	
	public bool Start()
	{
		mActive = true;
		return true;
	}
}
