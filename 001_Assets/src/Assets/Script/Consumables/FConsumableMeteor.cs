/*
 * Meteor consumable that strikes the AI player's units of type ManualSlingerItems. Start builds
 * one HUD node per such unit and gives it an action chain: a staggered wait, a fly sound, a move
 * to the unit with a fade and impact sound near its end, then damage and removal. mMeteors holds
 * the nodes still in flight, and Update marks the consumable Complete once it is empty. Initialize
 * must run first, since it creates the list, node definition and impact effect.
 */
using System.Collections.Generic;

using UnityEngine;

public class FConsumableMeteor : FConsumable
{
    // How long, at max, a delay can get when applying it to
    // launch of a meteor.
    private const float cMaximumFlyDelay = 0.2f;
    // How long it takes a meteor to fly to the unit.
    private const float cFlyTime = 1.5f;
    // This is the amount of time a meteor takes to fade from
    // full visible to invisible. This happens just prior to impact.
    private const float cMeteorAlphaFadeTime = 0.1f;
    // How long after the meteor image fades out (it fades out
    // just before impact), do we actually do the impact on the
    // unit. This gives time to give the grunts a twich. :)
    private const float cMeteorImpactTimeOffset = 0.15f;

    public FConsumableMeteor()
    {
    }

    public override void Initialize(FConsumableProto proto, int id)
    {
        base.Initialize(proto, id);

        mMeteors = new List<FNode>();
        mMeteorVD = new FVisualDefinition();
        mMeteorVD.SetData(string.Empty, "Meteor", string.Empty);

        mMeteorImpactEffect = FImpactEffectManager.GetImpactEffect("MeteorImpact");
    }

    public override bool CanStart()
    {
        if (!base.CanStart())
            return false;

        if (FApp.World == null)
            return false;

        // Needs at least one such unit that isn't stunned, while Start targets every unit of that
        // type, stunned or not.
        FPlayer player = FApp.World.AIPlayer;
        if (player == null)
            return false;

        if (!player.HasUnits)
            return false;

        for (int i = 0; i < player.Units.Count; ++i )
        {
            if (!player.Units[i].IsType("ManualSlingerItems"))
                continue;

            if (!player.Units[i].Stunned)
                return true;
        }

        return false;
    }

    public override bool Start()
    {
        if (!base.Start())
            return false;

        FPlayer player = FApp.World.AIPlayer;
        if (player == null)
            return false;

        int NumValidItems = 0;
        for (int i = 0; i < player.Units.Count; ++i)
        {
            if (!player.Units[i].IsType("ManualSlingerItems"))
                continue;

            ++NumValidItems;
            Vector3 targetPos = player.Units[i].Position;
            // z is cleared before both points become screen positions; the start is 10 units right
            // of the target and 7 to 13 above it.
            targetPos.z = 0f;
            Vector3 startPos = targetPos + new Vector3(10f, 
                7f + FRandom.Generic.RangeFloat(0f, 6f), 0f);

            // NumValidItems is already incremented, so the first target waits 0.2 to 0.4 seconds
            // and the third 0.6 to 0.8.
            float preDelay = FRandom.Generic.RangeFloat(0f, 
                cMaximumFlyDelay) + cMaximumFlyDelay * NumValidItems;
            
            FNode meteor = mMeteorVD.AllocateNode();
            meteor.Position = FApp.World.GetScreenPosition(startPos);
            // Only the ID is captured, so DoImpact looks the item up again and skips it if it no
            // longer exists.
            int targetID = player.Units[i].ID;

            // The fade, impact sound and move share a start, and the move lasts preDelay plus
            // cFlyTime. With preDelay 0.3 the move runs 1.8 s, the fade runs from 1.7 to 1.8, and
            // the impact sound plays at 1.65.
            FNodeAction impactFade = new FNodeActionSequence(
                new FNodeActionDelay(preDelay + cFlyTime - cMeteorAlphaFadeTime),
                new FNodeActionTweenPropertyToFloat(cMeteorAlphaFadeTime, "Alpha", 0f, GoEaseType.QuadOut));

            FNodeAction impactSound = new FNodeActionSequence(
                new FNodeActionDelay(preDelay + cFlyTime - cMeteorImpactTimeOffset), 
                new FNodeActionCallMethod(() => { PlayImpactSound(); }, true));

            FNodeActionSpawn flyToTarget = new FNodeActionSpawn(impactFade, impactSound,
                new FNodeActionTweenPropertyToVector2(preDelay + cFlyTime, "Position",
                FApp.World.GetScreenPosition(targetPos), GoEaseType.QuadIn));

            // The move begins only after this first preDelay wait, so preDelay is spent once
            // waiting at the start point and again stretched into the flight.
            FNodeAction meteorAction = new FNodeActionSequence(
                new FNodeActionDelay(preDelay),
                new FNodeActionCallMethod(() => { PlayFlySound(); }, true),
                flyToTarget,
                new FNodeActionCallMethod(() => { DoImpact(targetID); }, true),
                new FNodeActionCallMethod(() => { RemoveMeteor(meteor); }, true));

            meteor.AddAction(meteorAction);

            mMeteors.Add(meteor);
            FApp.HUD.UIStage.AddChild(meteor);
        }

        return true;
    }

    protected void PlayFlySound()
    {
        FApp.SoundManager.PlaySoundSet("ConsumableMeteorFly");
    }

    protected void PlayImpactSound()
    {
        FApp.SoundManager.PlaySoundSet("ConsumableMeteorImpact");
    }

    /// <summary>
    /// Damage is credited to the controlled player with the default ToolMeteor type; nothing
    /// happens if the item or that player is gone.
    /// </summary>
    protected void DoImpact(int targetID)
    {
        FItem item = FApp.World.GetItemByID(targetID);
        if (item == null)
            return;

        FPlayer player = FApp.World.ControlPlayer;
        if (player == null)
            return;

        if (mMeteorImpactEffect != null)
            mMeteorImpactEffect.SpawnOnTarget(item);

        item.DoDamage(player, null, FApp.ItemTypeManager.GetDefaultType("ToolMeteor"), true, 0);
    }

    /// <summary>
    /// Removing the last node is what lets Update finish the consumable.
    /// </summary>
    protected void RemoveMeteor(FNode meteor)
    {
        if (meteor == null)
            return;
        
        mMeteors.Remove(meteor);
        FVisualDefinition.ReleaseNode(meteor);
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        if (State != States.Active)
            return;

        if (mMeteors.Count > 0)
            return;

        State = States.Complete;
    }

    protected float mTimer;
    protected FVisualDefinition mMeteorVD;
    protected FImpactEffect mMeteorImpactEffect;

    protected List<FNode> mMeteors;
} // FConsumableMeteor
