/*
 * Turns XML elements into trigger objects and decides each round whether a trigger may fire. A
 * static table maps element names to parameterless constructors of subclasses; CreateFromXmlNode
 * builds one through that table and then fills it with LoadXml. CanInvoke takes one of two paths:
 * when Require children were loaded it checks state, invoke limit, frequency and those
 * requirements, otherwise CanInvokeOld tests the attribute conditions against FApp.World. Invoke
 * runs that check, optionally records the firing with TrackInvoke and stores the round, which
 * Update later uses to complete an Active trigger once Duration rounds have passed.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using UnityEngine;

public class FTrigger
{
    /// <summary>
    /// None is the only state from which CanInvoke can succeed; TrackInvoke and Update both move a
    /// trigger to Complete, while this class never assigns Active itself.
    /// </summary>
    public enum States
    {
        None,
        Active,
        Complete,
    }

    /// <summary>
    /// Comparison operator that EvaluateCount applies as "current op goal" for every numeric
    /// condition; None makes every such comparison fail.
    /// </summary>
    public enum CountTypes
    {
        None,
        Equal,
        LessThan,
        LessThanEqual,
        GreaterThan,
        GreaterThanEqual,
    }

    /// <summary>
    /// Element name to public parameterless constructor, filled by the static constructor before
    /// any lookup.
    /// </summary>
    protected static Dictionary<string, ConstructorInfo> mTriggerConstructors;

    public int ID { get; set; }
    public string Name { get; set; }
    public int InvokeLimit { get; set; }
    public int InvokeCount { get; set; }
    /// <summary>
    /// Minimum rounds between tracked invocations, e.g. NumberRounds 3, LastInvokeRound 2 and
    /// InvokeFrequency 2 give a delta of 1, which blocks the trigger.
    /// </summary>
    public int InvokeFrequency { get; set; }
    public int LastInvokeRound { get; set; }
    public States State { get; set; }
    public bool Active { get { return State == States.Active; } }
    public bool Complete { get { return State == States.Complete; } }
    public bool Exclusive { get; set; }
    public int MinimumRound { get; set; }
    public int MaximumRound { get; set; }
    public int MinimumAge { get; set; }
    public int MaximumAge { get; set; }
    public string Target1 { get; set; }
    public int Target1Hitpoints { get; set; }
    public string Target2 { get; set; }
    public float InvokeRange { get; set; }
    public string ItemDead { get; set; }
    public string ItemAlive { get; set; }
    public int TeamMemberCount { get; set; }
    public string ItemType { get; set; }
    public int ItemTypeCount { get; set; }
    public int ItemTypeKillCount { get; set; }
    public int ItemTypeSpawnCount { get; set; }
    public int ItemTypeTrainCount { get; set; }
    public string Resource { get; set; }
    public int ResourceCount { get; set; }
    public CountTypes CountType { get; set; }
    public string BoostActive { get; set; }
    public bool RequirePower { get; set; }
    public int ChieftainPowerCount { get; set; }
    public int TurnsSincePower { get; set; }
    public string ObjectiveComplete { get; set; }
    public string ObjectiveIncomplete { get; set; }
    public int Duration { get; set; }

    /// <summary>
    /// Round of the last successful Invoke, -1 until then; unlike LastInvokeRound it is set even
    /// when tracking is off, and Update ignores Duration while it is negative.
    /// </summary>
    protected int mInvokeRound = -1;
    protected List<FItem> mTempItems = new List<FItem>();
    /// <summary>
    /// Built from Require children; when non-empty, CanInvoke uses these instead of the attribute
    /// conditions in CanInvokeOld.
    /// </summary>
    protected List<FLootRequirement> mRequirements = new List<FLootRequirement>();

    /// <summary>
    /// Returns null for an element name with no registered constructor; the new object has default
    /// property values until LoadXml runs.
    /// </summary>
    public static FTrigger AllocateForXmlNode(XmlElement root)
    {
        string nodeName = root.Name;
        if (nodeName == null)
        {
            return null;
        }

        ConstructorInfo ci;
        if (!mTriggerConstructors.TryGetValue(nodeName, out ci))
        {
            return null;
        }

        // The cast yields null if the registered type does not derive from FTrigger.
        FTrigger element = ci.Invoke(null) as FTrigger;
        return element;
    }

    /// <summary>
    /// Types without a public parameterless constructor are skipped silently; registering the same
    /// name twice makes Dictionary.Add throw.
    /// </summary>
    public static void AddConstructorInfo(string name, System.Type type)
    {
        ConstructorInfo ci = type.GetConstructor(new System.Type[0]);
        if (ci == null)
        {
            return;
        }

        mTriggerConstructors.Add(name, ci);
    }

    /// <summary>
    /// Runs before the first use of any static member, so the constructor table is complete before
    /// AllocateForXmlNode reads it.
    /// </summary>
    static FTrigger()
    {
        mTriggerConstructors = new Dictionary<string, ConstructorInfo>();

        AddConstructorInfo("Popup", typeof(FTriggerPopup));
        AddConstructorInfo("TeachMovement", typeof(FTriggerTeachMovement));
        AddConstructorInfo("TeachTrain", typeof(FTriggerTeachTrain));
        AddConstructorInfo("TeachTapTap", typeof(FTriggerTeachTapTap));
        AddConstructorInfo("TeachPower", typeof(FTriggerTeachPower));
        AddConstructorInfo("TeachMatching", typeof(FTriggerTeachMatching));
        AddConstructorInfo("ResourceGrant", typeof(FTriggerResourceGrant));
        AddConstructorInfo("HintMatch", typeof(FTriggerHintMatch));
        AddConstructorInfo("Tip", typeof(FTriggerTip));
        AddConstructorInfo("TeachWildcard", typeof(FTriggerTeachWildcard));
        AddConstructorInfo("ForceSelectionItem", typeof(FTriggerForceSelectionItem));
        AddConstructorInfo("MinimumMatchCount", typeof(FTriggerMinimumMatchCount));
        AddConstructorInfo("TeachPanel", typeof(FTriggerTeachPanel));
        AddConstructorInfo("TeachPanelOff", typeof(FTriggerTeachPanelOff));
    }

    /// <summary>
    /// Returns null both for an unknown element and for a LoadXml failure, discarding the partly
    /// loaded object.
    /// </summary>
    public static FTrigger CreateFromXmlNode(XmlElement root, int newID)
    {
        FTrigger element = AllocateForXmlNode(root);
        if (element == null)
        {
            return null;
        }

        bool success = element.LoadXml(root, newID);
        if (!success)
        {
            return null;
        }

        return element;
    }

    /// <summary>
    /// Stops at the first requirement that fails; an empty list returns true.
    /// </summary>
    public bool CheckRequirements()
    {
        for (int x = mRequirements.Count, i = 0; i < x; i++)
        {
            bool met = mRequirements[i].Evaluate();

            if (!met)
            {
                return false;
            }
        }

        return true;
    }

    public virtual bool CanInvoke()
    {
        if (mRequirements.Count > 0)
        {
            // Only state, limit and frequency are gated on this path; round, age, item, resource
            // and target attributes are not consulted.
            if (State != States.None || InvokeCount >= InvokeLimit || FApp.World.NumberRounds - LastInvokeRound < InvokeFrequency)
            {
                return false;
            }

            return CheckRequirements();
        }

        return CanInvokeOld();
    }

    /// <summary>
    /// Each condition is checked in order and the first failure returns false. Numeric conditions
    /// are skipped while their value is negative (the LoadXml default is -1), and string conditions
    /// run only when FUtil.Valid accepts the name.
    /// </summary>
    public bool CanInvokeOld()
    {
        if (State != States.None)
        {
            return false;
        }

        if (InvokeCount >= InvokeLimit)
        {
            return false;
        }

        // Bounds are inclusive: MinimumRound 3 fails at round 2 but passes at round 3.
        if (MinimumRound >= 0 && MinimumRound > FApp.World.NumberRounds)
        {
            return false;
        }

        if (MaximumRound >= 0 && MaximumRound < FApp.World.NumberRounds)
        {
            return false;
        }

        if (MinimumAge >= 0 && MinimumAge > FApp.World.ControlPlayer.Age)
        {
            return false;
        }

        if (MaximumAge >= 0 && MaximumAge < FApp.World.ControlPlayer.Age)
        {
            return false;
        }

        // With the default GreaterThanEqual and TeamMemberCount 2, a team of one member fails.
        if (TeamMemberCount >= 0 && !EvaluateCount(FApp.World.ControlPlayer.TeamMembers.Count, TeamMemberCount))
        {
            return false;
        }

        // The four item counts below share one ItemType and one CountType, and each is checked
        // independently.
        if (ItemTypeCount >= 0 && FUtil.Valid(ItemType))
        {
            int count = FApp.World.GetAbstractItemActiveCount(ItemType);
            if (!EvaluateCount(count, ItemTypeCount))
            {
                return false;
            }
        }

        if (ItemTypeKillCount >= 0 && FUtil.Valid(ItemType))
        {
            int count = FApp.World.GetAbstractItemKillCount(ItemType);
            if (!EvaluateCount(count, ItemTypeKillCount))
            {
                return false;
            }
        }

        if (ItemTypeSpawnCount >= 0 && FUtil.Valid(ItemType))
        {
            int count = FApp.World.GetAbstractItemSpawnCount(ItemType);
            if (!EvaluateCount(count, ItemTypeSpawnCount))
            {
                return false;
            }
        }

        if (ItemTypeTrainCount >= 0 && FUtil.Valid(ItemType))
        {
            int count = FApp.World.GetAbstractItemTrainCount(ItemType);
            if (!EvaluateCount(count, ItemTypeTrainCount))
            {
                return false;
            }
        }

        if (ResourceCount >= 0 && FUtil.Valid(Resource))
        {
            int count = FApp.World.ControlPlayer.GetResourceAmount(Resource);
            if (!EvaluateCount(count, ResourceCount))
            {
                return false;
            }
        }

        if (RequirePower)
        {
            int power = FApp.World.ControlPlayer.GetResourceAmount("Power");
            if (power <= 0)
            {
                return false;
            }
        }

        // This check ignores CountType: 0 means no Chieftain may have power, a positive value is a
        // minimum, e.g. 2 fails when the count is 1.
        if (ChieftainPowerCount > -1)
        {
            int count = FApp.World.GetAbstractItemPowerCount("Chieftain");
            if (ChieftainPowerCount == 0 && count > 0)
            {
                return false;
            }

            if (ChieftainPowerCount > 0 && count < ChieftainPowerCount)
            {
                return false;
            }
        }

        // Only values above zero enable this check, so 0 disables it here, whereas 0 is a real
        // goal for the other counts.
        if (TurnsSincePower > 0)
        {
            int count = FApp.World.ControlPlayer.TurnsSincePower;
            if (!EvaluateCount(count, TurnsSincePower))
            {
                return false;
            }
        }
        
        // Uses the float overload with the same CountType, so the default GreaterThanEqual
        // requires the items to be at least InvokeRange apart, and LessThan requires them closer;
        // a missing item fails.
        if (FUtil.Valid(Target1) && FUtil.Valid(Target2) && InvokeRange > 0)
        {
            FItem target1 = FApp.World.GetItemByTriggerName(Target1);
            FItem target2 = FApp.World.GetItemByTriggerName(Target2);
            if (target1 == null || target2 == null)
            {
                return false;
            }

            float dist = target1.DistanceToItemFloat(target2);
            if (!EvaluateCount(dist, InvokeRange))
            {
                return false;
            }
        }

        // With CountType Equal and Target1Hitpoints 0, the target must have exactly zero
        // hitpoints; a missing target fails.
        if (FUtil.Valid(Target1) && Target1Hitpoints >= 0)
        {
            FItem target1 = FApp.World.GetItemByTriggerName(Target1);
            if (target1 == null)
            {
                return false;
            }

            if (!EvaluateCount(target1.Hitpoints, Target1Hitpoints))
            {
                return false;
            }
        }

        // LastInvokeRound is 0 until the first tracked invoke, so delta is then NumberRounds
        // itself.
        int delta = FApp.World.NumberRounds - LastInvokeRound;
        if (delta < InvokeFrequency)
        {
            return false;
        }

        // Passes when no item carries that trigger name.
        if (FUtil.Valid(ItemDead))
        {
            FItem item = FApp.World.GetItemByTriggerName(ItemDead);
            if (item != null)
            {
                return false;
            }
        }

        if (FUtil.Valid(ItemAlive))
        {
            FItem item = FApp.World.GetItemByTriggerName(ItemAlive);
            if (item == null)
            {
                return false;
            }
        }

        if (FUtil.Valid(BoostActive) && !FApp.ResourceManager.IsBoosted(BoostActive))
        {
            return false;
        }

        if (FUtil.Valid(ObjectiveComplete))
        {
            FObjective objective = FApp.World.GetObjective(ObjectiveComplete);
            if (objective == null)
            {
                return false;
            }

            if (!objective.Completed)
            {
                return false;
            }
        }

        // A missing objective passes here, whereas ObjectiveComplete fails when the objective is
        // missing.
        if (FUtil.Valid(ObjectiveIncomplete))
        {
            FObjective objective = FApp.World.GetObjective(ObjectiveIncomplete);
            if (objective != null && objective.Completed)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Maps CountType to a comparison of current against goal; any other CountType, including None,
    /// returns false.
    /// </summary>
    protected bool EvaluateCount(int current, int goal)
    {
        switch (CountType)
        {
            case CountTypes.Equal: return (current == goal);
            case CountTypes.LessThan: return (current < goal);
            case CountTypes.LessThanEqual: return (current <= goal);
            case CountTypes.GreaterThan: return (current > goal);
            case CountTypes.GreaterThanEqual: return (current >= goal);
        }
        return false;
    }

    /// <summary>
    /// Same mapping for floats; Equal compares exactly, with no tolerance.
    /// </summary>
    protected bool EvaluateCount(float current, float goal)
    {
        switch (CountType)
        {
            case CountTypes.Equal: return (current == goal);
            case CountTypes.LessThan: return (current < goal);
            case CountTypes.LessThanEqual: return (current <= goal);
            case CountTypes.GreaterThan: return (current > goal);
            case CountTypes.GreaterThanEqual: return (current >= goal);
        }
        return false;
    }

    /// <summary>
    /// With track false, InvokeCount and LastInvokeRound stay unchanged, so the limit and frequency
    /// do not advance, but mInvokeRound is still set and starts the Duration countdown.
    /// </summary>
    public virtual bool Invoke(bool track)
    {
        if (!CanInvoke())
        {
            return false;
        }

        if (track)
        {
            TrackInvoke();
        }

        mInvokeRound = FApp.World.NumberRounds;

        return true;
    }

    /// <summary>
    /// Behaves like Invoke(true).
    /// </summary>
    public virtual bool Invoke()
    {
        if (!CanInvoke())
        {
            return false;
        }

        TrackInvoke();

        mInvokeRound = FApp.World.NumberRounds;

        return true;
    }

    /// <summary>
    /// Does not re-check CanInvoke. With InvokeLimit 1 the first tracked invoke sets InvokeCount to
    /// 1 and state Complete, after which CanInvoke fails on state.
    /// </summary>
    public virtual void TrackInvoke()
    {
        LastInvokeRound = FApp.World.NumberRounds;
        InvokeCount++;

        if (InvokeCount >= InvokeLimit)
        {
            State = States.Complete;
        }
    }

    /// <summary>
    /// Assigns every property from attributes with defaults, then appends Require children. Returns
    /// false only for an unrecognised CountType, and all other fields are still filled in that
    /// case.
    /// </summary>
    public virtual bool LoadXml(XmlElement root, int newID)
    {
        bool success = true;

        ID = newID;

        Name = root.GetAttrib("Name", string.Empty);
        if (!FUtil.Valid(Name))
        {
            // For example ID 7 with no Name attribute gives "Trigger7".
            Name = "Trigger" + ID;
        }

        InvokeLimit = root.GetAttrib("InvokeLimit", 1);
        // A preset InvokeCount at or above InvokeLimit means the trigger can never fire.
        InvokeCount = root.GetAttrib("InvokeCount", 0);
        InvokeFrequency = root.GetAttrib("InvokeFrequency", 1);
        LastInvokeRound = 0;
        Exclusive = root.GetAttrib("Exclusive", false);
        MinimumRound = root.GetAttrib("MinimumRound", -1); // -1 = no min round
        MaximumRound = root.GetAttrib("MaximumRound", -1);
        MinimumAge = root.GetAttrib("MinimumAge", -1);
        MaximumAge = root.GetAttrib("MaximumAge", -1);

        State = States.None;

        Target1 = root.GetAttrib("Target1", string.Empty);
        Target1Hitpoints = root.GetAttrib("Target1Hitpoints", -1);
        Target2 = root.GetAttrib("Target2", string.Empty);
        InvokeRange = root.GetAttrib("InvokeRange", 0f);

        ItemDead = root.GetAttrib("ItemDead", string.Empty);
        ItemAlive = root.GetAttrib("ItemAlive", string.Empty);

        TeamMemberCount = root.GetAttrib("TeamMemberCount", -1);

        ItemType = root.GetAttrib("ItemType", string.Empty);
        ItemTypeCount = root.GetAttrib("ItemTypeCount", -1);
        ItemTypeKillCount = root.GetAttrib("ItemTypeKillCount", -1);
        ItemTypeSpawnCount = root.GetAttrib("ItemTypeSpawnCount", -1);
        ItemTypeTrainCount = root.GetAttrib("ItemTypeTrainCount", -1);

        Resource = root.GetAttrib("Resource", string.Empty);
        ResourceCount = root.GetAttrib("ResourceCount", -1);

        BoostActive = root.GetAttrib("BoostActive", string.Empty);

        RequirePower = root.GetAttrib("RequirePower", false);
        ChieftainPowerCount = root.GetAttrib("ChieftainPowerCount", -1);
        TurnsSincePower = root.GetAttrib("TurnsSincePower", -1);
        ObjectiveComplete = root.GetAttrib("ObjectiveComplete", string.Empty);
        ObjectiveIncomplete = root.GetAttrib("ObjectiveIncomplete", string.Empty);
        Duration = root.GetAttrib("Duration", -1); // -1 = lasts forever

        string countType = root.GetAttrib("CountType", string.Empty);
        if (FUtil.Valid(countType))
        {
            // Enum.IsDefined with a string matches member names case-sensitively, so "equal" is
            // rejected and makes LoadXml fail.
            if (System.Enum.IsDefined(typeof(CountTypes), countType))
            {
                CountType = (CountTypes)System.Enum.Parse(typeof(CountTypes), countType);
            }
            else
            {
                CountType = CountTypes.None;
                success = false;
            }
        }
        else
        {
            // With no attribute, the count attributes act as minimums.
            CountType = CountTypes.GreaterThanEqual;
        }

        // Only element children named Require are used; a requirement that CreateFromXml cannot
        // build is skipped without failing the load.
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement element = child as XmlElement;
            if (element == null)
            {
                continue;
            }

            if (child.Name == "Require")
            {
                FLootRequirement r = FLootRequirement.CreateFromXml(element);
                if (r != null)
                {
                    mRequirements.Add(r);
                }
            }
        }

        return success;
    }

    /// <summary>
    /// Only an Active trigger can expire. Duration -1 never expires; with mInvokeRound 4 and
    /// Duration 3 the trigger completes at round 7, and Duration 0 completes it on the first Update
    /// after the invoke.
    /// </summary>
    public virtual void Update()
    {
        if (!Active)
        {
            return;
        }

        if (Duration > -1 && mInvokeRound >= 0)
        {
            int roundDelta = FApp.World.NumberRounds - mInvokeRound;

            if (roundDelta >= Duration)
            {
                State = States.Complete;
            }
        }
    }
}
