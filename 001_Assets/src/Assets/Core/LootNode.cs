using UnityEngine;
using System.Collections;
using System.Xml;
using System.Collections.Generic;

/**
 * Base class for all loot nodes. Loot nodes are recursive data structures for selection of
 * items from a loot system. ie
 *
 * MinCount = 2
 * MaxCount = 4
 * 
 * if (CheckRequirements()) {
 *     for (int count = random(MinCount)->random(MaxCount))
 *         EvaluateOnce();
 * }
 *
 * Any non-leaf node in the tree is a success/failure evaluation based on data given. The 
 * leaf nodes evaluate randomly based on probabilities and conditional checks due to status 
 * of game ("max of 4 anti-air", "1/4 chance for this to evaluate as true",  "for each ore, 
 * random 1/2 chance to spawn a mineral, from this table", etc.
 */
[System.Serializable]
public abstract class FLootNode {

    // this is where subclasses start the recursive evaluation process.
    protected abstract void EvaluateOnce(List<GameObject> resultPrefabs, FRandom random);
    protected abstract void EvaluateOnce(FPlayer player, List<FItemType> resultItems, FRandom random);

    // Data
    public int MinCount = 1;      // min number of times to evaluate
    public int MaxCount = 1;      // max number of times to evaluate

    // Pre-evaluated requsite checks for success of branch/leaf
    public List<FLootRequirement> Requirements = new List<FLootRequirement>();
    
    //--------------------------------------------------------
    // AllocateNodeForXmlNode
    //--------------------------------------------------------
    // Since each node can have requirements, and also contain child nodes,
    // we must allocate the various shapes of node first, then fill them out.
    //

    /**
     * Allocates the node type matching the name of the xml node, or null if unknown.
     */
    public static FLootNode AllocateNodeForXmlNode(XmlNode xmlNode) {
        if (xmlNode.Name == "Item")
            return(new FLootNodeItem());
        if (xmlNode.Name == "Empty")
            return(new FLootNodeEmpty());
        if (xmlNode.Name == "And")
            return(new FLootNodeAnd());
        if (xmlNode.Name == "Or")
            return(new FLootNodeOr());
        if (xmlNode.Name == "Include")
            return(new FLootNodeInclude());
        
        return(null);
    }

    /**
     * Step through and evaluate all requirements
     * Returns true if all requirements return true
     */
    public virtual bool CheckRequirements() {
        int r, rc = Requirements.Count;
        for (r = 0; r < rc; ++r) {
            bool b = Requirements[r].Evaluate();
            if (!b)
                return(false);
        }

        return(true);
    }
    
    /**
     * same as EvaluateOnce, except it manages the MinCount and MaxCount and requirement checks
     */
    public virtual void Evaluate(List<GameObject> resultPrefabs, FRandom random) {
        if (!CheckRequirements())
            return;

        int count = random.RangeInt(MinCount, MaxCount);
        for (int i = 0; i < count; ++i) {
            EvaluateOnce(resultPrefabs, random);
        }
    }

    /**
     * Alternate version that casts a resulting ItemType list
     */
    public virtual void Evaluate(FPlayer player, List<FItemType> resultItems, FRandom random) {
        if (!CheckRequirements())
            return;
        
        int count = random.RangeInt(MinCount, MaxCount);
        for (int i = 0; i < count; ++i) {
            EvaluateOnce(player, resultItems, random);
        }
    }

    //--------------------------------------------------------
    // LoadXml
    //--------------------------------------------------------
    // Load/save functionality of XML
    //

