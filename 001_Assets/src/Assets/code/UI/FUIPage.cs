/*
 * Base page for a Futile HUD. It lays itself out to the screen by orientation, plays tweened enter
 * and exit animations for a dialog node and an optional fade backdrop, tracks popups, darkens by
 * reference count, and can animate a hand tapping a point. Initialize must run before the popup
 * methods, because it creates the popup list. When added to stage, the page hooks the frame update
 * signal, lays itself out and records a screen view. Transitions report to FApp.HUD when the page
 * is in, when an exit starts and when it ends, and at the end the HUD removes the page.
 */
using UnityEngine;
using System.Collections.Generic;

public class FUIPage : FNode
{
	public enum TransitionStyles
	{
		Fade,
		Left,
		Right,
		Top,
		Bottom,
		Position,
		FadePosition,
		Scale,
		ScalePosition,
	};

	/// <summary>
	/// Registered popups. This stays null until Initialize, so HandleResize and DelayedReLayout
	/// test for null before using it; FinishPopup, RemovePopup, ClearPopups and the HasPopups
	/// checks use it without that test.
	/// </summary>
	protected List<IUIPopup> mPopups;

	public bool FullScreen { get; set; }
	public FNode.LayoutStyles LayoutStyle { get; set; }
	public TransitionStyles TransitionStyle { get; set; }
	public Vector2 TransitionInPosition { get; set; }
	public GoEaseType TransitionDialogInEaseType { get; set; }
	public float TransitionDialogInTime { get; set; }
	public float TransitionFadeInTime { get; set; }
	public Vector2 TransitionOutPosition { get; set; }
	public GoEaseType TransitionDialogOutEaseType { get; set; }
	public float TransitionDialogOutTime { get; set; }
	public float TransitionFadeOutTime { get; set; }
	public bool On { get; set; }
	public bool IsTopPage { get { return FApp.HUD.TopPage == this; } }
	public int NumberPopupsOpen { get { return mPopups.Count; } }
	/// <summary>
	/// Number of counted Darken calls not yet paid back by UnDarken.
	/// </summary>
	public int DarkenedCount { get { return mDarkenedCount; } }
	public bool DarkenLowerPages { get; set; }
	public float DarkenDuration { get; set; }
	public float UnDarkenDuration { get; set; }
	/// <summary>
	/// When true, HandleResize and CheckLayout choose Layout from FApp.HUD's orientation; when
	/// false the page keeps whatever layout it was last given.
	/// </summary>
	public bool SlaveLayoutToHUD { get; set; }
	public bool TransitionInComplete { get; set; }

	public FUIPage(string n) : base()
	{
		Name = n;
		On = false;
        LayoutStyle = LayoutStyles.Portrait;

		// Sizes the node to the screen before any layout; Layout later adds centring constraints
		// on top of this.
		SetExtentsToScreen();

		TransitionStyle = TransitionStyles.Fade;
		TransitionInPosition = Vector2.zero;
		TransitionDialogInEaseType = GoEaseType.BackOut;
		TransitionOutPosition = Vector2.zero;
		TransitionDialogOutEaseType = GoEaseType.BackIn;
		// Default timings in seconds: the dialog tweens in over 0.3 and out over 0.2, and the
		// backdrop is faster at 0.15 in and 0.1 out.
		TransitionDialogInTime = 0.3f;
		TransitionDialogOutTime = 0.2f;
		TransitionFadeInTime = 0.15f;
		TransitionFadeOutTime = 0.1f;

		DarkenLowerPages = false;
		DarkenDuration = 0.2f;
		UnDarkenDuration = 0.1f;

		SlaveLayoutToHUD = true;
		TransitionInComplete = false;
	}

	//=========================================================================
	// INITIALIZATION
	//=========================================================================
	public virtual void Initialize()
	{
		// Every popup lookup and the FinishPopup, RemovePopup and ClearPopups calls depend on this
		// list existing.
		mPopups = new List<IUIPopup>();
	}

