/*
 * Reads enum facts for T by reflection on every access, caching nothing.
 */
using UnityEngine;
using System;

public static class FEnum<T>
{
    public static int Length
    {
        get
        {
            // Counts names, so aliases sharing one value each count.
            return Enum.GetNames(typeof(T)).Length;
        }
    }

    public static int HighestValue
    {
        get
        {
            // An enum with no members returns int.MinValue.
            int highest = int.MinValue;
            Array values = Enum.GetValues(typeof(T));
            foreach(int val in values)
            {
                if (val > highest)
                {
                    highest = val;
                }
            }
            return highest;
        }
    }
}
