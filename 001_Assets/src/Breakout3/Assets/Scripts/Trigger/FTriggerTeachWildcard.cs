/*
 * Triggers that drive the game page's teaching UI: one starts the wildcard lesson, one shows the
 * teach panel with localized text, and one turns the panel off. Each Invoke returns false without
 * acting when base.Invoke(false) fails, and calls TrackInvoke only after its effect has been
 * applied.
 */
using System.Xml;

public class FTriggerTeachWildcard : FTrigger
{
    public override bool CanInvoke()
    {
        // Refuses to fire once the player has been taught or while the lesson runs, so the lesson
        // never restarts on top of itself.
        if (FApp.PlayerData.TaughtWildcard || FApp.HUD.PageGame.TeachingWildcard)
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

        FApp.HUD.PageGame.TriggerTeachWildcard();
        TrackInvoke();
        return true;
    }
}

public class FTriggerTeachPanel : FTrigger
{
    public string Text { get; set; }

    public override bool LoadXml(XmlElement root, int newID)
    {
        if (!base.LoadXml(root, newID))
        {
            return false;
        }

        Text = root.GetAttrib("Text", string.Empty);
        return true;
    }

    public override bool Invoke()
    {
        if (!base.Invoke(false))
        {
            return false;
        }

        FApp.World.TeachPanelOn = true;
        FApp.HUD.PageGame.EnableTeachPanel(true);
        // Text is a string key. GetString(key, false) gives null for a missing key, so the panel
        // gets null rather than the key.
        FApp.HUD.PageGame.SetTeachPanelText(FLoc.GetString(Text, false));
        TrackInvoke();
        return true;
    }
}

public class FTriggerTeachPanelOff : FTrigger
{
    public override bool Invoke()
    {
        if (!base.Invoke(false))
        {
            return false;
        }

        FApp.World.TurnOffTeachPanel();
        TrackInvoke();
        return true;
    }
}
