/*
 * Turns the player's touch gestures on the board into game actions: selecting items and units,
 * dragging them to swap with a neighbour, and using consumables and unit powers. It also animates
 * real and rejected swaps, advances turns, and slides items into empty tiles. TapStart records the
 * selection and the first tile and point touched, TapInProgress follows the drag and calls TapEnd
 * once the finger reaches an adjacent tile, and TapEnd carries out the swap and starts the match
 * manager. These methods share mSelectedItem, mTargetItem and the initial and last tapped tile and
 * point, so TapStart must run before the other two for a gesture to do anything.
 */
using System;
using UnityEngine;

public partial class FWorld : MonoBehaviour
{
	/// <summary>
	/// Handles the first touch of a gesture. Modes are checked in a fixed order: wildcard, then
	/// collect-all, then prize box, then a primed targeted power, then a tapped unit's instant
	/// manual power, then plain selection. Most branches return early, so only a plain selection
	/// reaches the range highlight and the stored tap state at the end.
	/// </summary>
	public void TapStart( Vector2 point )
	{
        FPlayer controlPlayer = this.GetPlayer( this.ControlPlayerID );

        // While it is not the controlling player's turn, or that player is not waiting for a move,
        // the tap only shows a wait indicator and no selection state changes.
        if ( controlPlayer == null || controlPlayer.OnTurn == false || controlPlayer.IsWaitingForMove == false )
        {
            FApp.HUD.PageGame.ShowWait( point );
            return;
        }

        FTile tappedTile = this.GetTileFromTouch( point, 1f );

        if ( tappedTile == null )
        {
			return;
        }
		
		FItem tappedItem = tappedTile.GetItem(); // Get the topmost item
		
		// Wildcard
		if ( this.WildcardActive == true )
		{
			// A tile holding items that block training can't take the wildcard, so the consumable
			// stays active and the player can tap another tile.
			if ( tappedTile.ContainsItemsThatPreventTraining( true, null ) == true )
			{
				FApp.SoundManager.PlaySoundSet( "UIConsumablePurchaseFail" );
				return;
			}
			
			if ( FApp.HUD.PageGame.TeachingWildcard )
			{
				// During the wildcard tutorial, when a forced target is set, any other tap is
				// rejected and the forced item plays its hint, so the player is pointed back to
				// it.
				if ( FUtil.Valid( this.ForcedSelectionItem ) == true )
				{
					if ( tappedItem == null || tappedItem.TriggerName != this.ForcedSelectionItem )
					{
						FApp.SoundManager.PlaySoundSet( "UIConsumablePurchaseFail" );
						FItem prizeBoxItem = this.GetItemByTriggerName( this.ForcedSelectionItem );
						prizeBoxItem.StartHint();
                        return;
					}
				}
				
				// Clearing the forced target and ending the tutorial happens before the wildcard
				// is placed, so this runs only once per tutorial.
				this.ForcedSelectionItem = string.Empty;
				FApp.HUD.PageGame.StopTeachingWildcard();
			}
			
			// The tapped tile's item is replaced by a wildcard item, and its sound plays and its
			// effect is turned off before the null check. A failed switch therefore still ends the
			// effect, but it leaves WildcardActive set.
			FItem wildcardItem = this.SwitchItem( tappedTile.Point, "Wildcard", 0f, 0f );
			FApp.SoundManager.PlaySoundSet( "ConsumableWildcard" );
			FApp.HUD.PageGame.TurnOffWildcardFX();
			
			if ( wildcardItem == null )
			{
				FApp.SoundManager.PlaySoundSet( "UIConsumablePurchaseFail" );
				return;
			}
			
			this.WildcardActive = false;
			this.WildcardTriggered = true;
			// The new wildcard becomes the tapped item, so the selection code below selects it,
			// and TapEnd later sees WildcardTriggered and starts matching.
			tappedItem = wildcardItem;
		}
		
		// Collect All
		else if ( this.CollectAllActive == true )
		{
			if ( tappedTile.ContainsItemsThatPreventTraining( true, null ) == true )
			{
				FApp.SoundManager.PlaySoundSet( "UIConsumablePurchaseFail" );
                return;
			}
			
			// Collect-all takes every item sharing the top item's type name. An empty tile leaves
			// the mode active. After this block tappedItem is still the original item, so the code
			// below can still select it.
			FItem collectAllItem = tappedTile.GetItem();
			
			if ( collectAllItem != null )
			{
				FApp.HUD.PageGame.StopCollectAll();
				this.CollectItemsOfType( collectAllItem.Type.Name );
				this.CollectAllActive = false;
				this.CollectAllTriggered = true;
			}
		}
		
		// Prizebox
		else if ( tappedItem != null && tappedItem.Type.TapToLoot )
		{
			// A prize-box tap that DoPrizeboxTap reports as handled ends the gesture. Otherwise
			// the item goes on to the power and selection checks like any other item.
			if ( this.DoPrizeboxTap( tappedItem, true ) == true )
			{
				return;
			}
		}

		// Manual power
		if ( tappedItem != null && mSelectedUnit != null && mSelectedUnit.IsPowerPrimed( FPowerEntry.Modes.Manual ) == true )
		{
			// When the selected unit already has a targeted manual power primed, this tap chooses
			// the target instead of a new selection. The method returns whether or not the target
			// is valid.
			FPowerEntry slamEntry = mSelectedUnit.GetPower( FPowerEntry.Modes.Manual );

			if ( slamEntry != null && slamEntry.PickTarget == true )
			{
				FPowerReadyEntry slamReady = mSelectedUnit.GetPowerReadyExternal( FPowerEntry.Modes.Manual );

				if ( slamReady.ContainsTarget( tappedItem ) == true && mSelectedUnit.UseManualPower( tappedItem, null ) == true )
				{
					controlPlayer.WaitForPowers( mSelectedUnit );
					this.ClearAllSelection( true );
				}
				else if ( this.TeachPower == false )
				{
					// Outside the power tutorial an invalid target cancels the primed power and
					// clears the selection. During the tutorial the power stays primed so the
					// player can retry.
					mSelectedUnit.CancelPower( FPowerEntry.Modes.Manual );
					FApp.SoundManager.PlaySoundSet( "UIFail" );
					this.ClearAllSelection( true );
				}
				return;
			}
		}

        // The lookup accepts a unit of any class on the tapped tile for the controlling player.
        // Its result drives both the instant-power check and the range highlight further down.
        FUnit unitOnTap = tappedTile.GetUnit( this.ControlPlayerID, true, FItemType.Classes.Any ); // Any unit will do.
		
		// Manual power
		if ( unitOnTap != null && unitOnTap.Locked == false && unitOnTap.Stunned == false && unitOnTap.Type.HasPower( FPowerEntry.Modes.Manual ) == true )
		{
			FPowerEntry slamEntry = unitOnTap.GetPower( FPowerEntry.Modes.Manual );

			if ( slamEntry != null )
			{
				// The priming result is saved in mSelectedUnitPowerResult. TapEnd reads it later
				// to decide whether to show the unit popup explaining why the power could not be
				// used.
				this.mSelectedUnitPowerResult = unitOnTap.PrimePower( FPowerEntry.Modes.Manual, string.Empty, true );

				if ( this.mSelectedUnitPowerResult == FUnit.FPowerResults.Success && unitOnTap.UseManualPower( null, null ) == true )
				{
					controlPlayer.WaitForPowers( unitOnTap );
					this.ClearAllSelection( true );
					return;
				}
			}
		}
			
        // Tapping the item that is already selected deselects it only when its type is not a plain
        // item, such as a unit. Otherwise the selection and range highlight stay as they are.
        if ( tappedItem != null && this.mSelectedItem == tappedItem )
        {
			// Drop
			if ( tappedItem.Type.IsItem == false )
			{
                this.ClearAllSelection( true );
			}

            // Just holding and not swapping, keep highlighting this item and unit range
            return;
        }
        else 
        {
			// Select target
			if ( tappedItem != null && this.WildcardActive == false )
			{
				// A new item is selected only when the wildcard is not pending. An empty tap
				// clears any existing selection and returns before the tap tiles are stored.
				this.SelectItem( tappedItem, true );
			}
			else
			{
            	// No target
            	if ( mSelectedItem != null )
            	{
					this.SelectItem( null, true );
            	}
				
				return;
			}
        }
		
		// Show range
		this.mTileMap.ClearAdditiveTileTints( true );

        // The range shown is that of the unlocked, unstunned unit on the tile. When the tile has
        // no unit, the range of a selected mob is shown instead.
        if ( unitOnTap != null && unitOnTap.Locked == false && unitOnTap.Stunned == false )
        {
            this.HighlightRange( unitOnTap );
        }
        else if ( unitOnTap == null && this.mSelectedItem != null && this.mSelectedItem.IsMob == true )
        {
            this.HighlightRange( this.mSelectedItem as FUnit );
        }

		// The initial and last tile start out equal. TapInProgress and TapEnd compare them to tell
		// a tap on one spot from a drag.
		this.mLastTappedTile = tappedTile;
		this.mInitialTappedTile = tappedTile;
		this.mInitialTapPoint = point;
		this.mLastTapPoint = point;
	}
	
