/*
 * Lays out one leaderboard row when Initialize is called with a friend and a rank; the constructor
 * only stores the parent page, whose BackgroundSize, EntryBorderSize and CurrentRankMode then size
 * and fill the row. The rank, portrait, name and value are children of the background sprite,
 * placed by pixel constraints in a left-to-right chain. The rank sits at the background's left
 * edge, the portrait follows the rank, the name follows the portrait, and the value is pinned to
 * the right edge.
 */
using UnityEngine;

// One friend's row in FPageLeaderboards: rank, portrait, name and the value of the current rank mode.
public class FUILeaderboardEntry : FUIScrollListItem
{
	protected FPageLeaderboards mParent;

	protected FSlicedSprite mBackground;

	protected FLabel mRank;

	protected FSprite mPortrait;

	protected FLabel mName;

	protected FLabel mValue;

	public FFacebookFriend Friend { get; protected set; }

	public FUILeaderboardEntry(FPageLeaderboards parent)
	{
		mParent = parent;
	}

	/// <summary>
	/// Needs the parent from the constructor. The rank is shown as given and also names the node,
	/// e.g. rank 3 gives "LeaderboardEntry3".
	/// </summary>
	public void Initialize(FFacebookFriend friend, int rank)
	{
		base.Initialize();
		Friend = friend;
		Name = "LeaderboardEntry" + rank;

		Vector2 size = mParent.BackgroundSize;
		// Read once and used twice: for the value label's width and to take that width away from
		// the name's space.
		float valueWidth = mParent.CurrentRankMode.GetValueFieldWidth();

		mBackground = new FSlicedSprite("ButtonInternal.png");
		mBackground.AddSimpleConstraintX(size.x, null, Sides.Center, Sides.Center, 0f, ScaleControls.Pixels);
		mBackground.AddSimpleConstraintY(size.y, null, Sides.Middle, Sides.Middle, 0f, ScaleControls.Pixels);
		AddChild(mBackground);

		mRank = new FLabel("DimboBodyStroke", rank.ToString());
		mRank.PointSize = 40f;
		mRank.AddSimpleConstraintX(60f, mBackground, Sides.Left, Sides.Left, mParent.EntryBorderSize, ScaleControls.Pixels);
		mRank.AddSimpleConstraintY(size.y, mBackground, Sides.Middle, Sides.Middle, 0f, ScaleControls.Pixels);
		mBackground.AddChild(mRank);

		// The language's placeholder is kept unless the friend has a profile element name and the
		// atlas already holds an element by that name.
		string portrait = Yodo1Manager.IsLanguageChinese() ? "Yodo1ButtonSina.png" : "ButtonInternalFacebook.png";
		if (friend.ProfileAtlasElementName != null && Futile.AtlasManager.GetElementWithName(friend.ProfileAtlasElementName) != null)
		{
			portrait = friend.ProfileAtlasElementName;
		}
		mPortrait = new FSprite(portrait);
		mPortrait.AddSimpleConstraintX(95f, mRank, Sides.Right, Sides.Left, 6f, ScaleControls.Pixels);
		mPortrait.AddSimpleConstraintY(95f, mBackground, Sides.Middle, Sides.Middle, 0f, ScaleControls.Pixels);
		mBackground.AddChild(mPortrait);

		mValue = new FLabel("DimboBodyStroke", mParent.CurrentRankMode.GetValue(friend).ToString());
		mValue.PointSize = 40f;
		// The negative border insets the value from the right edge as much as the rank is inset
		// from the left.
		mValue.AddSimpleConstraintX(valueWidth, mBackground, Sides.Right, Sides.Right, -mParent.EntryBorderSize, ScaleControls.Pixels);
		mValue.AddSimpleConstraintY(size.y, mBackground, Sides.Middle, Sides.Middle, 0f, ScaleControls.Pixels);
		mBackground.AddChild(mValue);

		mName = new FLabel("DimboBody", friend.Name);
		mName.PointSize = 36f;
		mName.Color = FLoc.GetFontColor("PageRequests.Name", FUtil.FromHex(Color, "4C260C"));
		mName.ShrinkToFitContainer(true, 36f, 14);
		// The name gets whatever the value field and the fixed 190 pixels leave, e.g. a 600-wide
		// background with a 120-wide value field gives 600 - 120 - 190 = 290 pixels.
		mName.AddSimpleConstraintX(size.x - valueWidth - 190f, mPortrait, Sides.Right, Sides.Left, 6f, ScaleControls.Pixels);
		mName.AddSimpleConstraintY(size.y, mBackground, Sides.Middle, Sides.Middle, 0f, ScaleControls.Pixels);
		mBackground.AddChild(mName);

		// Runs after every child has been added, so the row's layout takes in the whole row.
		HandleResize();
	}
}
