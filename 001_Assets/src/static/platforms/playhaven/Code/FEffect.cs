/*
 * Builds unlock effects from XML and applies them to the campaign, item types, upgrades and perks.
 * A static table maps an element's tag name to the parameterless constructor of an effect
 * subclass. CreateFromXmlNode allocates the matching instance, then lets it read its own
 * attributes and discards it if that read fails. Each subclass looks its target up again by name
 * at Apply time and when building announcement text or a preview visual, returning false, an empty
 * string or null when the target is not found. FEffectList parses every child element of a node,
 * applies them in order and answers unlock queries with the first effect that has an answer.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

public class FEffect
{
    /// <summary>
    /// Filled once by the static constructor. Keys are XML element names, so a child named
    /// UnlockUnit becomes an FEffectUnlockUnit.
    /// </summary>
    protected static Dictionary<string, ConstructorInfo> mEffectConstructors;
    static FEffect()
    {
        mEffectConstructors = new Dictionary<string, ConstructorInfo>();

        AddConstructorInfo("UnlockLevel", typeof(FEffectUnlockLevel));
        AddConstructorInfo("UnlockNextLevel", typeof(FEffectUnlockNextLevel));
        AddConstructorInfo("UnlockUnit", typeof(FEffectUnlockUnit));
        AddConstructorInfo("UnlockPerk", typeof(FEffectUnlockPerk));
        AddConstructorInfo("UnlockUpgrade", typeof(FEffectUnlockUpgrade));
    }

    public static FEffect AllocateForXmlNode(XmlElement root)
    {
        string name = root.Name;
        if (name == null)
        {
            return null;
        }

        ConstructorInfo cons;
        // An element name not in the table gives null, which CreateFromXmlNode and FEffectList
        // treat as an element to skip.
        if (mEffectConstructors.TryGetValue(name, out cons) == false)
        {
            return null;
        }

        // Invokes the registered parameterless constructor. The instance stays unconfigured until
        // LoadXml runs.
        FEffect self = cons.Invoke(null) as FEffect;
        return self;
    }

    public static void AddConstructorInfo(string name, Type type)
    {
        // An empty type array selects a public parameterless constructor. Types without one are
        // left out of the table, and their tag then returns null.
        ConstructorInfo cons = type.GetConstructor(new Type[]{});
        if (cons == null)
        {
            return;
        }

        // Dictionary.Add throws if the same name is registered twice.
        mEffectConstructors.Add(name, cons);
    }

    public static FEffect CreateFromXmlNode(XmlElement root)
    {
        FEffect effect = AllocateForXmlNode(root);
        if (effect == null)
        {
            return null;
        }

        // An effect whose required attributes are missing is dropped rather than kept half
        // configured.
        bool success = effect.LoadXml(root);
        if (success == false)
        {
            return null;
        }

        return effect;
    }

    /// <summary>
    /// The base versions report success or nothing to show, so a subclass overrides only what it
    /// supports.
    /// </summary>
    public virtual bool Apply()
    {
        return true;
    }
    public virtual bool LoadXml(XmlElement root)
    {
        return true;
    }
    public virtual string GetUnlockString()
    {
        return String.Empty;
    }
    public virtual FItemType GetUnlockItemType()
    {
        return null;
    }
    public virtual FUpgrade GetUnlockUpgrade()
    {
        return null;
    }
    public virtual FNode GetUnlockVisual()
    {
        return null;
    }
}

public class FEffectUnlockLevel : FEffect
{
    public string LevelName { get; set; }

    public override bool Apply()
    {
        FCampaignLevel level = FApp.CampaignManager.GetLevel(LevelName);
        if (level == null)
        {
            return false;
        }

       	// Passes false, whereas FEffectUnlockNextLevel forwards its ResetEpisodeTokenData flag.
       	level.Unlock(false);
		return true;
    }
    public override bool LoadXml(XmlElement root)
    {
        LevelName = root.GetAttrib("Name");
        if (LevelName == null)
        {
            return false;
        }
        return true;
    }

    public override string GetUnlockString()
    {
        FCampaignLevel level = FApp.CampaignManager.GetLevel(LevelName);
        if (level == null)
        {
            return String.Empty;
        }
        return FLoc.Format("UnlockLevelAnnounce", level.VisibleName);
    }
}

public class FEffectUnlockNextLevel : FEffect
{
	/// <summary>
	/// Every flag defaults to false and UpgradeName to an empty string when its attribute is
	/// absent, so LoadXml never fails.
	/// </summary>
	public bool ForcedUpgradeFlow { get; set; }
	public bool TestForUpgradeFlow { get; set; }
	public string UpgradeName { get; set; }
	public bool ResetEpisodeTokenData { get; set; }
    public override bool Apply()
    {
        FCampaignLevel currLevel = FApp.GetCurrentWorldLevel();
        if (currLevel == null)
        {
            return false;
        }

        // The target is the level whose ID follows the current world level; for example, current
        // ID 4 unlocks ID 5. Without a current level or a next level, nothing is unlocked.
        FCampaignLevel level = FApp.CampaignManager.GetLevel(currLevel.ID + 1);
        if (level == null)
        {
            return false;
        }

		// The level is unlocked before the upgrade flow is chosen, so a false return from the
		// forced branch still leaves it unlocked.
		level.Unlock(ResetEpisodeTokenData);
		
		// Exactly one of three branches runs: a forced flow for the named upgrade, a test for a
		// flow, or clearing any pending forced flow to None.
		if (ForcedUpgradeFlow) {
			FUpgrade upgrade = FUpgradeManager.GetUpgrade(UpgradeName);
			if (upgrade == null) {
				return false;
			}
			FApp.HUD.PageMetaMap.SetupForForcedUpgradeFlow(upgrade);
		} else if (TestForUpgradeFlow || (currLevel.ID > 8 && FUpgradeManager.CheckForUpgradeFlow())) {
			FUpgrade upgrade = FApp.HUD.PageMetaMap.TestForForcedUpgradeFlow();
			if (upgrade != null) {
				// When the test finds an upgrade, the upgrade manager's check counter is set back
				// to its constant starting value.
				FUpgradeManager.mUpgradeFlowCheckCounter = FUpgradeManager.cUpgradeFlowCheckCount;
			}
		} else {
            FApp.HUD.PageMetaMap.TriggerForcedFlow = FPageMetaMap.ForcedFlowStates.None;
		}

		return true;
    }

    public override bool LoadXml(XmlElement root)
    {
		ForcedUpgradeFlow = root.GetAttrib("ForcedUpgradeFlow", false);
		TestForUpgradeFlow = root.GetAttrib("TestForUpgradeFlow", false);
		UpgradeName = root.GetAttrib("UpgradeName", string.Empty);
		ResetEpisodeTokenData = root.GetAttrib("ResetEpisodeTokenData", false);
        return true;
    }

    /// <summary>
    /// Repeats the next-level lookup from Apply, so the text names the same level Apply would
    /// unlock, as long as the current level has not changed.
    /// </summary>
    public override string GetUnlockString()
    {
        FCampaignLevel currLevel = FApp.GetCurrentWorldLevel();
        if (currLevel == null)
        {
            return string.Empty;
        }

        FCampaignLevel level = FApp.CampaignManager.GetLevel(currLevel.ID + 1);
        if (level == null)
        {
            return string.Empty;
        }

        return FLoc.Format("UnlockLevelAnnounce", level.VisibleName);
    }
}

public class FEffectUnlockUnit : FEffect
{
    public string UnitName { get; set; }

    public override bool Apply()
    {
        FItemType type = FApp.ItemTypeManager.GetDefaultType(UnitName);
        if (type == null)
        {
            return false;
        }

		type.Unlock();
        
        // The achievement ID is Unlock followed by the unit name, except that PrizeBox reports
        // UnlockPrizebox with a lowercase b.
        string achievement = "Unlock" + UnitName;
        if (UnitName == "PrizeBox")
        {
	        achievement = "UnlockPrizebox";
        }
        FAchievementManager.ReportProgress(achievement, 1);
        return true;
    }
    public override bool LoadXml(XmlElement root)
    {
        UnitName = root.GetAttrib("Name");
        if (UnitName == null)
        {
            return false;
        }
        return true;
    }

    public override string GetUnlockString()
    {
        FItemType type = FApp.ItemTypeManager.GetDefaultType(UnitName);
        if (type == null) {
            return String.Empty;
        }
        return FLoc.Format("UnlockUnitAnnounce", type.VisibleName);
    }

    public override FItemType GetUnlockItemType()
    {
        return FApp.ItemTypeManager.GetDefaultType(UnitName);
    }

    public override FNode GetUnlockVisual()
    {
		FItemType type = FApp.ItemTypeManager.GetDefaultType(UnitName);
		if (type != null)
		{
			// Builds a fresh visual at the default world tile size for the caller.
			return type.CreateVisual(null, FWorld.cDefaultTileSize);
		}
    	return null;
    }
}

public class FEffectUnlockUpgrade : FEffect
{
    public string UpgradeName { get; set; }
    public bool OwnUpgrade { get; set; }

    public override bool Apply()
    {
        FUpgrade upgrade = FUpgradeManager.GetUpgrade(UpgradeName);
        if (upgrade == null)
        {
            return false;
        }

        upgrade.Unlock();
		
		// When Own is set, the upgrade is both unlocked and made owned in one step.
		if (OwnUpgrade)
		{
			upgrade.MakeOwned();
		}
        return true;
    }
    public override bool LoadXml(XmlElement root)
    {
        UpgradeName = root.GetAttrib("Name");
        // Own is optional and defaults to false; only the Name attribute is required.
        OwnUpgrade = root.GetAttrib("Own", false);
        if (UpgradeName == null)
        {
            return false;
        }
        return true;
    }

    public override string GetUnlockString()
    {
        FUpgrade upgrade = FUpgradeManager.GetUpgrade(UpgradeName);
        if (upgrade == null)
        {
            return String.Empty;
        }

        return FLoc.Format("UnlockUpgradeAnnounce", upgrade.VisibleName);
    }

    public override FUpgrade GetUnlockUpgrade()
    {
	    return FUpgradeManager.GetUpgrade(UpgradeName);
    }

    public override FNode GetUnlockVisual()
    {
        FUpgrade upgrade = FUpgradeManager.GetUpgrade(UpgradeName);
		if (upgrade != null)
		{
			FVisualDefinition visual = upgrade.VisualDefinition;
			return visual.AllocateNode();
		}
    	return null;
    }
}

public class FEffectGrantResource : FEffect
{
    public int ResourceTypeID { get; set; }
    public int Amount { get; set; }

    public override bool Apply()
    {
    	return true;
    }
    public override bool LoadXml(XmlElement root)
    {
        return true;
    }
}

public class FEffectUnlockPerk : FEffect
{
    public string PerkName { get; set; }

    public override bool Apply()
    {
        FPerk perk = FPerkManager.Get(PerkName);
        if (perk == null)
        {
            return false;
        }

		perk.Unlock();
        return true;
    }
    public override bool LoadXml(XmlElement root)
    {
        PerkName = root.GetAttrib("Name");
        if (PerkName == null)
        {
            return false;
        }
        return true;
    }
}

public class FEffectList
{
    protected List<FEffect> mEffects = new List<FEffect>();

    public bool Apply()
    {
        foreach (FEffect effect in mEffects)
        {
            // Each effect's result is ignored, so one failing effect does not stop the rest, and
            // the list always reports success.
            effect.Apply();
        }
        return true;
    }
    public int GetNumEffects()
    {
        return mEffects.Count;
    }

    public FEffect GetEffect(int index)
    {
        return mEffects[index];
    }

    public bool LoadXml(XmlElement root)
    {
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement childElement = node as XmlElement;

            // Unknown tags and effects that fail to load are skipped, so LoadXml always returns
            // true and CreateFromXml never returns null.
            FEffect effect = FEffect.CreateFromXmlNode(childElement);
            if (effect == null)
            {
                continue;
            }

            mEffects.Add(effect);
        }

        return true;
    }

    public static FEffectList CreateFromXml(XmlElement root)
    {
        FEffectList self = new FEffectList();
        bool success = self.LoadXml(root);
        if (success == false)
        {
            return null;
        }
        return self;
    }

    /// <summary>
    /// Appends to the caller's list without clearing it. Effects whose text is null or empty are
    /// left out, such as a level effect whose level cannot be found.
    /// </summary>
    public void GetUnlockStrings(List<string> r)
    {
        foreach (FEffect effect in mEffects)
        {
            string str = effect.GetUnlockString();
            if (!string.IsNullOrEmpty(str))
            {
                r.Add(str);
            }
        }
    }

    /// <summary>
    /// Returns the first non-null answer in list order, so with several unit unlocks only the
    /// earliest is reported. The same rule holds for upgrades and visuals below.
    /// </summary>
    public FItemType GetUnlockItemType()
    {
        FItemType type = null;

        for(int i=0; i<mEffects.Count; i++)
        {
            type = mEffects[i].GetUnlockItemType();
            if(type != null)
                return type;
        }

        return null;
    }

    public FUpgrade GetUnlockUpgrade()
    {
        FUpgrade upgrade = null;
            
        for(int i=0; i<mEffects.Count; i++)
        {
            upgrade = mEffects[i].GetUnlockUpgrade();
            if(upgrade != null)
                return upgrade;
        }
        return null;
    }

    public FNode GetUnlockVisual()
    {
        FNode node = null;
        
        for(int i=0; i<mEffects.Count; i++)
        {
            node = mEffects[i].GetUnlockVisual();
            if(node != null) 
                return node;
        }

        return null;
    }
}
