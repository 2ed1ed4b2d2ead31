/*
 * Shows a full-screen page that absorbs touches and shows a spinning gear, then removes itself
 * from the HUD after a fixed delay. Each TurnOnSpinner call starts the rotation together with a
 * delay of 20 that sets mDone, and the next HandleUpdate that sees mDone removes the page through
 * CloseWaitingPage, which can also be called directly.
 */
using UnityEngine;



public class FPageWaitingForAd : FUIPage
{
    protected FSprite mSpinner = null;
    /// <summary>
    /// Set by the spinner's delayed callback, polled each update, and reset whenever the spinner
    /// starts.
    /// </summary>
    protected bool mDone = false;

    public FPageWaitingForAd() : base("WaitingPage")
    {
    }

    public override void Initialize()
    {
        DarkenLowerPages = true;
        base.Initialize();
        FUICollider FUICollider = new FUICollider("WaitingPageCollider");
        FUICollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        FUICollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Always);
        FUICollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.Always);
        AddChild(FUICollider);

        TurnOnSpinner();

        TransitionStyle = TransitionStyles.Scale;
        HandleResize();
    }

    public void CloseWaitingPage()
    {
        FApp.HUD.RemovePage(this);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        TurnOnSpinner();
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if (mDone)
        {
            CloseWaitingPage();
        }
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        // Dropping the spinner here means that adding the page to the stage again builds a new
        // sprite with a new timer.
        TurnOffSpinner();
    }

    protected void TurnOnSpinner()
    {
        if (mSpinner == null)
        {
            mSpinner = new FSprite("UIGear.png");
        }

        mSpinner.AddSimpleConstraintX(64, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Always);
        mSpinner.AddSimpleConstraintY(64, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.Always);
        AddChild(mSpinner);

        FNodeActionRepeat repeat = new FNodeActionRepeat(-1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360, GoEaseType.Linear));

        // Runs alongside the rotation, and after the delay it only sets a flag, leaving the page's
        // removal to HandleUpdate.
        FNodeActionSequence sequence = new FNodeActionSequence(new FNodeAction[] {
            new FNodeActionDelay(20),
            new FNodeActionCallMethod(delegate () {mDone=true;},true)});

        FNodeActionSpawn spawn = new FNodeActionSpawn(new FNodeAction[] { repeat, sequence });
        mSpinner.AddAction(spawn);
        mDone = false;
    }

    protected void TurnOffSpinner()
    {
        if (mSpinner == null)
        {
            return;
        }
        mSpinner.RemoveFromContainer();
        mSpinner = null;
    }
}
