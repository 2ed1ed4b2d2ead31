/*
 * Builds one row of a request list: a tinted background, a toggle, a sender portrait with a frame,
 * the sender's name, a details line and a type icon, all laid out by constraints sized from the
 * parent page. The constructor only stores the page; Initialize must then be called, and it
 * creates each child only when it is still null. A recycled entry therefore keeps its sprites and
 * labels, and just re-applies constraints, text and colours for the new request. A collider
 * covering the entry tints it on press, and on release flips the toggle and reports +1 or -1 to
 * the page's checked count.
 */
using UnityEngine;

public class FUIRequestEntry : FUIScrollListItem
{
    /// <summary>
    /// Both labels may shrink to fit their container, down to 14 from these starting sizes.
    /// </summary>
    public const float cNamePointSize = 36.0f;
    public const float cDetailsPointSize = 28.0f;

    protected FSlicedSprite mBackground;
    protected FUIToggleButton mToggle;
    protected FSprite mPortrait;
    protected FSlicedSprite mPortraitBorder;
    protected FLabel mFromName;
    protected FSprite mFromDFName;
    protected FLabel mDetails;
    protected FSprite mIcon;
    protected FUICollider mCollider;

    /// <summary>
    /// The page supplies BackgroundSize, ToggleButtonSize, EntrySize and EntryBorderSize, and
    /// receives checked-count changes from HandleRelease.
    /// </summary>
    protected FPageRequests mParent;
    protected FFacebookRequest mRequest;

    public FUIRequestEntry(FPageRequests parent)
    {
        
        mParent = parent;
        Cancel = false;
    }

    public FFacebookRequest Request
    {
        get { return mRequest; }
    }

    public bool Cancel
    {
        // Set to false in the constructor and not read anywhere in this class.
        get;
        set;
    }

    public bool IsChecked
    {
        // Before the first Initialize there is no toggle, so reads return false and writes are
        // dropped.
        get
        {
            if( mToggle != null )
            {
                return mToggle.Checked;
            }
            return false;
        }
        set
        {
            if( mToggle != null )
            {
                mToggle.Checked = value;
            }
        }
    }

