/*
 * Loads consumable and booster prototypes from one XML asset and builds playable consumables from
 * them. LoadXml reads each child element into an FConsumableProto and files it, by its Booster
 * flag, into the regular or the booster set, each held as a list for ordered walks and a
 * name-keyed dictionary for lookups. Name and ID lookups search the regular set first, then the
 * boosters, and both Create methods start from the name lookup. The stats methods copy each
 * prototype's usage counters into a report dictionary.
 */
using System.Collections.Generic;
using System.Xml;

public class FConsumableManager
{
    public FConsumableManager()
    {
    }

    /// <summary>
    /// Null until a LoadXml call runs; the count properties read .Count and so throw before then.
    /// </summary>
    public List<FConsumableProto> ConsumableProtos
    {
        get { return mConsumableProtos; }
    }

    public int NumberConsumableProtos
    {
        get { return mConsumableProtos.Count; }
    }


    public List<FConsumableProto> BoosterProtos
    {
        get { return mBoosterProtos; }
    }

    public int NumberBoosterProtos
    {
        get { return mBoosterProtos.Count; }
    }


    /// <summary>
    /// The load result isn't checked: if the asset gives no root, the manager still comes back with
    /// its collections null.
    /// </summary>
    public static FConsumableManager CreateFromXmlFile(string filename)
    {
        FConsumableManager manager = new FConsumableManager();
        manager.LoadXml(filename);

        return manager;
    }

    public bool LoadXml(string filename)
    {
        mFilename = filename;
        XmlElement root = FUtil.LoadXmlAsset(filename);

        if(root == null)
            return false;

        if(!LoadXml(root))
            return false;

        return true;
    }

    public bool LoadXml(XmlElement root)
    {
        // Every call builds fresh collections and restarts IDs at 0, so a reload drops earlier
        // prototypes rather than merging.
        mConsumableProtos = new List<FConsumableProto>();
        mConsumableProtosDictionary = new Dictionary<string, FConsumableProto>();
        mBoosterProtos = new List<FConsumableProto>();
        mBoosterProtosDictionary = new Dictionary<string, FConsumableProto>();

        mNextID = 0;
        bool success = true;

        foreach(XmlNode child in root.ChildNodes)
        {
            if(child.NodeType != XmlNodeType.Element)
                continue;

            FConsumableProto proto = new FConsumableProto();

            if(proto == null)
                continue;

            // IDs come from one counter shared by both sets and advance only on a successful load.
            // Example: A loads as a consumable, B fails, C loads as a booster, giving A=0 and C=1.
            proto.ID = mNextID;

            bool loaded = proto.LoadXml(child as XmlElement);
            if(loaded)
            {
                // Dictionary.Add throws on a second prototype with the same Name in the same set.
                // The same name in both sets is accepted, but the name lookup then returns the
                // regular one.
                if(proto.Booster)
                {
                    mBoosterProtos.Add(proto);
                    mBoosterProtosDictionary.Add(proto.Name, proto);
                }
                else
                {
                    mConsumableProtos.Add(proto);
                    mConsumableProtosDictionary.Add(proto.Name, proto);
                }

                ++mNextID;
            }
            else
                success = false;
        }

        // False if any element failed, though every element that did load is kept.
        return success;
    }

    public FConsumableProto GetConsumableProto(string name)
    {
        if(name == null)
            return null;

        FConsumableProto proto;
        if(mConsumableProtosDictionary.TryGetValue(name, out proto))
            return proto;

        if(mBoosterProtosDictionary.TryGetValue(name, out proto))
            return proto;

        return null;
    }

    public FConsumableProto GetConsumableProto(int id)
    {
        for(int i = 0; i < mConsumableProtos.Count; ++i)
        {
            if(mConsumableProtos[i].ID == id)
                return mConsumableProtos[i];
        }

        for(int i = 0; i < mBoosterProtos.Count; ++i)
        {
            if(mBoosterProtos[i].ID == id)
                return mBoosterProtos[i];
        }

        return null;
    }

