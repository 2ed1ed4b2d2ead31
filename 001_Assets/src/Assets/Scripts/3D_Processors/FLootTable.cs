/*
 * Defines loot requirements that each read a threshold or flag from one XML element and test it
 * against live game or player state, plus the loot table and the manager that holds named tables.
 * Each requirement's LoadXml first defers to the base class and stops with false if that fails,
 * then reads its own attributes. EvaluateCore then compares the stored value with a reading taken
 * from FApp.World or FApp.PlayerData. FLootTableManager builds FLootTable objects from the child
 * elements of one XML root and keys them by name. It also keeps per-prefab replacement lists,
 * which GetReplacement rolls, FloorChange prunes and GameOver clears.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Passes while the world's active count for ItemName is still below Count: with Count 3, two
/// active items give true and three give false.
/// </summary>
[Serializable]
public class FLootRequirementActiveCount : FLootRequirement
{
    public int Count = 0;
    public string ItemName = null;

    public FLootRequirementActiveCount()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        // GetAttrib falls back to the current field value, so a missing Count stays 0, and the
        // check can then pass only if the reported count is negative.
        Count = root.GetAttrib("Count", Count);
        // XmlElement.GetAttribute returns an empty string, not null, when Item is absent, so
        // ItemName is never left null after loading.
        ItemName = root.GetAttribute("Item");

        return true;
    }

    public override bool EvaluateCore()
    {
        // Without a world there is nothing to count, so the requirement fails instead of passing.
        if(null == FApp.World)
            return false;

        int activeCount = FApp.World.GetAbstractItemActiveCount(ItemName);
        if(activeCount < Count)
            return true;

        return false;
    }
}

/// <summary>
/// Same below-threshold test as the active-count requirement, but against the world's total count
/// for ItemName.
/// </summary>
[Serializable]
public class FLootRequirementCount : FLootRequirement
{
    public int Count = 0;
    public string ItemName = null;

    public FLootRequirementCount()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        Count = root.GetAttrib("Count", Count);
        ItemName = root.GetAttribute("Item");

        return true;
    }

    public override bool EvaluateCore()
    {
        if(null == FApp.World)
            return false;

        int activeCount = FApp.World.GetAbstractItemCount(ItemName);
        if(activeCount < Count)
            return true;

        return false;
    }
}

/// <summary>
/// Same below-threshold test, read from the world's train count for ItemName.
/// </summary>
[Serializable]
public class FLootRequirementTrainCount : FLootRequirement
{
    public int Count = 0;
    public string ItemName = null;

    public FLootRequirementTrainCount()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        Count = root.GetAttrib("Count", Count);
        ItemName = root.GetAttribute("Item");

        return true;
    }

    public override bool EvaluateCore()
    {
        if(null == FApp.World)
            return false;

        int activeCount = FApp.World.GetAbstractItemTrainCount(ItemName);
        if(activeCount < Count)
            return true;

        return false;
    }
}

/// <summary>
/// Same below-threshold test, read from the world's power count for ItemName.
/// </summary>
[Serializable]
public class FLootRequirementPowerCount : FLootRequirement
{
    public int Count = 0;
    public string ItemName = null;

    public FLootRequirementPowerCount()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        Count = root.GetAttrib("Count", Count);
        ItemName = root.GetAttribute("Item");

        return true;
    }

    public override bool EvaluateCore()
    {
        if(null == FApp.World)
            return false;

        int activeCount = FApp.World.GetAbstractItemPowerCount(ItemName);
        if(activeCount < Count)
            return true;

        return false;
    }
}

/// <summary>
/// Same below-threshold test, read from the world's kill count for ItemName.
/// </summary>
[Serializable]
public class FLootRequirementKillCount : FLootRequirement
{
    public int Count = 0;
    public string ItemName = null;

    public FLootRequirementKillCount()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        Count = root.GetAttrib("Count", Count);
        ItemName = root.GetAttribute("Item");

        return true;
    }

    public override bool EvaluateCore()
    {
        if(null == FApp.World)
            return false;

        int activeCount = FApp.World.GetAbstractItemKillCount(ItemName);
        if(activeCount < Count)
            return true;

        return false;
    }
}

/// <summary>
/// Reads player data rather than the world, so its evaluation does not depend on FApp.World being
/// set.
/// </summary>
[Serializable]
public class FLootRequirementConsumableCount : FLootRequirement
{
    public int Count = 0;
    public string ItemName = null;

    public FLootRequirementConsumableCount()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        Count = root.GetAttrib("Count", Count);
        // The attribute here is ItemName, not Item as in the other count requirements, so data for
        // this requirement must use that spelling.
        ItemName = root.GetAttribute("ItemName");

        return true;
    }

    public override bool EvaluateCore()
    {
        int consumableCount;

        // This one is special and represents "FPlayerData.Perks" currently.
        if(ItemName == "Perk")
        {
            consumableCount = FApp.PlayerData.Perks;
        }
        // Otherwise by default lookup the ItemName as a consumable in the user's inventory.
        else
        {
            consumableCount = FApp.PlayerData.GetConsumableAmount(ItemName);
        }

        if(consumableCount < Count)
            return true;

        return false;
    }
}

/// <summary>
/// Passes only before round Round is reached: with Round 5 it holds while NumberRounds reports 0 to
/// 4.
/// </summary>
[Serializable]
public class FLootRequirementRoundNumber : FLootRequirement
{
    public int Round = 0;

    public FLootRequirementRoundNumber()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        Round = root.GetAttrib("Round", Round);

        return true;
    }

    public override bool EvaluateCore()
    {
        if(null == FApp.World)
            return false;

        int rounds = FApp.World.NumberRounds;
        if(rounds < Round)
            return true;

        return false;
    }
}

[Serializable]
public class FLootRequirementResourceCount : FLootRequirement
{
    public int Count = 0;
    public string ResourceName = string.Empty;

    public FLootRequirementResourceCount()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        // A missing Resource attribute leaves an empty name, and that name is passed to
        // GetResourceAmount as it is.
        ResourceName = root.GetAttrib("Resource", string.Empty);
        Count = root.GetAttrib("Count", Count);

        return true;
    }

    public override bool EvaluateCore()
    {
        // Both the world and its controlling player are needed because the amount is read from
        // that player.
        if(null == FApp.World || null == FApp.World.ControlPlayer)
            return false;

        int resourceCount = FApp.World.ControlPlayer.GetResourceAmount(ResourceName);
        if(resourceCount < Count)
            return true;

        return false;
    }
}

[Serializable]
public class FLootRequirementDistance : FLootRequirement
{
    public float Distance = 0.0f;
    public string Item1 = string.Empty;
    public string Item2 = string.Empty;

    public FLootRequirementDistance()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        Item1 = root.GetAttrib("Item1", Item1);
        Item2 = root.GetAttrib("Item2", Item2);
        Distance = root.GetAttrib("Distance", Distance);

        return true;
    }

    public override bool EvaluateCore()
    {
        if(null == FApp.World)
            return false;

        FItem item1 = FApp.World.GetItemByTriggerName(Item1);
        FItem item2 = FApp.World.GetItemByTriggerName(Item2);
        // If either trigger name resolves to no item, the distance cannot be measured and the
        // check fails.
        if(null == item1 || null == item2)
            return false;

        float dist = item1.DistanceToItemFloat(item2);

        // The items must be strictly closer than Distance, so with the default Distance of 0 a
        // non-negative distance never passes.
        if(dist < Distance)
            return true;

        return false;
    }
}

[Serializable]
public class FLootRequirementPlayerAge : FLootRequirement
{
    public int AgeID = 0;

    public FLootRequirementPlayerAge()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        // The Age attribute is stored in AgeID, and the check passes while the controlling
        // player's Age is below it.
        AgeID = root.GetAttrib("Age", 0);

        return true;
    }

    public override bool EvaluateCore()
    {
        if(null == FApp.World)
            return false;

        int playerAge = FApp.World.ControlPlayer.Age;
        if(playerAge < AgeID)
            return true;

        return false;
    }
}

[Serializable]
public class FLootRequirementThreat : FLootRequirement
{
    public int ThreatLevel = 0;

    public FLootRequirementThreat()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        ThreatLevel = root.GetAttrib("Threat", 0);

        return true;
    }

    public override bool EvaluateCore()
    {
        if(null == FApp.World)
            return false;

        // Threat is obtained through CalculateMobThreat on every evaluation and must be below
        // ThreatLevel to pass.
        int threat = FApp.World.CalculateMobThreat();
        if(threat < ThreatLevel)
            return true;

        return false;
    }
}

[Serializable]
public class FLootRequirementMobSpawnInterval : FLootRequirement
{
    public int Interval = 0;

    public FLootRequirementMobSpawnInterval()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        Interval = root.GetAttrib("Interval", 0);

        return true;
    }

    public override bool EvaluateCore()
    {
        if(null == FApp.World)
            return false;

        // Passes while the world's current spawn interval is below Interval; with the default
        // Interval of 0, only a negative interval passes.
        if(FApp.World.MobSpawnInterval < Interval)
            return true;

        return false;
    }
}

[Serializable]
public class FLootRequirementPlayerLevel : FLootRequirement
{
    public int Level = 0;

    public FLootRequirementPlayerLevel()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        Level = root.GetAttrib("Level", Level);

        return true;
    }

    public override bool EvaluateCore()
    {
        // Player level comes from player data, so no world check is needed here.
        int playerLevel = FApp.PlayerData.CurrentLevel;

        if(playerLevel < Level)
            return true;

        return false;
    }
}

[Serializable]
public class FLootRequirementGameOver : FLootRequirement
{
    public bool OverState = false;

    public FLootRequirementGameOver()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        OverState = root.GetAttrib("Over", false);

        return true;
    }

    public override bool EvaluateCore()
    {
        if(null == FApp.World)
            return false;

        // Passes if either flag matches OverState. With OverState false, a world where GameOver is
        // false passes even when GameMaybeOver is true. With OverState true, a world with only
        // GameMaybeOver set also passes.
        if(FApp.World.GameOver == OverState || FApp.World.GameMaybeOver == OverState)
            return true;

        return false;
    }
}

[Serializable]
public class FLootRequirementObjective : FLootRequirement
{
    public string ObjectiveName;
    public bool Complete;

    public FLootRequirementObjective()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        ObjectiveName = root.GetAttrib("Objective", string.Empty);
        Complete = root.GetAttrib("Complete", false);

        return true;
    }

    public override bool EvaluateCore()
    {
        if(null == FApp.World)
            return false;

        FObjective objective = FApp.World.GetObjective(ObjectiveName);
        // An unknown objective fails whatever Complete says, so Complete false does not mean the
        // objective is absent.
        if(null == objective)
            return false;

        return (objective.Completed == Complete);
    }
}

[Serializable]
public class FLootRequirementTrigger : FLootRequirement
{
    public string TriggerName;
    public bool Complete;
    public int InvokeBuffer;

    public FLootRequirementTrigger()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        TriggerName = root.GetAttrib("Trigger", string.Empty);
        Complete = root.GetAttrib("Complete", false);
        InvokeBuffer = root.GetAttrib("InvokeBuffer", 0);

        return true;
    }

    public override bool EvaluateCore()
    {
        if(null == FApp.World || null == FApp.World.Triggers)
            return false;

        FTrigger trigger = FApp.World.Triggers.GetTrigger(TriggerName);
        if(null == trigger)
            return false;

        // When both the trigger and this requirement expect completion, at least InvokeBuffer
        // rounds must have passed since the trigger last fired. With NumberRounds 10,
        // LastInvokeRound 8 and InvokeBuffer 3 the gap is 2, so the check fails until round 11.
        if(true == trigger.Complete && true == Complete)
        {
            int numberRounds = FApp.World.NumberRounds - trigger.LastInvokeRound;
            if(InvokeBuffer > numberRounds)
                return false;
        }

        // In every other case the result is a plain match between the trigger's completion state
        // and Complete.
        return (trigger.Complete == Complete);
    }
}

[Serializable]
public class FLootRequirementUnitUnlocked : FLootRequirement
{
    public bool Unlocked = false;
    public string UnitName = null;

    public FLootRequirementUnitUnlocked()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        // Unlocked defaults to true, so an element without that attribute tests for the unit being
        // unlocked.
        Unlocked = root.GetAttrib("Unlocked", true);
        UnitName = root.GetAttrib("Unit", string.Empty);

        // Loading fails when UnitName does not pass Valid(), so an element without a usable Unit
        // attribute is rejected at load time.
        if(false == UnitName.Valid())
            return false;

        return true;
    }

    public override bool EvaluateCore()
    {
        bool unlocked = FApp.PlayerData.IsUnitUnlocked(UnitName);

        return (unlocked == Unlocked);
    }
}

[Serializable]
public class FLootRequirementRowItemCount : FLootRequirement
{
    public int Count = 0;
    public int Row = -1;
    public string ItemType = string.Empty;

    public FLootRequirementRowItemCount()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if(false == result)
            return false;

        Row = root.GetAttrib("Row", -1);
        Count = root.GetAttrib("Count", 0);
        ItemType = root.GetAttrib("Item", string.Empty);

        return true;
    }

    public override bool EvaluateCore()
    {
        if(null == FApp.World)
            return false;

        // Row defaults to -1, so an element that lacks Row or Item still loads but never passes.
        if(Row < 0 || false == ItemType.Valid())
            return false;

        if(FApp.World.GetRowItemCount(Row, ItemType) < Count)
            return true;

        return false;
    }
}

/// <summary>
/// Named wrapper around one root node, which starts as an AND node; both Evaluate overloads pass
/// their output lists and random source straight to it.
/// </summary>
[Serializable]
public class FLootTable
{
    public string Name;
    public FLootNode Root = new FLootNodeAnd();

    public FLootTable()
    {
    }

    public void Evaluate(List<GameObject> resultPrefabs, FRandom random)
    {
        Root.Evaluate(resultPrefabs, random);
    }

    public void Evaluate(FPlayer player, List<FItemType> resultItems, FRandom random)
    {
        Root.Evaluate(player, resultItems, random);
    }

    public bool LoadXml(XmlElement xmlRoot)
    {
        // The name and the node tree come from the same element: Name is read here, and then the
        // whole element is handed to Root.
        Name = xmlRoot.GetAttribute("Name");

        bool result = Root.LoadXml(xmlRoot);

        return result;
    }
}

public class FLootReplacement
{
    public GameObject OldPrefab = null;
    public GameObject NewPrefab = null;
    public float Chance = 1.0f;
    /// <summary>
    /// A negative value means FloorChange never removes this entry; otherwise the entry is dropped
    /// once a floor with this ID or higher is entered.
    /// </summary>
    public int StopAfterFloorID = -1;

    public FLootReplacement()
    {
    }

    // Returns true if a valid replacement was rolled
    public bool ShouldReplace()
    {
        // Chance is compared with a fresh roll from the world's random source: with Chance 0.25, a
        // roll of 0.3 keeps the original prefab and a roll of 0.2 replaces it.
        float replace = FApp.World.Random.RangeFloat(0.0f, 1.0f);

        if(replace <= Chance)
            return true;

        return false;
    }
}

public class FLootTableManager
{
    public Dictionary<string, FLootTable> LootTables = new Dictionary<string, FLootTable>();

    /// <summary>
    /// Replacement lists keyed by the prefab they replace, with newer entries appended at the end
    /// of each list.
    /// </summary>
    protected Dictionary<GameObject, List<FLootReplacement>> mLootReplacements = new Dictionary<GameObject, List<FLootReplacement>>();

    public FLootTableManager()
    {
    }

    public static FLootTableManager CreateFromXmlFile(string filename)
    {
        FLootTableManager lootTableManager = new FLootTableManager();

        XmlElement xmlRoot = FUtil.LoadXmlAsset(filename);

        // If the asset does not load, an empty manager is returned. The LoadXml result is ignored,
        // so callers still get a manager when some tables failed.
        if(null != xmlRoot)
            lootTableManager.LoadXml(xmlRoot);

        return lootTableManager;
    }

    public bool LoadXml(XmlElement root)
    {
        bool result = true;

        // Each element child becomes one table. A table that fails to load makes the overall
        // result false, but loading continues with the remaining siblings.
        foreach(XmlNode node in root.ChildNodes)
        {
            if(XmlNodeType.Element != node.NodeType)
                continue;

            FLootTable tempLootTable = new FLootTable();
            bool tempResult = tempLootTable.LoadXml(node as XmlElement);

            if(tempResult)
            {
                // On a duplicate name the first table loaded is kept and the later one is dropped
                // without counting as a failure.
                if(LootTables.ContainsKey(tempLootTable.Name))
                    continue;

                LootTables.Add(tempLootTable.Name, tempLootTable);
            }
            else
                result = false;
        }

        return result;
    }

    public FLootTable GetLootTable(string name)
    {
        FLootTable lootTable = null;
        if(LootTables.TryGetValue(name, out lootTable))
            return lootTable;

        return null;
    }

    public void AddLootReplacement(GameObject oldPrefab, GameObject newPrefab, float chance = 1.0f, int stopAfterFloorID = -1)
    {
        FLootReplacement replacement = new FLootReplacement();

        replacement.OldPrefab = oldPrefab;
        replacement.NewPrefab = newPrefab;
        replacement.Chance = chance;
        replacement.StopAfterFloorID = stopAfterFloorID;

        List<FLootReplacement> replacements = null;
        // A missing key or a null list both get a fresh list, so one prefab can collect several
        // replacements with different chances.
        if(false == mLootReplacements.TryGetValue(oldPrefab, out replacements) || null == replacements)
        {
            replacements = new List<FLootReplacement>();
            mLootReplacements[oldPrefab] = replacements;
        }

        replacements.Add(replacement);
    }

    // Returns either the original prefab or a valid replacement prefab
    public GameObject GetReplacement(GameObject prefab)
    {
        List<FLootReplacement> replacements = null;

        if(false == mLootReplacements.TryGetValue(prefab, out replacements) || null == replacements)
            return prefab;

        // Checked backwards so the most recently added replacement is tried first.

        for(int i = (replacements.Count-1); i >= 0; i--)
        {
            FLootReplacement lootReplacement = replacements[i];
            // Each entry rolls on its own, so an earlier entry is tried only after every later one
            // misses. Two entries at 0.5 replace three times in four overall, with the newest
            // winning half the time. NewPrefab is not looked up again, so replacements do not
            // chain.
            if(lootReplacement.ShouldReplace())
                return lootReplacement.NewPrefab;
        }

        return prefab;
    }

    public void FloorChange(int newFloorID)
    {
        foreach(KeyValuePair<GameObject, List<FLootReplacement>> kvp in mLootReplacements)
        {
            List<FLootReplacement> replacements = kvp.Value;

            if(null == replacements)
                continue;

            // Walking backwards keeps the indices of entries not yet visited stable while RemoveAt
            // shifts the tail.
            for(int i = replacements.Count-1; i >= 0; i--)
            {
                if(replacements[i].StopAfterFloorID < 0)
                    continue;

                // With StopAfterFloorID 3, moving to floor 3 or beyond removes the entry. Emptied
                // lists stay in the dictionary, and GetReplacement then returns the original
                // prefab.
                if(newFloorID >= replacements[i].StopAfterFloorID)
                    replacements.RemoveAt(i);
            }
        }
    }

    public void GameOver()
    {
        // Drops every replacement but keeps the loaded tables.
        mLootReplacements.Clear();
    }

    public bool AddLootTable(FLootTable lootTable)
    {
        // Unlike LoadXml, this method reports a duplicate name by returning false.
        if(LootTables.ContainsKey(lootTable.Name))
            return false;

        LootTables.Add(lootTable.Name, lootTable);

        return true;
    }
}
