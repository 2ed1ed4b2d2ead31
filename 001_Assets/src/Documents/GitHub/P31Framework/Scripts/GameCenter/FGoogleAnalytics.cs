/*
 * Forwards screen views and events as static calls on an Android Java class. The handle is created
 * once, when this type is first used.
 */
using UnityEngine;

public class FGoogleAnalytics
{
    public FGoogleAnalytics()
    {
    }

    /// <summary>
    /// Being a static field, it is created on first access to the class, not per instance.
    /// </summary>
    private static AndroidJavaClass mGAObject = new AndroidJavaClass("com.dordelin.cavemansmash.ComboApplication");

    public static void TrackView( string screenName )
    {
        mGAObject.CallStatic("GATrackView", screenName);
    }

    public static void TrackEvent( string category, string action, string label = "", long val = 0 )
    {
        mGAObject.CallStatic("GATrackEvent", category, action, label, val);
    }
}
