/*
 * Defines perks loaded from XML. A base class reads the name, localized text, icon and usage
 * counters, and subclasses whose Start applies their own effect to the world or the controlled
 * player. AllocateForXmlNode picks the subclass from the Type attribute, LoadXml fills it, and
 * Start applies it after counting the use and, unless free, spending one of the player's perks.
 * Start does not check CanStart, so callers must ask first.
 */
using System.Xml;

public class FPerk
{
	public string				Name { get; set; }
	public string				VisibleName { get; set; }
	public string				Details { get; set; }
	public FVisualDefinition	VisualDefinition { get; set; }
	public FStatItemCounterInt	UseStat { get; set; }
	public FStatItemCounterInt	UsePaidStat { get; set; }

	public FPerk() { }

	public virtual bool	LoadXml(XmlElement root)
	{
		Name = root.GetAttribute("Name");
		// A perk without a Name is rejected, since the name keys localization, stats and unlock
		// state.
		if (!FUtil.Valid(Name)) return false;

		VisibleName = FLoc.GetString("Perk."+Name+".VisibleName", false);
		if (!FUtil.Valid(VisibleName))
			VisibleName = Name;

		Details = FLoc.GetString("Perk."+Name+".Details", false);

		// read child nodes
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;

			XmlElement	e = node as XmlElement;
			
			if (node.Name == "Icon")
				VisualDefinition = FVisualDefinition.CreateFromXmlNode(e);
		}

		// Two counters per perk: every use, and the uses that cost a perk point.
		UseStat = FStat.GetOrCreateStat<FStatItemCounterInt>("perk_"+Name);
		UsePaidStat = FStat.GetOrCreateStat<FStatItemCounterInt>("perk_"+Name+"_paid");

		return true;
	}
	
	public virtual bool	CanStart(bool free)
	{
		if (!free && FApp.PlayerData.Perks <= 0)
			return false;
		
		return true;
	}
	
	public virtual void	Start(bool free)
	{
		UseStat.Add(1);
		
		if (!free)
		{
			FApp.PlayerData.SpendPerks(1);
			UsePaidStat.Add(1);
		}
	}
	
	public void	Unlock()
	{
		FApp.PlayerData.UnlockPerk(Name);
	}
	
	/// <summary>
	/// A world-level override, when the world defines one for this perk, wins over the player's
	/// saved unlock unless ignoreOverride is set or there is no world.
	/// </summary>
	public bool	IsUnlocked(bool ignoreOverride=false)
	{
		if (!ignoreOverride && FApp.World != null)
		{
			bool	v = false;
			bool	o = FApp.World.GetPerkOverride(Name, out v);
			if (o)
				return v;
		}
		
		return FApp.PlayerData.IsPerkUnlocked(Name);
	}
	
	// factory
	public static FPerk	AllocateForXmlNode(XmlElement xmlNode)
	{
		// A missing or unrecognised Type gives null, and the manager skips such entries.
		string	type = xmlNode.GetAttrib("Type");
		if (type == null) return null;
		
		if (type == "Crit")	return new FPerkCrit();
		if (type == "DamageBonus") return new FPerkDamageBonus();
		if (type == "PlaceItem") return new FPerkPlaceItem();
		if (type == "ResourceBoost") return new FPerkResourceBoost();
		
		return null;
	}
}

public class FPerkCrit : FPerk
{
	public float	CritChance { get; set; }
	public float	DamageFactor { get; set; }

	public FPerkCrit() { }
	
	public override void	Start(bool free)
	{
		base.Start(free);
		
		FApp.World.ControlPlayer.CritChance = CritChance;
		FApp.World.ControlPlayer.CritDamageFactor = DamageFactor;
	}
	
	public override bool	LoadXml(XmlElement root)
	{
		bool	ok = base.LoadXml(root);
		if (!ok) return false;
		
		CritChance = root.GetAttrib("Chance", 0.0f);
		// Chance is written as a percentage, so Chance="25" becomes 0.25.
		CritChance *= 0.01f;	// convert to 0.0 - 1.0
		DamageFactor =	root.GetAttrib("DamageFactor", 1.0f);
		
		return true;
	}
}

public class FPerkDamageBonus : FPerk
{
	public int		DamageBonus { get; set; }

	public FPerkDamageBonus() { }
	
	public override void	Start(bool free)
	{
		base.Start(free);
		
		FApp.World.ControlPlayer.DamageBonus = DamageBonus;
	}
	
	public override bool	LoadXml(XmlElement root)
	{
		bool	ok = base.LoadXml(root);
		if (!ok) return false;
		
		DamageBonus =	root.GetAttrib("DamageBonus", 0);
		
		return true;
	}
}

public class FPerkPlaceItem : FPerk
{
	public string	ItemType;

	public FPerkPlaceItem() { }

	public override bool	LoadXml(XmlElement root)
	{
		// ItemType="SoulRock"
		
		bool	ok = base.LoadXml(root);
		if (!ok) return false;
		
		ItemType = root.GetAttrib("ItemType", null);
		
		return true;
	}

	public override void	Start(bool free)
	{
		base.Start(free);

		FPoint2		p = FApp.World.GetStartItemSpawnPoint(ItemType);
		// A negative x means the world found no spawn spot, so nothing is placed, even though
		// base.Start has already counted the use and spent the perk.
		if (p.x < 0) return;
		
		FApp.World.SpawnItem(p, ItemType, 0.2f, 0.4f, true);
	}
}

public class FPerkResourceBoost : FPerk
{
	public float	PercentChanceToSpawnAtStart;
	public float	PercentChanceToSpawn;
	public int		ExtraAmount;

	public FPerkResourceBoost() { }

	public override bool	LoadXml(XmlElement root)
	{
		// PercentChanceToSpawnAtStart="10" PercentChanceToSpawn="10" ExtraAmount="1"
		
		bool	ok = base.LoadXml(root);
		if (!ok) return false;
		
		// Missing attributes default to a 10 percent chance at start, a 10 percent chance later,
		// and one extra.
		PercentChanceToSpawnAtStart = root.GetAttrib("PercentChanceToSpawnAtStart", 10.0f);
		PercentChanceToSpawn = root.GetAttrib("PercentChanceToSpawn", 10.0f);
		ExtraAmount = root.GetAttrib("ExtraAmount", 1);
		
		return true;
	}
	
	public override void	Start(bool free)
	{
		base.Start(free);
		
		FApp.World.SetResourceBoostInfo(PercentChanceToSpawnAtStart, PercentChanceToSpawn, ExtraAmount);
	}
}
