/*
 * A trigger that shows a popup on the game page, or on the objectives page when TopPage is
 * Objectives. The popup points at a named world item, a named HUD node, or the first map item of a
 * given type. CanInvoke holds it back while an intro is pending or playing, while its page is not
 * on top, and for the wildcard conditions. Invoke builds the popup and sets the state to Active.
 * Exclusive popups stay up until their button fires ButtonCallback, which decides whether the
 * trigger is finished.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FTriggerPopup : FTrigger
{
    public string PopupTargetItem { get; set; }
    public string PopupTargetItemType { get; set; }
    public string PopupTargetNode { get; set; }
    public string Title { get; set; }
    public string Details { get; set; }
    public string TopPage { get; set; }
    public bool ForceBottom { get; set; }
    public bool UsePointer { get; set; }
    public bool WaitForTransitionIn { get; set; }
    public bool RequiresWildcardActive { get; set; }
    /// <summary>
    /// A positive value is a delay counted down only after the wildcard has been taught. The
    /// default -1 turns the check off.
    /// </summary>
    public float RequiresWildcardDoneTime { get; set; }

    protected FUIPage mPage;
    protected bool mCheckIntro = true;

    public override bool LoadXml(XmlElement root, int newID)
    {
        if (!base.LoadXml(root, newID))
        {
            return false;
        }

        PopupTargetItem = root.GetAttrib("PopupTargetItem", string.Empty);
        PopupTargetItemType = root.GetAttrib("PopupTargetItemType", string.Empty);
        PopupTargetNode = root.GetAttrib("PopupTargetNode", string.Empty);
        Title = root.GetAttrib("Title", string.Empty);
        Details = root.GetAttrib("Details", string.Empty);
        TopPage = root.GetAttrib("TopPage", string.Empty);
        ForceBottom = root.GetAttrib("ForceBottom", false);
        UsePointer = root.GetAttrib("UsePointer", false);
        WaitForTransitionIn = root.GetAttrib("WaitForTransitionIn", false);
        RequiresWildcardActive = root.GetAttrib("RequiresWildcardActive", false);
        RequiresWildcardDoneTime = root.GetAttrib("RequiresWildcardDoneTime", -1f);

        // The objectives page skips the intro-playing check in CanInvoke. Any other TopPage falls
        // back to the game page.
        if (!string.IsNullOrEmpty(TopPage) && TopPage == "Objectives")
        {
            mCheckIntro = false;
            mPage = FApp.HUD.PageObjectives;
        }

        if (mPage == null)
        {
            mPage = FApp.HUD.PageGame;
        }

        // If the wildcard was already taught when loading, the delayed popup is marked complete
        // straight away.
        if (RequiresWildcardDoneTime > 0 && FApp.PlayerData.TaughtWildcard)
        {
            State = States.Complete;
        }

        return true;
    }

    public override bool CanInvoke()
    {
        if (!base.CanInvoke())
        {
            return false;
        }

        if (FApp.HUD.PageGame.ShowIntro > 0)
        {
            return false;
        }

        if (mCheckIntro && FApp.HUD.PageGame.ShowingIntro)
        {
            return false;
        }

        if (!mPage.IsTopPage)
        {
            return false;
        }

        if (WaitForTransitionIn && !mPage.TransitionInComplete)
        {
            return false;
        }

        if (RequiresWildcardActive)
        {
            // Marks the trigger complete when the wildcard is already taught, but still runs the
            // checks below in this call.
            if (FApp.PlayerData.TaughtWildcard)
            {
                State = States.Complete;
            }

            if (FApp.World == null || !FApp.World.WildcardActive)
            {
                return false;
            }
        }

        if (RequiresWildcardDoneTime > 0)
        {
            // The countdown only advances on calls that reach this point, so every check above
            // also pauses it. For example, 1.5 at 60 frames per second needs about 90 passing
            // calls after teaching. Every one of those calls returns false, and the first call
            // after the value drops to zero or below can return true.
            if (FApp.PlayerData.TaughtWildcard)
            {
                RequiresWildcardDoneTime -= Time.deltaTime;
            }
            return false;
        }

        return true;
    }

    public override bool Invoke()
    {
        if (!base.Invoke(false))
        {
            return false;
        }

        FItem popupTargetItem = null;
        FNode popupTargetNode = null;

        // An item name wins over a node name, which wins over an item type. A type with no map
        // items aborts before any popup is made.
        if (FUtil.Valid(PopupTargetItem))
        {
            popupTargetItem = FApp.World.GetItemByTriggerName(PopupTargetItem);
        }
        else if (FUtil.Valid(PopupTargetNode))
        {
            popupTargetNode = FApp.HUD.GetNodeByName(PopupTargetNode);
        }
        else if (FUtil.Valid(PopupTargetItemType))
        {
            List<FItem> items = new List<FItem>();
            FApp.World.GetMapItems(PopupTargetItemType, items);
            if (items.Count <= 0)
            {
                return false;
            }

            popupTargetItem = items[0];
        }

        FApp.HUD.PageGame.ClearPopups();

        FApp.SoundManager.PlaySoundSet("UIMenuRise");
        FUIPopup popup = mPage.StartPopup(null);
        if (popup == null)
        {
            return false;
        }

        // Exclusive popups never time out, are modal, and wait for their button, which calls
        // ButtonCallback.
        if (Exclusive)
        {
            popup.DoTimeout = false;
            popup.Modal = true;
            popup.ButtonEvent += ButtonCallback;
            FApp.HUD.PageGame.AddPauseButtonToPopup(popup);
        }

        string okString = FLoc.GetString("OkButton", false);
        // Wildcard popups get an empty OK string and no timeout.
        if (RequiresWildcardActive)
        {
            popup.DoTimeout = false;
            popup.ForcedFlowModal = true;
            okString = string.Empty;
        }

        string details = string.Empty;
        if (FUtil.Valid(Details))
        {
            details = FLoc.GetString(Details, false);
        }

        if (popupTargetItem != null)
        {
            popup.SetItem(popupTargetItem, FLoc.GetString(Title, false), details, okString, UsePointer, ForceBottom);
        }
        else
        {
            popup.SetString
            (
                popupTargetNode,
                true,
                Vector2.zero,
                FLoc.GetString(Title, false),
                details,
                okString,
                UsePointer,
                ForceBottom
            );
        }

        mPage.FinishPopup(popup);

        TrackInvoke();

        State = States.Active;
        return true;
    }

    public void ButtonCallback()
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PageGame.ClearPopups();

        // Finishes the trigger once its invoke count reaches the limit. Otherwise State goes back
        // to None rather than Complete.
        if (InvokeCount >= InvokeLimit)
        {
            State = States.Complete;
        }
        else
        {
            State = States.None;
        }
    }
}