	public virtual void Layout(FNode.LayoutStyles style)
	{
        // Stores the style so CheckLayout can tell whether a relayout is due, then constrains the
        // page centre to the screen centre on both axes; the style value itself does not change
        // the constraints here.
        LayoutStyle = style;

		AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Both);
		AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Both);
	}

	public virtual void CheckLayout()
	{
		// Relays out only when the HUD orientation differs from the stored LayoutStyle, so
		// repeated calls do no work while nothing changes.
		if(!SlaveLayoutToHUD)
			return;

		if(FApp.HUD.Portrait && LayoutStyle != FNode.LayoutStyles.Portrait)
		{
			Layout(FNode.LayoutStyles.Portrait);
		}
		else if(FApp.HUD.Landscape && LayoutStyle != FNode.LayoutStyles.Landscape)
		{
			Layout(FNode.LayoutStyles.Landscape);
		}
	}

	//=========================================================================
	// AUTOMATED EVENTS
	//=========================================================================
	public override void HandleAddedToStage()
	{
		// Cleared so the page reads as not yet in until a new TransitionIn finishes its dialog
		// tween.
		TransitionInComplete = false;

		// Paired with the unsubscribe in HandleRemovedFromStage, so each add and remove leaves one
		// subscription at most.
		Futile.Instance.SignalUpdate += HandleUpdate;
		HandleResize();
		base.HandleAddedToStage();

		On = true;

		// Resets the tint to white on every add, which clears any leftover darkening colour;
		// mDarkenedCount itself is not reset.
		Color = Color.white;

		// Reports the page Name as a screen view each time the page is added.
		FApp.TrackScreenView(Name);
	}

	public override void HandleRemovedFromStage()
	{
		Futile.Instance.SignalUpdate -= HandleUpdate;
		base.HandleRemovedFromStage();

		On = false;
	}

	/// <summary>
	/// Set while HandleResize runs, so a nested call made during it returns at once instead of
	/// recursing.
	/// </summary>
	protected bool mHandlingResize;

	public override void HandleResize()
	{
		if(mHandlingResize)
			return;

		mHandlingResize = true;

		// Unlike CheckLayout, this relays out whenever the HUD is portrait or landscape, even when
		// LayoutStyle already matches.
		if(SlaveLayoutToHUD)
		{
			if(FApp.HUD.Portrait)
			{
				Layout(FNode.LayoutStyles.Portrait);
			}
			else if(FApp.HUD.Landscape)
			{
				Layout(FNode.LayoutStyles.Landscape);
			}
		}

		base.HandleResize();

		if(mPopups != null)
		{
			// Popups are hidden now and shown again by DelayedReLayout, so they are not drawn at
			// stale positions while the new layout settles.
			foreach(IUIPopup popup in mPopups)
			{
				FNode node = popup as FNode;

				if(node != null)
					node.Alpha = 0.0f;
			}

			// Waits three frames before relaying out popups. Each resize queues its own sequence,
			// so several quick resizes run DelayedReLayout several times.
			FNodeActionSequence allReLayout = new FNodeActionSequence(new FNodeAction[] {
				new FNodeActionDelayFrame(3),
				new FNodeActionCallMethod(DelayedReLayout, true)
			});
			AddAction(allReLayout);
		}

		mHandlingResize = false;
	}

	/// <summary>
	/// Restores each popup's alpha to 1 and asks it to ReLayout. Popups that are not FNodes still
	/// get ReLayout but no alpha change.
	/// </summary>
	protected void DelayedReLayout()
	{
		if(mPopups != null)
		{
			foreach(IUIPopup popup in mPopups)
			{
				FNode node = popup as FNode;

				if(node != null)
					node.Alpha = 1.0f;

				popup.ReLayout();
			}
		}
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
	}

	public virtual bool HandleAndroidBackButton()
	{
		return false;
	}

	//=========================================================================
	// TRANSITIONS
	//=========================================================================
	protected Vector2 GetTransitionInPosition(FNode node, TransitionStyles transitionStyle)
	{
		// Only Position, FadePosition and ScalePosition rest anywhere but the origin; every other
		// style ends at Vector2.zero. The node argument is not read.
		switch(transitionStyle)
		{
		case TransitionStyles.Fade:
			return Vector2.zero;
		case TransitionStyles.Position:
		case TransitionStyles.FadePosition:
		case TransitionStyles.ScalePosition:
			return TransitionInPosition;
		case TransitionStyles.Left:
		case TransitionStyles.Right:
		case TransitionStyles.Top:
		case TransitionStyles.Bottom:
		case TransitionStyles.Scale:
			return Vector2.zero;
		}

		return Vector2.zero;
	}

	protected Vector2 GetTransitionOutPosition(FNode node, TransitionStyles transitionStyle)
	{
		switch(transitionStyle)
		{
		case TransitionStyles.Fade:
			return Vector2.zero;
		case TransitionStyles.Position:
		case TransitionStyles.FadePosition:
		case TransitionStyles.ScalePosition:
			return TransitionOutPosition;
		case TransitionStyles.Left:
		case TransitionStyles.Right:
		case TransitionStyles.Top:
		case TransitionStyles.Bottom:
			// Slide styles push the dialog fully past one edge by its own extent plus one unit.
			// For example, Left with width 640 gives (-641, 0), and Top with height 960 gives (0,
			// 961).
			if(node == null)
				return Vector2.zero;

			Vector2 pos = Vector2.zero;

			if(transitionStyle == TransitionStyles.Left)
				pos.x = -node.Extents.width - 1.0f;
			else if(transitionStyle == TransitionStyles.Right)
				pos.x = node.Extents.width + 1.0f;
			else if(transitionStyle == TransitionStyles.Top)
				pos.y = node.Extents.height + 1.0f;
			else if(transitionStyle == TransitionStyles.Bottom)
				pos.y = -node.Extents.height - 1.0f;

			return pos;
		case TransitionStyles.Scale:
			return Vector2.zero;
		}

		return Vector2.zero;
	}

	protected void TransitionIn(FNode dialog, FNode fade = null)
	{
		TransitionIn(dialog, fade, TransitionDialogInTime, TransitionFadeInTime, TransitionStyle);
	}

	protected void TransitionIn(FNode dialog, FNode fade, float dialogTime, float fadeTime, TransitionStyles transitionStyle)
	{
		// Set again only by OnCompleteTransitionIn, which is attached to dialog tweens alone, so
		// with a null dialog it stays false.
		TransitionInComplete = false;

		Vector2 transitionInPosition = GetTransitionInPosition(dialog, transitionStyle);
		Vector2 transitionOutPosition = GetTransitionOutPosition(dialog, transitionStyle);

		switch(transitionStyle)
		{
		// Fade styles place the dialog at its resting position and tween alpha from 0 to 1 with
		// the default ease; the backdrop starts 0.1 seconds later.
		case TransitionStyles.Fade:
		case TransitionStyles.FadePosition:
			if(dialog != null)
			{
				dialog.Position = transitionInPosition;
				dialog.Alpha = 0.0f;

				Go.to(dialog, dialogTime, new GoTweenConfig().floatProp("Alpha", 1.0f).onComplete(OnCompleteTransitionIn));
			}

			if(fade != null)
			{
				fade.Alpha = 0.0f;

				GoTween tweenFade = new GoTween(fade, fadeTime, new GoTweenConfig().floatProp("Alpha", 1.0f), null);
				GoTweenChain chain = new GoTweenChain();
				chain.appendDelay(0.1f).append(tweenFade);
				chain.play();
			}
			break;
		case TransitionStyles.Left:
		case TransitionStyles.Right:
		case TransitionStyles.Top:
		case TransitionStyles.Bottom:
		case TransitionStyles.Position:
			if(dialog != null)
			{
				// Slide styles start at the off-screen out position and ease into the in position.
				dialog.Position = transitionOutPosition;

				Go.to(dialog, dialogTime, new GoTweenConfig().vector2Prop("Position", transitionInPosition).setEaseType(TransitionDialogInEaseType).onComplete(OnCompleteTransitionIn));
			}

			if(fade != null)
			{
				fade.Alpha = 0.0f;

				GoTween tweenFade = new GoTween(fade, fadeTime, new GoTweenConfig().floatProp("Alpha", 1.0f), null);
				GoTweenChain chain = new GoTweenChain();

				// Delays the backdrop so both finish together. With defaults, a dialog time of 0.3
				// and a fade time of 0.15 give a 0.15 second delay; if the fade is longer, it
				// starts at once.
				if(dialog != null && fadeTime < dialogTime)
					chain.appendDelay(dialogTime - fadeTime).append(tweenFade);
				else
					chain.append(tweenFade);

				chain.play();
			}
			break;
		// Scale grows the dialog from zero at its resting position; the fade node is not tweened
		// for this style or for ScalePosition.
		case TransitionStyles.Scale:
			if(dialog != null)
			{
				dialog.Position = transitionInPosition;
				dialog.Scale = 0.0f;

				Go.to(dialog, dialogTime, new GoTweenConfig().floatProp("Scale", 1.0f).setEaseType(TransitionDialogInEaseType).onComplete(OnCompleteTransitionIn));
			}
			break;
		case TransitionStyles.ScalePosition:
			if(dialog != null)
			{
				dialog.Position = transitionOutPosition;
				// Starts at scale 0.01 while moving from the out position to the in position, then
				// tweens both to the resting values.
				dialog.Scale = 0.01f;

				Go.to(dialog, dialogTime, new GoTweenConfig().vector2Prop("Position", transitionInPosition).floatProp("Scale", 1.0f).setEaseType(TransitionDialogInEaseType).onComplete(OnCompleteTransitionIn));
			}
			break;
		}
	}

	/// <summary>
	/// Public close request; the base page does nothing and returns false.
	/// </summary>
	public virtual bool TransitionOut()
	{
		return false;
	}

	protected void TransitionOut(FNode dialog, FNode fade = null)
	{
		TransitionOut(dialog, fade, TransitionDialogOutTime, TransitionFadeOutTime, TransitionStyle);
	}

	protected virtual void TransitionOut(FNode dialog, FNode fade, float dialogTime, float fadeTime, TransitionStyles transitionStyle)
	{
		// The HUD is told before any tween starts, even when neither node is given and nothing
		// tweens.
		OnBeginTransitionOut();

		Vector2 transitionOutPosition = GetTransitionOutPosition(dialog, transitionStyle);

		switch(transitionStyle)
		{
		case TransitionStyles.Fade:
		case TransitionStyles.FadePosition:
			if(dialog != null)
			{
				Go.to(dialog, dialogTime, new GoTweenConfig().floatProp("Alpha", 0.0f).onComplete(OnCompleteTransitionOut));
			}

			if(fade != null)
			{
				// Only one tween carries OnCompleteTransitionOut, so RemovePage runs once: the
				// dialog's tween when a dialog is given, otherwise the fade's.
				if(dialog == null)
					Go.to(fade, fadeTime, new GoTweenConfig().floatProp("Alpha", 0.0f).onComplete(OnCompleteTransitionOut));
				else
					Go.to(fade, fadeTime, new GoTweenConfig().floatProp("Alpha", 0.0f));
			}
			break;
		case TransitionStyles.Left:
		case TransitionStyles.Right:
		case TransitionStyles.Top:
		case TransitionStyles.Bottom:
		case TransitionStyles.Position:
			if(dialog != null)
			{
				Go.to(dialog, dialogTime, new GoTweenConfig().vector2Prop("Position", transitionOutPosition).setEaseType(TransitionDialogOutEaseType).onComplete(OnCompleteTransitionOut));
			}

			if(fade != null)
			{
				if(dialog == null)
					Go.to(fade, fadeTime, new GoTweenConfig().floatProp("Alpha", 0.0f).onComplete(OnCompleteTransitionOut));
				else
					Go.to(fade, fadeTime, new GoTweenConfig().floatProp("Alpha", 0.0f));
			}
			break;
		// Scale styles tween only the dialog; with a null dialog no tween runs and
		// OnCompleteTransitionOut is never reached, so the HUD does not remove the page.
		case TransitionStyles.Scale:
			if(dialog != null)
			{
				Go.to(dialog, dialogTime, new GoTweenConfig().floatProp("Scale", 0.0f).setEaseType(TransitionDialogOutEaseType).onComplete(OnCompleteTransitionOut));
			}
			break;
		case TransitionStyles.ScalePosition:
			if(dialog != null)
			{
				Go.to(dialog, dialogTime, new GoTweenConfig().vector2Prop("Position", transitionOutPosition).floatProp("Scale", 0.0f).setEaseType(TransitionDialogOutEaseType).onComplete(OnCompleteTransitionOut));
			}
			break;
		}
	}

	/// <summary>
	/// Runs when the dialog's in-tween ends; the tween argument is not read.
	/// </summary>
	protected virtual void OnCompleteTransitionIn(AbstractGoTween tween)
	{
		TransitionInComplete = true;

		FApp.HUD.PageTransitionedIn(this);
	}

	protected virtual void OnBeginTransitionOut()
	{
		FApp.HUD.OnBeginPageTransitionOut(this);
	}

	/// <summary>
	/// Removal from the HUD happens here, after the exit tween ends, not when TransitionOut is
	/// called.
	/// </summary>
	protected virtual void OnCompleteTransitionOut(AbstractGoTween tween)
	{
		FApp.HUD.RemovePage(this);
	}

	//=========================================================================
	// POPUPS
	//=========================================================================
	public virtual bool HasPopups()
	{
		return mPopups.Count > 0;
	}

	/// <summary>
	/// Matches by reference against each popup's Item and stops at the first hit.
	/// </summary>
	public virtual bool HasPopups(FItem item)
	{
		for(int i = 0; i < mPopups.Count; i++)
		{
			if(mPopups[i].Item == item)
				return true;
		}

		return false;
	}

	public virtual bool HasPopups(FNode node)
	{
		for(int i = 0; i < mPopups.Count; i++)
		{
			if(mPopups[i].Node == node)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Like HasPopups(FNode), but it also returns true when the node is a child of a popup's Node,
	/// as FNode.HasChild reports.
	/// </summary>
	public bool HasPopupsThatContain(FNode node)
	{
		for(int i = 0; i < mPopups.Count; i++)
		{
			if(mPopups[i].Node == node)
				return true;

			if(mPopups[i].Node.HasChild(node))
				return true;
		}

		return false;
	}

	/// <summary>
	/// Builds, initializes, parents and sizes a popup. Tracking in mPopups starts only when the
	/// popup is passed to FinishPopup.
	/// </summary>
	public FUIPopup StartPopup(FNode parent = null)
	{
		FUIPopup popup = new FUIPopup();
		popup.Initialize();

		// A given parent, such as a scroll view, receives the popup instead of the page.
		if(parent != null)
			parent.AddChild(popup);
		else
			AddChild(popup);

		popup.HandleResize();

		return popup;
	}

	/// <summary>
	/// Same steps as StartPopup, but the popup always goes on the page itself.
	/// </summary>
	public FUIPopupUnit StartUnitPopup()
	{
		FUIPopupUnit popup = new FUIPopupUnit();
		popup.Initialize();
		AddChild(popup);

		popup.HandleResize();

		return popup;
	}

	/// <summary>
	/// Adds a popup at most once; null is ignored.
	/// </summary>
	public void FinishPopup(IUIPopup popup)
	{
		if(popup != null)
		{
			if(!mPopups.Contains(popup))
				mPopups.Add(popup);
		}
	}

	/// <summary>
	/// Returns false and leaves the node alone when the popup is not tracked. Otherwise it untracks
	/// the popup and detaches it straight away, with no exit transition.
	/// </summary>
	public bool RemovePopup(IUIPopup popup)
	{
		if(!mPopups.Contains(popup))
			return false;

		mPopups.Remove(popup);

		FNode popupNode = popup as FNode;
		popupNode.RemoveFromContainer();

		return true;
	}

	/// <summary>
	/// Popups whose DismissNode is null or equals dismissingNode, or all of them when force is set,
	/// get TransitionOut and are untracked; the rest stay. The result is the count before the call,
	/// not the number dismissed: three popups with one kept still returns 3.
	/// </summary>
	public virtual int ClearPopups(FNode dismissingNode = null, bool force = false)
	{
		int numPopups = mPopups.Count;

		for(int i = 0; i < mPopups.Count; i++)
		{
			if(force || mPopups[i].DismissNode == null || mPopups[i].DismissNode == dismissingNode)
				mPopups[i].TransitionOut();
		}
		// Uses the same test as the loop and runs after it, so the list is not shrunk while it is
		// being indexed.
		mPopups.RemoveAll(p => force || p.DismissNode == null || p.DismissNode == dismissingNode);

		return numPopups;
	}

	//=========================================================================
	// DARKENING
	//=========================================================================
	protected int mDarkenedCount;

	/// <summary>
	/// Stops any running Color tween first, so two tint tweens do not compete for the property.
	/// </summary>
	public virtual void TweenColor(Color color, float duration)
	{
		StopTweenActionsOfProperty("Color");
		AddAction(new FNodeActionTweenPropertyToColor(duration, "Color", color, GoEaseType.QuadInOut));
	}

	public virtual void Darken()
	{
		Darken(DarkenDuration, true);
	}

	/// <summary>
	/// Only a darken from a count of 0 tweens to mid grey (0.5); later calls only count. Darken(d,
	/// false) on an undarkened page greys it but leaves the count at 0, so UnDarken will not
	/// restore it.
	/// </summary>
	public virtual void Darken(float duration, bool incrementCount)
	{
		if(mDarkenedCount == 0)
			TweenColor(new Color(0.5f, 0.5f, 0.5f), duration);

		if(incrementCount)
			mDarkenedCount++;
	}

	public virtual void UnDarken()
	{
		UnDarken(UnDarkenDuration);
	}

	/// <summary>
	/// Each call pays back one counted Darken, and only the last one tweens back to white; calls at
	/// zero do nothing. Two Darken calls then one UnDarken stay grey, and a second UnDarken
	/// restores white.
	/// </summary>
	public virtual void UnDarken(float duration)
	{
		if(mDarkenedCount > 0)
		{
			mDarkenedCount--;

			if(mDarkenedCount == 0)
				TweenColor(Color.white, duration);
		}
	}

	//=========================================================================
	// PLAYER FEEDBACK
	//=========================================================================
	protected FSprite mShowTap;
	protected FSprite mShowHand;

	// Feel free to change these as you need
	public static Vector2 cHandEnd = new Vector2(-40.0f, 40.0f); // from fingertip to thumb-tip
	public static Vector2 cShowTapHotspot = new Vector2(-5.0f, 8.0f); // relative to thumb-tip
	public static Vector2 cShowTapSize = new Vector2(96.0f, 96.0f);
	public static Vector2 cShowHandSize = new Vector2(96.0f, 96.0f);

	// Use parent if you want stuff added relative to a scrollview, etc
	public bool ShowTap(Vector2 point, FNode parent = null, bool fadeOut = true)
	{
		FNode parentNode = parent == null ? this : parent;

		if(mShowTap == null)
			mShowTap = new FSprite("HandTap.png");
		if(mShowHand == null)
			mShowHand = new FSprite("Hand01.png");

		// Some tweaks you can make to the sequence below
		float fadeInTime = 0.1f;
		float moveTime = 0.25f;
		float scaleTime = 0.1f;
		float scaleTime2 = 0.15f;
		float fadeOutTime = 0.5f;
		Vector2 normalSize = new Vector2(-40f, 20f);

		// Tap
		mShowTap.Position = point - cShowTapHotspot;
		mShowTap.Width = cShowTapSize.x;
		mShowTap.Height = cShowTapSize.y;
		mShowTap.Scale = 1.2f;
		mShowTap.Alpha = 0.0f;
		parentNode.AddChild(mShowTap);

		// Hand
		mShowHand.SetSprite("Hand01.png");
		mShowHand.Scale = 1.0f;
		mShowHand.Width = cShowHandSize.x;
		mShowHand.Height = cShowHandSize.y;
		mShowHand.Alpha = 0.0f;
		// The hand ends at point minus cHandEnd and starts normalSize further back: point
		// (100,100) gives an end of (140,60) and a start of (180,40).
		Vector2 endPoint = point;
		endPoint -= cHandEnd;
		Vector2 startPoint = endPoint;
		startPoint -= normalSize; // so that by moving towards the endPoint it appears to move "up" on screen
		mShowHand.Position = startPoint;
		parentNode.AddChild(mShowHand);

		// The tap waits 0.1+0.25-0.1 = 0.25 s, fades in over 0.1 as the hand lands, swaps the hand
		// image, then shrinks from 1.2 to 0.8.
		FNodeActionSequence tapActionSequence = new FNodeActionSequence(new FNodeAction[] {
			new FNodeActionDelay(fadeInTime + moveTime - scaleTime),
			new FNodeActionTweenPropertyToFloat(scaleTime, "Alpha", 1.0f, GoEaseType.Linear),
			new FNodeActionCallMethod(SwitchTapHand, true),
			new FNodeActionTweenPropertyToFloat(scaleTime2, "Scale", 0.8f, GoEaseType.Linear)
		});
		if(fadeOut)
			tapActionSequence.AddAction(new FNodeActionTweenPropertyToFloat(fadeOutTime, "Alpha", 0.0f, GoEaseType.Linear));
		// Both sequences end in ShowTapComplete, which removes both sprites, so the first to
		// finish clears both. With fadeOut the hand ends at 0.85 s and the tap at 1.0 s; without
		// it, at 0.35 s and 0.5 s.
		tapActionSequence.AddAction(new FNodeActionCallMethod(ShowTapComplete, true));
		mShowTap.AddAction(tapActionSequence);

		FNodeActionSequence handActionSequence = new FNodeActionSequence(new FNodeAction[] {
			new FNodeActionTweenPropertyToFloat(fadeInTime, "Alpha", 1.0f, GoEaseType.Linear),
			new FNodeActionTweenPropertyToVector2(moveTime, "Position", endPoint, GoEaseType.QuadInOut),
		});
		if(fadeOut)
			handActionSequence.AddAction(new FNodeActionTweenPropertyToFloat(fadeOutTime, "Alpha", 0.0f, GoEaseType.Linear));
		handActionSequence.AddAction(new FNodeActionCallMethod(ShowTapComplete, true));
		mShowHand.AddAction(handActionSequence);

		return true;
	}

	/// <summary>
	/// Detaches both sprites from wherever they are parented; the fields keep them for the next
	/// ShowTap.
	/// </summary>
	protected void ShowTapComplete()
	{
		if(mShowTap != null)
			mShowTap.RemoveFromContainer();
		if(mShowHand != null)
			mShowHand.RemoveFromContainer();
	}

	/// <summary>
	/// Switches to the second hand image at the moment the tap ring finishes fading in.
	/// </summary>
	protected void SwitchTapHand()
	{
		if(mShowHand != null)
			mShowHand.SetSprite("Hand02.png");
	}
}
