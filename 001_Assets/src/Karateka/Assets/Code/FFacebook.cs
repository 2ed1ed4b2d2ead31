using System;
using System.Collections.Generic;

// The player's Facebook session: the user, the friends' scores and the requests friends sent. No Facebook
// session can be opened on this machine, so Login comes back signed out and the calls that need the
// session take their failure path.
public class FFacebook
{
	protected static string mAppID = string.Empty;
	// The player's own entry, ranked among the friends (FPageLeaderboards adds it to their list); it has a
	// Facebook ID only while signed in.
	protected static FFacebookFriend mUser = new FFacebookFriend( string.Empty, null, 0 );
	protected static List<FFacebookFriend> mFriendScores = new List<FFacebookFriend>();
	protected static Dictionary<string, FFacebookRequest> mRequests = new Dictionary<string, FFacebookRequest>();

	public static event Action RequestsChangedEvent;

#region Session
	public static void Init( string appID )
	{
		mAppID = appID ?? string.Empty;
	}

	public static bool IsLoggedIn()
	{
		return mUser.ID != null;
	}

	public static bool LoggingIn { get; protected set; }

	public static FFacebookFriend User
	{
		get { return mUser; }
	}

	public static string UserID
	{
		get { return mUser.ID; }
	}

	// The URL scheme Facebook uses to hand links back to the app.
	public static string GetURLScheme()
	{
		return "fb" + mAppID;
	}

	public static void Login( bool allowLoginUI = true )
	{
		LoggingIn = true;
		// no session can be opened here: the attempt ends signed out
		LoggingIn = false;
	}

	public static void Logout()
	{
		mUser = new FFacebookFriend( string.Empty, null, 0 );
		mFriendScores.Clear();
		mRequests.Clear();
		RaiseRequestsChanged();
	}

	public static void DidBecomeActive()
	{
		RefreshLocalPlayerInfo();
	}

	// Fetches the user's profile and requests again; signed out there is nothing to fetch.
	public static void RefreshLocalPlayerInfo()
	{
	}
#endregion  Session

#region Friends
	public static List<FFacebookFriend> FriendScores
	{
		get { return mFriendScores; }
	}

	public static FFacebookFriend FindFriendByID( string id )
	{
		return mFriendScores.Find( f => f.ID == id );
	}

	// The friends (and the user, if asked) whose highest level is that level; null when signed out.
	public static List<FFacebookFriend> GetFriendsOnLevel( int levelID, bool includeUser )
	{
		if( !IsLoggedIn() )
		{
			return null;
		}

		List<FFacebookFriend> result = mFriendScores.FindAll( f => f.CurrentLevelID == levelID && f.ID != UserID );
		if( includeUser && mUser.CurrentLevelID == levelID )
		{
			result.Add( mUser );
		}
		return result;
	}

	// Asks for the friends' best scores on the level; false when no request could be made (signed out).
	public static bool GetTopScoresOfFriends( string levelName, Action<string, List<FFacebookFriend>> success, Action<string> failure, bool useCache )
	{
		return false;
	}

	public static void PostHighScore( int score, bool onlyIfHigher )
	{
	}

	public static void PublishLevelStory( string levelObjectID )
	{
	}
#endregion  Friends

#region Requests
	public static Dictionary<string, FFacebookRequest> Requests
	{
		get { return mRequests; }
	}

	// Sends a request to one friend (or lets the player pick when toID is null); signed out it fails.
	public static void ShowRequestDialog( string message, string title, string data, string toID, Action<string> success, Action failure )
	{
		if( failure != null )
		{
			failure();
		}
	}

	public static void SendLifeToAllFriends( Action success, Action failure, Action cancel )
	{
		if( failure != null )
		{
			failure();
		}
	}

	public static void DeleteRequest( string requestID )
	{
		if( mRequests.Remove( requestID ) )
		{
			RaiseRequestsChanged();
		}
	}

	// The same for a request that came through the SNS (Yodo1) service.
	public static void DeleteSNSRequest( string requestID, FFacebookRequestType requestType )
	{
		if( Yodo1SnsManager.Instance.mRequests.Remove( requestID ) )
		{
			RaiseRequestsChanged();
		}
	}

	protected static void RaiseRequestsChanged()
	{
		if( RequestsChangedEvent != null )
		{
			RequestsChangedEvent();
		}
	}
#endregion  Requests
}
