using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The upgrades and their categories, read from Data/Upgrades: Upgrade elements first, then the
/// Category elements that list them.
/// </summary>
public class FUpgradeManager
{
	// Level wins to skip between two upgrade flows
	public const int cUpgradeFlowCheckCount = 3;
	public static int mUpgradeFlowCheckCounter = 0;

	protected static Dictionary<string, FUpgrade> mUpgrades = new Dictionary<string, FUpgrade>();
	public static Dictionary<string, FUpgrade> Upgrades
	{
		get { return mUpgrades; }
	}

	protected static Dictionary<string, FUpgradeCategory> mUpgradeCategories = new Dictionary<string, FUpgradeCategory>();
	public static Dictionary<string, FUpgradeCategory> UpgradeCategories
	{
		get { return mUpgradeCategories; }
	}

	protected static List<FUpgradeCategory> mUpgradeCategoriesList = new List<FUpgradeCategory>();
	public static List<FUpgradeCategory> UpgradeCategoriesList
	{
		get { return mUpgradeCategoriesList; }
	}

	public static bool Init()
	{
		mUpgrades.Clear();
		mUpgradeCategories.Clear();
		mUpgradeCategoriesList.Clear();

		XmlElement root = FUtil.LoadXmlAsset("Data/Upgrades");
		if(root == null)
		{
			return false;
		}

		return LoadXml(root);
	}

	public static bool LoadXml(XmlElement root)
	{
		foreach(XmlNode n in root.ChildNodes)
		{
			if(n.NodeType == XmlNodeType.Element && n.Name == "Upgrade")
			{
				FUpgrade u = new FUpgrade();
				if(u.LoadXml(n as XmlElement))
				{
					mUpgrades[u.Name] = u;
				}
			}
		}

		foreach(XmlNode n in root.ChildNodes)
		{
			if(n.NodeType == XmlNodeType.Element && n.Name == "Category")
			{
				FUpgradeCategory c = new FUpgradeCategory();
				if(c.LoadXml(n as XmlElement) && !mUpgradeCategories.ContainsKey(c.Name))
				{
					mUpgradeCategories[c.Name] = c;
					mUpgradeCategoriesList.Add(c);
				}
			}
		}

		foreach(FUpgrade u in mUpgrades.Values)
		{
			FUpgradeCategory c = GetUpgradeCategory(u.CategoryName);
			if(c != null)
			{
				c.AddUpgrade(u);
			}
		}

		foreach(FUpgradeCategory c in mUpgradeCategoriesList)
		{
			foreach(FUpgrade u in c.Upgrades)
			{
				if(u.Category == null)
				{
					u.Category = c;
				}
			}
		}

		foreach(FUpgrade u in mUpgrades.Values)
		{
			u.CalculateRank();
		}

		return true;
	}

	public static FUpgrade GetUpgrade(string name)
	{
		return mUpgrades.Get(name);
	}

	public static FUpgradeCategory GetUpgradeCategory(string name)
	{
		return mUpgradeCategories.Get(name);
	}

	public static FUpgradeCategory GetNextUpgradeCategory(FUpgradeCategory current)
	{
		return GetUpgradeCategoryByOffset(current, 1);
	}

	public static FUpgradeCategory GetPreviousUpgradeCategory(FUpgradeCategory current)
	{
		return GetUpgradeCategoryByOffset(current, -1);
	}

	// Steps through the categories in file order, wrapping around at either end
	protected static FUpgradeCategory GetUpgradeCategoryByOffset(FUpgradeCategory current, int offset)
	{
		int count = mUpgradeCategoriesList.Count;
		if(count == 0)
		{
			return null;
		}

		int index = mUpgradeCategoriesList.IndexOf(current);
		if(index < 0)
		{
			return mUpgradeCategoriesList[0];
		}

		return mUpgradeCategoriesList[(index + offset + count) % count];
	}

	// The upgrade whose prerequisite is the given one: the next rank of it
	public static FUpgrade FindChildUpgrade(FUpgrade parent)
	{
		foreach(FUpgrade u in mUpgrades.Values)
		{
			if(u.Prereq == parent.Name)
			{
				return u;
			}
		}

		return null;
	}

	public static void ApplyOwnedUpgrades()
	{
		foreach(FUpgrade u in mUpgrades.Values)
		{
			if(u.IsOwned())
			{
				u.Apply();
			}
		}
	}

	// The upgradeable data (item types, player civ) was reloaded: every upgrade must apply again
	public static void ResetUpgradeableData()
	{
		foreach(FUpgrade u in mUpgrades.Values)
		{
			u.Reset();
		}
	}

	// True when it is time to offer an upgrade after a level; the caller restarts the count when it does
	public static bool CheckForUpgradeFlow()
	{
		if(mUpgradeFlowCheckCounter > 0)
		{
			mUpgradeFlowCheckCounter--;
			return false;
		}

		return true;
	}

	// An empty category name counts the upgrades of every category
	public static int GetAvailableAndAffordableUpgradeCount(string categoryName, bool includeCustomizations)
	{
		if(categoryName.Valid())
		{
			FUpgradeCategory c = GetUpgradeCategory(categoryName);
			return (c == null) ? 0 : c.GetAvailableAndAffordableUpgradeCount(includeCustomizations);
		}

		int count = 0;
		for(int i = 0; i < mUpgradeCategoriesList.Count; i++)
		{
			count += mUpgradeCategoriesList[i].GetAvailableAndAffordableUpgradeCount(includeCustomizations);
		}

		return count;
	}

	public static FUpgrade GetRandomAvailableAndAffordableUpgrade(bool skipViewed, bool limitLockedItems = false)
	{
		List<FUpgrade> upgrades = new List<FUpgrade>();
		for(int i = 0; i < mUpgradeCategoriesList.Count; i++)
		{
			mUpgradeCategoriesList[i].GetAvailableAndAffordableUpgrades(upgrades, limitLockedItems, skipViewed, false);
		}

		if(upgrades.Count == 0)
		{
			return null;
		}

		return upgrades[FRandom.Generic.RangeIntExclusive(0, upgrades.Count)];
	}
}
