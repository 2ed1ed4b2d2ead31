/// <summary>
/// Booster consumable that can start only when a controlled player exists and the proto's resource
/// isn't already boosted, then hands the boost amount and instant-apply flag to the resource
/// manager.
/// </summary>
public class FConsumableBoost : FConsumable
{
    public FConsumableBoost()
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

        if(FApp.ResourceManager.IsBoosted(Proto.Resource))
            return false;

        return true;
    }

    public override bool Start()
    {
        if(!base.Start())
            return false;

        FApp.ResourceManager.SetBooster(Proto.Resource, Proto.BoostAmount, Proto.InstantApply);

        // Marked Complete inside Start itself, so it has no Active phase of its own.
        State = States.Complete;

        return true;
    }
} // FConsumableBoost
