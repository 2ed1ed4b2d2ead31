/*
 * Tracks one consumable use, tied to a prototype and id, through the Ready, Active and Complete
 * states. Initialize sets the prototype and id and resets the state to Ready. Start spends one
 * unit of the player's stock, looked up by prototype name, and then marks the use Active.
 * Subclasses override CanStart and Update to apply their effect and finish.
 */
using System.Xml.XPath;

public class FConsumable
{
    public FConsumable()
    {
    }

    public FConsumableProto Proto { get; set; }
    public int ID { get; set; }

    public enum States
    {
        Ready,
        Active,
        Complete
    } // States
    public States State { get; set; }

    public bool Ready
    {
        get { return State == States.Ready; }
    }

    public bool Active
    {
        get { return State == States.Active; }
    }

    public bool Complete
    {
        get { return State == States.Complete; }
    }

    public virtual void Initialize(FConsumableProto proto, int id)
    {
        Proto = proto;
        ID = id;

        State = States.Ready;
    }

    public virtual bool CanStart()
    {
        if(Proto == null)
            return false;

        if(!Ready)
            return false;

        if(FApp.PlayerData.GetConsumableAmount(Proto.Name) <= 0)
            return false;

        return true;
    }

    public virtual bool Start()
    {
        if(Proto == null)
            return false;

        if(!CanStart())
            return false;

        // Stock is spent only after every check passes. If SpendConsumable fails, the state stays
        // Ready.
        if(!FApp.PlayerData.SpendConsumable(Proto.Name, 1))
            return false;

        State = States.Active;

        return true;
    }

    public virtual void Update(float deltaTime)
    {
    }
} // FConsumable
