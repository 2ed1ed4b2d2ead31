/*
 * Keeps a static registry of perks by name, filled from the Data/Perks XML asset, plus one shared
 * visual definition. It also copies each perk's two use counters into stat dictionaries keyed by
 * counter name, as session totals or as current values.
 */
using System.Collections.Generic;
using System.Xml;

public class FPerkManager
{
	protected static Dictionary<string, FPerk>	mPerks = new Dictionary<string, FPerk>();
	public static Dictionary<string, FPerk>	Perks
	{ get { return mPerks; } }

	public static FVisualDefinition			VisualDefinition { get; set; }

	public static bool	Init()
	{
		XmlElement	root = FUtil.LoadXmlAsset("Data/Perks");
		if (root == null) return false;
		return LoadXml(root);
	}
	
	public static bool	LoadXml(XmlElement root)
	{
		foreach (XmlNode c in root.ChildNodes)
		{
			if (c.NodeType != XmlNodeType.Element)
				continue;
			
			XmlElement	e = c as XmlElement;
			if (c.Name == "Perk")
			{
				FPerk		perk = FPerk.AllocateForXmlNode(e);
				if (perk == null) continue;
				
				bool	ok = perk.LoadXml(e);
				if (!ok) continue;
				
				// Dictionary.Add throws on a duplicate name, so perk names must be unique and
				// LoadXml must not run twice over the same data.
				mPerks.Add(perk.Name, perk);
			}
			else if (c.Name == "VisualDefinition")
			{
				// If several VisualDefinition elements appear, the last one wins.
				VisualDefinition = new FVisualDefinition();
				VisualDefinition.LoadXml(e);
			}
		}
		
		// Returns true even when no perk loaded, because entries that fail are skipped without a
		// report.
		return true;
	}
	
	public static FPerk	Get(string name)
	{
		return FUtil.Get<string, FPerk>(mPerks, name);
	}

	public static void	AddSessionStats(Dictionary<string, object> info)
	{
		foreach (KeyValuePair<string, FPerk> p in mPerks)
		{
			FPerk	perk = p.Value;

			FStatItemCounterInt	counter = perk.UseStat;
			info[counter.Name] = counter.SessionTotal;

			counter = perk.UsePaidStat;
			info[counter.Name] = counter.SessionTotal;
		}
	}

	public static void	AddLevelStats(Dictionary<string, object> info)
	{
		foreach (KeyValuePair<string, FPerk> p in mPerks)
		{
			FPerk	perk = p.Value;

			FStatItemCounterInt	counter = perk.UseStat;
			info[counter.Name] = counter.Current;

			counter = perk.UsePaidStat;
			info[counter.Name] = counter.Current;
		}
	}
}
