/*
 * Plays a one-shot animated streak from one point to another, then removes itself and raises
 * CompleteEvent. Start sizes the node to the swipe length and thickness and attaches it to the
 * parent. It stacks one to three sliced-sprite layers chosen by style and schedules all their
 * tweens on one GoTweenFlow. Each scaling layer grows from the start side, moves its pivot to the
 * far side at half the duration, then shrinks and fades. In every style exactly one tween carries
 * OnSwipeComplete, and no other tween ends later than it.
 */
using System;
using UnityEngine;

public class FUISwipe : FNode
{
    /// <summary>
    /// Raised by OnSwipeComplete after the node has left its container. Only one tween in the flow
    /// carries that callback, so this fires once per Start.
    /// </summary>
    public event Action CompleteEvent;

    public FUISwipe(string nameString = "")
        : base(nameString)
    {

    }

    /// <summary>
    /// Thickness is half the world tile width and duration is the world swipe duration; for
    /// example, a 64-unit tile gives a 32-unit-thick streak.
    /// </summary>
    public bool Start(FNode parent, Vector2 startPosition, Vector2 endPosition, Styles style)
    {
        return Start(parent, startPosition, endPosition, FApp.World.TileSize.x / 2f, style, FApp.World.SwipeDuration);
    }

    /// <summary>
    /// Returns false only when style matches none of the four cases below.
    /// </summary>
    public bool Start(FNode parent, Vector2 startPosition, Vector2 endPosition, float thickness, Styles style, float duration)
    {
        bool horizontal = true;
        bool positive = true;
        // Figure out direction of swipe
        float width = Mathf.Abs(endPosition.x - startPosition.x);
        Vector2 pos = new Vector2(width, 0f);
        float startAnchor = 0f;
        float endAnchor = 1f;

        // Vertical swipe?
        if (width < 1f)
        {
            // Start and end x are within one unit of each other, so the swipe is treated as
            // vertical. The signed y drop (start.y minus end.y) becomes the length laid out along
            // local x, and the whole node is turned 90 degrees after the tweens start; an upward
            // swipe gives a negative value.
            width = startPosition.y - endPosition.y;
            pos = new Vector2(width, 0f);
            horizontal = false;
        }
        else if (endPosition.x < startPosition.x)
        {
            // Leftward swipe: the length stays positive for sizing, but the snap target becomes
            // negative and every layer is rotated 180 degrees.
            pos = new Vector2(-width, 0f);
            positive = false;
        }

        // Create swipe
        AddSimpleConstraintX(width, null, Sides.CenterX, Sides.CenterX, 0f, FNode.ScaleControls.Unscaled);
        AddSimpleConstraintY(thickness, null, Sides.CenterY, Sides.CenterY, 0f, FNode.ScaleControls.Unscaled);

        // Add to parent
        parent.AddChild(this);

        // Base
        FSlicedSprite primarySwipe = null;
        switch (style)
        {
            case Styles.Match3:
                primarySwipe = new FSlicedSprite("Flame01.png", 1f);
                break;
            case Styles.Match4:
                primarySwipe = new FSlicedSprite("Flame02.png", 1f);
                break;
            case Styles.Match5:
                primarySwipe = new FSlicedSprite("Flame03.png", 1f);
                break;
            case Styles.Hand:
                primarySwipe = new FSlicedSprite("WhiteBlock.png", 1f);
                break;
        }

        if (primarySwipe == null)
        {
            return false;
        }

        primarySwipe.AddSimpleConstraintX(width, null, Sides.CenterX, Sides.CenterX, 0f, FNode.ScaleControls.Unscaled);
        primarySwipe.AddSimpleConstraintY(thickness, null, Sides.CenterY, Sides.CenterY, 0f, FNode.ScaleControls.Unscaled);

        if(!positive)
        {
            primarySwipe.Rotation = 180f;
        }

        AddChild(primarySwipe);

        FSlicedSprite lightningSwipe = null;
        // Match4 and Match5 add a lightning layer after the flame; Match5 also adds a yellow
        // sparkle layer after that.
        if (style == FUISwipe.Styles.Match4 || style == FUISwipe.Styles.Match5)
        {
            if(style == FUISwipe.Styles.Match4)
            {
                lightningSwipe = new FSlicedSprite("FlameLightning02.png", 1f);
            }
            else
            {
                lightningSwipe = new FSlicedSprite("FlameLightning03.png", 1f);
            }

            lightningSwipe.AddSimpleConstraintX(width, null, Sides.CenterX, Sides.CenterX, 0f, FNode.ScaleControls.Unscaled);
            lightningSwipe.AddSimpleConstraintY(thickness, null, Sides.CenterY, Sides.CenterY, 0f, FNode.ScaleControls.Unscaled);

            if (!positive)
            {
                lightningSwipe.Rotation = 180f;
            }

            AddChild(lightningSwipe);
        }

        FSlicedSprite sparkleSwipe = null;
        if (style == FUISwipe.Styles.Match5)
        {
            sparkleSwipe = new FSlicedSprite("FlameSparkles01.png", 1f);
            sparkleSwipe.Color = Color.yellow;
            sparkleSwipe.AddSimpleConstraintX(width, null, Sides.CenterX, Sides.CenterX, 0f, FNode.ScaleControls.Unscaled);
            sparkleSwipe.AddSimpleConstraintY(thickness, null, Sides.CenterY, Sides.CenterY, 0f, FNode.ScaleControls.Unscaled);

            if (!positive)
            {
                sparkleSwipe.Rotation = 180f;
            }

            AddChild(sparkleSwipe);
        }

        HandleResize();

        GoTweenFlow seq = new GoTweenFlow();

        // Start state: invisible, zero length, pivot on the start edge (AnchorX 0) at the node
        // origin, so the flow tween grows the streak outward from the start.
        primarySwipe.Alpha = 0f;
        primarySwipe.ScaleX = 0f;
        primarySwipe.AnchorX = startAnchor;
        primarySwipe.Position = Vector2.zero;

        // With duration 1, the fade-in runs from 0 to 0.2, growth from 0 to 0.5, the snap at 0.5,
        // the shrink from 0.5 to 1.0 and the fade-out from 0.75 to 1.0.
        GoTween showTween = new GoTween(primarySwipe, duration / 5f, new GoTweenConfig().floatProp("Alpha", 1f));
        GoTween flowTween = new GoTween(primarySwipe, duration / 2f, new GoTweenConfig().floatProp("ScaleX", 1f));
        // A near-instant tween moves the pivot to the far edge (AnchorX 1) and shifts Position by
        // the swipe length. The shrink that follows then pulls the streak toward the end point
        // instead of back to the start.
        GoTween snapTween = new GoTween(primarySwipe, 0.0001f, new GoTweenConfig().vector2Prop("Position", pos).floatProp("AnchorX", endAnchor));
        GoTween shrinkTween = new GoTween(primarySwipe, duration / 2f, new GoTweenConfig().floatProp("ScaleX", 0.2f));
        GoTween hideTween;
        // Match3 and Hand have no other layers, so the primary fade-out ends the sequence and
        // carries the completion callback.
        if (style == FUISwipe.Styles.Match3 || style == FUISwipe.Styles.Hand)
        {
            hideTween = new GoTween(primarySwipe, duration / 4f, new GoTweenConfig().floatProp("Alpha", 0f).onComplete(OnSwipeComplete));
        }
        else
        {
            hideTween = new GoTween(primarySwipe, duration / 4f, new GoTweenConfig().floatProp("Alpha", 0f));
        }

        seq.insert(0f, showTween);
        seq.insert(0f, flowTween);
        seq.insert(duration / 2f, snapTween);
        seq.insert(duration / 2f, shrinkTween);
        seq.insert(duration * 0.75f, hideTween);

        // Lightning follows the primary timing but has no fade-in, and it shrinks to zero length
        // rather than 0.2.
        if (lightningSwipe != null)
        {
            lightningSwipe.ScaleX = 0f;
            lightningSwipe.AnchorX = startAnchor;
            lightningSwipe.Position = Vector2.zero;

            GoTween lightningFlowTween = new GoTween(lightningSwipe, duration / 2f, new GoTweenConfig().floatProp("ScaleX", 1f));
            GoTween lightningSnapTween = new GoTween(lightningSwipe, 0.0001f, new GoTweenConfig().vector2Prop("Position", pos).floatProp("AnchorX", endAnchor));
            GoTween lightningShrinkTween = new GoTween(lightningSwipe, duration / 2f, new GoTweenConfig().floatProp("ScaleX", 0f));
            GoTween lightningHideTween;
            // For Match4, the lightning fade-out ends at the full duration together with the
            // primary and completes the swipe.
            if (sparkleSwipe == null)
            {
                lightningHideTween = new GoTween(lightningSwipe, duration / 4f, new GoTweenConfig().floatProp("Alpha", 0f).onComplete(OnSwipeComplete));
            }
            else
            {
                lightningHideTween = new GoTween(lightningSwipe, duration / 4f, new GoTweenConfig().floatProp("Alpha", 0f));
            }

            seq.insert(0f, lightningFlowTween);
            seq.insert(duration / 2f, lightningSnapTween);
            seq.insert(duration / 2f, lightningShrinkTween);
            seq.insert(duration * 0.75f, lightningHideTween);
        }

        // Sparkles never scale. They fade in from half the duration to the full duration, then
        // fade out until 1.25 times the duration. That makes their fade-out the latest tween and
        // the Match5 completion trigger.
        if( sparkleSwipe != null)
        {
            sparkleSwipe.AnchorX = startAnchor;
            sparkleSwipe.Alpha = 0.0f;
            sparkleSwipe.Position = Vector2.zero;
            GoTween showSparkleTween = new GoTween(sparkleSwipe, duration / 2f, new GoTweenConfig().floatProp("Alpha", 1f));
            GoTween hideSparkleTween = new GoTween(sparkleSwipe, duration / 4f, new GoTweenConfig().floatProp("Alpha", 0f).onComplete(OnSwipeComplete));

            seq.insert(duration / 2f, showSparkleTween);
            seq.insert(duration, hideSparkleTween);
        }

        seq.play();

        // Rotation and position are applied to the container itself. The layers keep their local
        // offsets, so a vertical swipe is built along x and then turned as a whole.
        if (!horizontal)
        {
            Rotation = 90f;
        }

        Position = startPosition;

        return true;
    }

    /// <summary>
    /// Detaches first, so CompleteEvent handlers see the node already out of its container.
    /// </summary>
    protected void OnSwipeComplete(AbstractGoTween tween)
    {
        RemoveFromContainer();

        if (CompleteEvent != null)
        {
            CompleteEvent();
        }
    }

    public enum Styles
    {
        Match3,
        Match4,
        Match5,
        Hand
    }

    public Styles Style { get; set; }
}
