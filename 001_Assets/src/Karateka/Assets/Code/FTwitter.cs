// Twitter sign-in: the app's consumer key and secret. Nothing signs in on this machine.
public class FTwitter
{
	protected static string mConsumerKey;
	protected static string mConsumerSecret;

	public static void Init( string consumerKey, string consumerSecret )
	{
		mConsumerKey = consumerKey;
		mConsumerSecret = consumerSecret;
	}
}
