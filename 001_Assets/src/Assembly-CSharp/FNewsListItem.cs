/// <summary>
/// Builds one row of a news scroll list: a title label, a wrapped description label and an optional
/// "more info" button that opens the item's URL. SetData creates each child the first time it is
/// called and reuses it after that. On every call it sets the text and the layout constraints, and
/// measures the description's wrapped height to set ItemSize. The button is shown only when the URL
/// is non-empty, and the title narrows to leave room for it. Releasing the button plays a UI sound
/// and passes the stored URL to the plugin relay.
/// </summary>
public class FNewsListItem : FUIScrollListItem
{
	
	
	protected FLabel mTitleLabel;
	
	protected FLabel mDescriptionLabel;
	
	protected FUIButton mMoreInfoButton;
	
	protected string mURL;
	
	protected float cTitleBorder = 15f;
	
	protected float cTextBorder = 40f;
	
	protected float cMoreInfoButtonHeight = 80f;
	public FNewsListItem()
	{
	}
	
	public void SetData(FUIScrollList scrollList, UnityEngine.Vector2 size, string title, string description, string url, float betweenItemSpacing)
	{
		mURL = url;
		// Decides both whether the button is visible and how wide the title may be.
		bool active = !string.IsNullOrEmpty(mURL);
		float height = 48f;
		if (mMoreInfoButton == null)
		{
			mMoreInfoButton = new FUIButton("MoreInfoButton");
			if (mMoreInfoButton.Collider != null)
			{
				// Ties the button's collider to the scroll list's collider when the button has
				// one.
				mMoreInfoButton.Collider.SetParentContainerCollider(scrollList.GetCollider());
			}
			mMoreInfoButton.SetBackground("ButtonConfirm.png");
			mMoreInfoButton.SetText(FLoc.GetString("NewsDialog.MoreInfoButton", false), "DimboBodyStroke", height, float.MinValue);
			mMoreInfoButton.HandleRelease += HandleMoreInfoButton;
		}
		mMoreInfoButton.TextShrinkToFitContainer(true, height);
		float constraint1X = 250f;
		// The button is 250 wide, pinned to the item's right edge and inset by cTitleBorder (15).
		mMoreInfoButton.AddSimpleConstraintX(constraint1X, null, FNode.Sides.Right, FNode.Sides.Right, -cTitleBorder, FNode.ScaleControls.Both);
		mMoreInfoButton.AddSimpleConstraintY(cMoreInfoButtonHeight, null, FNode.Sides.Top, FNode.Sides.Top, 0f, FNode.ScaleControls.Both);
		AddChild(mMoreInfoButton);
		mMoreInfoButton.Visible = active;
		if (mTitleLabel == null)
		{
			mTitleLabel = new FLabel("DimboBodyStroke", string.Empty);
			mTitleLabel.Color = UnityEngine.Color.white;
			mTitleLabel.JustificationX = FNode.Sides.Left;
			mTitleLabel.ShrinkToFitContainer(true, 48f, 14f);
		}
		mTitleLabel.PointSize = 48f;
		mTitleLabel.Text = title;
		if (active)
		{
			// Leaves room for the button: with an item width of 640 the title gets 640 - 30 - 250
			// = 360; without the button it gets 610.
			mTitleLabel.AddSimpleConstraintX(size.x - cTitleBorder * 2f - constraint1X, null, FNode.Sides.Left, FNode.Sides.Left, cTitleBorder, FNode.ScaleControls.Both);
		}
		else
		{
			mTitleLabel.AddSimpleConstraintX(size.x - cTitleBorder * 2f, null, FNode.Sides.Left, FNode.Sides.Left, cTitleBorder, FNode.ScaleControls.Both);
		}
		// Centres the title vertically on the button, so the two share a row even when the button
		// is hidden.
		mTitleLabel.AddSimpleConstraintY(52f, mMoreInfoButton, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Both);
		AddChild(mTitleLabel);
		if (mDescriptionLabel == null)
		{
			mDescriptionLabel = new FLabel("DimboBody", string.Empty);
			mDescriptionLabel.PointSize = 36f;
			mDescriptionLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultBody", FUtil.FromHex(Color, "BD742A"));
			mDescriptionLabel.JustificationX = FNode.Sides.Left;
			mDescriptionLabel.JustificationY = FNode.Sides.Top;
			mDescriptionLabel.ClipAndWrap(true);
		}
		// With an item width of 640 the description gets 640 - 2 * 40 = 560, inset 40 from the
		// left.
		mDescriptionLabel.AddSimpleConstraintX(size.x - cTextBorder * 2f, null, FNode.Sides.Left, FNode.Sides.Left, cTextBorder, FNode.ScaleControls.Both);
		mDescriptionLabel.AddSimpleConstraintY(100f, mMoreInfoButton, FNode.Sides.Bottom, FNode.Sides.Top, -cTitleBorder, FNode.ScaleControls.Both);
		AddChild(mDescriptionLabel);
		mDescriptionLabel.Text = description;
		float textHeight = 0f;
		if (!string.IsNullOrEmpty(description))
		{
			float width = size.x - cTextBorder * 2f;
			// Converts the clip width into the label's unscaled units and skips the division when
			// the scale is near zero.
			if (mDescriptionLabel.LocalScale.x > FUtil.Epsilon)
			{
				width /= mDescriptionLabel.LocalScale.x;
			}
			mDescriptionLabel.TextParams.ClipWidth = width;
			// Builds the text quads right away so TextHeight holds the wrapped height before the
			// item's size is computed.
			mDescriptionLabel.CreateTextQuads(0);
			textHeight = mDescriptionLabel.TextHeight;
		}
		// Sets the description's Y constraint again, this time with the measured height in place
		// of the 100 used above.
		mDescriptionLabel.AddSimpleConstraintY(textHeight, mMoreInfoButton, FNode.Sides.Bottom, FNode.Sides.Top, -cTitleBorder, FNode.ScaleControls.Both);
		// Item height is button row + gap + text + spacing; with no description and a spacing of
		// 60 it is 80 + 15 + 0 + 60 = 155.
		ItemSize = new UnityEngine.Vector2(size.x, cMoreInfoButtonHeight + cTitleBorder + textHeight + betweenItemSpacing);
	}
	
	protected void HandleMoreInfoButton(FUIButton button, FTouch touch)
	{
		// Checks again for an empty URL, so a release without a URL does nothing.
		if (!string.IsNullOrEmpty(mURL))
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			FPluginRelay.Instance.HandleCustomURL(mURL);
		}
	}
}
