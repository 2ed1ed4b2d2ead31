/*
 * Draws a vertical score meter for a campaign level: a progress bar rotated upright, three star
 * icons placed along it, and optional score-threshold and gold-reward labels beside the stars. A
 * ScaleHandler subclass, chosen through BarScale, turns a score and the level's bronze, silver and
 * gold thresholds into a fill fraction and a foreground image, and also gives each star's offset
 * along the bar. Initialize must run first: it builds or reuses every child node, sets their
 * constraints, picks the handler and attaches the children. Each later Update call recomputes the
 * fill, moves the stars, shows or hides the label groups, and darkens, brightens or flashes the
 * stars. The flash animations are kept in fields so that they are not started twice and so they
 * can be stopped when the node leaves the stage.
 */
using System;
using UnityEngine;

public class FStarBar : FNode {
    public enum ScaleType {
        Fixed,
        Bisected,
        CalibratedBisected
    }

    /// <summary>
    /// Strategy base for the meter. Update must run before Progress and Foreground are read,
    /// because both are left at their defaults (0 and null) until it does. Progress is a 0 to 1
    /// fill fraction for the bar.
    /// </summary>
    public abstract class ScaleHandler {
        public float Progress { get { return this.mProgress; } }
        public string Foreground { get { return this.mForeground; } }

        protected float mProgress;
        protected string mForeground;

        public abstract ScaleType Type { get; }
        public abstract void Update(FCampaignLevel level, int attainedScore);
        public abstract void PositionStars(FCampaignLevel level, float height, out float star1Y, out float star2Y, out float star3Y);

        protected ScaleHandler() { }

        /// <summary>
        /// Maps each enum value to a new handler instance. For a value outside the enum it returns
        /// null, and FStarBar.Update then returns early without drawing anything.
        /// </summary>
        public static ScaleHandler GetHandler(ScaleType type) {
            switch (type) {
            case ScaleType.Fixed: return new FixedScaleHandler();
            case ScaleType.Bisected: return new BisectedScaleHandler();
            case ScaleType.CalibratedBisected: return new CalibratedBisectedScaleHandler();
            default: return null;
            }
        }
    }

    /// <summary>
    /// Splits the bar into three equal thirds: zero to bronze, bronze to silver, and silver to
    /// gold. Each third fills linearly.
    /// </summary>
    public class FixedScaleHandler : ScaleHandler {
        public override ScaleType Type { get { return ScaleType.Fixed; } }

        public FixedScaleHandler() : base() { }

        /// <summary>
        /// Example with bronze 100, silver 200, gold 400 and score 300: the silver branch gives 2/3
        /// + (100/200)·(1/3) ≈ 0.833. A score of 50 gives (50/100)·(1/3) ≈ 0.167. Any score at or
        /// above gold is clamped to 1.
        /// </summary>
        public override void Update(FCampaignLevel level, int attainedScore) {
            float bronzeScore = (float)level.BronzeScore;
            float silverScore = (float)level.SilverScore;
            float goldScore = (float)level.GoldScore;
            float score = (float)attainedScore;
            // The gold threshold is tested first, so when thresholds are equal the higher tier
            // wins.
            if (attainedScore >= goldScore) {
                this.mProgress = 1f;
                this.mForeground = "SocialMeterTopThreeStar.png";
            } else if (attainedScore >= silverScore) {
                this.mProgress = (2f / 3f) + ((score - silverScore) / (goldScore - silverScore)) * (1f / 3f);
                this.mForeground = "SocialMeterTopTwoStar.png";
            } else if (attainedScore >= bronzeScore) {
                this.mProgress = (1f / 3f) + ((score - bronzeScore) / (silverScore - bronzeScore)) * (1f / 3f);
                this.mForeground = "SocialMeterTopOneStar.png";
            } else {
                this.mProgress = (score / bronzeScore) * (1f / 3f);
                this.mForeground = "SocialMeterTopOneStar.png";
            }
        }