	/// <summary>
	/// Follows a drag. Once the finger enters a different tile next to the starting tile, it marks
	/// that tile's item as the target and calls TapEnd, so a swap can happen before the finger
	/// lifts.
	/// </summary>
	public void TapInProgress( Vector2 point )
	{
        // mIgnoreTapEnd, the power tutorial and a pending wildcard all block drag handling here,
        // the same way they block TapEnd.
        if ( this.mIgnoreTapEnd == true )
        {
            return;
        }
		
		if ( this.TeachPower == true )
		{
			// Ignore tap
			return;
		}
		
		if ( this.mSelectedItem == null || this.mInitialTappedTile == null )
		{
			return;
		}
		
		if ( this.WildcardActive == true )
		{
			return; // Stop here
		}

		// Drags close to an axis snap onto it. For example, with dx = 30 and dy = 10 the ratio is
		// 3, which is above 2, so y is reset to the start and the drag counts as horizontal. When
		// neither ratio is above 2 the point is used as is.
		float dx = Mathf.Abs( point.x - this.mInitialTapPoint.x );
		float dy = Mathf.Abs( point.y - this.mInitialTapPoint.y );

		if ( dy > FUtil.Epsilon && ( dx / dy ) > 2f )
		{
			// Forget vertical drags
			point.y = this.mInitialTapPoint.y;
		}

		if ( dx > FUtil.Epsilon && ( dy / dx ) > 2f )
		{
			// Forget horizontal drags
			point.x = this.mInitialTapPoint.x;
		}

        FTile touchedTile = this.GetTileFromTouch( point, 1f );

        // Going back to the starting tile, or off the board, clears the target but keeps the
        // selection, so the player can still drag in another direction.
        if ( touchedTile == null || touchedTile == this.mInitialTappedTile )
        {
			this.mLastTappedTile = touchedTile;
			this.mLastTapPoint = point;
			this.TargetItem( null, false );
            return;
        }

        // Staying inside the last processed tile does nothing, so moving the finger within one
        // tile doesn't retarget or swap again.
        if ( touchedTile == this.mLastTappedTile )
        {
            return;
        }

		// Only orthogonal neighbours can be swapped. A diagonal tile is at Manhattan distance 2,
		// for example from (3,3) to (4,4), so it cancels the whole selection.
		int distToStart = touchedTile.Point.ManhattanDistanceTo( this.mInitialTappedTile.Point );

		if ( distToStart > 1 )
		{
			// Too far to be a swap
			this.ClearAllSelection( true );
			return;
		}

        // Dragging cancels any manual power primed on the selected unit and selects the unit
        // again, so the drag acts as a move rather than a power target.
        if ( mSelectedUnit != null && mSelectedUnit.IsPowerPrimed( FPowerEntry.Modes.Manual ) == true )
        {
            this.mSelectedUnit.CancelPower( FPowerEntry.Modes.Manual );
            this.mSelectedUnit.Select( true, Color.white, true, true );
        }

        FItem touchedItem = touchedTile.GetItem();
        this.TargetItem( touchedItem, false );

        // The last tile and point are updated before TapEnd, because TapEnd swaps the selection
        // with mLastTappedTile.
        this.mLastTappedTile = touchedTile;
		this.mLastTapPoint = point;

		// Mine, eat...
		this.TapEnd( point );
	}
	
