/*
 * Builds a modal credits dialog over a full-screen backdrop: a 700x640 panel holding a background,
 * a tiled top pattern, a title, a close button and a vertically scrolling list. Initialize builds
 * these once and fills the list from the "Data/TextNuggets" XML asset, keeping only elements whose
 * Category is "Credit" in any letter case. Each entry becomes an FCreditsListItem whose height
 * comes from its measured, wrapped description. Layout and HandleAddedToStage call
 * RefreshListSize, which measures every item again, lays the list out and returns it to its
 * minimum scroll position. The close button and the Android back button both fade the dialog out.
 */
using System;
using System.Xml;
using System.Text.RegularExpressions;
using UnityEngine;

public class FPageCredits : FUIPage
{
    protected FNode mDialog;
    protected FMapLevelGridTiledSprite mTopPattern;
    protected FLabel mTitleLabel;
    protected FUIButton mCloseButton;
    protected FUIScrollList mScrollList;
    protected String mBackgroundTexture = "DialogBG01.png";
    /// <summary>
    /// Only a starting size: RefreshListSize overwrites it with the list's real extents.
    /// </summary>
    protected Vector2 mScrollListSize = new Vector2(660,510);
    protected Vector2 mScrollListItemSize = new Vector2(640,200);
    /// <summary>
    /// Passed to every item and added below its description text.
    /// </summary>
    protected float mBetweenItemSpacing = 60.0f;

    public FPageCredits() : base("Credits")
    {
    }