    public FConsumable CreateConsumable(string name)
    {
        FConsumableProto proto = GetConsumableProto(name);
        if(proto == null)
            return null;

        FConsumable consumable = null;

        // The class is chosen by the requested name, not by a field of the prototype, so a loaded
        // prototype named anything but these five yields null. Each instance gets id -1.
        switch(name)
        {
        case "Heal":
            consumable = new FConsumableHeal();
            break;

        case "Power":
            consumable = new FConsumablePower();
            break;

        case "Meteor":
            consumable = new FConsumableMeteor();
            break;

        case "Wildcard":
            consumable = new FConsumableWildcard();
            break;

        case "CollectAll":
            consumable = new FConsumableCollectAll();
            break;
        }

        if(consumable == null)
            return null;

        consumable.Initialize(proto, -1);

        return consumable;
    }

    public FConsumable CreateBooster(string name)
    {
        // Uses the same lookup as consumables, so any known name, booster or not, gets an
        // FConsumableBoost.
        FConsumableProto proto = GetConsumableProto(name);
        if(proto == null)
            return null;

        FConsumable consumable = new FConsumableBoost();
        if(consumable == null)
            return null;

        consumable.Initialize(proto, -1);

        return consumable;
    }

    /// <summary>
    /// Writes session totals under each counter's own name plus current inventory under a prefixed
    /// key. Example: a regular Heal adds consumable_Heal, consumable_Heal_paid and
    /// consumable_Heal_inv; boosters use boost_. Existing keys are overwritten.
    /// </summary>
    public void AddSessionStats(Dictionary<string, object> info)
    {
        for(int i = 0; i < mConsumableProtos.Count; ++i)
        {
            FStatItemCounterInt stat = mConsumableProtos[i].UseStat;
            info[stat.Name] = stat.SessionTotal;
            stat = mConsumableProtos[i].UsePaidStat;
            info[stat.Name] = stat.SessionTotal;

            string protoName = mConsumableProtos[i].Name;
            info["consumable_" + protoName + "_inv"] = FApp.PlayerData.GetConsumableAmount(protoName);
        }

        for(int i = 0; i < mBoosterProtos.Count; ++i)
        {
            FStatItemCounterInt stat = mBoosterProtos[i].UseStat;
            info[stat.Name] = stat.SessionTotal;
            stat = mBoosterProtos[i].UsePaidStat;
            info[stat.Name] = stat.SessionTotal;

            string protoName = mBoosterProtos[i].Name;
            info["boost_" + protoName + "_inv"] = FApp.PlayerData.GetConsumableAmount(protoName);
        }
    }

    /// <summary>
    /// Same counters as AddSessionStats but their Current values, with no inventory entries.
    /// </summary>
    public void AddLevelStats(Dictionary<string, object> info)
    {
        for(int i = 0; i < mConsumableProtos.Count; ++i)
        {
            FStatItemCounterInt stat = mConsumableProtos[i].UseStat;
            info[stat.Name] = stat.Current;
            stat = mConsumableProtos[i].UsePaidStat;
            info[stat.Name] = stat.Current;
        }

        for(int i = 0; i < mBoosterProtos.Count; ++i)
        {
            FStatItemCounterInt stat = mBoosterProtos[i].UseStat;
            info[stat.Name] = stat.Current;
            stat = mBoosterProtos[i].UsePaidStat;
            info[stat.Name] = stat.Current;
        }
    }

    protected List<FConsumableProto> mConsumableProtos;
    protected List<FConsumableProto> mBoosterProtos;
    protected Dictionary<string, FConsumableProto> mConsumableProtosDictionary;
    protected Dictionary<string, FConsumableProto> mBoosterProtosDictionary;
    protected int mNextID;
    protected string mFilename;
} // FConsumableManager