    /**
     * Main function for loading a loot node. This method can be overriden in specific functions.
     *
     * Each child element is handed to ParseXmlElement, which handles "Require" elements
     * and, in list nodes, child loot nodes.
     */
    public virtual bool LoadXml(XmlElement root) {

        // Count can specifically be set ("4"), or a range ("0-3")
        // Store as min and max to have a fast case for [N-N]

        // Load basic parameters
        int count;
        if (root.GetAttribute("Count").TryInt(out count)) {
            MinCount = count;
            MaxCount = count;
        }
        else {
            MinCount = root.GetAttrib("MinCount", -1);
            MaxCount = root.GetAttrib("MaxCount", -1); ;
        }

        if (MinCount < 0) {
            if (MaxCount < 0)
                MaxCount = 1;

            MinCount = MaxCount;
        }

        if (MaxCount < 0)
            MaxCount = MinCount;

        if (MaxCount < MinCount) 
            FUtil.Swap<int> (ref MinCount, ref MaxCount);

        // Iterate over all items in loading loot table
        bool success = true;
        foreach (XmlNode n in root.ChildNodes) {
            if (n.NodeType != XmlNodeType.Element)
                continue;

            XmlElement c = n as XmlElement;
            if (c == null)
                continue;

            // any immediate children parse the xml
            if (ParseXmlElement(c))
                continue;
        }

        // do all of our own post load stuff
        if (!PostLoadXml())
            success = false;

        return(success);
    }

    protected virtual bool ParseXmlElement(XmlElement element)
    {
        if (element.Name == "Require")
        {
            FLootRequirement r = FLootRequirement.CreateFromXml(element);
            if (r != null)
                Requirements.Add(r);
            return true;
        }
        return false;
    }

    protected virtual bool PostLoadXml()
    {
        return true;
    }
}

/*************************************************************
 * FLootNodeItem
 *
 * This node just evaluates to a single loot item
 *
 */
[System.Serializable]
public class FLootNodeItem : FLootNode {
    
    // Data
    public FItemType Item;

    // Methods
    public override bool LoadXml(XmlElement root) {
        // Call base class
        base.LoadXml(root);

        // Look up the named item
        string name = root.GetAttribute("Name");
        Item = FApp.ItemTypeManager.GetDefaultType(name);

        if (Item != null) {
            return(true);
        }

        return(false);
    }
 
    protected override void EvaluateOnce(List<GameObject> resultPrefabs, FRandom random) {
    }

    protected override void EvaluateOnce(FPlayer player, List<FItemType> resultItems, FRandom random) {
        resultItems.Add(Item);
    }
}

/*************************************************************
 * FLootNodeEmpty
 *
 * Just represents no spawn behavior. Used by parent nodes for chanced-spawns.
 * 
 */
[System.Serializable]
public class FLootNodeEmpty : FLootNode {
    protected override void EvaluateOnce(List<GameObject> resultPrefabs, FRandom random) {
        resultPrefabs.Add(null);
    }

    protected override void EvaluateOnce(FPlayer player, List<FItemType> resultItems, FRandom random) {
        resultItems.Add(null);
    }
}

/*************************************************************
 * FLootNodeListEntry
 * 
 * Since some node types require extra data on their children
 * (ie "random" nodes which have a weight on each child node),
 * we support a base class for metadata to associate with each
 * child node during iteration.
 */
[System.Serializable]
public class FLootNodeListEntry {
    public FLootNode Node;              // child node

    public virtual bool LoadXml(XmlElement root) {
        return(true);
    }
};

/*************************************************************
 * FLootNodeList
 *
 * Base class for any node that contains a list of child
 * nodes. The class provides support for:
 *  allocating list entry objects for children that need extra data
 *  loading user-provided data on the node list object itself
 */
[System.Serializable]
public abstract class FLootNodeList : FLootNode {
    public List<FLootNodeListEntry> Entries = new List<FLootNodeListEntry>();

    protected override bool ParseXmlElement(XmlElement element)
    {
        if (base.ParseXmlElement(element))
        {
            return true;
        }

        FLootNode child = FLootNode.AllocateNodeForXmlNode(element);
        if (child == null)
        {
            return false;
        }

        bool success = child.LoadXml(element);
        if (success)
        {
            FLootNodeListEntry e = AllocateListEntry();
            e.Node = child;
            success = e.LoadXml(element);
            if (success)
                Entries.Add(e);
        }

        return true;
    }

    protected virtual FLootNodeListEntry AllocateListEntry() {
        return(new FLootNodeListEntry());
    }

    protected override void EvaluateOnce(List<GameObject> resultPrefabs, FRandom random) {
        
    }

    protected override void EvaluateOnce(FPlayer player, List<FItemType> resultItems, FRandom random) {
        
    }
}

/*************************************************************
 * FLootNodeAnd
 *
 * Takes all children and evaluates them successfully.
 * 
 */