	/// <summary>
	/// Finishes a gesture. It starts matching for a wildcard or collect-all used in TapStart.
	/// Otherwise it checks whether the move to mLastTappedTile is allowed, tries it out for a match
	/// if one is required, and then swaps for real or plays the rejected swap.
	/// </summary>
	public void TapEnd( Vector2 point )
	{
		if ( this.mIgnoreTapEnd == true )
		{
			return;
		}
		
		if ( this.TeachPower == true )
		{
			// Ignore tap
			return;
		}
		
        // Each way out clears the selection, except the pending-wildcard return, which keeps the
        // state so the player can still place it.
        if ( this.ControlPlayer == null || this.ControlPlayer.OnTurn == false || this.mSelectedItem == null )
        {
            this.ClearAllSelection( true );
            return;
        }
		
		if ( this.WildcardActive == true )
		{
			return; // Stop here
		}
		
		// The wildcard and collect-all branches start the match manager and reset their trigger
		// flag, so the next gesture is handled as a normal move.
		if ( this.WildcardTriggered == true )
		{
			if ( this.mMatchManager.Start( this.SwapTime + this.MatchDelayAfterPlayerTurn ) == true )
			{
				this.ControlPlayer.WaitForWildcard();
			}
			
			this.WildcardTriggered = false;
			return;
		}
		
		if ( this.CollectAllTriggered == true )
		{
			if ( this.mMatchManager.Start( this.SwapTime + this.MatchDelayAfterPlayerTurn ) == true )
			{
				this.ControlPlayer.WaitForWildcard();
			}
			
			this.CollectAllTriggered = false;
			return;
		}

        // With no target, a release on the starting tile is a plain tap, not a move. An immovable
        // selection, or one that never left its tile, returns here without swapping.
        if ( this.mTargetItem == null && this.mSelectedItem != null && WildcardTriggered == false && CollectAllTriggered == false )
        {
			if
			(
				mSelectedUnit != null &&
				FApp.HUD.PageGame.HasPopups( mSelectedUnit ) == false &&
				mLastTappedTile == mInitialTappedTile &&
                mSelectedUnit.TypeID != sHutID
			)
			{
				// The unit popup appears only when the power could not be used: the unit is locked
				// or stunned, the priming result was a failure, or manual powers are turned off.
				// It is also skipped when the unit already has popups or is the unit type sHutID.
				if
				(
					mSelectedUnit.Locked == true ||
					mSelectedUnit.Stunned == true ||
					mSelectedUnitPowerResult == FUnit.FPowerResults.FailTypeMissing ||
					mSelectedUnitPowerResult == FUnit.FPowerResults.FailNoPower ||
					mSelectedUnitPowerResult == FUnit.FPowerResults.FailNoTarget ||
					FApp.World.ManualUnitPowersEnabled == false
				)
				{
					FUIPopupUnit popup = FApp.HUD.PageGame.StartUnitPopup();
					
					if ( popup != null)
					{
						popup.SetItem( mSelectedUnit, mSelectedUnitPowerResult );
						FApp.HUD.PageGame.FinishPopup( popup );
					}
				}
			}
			
			if ( mSelectedItem.CanMove == false )
			{
				return;
			}
			
            if ( mLastTappedTile == mInitialTappedTile )
            {
                return;
            }
        }
		
        // A match is required by default when RequireMatches is set. Swaps that involve the
        // controlling player's own items are exempt, and so are some slides into empty tiles.
        bool mustMatch = this.RequireMatches;
        
        if ( this.mSelectedItem.Player == this.ControlPlayer || ( this.mTargetItem != null && this.mTargetItem.Player == this.ControlPlayer ) )
        {
            // Moving within the same player doesn't count. They probably just drag the item away then drag it back.
            mustMatch = false;
        }
        else if ( this.mTargetItem == null )
        {
            // Sliding enabled
            if ( this.mLastTappedTile == null )
            {
				FApp.SoundManager.PlaySoundSet( "UIFauxSwap" );
                this.ClearAllSelection( true );
                return;
            }

            // A slide into an empty tile whose y is no greater than the item's current y, or any
            // slide by a non-slideable type, needs no match. Only slideable items moving to a
            // higher y are tested for a match.
            if ( this.mSelectedItem.CurrentTile.Point.y >= this.mLastTappedTile.Point.y )
            {
                mustMatch = false;
            }
            else if ( this.mSelectedItem.Type.Slideable == false )
            {
                mustMatch = false;
            }
            else
            {
				// The slide is tried out with a zero move time, so only the logical position
				// changes. The match is checked, and then the item is moved back to origTile
				// before any animation plays.
				FTile origTile = this.mSelectedItem.CurrentTile;

                // Check for match first
                if ( this.DoSwap( this.mSelectedItem, this.mTargetItem, this.mLastTappedTile, 0f, true ) == false )
                {
                    // Failed to swap
					FApp.SoundManager.PlaySoundSet( "UIFail" );
                    this.ClearAllSelection( true );
                    return;
                }

				float moveTime;
				bool match = this.CheckForMatch( false, 0, out moveTime, null, true, true );

				this.DoSwap( this.mSelectedItem, this.mTargetItem, origTile, 0f, true );

                if ( match == false )
                {
						// Swap back, no match
						this.FauxSwap( this.mSelectedItem, null, this.mLastTappedTile, this.FauxSwapTime );
						FApp.SoundManager.PlaySoundSet( "UIFauxSwap" );
						this.ClearAllSelection( true );
						return;
                }
                // else have a match
            }
        }
		
		// Existing HUD popups are cleared once the move is accepted or handed on to the Toots
		// rules.
		FApp.HUD.ClearPopups( null, false );

		//  ------------------------------
		//  Toots - special swap rules
		//  ------------------------------
		if ( mSelectedItem.Type.Name == "Toots" )
		{
			// A swap involving an item named Toots goes to TootsSwap and skips the match
			// requirement. When Toots is the target, the roles are reversed so that Toots moves
			// onto the selected item's tile.
			TootsSwap( mSelectedItem, mTargetItem, mLastTappedTile );
			return;
		}
		
		if ( mTargetItem != null && mTargetItem.Type.Name == "Toots" )
		{
			TootsSwap( mTargetItem, mSelectedItem, mSelectedItem.CurrentTile );
			return;
		}

		//  ------------------------------
		//  Regular swap
		//  ------------------------------
		if ( mustMatch == true )
		{
			// Need a match
			if ( this.DoSwap( this.mSelectedItem, this.mTargetItem, this.mLastTappedTile, 0f, true ) == false )
			{
				FApp.SoundManager.PlaySoundSet( "UIFail" );
                this.ClearAllSelection( true );
                return;
			}

			// Same try-out as for slides: the two items are swapped logically, the match is
			// checked, and the second DoSwap swaps them back, since with both items present the
			// tile argument is not used.
			float moveTime;
			bool match = this.CheckForMatch( false, 0, out moveTime, null, true, true );

			this.DoSwap( this.mTargetItem, this.mSelectedItem, this.mLastTappedTile, 0f, true );

			if ( match == false )
			{
				// Swap back, no match
				this.FauxSwap( this.mSelectedItem, this.mTargetItem, this.mLastTappedTile, this.FauxSwapTime );
				FApp.SoundManager.PlaySoundSet( "UIFauxSwap" );
                this.ClearAllSelection( true );
                return;
			}
		}

		// The real swap is animated over SwapTime. When the plain swap is refused, the pairing by
		// MoveableWithType is tried before the move is rejected with a fail sound.
		if ( this.DoSwap( this.mSelectedItem, this.mTargetItem, this.mLastTappedTile, this.SwapTime, true ) == false )
		{
			// Try a swap with an item it may move with
			if ( this.DoSwapMoveableWithType( this.mSelectedItem, this.mTargetItem, this.SwapTime ) == true )
			{
				// The player waits for the match only when the match manager reports that it
				// started.
				if ( this.mMatchManager.Start( this.SwapTime + this.MatchDelayAfterPlayerTurn ) == true )
				{
					this.ControlPlayer.WaitForMatch();
				}

				this.ClearAllSelection( true );
				return;
			}

			FApp.SoundManager.PlaySoundSet( "UIFail" );
            this.ClearAllSelection( true );
            return;
		}

		if ( this.mMatchManager.Start( this.SwapTime + this.MatchDelayAfterPlayerTurn ) == true )
		{
			this.ControlPlayer.WaitForMatch();
		}
		
        this.ClearAllSelection( true );
	}
	
