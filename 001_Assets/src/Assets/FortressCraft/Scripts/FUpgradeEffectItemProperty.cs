using System.Xml;

using UnityEngine;

public class FUpgradeEffectItemProperty : FUpgradeEffectProperty<FItem>
{
	public FUpgradeEffectItemProperty()
	{
	}
	
	protected string mFlyoffString;

	public override bool LoadXml(XmlElement root)
	{
		if(!base.LoadXml(root))
		{
			return false;
		}

		mFlyoffString = root.GetAttrib("Flyoff");

		return true;
	}

	public override void ApplyItem(FItem item)
	{
		if(item != null)
		{
			Apply(item);
		}

		if(item != null && mFlyoffString.Valid())
		{
			item.FlyoffText(FLoc.Format(mFlyoffString, mValue), Color.green, Color.green);
		}
	}

	public override bool IsLocked()
	{
		// An upgrade like this one just targets specific dynamically generated runtime stuff, so
		// using it as a locked condition will not work. 
		return true;
	}
}