[System.Serializable]
public class FLootNodeAnd : FLootNodeList {
    
    public override bool LoadXml(XmlElement root) {
        // its just a plain list node
        base.LoadXml(root);
        return(true);
    }

    protected override void EvaluateOnce(List<GameObject> resultPrefabs, FRandom random) {
        for (int i = 0, ic = Entries.Count; i < ic; ++i) {
            Entries[i].Node.Evaluate(resultPrefabs, random);
        }
    }

    protected override void EvaluateOnce(FPlayer player, List<FItemType> resultItems, FRandom random) {
        for (int i = 0, ic = Entries.Count; i < ic; ++i) {
            Entries[i].Node.Evaluate(player, resultItems, random);
        }
    }
}

/*************************************************************
 * FLootNodeOr
 *
 * Takes random children and evaluates them successfully.
 * 
 */

public class FLootNodeOrWeightByRound {

    public int Round;
    public int Weight;

    public FLootNodeOrWeightByRound(int round, int weight) {
        Round = round;
        Weight = weight;
    }
}

[System.Serializable]
public class FLootNodeListEntryOr : FLootNodeListEntry {
    
    protected List<FLootNodeOrWeightByRound> mWeightsByRound = new List<FLootNodeOrWeightByRound>();

    public FLootNodeListEntryOr() {
    }
    
    public int Weight {
        get {
            if (!FApp.World) {
                return(mWeightsByRound[0].Weight);
            }

            int round = FApp.World.NumberRounds;
            int weight = GetWeightForRound(round);

            return(weight);
        }
    }

    public int GetWeightForRound(int round) {
        
        // Exactly match or under first round
        if (round <= mWeightsByRound[0].Round) {
            return(mWeightsByRound[0].Weight);
        }

        for(int i = 1; i < mWeightsByRound.Count; ++i) {
            if (round <= mWeightsByRound[i].Round) {
                FLootNodeOrWeightByRound last = mWeightsByRound[i-1];
                FLootNodeOrWeightByRound current = mWeightsByRound[i];
                int ret = FUtil.LerpIntRound(last.Weight, current.Weight
                                           , (float)(round - last.Round) / (float)(current.Round - last.Round)
                                            );
                return(ret);
            }
        }

        // At or beyond end of weights
        return(mWeightsByRound[mWeightsByRound.Count-1].Weight);
    }

    public override bool LoadXml(XmlElement root) {
        // get weight
        string weightStr = root.GetAttribute("Weight").Trim();

        // Detect ByRound int
        if (weightStr.StartsWith("ByRound")) {
            weightStr = weightStr.TrimPrefix("ByRound");
            string[] ws = weightStr.Split(',');
            foreach (string w in ws) {
                string[] vals = w.Split('=');
                int r, v;
                if (vals.Length > 1 && vals[0].TryInt(out r) && vals[1].TryInt(out v)) {
                    mWeightsByRound.Add(new FLootNodeOrWeightByRound(r, v));
                }
            }
        }
        else {
            int weight = root.GetAttrib("Weight", 1);
            mWeightsByRound.Add(new FLootNodeOrWeightByRound(int.MaxValue, weight));
        }
        return(true);
    }
}

[System.Serializable]
public class FLootNodeOr : FLootNodeList {

    public override bool LoadXml(XmlElement root) {

        // its a plain list node
        base.LoadXml(root);
        return(true);
    }

    protected override void EvaluateOnce(List<GameObject> resultPrefabs, FRandom random) {

        int totalWeight = ComputeTotalWeight();
        if (totalWeight <= 0)
            return;

        int weight = random.RangeInt(0, totalWeight-1);

        int curWeight = 0;
        for (int i = 0, ic = Entries.Count; i < ic; ++i) {
            FLootNodeListEntryOr e = Entries[i] as FLootNodeListEntryOr;
            if (!e.Node.CheckRequirements())
                continue;

            curWeight += e.Weight;
            if (weight < curWeight) {
                e.Node.Evaluate(resultPrefabs, random);
                return;
            }
        }
    }

