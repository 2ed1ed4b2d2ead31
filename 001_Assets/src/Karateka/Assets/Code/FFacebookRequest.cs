/*
 * Represents an incoming social request, which Accept carries out. Accept switches on the request
 * type. When a Chinese language is reported, it goes through the SNS manager; otherwise it opens a
 * Facebook request dialog or applies the reward locally. After dispatching, it deletes the request
 * from the matching service, except that the two ask types are kept on the SNS path.
 */
using System;
using System.Collections.Generic;

public class FFacebookRequest
{
	public FFacebookRequest()
	{
	}
	
	/// <summary>
	/// CreationTime is not set here and keeps its default value.
	/// </summary>
	public FFacebookRequest( string id, string message, string fromID, string fromName, FFacebookRequestType requestType, Dictionary<string, object> data )
	{
		RequestID = id;
		Message = message;
		FromID = fromID;
		FromName = fromName;
		RequestType = requestType;
		Data = data;
	}
	
	public string RequestID { get; set; }
	public string Message { get; set; }
	public string FromID { get; set; }
	public string FromName { get; set; }
	public FFacebookRequestType RequestType { get; set; }
	public DateTime CreationTime { get; set; }
	public Dictionary<string, object> Data { get; set; }
	
	public void Accept()
	{
		switch( RequestType )
		{
		case FFacebookRequestType.RequestLife:
                // Answering a life request sends a life back to the sender. The sent-lives stat
                // counts only in the success callback.
                if (Yodo1Manager.IsLanguageChinese())
                {
                    Yodo1SnsManager.Instance.SendLife(FromID, delegate() { FStat.LivesSent.Add(1); }, delegate() { });
                }
                else
                {
                    FFacebook.ShowRequestDialog(FLoc.GetString("Requests.Facebook.SendLifeMessage"), FLoc.GetString("Requests.Facebook.SendLifeTitle"), "{\"type\":\"ReceiveLife\"}", FromID, delegate(string url) { FStat.LivesSent.Add(1); }, delegate() { });
                }
			break;
			
		case FFacebookRequestType.ReceiveLife:
            if (Yodo1Manager.IsLanguageChinese())
            {
                Yodo1SnsManager.Instance.ReceiveLifeFromFriend(FromID, delegate()
                {
                    // On the SNS path the life is granted only once the success callback fires; on
                    // the other path it is granted at once.
                    FApp.PlayerData.AddLife(1, true);
                    FStat.LivesReceived.Add(1);
                }, null);
            }
            else
            {
                FApp.PlayerData.AddLife(1, true);
                FStat.LivesReceived.Add(1);
            }
		      
			break;
			
		case FFacebookRequestType.RequestEpisodeToken:
				string episodeName = string.Empty;
				// episodeName stays empty when Data or the key is missing. It becomes null if the
				// stored value is not a string.
				if( Data != null && Data.ContainsKey( "episodeName" ) )
				{
					episodeName = Data[ "episodeName" ] as string;
				}

                if (Yodo1Manager.IsLanguageChinese())
                { 
                    Yodo1SnsManager.Instance.ResponseUnlockedEpisode(episodeName, FromID, delegate() { FStat.EpisodeTokensSent.Add(1); }, delegate() { });
                }
                else
                {
                    // The payload tags the reply as type ReceiveEpisodeToken and inserts the
                    // episode name by plain string concatenation.
                    FFacebook.ShowRequestDialog(FLoc.GetString("Requests.Facebook.SendEpisodeTokenMessage"), FLoc.GetString("Requests.Facebook.SendEpisodeTokenTitle"), "{\"type\":\"ReceiveEpisodeToken\", \"episodeName\":\"" + episodeName + "\"}", FromID, delegate(string url) { FStat.EpisodeTokensSent.Add(1); }, delegate() { });
                }
			break;
			
		case FFacebookRequestType.ReceiveEpisodeToken:
				string receivedEpisodeName = string.Empty;
				if( Data != null && Data.ContainsKey( "episodeName" ) )
				{
					receivedEpisodeName = Data[ "episodeName" ] as string;
				}
			// The token is granted and the player data saved immediately, before the request is
			// deleted below.
			FApp.PlayerData.AddUnlockTokenToNextEpisode( FromID, receivedEpisodeName );
			FStat.EpisodeTokensReceived.Add(1);

			FApp.PlayerData.Save();

			// Mark that we received an episode from a particular friend
			if (Yodo1Manager.IsLanguageChinese())
			{
				Yodo1SnsManager.Instance.SetResponseEpisode(FromID, receivedEpisodeName);
			}

			break;

        // On the other path the two ask types do nothing except the deletion below.
        case FFacebookRequestType.AskLifeRequest:
            if (Yodo1Manager.IsLanguageChinese())
            {
                Yodo1SnsManager.Instance.AskLifeRequest(FromID, null, null);
            }
            break;

        case FFacebookRequestType.AskEpisodeTokenRequest:
            if (Yodo1Manager.IsLanguageChinese())
            {
                Yodo1SnsManager.Instance.RequestUnlockedEpisodes(FromID, null, null);
            }
			break;
		}
		// Deletion runs as soon as the action has been started and does not wait for any send or
		// receive callback.
		if (Yodo1Manager.IsLanguageChinese())
		{
			if( RequestType != FFacebookRequestType.AskLifeRequest && RequestType != FFacebookRequestType.AskEpisodeTokenRequest ){
              FFacebook.DeleteSNSRequest(RequestID, RequestType);
			}
		}
		else
		{
              FFacebook.DeleteRequest(RequestID);
		}
	}
}
