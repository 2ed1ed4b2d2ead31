/// <summary>
/// Shows a scroll-list row with a white title above a wrapped, top-justified description, and sizes
/// the row to fit its text. SetData creates the two labels on its first call and reuses them
/// afterwards. It anchors the title to the item's top and the description below it, then calls
/// RefreshSize. RefreshSize wraps the description at the available width and sets ItemSize from the
/// title height, the border, the measured text height and the spacing. It can be called again
/// later, so the height follows changes to the description label's scale.
/// </summary>
public class FAboutListItem : FUIScrollListItem
{
	protected FLabel mTitleLabel;
	
	protected FLabel mDescriptionLabel;
	
	protected UnityEngine.Vector2 mSuggestedSize;
	
	protected float mBetweenItemSpacing;
	
	protected float cTitleBorder;
	
	protected float cTitleHeight;
	
	protected float cTextBorder;
	
	public FAboutListItem()
	{
		// These defaults apply until SetData supplies the real size and spacing; the last three
		// are margins and heights in points that both methods use.
		mSuggestedSize = new UnityEngine.Vector2(100f, 20f);
		mBetweenItemSpacing = 20f;
		cTitleBorder = 15f;
		cTitleHeight = 48f;
		cTextBorder = 40f;
	}
	
	public void SetData(UnityEngine.Vector2 size, string title, string description, float betweenItemSpacing)
	{
		mSuggestedSize = size;
		mBetweenItemSpacing = betweenItemSpacing;
		if (mTitleLabel == null)
		{
			mTitleLabel = new FLabel("DimboBodyStroke", string.Empty);
			mTitleLabel.PointSize = 48f;
			mTitleLabel.Color = UnityEngine.Color.white;
			mTitleLabel.JustificationX = FNode.Sides.Left;
		}
		mTitleLabel.Text = title;
		mTitleLabel.AddSimpleConstraintX(size.x - cTitleBorder * 2f, null, FNode.Sides.Left, FNode.Sides.Left, cTitleBorder, FNode.ScaleControls.Both);
		mTitleLabel.AddSimpleConstraintY(48f, null, FNode.Sides.Top, FNode.Sides.Top, 0f, FNode.ScaleControls.Both);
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
		mDescriptionLabel.AddSimpleConstraintX(size.x - cTextBorder * 2f, null, FNode.Sides.Left, FNode.Sides.Left, cTextBorder, FNode.ScaleControls.Both);
		// The description's top sits cTitleBorder below the title's bottom; RefreshSize replaces
		// this height of 100 with the measured text height.
		mDescriptionLabel.AddSimpleConstraintY(100f, mTitleLabel, FNode.Sides.Bottom, FNode.Sides.Top, -cTitleBorder, FNode.ScaleControls.Both);
		AddChild(mDescriptionLabel);
		mDescriptionLabel.Text = description;
		RefreshSize();
	}
	
	public void RefreshSize()
	{
		float value = 0f;
		if (mDescriptionLabel != null)
		{
			if (!string.IsNullOrEmpty(mDescriptionLabel.Text))
			{
				// The wrap width is the item width minus both side margins, divided by the label's
				// own scale: a width of 640 gives 560, and at scale 2 the clip width becomes 280.
				float clipWidth = mSuggestedSize.x - cTextBorder * 2f;
				if (mDescriptionLabel.LocalScale.x > FUtil.Epsilon)
				{
					clipWidth /= mDescriptionLabel.LocalScale.x;
				}
				mDescriptionLabel.TextParams.ClipWidth = clipWidth;
				mDescriptionLabel.CreateTextQuads(0);
				value = mDescriptionLabel.TextHeight;
			}
			mDescriptionLabel.AddSimpleConstraintY(value, mTitleLabel, FNode.Sides.Bottom, FNode.Sides.Top, -cTitleBorder, FNode.ScaleControls.Both);
		}
		// The height stacks title, gap, text and spacing: with the page's values, 48 + 15 + text
		// height + 60. A missing or empty description adds 0.
		ItemSize = new UnityEngine.Vector2(mSuggestedSize.x, cTitleHeight + cTitleBorder + value + mBetweenItemSpacing);
	}
}
