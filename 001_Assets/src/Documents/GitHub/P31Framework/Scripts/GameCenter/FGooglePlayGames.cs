// Google Play Games: achievements and leaderboards. The platform reports through FPluginRelay whether the
// service is there (IsAvailable) and whether the player signed in (IsAuthenticated). On this machine the
// service never answers: the player stays signed out, and with no one signed in nothing is shown or reported.
public class FGooglePlayGames
{
    public static bool IsAvailable { get; set; }

    public static bool IsAuthenticated { get; set; }

    public static void Init()
    {
        IsAvailable = false;
        IsAuthenticated = false;
    }

    // The sign-in comes back failed, as FPluginRelay.OnGooglePlayGamesAuth("Failed") sets it.
    public static void Login()
    {
        IsAuthenticated = false;
    }

    public static void ShowAchievementsUI()
    {
    }

    public static void ShowLeaderboardUI()
    {
    }

    public static void ReportProgress(string achievementID, float percentComplete)
    {
    }

    public static void ReportScore(string leaderboardID, int score)
    {
    }
}
