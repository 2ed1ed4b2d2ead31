/*
 * Upgrade effect that changes a named integer stat level on every item type sharing an abstract
 * target type. LoadXml resolves the TargetType name to an ID and reads the stat, operation and
 * value. Apply reads each matching type's stat level, combines it with the value and writes it
 * back. IsLocked reports locked unless player data marks the target type as an unlocked unit.
 */
using System.Xml;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Derivative of FUpgradeEffectItemTypeProperty, but for item stats (like max movement or max 
/// health) rather than properties.
/// </summary>
public class FUpgradeEffectItemTypeStat : FUpgradeEffect
{
	public FUpgradeEffectItemTypeStat()
	{
	}
	
	protected string mStat;

	protected string mTargetTypeString;
	protected int mTargetTypeID;

	public int TargetTypeID { get { return mTargetTypeID; } }

	protected int mValue;
	protected UpgradeEffectOps mOp;

	public override bool LoadXml(XmlElement root)
	{
		if(!base.LoadXml(root))
		{
			return false;
		}

		// A missing TargetType, or a name the manager maps to a negative ID, rejects the effect.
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

		mStat = root.GetAttrib("Stat");
	
		string opName = root.GetAttrib("Op");
		if(!FUtil.EnumTryParse<UpgradeEffectOps>(opName, ref mOp))
		{
			return false;
		}

		// ValueInt is read after ValueFloat and overrides it. A float value is floored, so 2.7
		// becomes 2; with neither attribute present, the value stays 0.
		float valFloat = 0.0f;
		if(root.GetAttrib("ValueFloat", out valFloat))
		{
			mValue = Mathf.FloorToInt(valFloat);
		}

		int valInt = 0;
		if(root.GetAttrib("ValueInt", out valInt))
		{
			mValue = valInt;
		}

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
			int level = it.GetStatLevel(mStat);
			int newLevel = level;
			
			// Works on integer levels. For example, level 3 with Add 2 gives 5, and with Multiply
			// 2 gives 6; any other op writes the level back unchanged.
			switch(mOp)
			{
			case UpgradeEffectOps.Set:
				newLevel = mValue;
				break;
			case UpgradeEffectOps.Add:
				newLevel += mValue;
				break;
			case UpgradeEffectOps.Multiply:
				newLevel *= mValue;
				break;
			}

			it.SetStatLevel(mStat, newLevel);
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
