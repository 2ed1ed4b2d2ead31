/*
 * Describes one purchasable upgrade loaded from XML and links it to persisted player data.
 * Ownership, unlocking and the "new" and "viewed" flags are not stored here; they are read from
 * and written to FApp.PlayerData by Name. The purchase paths check gold and availability, spend
 * gold, record ownership and then apply the upgrade's effects. Upgrades form chains through Prereq
 * names resolved by FUpgradeManager, which AvailableForPurchase and CalculateRank both follow.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;

using UnityEngine;
using UnityEngine.SocialPlatforms;

public class FUpgrade
{
	public FUpgrade()
	{

	}

	protected string mName;
	public	string Name
	{
		get {
			return mName;
		}
	}

	protected string mVisibleName;
	public	string VisibleName
	{
		get {
			return mVisibleName;
		}
	}

	protected string mDetails;
	public	string Details
	{
		get {
			return mDetails;
		}
	}

	protected string mCategoryName;
	public	string CategoryName
	{
		get {
			return mCategoryName;
		}
	}

	public FUpgradeCategory Category { get; set; }

	protected string mCustomizationCategory;
	/// <summary>
	/// An upgrade counts as a customization when mCustomizationCategory passes Valid(). Such
	/// upgrades re-apply on every Apply call and are the only ones ApplyCustomization acts on.
	/// </summary>
	public bool IsCustomization
	{
		get { return mCustomizationCategory.Valid(); }
	}

	public string CustomizationCategory
	{
		get { return mCustomizationCategory; }
	}

	protected string mIAPName;
	public bool IsIAP
	{
		get { return mIAPName.Valid(); }
	}

	public string IAPName
	{
		get { return mIAPName; }
	}

	protected string mPrereq;
	public	string Prereq
	{
		get {
			return mPrereq;
		}
	}

	protected int mCost;
	public	int Cost
	{
		get {
			return mCost;
		}
	}

	protected bool mHidden;
	public	bool Hidden
	{
		get {
			return mHidden;
		}
	}

	protected bool mStartsUnlocked;
	public bool StartsUnlocked
	{
		get { return mStartsUnlocked; }
	}

	protected bool mStartsOwned;
	public bool StartsOwned
	{
		get { return mStartsOwned; }
	}

	protected FVisualDefinition mVisualDefinition;

	public	FVisualDefinition VisualDefinition
	{
		get {
			return mVisualDefinition;
		}
	}

	protected List<FUpgradeEffect> mEffects = new List<FUpgradeEffect>();

	public	bool Applied { get; set; }
	
	// These are calculated
	public int Rank { get; set; }
	public int MaximumRank { get; set; }

    public bool ShowInStore { get; set; }

	/// <summary>
	/// Names a config gate checked by PassesFConfigCheck; empty means no gate.
	/// </summary>
	protected string FConfigCheck { get; set; }

	public bool LoadXml(XmlElement root)
	{
		mName = root.GetAttrib("Name");
		// A missing Name rejects the element before any other field is read.
		if(mName == null)
		{
			return false;
		}

		mCost = root.GetAttrib("Cost",0);
		mHidden = root.GetAttrib("Hidden",false);
		mCategoryName = root.GetAttrib("Category");
		// Category is bound later by FUpgradeCategory.AddUpgrade, not from the Category attribute
		// read above.
		Category = null;
		mPrereq = root.GetAttrib("Prereq");
		mStartsUnlocked = root.GetAttrib("StartsUnlocked",false);
		mStartsOwned = root.GetAttrib("StartsOwned",false);
		mCustomizationCategory = root.GetAttrib("CustomizationCategory", string.Empty);
		mIAPName = root.GetAttrib("IAPName", string.Empty);
		ShowInStore = root.GetAttrib("ShowInStore", false);

		FConfigCheck = root.GetAttrib("FConfigCheck", string.Empty);

		// Effect children that fail to parse are dropped. If there are several Visual children,
		// the last one wins.
		foreach(XmlNode n in root.ChildNodes)
		{
			if(n.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			XmlElement element = n as XmlElement;

			if(n.Name == "Effect")
			{
				FUpgradeEffect f = FUpgradeEffect.CreateFromXmlNode(element);
				if(f != null)
				{
					mEffects.Add(f);
				}
			}
			else if(n.Name == "Visual")
			{
				mVisualDefinition = FVisualDefinition.CreateFromXmlNode(element);
			}
		}

		// Display text is looked up as Upgrade.<Name>.VisibleName and Upgrade.<Name>.Details.
		mVisibleName = FLoc.GetString("Upgrade." + Name + ".VisibleName");
		mDetails     = FLoc.GetString("Upgrade." + Name + ".Details");

		Applied = false;

		// Ranks start at zero here and are filled in by CalculateRank.
		Rank = 0;
		MaximumRank = 0;

		return true;
	}

	public bool CanAfford()
	{
		if(FApp.PlayerData.Gold >= Cost)
		{
			return true;
		}

		return false;
	}

	public bool IsOwned()
	{
		return FApp.PlayerData.IsUpgradeOwned(Name);
	}
	
	public bool IsPrereqOwned()
	{
		// Having no prereq counts as not owned, so a root upgrade returns false.
		if(!Prereq.Valid())
		{
			return false;
		}
		
		FUpgrade p = FUpgradeManager.GetUpgrade(Prereq);
		if(p == null)
		{
			return false;
		}
		
		return p.IsOwned();
	}
	
	public void MakeOwned()
	{
		FApp.PlayerData.MakeUpgradeOwned(Name);
		Apply();
	}

	/// <summary>
	/// freeAndForced skips the gold and availability checks and spends nothing, but still records
	/// ownership, saves and applies.
	/// </summary>
	public bool Purchase(bool freeAndForced = false)
	{
		if(!freeAndForced)
		{
			if(!CanAfford())
			{
				return false;
			}

			if(!AvailableForPurchase())
			{
				return false;
			}
			
			FApp.PlayerData.SpendGold(Cost);
		}

        // Achievement progress uses the key "Upgrade" plus the category ItemType, and is reported
        // only when a bound category has a non-empty ItemType.
        if(Category != null && !string.IsNullOrEmpty(Category.ItemType))
        {
            FAchievementManager.ReportProgress("Upgrade" + Category.ItemType, 1);
        }
		FApp.PlayerData.MakeUpgradeOwned(Name);
		FApp.PlayerData.Save();

		Apply();
		
		return true;
	}

	public bool PurchaseCustomization(string itemType, bool freeAndForced = false)
	{
		if(!freeAndForced)
		{
			if(!CanAfford())
			{
				return false;
			}

			if(!AvailableForPurchase())
			{
				return false;
			}
			
			FApp.PlayerData.SpendGold(Cost);
		}

		// Do not mark as applied + done: Customizations can still be applied to different items
		GenericPurchaseCustomiziation(itemType);
		
		return true;
	}

	public bool PurchaseCustomizationAsIAP()
	{
		string customizationType = string.Empty;

		// The item type comes from the upgrades page's current category when that page is open.
		// Otherwise it stays empty, so ownership is saved without applying any customization. No
		// gold is checked on this path.
		if(FApp.HUD.PageOpen(FApp.HUD.PageUpgrades))
		{
			FUpgradeCategory fuc = FApp.HUD.PageUpgrades.CurrentUpgradeCategory;
			customizationType = fuc.ItemType;
		}

		// Do not mark as applied + done: Customizations can still be applied to different items
		GenericPurchaseCustomiziation(customizationType);
		
		return true;
	}

	protected void GenericPurchaseCustomiziation(string itemType)
	{
		FApp.PlayerData.MakeUpgradeOwned(Name);
		FApp.PlayerData.Save();

		if(!string.IsNullOrEmpty(itemType))
		{
			ApplyCustomization(itemType);
		}
	}

	public	void Apply()
	{
		// Non-customization upgrades run their effects once; customizations run them on every
		// call.
		if(Applied && !IsCustomization)
		{
			return;
		}
		
		Applied = true;
		
		for(int i = 0; i < mEffects.Count; i++)
		{
			mEffects[i].Apply();
		}
	}

	public	void ApplyItem(FItem item)
	{
		if(item == null)
		{
			return;
		}

		for(int i = 0; i < mEffects.Count; i++)
		{
			mEffects[i].ApplyItem(item);
		}
	}

	public void ApplyCustomization(string itemType)
	{
		if(!IsCustomization)
		{
			return;
		}
		
		for(int i = 0; i < mEffects.Count; i++)
		{
			mEffects[i].Apply(itemType);
		}
	}

	public bool AvailableForPurchase()
	{
		if(IsOwned())
		{
			return false;
		}

		if(IsLocked())
		{
			return false;
		}

		// A prereq name that does not resolve blocks the purchase, just as an unowned prereq does.
		if(Prereq.Valid())
		{
			FUpgrade prereq = FUpgradeManager.GetUpgrade(Prereq);
			if(prereq == null)
			{
				return false;
			}

			if(!prereq.IsOwned())
			{
				return false;
			}
		}

		return true;
	}

	public bool PassesFConfigCheck()
	{
		// Owned upgrades pass whatever the flag says. Otherwise only the two named checks can
		// pass, each gated by its FConfig flag, and any other value fails.
		if (string.IsNullOrEmpty(FConfigCheck))
		{
			return true;
		}
		else if (IsOwned())
		{
			return true;
		}
		else if ((FConfigCheck == "ShowHalloweenItems") && FConfig.ShowHalloweenItems)
		{
			return true;
		}
		else if ((FConfigCheck == "ShowXmasItems") && FConfig.ShowXmasItems)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public void Unlock()
	{
		FApp.PlayerData.UnlockUpgrade(Name);
	}

	public bool IsLocked()
	{
		return !FApp.PlayerData.IsUpgradeUnlocked(Name);
	}

	public bool IsNew()
	{
		return (!IsOwned() && FApp.PlayerData.IsUpgradeNew(Name));
	}

	public void SetNew(bool v)
	{
		FApp.PlayerData.SetUpgradeNew(Name, v);
	}

	public bool IsCustomizationEquipped(string overrideItemType)
	{
		if(!IsCustomization)
		{
			return false;
		}
		
		// Every effect must report equipped, so a customization with no effects counts as
		// equipped.
		for(int i = 0; i < mEffects.Count; i++)
		{
			if(!mEffects[i].IsCustomizationEquipped(overrideItemType))
			{
				return false;
			}
		}

		return true;
	}

	/**
	 * Needed to work around the fact that PlayerData isn't actually loaded for quite
	 * some time so we can't set Applied = false at the beginning otherwise we reset
	 * custmoizations until their actually parsed - far too late
	 */
	public void Reset()
	{
		Applied = false;
	}

	/// <summary>
	/// Rank is the prereq's Rank plus one, so the prereq's own rank must already be calculated. For
	/// example, A with no prereq gets 0, and B requiring A gets 1.
	/// </summary>
	public void CalculateRank()
	{
		if(!Prereq.Valid())
		{
			Rank = 0;
		}
		else
		{
			FUpgrade p = FUpgradeManager.GetUpgrade(Prereq);
			if(p == null)
			{
				Rank = 0;
			}
			else
			{
				Rank = p.Rank + 1;
			}
		}

		FUpgrade u = this;
		MaximumRank = Rank;
		
		// Adds one for each child found while walking FindChildUpgrade down the chain. For a chain
		// A to B to C, A gets 0 + 2 = 2.
		while(true)
		{
			FUpgrade child = FUpgradeManager.FindChildUpgrade(u);
			if(child == null)
			{
				break;
			}
			
			MaximumRank = MaximumRank + 1;
			u = child;
		}
	}
}
