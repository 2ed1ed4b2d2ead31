/*
 * Static entry points for achievements and leaderboards. The private service-ready handler logs a
 * message and then tells FAchievementManager that authentication succeeded.
 */
using UnityEngine;

public class FGameCircle
{
    public FGameCircle()
    {
    }

    public static void Init()
    {
    }

    public static void ShowAchievementsUI()
    {
    }

    public static void ShowLeaderboardUI()
    {
    }

    public static void ReportProgress(string achievementID, float progress)
    {
    }

    public static void ReportScore(string leaderboardID, int score)
    {
    }

    private static void ServiceReadyEvent()
    {
        Debug.Log("serviceReadyEvent");
        FAchievementManager.Authenticated();
    }
}