    public void Initialize(FFacebookRequest request)
    {
        // Every child below is built only if null, but its constraints and AddChild calls run
        // again on each call.
        base.Initialize();
        this.mRequest = request;

        if( mBackground == null )
        {
            mBackground = new FSlicedSprite("ButtonInternal.png");
        }
        mBackground.AddSimpleConstraintX(mParent.BackgroundSize.x, null, Sides.WIDTH, Sides.WIDTH, 0, ScaleControls.SCALE_BOTH);
        mBackground.AddSimpleConstraintY(mParent.BackgroundSize.y, null, Sides.HEIGHT, Sides.HEIGHT, 0, ScaleControls.SCALE_BOTH);
        AddChild(mBackground);

        if (mToggle == null)
        {
            mToggle = new FUIToggleButton("ToggleRequest");
            mToggle.SetForeground("ButtonOn.png");
            mToggle.SetForegroundUnchecked("ButtonOff.png");
            mToggle.Checked = false;
        }
        // The toggle sits 10 units in from the background's left side.
        mToggle.AddSimpleConstraintX(mParent.ToggleButtonSize.x, mBackground, Sides.LEFT, Sides.LEFT, 10, ScaleControls.SCALE_BOTH);
        mToggle.AddSimpleConstraintY(mParent.ToggleButtonSize.y, mBackground, Sides.HEIGHT, Sides.HEIGHT, 0, ScaleControls.SCALE_BOTH);
        AddChild(mToggle);

        if( mCollider == null )
        {
            mCollider = new FUICollider("RequestPanelItem");
            // Handlers are attached inside the creation branch, so re-initialising a reused entry
            // does not subscribe them twice.
            mCollider.SignalPress += HandlePress;
            mCollider.SignalRelease += HandleRelease;
            mCollider.SignalCancel += HandleCancel;
            mCollider.ReleaseActivationDistance = 40;
        }
        mCollider.AddSimpleConstraintX(mParent.EntrySize.x, null, Sides.WIDTH, Sides.WIDTH, 0, ScaleControls.SCALE_BOTH);
        mCollider.AddSimpleConstraintY(mParent.EntrySize.y, null, Sides.HEIGHT, Sides.HEIGHT, 0, ScaleControls.SCALE_BOTH);
        AddChild(mCollider);

        if (mPortrait == null)
        {
            // Until a friend picture is known, the portrait shows the default social button,
            // chosen by the language check.
            mPortrait = new FSprite(Yodo1Manager.IsLanguageChinese() ? "Yodo1ButtonSina.png" : "ButtonInternalFacebook.png");
        }
        // The portrait is 95 square and placed 10 to the right of the toggle; its frame child is
        // 105 square, 10 larger.
        mPortrait.AddSimpleConstraintX(95, mToggle, Sides.RIGHT, Sides.LEFT, 10, ScaleControls.SCALE_BOTH);
        mPortrait.AddSimpleConstraintY(95, mBackground, Sides.HEIGHT, Sides.HEIGHT, 0, ScaleControls.SCALE_BOTH);
        if (mPortraitBorder == null)
        {
            mPortraitBorder = new FSlicedSprite("DialogFrame.png");
        }
        mPortraitBorder.AddSimpleConstraintX(105, null, Sides.WIDTH, Sides.WIDTH, 0, ScaleControls.SCALE_BOTH);
        mPortraitBorder.AddSimpleConstraintY(105, null, Sides.HEIGHT, Sides.HEIGHT, 0, ScaleControls.SCALE_BOTH);
        mPortrait.AddChild(mPortraitBorder);

        // Without a request the portrait is detached, but it stays built so a later Initialize
        // with a request can attach it again.
        if(mRequest != null )
        {
            AddChild(mPortrait);

            FFacebookFriend friend = Yodo1Manager.IsLanguageChinese() ? Yodo1SnsManager.Instance.FindFriendByID(mRequest.FromID) : FFacebook.FindFriendByID(mRequest.FromID);
            // The friend's profile element is used only when a friend is found and the atlas has
            // that element; otherwise the default button sprite is used.
            if (friend != null && Futile.AtlasManager.GetElementWithName(friend.ProfileAtlasElementName) != null)
            {
                mPortrait.SetSprite(friend.ProfileAtlasElementName);
            }
            else
            {
                mPortrait.SetSprite(Yodo1Manager.IsLanguageChinese() ? "Yodo1ButtonSina.png" : "ButtonInternalFacebook.png");
            }
        }
        else
        {
            RemoveChild(mPortrait);
        }
        
        if( mFromName == null )
        {
            mFromName = new FLabel("DimboBody", "");
            mFromName.PointSize = cNamePointSize;
            mFromName.Color = FLoc.GetFontColor("PageRequests.Name", FUtil.FromHex(Color, "4C260C"));
            mFromName.ShrinkToFitContainer(true, cNamePointSize, 14);
        }
        float nameWidth = 250;
        // The name row is 250 wide and 1.1 × 36 = 39.6 tall, with its top pulled down from the
        // background top by the page's border size.
        float nameHeight = 1.1f * cNamePointSize;
        mFromName.AddSimpleConstraintX(nameWidth, mPortrait, Sides.RIGHT, Sides.LEFT, 3, ScaleControls.SCALE_BOTH);
        mFromName.AddSimpleConstraintY(nameHeight, mBackground, Sides.TOP, Sides.TOP, -mParent.EntryBorderSize, ScaleControls.SCALE_BOTH);

        if( mDetails == null )
        {
            mDetails = new FLabel("DimboBody", "");
            mDetails.PointSize = cDetailsPointSize;
            mDetails.ClipAndWrap(true);
            mDetails.ShrinkToFitContainer(true, cDetailsPointSize, 14);
        }
        AddChild( mDetails );
        // The text is filled before the labels are constrained, so the shrink-to-fit labels
        // already hold their strings.
        CalculateText();

        AddChild(mFromName);
        mDetails.AddSimpleConstraintX(nameWidth, mFromName, Sides.LEFT, Sides.LEFT, 0, ScaleControls.SCALE_BOTH);
        // The details fill the height left over. For example, with an entry height of 120 and a
        // border of 10: 120 − 39.6 − 20 = 60.4.
        float detailsHeight = mParent.EntrySize.y - nameHeight - 2 * mParent.EntryBorderSize;
        mDetails.AddSimpleConstraintY(detailsHeight, mBackground, Sides.BOTTOM, Sides.BOTTOM, mParent.EntryBorderSize, ScaleControls.SCALE_BOTH);

        if( mIcon == null )
        {
            mIcon = new FSprite("IconCurrencyLife.png");
        }
        mIcon.AddSimpleConstraintX(80, mBackground, Sides.RIGHT, Sides.RIGHT, -10, ScaleControls.SCALE_BOTH);
        mIcon.AddSimpleConstraintY(80, mBackground, Sides.HEIGHT, Sides.HEIGHT, 0, ScaleControls.SCALE_BOTH);
        AddChild(mIcon);

        // Each request type picks a background tint, an icon and a localised details colour. Life
        // types use the life icon and episode types the totem; the default case uses the life icon
        // with the episode colour key.
        if (mRequest != null)
        switch (mRequest.RequestType)
        {
            case FFacebookRequestType.ReceiveLife:
                mBackground.Color = FUtil.FromHex(Color, "FFF2BB");
                mIcon.SetSprite("IconCurrencyLife.png");
                mDetails.Color = FLoc.GetFontColor("PageRequests.LifeDetails", FUtil.FromHex(Color, "808080"));
                break;
            case FFacebookRequestType.RequestLife:
                mBackground.Color = FUtil.FromHex(Color, "FFE161");
                mIcon.SetSprite("IconCurrencyLife.png");
                mDetails.Color = FLoc.GetFontColor("PageRequests.LifeDetails", FUtil.FromHex(Color, "808080"));
                break;
            case FFacebookRequestType.ReceiveEpisodeToken:
                mBackground.Color = FUtil.FromHex(Color, "DCFFFF");
                mIcon.SetSprite("TotemEpisode.png");
                mDetails.Color = FLoc.GetFontColor("PageRequests.EpisodeDetails", FUtil.FromHex(Color, "808080"));
                break;
            case FFacebookRequestType.RequestEpisodeToken:
                mBackground.Color = FUtil.FromHex(Color, "94DEFF");
                mIcon.SetSprite("TotemEpisode.png");
                mDetails.Color = FLoc.GetFontColor("PageRequests.EpisodeDetails", FUtil.FromHex(Color, "808080"));
                break;
            case FFacebookRequestType.AskLifeRequest:
                mBackground.Color = FUtil.FromHex(Color, "FFF2BB");
                mIcon.SetSprite("IconCurrencyLife.png");
                mDetails.Color = FLoc.GetFontColor("PageRequests.LifeDetails", FUtil.FromHex(Color, "808080"));
                break;
            case FFacebookRequestType.AskEpisodeTokenRequest:
                mBackground.Color = FUtil.FromHex(Color, "94DEFF");
                mIcon.SetSprite("TotemEpisode.png");
                mDetails.Color = FLoc.GetFontColor("PageRequests.EpisodeDetails", FUtil.FromHex(Color, "808080"));
                break;
            default:
                mBackground.Color = FUtil.FromHex(Color, "EDD92D");
                mIcon.SetSprite("IconCurrencyLife.png");
                mDetails.Color = FLoc.GetFontColor("PageRequests.EpisodeDetails", FUtil.FromHex(Color, "808080"));
                break;
        }

        // Lays out the newly added constraints right away rather than waiting for the next resize.
        HandleResize();
    }