        /// <summary>
        /// Places the stars at one third, two thirds and the full height, matching the tier
        /// boundaries computed in Update.
        /// </summary>
        public override void PositionStars(FCampaignLevel level, float height, out float star1Y, out float star2Y, out float star3Y) {
            star1Y = height * (1f / 3f);
            star2Y = height * (2f / 3f);
            star3Y = height;
        }
    }

    /// <summary>
    /// Splits the bar into two halves, bronze to silver and silver to gold. The bronze star
    /// therefore sits at the very bottom of the bar.
    /// </summary>
    public class BisectedScaleHandler : ScaleHandler {
        public override ScaleType Type { get { return ScaleType.Bisected; } }

        public BisectedScaleHandler() : base() { }

        /// <summary>
        /// Example with bronze 100, silver 200, gold 400 and score 300: 0.5 + (100/200)/2 = 0.75. A
        /// score of 150 gives ((150 − 100)/100)/2 = 0.25. This method has no separate branch for
        /// scores below bronze.
        /// </summary>
        public override void Update(FCampaignLevel level, int attainedScore) {
            float bronzeScore = (float)level.BronzeScore;
            float silverScore = (float)level.SilverScore;
            float goldScore = (float)level.GoldScore;
            float score = (float)attainedScore;
            if (attainedScore >= goldScore) {
                this.mProgress = 1f;
                this.mForeground = "SocialMeterTopThreeStar.png";
            } else if (attainedScore >= silverScore) {
                this.mProgress = (1f / 2f) + ((score - silverScore) / (goldScore - silverScore)) / 2f;
                this.mForeground = "SocialMeterTopTwoStar.png";
            } else {
                this.mProgress = ((score - bronzeScore) / (silverScore - bronzeScore)) / 2f;
                this.mForeground = "SocialMeterTopOneStar.png";
            }
        }

        public override void PositionStars(FCampaignLevel level, float height, out float star1Y, out float star2Y, out float star3Y) {
            star1Y = 0;
            star2Y = height / 2;
            star3Y = height;
        }
    }

    /// <summary>
    /// Uses the same halves and star positions as BisectedScaleHandler, but scales the fill inside
    /// each half by MULTIPLIER. As a result, the bar only reaches a star's position once that
    /// star's threshold is actually met.
    /// </summary>
    public class CalibratedBisectedScaleHandler : BisectedScaleHandler {
        protected const float MULTIPLIER = 0.8f;

        /// <summary>
        /// This returns ScaleType.Bisected, not CalibratedBisected, and BarScale's getter and
        /// setter compare against this value.
        /// </summary>
        public override ScaleType Type { get { return ScaleType.Bisected; } }

        public CalibratedBisectedScaleHandler() : base() { }

        /// <summary>
        /// First runs the bisected calculation, then rescales the result. Example with bronze 100,
        /// silver 200, gold 400: a score of 150 goes from 0.25 to 0.25·0.8 = 0.2, and a score of
        /// 300 gives 0.5 + 0.5·0.5·0.8 = 0.7. A score at or above gold keeps the base value of 1.
        /// Foreground is not changed and stays whatever the base call set.
        /// </summary>
        public override void Update(FCampaignLevel level, int attainedScore) {
            base.Update(level, attainedScore);
            float silverScore = (float)level.SilverScore;
            float goldScore = (float)level.GoldScore;
            float score = (float)attainedScore;
            if (attainedScore < silverScore) {
                this.mProgress = this.mProgress * MULTIPLIER;
            }else if (attainedScore < goldScore) {
                this.mProgress = (1f / 2f) + ((score - silverScore) / (goldScore - silverScore)) * (1f / 2f) * MULTIPLIER;
            }
        }
    }

    /// <summary>
    /// Assigned in every FStarBar constructor call. It is static, so all instances share the latest
    /// value.
    /// </summary>
    public static Color cGoldLabelColor;
    public static float cStarIconSize = 64f;
    public static float cGoldIconSize = 32f;
    public static Vector2 cThresholdSize = new Vector2(80f, 30f);
    public static Vector2 cGoldSize = new Vector2(80f, 30f);
    public static float cPadding = 10f;
    /// <summary>
    /// Used as the starting point size for every label. ShrinkToFitContainer can reduce a label's
    /// text down to 14 points.
    /// </summary>
    protected const float cTextPointSize = 32f;

