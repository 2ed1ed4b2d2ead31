/*
 * More level-script triggers. LoadXml reads each trigger's settings from its XML element after the
 * base load, and Invoke applies them to the world, the player or the game page. They show or hide
 * a tip, grant a resource, set the minimum match count and limit which item may be selected.
 */
using System.Xml;

public class FTriggerTip : FTrigger
{
    public string Tip { get; set; }
    public bool On { get; set; }

    public override bool LoadXml(XmlElement root, int newID)
    {
        if (!base.LoadXml(root, newID))
        {
            return false;
        }

        Tip = root.GetAttrib("Tip", string.Empty);
        // With no On attribute, true is passed to ActivateTip.
        On = root.GetAttrib("On", true);
        return true;
    }

    public override bool Invoke()
    {
        if (!base.Invoke(false))
        {
            return false;
        }

        FApp.World.ActivateTip(Tip, On);
        TrackInvoke();
        return true;
    }
}

public class FTriggerResourceGrant : FTrigger
{
    public int Amount { get; set; }

    public override bool LoadXml(XmlElement root, int newID)
    {
        if (!base.LoadXml(root, newID))
        {
            return false;
        }

        // Amount defaults to 0 and is passed unchanged to AdjustResourceAmount, so a negative
        // amount is handed on as it is.
        Amount = root.GetAttrib("Amount", 0);
        // Loading fails unless the inherited Resource is valid, so a grant without a resource is
        // turned away at load time, not when it fires.
        return FUtil.Valid(Resource);
    }

    public override bool Invoke()
    {
        if (!base.Invoke(false))
        {
            return false;
        }

        FApp.World.ControlPlayer.AdjustResourceAmount(Resource, Amount);
        // Sets the game page's UpdateResources flag so the page can take up the changed amount.
        FApp.HUD.PageGame.UpdateResources = true;
        TrackInvoke();
        return true;
    }
}

public class FTriggerMinimumMatchCount : FTrigger
{
    public int Count { get; set; }

    public override bool LoadXml(XmlElement root, int newID)
    {
        if (!base.LoadXml(root, newID))
        {
            return false;
        }

        // Defaults to 3 when the element has no Count.
        Count = root.GetAttrib("Count", 3);
        return true;
    }

    public override bool Invoke()
    {
        if (!base.Invoke(false))
        {
            return false;
        }

        // Overwrites the world's value; this trigger never puts the earlier count back.
        FApp.World.MinimumMatchCount = Count;
        TrackInvoke();
        return true;
    }
}

public class FTriggerForceSelectionItem : FTrigger
{
    public override bool Invoke()
    {
        if (!base.Invoke(false))
        {
            return false;
        }

        // Only the item named by Target1 may be selected (empty frees the selection)
        FApp.World.ForcedSelectionItem = Target1;
        TrackInvoke();
        return true;
    }
}
