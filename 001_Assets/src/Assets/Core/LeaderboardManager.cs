/*
 * Keeps friends' leaderboard scores and reports the player's scores through the social platform
 * and Google Play. A static constructor fills a table from leaderboard type to Google Play id and
 * creates an empty score list. Init starts authentication, whose callback ProcessAuth notifies the
 * achievement manager when it is initialized and then calls Refresh. Refresh loads scores, then
 * user profiles, and rebuilds the shared score list from them.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;

public class FLeaderboardManager
{
    public struct Leaderboard
    {
        public string Name;
        public string GooglePlayID;
    }
    public enum LeaderboardTypes
    {
        TotalStars,
        TotalScore,
    };

    /// <summary>
    /// Filled only in the static constructor, so lookups in ReportScore never see it empty.
    /// </summary>
    protected static Dictionary<LeaderboardTypes, Leaderboard> mLeaderBoards;
    protected static List<FScoreEntry> mScores;
    /// <summary>
    /// Returns the live list that Refresh clears and refills, not a copy.
    /// </summary>
    public static List<FScoreEntry> Scores {
    	get { return mScores; }
    }

	static FLeaderboardManager() 
	{
		Dictionary<LeaderboardTypes, Leaderboard> leaderboards = new Dictionary<LeaderboardTypes, Leaderboard>();
		
		var totalStarsBoard = new Leaderboard() { Name = "TotalStars", GooglePlayID = "LEADERBOARD_ID_TOTAL_STARS" };
		leaderboards.Add(LeaderboardTypes.TotalStars, totalStarsBoard);
		
		var totalScoreBoard = new Leaderboard() { Name = "TotalScore", GooglePlayID = "LEADERBOARD_ID_TOTAL_SCORE" };
		leaderboards.Add(LeaderboardTypes.TotalScore, totalScoreBoard);
		
		mLeaderBoards = leaderboards;
        mScores = new List<FScoreEntry>();
	}
	
	public static void Init ()
	{
		Social.localUser.Authenticate(ProcessAuth);
	}
    
    public static void ShowLeaderboardUI() {
        FGooglePlayGames.ShowLeaderboardUI();
    }
	
	protected static void ProcessAuth (bool success)
	{
		if (!success)
            Debug.Log ("FLeaderboardManager did not authenticate.");
		
		Debug.Log ("FLeaderboard manager authenticated as: " + Social.localUser.userName);

        if (FAchievementManager.Initialized)
            FAchievementManager.Authenticated();

        Refresh();
	}

	/// <summary>
	/// Reports nothing unless the active profile is the default one; a type missing from the table
	/// is skipped.
	/// </summary>
	public static void ReportScore(LeaderboardTypes type, int score)
	{
	    if (!FProfileManager.ActiveProfile.IsDefault)
	        return;

	    Leaderboard lb;
	    if (mLeaderBoards.TryGetValue (type, out lb))
	        FGooglePlayGames.ReportScore(lb.GooglePlayID, score);
	}

	/// <summary>
	/// Scales by 100 and truncates toward zero, so 12.345 is sent as 1234.
	/// </summary>
	protected static void ReportScore(string leaderboardID, float score)
	{
        if (!FProfileManager.ActiveProfile.IsDefault)
            return;

        FGooglePlayGames.ReportScore(leaderboardID, (int)(100f * score));
	}

    /// <summary>
    /// Asks for the friends-only, all-time top 25 of the "Distance" board; both loads finish in
    /// callbacks, after this method returns.
    /// </summary>
    public static void Refresh() {
        var leaderboard = Social.CreateLeaderboard ();
        leaderboard.id = "Distance";
        leaderboard.userScope = UserScope.FriendsOnly;
        leaderboard.range = new Range (1, 25);
        leaderboard.timeScope = TimeScope.AllTime;
 
        leaderboard.LoadScores (result => {
            if (!result) {
                Debug.LogError("could not get scores");
                return;
            }

            IScore[] scores = leaderboard.scores;
            string[] userIds = new string[scores.Length];
            for (int i = 0; i < scores.Length; ++i) {
                var s = scores[i];
                Debug.Log("score-- user: " + s.userID + " val: " + s.value);
                userIds[i] = s.userID;
            }

            Social.LoadUsers (userIds, (users) => {
                // Cleared only once the user profiles arrive, so readers keep the old entries
                // until then; each score whose user id matches a loaded profile adds one entry.
                mScores.Clear();
                foreach (IUserProfile u in users) {
                    Debug.Log("userID: " + u.id + " name: " + u.userName);
                    foreach (IScore s in scores) {
                       if (s.userID == u.id) {
                            Debug.Log("MATCH: userID: " + u.id + " name: " + u.userName + " score: " + s.value);
                            mScores.Add(new FScoreEntry(u.userName, (int)s.value, FScoreEntryTypes.GameCenter, u.image));                            
                        }
                    }
                }
            });
        });
    }
}