    protected override void EvaluateOnce(FPlayer player, List<FItemType> resultItems, FRandom random) {
        
        int totalWeight = ComputeTotalWeight();
        if (totalWeight <= 0)
            return;

        int weight = random.RangeInt(0, totalWeight-1);

        int curWeight = 0;
        for (int i = 0, ic = Entries.Count; i < ic; ++i) {
            FLootNodeListEntryOr e = Entries[i] as FLootNodeListEntryOr;

            if (!e.Node.CheckRequirements())
                continue;

            curWeight += e.Weight;
            if (weight < curWeight) {
                e.Node.Evaluate(player, resultItems, random);
                return;
            }
        }
    }

    protected override FLootNodeListEntry AllocateListEntry() {
        return(new FLootNodeListEntryOr());
    }

    protected int ComputeTotalWeight() {
        int weight = 0;
        for (int i = 0, ic = Entries.Count; i < ic; ++i) {
            FLootNodeListEntryOr e = Entries[i] as FLootNodeListEntryOr;
            if (e.Node.CheckRequirements()) {
	            weight += e.Weight;
            }
        }
        return(weight);
    }
}

/*************************************************************
 * FLootNodeListEntryHeroHealthCompareDescending
 *
 * Sorts hero health list entries by descending health ratio.
 *
 */

public class FLootNodeListEntryHeroHealthCompareDescending : IComparer<FLootNodeListEntry> {

   	public int Compare(FLootNodeListEntry x, FLootNodeListEntry y) {
        FLootNodeListEntryHeroHealth lnx = x as FLootNodeListEntryHeroHealth;
        FLootNodeListEntryHeroHealth lny = y as FLootNodeListEntryHeroHealth;

        if (lnx == null || lny == null) {
            return(0);
        }

   		// We want to return the greater entry first
   		if (lnx.HealthRatio > lny.HealthRatio) {
   			return(-1);
   		}
   		else if (lnx.HealthRatio < lny.HealthRatio) {
   			return(1);
   		}

        return(0);
   	}
}

/*************************************************************
 * FLootNodeInclude
 *
 * Evaluates another loot table, looked up by name.
 * 
 */
[System.Serializable]
public class FLootNodeInclude : FLootNode {

    public string IncludeName = null;

    public override bool LoadXml(XmlElement root) {
        base.LoadXml(root);
        // determine the name of the loot table to include.
        IncludeName = root.GetAttribute("LootTable");
        if (IncludeName == null) {
            return(false);
        }
        return(true);
    }

    protected override void EvaluateOnce(List<GameObject> resultPrefabs, FRandom random) {
        FLootTable lt = FApp.LootTableManager.GetLootTable(IncludeName);
        if (lt == null) {
            return;
        }
        lt.Evaluate(resultPrefabs, random);
    }

    protected override void EvaluateOnce(FPlayer player, List<FItemType> resultItems, FRandom random) {
        FLootTable lt = FApp.LootTableManager.GetLootTable(IncludeName);
        if (lt == null) {
            return;
        }
        lt.Evaluate(player, resultItems, random);
    }
}

/***********************************************************
 * Requirements
 *
 * All player states that resolve to a boolean
 * evaluation. Used in narrowing the scope for a loot spawner.
 * 
 */

[System.Serializable]
public class FLootRequirement {
    public bool Negate;

    public static FLootRequirement CreateFromXml(XmlElement element) {
        // Allocate specialized type
        FLootRequirement r = AllocateRequirementForXmlElement(element);
        if (r == null)
            return(null);

        // Call specific base-class to configure
        bool b = r.LoadXml(element);
        if (!b)
            return(null);

        return(r);
    }