    protected void CalculateText()
    {
        // Without a request the labels keep whatever text they last held.
        if( mRequest == null )
        {
            return;
        }

        if( mFromName != null )
        {
            mFromName.Text = mRequest.FromName;
        }
        if( mDetails != null )
        {
            if( mRequest.RequestType == FFacebookRequestType.AskLifeRequest )
            {
                mDetails.Text = FLoc.GetString("SNS.RequestLife.Details");
            }
            else if( mRequest.RequestType == FFacebookRequestType.AskEpisodeTokenRequest )
            {
                mDetails.Text = FLoc.GetString("Requests.Facebook.RequestEpisodeTokenMessage");
            }
            else
            {
                // The key is built from the enum name, so ReceiveLife reads
                // "Requests.Details.ReceiveLife"; the two ask types use their own keys instead.
                mDetails.Text = FLoc.GetString("Requests.Details." + mRequest.RequestType.ToString());
            }
        }
    }

    public override void HandleResize()
    {
        // The entry is recentred only when constraints exist and the extents compute; children are
        // resized in every case.
        if (HasConstraints() && CalculateExtents())
        {
            Position = mExtents.center;
            // Extents are floored to whole units, so 300.7 × 120.2 becomes a 300 × 120 collider.
            mCollider.SetSize(Mathf.FloorToInt(mExtents.width), Mathf.FloorToInt(mExtents.height));
        }
        for (int i = 0; i < mChildNodes.Count; ++i)
        {
            mChildNodes[i].HandleResize();
        }
    }

    protected void HandlePress(FUICollider collider, FTouch touch)
    {
        // Darkens the entry to 0.8 grey over 0.025 s; release and cancel tween it back to white
        // over 0.05 s.
        Go.to(this, 0.025f, new GoTweenConfig().colorProp("Color", new Color(0.8f, 0.8f, 0.8f)));
    }

    protected void HandleRelease(FUICollider collider, FTouch touch)
    {
        Go.to(this, 0.05f, new GoTweenConfig().colorProp("Color", Color.white));
        if (mToggle != null)
        {
            // The toggle flips only on release, and the page count moves by +1 when it ends up
            // checked and by −1 when unchecked.
            mToggle.Checked = !mToggle.Checked;
            mParent.UpdateCheckedCount(mToggle.Checked ? 1 : -1);
        }
    }

    protected void HandleCancel(FUICollider collider, FTouch touch)
    {
        // A cancelled touch only restores the tint; it leaves the toggle and the page count
        // unchanged.
        Go.to(this, 0.05f, new GoTweenConfig().colorProp("Color", Color.white));
    }
}
