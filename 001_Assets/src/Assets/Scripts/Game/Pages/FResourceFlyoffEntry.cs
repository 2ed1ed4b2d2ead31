using UnityEngine;

public class FResourceFlyoffEntry
{
    public int ResourceID;
    public int ConsumableID;
    public int Amount; // negative means lose, positive means gain
    public Vector2 StartScreenPosition;
    public Vector2 EndScreenPosition;

    public FResourceFlyoffEntry()
    {
    }
}