	/// <summary>
	/// Swaps the Toots item onto the target tile without needing a match. When the swapped item is
	/// a TootsFood, it is counted and killed, and a gas item is spawned on the tile Toots left.
	/// </summary>
	protected void TootsSwap( FItem toots, FItem target, FTile targetTile )
	{
		if
		(
			toots == null ||
			( target == null && targetTile == null )
		)
		{
			FApp.SoundManager.PlaySoundSet( "UIFail" );
            this.ClearAllSelection( true );
            return;
		}

		// The original tile is saved before the swap, because after DoSwap Toots's CurrentTile is
		// the target tile.
		FTile origTile = toots.CurrentTile;

        if ( this.DoSwap( toots, target, targetTile, this.SwapTime, true ) == false )
        {
			FApp.SoundManager.PlaySoundSet( "UIFail" );
            this.ClearAllSelection( true );
            return;
        }

		if
		(
			target != null &&
			target.IsType( "TootsFood" ) == true
		)
		{
            this.IncrementTootsEats(target);

			target.Kill( this.ControlPlayer, null, true );
			
			if ( origTile != null )
			{
                // The switch picks one of three gas items by the random value 0, 1 or 2. Any other
                // value spawns nothing.
                int which = Random.RangeIntExclusive(0, 3);
                switch( which )
                {
                    case 0:
				        this.SpawnItem(origTile.Point, "GasCarrot", 0f, 0f, true);
                        break;
                    case 1:
				        this.SpawnItem(origTile.Point, "GasApple", 0f, 0f, true);
                        break;
                    case 2:
				        this.SpawnItem(origTile.Point, "GasGoldOre", 0f, 0f, true);
                        break;
                }
			}
			
			toots.PlaySoundSet( "TootsFart" );
		}

		if ( this.mMatchManager.Start( this.SwapTime + this.MatchDelayAfterPlayerTurn ) == true )
		{
			this.ControlPlayer.WaitForMatch();
		}

        this.ClearAllSelection( true );
	}

