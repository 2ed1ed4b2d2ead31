/*
 * Groups upgrades for display and store queries. LoadXml reads the name, localized text, an Icon
 * visual and Upgrade children, whose names are resolved through FUpgradeManager. AddUpgrade also
 * links an upgrade back to this category. The two query methods filter the list by availability
 * and gold, plus optional flags.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using UnityEngine;
using UnityEngine.SocialPlatforms;

public class FUpgradeCategory
{
	public FUpgradeCategory()
	{

	}

	protected List<FUpgrade> mUpgrades = new List<FUpgrade>();
	public List<FUpgrade> Upgrades
	{
		get {
			return mUpgrades;
		}
	}

	public string Name { get; set; }
	public string VisibleName { get; set; }
	public string Details { get; set; }
	public FVisualDefinition VisualDefinition { get; set; }
	public bool HasSex { get; set; }
	public string ItemType { get; set; }

	public bool LoadXml(XmlElement root)
	{
		Name = root.GetAttrib("Name");
		if(Name == null)
		{
			return false;
		}

		VisibleName = FLoc.GetString("UpgradeCategory." + Name + ".VisibleName");
		Details = FLoc.GetString("UpgradeCategory." + Name + ".Details");
		HasSex = root.GetAttrib("HasSex",true);
		ItemType = root.GetAttrib("ItemType",string.Empty);

		foreach(XmlNode n in root.ChildNodes)
		{
			if(n.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			XmlElement element = n as XmlElement;

			if(n.Name == "Icon")
			{
				VisualDefinition = FVisualDefinition.CreateFromXmlNode(element);
			}
			else if(n.Name == "Upgrade")
			{
				// An entry resolves only if FUpgradeManager already knows the name; unknown names
				// are skipped. Unlike AddUpgrade, these entries do not set the upgrade's Category.
				string upgrade_name = element.GetAttrib("Name",string.Empty);

				if(upgrade_name.Valid())
				{
					FUpgrade u = FUpgradeManager.GetUpgrade(upgrade_name);
					if(u != null)
					{
						mUpgrades.Add(u);
					}
				}
			}
		}

		return true;
	}

	public FNode CreateVisual()
	{
		if(VisualDefinition == null)
		{
			return null;
		}

		return VisualDefinition.AllocateNode();
	}

	public void AddUpgrade(FUpgrade u)
	{
		// Duplicates are ignored, and the back-reference is set only when the upgrade is newly
		// added.
		if(!mUpgrades.Contains(u))
		{
			mUpgrades.Add(u);
			u.Category = this;
		}
	}

	/// <summary>
	/// Counts upgrades that are both purchasable and affordable, optionally leaving out
	/// customizations.
	/// </summary>
	public int GetAvailableAndAffordableUpgradeCount(bool includeCustomizations = true)
	{
		int count = 0;

		for(int i = 0; i < mUpgrades.Count; i++)
		{
			if(!mUpgrades[i].AvailableForPurchase())
			{
				continue;
			}

			if (!includeCustomizations && mUpgrades[i].IsCustomization)
			{
				continue;
			}

			if(!mUpgrades[i].CanAfford())
			{
				continue;
			}

			++count;
		}

		return count;
	}

	/// <summary>
	/// Appends matches to the caller's list without clearing it, so repeated calls accumulate
	/// results.
	/// </summary>
	public void GetAvailableAndAffordableUpgrades(List<FUpgrade> upgrades, bool limitLockedItems = false, bool skipViewed = false, bool allowCustomizations = true)
	{
		for(int i = 0; i < mUpgrades.Count; i++)
		{
			if(!mUpgrades[i].AvailableForPurchase())
			{
				continue;
			}

			if(!mUpgrades[i].CanAfford())
			{
				continue;
			}

			if(limitLockedItems && mUpgrades[i].IsLocked())
			{
				continue;
			}

			if (skipViewed && FApp.PlayerData.HasUpgradeBeenViewed(mUpgrades[i].Name))
			{
				continue;
			}
		
			if (mUpgrades[i].IsCustomization && !allowCustomizations)
			{
				continue;
			}

			upgrades.Add(mUpgrades[i]);
		}
	}
}
