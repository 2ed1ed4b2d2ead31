/// <summary>
/// A modal About page: it darkens the pages below, covers the screen with a collider and shows a
/// centred dialog. The dialog holds a patterned header, a title, a close button and a vertical
/// scroll list. Initialize builds these and fills the list from the Data/TextNuggets XML asset.
/// Because item heights depend on wrapped text, Layout and HandleAddedToStage re-measure each item,
/// lay the list out again at its current extents and reset the scroll. The close button and the
/// Android back button both run the dialog's out transition.
/// </summary>
public class FPageAbout : FUIPage
{
	protected FNode mDialog;
	
	protected FMapLevelGridTiledSprite mTopPattern;
	
	protected FLabel mTitleLabel;
	
	protected FUIButton mCloseButton;
	
	protected FUIScrollList mScrollList;

	protected string mBackgroundTexture = "DialogBG01.png";
	
	protected UnityEngine.Vector2 mScrollListSize = new UnityEngine.Vector2(660f, 510f);
	
	protected UnityEngine.Vector2 mScrollListItemSize = new UnityEngine.Vector2(640f, 200f);
	
	protected float mBetweenItemSpacing = 60f;
	
	public FPageAbout() : base("About")
	{
	}
	
	public override void Initialize()
	{
		base.DarkenLowerPages = true;
		base.Initialize();
		// A collider the size of the screen, added to the page before the dialog.
		FUICollider node = new FUICollider("AboutCollider", false);
		node.SetSize(UnityEngine.Mathf.FloorToInt(Futile.Screen.Width), UnityEngine.Mathf.FloorToInt(Futile.Screen.Height));
		node.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Both);
		node.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Both);
		AddChild(node);
		mDialog = new FNode("AboutDialog");
		mDialog.AddSimpleConstraintX(700f, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Both);
		mDialog.AddSimpleConstraintY(640f, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Both);
		AddChild(mDialog);
				
		FSlicedSprite background = new FSlicedSprite(mBackgroundTexture, -1f);
		background.AddConstraint(FNode.Sides.Left, null, FNode.Sides.Left, 0f, FNode.ScaleControls.Both);
		background.AddConstraint(FNode.Sides.Right, null, FNode.Sides.Right, 0f, FNode.ScaleControls.Both);
		background.AddConstraint(FNode.Sides.Top, null, FNode.Sides.Top, 0f, FNode.ScaleControls.Both);
		background.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, 0f, FNode.ScaleControls.Both);
		mDialog.AddChild(background);
		
		// The pattern object is created only once, but its tiles are cleared and rebuilt each time
		// Initialize runs.
		if (mTopPattern == null)
		{
			mTopPattern = new FMapLevelGridTiledSprite();
			mTopPattern.Color = FUtil.FromHex(Color, "FFD16C");
			mTopPattern.Angle = 90f;
			mTopPattern.Alpha = 0.6f;
		}
		// The header is split into a whole number of tiles that exactly fill 680 points: 680 / 216
		// truncates to 3 tiles, and each tile is then stretched to about 226.67 wide.
		float tileWidth = 216f;
		float patternWidth = 680f;
		int tileCount = (int)(patternWidth / tileWidth);
		tileWidth = patternWidth / tileCount;
		mTopPattern.ClearBackground();
		mTopPattern.SetBackground("DialogPattern.png", 75f, tileWidth, new UnityEngine.Vector2(1f, tileCount));
		// The offset is minus half the pattern width plus half a tile: with 3 tiles of 226.67 it
		// is -340 + 113.33 = -226.67.
		mTopPattern.AddSimpleConstraintX(patternWidth, null, FNode.Sides.Center, FNode.Sides.Center, patternWidth * -0.5f + tileWidth * 0.5f, FNode.ScaleControls.Both);
		mTopPattern.AddSimpleConstraintY(75f, null, FNode.Sides.Top, FNode.Sides.Top, -30f, FNode.ScaleControls.Both);
		mDialog.AddChild(mTopPattern);

		mTitleLabel = new FLabel("DimboBody", FLoc.GetString("About"));
		mTitleLabel.PointSize = 64f;
		mTitleLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle", FUtil.FromHex(Color, "4C260C"));
		mTitleLabel.AddSimpleConstraintX(430f, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Both);
		mTitleLabel.AddSimpleConstraintY(64f, null, FNode.Sides.Top, FNode.Sides.Top, -30f, FNode.ScaleControls.Both);
		mDialog.AddChild(mTitleLabel);

		mCloseButton = new FUIButton(base.Name + "CloseButton");
		// The touch area is scaled by 2 in each direction relative to the 56-point button.
		mCloseButton.SetColliderSizeScale(2f, 2f);
		mCloseButton.SetBackground("Close03.png");
		mCloseButton.HandleRelease += HandleCloseButton;
		mCloseButton.AddSimpleConstraintX(56f, null, FNode.Sides.Right, FNode.Sides.Right, -24f, FNode.ScaleControls.Both);
		mCloseButton.AddSimpleConstraintY(56f, null, FNode.Sides.Top, FNode.Sides.Top, -24f, FNode.ScaleControls.Both);
		mDialog.AddChild(mCloseButton);
		mScrollList = new FUIScrollList("AboutScrollList");
		mScrollList.Initialize(mScrollListSize, mScrollListItemSize);
		mScrollList.AddSimpleConstraintX(mScrollListSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Both);
		// The list is stretched between the title's bottom and its parent's bottom with 30-point
		// offsets, so its height comes from these constraints rather than from mScrollListSize.y.
		mScrollList.AddConstraint(FNode.Sides.Top, mTitleLabel, FNode.Sides.Bottom, -30f, FNode.ScaleControls.Both);
		mScrollList.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, 30f, FNode.ScaleControls.Both);
		mDialog.AddChild(mScrollList);
		mScrollList.ClipToExtents = true;
		mScrollList.CanScrollX = false;
		mScrollList.CanScrollY = true;
		base.TransitionStyle = FUIPage.TransitionStyles.Fade;
		HandleResize();
		AddAboutItemsToList();
	}
	
	public override void Layout(FNode.LayoutStyles style)
	{
		base.Layout(style);
		RefreshListSize();
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		TransitionIn(mDialog);
		// Heights are measured again once the page is on stage, because each item's wrap width
		// depends on its description label's scale.
		RefreshListSize();
	}
	
	protected void HandleCloseButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog);
	}
	
	/// <summary>
	/// Returning true reports the back press as handled by this page.
	/// </summary>
	public override bool HandleAndroidBackButton()
	{
		TransitionOut(mDialog);
		return true;
	}
	
	protected void AddAboutItemsToList()
	{
		// The list is cleared first, so calling this again does not duplicate items. If the asset
		// fails to load, the list stays empty but is still laid out.
		mScrollList.RemoveItems();
		System.Xml.XmlElement root = FUtil.LoadXmlAsset("Data/TextNuggets");
		if (root != null)
		{
			foreach (System.Xml.XmlNode node in root.ChildNodes)
			{
				if (node.NodeType == System.Xml.XmlNodeType.Element)
				{
					System.Xml.XmlElement element = node as System.Xml.XmlElement;
					string category = element.GetAttrib("Category");
					if (!string.IsNullOrEmpty(category))
					{
						// The Category must equal About, ignoring case; elements with no Category
						// are skipped.
						if (string.Compare(category, "About", System.StringComparison.OrdinalIgnoreCase) == 0)
						{
							string title = element.GetAttrib("Title");
							string titleKey = element.GetAttrib("LocTitle");
							// A literal Title wins; LocTitle is looked up only when Title fails
							// FUtil.Valid. Text and LocText below follow the same rule.
							if (!FUtil.Valid(title) && FUtil.Valid(titleKey))
							{
								title = FLoc.GetString(titleKey);
							}
							string description = element.GetAttrib("Text");
							string descriptionKey = element.GetAttrib("LocText");
							if (!FUtil.Valid(description) && FUtil.Valid(descriptionKey))
							{
								description = FLoc.GetString(descriptionKey);
							}
							if (!string.IsNullOrEmpty(description))
							{
								// Unescape turns escape sequences written in the XML, such as \n,
								// into the real characters.
								description = System.Text.RegularExpressions.Regex.Unescape(description);
							}
							FAboutListItem item = new FAboutListItem();
							item.Initialize();
							// Every item starts from the same 640 x 200 size; SetData then
							// replaces the height with one derived from its description.
							item.SetData(mScrollListItemSize, title, description, mBetweenItemSpacing);
							mScrollList.AddItem(item);
						}
					}
				}
			}
		}
		mScrollList.LayoutVertical(mScrollListSize, mScrollListItemSize);
		mScrollList.Container.HandleResize();
		mScrollList.SetScrollPosition(new UnityEngine.Vector2(mScrollList.MinScrollX, mScrollList.MinScrollY));
	}
	
	protected void RefreshListSize()
	{
		// Only FAboutListItem entries are re-measured; items of other types keep their current
		// size.
		for (int i = 0; i < mScrollList.GetNumItems(); i++)
		{
			FUIScrollListItem item = mScrollList.GetItem(i);
			if (item != null)
			{
				if (item is FAboutListItem)
				{
					FAboutListItem fAboutListItem = item as FAboutListItem;
					fAboutListItem.RefreshSize();
				}
			}
		}
		// The list's size is taken from its resolved extents, replacing the initial 660 x 510, so
		// the relayout follows the constraints.
		mScrollListSize.x = mScrollList.Extents.width;
		mScrollListSize.y = mScrollList.Extents.height;
		mScrollList.LayoutVertical(mScrollListSize, mScrollListItemSize);
		mScrollList.Container.HandleResize();
		mScrollList.SetScrollPosition(new UnityEngine.Vector2(mScrollList.MinScrollX, mScrollList.MinScrollY));
	}

}