	/// <summary>
	/// Moves item a onto bTile and, when b is given, moves b onto a's tile. Logical positions
	/// change at once. Node tweens over moveTime are added only when moveTime is positive, so a
	/// zero time serves as the silent try-out used by TapEnd. It returns false, changing nothing,
	/// when a node or tile is missing, when either item cannot pass onto the other's tile, or, when
	/// validating, when either item cannot move.
	/// </summary>
	public bool DoSwap( FItem a, FItem b, FTile bTile, float moveTime, bool validateMove = true )
	{
		if ( a == null || a.Node == null )
		{
			return false;
		}
		
		if ( bTile == null )
		{
			return false;
		}
		
		if ( b != null && b.Node == null )
		{
			return false;
		}

        // Find *item* tile of A (might be a different tile for large units)
        FTile aTile = a.CurrentTile;

        // CurrentTile is the item's own tile, which can differ from other tiles that a large unit
        // covers.
        if ( aTile == null )
        {
            return false;
        }
		
		// Passability is checked in both directions: b must be able to enter a's tile, and a must
		// be able to enter bTile.
		if ( b != null && aTile.IsPassableFor( b ) == false )
		{
			return false;
		}
		
		if ( bTile.IsPassableFor( a ) == false )
		{
			return false;
		}
		
		bool skipValidate = false;

        if ( validateMove == true && skipValidate == false )
        {
            if ( a.CanMove == false )
            {
                return false;
            }

            if ( b != null && b.CanMove == false )
            {
                return false;
            }
        }

        // Node positions are read before SetPosition, so the tweens start from where the items are
        // drawn now.
        Vector3 aPos = a.Position;
        Vector2 anodePos = a.Node.Position;
        Vector3 bPos;
        Vector2 bnodePos;

        if ( b != null )
        {
            bPos = b.Position;
            bnodePos = b.Node.Position;
        }
        else
        {
            // With no item on bTile, the target is the tile's centre, offset by 0.5 on each axis,
            // and the node end point is worked out from it.
            bPos = new Vector3( bTile.Point.x + 0.5f, bTile.Point.y + 0.5f, 0f );
            bnodePos = this.GetVisualPosition( bPos );
        }

        a.SetPosition(bPos);
		
		if ( b != null )
		{
			b.SetPosition( aPos );
		}
		
		// An item already in mItemsSwapping may be partway through a tween, so its start point is
		// taken from its logical position rather than its current node position.
		if ( moveTime > 0f )
		{
			if ( mItemsSwapping.Contains( a ) )
			{
				anodePos = GetVisualPosition( aPos );
			}
			else
			{
				mItemsSwapping.Add( a );
			}

			if ( mItemsSwapping.Contains( b ) )
			{
				bnodePos = GetVisualPosition( bPos );
			}
			else
			{
				mItemsSwapping.Add( b );
			}

			
			bool skip = false;
			
			// For a move to the left (start x greater than end x), a tilts by -cSwapSkew, and b
			// tilts the opposite way. When both share an x, as in a vertical swap, a scale pulse
			// to cSwapScale and back replaces the tilt.
			float skewAngle = 0f;
			if ( anodePos.x > bnodePos.x )
			{
				skewAngle = -cSwapSkew;
			}
			else if ( anodePos.x < bnodePos.x )
			{
				skewAngle = cSwapSkew;
			}
			else
			{
				skip = true;
			}

			// The node is placed at its start point before the tween is added, so the tween always
			// runs from start to end. Each half of the tilt or scale pulse lasts half of moveTime,
			// so together they end with the move.
			a.Node.Position = anodePos;
            FNodeActionSpawn spawn = new FNodeActionSpawn();

			FNodeActionTweenPropertyToVector2 moveAnim = new FNodeActionTweenPropertyToVector2( moveTime, "Position", bnodePos, GoEaseType.QuadInOut );
			spawn.AddAction( moveAnim );
			
			if ( skip == true )
			{
				FNodeActionSequence turnAnim = new FNodeActionSequence
				(
					new FNodeActionTweenPropertyToFloat( 0.5f * moveTime, "Scale", cSwapScale, GoEaseType.Linear ),
					new FNodeActionTweenPropertyToFloat( 0.5f * moveTime, "Scale", 1f, GoEaseType.Linear )
				);
				
				spawn.AddAction( turnAnim );
			}
			else
			{
				FNodeActionSequence turnAnim = new FNodeActionSequence
				(
					new FNodeActionTweenPropertyToFloat( 0.5f * moveTime, "SkewX", skewAngle, GoEaseType.QuintInOut ),
					new FNodeActionTweenPropertyToFloat( 0.5f * moveTime, "SkewX", 0f, GoEaseType.QuintInOut )
				);
				
				spawn.AddAction( turnAnim );
			}
			
			a.Node.AddAction( spawn );
            // The spawned action is flagged to keep running when damage stops actions on the node.
            // Only a's action gets this flag.
            spawn.IgnoreStopOnDamage = true;
			
            if ( b != null )
            {
                b.Node.Position = bnodePos;
				
				FNodeActionSpawn bSpawn = new FNodeActionSpawn();

				FNodeActionTweenPropertyToVector2 bMoveAnim = new FNodeActionTweenPropertyToVector2( moveTime, "Position", anodePos, GoEaseType.QuadInOut );
				bSpawn.AddAction( bMoveAnim );
				
				if ( skip == true )
				{
					FNodeActionSequence bTurnAnim = new FNodeActionSequence
					(
						new FNodeActionTweenPropertyToFloat( 0.5f * moveTime, "Scale", cSwapScale, GoEaseType.Linear ),
						new FNodeActionTweenPropertyToFloat( 0.5f * moveTime, "Scale", 1f, GoEaseType.Linear )
					);
					
					bSpawn.AddAction( bTurnAnim );
				}
				else
				{
					FNodeActionSequence bTurnAnim = new FNodeActionSequence
					(
						new FNodeActionTweenPropertyToFloat( 0.5f * moveTime, "SkewX", -skewAngle, GoEaseType.QuintInOut ),
						new FNodeActionTweenPropertyToFloat( 0.5f * moveTime, "SkewX", 0f, GoEaseType.QuintInOut )
					);
					
					bSpawn.AddAction( bTurnAnim );
				}
				
                b.Node.AddAction( bSpawn );
            }
		}
		
        // Types marked DestroyWhenMoved are queued for destruction after any accepted swap,
        // including the silent try-outs.
        if (a.Type.DestroyWhenMoved)
        {
            QueueForDestroy(a);
        }

        if (b != null && b.Type.DestroyWhenMoved)
        {
            QueueForDestroy(b);
        }

        return true;
	}

