/// <summary>
/// Heal consumable that can start only when the controlled player has hurt units; on an update
/// while Active it heals them and marks itself Complete.
/// </summary>
public class FConsumableHeal : FConsumable
{
    public FConsumableHeal()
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

        return FApp.World.ControlPlayer.HasHurtUnits();
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        if(State != States.Active)
            return;

        // Completes even if the world or player is gone by this update, in which case nothing is
        // healed.
        if(FApp.World != null && FApp.World.ControlPlayer != null)
        {
            FApp.World.ControlPlayer.HealUnits();
        }

        State = States.Complete;
    }
} // FConsumableHeal