    public override void Initialize()
    {
        DarkenLowerPages = true;
        base.Initialize();

        // It has no press handler, so tapping outside the dialog does not close the page; only the
        // close button or the Android back button does.
        FUICollider collider = new FUICollider("CreditsCollider");
        collider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        collider.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Scale);
        collider.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Scale);
        AddChild(collider);

        mDialog = new FNode("CreditsDialog");
        mDialog.AddSimpleConstraintX(700, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Scale);
        mDialog.AddSimpleConstraintY(640, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Scale);
        AddChild(mDialog);

        // Stretched to all four edges of the dialog.
        FSlicedSprite background = new FSlicedSprite(mBackgroundTexture);
        background.AddConstraint(Sides.Left, null, Sides.Left, 0.0f, ScaleControls.Scale);
        background.AddConstraint(Sides.Right, null, Sides.Right, 0.0f, ScaleControls.Scale);
        background.AddConstraint(Sides.Top, null, Sides.Top, 0.0f, ScaleControls.Scale);
        background.AddConstraint(Sides.Bottom, null, Sides.Bottom, 0.0f, ScaleControls.Scale);
        mDialog.AddChild(background);

        if (mTopPattern == null)
        {
            mTopPattern = new FMapLevelGridTiledSprite();
            mTopPattern.Color = Color.FromHex("FFD16C");
            mTopPattern.Angle = 90;
            mTopPattern.Alpha = 0.6f;
        }
        // 680/216 = 3.15 is truncated to 3 repeats, so the tile length becomes 680/3 ≈ 226.67 and
        // three tiles fill the width exactly; the X offset is then -340 + 113.33 ≈ -226.67.
        float height = 216;
        float width = 680;
        int repeats = (int)(width / height);
        height = width / repeats;
        // Clears the pattern first so a reused pattern is rebuilt from scratch.
        mTopPattern.ClearBackground();
        mTopPattern.SetBackground("DialogPattern.png", 75, height, new Vector2(1, repeats));
        mTopPattern.AddSimpleConstraintX(width, null, Sides.Center, Sides.Center, ((float)-width / 2) + ((float)height / 2), ScaleControls.Scale);
        mTopPattern.AddSimpleConstraintY(75, null, Sides.Top, Sides.Top, -30, ScaleControls.Scale);
        mDialog.AddChild(mTopPattern);

        mTitleLabel = new FLabel("DimboBody", FLoc.GetString("Credits"));
        mTitleLabel.PointSize = 64;
        mTitleLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle", Color.FromHex("4C260C"));
        mTitleLabel.AddSimpleConstraintX(430, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Scale);
        mTitleLabel.AddSimpleConstraintY(64, null, Sides.Top, Sides.Top, -30.0f, ScaleControls.Scale);
        mDialog.AddChild(mTitleLabel);

        mCloseButton = new FUIButton(Name + "CloseButton");
        mCloseButton.SetColliderSizeScale(2.0f, 2.0f); // Make the button easier to press
        mCloseButton.SetBackground("Close03.png");
        mCloseButton.HandleRelease += HandleCloseButton;
        mCloseButton.AddSimpleConstraintX(56, null, Sides.Right, Sides.Right, -24, ScaleControls.Scale);
        mCloseButton.AddSimpleConstraintY(56, null, Sides.Top, Sides.Top, -24, ScaleControls.Scale);
        mDialog.AddChild(mCloseButton);

        mScrollList = new FUIScrollList("CreditsScrollList");
        mScrollList.Initialize(mScrollListSize, mScrollListItemSize);
        mScrollList.AddSimpleConstraintX(mScrollListSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Scale);
        // The list's height is set by these two edges, 30 below the title and 30 above the dialog
        // bottom, not by mScrollListSize.y; this is why RefreshListSize reads the size back from
        // the extents.
        mScrollList.AddConstraint(Sides.Top, mTitleLabel, Sides.Bottom, -30, ScaleControls.Scale);
        mScrollList.AddConstraint(Sides.Bottom, null, Sides.Bottom, 30, ScaleControls.Scale);
        mDialog.AddChild(mScrollList);
        
        mScrollList.ClipToExtents = true;
        mScrollList.CanScrollX = false;
        mScrollList.CanScrollY = true;

        TransitionStyle = TransitionStyles.Fade;

        // Applies the constraints before the list is filled.
        HandleResize();

        AddCreditsItemsToList();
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
        RefreshListSize();
    }

    protected void HandleCloseButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        TransitionOut(mDialog);
    }

    public override bool HandleAndroidBackButton()
    {
        TransitionOut(mDialog);
        return true;
    }

    protected void AddCreditsItemsToList()
    {
        // Clears the list first, so calling this again does not duplicate entries.
        mScrollList.RemoveItems();

        XmlElement root = FUtil.LoadXmlAsset("Data/TextNuggets");
        // If the asset fails to load, the list stays empty but is still laid out and scrolled
        // below.
        if (root != null)
        {
            foreach (XmlNode child in root.ChildNodes)
            {
                // Skips comments, whitespace and other non-element nodes.
                if(child.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                XmlElement element = child as XmlElement; 

                string category = element.GetAttrib("Category");
                if (string.IsNullOrEmpty(category))
                {
                    continue;
                }

                if (string.Compare(category, "Credit", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    string title = element.GetAttrib("Title");
                    string locTitle = element.GetAttrib("LocTitle");
                    // A literal Title takes priority; LocTitle is looked up only when Title is not
                    // valid. The text uses the same rule.
                    if (!FUtil.Valid(title) && FUtil.Valid(locTitle))
                    {
                        title = FLoc.GetString(locTitle);
                    }

                    string text = element.GetAttrib("Text");
                    string locText = element.GetAttrib("LocText");
                    if (!FUtil.Valid(text) && FUtil.Valid(locText))
                    {
                        text = FLoc.GetString(locText);
                    }
                    if (!string.IsNullOrEmpty(text))
                    {
                        // Turns escape sequences such as \n written in the attribute into real
                        // characters, so the XML can contain line breaks.
                        text = Regex.Unescape(text);
                    }

                    FCreditsListItem item = new FCreditsListItem();
                    item.Initialize();
                    // Each item gets the list's item size as its suggested width; SetData measures
                    // its real height.
                    item.SetData(mScrollListItemSize, title, text, mBetweenItemSpacing);
                    mScrollList.AddItem(item);
                }
            }
        }

        // Lays the list out, resizes its container and scrolls to the minimum position so it opens
        // at the first entry.
        mScrollList.LayoutVertical(mScrollListSize, mScrollListItemSize);
        mScrollList.Container.HandleResize();
        mScrollList.SetScrollPosition(new Vector2(mScrollList.MinScrollX, mScrollList.MinScrollY));
    }

    protected void RefreshListSize()
    {
        // Items that are not FCreditsListItem are left unmeasured.
        int itemCount = mScrollList.GetNumItems();
        for (int i = 0; i < itemCount; i++)
        {
            FUIScrollListItem item = mScrollList.GetItem(i);
            if (item != null && item is FCreditsListItem)
            {
                FCreditsListItem creditItem = item as FCreditsListItem;
                creditItem.RefreshSize();
            }
        }

        // Takes the size from the extents, because the constraints, not this field, decide how
        // large the list is.
        mScrollListSize.x = mScrollList.Extents.width;
        mScrollListSize.y = mScrollList.Extents.height;

        mScrollList.LayoutVertical(mScrollListSize, mScrollListItemSize);
        mScrollList.Container.HandleResize();
        mScrollList.SetScrollPosition(new Vector2(mScrollList.MinScrollX, mScrollList.MinScrollY));
    }
}

/// <summary>
/// Scroll list item with a title and, beneath it, a wrapped description label; its ItemSize height
/// grows with the measured text.
/// </summary>
public class FCreditsListItem : FUIScrollListItem
{
    /// <summary>
    /// Left margin of the title, and also the gap between the title and the description.
    /// </summary>
    protected float cTitleBorder = 15.0f;
    /// <summary>
    /// Title height used in the ItemSize total; it matches the 48-point title height constraint.
    /// </summary>
    protected float cTitleHeight = 48.0f;
    /// <summary>
    /// Left margin of the description; the description width is the item width minus twice this
    /// value.
    /// </summary>
    protected float cTextBorder = 40.0f;

    protected FLabel mTitleLabel;
    protected FLabel mDescriptionLabel;

    protected Vector2 mSuggestedSize = new Vector2(100, 20);
    protected float mBetweenItemSpacing = 20.0f;
    
    public FCreditsListItem()
    {
    }

    /// <summary>
    /// Labels are created on the first call and reused afterwards, so SetData can be called again
    /// to change the text and size.
    /// </summary>
    public void SetData(Vector2 size, string title, string description, float betweenItemSpacing)
    {
        mSuggestedSize = size;
        mBetweenItemSpacing = betweenItemSpacing;

        if (mTitleLabel == null)
        {
            mTitleLabel = new FLabel("DimboBodyStroke", string.Empty);
            mTitleLabel.PointSize = 48.0f;
            mTitleLabel.Color = Color.white;
            mTitleLabel.JustificationX = FNode.Sides.Left;
        }
        mTitleLabel.Text = title;
        mTitleLabel.AddSimpleConstraintX(size.x - (cTitleBorder * 2), null, Sides.Left, Sides.Left, cTitleBorder, ScaleControls.Scale);
        mTitleLabel.AddSimpleConstraintY(48, null, Sides.Top, Sides.Top, 0, ScaleControls.Scale);
        AddChild(mTitleLabel);

        if (mDescriptionLabel == null)
        {
            mDescriptionLabel = new FLabel("DimboBody", string.Empty);
            mDescriptionLabel.PointSize = 36.0f;
            mDescriptionLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultBody", Color.FromHex("BD742A"));
            mDescriptionLabel.JustificationX = FNode.Sides.Left;
            mDescriptionLabel.JustificationY = FNode.Sides.Top;
            mDescriptionLabel.ClipAndWrap(true);
        }
        mDescriptionLabel.AddSimpleConstraintX(size.x - (cTextBorder * 2), null, Sides.Left, Sides.Left, cTextBorder, ScaleControls.Scale);
        // The height of 100 is provisional; RefreshSize replaces it with the measured text height.
        mDescriptionLabel.AddSimpleConstraintY(100, mTitleLabel, Sides.Bottom, Sides.Top, -cTitleBorder, ScaleControls.Scale);
        AddChild(mDescriptionLabel);

        // Assigned before RefreshSize because the measurement reads this text.
        mDescriptionLabel.Text = description;

        RefreshSize();
    }

    /// <summary>
    /// Item width 640 gives a clip width of 640 - 80 = 560; at an x scale of 2 it becomes 280, so
    /// the text wraps at the same width on screen. Scales near zero are not divided by.
    /// CreateTextQuads rebuilds the text so TextHeight reflects the new wrapping.
    /// </summary>
    public void RefreshSize()
    {
        float newTextHeight = 0;

        //get height of mDescriptionLabel
        if (mDescriptionLabel != null)
        {
            if (!String.IsNullOrEmpty(mDescriptionLabel.Text))
            {
                float clipWidth = mSuggestedSize.x - (cTextBorder * 2);
                if (mDescriptionLabel.LocalScale.x > FUtil.Epsilon)
                {
                    clipWidth /= mDescriptionLabel.LocalScale.x;
                }
                mDescriptionLabel.TextParams.ClipWidth = clipWidth;
                mDescriptionLabel.CreateTextQuads();
                newTextHeight = mDescriptionLabel.TextHeight;
            }
            mDescriptionLabel.AddSimpleConstraintY(newTextHeight, mTitleLabel, Sides.Bottom, Sides.Top, -cTitleBorder, ScaleControls.Scale);
        }

        // A text height of 100 with a spacing of 60 gives 48 + 15 + 100 + 60 = 223; an empty
        // description gives 123.
        ItemSize = new Vector2(mSuggestedSize.x, cTitleHeight + cTitleBorder + newTextHeight + mBetweenItemSpacing);
    }
}