	/// <summary>
	/// Lets an immovable item swap when the other item's type matches its MoveableWithType and it
	/// isn't locked. Because one side can't move, that swap runs without validation. When both
	/// items can move it falls back to a validated DoSwap. Pairs that match none of these rules
	/// return false.
	/// </summary>
	public bool DoSwapMoveableWithType( FItem a, FItem b, float moveTime )
	{
		if ( a == null || b == null )
		{
			return false;
		}
		
		if ( a.CanMove == false )
		{
			if ( FUtil.Valid( a.Type.MoveableWithType ) == false )
			{
				return false;
			}
			
			if ( a.Locked == true )
			{
				return false;
			}
			
			if ( b.Type.IsType( a.Type.MoveableWithType ) == false )
			{
				return false;
			}
			
			// When both are immovable, the swap also needs b's MoveableWithType to accept a's
			// type. Otherwise the method reaches the final false.
			if ( b.CanMove == true )
			{
				return DoSwap( a, b, b.CurrentTile, moveTime, false );
			}
			else if ( FUtil.Valid( b.Type.MoveableWithType ) == true )
			{
				if ( a.Type.IsType( b.Type.MoveableWithType ) == false )
				{
					return false;
				}
				
				return DoSwap( a, b, b.CurrentTile, moveTime, false );
			}
		}
		else if ( b.CanMove == false )
		{
			// This branch mirrors the one above with the roles of a and b reversed.
			if ( FUtil.Valid( b.Type.MoveableWithType ) == false )
			{
				return false;
			}
			
			if ( b.Locked == true )
			{
				return false;
			}
			
			if ( a.Type.IsType( b.Type.MoveableWithType ) == false )
			{
				return false;
			}
			
			if ( a.CanMove == true )
			{
				return DoSwap( a, b, b.CurrentTile, moveTime, false );
			}
			else if ( FUtil.Valid( a.Type.MoveableWithType ) == true )
			{
				if ( b.Type.IsType( a.Type.MoveableWithType ) == false )
				{
					return false;
				}
				
				return DoSwap( a, b, b.CurrentTile, moveTime, false );
			}
		}
		else
		{
			// Both movable
			return DoSwap( a, b, b.CurrentTile, moveTime, true );
		}
		
		return false;
	}
	
	/// <summary>
	/// Plays a swap that is rejected: nodes travel to the other position and back, taking 2 ×
	/// moveTime in total, with no change to logical positions. A moveTime of zero or less returns
	/// false and animates nothing. These tweens run through GoTweenChain directly rather than node
	/// actions.
	/// </summary>
	public bool FauxSwap( FItem a, FItem b, FTile bTile, float moveTime )
	{
		if ( a == null || moveTime <= 0f )
		{
			return false;
		}

        // With no b, the return point is the centre of bTile, the same as in DoSwap.
        Vector2 aPos = a.Node.Position;
        Vector2 bPos;

		if ( b != null )
		{
			bPos = b.Node.Position;
		}
		else
		{
			bPos = this.GetVisualPosition( new Vector3( bTile.Point.x + 0.5f, bTile.Point.y + 0.5f, 0f ) );
		}
		
		bool skip = false;
		
		float skewAngle = 0f;
		if ( aPos.x > bPos.x )
		{
			skewAngle = -cSwapSkew;
		}
		else if ( aPos.x < bPos.x )
		{
			skewAngle = cSwapSkew;
		}
		else
		{
			skip = true;
		}

        GoTween moveAnim1 = new GoTween
        ( 
            a.Node,
            moveTime, 
            new GoTweenConfig()
				.vector2Prop( "Position", bPos )
				.setEaseType( GoEaseType.QuadInOut )
		);

        GoTween moveAnim2 = new GoTween
        ( 
            a.Node,
            moveTime, 
            new GoTweenConfig()
				.vector2Prop( "Position", aPos )
				.setEaseType( GoEaseType.QuadInOut )
		);

        GoTweenChain chain = new GoTweenChain();
        chain.append( moveAnim1 ).append( moveAnim2 );
        chain.play();
		
		// The tilt or pulse plays twice, in four half-moveTime steps, so its length equals the two
		// legs of the move. In the tilt version it leans one way going out and the other way
		// coming back.
		if ( skip == true )
		{
			GoTween turn1 = new GoTween
			( 
				a.Node,
				0.5f * moveTime, 
				new GoTweenConfig()
					.floatProp( "Scale", cSwapScale )
					.setEaseType( GoEaseType.Linear )
			);

			GoTween turn2 = new GoTween
			( 
				a.Node,
				0.5f * moveTime, 
				new GoTweenConfig()
					.floatProp( "Scale", 1f )
					.setEaseType( GoEaseType.Linear )
			);
			
			GoTween turn3 = new GoTween
			( 
				a.Node,
				0.5f * moveTime, 
				new GoTweenConfig()
					.floatProp( "Scale", cSwapScale )
					.setEaseType( GoEaseType.Linear )
			);

			GoTween turn4 = new GoTween
			( 
				a.Node,
				0.5f * moveTime, 
				new GoTweenConfig()
					.floatProp( "Scale", 1f )
					.setEaseType( GoEaseType.Linear )
			);
			
			chain = new GoTweenChain();
			chain.append( turn1 ).append( turn2 ).append( turn3 ).append( turn4 );
			chain.play();
		}
		else
		{
			GoTween turn1 = new GoTween
			( 
				a.Node,
				0.5f * moveTime, 
				new GoTweenConfig()
					.floatProp( "SkewX", skewAngle )
					.setEaseType( GoEaseType.QuintInOut )
			);

			GoTween turn2 = new GoTween
			( 
				a.Node,
				0.5f * moveTime, 
				new GoTweenConfig()
					.floatProp( "SkewX", 0f )
					.setEaseType( GoEaseType.QuintInOut )
			);
			
			GoTween turn3 = new GoTween
			( 
				a.Node,
				0.5f * moveTime, 
				new GoTweenConfig()
					.floatProp( "SkewX", -skewAngle )
					.setEaseType( GoEaseType.QuintInOut )
			);

			GoTween turn4 = new GoTween
			( 
				a.Node,
				0.5f * moveTime, 
				new GoTweenConfig()
					.floatProp( "SkewX", 0f )
					.setEaseType( GoEaseType.QuintInOut )
			);
			
			chain = new GoTweenChain();
			chain.append( turn1 ).append( turn2 ).append( turn3 ).append( turn4 );
			chain.play();
		}
		
        // b gets the same out-and-back moves, with its tilt mirrored to match a's.
        if ( b != null )
        {
            moveAnim1 = new GoTween
            ( 
                b.Node,
                moveTime, 
				new GoTweenConfig()
					.vector2Prop( "Position", aPos )
					.setEaseType( GoEaseType.QuadInOut )
			);

            moveAnim2 = new GoTween
            ( 
                b.Node,
                moveTime, 
                new GoTweenConfig()
					.vector2Prop( "Position", bPos )
					.setEaseType( GoEaseType.QuadInOut )
			);

            chain = new GoTweenChain();
			chain.append( moveAnim1 ).append( moveAnim2 );
			chain.play();
			
			if ( skip == true )
			{
				GoTween turn1 = new GoTween
				( 
					b.Node,
					0.5f * moveTime, 
					new GoTweenConfig()
						.floatProp( "Scale", cSwapScale )
						.setEaseType( GoEaseType.Linear )
				);

				GoTween turn2 = new GoTween
				( 
					b.Node,
					0.5f * moveTime, 
					new GoTweenConfig()
						.floatProp( "Scale", 1f )
						.setEaseType( GoEaseType.Linear )
				);
				
				GoTween turn3 = new GoTween
				( 
					b.Node,
					0.5f * moveTime, 
					new GoTweenConfig()
						.floatProp( "Scale", cSwapScale )
						.setEaseType( GoEaseType.Linear )
				);

				GoTween turn4 = new GoTween
				( 
					b.Node,
					0.5f * moveTime, 
					new GoTweenConfig()
						.floatProp( "Scale", 1f )
						.setEaseType( GoEaseType.Linear )
				);
				
				chain = new GoTweenChain();
				chain.append( turn1 ).append( turn2 ).append( turn3 ).append( turn4 );
				chain.play();
			}
			else
			{
				GoTween turn1 = new GoTween
				( 
					b.Node,
					0.5f * moveTime, 
					new GoTweenConfig()
						.floatProp( "SkewX", -skewAngle )
						.setEaseType( GoEaseType.QuintInOut )
				);

				GoTween turn2 = new GoTween
				( 
					b.Node,
					0.5f * moveTime, 
					new GoTweenConfig()
						.floatProp( "SkewX", 0f )
						.setEaseType( GoEaseType.QuintInOut )
				);
				
				GoTween turn3 = new GoTween
				( 
					b.Node,
					0.5f * moveTime, 
					new GoTweenConfig()
						.floatProp( "SkewX", skewAngle )
						.setEaseType( GoEaseType.QuintInOut )
				);

				GoTween turn4 = new GoTween
				( 
					b.Node,
					0.5f * moveTime, 
					new GoTweenConfig()
						.floatProp( "SkewX", 0f )
						.setEaseType( GoEaseType.QuintInOut )
				);
				
				chain = new GoTweenChain();
				chain.append( turn1 ).append( turn2 ).append( turn3 ).append( turn4 );
				chain.play();
			}
        }
		
		return true;
	}
	
