/// <summary>
/// A modal news page: a 700x640 dialog centred over a full-screen collider, holding a tiled top
/// pattern, a title, a close button and a vertically scrolling list. Initialize builds the layout
/// once. Each time the page is added to the stage it fades the dialog in and rebuilds the list from
/// FNewsManager, with one FNewsListItem per non-null news item. After the rebuild the list is laid
/// out, scrolled back to its minimum position, and the player's last-seen news ID is raised to the
/// newest ID and saved. The close button and the Android back button both fade the dialog out.
/// </summary>
public class FPageNews : FUIPage
{
	
	
	protected FNode mDialog;
	
	protected FMapLevelGridTiledSprite mTopPattern;
	
	protected FLabel mTitleLabel;
	
	protected FUIButton mCloseButton;
	
	protected FUIScrollList mScrollList;
	
	protected string mBackgroundTexture = "DialogBG01.png";
	
	/// <summary>
	/// The list is 660 wide, and the item template it is given is 640 wide.
	/// </summary>
	protected UnityEngine.Vector2 mScrollListSize = new UnityEngine.Vector2(660f, 510f);
	
	/// <summary>
	/// The 200 height is only the starting template; each item sets its own height in SetData.
	/// </summary>
	protected UnityEngine.Vector2 mScrollListItemSize = new UnityEngine.Vector2(640f, 200f);
	
	protected float mBetweenItemSpacing = 60f;
	public FPageNews() : base("News")
	{
	}
	
