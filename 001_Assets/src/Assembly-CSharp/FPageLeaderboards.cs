/*
 * Shows a leaderboard dialog that ranks friends by one of two rank modes, total stars or total
 * score, with one tab per mode. Initialize sets the transitions, creates the modes, shrinks the
 * panel for Chinese, and then calls Layout. Layout creates each child node on its first call and
 * reapplies constraints and parenting on every call. When the page is added to the stage,
 * FillLeaderboardEntries builds a sorted list of entries and scrolls to the current user. A tab
 * press switches mCurrentRankMode and rebuilds the list, while the close button and the Android
 * back button transition the dialog out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FPageLeaderboards : FUIPage
{
	/// <summary>
	/// Each mode supplies its own tab button, label, sort order, displayed value and value field
	/// width, so adding a mode means adding a subclass and registering it in Initialize.
	/// </summary>
	public abstract class RankMode
	{
		public abstract FUIButton GetTabButton(int tabIndex, float tabWidth, Action<FUIButton, FTouch> releaseCallback);

		public abstract string GetLabel();

		/// <summary>
		/// Used directly as the List.Sort comparison, so a negative result places a before b.
		/// </summary>
		public abstract int CompareFriends(FFacebookFriend a, FFacebookFriend b);

		public abstract int GetValue(FFacebookFriend friend);

		public abstract float GetValueFieldWidth();
	}

	public class TotalStarsRankMode : RankMode
	{
		public override FUIButton GetTabButton(int tabIndex, float tabWidth, Action<FUIButton, FTouch> releaseCallback)
		{
			// Uses FGetLivesButton rather than a plain FUIButton so that a star icon can be added
			// next to the label.
			FGetLivesButton fGetLivesButton = new FGetLivesButton("RankModeTab" + tabIndex);
			fGetLivesButton.SetBackground("ButtonInternalTab.png", tabWidth, 72f);
			fGetLivesButton.HandleRelease += releaseCallback;
			fGetLivesButton.SetText(GetLabel(), "DimboBodyStroke", 32f);
			fGetLivesButton.AddIconAndLabel("ScoreStar3.png", null);
			// HandleTab reads this index back to pick the mode, so it must equal the mode's
			// position in mRankModes.
			fGetLivesButton.Data = tabIndex;
			fGetLivesButton.TextShrinkToFitContainer(true, 32f);
			return fGetLivesButton;
		}

		public override string GetLabel()
		{
			return FLoc.GetString("Leaderboards.StarsButton");
		}

		public override int CompareFriends(FFacebookFriend left, FFacebookFriend right)
		{
			// Sorts in descending order: with left at 30 stars and right at 12, the result is -18,
			// so left is ranked first.
			return right.TotalStars - left.TotalStars;
		}

		public override int GetValue(FFacebookFriend friend)
		{
			return friend.TotalStars;
		}

		public override float GetValueFieldWidth()
		{
			return 70f;
		}
	}

	public class TotalScoreRankMode : RankMode
	{
		public override FUIButton GetTabButton(int tabIndex, float tabWidth, Action<FUIButton, FTouch> releaseCallback)
		{
			FUIButton fUIButton = new FUIButton("RankModeTab" + tabIndex);
			fUIButton.SetBackground("ButtonInternalTab.png", tabWidth, 72f);
			fUIButton.HandleRelease += releaseCallback;
			fUIButton.SetText(GetLabel(), "DimboBodyStroke", 32f);
			fUIButton.Data = tabIndex;
			fUIButton.TextShrinkToFitContainer(true, 32f);
			return fUIButton;
		}

		public override string GetLabel()
		{
			return FLoc.GetString("Leaderboards.ScoreButton");
		}

		public override int CompareFriends(FFacebookFriend left, FFacebookFriend right)
		{
			return right.TotalScore - left.TotalScore;
		}

		public override int GetValue(FFacebookFriend friend)
		{
			return friend.TotalScore;
		}

		public override float GetValueFieldWidth()
		{
			return 120f;
		}
	}

	/// <summary>
	/// These sizes are static, so the Chinese adjustment in Initialize changes them for every
	/// instance of the page. The scroll area is the panel minus 20 in each dimension (492 by 526),
	/// and an entry is 472 by 132.
	/// </summary>
	protected static float mEntryHeight = 132f;

	protected static Vector2 mDialogSize = new Vector2(540f, 690f);

	protected static Vector2 mPanelSizePortrait = new Vector2(512f, 546f);

	/// <summary>
	/// Vector2 is a struct, so this copies the value. A later change to the portrait size does not
	/// carry over here, which is why Initialize assigns the landscape sizes again.
	/// </summary>
	protected static Vector2 mPanelSizeLandscape = mPanelSizePortrait;

	protected static Vector2 mScrollSizePortrait = new Vector2(mPanelSizePortrait.x - 20f, mPanelSizePortrait.y - 20f);

	protected static Vector2 mScrollSizeLandscape = mScrollSizePortrait;

	protected static Vector2 mEntrySizePortait = new Vector2(mScrollSizePortrait.x - 20f, mEntryHeight);

	protected static Vector2 mEntrySizeLandscape = mEntrySizePortait;

	protected float mEntryBorderSize = 8f;

	protected Vector2 mBackgroundSize = new Vector2(492f, 128f);

	protected float mRequestPointSize = 40f;

	protected Color mRequestColor = Color.white;

	protected float mRequestDetailsPointSize = 24f;

	protected float mTabHeight = 48f;

	protected Color mRequestDetailsColor = Color.grey;

	protected FUICollider mBackgroundCollider;

	protected FNode mDialog;

	protected FSlicedSprite mBackground;

	protected FSlicedSprite mListBackground;

	protected FMapLevelGridTiledSprite mTopPattern;

	protected FLabel mTitle;

	protected FUIScrollList mEntryList;

	protected List<FUIButton> mTabs;

	protected List<FUILeaderboardEntry> mEntries = new List<FUILeaderboardEntry>();

	/// <summary>
	/// Position in mEntries of the row for the signed-in user, or -1 when that user is not in the
	/// list. UpdateScrollPosition chooses its scroll target from this value.
	/// </summary>
	protected int mCurrentUserIndex = -1;

	protected FNode mPanel;

	protected FNode mPanelDarkenNode;

	protected FLabel mListNothingToSee;

	protected FUIButton mCancelButton;

	/// <summary>
	/// While this flag is true, FillLeaderboardEntries returns without rebuilding the list.
	/// </summary>
	protected bool mLoopingThroughEntries;

	/// <summary>
	/// Indexes both mRankModes and mTabs, because the tabs are created in the same order as the
	/// modes.
	/// </summary>
	protected int mCurrentRankMode;

	protected List<RankMode> mRankModes;

	public RankMode CurrentRankMode
	{
		get
		{
			return mRankModes[mCurrentRankMode];
		}
	}

	public Vector2 EntrySize
	{
		get
		{
			// Any style other than Portrait uses the landscape size.
			return (base.LayoutStyle != FNode.LayoutStyles.Portrait) ? mEntrySizeLandscape : mEntrySizePortait;
		}
	}

	public float EntryBorderSize
	{
		get
		{
			return mEntryBorderSize;
		}
	}

	public Vector2 BackgroundSize
	{
		get
		{
			return mBackgroundSize;
		}
	}

	public FPageLeaderboards()
		: base("PageLeaderboards")
	{
	}

	public override void Initialize()
	{
		base.Initialize();
		base.TransitionDialogInTime = 0.25f;
		base.TransitionDialogOutTime = 0.25f;
		base.TransitionStyle = TransitionStyles.Position;
		base.TransitionInPosition = new Vector2(0f, 0f);
		// The dialog is 690 high, so a centre at -HalfHeight-400 puts its top edge at
		// -HalfHeight-55, just below the screen.
		base.TransitionOutPosition = new Vector2(0f, (0f - Futile.Screen.HalfHeight) - 400f);
		// The order of this list sets the tab order and each tab's Data index. Mode 0 (stars) is
		// selected at start.
		mRankModes = new List<RankMode>(2);
		mRankModes.Add(new TotalStarsRankMode());
		mRankModes.Add(new TotalScoreRankMode());
		mCurrentRankMode = 0;
		if (Yodo1Manager.IsLanguageChinese())
		{
			// The tabs grow by 22 (48 to 70) while the panel and scroll area shrink by 22 (546 to
			// 524, 526 to 504), so the dialog keeps its total height. This has to run before
			// Layout, which reads these sizes.
			int chineseTabExtraHeight = 22;
			mTabHeight += chineseTabExtraHeight;
			mPanelSizePortrait.y -= chineseTabExtraHeight;
			mScrollSizePortrait.y -= chineseTabExtraHeight;
			mPanelSizeLandscape = mPanelSizePortrait;
			mScrollSizeLandscape = mScrollSizePortrait;
		}
		// Laying out here creates mEntryList and mTabs before HandleAddedToStage calls
		// FillLeaderboardEntries, which uses both.
		Layout(FNode.LayoutStyles.Portrait);
	}

	public override void Layout(FNode.LayoutStyles style)
	{
		base.Layout(style);
		// The null checks make each node get created only once. Constraints are still reapplied on
		// every call, so a change of style moves existing nodes.
		if (mBackgroundCollider == null)
		{
			mBackgroundCollider = new FUICollider("LeaderboardsCollider");
			mBackgroundCollider.SignalPress += HandleBackgroundTapStart;
		}
		mBackgroundCollider.SetSize(Futile.Screen.Width, Futile.Screen.Height);
		mBackgroundCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Pixels);
		mBackgroundCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Pixels);
		AddChild(mBackgroundCollider);
		if (mDialog == null)
		{
			mDialog = new FNode("LeaderboardsDialog");
		}
		mDialog.AddSimpleConstraintX(mDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Pixels);
		mDialog.AddSimpleConstraintY(mDialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Pixels);
		AddChild(mDialog);
		if (mBackground == null)
		{
			mBackground = new FSlicedSprite("LeaderboardsBackground", "DialogBG02.png");
		}
		mBackground.AddSimpleConstraintX(mDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Pixels);
		mBackground.AddSimpleConstraintY(mDialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Pixels);
		mDialog.AddChild(mBackground);
		if (mTopPattern == null)
		{
			mTopPattern = new FMapLevelGridTiledSprite();
			mTopPattern.Color = FUtil.FromHex(base.Color, "266DA899");
			mTopPattern.Angle = 90f;
			mTopPattern.SetBackground("DialogPattern.png", 75f, 260f, new Vector2(1f, 2f));
		}
		mTopPattern.AddSimpleConstraintX(500f, null, FNode.Sides.Center, FNode.Sides.Center, -129f, FNode.ScaleControls.Pixels);
		mTopPattern.AddSimpleConstraintY(90f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, -10f, FNode.ScaleControls.Pixels);
		mDialog.AddChild(mTopPattern);
		if (mTitle == null)
		{
			mTitle = new FLabel(FHUD.DefaultTitleFont, FLoc.GetString("Leaderboards.Title"));
			mTitle.PointSize = 48f;
		}
		mTitle.AddSimpleConstraintX(mDialogSize.x - 48f, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Pixels);
		mTitle.AddSimpleConstraintY(58f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, -24f, FNode.ScaleControls.Pixels);
		mDialog.AddChild(mTitle);
		if (mPanel == null)
		{
			mPanel = new FNode("Panel");
		}
		if (mPanelDarkenNode == null)
		{
			mPanelDarkenNode = new FNode("PanelDarkenNode");
		}
		Vector2 panelSize = ((style == FNode.LayoutStyles.Portrait) ? mPanelSizePortrait : mPanelSizeLandscape);
		Vector2 scrollSize = ((style == FNode.LayoutStyles.Portrait) ? mScrollSizePortrait : mScrollSizeLandscape);
		mPanel.AddSimpleConstraintX(panelSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Pixels);
		// Placed below the title with a gap of mTabHeight, which leaves room for the tab row
		// between the title and the panel.
		mPanel.AddSimpleConstraintY(panelSize.y, mTitle, FNode.Sides.Top, FNode.Sides.Bottom, 0f - mTabHeight, FNode.ScaleControls.Pixels);
		mPanelDarkenNode.AddSimpleConstraintX(panelSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Pixels);
		mPanelDarkenNode.AddSimpleConstraintY(panelSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Pixels);
		mDialog.AddChild(mPanel);
		mPanel.AddChild(mPanelDarkenNode);
		if (mListBackground == null)
		{
			mListBackground = new FSlicedSprite("ButtonInternal.png");
			mListBackground.Color = FUtil.FromHex(base.Color, "D2F9F5");
		}
		mListBackground.AddSimpleConstraintX(panelSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Pixels);
		mListBackground.AddSimpleConstraintY(panelSize.y, null, FNode.Sides.Top, FNode.Sides.Top, 0f, FNode.ScaleControls.Pixels);
		mPanelDarkenNode.AddChild(mListBackground);
		if (mListNothingToSee == null)
		{
			mListNothingToSee = new FLabel(FHUD.DefaultBodyFont, FLoc.GetString("UpgradePageNothingInList"));
			mListNothingToSee.PointSize = 48f;
			mListNothingToSee.Color = FLoc.GetFontColor("PageUpgrades.ItemDesc", FUtil.FromHex(base.Color, "BD742A"));
			mListNothingToSee.ClipAndWrap(true);
		}
		mListNothingToSee.AddSimpleConstraintX(panelSize.x - 32f, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Pixels);
		mListNothingToSee.AddSimpleConstraintY(panelSize.y, null, FNode.Sides.Top, FNode.Sides.Top, 0f, FNode.ScaleControls.Pixels);
		mPanelDarkenNode.AddChild(mListNothingToSee);
		// The panel width is split evenly across the modes: 512 / 2 gives 256 for each tab.
		float tabWidth = panelSize.x / (float)mRankModes.Count;
		// Tabs are built once, with the width from the first layout. Later calls only constrain
		// them again.
		if (mTabs == null)
		{
			mTabs = new List<FUIButton>();
			for (int i = 0; i < mRankModes.Count; i++)
			{
				mTabs.Add(mRankModes[i].GetTabButton(i, tabWidth, HandleTab));
			}
		}
		Vector2 entrySize = EntrySize;
		for (int j = 0; j < mRankModes.Count; j++)
		{
			// Tab j is offset by j times the tab width, so the two tabs sit at 0 and 256.
			mTabs[j].AddSimpleConstraintX(tabWidth, null, FNode.Sides.Left, FNode.Sides.Left, (float)j * tabWidth, FNode.ScaleControls.Pixels);
			mTabs[j].AddSimpleConstraintY(mTabHeight, mListBackground, FNode.Sides.Bottom, FNode.Sides.Top, -5f, FNode.ScaleControls.Pixels);
			mPanelDarkenNode.AddChild(mTabs[j]);
		}
		if (mEntryList == null)
		{
			mEntryList = new FUIScrollList("RequestList");
			// The list is initialised only once. LayoutVertical below applies the current sizes on
			// every layout.
			mEntryList.Initialize(scrollSize, entrySize);
		}
		mEntryList.AddSimpleConstraintX(scrollSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Pixels);
		mEntryList.AddSimpleConstraintY(scrollSize.y, null, FNode.Sides.Top, FNode.Sides.Top, 10f, FNode.ScaleControls.Pixels);
		mPanel.AddChild(mEntryList);
		mEntryList.LayoutVertical(scrollSize, entrySize);
		mEntryList.HandleResize();
		mEntryList.ClipToExtents = true;
		if (mCancelButton == null)
		{
			mCancelButton = new FUIButton("UnitPickerCancelbutton");
			mCancelButton.SetColliderSizeScale(2f, 2f);
			mCancelButton.SetBackground("Close03.png");
			mCancelButton.HandleRelease += HandleCancelButtonRelease;
		}
		mCancelButton.AddSimpleConstraintX(56f, null, FNode.Sides.Right, FNode.Sides.Right, -16f, FNode.ScaleControls.Pixels);
		mCancelButton.AddSimpleConstraintY(56f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, -16f, FNode.ScaleControls.Pixels);
		mDialog.AddChild(mCancelButton);
		HandleResize();
	}

	protected void FillLeaderboardEntries()
	{
		if (!mLoopingThroughEntries)
		{
			int rank = 1;
			// Clearing both collections and resetting the user index prevents a scroll to a row
			// from the previous build.
			mEntries.Clear();
			mEntryList.RemoveItems();
			mCurrentUserIndex = -1;
			Vector2 entrySize = EntrySize;
			// The source is copied, so adding the user and sorting do not change the source
			// collection.
			List<FFacebookFriend> list = new List<FFacebookFriend>(Yodo1Manager.IsLanguageChinese() ? Yodo1SnsManager.Instance.ServerFriends : FFacebook.FriendScores);
			if (!Yodo1Manager.IsLanguageChinese())
			{
				// On the non-Chinese path, the user is added so that they are ranked among their
				// friends. The Chinese path instead looks for the SNS user's ID inside the server
				// list.
				list.Add(FFacebook.User);
			}
			// List.Sort is not stable, so friends with equal values may come out in any order.
			list.Sort(CurrentRankMode.CompareFriends);
			foreach (FFacebookFriend item in list)
			{
				if (Yodo1Manager.IsLanguageChinese() ? (item.ID == Yodo1SnsManager.Instance.snsUser.ID) : (item.ID == FFacebook.UserID))
				{
					// mEntries.Count is read before the Add, so it equals the index the new entry
					// will get.
					mCurrentUserIndex = mEntries.Count;
				}
				FUILeaderboardEntry entry = new FUILeaderboardEntry(this);
				// Ranks run 1, 2, 3 in sorted order, so tied friends still receive different
				// ranks.
				entry.Initialize(item, rank++);
				entry.AddSimpleConstraintX(entrySize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Pixels);
				entry.AddSimpleConstraintY(entrySize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Pixels);
				mEntryList.AddItem(entry);
				mEntries.Add(entry);
			}
			Vector2 containerSize = ((base.LayoutStyle != FNode.LayoutStyles.Portrait) ? mScrollSizeLandscape : mScrollSizePortrait);
			mEntryList.LayoutVertical(containerSize, entrySize);
			mEntryList.HandleResize();
			UpdateScrollPosition();
			// The selected tab is brought to the front and tinted to match the list background.
			// The other tabs are sent behind it and darkened.
			for (int i = 0; i < mRankModes.Count; i++)
			{
				if (i == mCurrentRankMode)
				{
					mTabs[i].MoveToTop();
					mTabs[i].SetBackgroundColor(FUtil.FromHex(base.Color, "D2F9F5"));
				}
				else
				{
					mTabs[i].MoveToBottom();
					mTabs[i].SetBackgroundColor(FUtil.FromHex(base.Color, "363544"));
				}
			}
			mPanel.MoveToTop();
			mPanelDarkenNode.ResizeChildren();
			// The empty-list label is hidden after every rebuild, even when no entries were added.
			mListNothingToSee.Visible = false;
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// The list is rebuilt first and the guard flag is cleared after it, followed by a second
		// scroll to the user's row.
		FillLeaderboardEntries();
		mLoopingThroughEntries = false;
		UpdateScrollPosition();
		TransitionIn(mDialog);
	}

	/// <summary>
	/// Scrolls to the first entry whose friend ID matches; when no entry matches, nothing happens.
	/// </summary>
	public void SetFriend(string friendID)
	{
		for (int i = 0; i < mEntries.Count; i++)
		{
			if (mEntries[i].Friend.ID == friendID)
			{
				mEntryList.ScrollToItem(mEntries[i]);
				break;
			}
		}
	}

	protected void UpdateScrollPosition()
	{
		if (mCurrentUserIndex >= 0)
		{
			mEntryList.ScrollToItem(mEntries[mCurrentUserIndex]);
		}
		else
		{
			// With no user row, the list scrolls to its maximum X and minimum Y scroll position.
			mEntryList.SetScrollPosition(new Vector2(mEntryList.MaxScrollX, mEntryList.MinScrollY));
		}
	}

	protected void HandleTab(FUIButton button, FTouch touch)
	{
		// Popups are cleared on every tab press, but pressing the tab that is already selected
		// plays no sound and does not rebuild the list.
		ClearPopups();
		int data = button.Data;
		if (mCurrentRankMode != data)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			mCurrentRankMode = data;
			FillLeaderboardEntries();
		}
	}

	protected void HandleCancelButtonRelease(FUIButton button, FTouch touch)
	{
		TransitionOut(mDialog);
	}

	protected void HandleBackgroundTapStart(FUICollider button, FTouch touch)
	{
		FApp.HUD.ClearPopups();
	}

	public override bool HandleAndroidBackButton()
	{
		TransitionOut(mDialog);
		// Returns true after starting the close transition, the same action the close button
		// performs.
		return true;
	}
}
