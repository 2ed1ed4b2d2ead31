using System;

// The game's own server: the player's progress, friends' ranks and purchase receipts. Its address is the
// config setting ComboServerURL (GameConfig). A session needs a Facebook sign-in; none can be had here and no
// game server answers, so the calls take their failure paths and no success event is raised.
public class FComboServer
{
    public const string cServerURLSetting = "ComboServerURL";

    protected static bool mLoggedIn = false;

    public static event Action LoginSuccessEvent;
    public static event Action RanksUpdatedEvent;
    public static event Action ServerURLUpdatedEvent;

    // The server's address followed by the path.
    public static string GetURL(string path)
    {
        return (FConfig.GetString(cServerURLSetting) ?? string.Empty) + path;
    }

    public static bool IsLoggedIn()
    {
        return mLoggedIn;
    }

    public static void ResetServerState()
    {
        mLoggedIn = false;
    }

    // The saved progress is fetched, stored and cleared within a session; without one there is nothing to do.
    public static void GetUserProgress()
    {
    }

    public static void SetUserProgress()
    {
    }

    public static void ClearUserProgress()
    {
    }

    // Asks the server to check a Google Play purchase; no server answers, so the purchase is not verified.
    public static void VerifyPlayReceipt(string purchaseData, string signature, Action<string, bool> success, Action failure)
    {
        if (failure != null)
        {
            failure();
        }
    }
}
