/*
 * Renders one friend's row for a campaign level: a tinted background, the name, a portrait in a
 * frame, the score with a star badge, and a button that sends the friend a life. Layout creates
 * each child node on its first call and re-applies their size and anchor constraints on every
 * call; later constraints are anchored to mName, mPortrait and mFrame, so those must be built
 * first. HandleAddedToStage then fills the nodes from a friend and level and calls Refresh, which
 * shows or hides the gift button. Both of these dereference the nodes, so Layout must run before
 * them. A language check chooses between Yodo1 SNS user IDs and Facebook user IDs throughout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FScorePanel : FUIScrollListItem
{
    protected FSlicedSprite mBackground;
    protected FSprite mPortrait;
    protected FSlicedSprite mFrame;
    protected FLabel mName;
    protected FSprite mDFName;
    protected FLabel mScore;
    protected FUIButton mSendGiftButton;
    protected FSprite mStars;

    /// <summary>
    /// Width available to the name label, stored by Layout and read by HandleAddedToStage when
    /// deciding whether to truncate.
    /// </summary>
    protected float mNameSizeX = 20f;

    /// <summary>
    /// Static, yet assigned in the instance constructor, so every new panel rewrites the shared
    /// value.
    /// </summary>
    protected static Color cFriendBackgroundColor;
    protected Color cCurrentPlayersBackgroundColor;

    public FScorePanel()
    {
        cFriendBackgroundColor = FUtil.FromHex(Color, "D2F9F5");
        cCurrentPlayersBackgroundColor = FUtil.FromHex(Color, "FFC200");
    }

    public FFacebookFriend Friend { get; set; }

    public FUIButton SendGiftButton
    {
        get { return mSendGiftButton; }
    }

    public void Layout(FNode.LayoutStyles style, Vector2 size)
    {
        // Reserves a 20-unit margin before any size is derived. For example, size.x 220 becomes
        // 200, giving frameSize 160, portraitSize 144, nameSizeX 180 and panelHeight 32+160+48+20
        // = 260.
        size.x -= 20;

        float nameHeight = 32;
        // Truncated to a whole number so the frame and portrait sizes stay integral.
        float frameSize = (int)(size.x * 0.8f);
        float portraitSize = frameSize - 16;
        float scoreSize = 48f;
        float panelHeight = nameHeight + frameSize + scoreSize + 20;

        float nameSizeX = size.x * 0.9f;
        //background

        if (mBackground == null)
        {
            mBackground = new FSlicedSprite("ButtonInternal.png");
            mBackground.Color = cFriendBackgroundColor;
        }

        mBackground.AddSimpleConstraintX(size.x, null, FNode.Sides.Centre, FNode.Sides.Centre);
        mBackground.AddSimpleConstraintY(panelHeight, null, FNode.Sides.Bottom, FNode.Sides.Bottom);

        AddChild(mBackground);

        //name
        if (mName == null)
        {
            mName = new FLabel("DimboBody");
            mName.Color = FLoc.GetFontColor("MultiUseInfoDialog.ItemTitle", FUtil.FromHex(Color, "4C260C"));
            mName.PointSize = nameHeight;
            mName.ShrinkToFitContainer(true, nameHeight);
        }

        mNameSizeX = nameSizeX;
        mName.AddSimpleConstraintX(nameSizeX, null, FNode.Sides.Centre, FNode.Sides.Centre);
        mName.AddSimpleConstraintY(nameHeight, null, FNode.Sides.Bottom, FNode.Sides.Bottom, -10);
        AddChild(mName);

        //portrait
        if (mPortrait == null)
        {
        	mPortrait = new FSprite(Yodo1Manager.IsLanguageChinese () ? "Yodo1ButtonSina.png" : "ButtonInternalFacebook.png");
        }
        mPortrait.AddSimpleConstraintX(portraitSize, null, FNode.Sides.Centre, FNode.Sides.Centre);
        // The portrait's top is pinned to the name's bottom, so the name must already exist here.
        mPortrait.AddSimpleConstraintY(portraitSize, mName, FNode.Sides.Top, FNode.Sides.Bottom, -12);
        AddChild(mPortrait);

        //frame
        if (mFrame == null)
        {
            mFrame = new FSlicedSprite("DialogFrame.png");
        }
        mFrame.AddSimpleConstraintX(frameSize, null, FNode.Sides.Centre, FNode.Sides.Centre);
        // Centres the frame vertically on the portrait, and the frame is 16 units larger, so it
        // surrounds the portrait.
        mFrame.AddSimpleConstraintY(frameSize, mPortrait, FNode.Sides.Middle, FNode.Sides.Middle);
        AddChild(mFrame);

        //score
        if (mScore == null)
        {
            mScore = new FLabel("DimboBody");
            mScore.Color = FLoc.GetFontColor("MultiUseInfoDialog.ItemDesc", FUtil.FromHex(Color, "BD742A"));
            mScore.JustificationX = FNode.Sides.Right;
        }
        mScore.PointSize = scoreSize;

        mScore.ShrinkToFitContainer(true, scoreSize);
        // Right-aligned with the frame's right edge and three quarters of the frame's width, which
        // matches the right justification set above.
        mScore.AddSimpleConstraintX(frameSize * 0.75f, mFrame, FNode.Sides.Right, FNode.Sides.Right);
        mScore.AddSimpleConstraintY(scoreSize, mPortrait, FNode.Sides.Top, FNode.Sides.Bottom, -10);
        AddChild(mScore);


        //stars
        if (mStars == null)
        {
            mStars = new FSprite("ScoreStar1.png");
        }

        // The 70-unit star badge overlaps the portrait's upper-left corner, with its left and top
        // edges placed against the portrait's centre and middle.
        mStars.AddSimpleConstraintX(70, mPortrait, FNode.Sides.Left, FNode.Sides.Centre, -4);
        mStars.AddSimpleConstraintY(70, mPortrait, FNode.Sides.Top, FNode.Sides.Middle, -15);

        AddChild(mStars);

        //send gift button
        float buttonSizeX = size.x * 0.95f;
        float buttonHeight = 65f;

        if (mSendGiftButton == null)
        {
            mSendGiftButton = new FUIButton("SendGiftButton");
            mSendGiftButton.SetBackground("ButtonConfirm.png");
            // Subscribed only inside the creation branch, so repeated Layout calls do not attach
            // the handler more than once.
            mSendGiftButton.HandleRelease += HandleSendGiftButton;


            FSprite heart = new FSprite("IconCurrencyLife.png");
            heart.AddSimpleConstraintX(buttonHeight * 0.75f, null, FNode.Sides.Left, FNode.Sides.Left, 10);
            heart.AddSimpleConstraintY(buttonHeight * 0.75f, null, FNode.Sides.Middle, FNode.Sides.Middle);
            mSendGiftButton.AddChild(heart);

            FLabel label = new FLabel("GetLivesButtonText", "DimboBodyStroke", FLoc.GetString("SendGiftButton"));
            label.PointSize = 36;
            label.Justify(FNode.Sides.Right, FNode.Sides.Middle);
            label.ShrinkToFitContainer(true, scoreSize);
            // Starts the label just past the heart icon, which is 65*0.75 = 48.75 wide and inset
            // by 10.
            label.AddConstraint(FNode.Sides.Left, null, FNode.Sides.Left, buttonHeight * 0.75f * 0.5f + 10);
            label.AddConstraint(FNode.Sides.Right, null, FNode.Sides.Right, -10);
            label.AddSimpleConstraintY(buttonHeight, null, FNode.Sides.Middle, FNode.Sides.Middle);
            mSendGiftButton.AddChild(label);
        }

        mSendGiftButton.AddSimpleConstraintX(buttonSizeX, null, FNode.Sides.Centre, FNode.Sides.Centre);
        // Anchored to the same bottom edge as the background but offset by panelHeight+5, 265 in
        // the example above, so the button clears the 260-high panel by 5 units.
        mSendGiftButton.AddSimpleConstraintY(buttonHeight, null, FNode.Sides.Bottom, FNode.Sides.Bottom, (panelHeight + 5) * -1);
        AddChild(mSendGiftButton);
    }

    public void HandleAddedToStage(FCampaignLevel level, FFacebookFriend friend)
    {
        if (friend == null)
        {
            return;
        }

        // Returns early on a null friend, leaving the previous contents in place.
        CalculateExtents();

        // The current player is highlighted. The ID is compared against the SNS user under Chinese
        // language and against the Facebook user otherwise.
        if (Yodo1Manager.IsLanguageChinese () && friend.ID == Yodo1SnsManager.Instance.snsUser.ID || !Yodo1Manager.IsLanguageChinese () && friend.ID == FFacebook.UserID) {
            mBackground.Color = cCurrentPlayersBackgroundColor;
        } else {
            mBackground.Color = cFriendBackgroundColor;
        }

        if (string.IsNullOrEmpty(friend.ProfileAtlasElementName))
        {
        	mPortrait.SetSprite(Yodo1Manager.IsLanguageChinese () ? "Yodo1ButtonSina.png" : "ButtonInternalFacebook.png");
        }
        else
        {
            // A name that is not found in the atlas leaves the sprite unchanged, so the portrait
            // shown before remains.
            if (Futile.AtlasManager.GetElementWithName(friend.ProfileAtlasElementName, true) != null)
            {
                mPortrait.SetSprite(friend.ProfileAtlasElementName);
            }
        }

        mName.Text = friend.Name;
        mName.CalculateExtents();
        mName.CreateTextQuads();
        mName.Visible = true;
        // Shortens the name in proportion to how far it overflows, with three characters of room
        // for the ellipsis. For example, with a width of 180, a TextWidth of 240 and 20
        // characters, the scale is 0.75 and textID is 15-3 = 12, so 12 characters plus "..." are
        // kept. A textID of zero or less keeps the full text. The result is not measured again.
        if (mName.TextWidth > mNameSizeX)
        {
            float scaleFactor = mNameSizeX / mName.TextWidth;
            int textID = (int)(mName.Text.Length * scaleFactor) - 3;
            if (textID > 0)
            {
                mName.Text = mName.Text.Remove(textID);
                mName.Text += "...";
            }
        }

        int score = friend.GetScoreForLevel(level.Name);
        mScore.Text = score.ToString();

        // The star count is derived from the score. For the current player it is raised to the
        // stored star count for the level when that is higher. This check uses the Friend
        // property, not the friend argument.
        int stars = level.ComputeStarCountForScore(score, false);

        if (Yodo1Manager.IsLanguageChinese () && Friend.ID == Yodo1SnsManager.Instance.snsUser.ID || !Yodo1Manager.IsLanguageChinese () && Friend.ID == FFacebook.UserID) {
            int friendStars = friend.GetStarsForLevel(level.Name);
            stars = System.Math.Max(stars, friendStars);
        }

        bool visible = true;

        // Only 1 to 3 stars have a sprite. Any other count, including 0, hides the badge.
        if (stars == 1)
        {
            mStars.SetSprite("ScoreStar1.png");
        }
        else if (stars == 2)
        {
            mStars.SetSprite("ScoreStar2.png");
        }
        else if (stars == 3)
        {
            mStars.SetSprite("ScoreStar3.png");
        }
        else
        {
            visible = false;
        }

        mStars.Visible = visible;

        Refresh();
    }

    public override void Refresh()
    {
        // The gift button is hidden whenever Friend is null. It is also hidden for the player's
        // own row and when PlayerData reports that a gift to that ID is not allowed. On the
        // Chinese path an empty ID also hides it.
        base.Refresh();
        bool visible =false;

        if (Friend != null) {
            if (Yodo1Manager.IsLanguageChinese()) {
                visible = !string.IsNullOrEmpty(Friend.ID) && !Yodo1SnsManager.Instance.snsUser.ID.Equals(Friend.ID) && FApp.PlayerData.CanSendGift(Friend.ID);
            } else {
                visible = Friend.ID != FFacebook.UserID && FApp.PlayerData.CanSendGift(Friend.ID);
            }
        }

        mSendGiftButton.Visible = visible;
    }

    protected void HandleSendGiftButton(FUIButton button, FTouch touch)
    {
        if (Friend == null)
        {
            return;
        }

        // This check rejects only the Facebook user ID, in both languages.
        if (Friend.ID == FFacebook.UserID)
        {
            return;
        }

        if (!FApp.PlayerData.CanSendGift(Friend.ID))
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");
        if (Yodo1Manager.IsLanguageChinese ()) {
            // Under Chinese language the life is sent through the Yodo1 SNS manager; otherwise a
            // Facebook request dialog carries a ReceiveLife payload, and its callbacks do nothing.
            Yodo1SnsManager.Instance.SendLife (Friend.ID);
        } else {
            FFacebook.ShowRequestDialog(FLoc.GetString("Requests.Facebook.SendLifeMessage"), FLoc.GetString("Requests.Facebook.SendLifeTitle"),
                                    "{\"type\":\"ReceiveLife\"}", Friend.ID, (string url) => { return; }, () => { return; });
        }

        // The gift is recorded and saved immediately after the send call, without waiting for any
        // callback. CanSendGift then governs whether the button shows on later Refresh calls.
        FApp.PlayerData.SetGiftSent(Friend.ID);
        FApp.PlayerData.Save();

        if (mSendGiftButton != null)
        {
            // Hides the button at once instead of waiting for the next Refresh.
            mSendGiftButton.Visible = false;
        }
    }

}