	/// <summary>
	/// Gives the current player's name, or "Round: " followed by the round count when no turn
	/// player is set.
	/// </summary>
	public void GetTurnString( out string s )
	{
        if ( this.TurnPlayer == null)
        {
			s = "Round: " + FApp.World.NumberRounds;
        }
        else
        {
			s = TurnPlayer.Name;
        }
	}
	
	/// <summary>
	/// Starts the next player's turn. It clears IncrementTurnPlayer and then checks for an empty
	/// player list. A queued finish state starts the finish sequence instead of a new turn.
	/// </summary>
	public void SetNextTurnPlayer()
	{
		this.IncrementTurnPlayer = false;
		
		if ( this.mPlayers.Count <= 0 )
		{
			return;
		}
		
		if ( this.mQueueFinishState != OverStates.None )
		{
			this.StartFinishSequence( this.mQueueFinishState );
			return;
		}

        int savedTurnPlayer = this.mTurnPlayerID;

        while (true)
        {
            this.mTurnPlayerID++;
		
		    // Going past the last player wraps to index 0 and starts a new round. For example,
		    // with 3 players, index 2 becomes 0, NumberRounds goes up, and prize boxes and tips
		    // are updated before player 0's turn starts.
		    if ( this.mTurnPlayerID >= this.mPlayers.Count )
		    {
			    this.mTurnPlayerID = 0;
				this.NumberRounds++;
			
			    this.UpdatePrizeboxes();
			    this.UpdateTips();
                this.DoTipAutoPopCheck();
		    }

            if (this.mTurnPlayerID == savedTurnPlayer)
            {
		        this.mPlayers[ this.mTurnPlayerID ].StartTurn();
                break;
            }
            else
            {
		        this.mPlayers[ this.mTurnPlayerID ].StartTurn();
				break;
            }
        }
	}
	
	/// <summary>
	/// For each column, fills every empty, passable tile below the top row with the nearest item
	/// found at a higher y, when that item can slide there. It returns the longest slide time so
	/// callers can wait for all slides to finish.
	/// </summary>
	public float SlideTiles2()
	{
		float maxMoveTime = 0f;
		// additionalDelay builds up across the whole board and is not reset per column. With a
		// SlideDelay of 0.05, the first three moving items start after 0, 0.05 and 0.1 seconds.
		// isFirstTile is reset for each column.
		float additionalDelay = 0;
		
		// Left to right
		
		for ( int x = 0; x < this.mTileMap.Size.x; x++ )
		{
			bool isFirstTile = true;
			
			for ( int y = 0; y < this.mTileMap.Size.y - 1; y++ )
			{
				FTile currTile = this.mTileMap.GetTile( x, y );
				
				if ( currTile == null )
				{
					continue;
				}
				
				if ( currTile.Impassable == true )
				{
					continue;
				}
				
				FItem currItem = currTile.GetItem();
				
				if ( currItem != null )
				{
					continue;
				}
				
				// The scan stops at the first item it meets, whether or not that item can slide,
				// so each empty tile pulls in at most one item. It also stops at the board edge
				// and at impassable tiles that don't allow sliding.
				for ( int yBelow = y + 1; yBelow < this.mTileMap.Size.y; yBelow++ )
				{
					FTile belowTile = this.mTileMap.GetTile( x, yBelow );
					
					if ( belowTile == null || ( belowTile.Impassable == true && belowTile.Slide == false ) )
					{
						break;
					}
					
					FItem belowItem = belowTile.GetItem();
					
					if ( belowItem != null )
					{
						if
						(
							belowItem.CanSlide() == true &&
							currTile.IsPassableFor( belowItem ) == true
						)
						{
                            float moveTime = this.SlideItemToTile(belowItem, currTile, null, additionalDelay, isFirstTile);
							isFirstTile = false;
							if ( moveTime > 0f )
							{
								additionalDelay += this.SlideDelay;
							}
							if ( moveTime > maxMoveTime )
							{
								maxMoveTime = moveTime;
							}
						}
						
						break;
					}
					
					// An impassable tile flagged Slide doesn't end the scan. The further scan can
					// pull in an item from beyond it, and stop ends the outer scan once an item
					// has moved.
					if ( belowTile.Slide == true )
					{
						//  Turn corners
						bool stop = false;
						
						for ( int yFurtherBelow = yBelow + 1; yFurtherBelow < this.mTileMap.Size.y; yFurtherBelow++ )
						{
							FTile furtherBelowTile = this.mTileMap.GetTile( x, yFurtherBelow );
							
							if ( furtherBelowTile == null || ( furtherBelowTile.Impassable == true && furtherBelowTile.Slide == false ) )
							{
								break;
							}
							
							FItem furtherBelowItem = furtherBelowTile.GetItem();
							
							if ( furtherBelowItem != null )
							{
								if
								(
									furtherBelowItem.CanSlide() == true &&
									currTile.IsPassableFor( furtherBelowItem ) == true
								)
								{
									float moveTime = this.SlideItemToTile( furtherBelowItem, currTile, null, additionalDelay, isFirstTile ); 
									isFirstTile = false;
									if ( moveTime > 0f )
									{
										additionalDelay += this.SlideDelay;
									}
									if ( moveTime > maxMoveTime )
									{
										maxMoveTime = moveTime;
									}
									
									stop = true;
								}
								
								break;
							}
						}
						
						if ( stop == true )
						{
							break;
						}
					}
				}
			}
		}
		
		return maxMoveTime;
	}

