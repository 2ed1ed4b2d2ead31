/*
 * Describes one consumable or booster type read from an XML element: name and localized text,
 * price and pack size, booster settings, icon and two usage counters. The purchase methods act on
 * FApp.PlayerData: Purchase spends gold and saves, PurchaseAsIAP grants without gold and saves,
 * and Gift grants without saving.
 */
using System;
using System.Xml;
using System.Xml.XPath;

public class FConsumableProto
{
    public FConsumableProto()
    {
    }

    public int ID { get; set; }
    public string Name { get; set; }
    public string VisibleName { get; set; }
    public string Details { get; set; }
    public FVisualDefinition VisualDefinition { get; set; }
    public int BuyCost { get; set; }
    public int BuyAmount { get; set; }
    public int MaxCount { get; set; }
    public bool ShowInStore { get; set; }
    public bool ShowInGame { get; set; }
    public bool Booster { get; set; }

    // Booster information.
    public string Resource { get; set; }
    public int BoostAmount { get; set; }
    public bool InstantApply { get; set; }

    public FStatItemCounterInt UseStat { get; set; }
    public FStatItemCounterInt UsePaidStat { get; set; }

    /// <summary>
    /// Only a missing or invalid Name fails the load; other attributes fall back to defaults, such
    /// as BuyCost 50000, BuyAmount 3 and MaxCount int.MaxValue.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        Name = root.GetAttribute("Name");
        if(!FUtil.Valid(Name))
            return false;

        VisibleName = FLoc.GetString("Consumable." + Name + ".VisibleName", false);
        if(!FUtil.Valid(VisibleName))
            VisibleName = Name;

        BuyCost = root.GetAttrib("BuyCost", 50000);
        BuyAmount = root.GetAttrib("BuyAmount", 3);
        MaxCount = root.GetAttrib("MaxCount", int.MaxValue);
        ShowInStore = root.GetAttrib("ShowInStore", false);
        ShowInGame = root.GetAttrib("ShowInGame", true);
        Booster = root.GetAttrib("Booster", false);
        Resource = root.GetAttrib("Resource", string.Empty);
        BoostAmount = root.GetAttrib("BoostAmount", 0);
        InstantApply = root.GetAttrib("InstantApply", false);

        // Needs BoostAmount already read, since it is the format argument.
        Details = FLoc.Format("Consumable." + Name + ".Details", BoostAmount);

        foreach(XmlNode child in root.ChildNodes)
        {
            if(child.NodeType != XmlNodeType.Element)
                continue;

            XmlElement element = child as XmlElement;

            // Each Icon child replaces the previous one, so the last wins; with none,
            // VisualDefinition stays null.
            if(child.Name == "Icon")
            {
                VisualDefinition = FVisualDefinition.CreateFromXmlNode(element);
            }
        }

        // Counter names follow the Booster flag: a booster named Speed gets boost_Speed and
        // boost_Speed_paid, a regular one consumable_Speed and consumable_Speed_paid.
        if(Booster)
        {
            UseStat = FStat.GetOrCreateStat<FStatItemCounterInt>("boost_" + Name);
            UsePaidStat = FStat.GetOrCreateStat<FStatItemCounterInt>("boost_" + Name + "_paid");
        }
        else
        {
            UseStat = FStat.GetOrCreateStat<FStatItemCounterInt>("consumable_" + Name);
            UsePaidStat = FStat.GetOrCreateStat<FStatItemCounterInt>("consumable_" + Name + "_paid");
        }

        return true;
    }

    public bool CanAfford()
    {
        // Inclusive check: gold equal to BuyCost is enough.
        if(FApp.PlayerData.Gold >= BuyCost)
            return true;

        return false;
    }

    public bool Purchase()
    {
        if(!CanAfford())
            return false;

        FApp.PlayerData.SpendGold(BuyCost);
        FApp.PlayerData.AddConsumable(Name, BuyAmount, false, false);
        FApp.PlayerData.Save();

        return true;
    }

    public bool PurchaseAsIAP(int count)
    {
        // Grants at least BuyAmount: with BuyAmount 3, count 1 gives 3 and count 5 gives 5.
        FApp.PlayerData.AddConsumable(Name, Math.Max(BuyAmount, count), false, false);
        FApp.PlayerData.Save();

        return true;
    }

    public void Gift(int amount = 1)
    {
        FApp.PlayerData.AddConsumable(Name, amount, true, false);
    }
}
