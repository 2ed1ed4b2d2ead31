/*
 * Static key-based string and byte storage that reports itself unavailable: setters discard their
 * input and getters return null for every key.
 */
using Entry.Common;
using Entry.InputOutput;
using UnityEngine;

public class FKeychain
{
    public static bool Available
    {
        get
        {
            return false;
        }
    }

    public static void SetString(string key, string val, bool compressed)
    {
    }

    /// <summary>
    /// The compressed flag is ignored here.
    /// </summary>
    public static string GetString(string key, bool compressed)
    {
        return null;
    }

    public static void SetBytes(string key, byte[] bytes)
    {
    }

    public static byte[] GetBytes(string key)
    {
        return null;
    }
}
