// Stand-in for the Yodo1 SDK's Yodo1SnsManager (Sina Weibo / WeChat sign-in; the SDK is not here). The player
// stays signed out: no friends, no requests, nothing is sent, and calls that need the service report failure.
// It lives in the game's tree, not in stubs/Plugins, because it hands out the game's FFacebookFriend and
// FFacebookRequest (Unity keeps such plug-in scripts in Assets/Plugins, compiled with the game).
using System;
using System.Collections.Generic;
using Yodo1SDK.KRSNS;

public class Yodo1SnsManager
{
	public static readonly Yodo1SnsManager Instance = new Yodo1SnsManager();

	public FFacebookFriend snsUser = new FFacebookFriend(string.Empty, string.Empty, 0);
	public List<FFacebookFriend> ServerFriends = new List<FFacebookFriend>();
	public Dictionary<string, FFacebookRequest> mRequests = new Dictionary<string, FFacebookRequest>();
	public Dictionary<string, FFacebookRequest> mRequestsLife = new Dictionary<string, FFacebookRequest>();

	static void Fail(Action onFail)
	{
		if (onFail != null) onFail();
	}

	public bool IsLogin(KRSNSType type) { return false; }

	public void Login(KRSNSType type, Action onSuccess, Action onFail) { Fail(onFail); }

	public void Logout(KRSNSType type, Action onDone)
	{
		if (onDone != null) onDone();
	}

	// Refreshes friends and requests from the service when signed in; signed out there is nothing to refresh.
	public void DidBecomeActive(Action onRefreshed) { }

	public void SendLife(string friendIDs, Action onSuccess = null, Action onFail = null) { Fail(onFail); }

	public void ReceiveLifeFromFriend(string friendID, Action onSuccess, Action onFail) { Fail(onFail); }

	public void AskLifeRequest(string friendID, Action onSuccess, Action onFail) { Fail(onFail); }

	public void RequestUnlockedEpisodes(string friendID, Action onSuccess, Action onFail) { Fail(onFail); }

	public void ResponseUnlockedEpisode(string episodeName, string friendID, Action onSuccess, Action onFail) { Fail(onFail); }

	public void SetResponseEpisode(string friendID, string episodeName) { }

	public void setEpisodeName(string episodeName) { }

	public void SetUserEpisodes(string episodeName, Action onSuccess, Action onFail) { Fail(onFail); }

	public void SetUserProgress() { }

	public void SetUpgradesViewedInForcedFlow(string upgradeName, Action onSuccess, Action onFail) { Fail(onFail); }

	public void SetUpgradesOwnedOrder(string upgradeName) { }

	// Starts fetching the friends' top scores on a level; signed out nothing is fetched (false).
	public bool GetTopScoreOfFriendsInServer(KRSNSType type, string levelName, Action<string, List<FFacebookFriend>> onScores, Action<string> onFail)
	{
		return false;
	}

	// The friends' IDs, comma-separated.
	public string GetServerFriendsFbids()
	{
		List<string> ids = new List<string>();
		foreach (FFacebookFriend friend in ServerFriends) ids.Add(friend.ID);
		return string.Join(",", ids.ToArray());
	}

	public FFacebookFriend FindFriendByID(string id)
	{
		return ServerFriends.Find(f => f.ID == id);
	}
}