    public bool ShowThresholds { get; set; }
    public bool ShowGold { get; set; }
    public bool ShowStars { get; set; }
    /// <summary>
    /// Setting this property replaces the handler only when none exists or the new value differs
    /// from the current handler's Type. The getter reads the handler directly, so it needs
    /// Initialize, or an earlier set, to have run first.
    /// </summary>
    public ScaleType BarScale {
        get { return this.mScaleHandler.Type; }
        set {
            if (this.mScaleHandler == null || value != this.mScaleHandler.Type) {
                this.mScaleHandler = ScaleHandler.GetHandler(value);
            }
        }
    }

    protected FUIProgressBar mStarBar;
    protected FSlicedSprite mStarBarOverlay;
    protected FSprite mStarIcon1;
    protected FSprite mStarIcon2;
    protected FSprite mStarIcon3;
    protected FNodeAction mStarIcon1Action;
    protected FNodeAction mStarIcon2Action;
    protected FNodeAction mStarIcon3Action;
    protected FLabel mStarThreshold2;
    protected FLabel mStarThreshold3;
    protected FLabel mStarGold1;
    protected FLabel mStarGold2;
    protected FLabel mStarGold3;
    protected FSprite mGoldIcon1;
    protected FSprite mGoldIcon2;
    protected FSprite mGoldIcon3;
    protected Vector2 mSize;
    /// <summary>
    /// Rebuilt on every Update from the level passed in and the two score arguments.
    /// </summary>
    protected int mHeight;
    protected ScaleHandler mScaleHandler;
    protected FCampaignLevel mLevel;
    protected int mAttainedScore;
    protected int mCurrentScore;

    public FStarBar() {
        cGoldLabelColor = FUtil.FromHex(this.Color, "fff49e");
    }

