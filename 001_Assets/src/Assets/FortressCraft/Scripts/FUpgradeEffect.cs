using System.Xml;

public enum UpgradeEffectOps
{
	Set,
	Add,
	Multiply,
}

/// <summary>
/// One effect of an upgrade, read from an Effect element. Its Type attribute picks the kind:
/// ItemProperty, ItemTypeProperty, ItemTypeStat or PlayerCivProperty; with no Type, the effect is a
/// customization (Customization="HeadMale" Choice="HeadMale05") chosen for an item type.
/// </summary>
public class FUpgradeEffect
{
	protected string mCustomization;
	protected string mChoice;

	public FUpgradeEffect()
	{
	}

	public static FUpgradeEffect CreateFromXmlNode(XmlElement root)
	{
		FUpgradeEffect effect = null;

		switch(root.GetAttrib("Type", string.Empty))
		{
		case "ItemProperty":		effect = new FUpgradeEffectItemProperty(); break;
		case "ItemTypeProperty":	effect = new FUpgradeEffectItemTypeProperty(); break;
		case "ItemTypeStat":		effect = new FUpgradeEffectItemTypeStat(); break;
		case "PlayerCivProperty":	effect = new FUpgradeEffectPlayerCivProperty(); break;
		case "":					effect = new FUpgradeEffect(); break;
		default:					return null;
		}

		if(!effect.LoadXml(root))
		{
			return null;
		}

		return effect;
	}

	public virtual bool LoadXml(XmlElement root)
	{
		mCustomization = root.GetAttrib("Customization");
		mChoice = root.GetAttrib("Choice");
		return true;
	}

	public virtual void Apply()
	{
	}

	public virtual void Apply(string itemType)
	{
		if(mCustomization.Valid())
		{
			FCustomizationManager.SetCustomizationChoice(itemType, mCustomization, mChoice);
		}
	}

	public virtual void ApplyItem(FItem item)
	{
	}

	public virtual bool IsLocked()
	{
		return false;
	}

	public virtual bool IsCustomizationEquipped(string itemType)
	{
		if(!mCustomization.Valid())
		{
			return false;
		}

		return FCustomizationManager.GetCustomizationChoice(itemType, mCustomization, true) == mChoice;
	}
}
