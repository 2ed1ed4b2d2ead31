/// <summary>
/// Power consumable that can start while the controlled player's Power resource isn't maxed; on an
/// Active update it plays a sound, adds 6 Power, passes the amount read after that, minus one, to
/// CelebratePower, and completes.
/// </summary>
public class FConsumablePower : FConsumable
{
    public FConsumablePower()
    {
    }

    public override void Initialize(FConsumableProto proto, int id)
    {
        base.Initialize(proto, id);
    }

    public override bool CanStart()
    {
        if(!base.CanStart())
            return false;

        if(FApp.World == null || FApp.World.ControlPlayer == null)
            return false;

        if(FApp.World.ControlPlayer.Resources.IsMaxed("Power"))
            return false;

        return true;
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        if(State != States.Active)
            return;

        if(FApp.World != null && FApp.World.ControlPlayer != null)
        {
            FApp.SoundManager.PlaySoundSet("ConsumablePower");

            FApp.World.ControlPlayer.AdjustResourceAmount("Power", 6);

            FApp.HUD.PageGame.CelebratePower(FApp.World.ControlPlayer.GetResourceAmount("Power") - 1);
        }

        // Reached even when the world or player is missing, so the consumable still completes with
        // no Power added.
        State = States.Complete;

    }
} // FConsumablePower