    /// <summary>
    /// Each child node is created only if its field is still null, so a second call reuses the
    /// existing nodes and only reapplies their constraints. ShowGold and ShowStars are read here to
    /// choose label anchors, so they should be set before this call. The bar is rotated 270
    /// degrees. Its horizontal constraint therefore uses size.y and its vertical constraint uses
    /// size.x.
    /// </summary>
    public void Initialize(Vector2 size, ScaleType scaleType = ScaleType.CalibratedBisected) {
        this.mSize = size;
        if (this.mStarBar == null) {
            this.mStarBar = new FUIProgressBar(string.Empty);
            this.mStarBar.SetPercentage(0f, true, true);
        }
        this.mStarBar.AddSimpleConstraintX(this.mSize.y, null, Sides.MiddleX, Sides.MiddleX, 0, ScaleControls.Both);
        this.mStarBar.AddSimpleConstraintY(this.mSize.x, null, Sides.Top, Sides.Top, 0, ScaleControls.Both);
        this.mStarBar.Rotation = 270f;
        if (this.mStarBarOverlay == null) {
            this.mStarBarOverlay = new FSlicedSprite("AgeBarBG.png");
        }
        this.mStarBarOverlay.AddSimpleConstraintX(this.mSize.y, this.mStarBar, Sides.MiddleX, Sides.MiddleX, 1, ScaleControls.Both);
        // The overlay is made 3 units longer than the bar along the bar's length and is centred on
        // the bar.
        this.mStarBarOverlay.AddSimpleConstraintY(this.mSize.x + 3, this.mStarBar, Sides.MiddleY, Sides.MiddleY, 0, ScaleControls.Both);
        this.mStarBarOverlay.Rotation = 270f;
        if (this.mStarIcon1 == null) {
            this.mStarIcon1 = new FSprite("ScoreStar1.png");
        }
        // Only the horizontal placement of the stars is set here. Their position along the bar
        // depends on the handler and the bar's extents, so Update sets their vertical constraint.
        this.mStarIcon1.AddSimpleConstraintX(cStarIconSize, this.mStarBar, Sides.MiddleX, Sides.MiddleX, 0, ScaleControls.Both);
        if (this.mStarIcon2 == null) {
            this.mStarIcon2 = new FSprite("ScoreStar2.png");
        }
        this.mStarIcon2.AddSimpleConstraintX(cStarIconSize, this.mStarBar, Sides.MiddleX, Sides.MiddleX, 0, ScaleControls.Both);
        if (this.mStarIcon3 == null) {
            this.mStarIcon3 = new FSprite("ScoreStar3.png");
        }
        this.mStarIcon3.AddSimpleConstraintX(cStarIconSize, this.mStarBar, Sides.MiddleX, Sides.MiddleX, 0, ScaleControls.Both);

        Sides goldConstraintY;
        float goldPaddingY;
        // When both gold and stars are shown, the threshold labels and the gold rows use different
        // anchor sides and small opposite offsets (+3 and −3) on the star icon, rather than both
        // using its middle.
        if (this.ShowGold) {
            goldConstraintY = Sides.Bottom;
            goldPaddingY = 3;
        } else {
            goldConstraintY = Sides.MiddleY;
            goldPaddingY = 0;
        }

        float starPaddingY;
        Sides starConstraintY;
        if (this.ShowStars) {
            starConstraintY = Sides.Top;
            starPaddingY = -3;
        } else {
            starConstraintY = Sides.MiddleY;
            starPaddingY = 0;
        }

        if (this.mStarThreshold2 == null) {
            this.mStarThreshold2 = new FLabel("DimboBodyStroke", string.Empty);
            this.mStarThreshold2.PointSize = cTextPointSize;
            this.mStarThreshold2.ShrinkToFitContainer(true, cTextPointSize, 14f);
            this.mStarThreshold2.Justify(Sides.Left, Sides.MiddleY);
        }
        this.mStarThreshold2.AddSimpleConstraintX(cThresholdSize.x, this.mStarIcon2, Sides.Right, Sides.Left, cPadding, ScaleControls.Both);
        this.mStarThreshold2.AddSimpleConstraintY(cThresholdSize.y, this.mStarIcon2, Sides.MiddleY, goldConstraintY, goldPaddingY, ScaleControls.Both);
        if (this.mStarThreshold3 == null) {
            this.mStarThreshold3 = new FLabel("DimboBodyStroke", string.Empty);
            this.mStarThreshold3.PointSize = cTextPointSize;
            this.mStarThreshold3.ShrinkToFitContainer(true, cTextPointSize, 14f);
            this.mStarThreshold3.Justify(Sides.Left, Sides.MiddleY);
        }
        this.mStarThreshold3.AddSimpleConstraintX(cThresholdSize.x, this.mStarIcon3, Sides.Right, Sides.Left, cPadding, ScaleControls.Both);
        this.mStarThreshold3.AddSimpleConstraintY(cThresholdSize.y, this.mStarIcon3, Sides.MiddleY, goldConstraintY, goldPaddingY, ScaleControls.Both);

        if (this.mGoldIcon1 == null) {
            this.mGoldIcon1 = new FSprite("IconCurrencyGold.png");
        }
        this.mGoldIcon1.AddSimpleConstraintX(cGoldIconSize, this.mStarIcon1, Sides.Right, Sides.Left, cPadding, ScaleControls.Both);
        this.mGoldIcon1.AddSimpleConstraintY(cGoldIconSize, this.mStarIcon1, Sides.MiddleY, Sides.MiddleY, 0, ScaleControls.Both);
        if (this.mGoldIcon2 == null) {
            this.mGoldIcon2 = new FSprite("IconCurrencyGold.png");
        }
        this.mGoldIcon2.AddSimpleConstraintX(cGoldIconSize, this.mStarIcon2, Sides.Right, Sides.Left, cPadding, ScaleControls.Both);
        this.mGoldIcon2.AddSimpleConstraintY(cGoldIconSize, this.mStarIcon2, Sides.MiddleY, starConstraintY, starPaddingY, ScaleControls.Both);
        if (this.mGoldIcon3 == null) {
            this.mGoldIcon3 = new FSprite("IconCurrencyGold.png");
        }
        this.mGoldIcon3.AddSimpleConstraintX(cGoldIconSize, this.mStarIcon3, Sides.Right, Sides.Left, cPadding, ScaleControls.Both);
        this.mGoldIcon3.AddSimpleConstraintY(cGoldIconSize, this.mStarIcon3, Sides.MiddleY, starConstraintY, starPaddingY, ScaleControls.Both);

        if (this.mStarGold1 == null) {
            this.mStarGold1 = new FLabel("DimboBodyStroke", string.Empty);
            this.mStarGold1.PointSize = cTextPointSize;
            this.mStarGold1.ShrinkToFitContainer(true, cTextPointSize, 14f);
            this.mStarGold1.Justify(Sides.Left, Sides.MiddleY);
            this.mStarGold1.Color = cGoldLabelColor;
        }
        this.mStarGold1.AddSimpleConstraintX(cGoldSize.x, this.mGoldIcon1, Sides.Right, Sides.Left, 0, ScaleControls.Both);
        this.mStarGold1.AddSimpleConstraintY(cGoldSize.y, this.mGoldIcon1, Sides.MiddleY, Sides.MiddleY, 0, ScaleControls.Both);
        if (this.mStarGold2 == null) {
            this.mStarGold2 = new FLabel("DimboBodyStroke", string.Empty);
            this.mStarGold2.PointSize = cTextPointSize;
            this.mStarGold2.ShrinkToFitContainer(true, cTextPointSize, 14f);
            this.mStarGold2.Justify(Sides.Left, Sides.MiddleY);
            this.mStarGold2.Color = cGoldLabelColor;
        }
        this.mStarGold2.AddSimpleConstraintX(cGoldSize.x, this.mGoldIcon2, Sides.Right, Sides.Left, 0, ScaleControls.Both);
        this.mStarGold2.AddSimpleConstraintY(cGoldSize.y, this.mGoldIcon2, Sides.MiddleY, Sides.MiddleY, 0, ScaleControls.Both);
        if (this.mStarGold3 == null) {
            this.mStarGold3 = new FLabel("DimboBodyStroke", string.Empty);
            this.mStarGold3.PointSize = cTextPointSize;
            this.mStarGold3.ShrinkToFitContainer(true, cTextPointSize, 14f);
            this.mStarGold3.Justify(Sides.Left, Sides.MiddleY);
            this.mStarGold3.Color = cGoldLabelColor;
        }
        this.mStarGold3.AddSimpleConstraintX(cGoldSize.x, this.mGoldIcon3, Sides.Right, Sides.Left, 0, ScaleControls.Both);
        this.mStarGold3.AddSimpleConstraintY(cGoldSize.y, this.mGoldIcon3, Sides.MiddleY, Sides.MiddleY, 0, ScaleControls.Both);

        // The handler is chosen after the layout is set up but before the children are attached.
        // Update returns early until a handler exists.
        this.BarScale = scaleType;
        this.AddChild(this.mStarBar);
        this.AddChild(this.mStarBarOverlay);
        this.AddChild(this.mStarIcon1);
        this.AddChild(this.mStarIcon2);
        this.AddChild(this.mStarIcon3);
        this.AddChild(this.mStarThreshold2);
        this.AddChild(this.mStarThreshold3);
        this.AddChild(this.mGoldIcon1);
        this.AddChild(this.mGoldIcon2);
        this.AddChild(this.mGoldIcon3);
        this.AddChild(this.mStarGold1);
        this.AddChild(this.mStarGold2);
        this.AddChild(this.mStarGold3);
    }

