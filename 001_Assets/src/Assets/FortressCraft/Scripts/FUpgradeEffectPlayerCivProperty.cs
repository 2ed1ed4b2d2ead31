/*
 * Applies a property change to the global player civ; never locked.
 */
using UnityEngine;

public class FUpgradeEffectPlayerCivProperty : FUpgradeEffectProperty<FPlayerCiv>
{
	public FUpgradeEffectPlayerCivProperty()
	{
	}

	public override void Apply()
	{
		Apply(FApp.PlayerCiv);
	}

	public override bool IsLocked()
	{
		return false;
	}
}
