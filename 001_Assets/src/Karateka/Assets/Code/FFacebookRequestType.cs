// What a Facebook (or SNS) request asks for or brings; it is named in the request's data as "type".
public enum FFacebookRequestType
{
	None,
	RequestLife,
	ReceiveLife,
	RequestEpisodeToken,
	ReceiveEpisodeToken,
	AskLifeRequest,
	AskEpisodeTokenRequest,
}