    /// <summary>
    /// A currentScore of −1 means there is no live score. In that case the fill uses attainedScore,
    /// and every star whose threshold is not attained is drawn dark. With a live score, the fill
    /// follows currentScore. A star whose threshold is newly passed by currentScore but not by
    /// attainedScore is shown lit and starts flashing.
    /// </summary>
    public void Update(FCampaignLevel level, int attainedScore, int currentScore = -1) {
        if (level == null || this.mScaleHandler == null) return;
        this.mLevel = level;
        this.mAttainedScore = attainedScore;
        this.mCurrentScore = currentScore;
        if (currentScore >= 0) {
            this.mScaleHandler.Update(level, currentScore);
        } else {
            this.mScaleHandler.Update(level, attainedScore);
        }

        float star1Y;
        float star2Y;
        float star3Y;
        // The bar's width is passed as the length along the bar because the bar is rotated. The
        // handler returns an offset for each star measured along that length.
        this.mScaleHandler.PositionStars(this.mLevel, this.mStarBar.Extents.width, out star1Y, out star2Y, out star3Y);
        this.mStarIcon1.AddSimpleConstraintY(cStarIconSize, this.mStarBar, Sides.Bottom, Sides.MiddleY, StarYRotationHack(star1Y), ScaleControls.Both);
        this.mStarIcon2.AddSimpleConstraintY(cStarIconSize, this.mStarBar, Sides.Bottom, Sides.MiddleY, StarYRotationHack(star2Y), ScaleControls.Both);
        this.mStarIcon3.AddSimpleConstraintY(cStarIconSize, this.mStarBar, Sides.Bottom, Sides.MiddleY, StarYRotationHack(star3Y), ScaleControls.Both);
        // AddChild and RemoveChild run on every Update, so turning ShowStars, ShowThresholds or
        // ShowGold on or off takes effect on the next call.
        if (this.ShowStars) {
            this.AddChild(this.mStarIcon1);
            this.AddChild(this.mStarIcon2);
            this.AddChild(this.mStarIcon3);
        } else {
            this.RemoveChild(this.mStarIcon1);
            this.RemoveChild(this.mStarIcon2);
            this.RemoveChild(this.mStarIcon3);
        }

        // Threshold labels exist only for the silver and gold stars. Both labels need ShowStars in
        // addition to ShowThresholds.
        if (this.ShowThresholds && this.ShowStars) {
            this.mStarThreshold2.Text = FLoc.FormatRaw("{0:n0}", level.SilverScore);
            this.mStarThreshold3.Text = FLoc.FormatRaw("{0:n0}", level.GoldScore);
            this.AddChild(this.mStarThreshold2);
            this.AddChild(this.mStarThreshold3);
        } else {
            this.RemoveChild(this.mStarThreshold2);
            this.RemoveChild(this.mStarThreshold3);
        }

        if (this.ShowGold && this.ShowStars) {
            this.mStarGold1.Text = FLoc.FormatRaw("{0:n0}", level.BronzeGold);
            this.mStarGold2.Text = FLoc.FormatRaw("{0:n0}", level.SilverGold);
            this.mStarGold3.Text = FLoc.FormatRaw("{0:n0}", level.GoldGold);

            this.AddChild(this.mGoldIcon1);
            this.AddChild(this.mGoldIcon2);
            this.AddChild(this.mGoldIcon3);
            this.AddChild(this.mStarGold1);
            this.AddChild(this.mStarGold2);
            this.AddChild(this.mStarGold3);
        } else {
            this.RemoveChild(this.mStarGold1);
            this.RemoveChild(this.mStarGold2);
            this.RemoveChild(this.mStarGold3);
            this.RemoveChild(this.mGoldIcon1);
            this.RemoveChild(this.mGoldIcon2);
            this.RemoveChild(this.mGoldIcon3);
        }

        // Example with gold at 400, attainedScore 350 and currentScore 420: the third star
        // switches to the lit sprite and flashes. With currentScore −1, the same attainedScore
        // leaves the star dark.
        if (attainedScore < level.GoldScore) {
            if (currentScore < level.GoldScore) {
                this.mStarIcon3.SetSprite("DarkScoreStar3.png");
            } else {
                this.mStarIcon3.SetSprite("ScoreStar3.png");
                FlashStarIcon(this.mStarIcon3, this.mStarIcon3Action);
            }
        } else {
            this.mStarIcon3.SetSprite("ScoreStar3.png");
        }

        if (attainedScore < level.SilverScore) {
            if (currentScore < level.SilverScore) {
                this.mStarIcon2.SetSprite("DarkScoreStar2.png");
            } else {
                this.mStarIcon2.SetSprite("ScoreStar2.png");
                FlashStarIcon(this.mStarIcon2, this.mStarIcon2Action);
            }
        } else {
            this.mStarIcon2.SetSprite("ScoreStar2.png");
        }

        if (attainedScore < level.BronzeScore) {
            if (currentScore < level.BronzeScore) {
                this.mStarIcon1.SetSprite("DarkScoreStar1.png");
            } else {
                this.mStarIcon1.SetSprite("ScoreStar1.png");
                FlashStarIcon(this.mStarIcon1, this.mStarIcon1Action);
            }
        } else {
            this.mStarIcon1.SetSprite("ScoreStar1.png");
        }

        // The bar's size is given with x and y swapped to match the 270 degree rotation. The
        // foreground image changes with the tier the handler reached.
        var barSize = new Vector2(this.mSize.y, this.mSize.x);
        this.mStarBar.SetData("SocialMeterBG.png", barSize, this.mScaleHandler.Foreground, barSize);
        this.mStarBar.SetPercentage(this.mScaleHandler.Progress, true, true);

        // Runs last, so the star and label constraints changed above are applied in one layout
        // pass.
        this.ResizeChildren();
    }