	/// <summary>
	/// Moves at most one item diagonally into space left empty. It scans rows from the highest y
	/// down and columns from left to right, and the first slideable item with a free path moves,
	/// first trying lower-left and then lower-right. It returns that item's move time, or 0 when
	/// nothing can move.
	/// </summary>
	public float SlideTilesDiagonal2()
	{
		float additionalDelay = 0f;

		// Find first item

		int scanRow;
		int originalColumn;

		FTile moveToTile;
		FTile secondMoveToTile;

		bool shouldCross;
		for ( scanRow = this.mTileMap.Size.y - 1; scanRow >= 0; scanRow-- )
		{
			for ( originalColumn = 0; originalColumn < this.mTileMap.Size.x; originalColumn++ )
			{
				FTile oldTile = this.mTileMap.GetTile( originalColumn, scanRow );
				if ( oldTile == null )
				{
					continue;
				}
				if ( oldTile.Impassable == true )
				{
					continue;
				}
				
				FItem oldItem = oldTile.GetItem();
				if ( oldItem == null || !oldItem.CanSlide() )
				{
					continue;
				}
				
				// Prefer down and to left
				
				int scanColumn = originalColumn - 1;
				// The path starts one column over and one row down. It keeps going diagonally
				// while the tile directly below each step is obstructed.
				int scanInitialRow = scanRow - 1;

				moveToTile = null;
				secondMoveToTile = null;
				
				shouldCross = false;
				int currRow = scanInitialRow;
				// Once the tile below a step is clear, shouldCross stops the column from changing.
				// The path then drops straight down, and secondMoveToTile keeps the lowest free
				// tile, so the move can be a diagonal step followed by a vertical fall.
				while ( true )
				{
					FTile diagonalTile = this.mTileMap.GetTile( scanColumn, currRow );
					
					if ( diagonalTile == null || !diagonalTile.IsPassableFor( oldItem ) )
					{
						break;
					}
					
					if ( diagonalTile.ContainsItemsThatObstruct( true ) )
					{
						break;
					}

					if ( shouldCross )
					{
						secondMoveToTile = diagonalTile;
					}
					else
					{
						moveToTile = diagonalTile;
					}

					// A missing tile below ends the path at the current tile, so moveToTile stays
					// as the last diagonal tile found.
					FTile scanPlusTile = this.mTileMap.GetTile( scanColumn, currRow - 1 );
					
					if ( scanPlusTile == null )
					{
						break;
					}

					if ( scanPlusTile.ContainsItemsThatObstruct( true ) == false && shouldCross == false )
					{
						shouldCross = true;
					}
					
					if ( shouldCross == false )
					{
						scanColumn--;
					}
					
					currRow--;
				}
				
				if ( moveToTile != null )
				{
					float moveTime = this.SlideItemToTile( oldItem, moveToTile, secondMoveToTile, additionalDelay, false );
					if ( moveTime > 0.0f )
					{
						additionalDelay += SlideDelay;
					}
					return moveTime;
				}
				
				// Else prefer down and to right
				
				scanColumn = originalColumn + 1;
				// Same search toward the next column on the right, used only when no tile to the
				// lower-left was free.
				currRow = scanInitialRow;
				
				moveToTile = null;
				secondMoveToTile = null;
				
				shouldCross = false;
				while ( true )
				{
					FTile diagonalTile = this.mTileMap.GetTile( scanColumn, currRow );
					
					if ( diagonalTile == null || diagonalTile.IsPassableFor( oldItem ) == false )
					{
						break;
					}
					
					if ( diagonalTile.ContainsItemsThatObstruct( true ) == true )
					{
						break;
					}
					
					if ( shouldCross == true )
					{
						secondMoveToTile = diagonalTile;
					}
					else
					{
						moveToTile = diagonalTile;
					}

					FTile scanPlusTile = this.mTileMap.GetTile( scanColumn, currRow - 1 );
					
					if ( scanPlusTile == null )
					{
						break;
					}

					if ( scanPlusTile.ContainsItemsThatObstruct( true ) == false && shouldCross == false )
					{
						shouldCross = true;
					}
					
					if ( shouldCross == false )
					{
						scanColumn++;
					}
					
					currRow--;
				}
				
				if ( moveToTile != null )
				{
					float moveTime = this.SlideItemToTile( oldItem, moveToTile, secondMoveToTile, additionalDelay, false );
					if ( moveTime > 0.0f )
					{
						additionalDelay += SlideDelay;
					}
					return moveTime;
				}
			}
		}
		
		return 0f;
	}
}
