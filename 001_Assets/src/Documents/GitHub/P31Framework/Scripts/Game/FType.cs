using System;

// A kind of game object: the objects that carry a component of this class (or a class derived from it).
public class FType
{
    public static readonly FType Unknown = new FType(null);

    public Type ComponentType { get; protected set; }

    public FType(Type componentType)
    {
        ComponentType = componentType;
    }
}
