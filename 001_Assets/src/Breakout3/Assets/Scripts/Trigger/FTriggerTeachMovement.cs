/*
 * Small triggers that each switch one teaching or hint mode on the world, reading an On attribute
 * that defaults to true plus any targets from the XML. Each Invoke runs the base invoke with
 * false, copies its settings onto FApp.World, records the invoke with TrackInvoke and reports
 * success. None of them sets State itself, so which list the manager files one in afterwards
 * depends on the base class.
 */
using System.Xml;

using UnityEngine;

public class FTriggerTeachMovement : FTrigger
{
    public bool On { get; set; }

    public override bool LoadXml(XmlElement root, int newID)
    {
        if (!base.LoadXml(root, newID))
        {
            return false;
        }

        On = root.GetAttrib("On", true);
        return true;
    }

    public override bool Invoke()
    {
        if (!base.Invoke(false))
        {
            return false;
        }

        // Target1 and Target2 come from the base trigger, so movement and power lessons reuse the
        // shared target fields.
        FApp.World.TeachMovement = On;
        FApp.World.TeachMovementTarget1 = Target1;
        FApp.World.TeachMovementTarget2 = Target2;
        TrackInvoke();
        return true;
    }
}

public class FTriggerTeachTrain : FTrigger
{
    public bool On { get; set; }
    public int Index { get; set; }
    public bool FindMob { get; set; }

    public override bool LoadXml(XmlElement root, int newID)
    {
        if (!base.LoadXml(root, newID))
        {
            return false;
        }

        On = root.GetAttrib("On", true);
        // Index defaults to 0 and FindMob to false when the attributes are absent.
        Index = root.GetAttrib("Index", 0);
        FindMob = root.GetAttrib("FindMob", false);
        return true;
    }

    public override bool Invoke()
    {
        if (!base.Invoke(false))
        {
            return false;
        }

        FApp.World.TeachTrain = On;
        FApp.World.TeachTrainIndex = Index;
        FApp.World.TeachTrainFindMob = FindMob;
        TrackInvoke();
        return true;
    }
}

public class FTriggerTeachTapTap : FTrigger
{
    public bool On { get; set; }
    public string TapTarget1 { get; set; }
    public string TapTarget2 { get; set; }

    public override bool LoadXml(XmlElement root, int newID)
    {
        if (!base.LoadXml(root, newID))
        {
            return false;
        }

        On = root.GetAttrib("On", true);
        // Tap targets are read as their own strings here instead of using the base Target1 and
        // Target2.
        TapTarget1 = root.GetAttrib("TapTarget1", string.Empty);
        TapTarget2 = root.GetAttrib("TapTarget2", string.Empty);
        return true;
    }

    public override bool Invoke()
    {
        if (!base.Invoke(false))
        {
            return false;
        }

        FApp.World.TeachTapTap = On;
        FApp.World.TeachTapTapTarget1 = TapTarget1;
        FApp.World.TeachTapTapTarget2 = TapTarget2;
        TrackInvoke();
        return true;
    }
}

public class FTriggerTeachPower : FTrigger
{
    public bool On { get; set; }

    public override bool LoadXml(XmlElement root, int newID)
    {
        if (!base.LoadXml(root, newID))
        {
            return false;
        }

        On = root.GetAttrib("On", true);
        return true;
    }

    public override bool CanInvoke()
    {
        // A trigger that turns power teaching off can only fire while power teaching is on. A
        // turning-on trigger is never held back here.
        if (!On && !FApp.World.TeachPower)
        {
            return false;
        }
        return base.CanInvoke();
    }

    public override bool Invoke()
    {
        if (!base.Invoke(false))
        {
            return false;
        }

        FApp.World.TeachPower = On;
        FApp.World.TeachPowerTarget1 = Target1;
        FApp.World.TeachPowerTarget2 = Target2;

        // Turning power teaching off also clears every selection in the world.
        if (!On)
        {
            FApp.World.ClearAllSelection();
        }
        TrackInvoke();
        return true;
    }
}

public class FTriggerTeachMatching : FTrigger
{
    public bool On { get; set; }

    public override bool LoadXml(XmlElement root, int newID)
    {
        if (!base.LoadXml(root, newID))
        {
            return false;
        }

        On = root.GetAttrib("On", true);
        return true;
    }

    public override bool Invoke()
    {
        if (!base.Invoke(false))
        {
            return false;
        }

        // Only the flag is set, because matching lessons take no targets.
        FApp.World.TeachMatching = On;
        TrackInvoke();
        return true;
    }
}

public class FTriggerHintMatch : FTrigger
{
    public bool On { get; set; }

    public override bool LoadXml(XmlElement root, int newID)
    {
        if (!base.LoadXml(root, newID))
        {
            return false;
        }

        On = root.GetAttrib("On", true);
        return true;
    }

    public override bool Invoke()
    {
        if (!base.Invoke(false))
        {
            return false;
        }

        // Sets the world's match hint flag, which is separate from the TeachMatching lesson flag.
        FApp.World.HintMatching = On;
        TrackInvoke();
        return true;
    }
}
