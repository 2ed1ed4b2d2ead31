/// <summary>
/// Wildcard consumable that can always start, skipping the base checks; on an Active update with a
/// world it plays a sound, sets WildcardActive, turns on the HUD effect and completes, and without
/// a world it stays Active.
/// </summary>
public class FConsumableWildcard : FConsumable
{
    public FConsumableWildcard()
    {
    }

    public override void Initialize(FConsumableProto proto, int id)
    {
        base.Initialize(proto, id);
    }

    public override bool CanStart()
    {
        return true;
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        if(State != States.Active)
            return;

        if(FApp.World != null)
        {
            FApp.SoundManager.PlaySoundSet("ConsumableWildcard");
            FApp.World.WildcardActive = true;
            FApp.HUD.PageGame.TurnOnWildcardFX();

            State = States.Complete;
        }
    }
} // FConsumableWildcard
