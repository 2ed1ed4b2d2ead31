using System;
using System.Collections.Generic;
using UnityEngine;

// Finds the kinds of game objects (FType) by the name of their component class.
public class FTypeManager
{
    protected static Dictionary<string, FType> mTypes = new Dictionary<string, FType>();

    // The kind for the component class of that name, or FType.Unknown when the game has no such component.
    public static FType GetTypeByName(string name)
    {
        FType type;
        if (!mTypes.TryGetValue(name, out type))
        {
            Type componentType = typeof(FTypeManager).Assembly.GetType(name, false);
            type = (componentType != null && typeof(Component).IsAssignableFrom(componentType)) ? new FType(componentType) : FType.Unknown;
            mTypes.Add(name, type);
        }
        return type;
    }

    public static bool IsType(GameObject obj, FType type)
    {
        return type != FType.Unknown && obj.GetComponent(type.ComponentType) != null;
    }

    public static bool MatchesAnyType(GameObject obj, FTypeArray types)
    {
        return types != null && types.Exists(type => IsType(obj, type));
    }
}
