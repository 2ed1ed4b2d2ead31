/// <summary>
/// A button that can carry an optional icon sprite on its left and an optional text label filling
/// the space to its right, both placed by constraints on the button's sides. AddIconAndLabel
/// creates the children; SetLabel, SetIconSprite, JustifyLabel and RefreshButtonLabel then act on
/// them and do nothing for a child that was never created. On touch begin both children tween
/// toward the pressed foreground colour, and on release or cancel they tween back to the normal
/// colour, in each case only while the button is enabled.
/// </summary>
public class FGetLivesButton : FUIButton {
	
	
	protected FSprite mIcon;
	protected FLabel mButtonLabel;
	
	public FGetLivesButton(string name) : base(name)
	{
		UseChildExtents = true;
	}
	
	public FSprite Icon
	{
		get { return mIcon; }
	}
	
	public void AddIconAndLabel(string iconName, string text)
	{
		// Defaults: an 80-unit icon 20 units from the left edge, 44-point text, and a 5-unit right
		// border for the label.
		AddIconAndLabel(iconName, text, 80.0f, 44.0f, 20.0f, 5.0f);
	}
	
	public void SetLabel(string text, float fontSize)
	{
		if (mButtonLabel != null) {
			mButtonLabel.Text = text;
			mButtonLabel.ShrinkToFitContainer(true, fontSize, 14.0f);
		}
	}

	public void AddIconAndLabel(string iconName, string text, float buttonIconSize, float fontSize, float buttonIconLeftBorder, float textRightBorder)
	{
		
		if (iconName != null) {
			mIcon = new FSprite(iconName);
			mIcon.AddSimpleConstraintX(buttonIconSize, null, FNode.Sides.Left, FNode.Sides.Left, buttonIconLeftBorder, FNode.ScaleControls.ScaleFromParent);
			mIcon.AddSimpleConstraintY(buttonIconSize, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.ScaleFromParent);
			AddChild(mIcon);
		}
		
		if (text != null) {
			mButtonLabel = new FLabel("GetLivesButtonText", "DimboBodyStroke", text);
			mButtonLabel.PointSize = fontSize;
			mButtonLabel.Color = ForegroundColorNormal;
			// The label's left edge clears the icon plus a 5-unit gap, so with the defaults it
			// starts 20 + 80 + 5 = 105 units from the left. The same offset applies when iconName
			// is null, so a label-only button keeps that space empty.
			mButtonLabel.AddConstraint(FNode.Sides.Left, null, FNode.Sides.Left, buttonIconLeftBorder + buttonIconSize + 5.0f, FNode.ScaleControls.ScaleFromParent);
			mButtonLabel.AddConstraint(FNode.Sides.Right, null, FNode.Sides.Right,  -textRightBorder, FNode.ScaleControls.ScaleFromParent);
			mButtonLabel.AddConstraint(FNode.Sides.Top, null, FNode.Sides.Top, -5.0f, FNode.ScaleControls.ScaleFromParent);
			mButtonLabel.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, 5.0f, FNode.ScaleControls.ScaleFromParent);
			mButtonLabel.ShrinkToFitContainer(true, fontSize, 14.0f);
			AddChild(mButtonLabel);
		}
	}
	
	public void SetIconSprite(string iconName)
	{
		// A null or empty name is ignored, and nothing happens if no icon was created.
		if (!string.IsNullOrEmpty(iconName) && mIcon != null) {
			mIcon.SetSprite(iconName);
		}
	}
	
	public override void TextShrinkToFitContainer(bool which, float ptSize)
	{
		base.TextShrinkToFitContainer(which, ptSize);
		if (mButtonLabel != null) {
			// The point size is set before fitting, so the shrink starts from the requested size.
			mButtonLabel.PointSize = ptSize;
			mButtonLabel.ShrinkToFitContainer(which, ptSize, 14.0f);
		}
	}
	
	public void JustifyLabel(FNode.Sides jx, FNode.Sides jy=Sides.Middle)
	{
		if (mButtonLabel != null) {
			mButtonLabel.Justify(jx, jy);
		}
	}
	
	// Event handlers
	
	public override void HandleTouchBegin(FUICollider button, FTouch touch)
	{
		base.HandleTouchBegin(button, touch);
		// The base handler always runs; only the colour feedback depends on mEnabled.
		if (!mEnabled) return;
		
		GoTweenConfig config = new GoTweenConfig().colorProp("Color", ForegroundColorPressed, false);
		if (mIcon != null) {
			// Killing tweens still running on the child first stops an unfinished return-to-normal
			// tween from competing with this one.
			Go.killAllTweensWithTarget(mIcon);
			Go.to(mIcon, TweenTime, config);
		}
		
		if (mButtonLabel != null) {
			Go.killAllTweensWithTarget(mButtonLabel);
			Go.to(mButtonLabel, TweenTime, config);
		}
	}
	
	public override void HandleTouchRelease(FUICollider button, FTouch touch)
	{
		base.HandleTouchRelease(button, touch);
		if (!mEnabled) return;
		
		TweenToChildrenNormal();
	}
	
	public override void HandleTouchCancel(FUICollider button, FTouch touch)
	{
		base.HandleTouchCancel(button, touch);
		if (!mEnabled) return;
		
		TweenToChildrenNormal();
	}
	
	
	// Helper methods
	
	protected void TweenToChildrenNormal()
	{
		GoTweenConfig config = new GoTweenConfig().colorProp("Color", ForegroundColorNormal, false);
		if (mIcon != null) {
			Go.killAllTweensWithTarget(mIcon);
			Go.to(mIcon, TweenTime, config);
		}
		
		if (mButtonLabel != null) {
			Go.killAllTweensWithTarget(mButtonLabel);
			Go.to(mButtonLabel, TweenTime, config);
		}
	}
	
	public void RefreshButtonLabel()
	{
		if (mButtonLabel != null) {
			// Children are resized first, so the text quads are rebuilt after the layout has been
			// updated.
			ResizeChildren();
			mButtonLabel.CreateTextQuads(0);
		}
	}	
}
