/*
 * Shows one resource in the HUD as an icon with its amount as text, an optional boost icon and a
 * tap area. The constructor caches the resource's name, ID and icon name. Layout creates the child
 * nodes and sizes them. Later calls then keep the display in step: SyncBoost shows or hides the
 * boost icon, SyncResources updates the amount, and BounceIcon plays a pulse. A tap makes matching
 * map items show hints.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FResourceDisplayNode : FNode {
  public FSprite Icon;
  public FSprite BoostIcon;
  public FUIPinballText Text;
  public string Resource;
  public int ResourceID;
  public string IconName;
  public FUICollider Collider;
    
  /// <summary>
  /// The ID is looked up once here, so SyncResources reads amounts through this cached value.
  /// </summary>
  public FResourceDisplayNode(string resource, string iconName) : base(resource+"Holder") {
    Resource = resource;
    ResourceID = FApp.ResourceManager.GetID(resource);
    IconName = iconName;
  }

  /// <summary>
  /// Layout must run before the Sync methods or BounceIcon, since it creates Icon, Text and
  /// BoostIcon. On repeat calls the null checks skip creation, and only the point size and
  /// constraints are set again.
  /// </summary>
  public void Layout(FNode.LayoutStyles style, float resourceIconSize, float resourceIconPointSize, float resourceBoostIconSize) {

    // make the boost icon
    if (BoostIcon == null) {
      BoostIcon = new FSprite("PerksIcon.png");
      BoostIcon.ScaleY = -1;
      FNode p = new FGameObjectNode("Prefabs/FX/FXBoosterPickIdle");
      p.sortZ = 1000;
      p.Position = new Vector2(0,0);
      BoostIcon.AddChild(p);

    }

    // make the Icon
    if (Icon == null) {
      Icon = new FSprite(IconName);
    }

    if (Text == null) {
      Text = new FUIPinballText("DimboBodyStroke","0");
      Text.FormatString = System.String.Empty;
      Text.ShrinkToFitContainer(true, resourceIconPointSize, 14);
      Text.Justify(FNode.Sides.Bottom, FNode.Sides.Left);
    }
    Text.PointSize = resourceIconPointSize;

    // BoostIcon is sized here but not added as a child; SyncBoost attaches or removes it.
    BoostIcon.AddSimpleConstraintX(resourceBoostIconSize, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.ScaleBoth);
    BoostIcon.AddSimpleConstraintY(resourceBoostIconSize, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.ScaleBoth);
    
    Icon.AddSimpleConstraintX(resourceIconSize, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.ScaleBoth);
    Icon.AddSimpleConstraintY(resourceIconSize, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.ScaleBoth);
    AddChild(Icon);

    Text.AddSimpleConstraintX(resourceIconSize, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.ScaleBoth);
    Text.AddSimpleConstraintY(resourceIconSize, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.ScaleBoth);
    // Text is a child of Icon, so it scales along with the icon during BounceIcon.
    Icon.AddChild(Text);
    
    // add our collider to let us know when someone taps this thing
    if (Collider == null) { 
      Collider = new FUICollider("Resource", false);
      // Subscribing inside the null check keeps one handler even when Layout runs several times.
      Collider.SignalRelease += HandleSignalRelease;
    }

    Collider.AddSimpleConstraintX(resourceIconSize, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.ScaleBoth);
    Collider.AddSimpleConstraintY(resourceIconSize, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.ScaleBoth);
    AddChild(Collider);
  }


  void HandleSignalRelease(FUICollider arg1, FTouch arg2) {
    if (FApp.World != null) {
      FPlayerHuman player = FApp.World.ControlPlayer as FPlayerHuman;
      // Hints run only when the controlled player is a human waiting to move and not in a teaching
      // step.
      if (player != null && player.IsHuman && player.IsWaitingForMove && !player.IsTeaching) {
        FApp.World.StopHints();

        List<FItem> items = new List<FItem>();
        FApp.World.GetMapItems(FApp.ItemTypeManager.GetAbstractTypeForResource(this.Resource), items);

        // Starts a hint on every map item of this resource's abstract type, walking from last to
        // first.
        for(int i = (items.Count-1); i >= 0; i--) {
          items[i].StartHint();
        }  
      }
    }
  }

  public void SyncBoost() {
    if (FApp.ResourceManager.IsBoosted(Resource)) {
      AddChild(BoostIcon);
      // Moves Icon to the top of the child order after BoostIcon is added.
      Icon.MoveToTop();;
    } else {
      RemoveChild(BoostIcon);
    }
  }

  public void SyncResources() {

    // While the game page blocks sync for this ID, the text keeps its old number.
    if (FApp.HUD.PageGame.IsBlockingResourceSync(ResourceID)) {
      return;
    }

    int amt = FApp.World.ControlPlayer.GetResourceAmount(ResourceID);
    // Checking for a change avoids restarting the 0.4 second slide on every sync.
    if (Text.Number != amt) {
      // number slide into place if it has changed 
      Text.SetNumber(amt, 0.4f);
    }
  }


  public void BounceIcon() {
    // Clears any running bounce, so the new sequence starts from the icon's current scale and
    // tint.
    Icon.StopAllActions();
    
    // The steps run 0.1s to scale 1.4 with a 0.4 grey additive tint, then 0.05s to 1.2 and 0.2,
    // then 0.1s back to 1 with no tint. That is 0.25s in all, and each step tweens scale and tint
    // together.
    FNodeActionSequence action =  new FNodeActionSequence(
      new FNodeActionSpawn(
        new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1.4f),
        new FNodeActionTweenPropertyToColor(0.1f, "AdditiveTintColor", new Color(0.4f, 0.4f, 0.4f,0))
      ),  
      new FNodeActionSpawn(
        new FNodeActionTweenPropertyToFloat(0.05f, "Scale", 1.2f),
        new FNodeActionTweenPropertyToColor(0.05f, "AdditiveTintColor", new Color(0.2f, 0.2f, 0.2f,0))
      ),  
      new FNodeActionSpawn(
        new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1f),
        new FNodeActionTweenPropertyToColor(0.1f, "AdditiveTintColor", new Color(0, 0, 0, 0))
      )  
    );
    
    Icon.AddAction(action);
  }
}