    public static FLootRequirement AllocateRequirementForXmlElement(XmlElement element) {
        // Search for type indicated in Type attribute
        string s = element.GetAttribute("Type");

        if (s == "SpawnCountLessThan")
            return(new FLootRequirementSpawnCount());

        if (s == "SpawnCountGreaterThanOrEqualTo")
            return(new FLootRequirementSpawnCount() {Negate = true});

        if (s == "ActiveCountLessThan")
            return(new FLootRequirementActiveCount());

        if (s == "ActiveCountGreaterThanOrEqualTo")
            return(new FLootRequirementActiveCount() {Negate = true});

        if (s == "CountLessThan")
            return(new FLootRequirementCount());

        if (s == "CountGreaterThanOrEqualTo")
            return(new FLootRequirementCount() {Negate = true});

        if (s == "TrainCountLessThan")
            return(new FLootRequirementTrainCount());

        if (s == "TrainCountGreaterThanOrEqualTo")
            return(new FLootRequirementTrainCount() {Negate = true});

        if (s == "PowerCountLessThan")
            return(new FLootRequirementPowerCount());

        if (s == "PowerCountGreaterThanOrEqualTo")
            return(new FLootRequirementPowerCount() {Negate = true});

        if (s == "KillCountLessThan")
            return(new FLootRequirementKillCount());

        if (s == "KillCountGreaterThanOrEqualTo")
            return(new FLootRequirementKillCount() {Negate = true});

        if (s == "ConsumableCountLessThan")
            return(new FLootRequirementConsumableCount());

        if (s == "ConsumableCountGreaterThanOrEqualTo")
            return(new FLootRequirementConsumableCount() {Negate = true});


        if (s == "RoundNumberLessThan")
            return(new FLootRequirementRoundNumber());

        if (s == "RoundNumberGreaterThanOrEqualTo")
            return(new FLootRequirementRoundNumber() {Negate = true});


        if (s == "ResourceCountLessThan")
            return(new FLootRequirementResourceCount());

        if (s == "ResourceCountGreaterThanOrEqualTo")
            return(new FLootRequirementResourceCount() {Negate = true});

        if (s == "DistanceLessThan")
            return(new FLootRequirementDistance());

        if (s == "DistanceGreaterThanOrEqualTo")
            return(new FLootRequirementDistance() {Negate = true});

        if (s == "AgeLessThan")
            return(new FLootRequirementPlayerAge());

        if (s == "AgeGreaterThanOrEqualTo")
            return(new FLootRequirementPlayerAge() {Negate = true});


        if (s == "ThreatLessThan")
            return(new FLootRequirementThreat());

        if (s == "ThreatGreaterThanOrEqualTo")
            return(new FLootRequirementThreat() {Negate = true});


        if (s == "MobSpawnIntervalLessThan")
            return(new FLootRequirementMobSpawnInterval());

        if (s == "MobSpawnIntervalGreaterThanOrEqualTo")
            return(new FLootRequirementMobSpawnInterval() {Negate = true});

        if (s == "PlayerLevelLessThan")
            return(new FLootRequirementPlayerLevel());

        if (s == "PlayerLevelGreaterThanOrEqualTo")
            return(new FLootRequirementPlayerLevel() {Negate = true});

        if (s == "GameOver")
            return(new FLootRequirementGameOver());

        if (s == "Objective")
            return(new FLootRequirementObjective());

        if (s == "Trigger")
            return(new FLootRequirementTrigger());

        if (s == "UnitUnlocked")
            return(new FLootRequirementUnitUnlocked());

        if (s == "RowItemCountLessThan")
            return(new FLootRequirementRowItemCount());

        if (s == "RowItemCountGreaterThanOrEqualTo")
            return(new FLootRequirementRowItemCount() {Negate = true});

        return(null);
    }

    public virtual bool LoadXml(XmlElement root) {
        return(true);
    }

    // This is the wrapper to support the "not" factor globally
    // in requirements.
    public bool Evaluate() {
        bool b = EvaluateCore();
        if (Negate)
            b = !b;
        return(b);
    }

    // Evaluate and return true if requirement is met
    public virtual bool EvaluateCore() {
        return(true);
    }
}

/////////////////////////////
// FLootRequirementSpawnCount

[System.Serializable]
public class FLootRequirementSpawnCount : FLootRequirement {
    public int Count;
    public string ItemName;

    public override bool LoadXml(XmlElement root) {

        // do the base
        bool b = base.LoadXml(root);
        if (!b)
            return(false);

        Count = root.GetAttrib("Count", Count);
        ItemName = root.GetAttribute("Item");

        return(true);
    }

    public override bool EvaluateCore() {
        if (FApp.World == null)
            return(false);
        int c = FApp.World.GetAbstractItemSpawnCount(ItemName);
        if (c < Count) 
            return(true);
        return(false);
    }
}