    /// <summary>
    /// Stops any running flash animations and clears their fields. A later Update after the node is
    /// re-added can then start fresh flashes, because FlashStarIcon only creates an animation when
    /// the stored one is null.
    /// </summary>
    public override void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();
        if (this.mStarIcon1Action != null) {
            this.mStarIcon1Action.Stop();
            this.mStarIcon1Action = null;
        }
        if (this.mStarIcon2Action != null) {
            this.mStarIcon2Action.Stop();
            this.mStarIcon2Action = null;
        }
        if (this.mStarIcon3Action != null) {
            this.mStarIcon3Action.Stop();
            this.mStarIcon3Action = null;
        }
    }

    /// <summary>
    /// Corrects a star offset for the rotated bar by subtracting half the difference between the
    /// bar's width and height. Example: with width 300 and height 40, an offset of 300 becomes 300
    /// − 130 = 170.
    /// </summary>
    protected float StarYRotationHack(float yOffset) {
        return yOffset - (mStarBar.Extents.width - mStarBar.Extents.height)/2f;
    }

    /// <summary>
    /// The action argument is the caller's current field value. A new animation is built only when
    /// that value is null, so repeated Update calls do not stack flashes on the same star. The new
    /// action is stored back into the field that matches the icon. The flash repeats a 0.6 second
    /// scale pulse, from 1.2 back to 1, 50 times.
    /// </summary>
    protected void FlashStarIcon(FSprite icon, FNodeAction action) {
        if (action == null) {
            var sequence = new FNodeActionSequence();
            sequence.AddAction(new FNodeActionTweenPropertyToFloat(0.3f, "Scale", 1.2f, GoEaseType.Linear));
            sequence.AddAction(new FNodeActionTweenPropertyToFloat(0.3f, "Scale", 1f, GoEaseType.Linear));
            action = new FNodeActionRepeat(50, sequence);
            if (icon == this.mStarIcon1) {
                this.mStarIcon1Action = action;
            } else if (icon == this.mStarIcon2) {
                this.mStarIcon2Action = action;
            } else if (icon == this.mStarIcon3) {
                this.mStarIcon3Action = action;
            }
            icon.AddAction(action);
            action.Start();
        }
    }
}