	public override void Initialize()
	{
		DarkenLowerPages = true;
		base.Initialize();
		FUICollider collider = new FUICollider("NewsCollider", false);
		// Sizes the collider to the whole screen, with the screen size floored to whole pixels.
		collider.SetSize(UnityEngine.Mathf.FloorToInt(Futile.Screen.Width), UnityEngine.Mathf.FloorToInt(Futile.Screen.Height));
		collider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Both);
		collider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Both);
		AddChild(collider);
		mDialog = new FNode("NewsDialog");
		mDialog.AddSimpleConstraintX(700f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Both);
		mDialog.AddSimpleConstraintY(640f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Both);
		AddChild(mDialog);
		FSlicedSprite background = new FSlicedSprite(mBackgroundTexture, -1f);
		background.AddSimpleConstraintX(700f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Both);
		background.AddSimpleConstraintY(640f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Both);
		mDialog.AddChild(background);
		if (mTopPattern == null)
		{
			mTopPattern = new FMapLevelGridTiledSprite();
			mTopPattern.Color = FUtil.FromHex(Color, "FFD16C");
			mTopPattern.Angle = 90f;
			mTopPattern.Alpha = 0.6f;
		}
		float tileWidth = 216f;
		float patternWidth = 680f;
		// 680 / 216 truncates to 3 tiles, so tileWidth becomes 680 / 3 ≈ 226.67 and the tiles fill
		// 680 exactly; a patternWidth under 216 would give 0 tiles and divide by zero.
		int tileCount = (int)(patternWidth / tileWidth);
		tileWidth = patternWidth / (float)tileCount;
		mTopPattern.ClearBackground();
		mTopPattern.SetBackground("DialogPattern.png", 65f, tileWidth, new UnityEngine.Vector2(1f, (float)tileCount));
		// The X offset is -680 * 0.5 + 226.67 * 0.5 ≈ -226.67.
		mTopPattern.AddSimpleConstraintX(patternWidth, null, FNode.Sides.CenterX, FNode.Sides.CenterX, -patternWidth * 0.5f + tileWidth * 0.5f, FNode.ScaleControls.Both);
		mTopPattern.AddSimpleConstraintY(65f, null, FNode.Sides.Top, FNode.Sides.Top, -30f, FNode.ScaleControls.Both);
		mDialog.AddChild(mTopPattern);
		mTitleLabel = new FLabel("DimboBody", FLoc.GetString("NewsDialog.Title", false));
		mTitleLabel.PointSize = 64f;
		mTitleLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle", FUtil.FromHex(Color, "4C260C"));
		mTitleLabel.AddSimpleConstraintX(430f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Both);
		mTitleLabel.AddSimpleConstraintY(64f, null, FNode.Sides.Top, FNode.Sides.Top, -30f, FNode.ScaleControls.Both);
		mDialog.AddChild(mTitleLabel);
		mCloseButton = new FUIButton(Name + "CloseButton");
		// Doubles the touch area around the 56x56 close sprite.
		mCloseButton.SetColliderSizeScale(2f, 2f);
		mCloseButton.SetBackground("Close03.png");
		mCloseButton.HandleRelease += HandleCloseButton;
		mCloseButton.AddSimpleConstraintX(56f, null, FNode.Sides.Right, FNode.Sides.Right, -12f, FNode.ScaleControls.Both);
		mCloseButton.AddSimpleConstraintY(56f, null, FNode.Sides.Top, FNode.Sides.Top, -12f, FNode.ScaleControls.Both);
		mDialog.AddChild(mCloseButton);
		mScrollList = new FUIScrollList("ScoreScrollList");
		// Initialized with the 660x510 viewport and the 640x200 item template that RefreshNewsList
		// also uses.
		mScrollList.Initialize(mScrollListSize, mScrollListItemSize);
		mScrollList.AddSimpleConstraintX(mScrollListSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Both);
		mScrollList.AddSimpleConstraintY(mScrollListSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 30f, FNode.ScaleControls.Both);
		mDialog.AddChild(mScrollList);
		// Clipping keeps rows that are scrolled out of view from drawing outside the 510-high list
		// area.
		mScrollList.ClipToExtents = true;
		mScrollList.CanScrollX = false;
		mScrollList.CanScrollY = true;
		mScrollList.LayoutHorizontal(mScrollListSize, mScrollListItemSize);
		TransitionStyle = FUIPage.TransitionStyles.Fade;
		// Runs a resize pass so the constraints added above are applied at once.
		HandleResize();
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		TransitionIn(mDialog, null);
		// Rebuilds the list every time the page is shown, so it reflects the news data at that
		// moment.
		RefreshNewsList();
	}
	
	protected void HandleCloseButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog, null);
	}
	
	public override bool HandleAndroidBackButton()
	{
		TransitionOut(mDialog, null);
		// Returns true to report the back press as handled after starting the fade-out.
		return true;
	}
	
	protected void RefreshNewsList()
	{
		// Clears the old rows first; without this, reopening the page would append a second copy
		// of every item.
		mScrollList.RemoveItems();
		for (int i = 0; i < FNewsManager.GetNumNewsItems(); i++)
		{
			FNewsItem newsItem = FNewsManager.GetNewsItem(i);
			// Null entries are skipped, so the list can hold fewer rows than GetNumNewsItems
			// reports.
			if (newsItem != null)
			{
				FNewsListItem listItem = new FNewsListItem();
				listItem.SetData(mScrollList, mScrollListItemSize, newsItem.Title, newsItem.Description, newsItem.URL, mBetweenItemSpacing);
				mScrollList.AddItem(listItem);
			}
		}
		// Vertical layout runs after all rows are added, because each row's height is only known
		// after its SetData call.
		mScrollList.LayoutVertical(mScrollListSize, mScrollListItemSize);
		mScrollList.Container.HandleResize();
		// Scrolls back to the minimum X and Y so each rebuild starts from the same position.
		mScrollList.SetScrollPosition(new UnityEngine.Vector2(mScrollList.MinScrollX, mScrollList.MinScrollY));
		int maxNewsItemID = FNewsManager.GetMaxNewsItemID();
		// The last-seen ID only moves upward, and the player data is saved only when it changes.
		if (maxNewsItemID > FApp.PlayerData.LastNewsItemSeen)
		{
			FApp.PlayerData.LastNewsItemSeen = maxNewsItemID;
			FApp.PlayerData.Save();
		}
	}
}
