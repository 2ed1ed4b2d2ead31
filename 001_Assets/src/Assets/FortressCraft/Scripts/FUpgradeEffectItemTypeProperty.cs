using System;
using System.Xml;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Derivative of FUpgradeEffectProperty, but works on all types of item
/// where the item name or one of its parent ones matches the specified name.
/// For instance, you can use this to apply a modifification to all types of
/// FUnder_Crawler_Unit.
/// </summary>
public class FUpgradeEffectItemTypeProperty : FUpgradeEffectProperty<FItemType>
{
	public FUpgradeEffectItemTypeProperty()
	{
	}

	protected string mFlyoffString;

	protected string mTargetTypeString;
	protected int mTargetTypeID;

	public int TargetTypeID { get { return mTargetTypeID; } }

	public override bool LoadXml(XmlElement root)
	{
		if(!base.LoadXml(root))
		{
			return false;
		}

		mTargetTypeString = root.GetAttrib("TargetType");
		if(mTargetTypeString == null)
		{
			return false;
		}

		mTargetTypeID = FApp.ItemTypeManager.GetAbstractTypeID(mTargetTypeString);
		if(mTargetTypeID < 0)
		{
			return false;
		}

		mFlyoffString = root.GetAttrib("Flyoff");

		return true;
	}

	public override void Apply()
	{
		List<FItemType> item_types = FApp.ItemTypeManager.GetItemTypesWithAbstractType(mTargetTypeID);
		if(item_types == null)
		{
			return;
		}

		for(int i = 0; i < item_types.Count; i++)
		{
			FItemType it = item_types[i];
			Apply(it);
		}
	}

	public override void ApplyItem(FItem item)
	{
		if(item != null)
		{
			Apply(item.Type);
		}

		if(item != null && mFlyoffString.Valid())
		{
			item.FlyoffText(FLoc.Format(mFlyoffString, mValue), Color.green, Color.green);
		}
	}

	public override bool IsLocked()
	{
		if(string.IsNullOrEmpty(mTargetTypeString))
		{
			return true;
		}

		if(FApp.PlayerData != null && FApp.PlayerData.IsUnitUnlocked(mTargetTypeString))
		{
			return false;
		}

		return true;
	}
}
