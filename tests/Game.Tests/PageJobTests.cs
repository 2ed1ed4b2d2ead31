/*
 * Drives the Host through HostRun for the pages around the main menu and reads each `screen` dump
 * with HostRun.Screens and HostRun.Node, checking labels, node names and toggle images. Tests that
 * check what is kept run PlayIn twice on one data folder, so the second process reads what the
 * first one saved. The last two tests call the game's classes directly in the test process
 * (FFacebook, FPageLeaderboards, FLoc, FCampaignEpisode, FAge), so they see this process's statics
 * and not the Host's.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

// The pages around the main menu, played as a player does: options, news, sign-in, leaderboards, the back key;
// and the rules they rest on (the player's own leaderboard entry signed out, strings missing from the table).
public class PageJobTests
{
	// The image of the toggle whose label shows that text: ButtonOn or ButtonOff.
	static string Toggle (string screen, string label)
	{
		// The image name must sit on the line just above the label's line; with no such pair the
		// group's value is an empty string, so an assert against ButtonOn or ButtonOff fails. The
		// label goes into the pattern as it stands, so it must hold no regex special characters.
		return Regex.Match (screen, @"(ButtonOn|ButtonOff)\.png\n[^\n]*'" + label + "'").Groups[1].Value;
	}

	[Fact]
	public void OptionsTogglesAreKeptAfterARestartAndAboutAndCreditsShowTheirTexts ()
	{
		// One folder for both runs: the second run finds the options the first one saved.
		string dataDir = HostRun.NewDataDir ();
		string first = HostRun.PlayIn (dataDir, "MainMenu", "tap Options", "screen", "tap Music", "tap Sound", "tap Automatic hints", "screen", "back");
		// before[0] is the options page as opened, before[1] the same page after the three toggles
		// were tapped.
		List<string> before = HostRun.Screens (first);
		// On a fresh folder Music and Automatic hints start on; one tap each turns them off.
		Assert.Equal ("ButtonOn", Toggle (before[0], "Music"));
		Assert.Equal ("ButtonOn", Toggle (before[0], "Automatic hints"));
		Assert.Equal ("ButtonOff", Toggle (before[1], "Music"));
		Assert.Equal ("ButtonOff", Toggle (before[1], "Sound"));
		Assert.Equal ("ButtonOff", Toggle (before[1], "Automatic hints"));

		// Restarted on the same saves: the options kept; about and credits from Data/TextNuggets; back, back to the menu.
		string second = HostRun.PlayIn (dataDir, "MainMenu", "tap Options", "screen", "tap About", "screen", "back", "tap Credits", "screen", "back", "back", "screen");
		// after[0] is Options, after[1] About, after[2] Credits (reached after a back from About),
		// after[3] the main menu after two backs.
		List<string> after = HostRun.Screens (second);
		Assert.Equal ("ButtonOff", Toggle (after[0], "Music"));
		Assert.Equal ("ButtonOff", Toggle (after[0], "Sound"));
		Assert.Equal ("ButtonOff", Toggle (after[0], "Automatic hints"));
		// Show hitpoints was never tapped in either run, so this is its value on a fresh folder.
		Assert.Equal ("ButtonOff", Toggle (after[0], "Show hitpoints"));
		Assert.Contains ("'Version 1.0'", after[0]);
		Assert.Contains ("'How to play'", after[1]);
		Assert.Contains ("'The Cavemania team'", after[2]);
		// The back before Credits closed About, so About is no longer on the stage.
		Assert.DoesNotContain ("FPageAbout", after[2]);
		Assert.DoesNotContain ("FPageOptions", after[3]);
		Assert.Contains ("FPageMainMenu", after[3]);
		Assert.DoesNotContain ("Exception", first + second);
	}

	[Fact]
	public void AutomaticHintsTickedLeaveTheLevelWithoutAHintButtonAndUntickedGiveIt ()
	{
		// The shared tail: back to the menu, into level one through the map, then past the
		// objectives, so the second screen of each run is the level.
		string[] play = { "back", "tap Campaign", "tap MapLevelButtonMap001", "tap Play", "tap Play!", "screen" };
		List<string> ticked = HostRun.Screens (HostRun.Play ("MainMenu", new[] { "tap Options", "screen" }.Concat (play).ToArray ()));
		// The same run with one tap on Automatic hints first, which turns it off.
		List<string> unticked = HostRun.Screens (HostRun.Play ("MainMenu", new[] { "tap Options", "tap Automatic hints", "screen" }.Concat (play).ToArray ()));
		Assert.Equal ("ButtonOn", Toggle (ticked[0], "Automatic hints"));
		Assert.Contains ("FPageGame", ticked[1]);
		// The node name is matched with its quotes so that a longer name containing ButtonHint
		// does not count.
		Assert.DoesNotContain ("\"ButtonHint\"", ticked[1]);
		Assert.Equal ("ButtonOff", Toggle (unticked[0], "Automatic hints"));
		Assert.Contains ("\"ButtonHint\"", unticked[1]);
	}

	[Fact]
	public void NewsListsTheCachedItemsNewestFirstAndStaysUsableWhenTheDownloadFails ()
	{
		// Offline with nothing cached: the download fails and the page shows an empty list.
		string offline = HostRun.Play ("MainMenu", "tap News", "screen", "back", "screen");
		Assert.Contains ("FPageNews \"News\"", offline);
		Assert.Contains ("'News'", offline);
		Assert.DoesNotContain ("FNewsListItem", offline);
		// The second screen comes after back: the news page is gone.
		Assert.DoesNotContain ("FPageNews", HostRun.Screens (offline)[1]);

		// News cached by an earlier download (its time to download again is past): shown, and the badge counts them.
		string dataDir = HostRun.NewDataDir ();
		// A cache index in DownloadCache.xml points the news URL at news.xml inside the
		// DownloadCache folder, as an earlier download would have left it.
		Directory.CreateDirectory (Path.Combine (dataDir, "DownloadCache"));
		File.WriteAllText (Path.Combine (dataDir, "DownloadCache.xml"), "<DownloadCache><Entry OriginalURL=\"static/CavemaniaNews.xml\" Filename=\"news.xml\" LastAccess=\"0\" Created=\"0\" TTL=\"-1\"/></DownloadCache>");
		// The older item (ID 1) is written first and the newer one (ID 2) second, so the order
		// checked below comes from the game, not from the file.
		File.WriteAllText (Path.Combine (dataDir, "DownloadCache", "news.xml"), "<Root><News><Item ID=\"1\" Title=\"Old news\" Description=\"Older.\"/><Item ID=\"2\" Title=\"Mammoth season\" Description=\"New levels soon.\"/></News></Root>");
		string cached = HostRun.PlayIn (dataDir, "MainMenu", "screen", "tap News", "screen", "tap NewsCloseButton", "screen");
		List<string> screens = HostRun.Screens (cached);
		// The badge on the main menu shows '2', one for each cached item.
		Assert.Contains ("FLabel \"\" '2'", screens[0]);
		// IndexOf is -1 when the text is missing, so the first test also requires the newer title
		// to be there, and the second puts it above the older one.
		Assert.True (screens[1].IndexOf ("'Mammoth season'") > 0 && screens[1].IndexOf ("'Mammoth season'") < screens[1].IndexOf ("'Old news'"));
		Assert.DoesNotContain ("FPageNews", screens[2]);

		// Seen: no badge the next time.
		string again = HostRun.PlayIn (dataDir, "MainMenu", "screen");
		// A third run on the same folder: opening the page marked both items seen.
		Assert.DoesNotContain ("FLabel \"\" '2'", again);
		Assert.DoesNotContain ("Exception", offline + cached + again);
	}

	[Fact]
	public void ConnectButtonsComeBackSignedOutAndTheMenuGoesOn ()
	{
		// Signed out, the Facebook and Google taps leave the buttons showing Connect; the Yodo1GMG
		// tap shows a dialog that OK closes before the map opens.
		string output = HostRun.Play ("MainMenu", "tap Facebook", "tap GoogleLogin", "screen", "tap Yodo1GMG", "screen", "tap OK", "tap Campaign", "screen");
		List<string> screens = HostRun.Screens (output);
		// Exactly two: one label on each connect button.
		Assert.Equal (2, Regex.Matches (screens[0], "'Connect'").Count);
		Assert.Contains ("'You must be connected to the Internet to view More Games.'", screens[1]);
		// Signed out the meta map has neither the leaderboards nor the requests button.
		Assert.Contains ("FPageMetaMap \"MetaMap\"", screens[2]);
		Assert.DoesNotContain ("LeaderboardsButton", screens[2]);
		Assert.DoesNotContain ("RequestButton", screens[2]);
		Assert.DoesNotContain ("Exception", output);
	}

	[Fact]
	public void TheBackKeyClosesEachPageAndOnTheMainMenuAsksToQuit ()
	{
		// The first back on the menu asks to quit and No stays; each later back closes the page
		// the tap before it opened; the last back asks again and Yes ends the process.
		string output = HostRun.Play ("MainMenu", "back", "screen", "tap No", "tap Options", "tap About", "back", "back", "tap News", "back",
		                              "tap Campaign", "back", "screen", "back", "tap Yes", "screen");
		List<string> screens = HostRun.Screens (output);
		Assert.Contains ("'Quit?'", screens[0]);
		Assert.Contains ("FPageMainMenu", screens[1]);
		Assert.DoesNotContain ("FPageMetaMap", screens[1]);
		Assert.DoesNotContain ("FPageOkDialog", screens[1]);
		// Yes quits: nothing runs after it.
		Assert.Equal (2, screens.Count);
		// The Host echoes each command it runs as "> command", so the output ends at Yes: the
		// final screen and HostRun's quit never run.
		Assert.EndsWith ("> tap Yes", output.TrimEnd ());
		Assert.DoesNotContain ("Exception", output);
	}

	[Fact]
	public void SignedOutThePlayerIsRankedAloneWithoutAFacebookID ()
	{
		// Sets the signed-out state in this process before checking it.
		FFacebook.Logout ();
		Assert.False (FFacebook.IsLoggedIn ());
		Assert.Null (FFacebook.UserID);
		// Signed out, there are no friends on a level: the list is null.
		Assert.Null (FFacebook.GetFriendsOnLevel (1, true));

		// What FPageLeaderboards does with the friends and the player, in both rank modes.
		foreach (FPageLeaderboards.RankMode mode in new FPageLeaderboards.RankMode[] { new FPageLeaderboards.TotalStarsRankMode (), new FPageLeaderboards.TotalScoreRankMode () }) {
			List<FFacebookFriend> list = new List<FFacebookFriend> (FFacebook.FriendScores);
			list.Add (FFacebook.User);
			list.Sort (mode.CompareFriends);
			// A single entry: signed out the friend scores are empty, so only the player is
			// ranked.
			Assert.Single (list);
			// The player's entry has the null ID checked above.
			Assert.Equal (FFacebook.UserID, list[0].ID);
			Assert.Equal (0, mode.GetValue (list[0]));
			Assert.Equal (string.Empty, list[0].Name);
		}
	}

	[Fact]
	public void AMissingStringIsTheKeyForDisplayAndNullForCallersWithTheirOwnText ()
	{
		// The English table, so the known key below reads "The Valley".
		FLoc.SetLocaleAndLanguage ("en-US", "en");
		// With false a missing key gives null, for callers that have their own text.
		Assert.Null (FLoc.GetString ("No.Such.Key", false));
		Assert.Equal ("The Valley", FLoc.GetString ("Episode.Episode1.VisibleName", false));

		XmlDocument doc = new XmlDocument ();
		// One episode whose name has a string, one episode and one age whose name has none.
		doc.LoadXml ("<Data><Episode Name=\"Episode1\"/><Episode Name=\"Lost\"/><Age Name=\"Lost\"/></Data>");
		FCampaignEpisode named = new FCampaignEpisode ();
		named.LoadXml ((XmlElement)doc.DocumentElement.ChildNodes[0]);
		FCampaignEpisode unnamed = new FCampaignEpisode ();
		// With ID 1 the episode's fallback name reads "Episode 2".
		unnamed.ID = 1;
		unnamed.LoadXml ((XmlElement)doc.DocumentElement.ChildNodes[1]);
		Assert.Equal ("The Valley", named.GetVisibleName ());
		Assert.Equal ("Episode 2", unnamed.GetVisibleName ());
		FAge age = new FAge ();
		age.LoadXml ((XmlElement)doc.DocumentElement.ChildNodes[2]);
		// An age with no string keeps its Name as it is.
		Assert.Equal ("Lost", age.VisibleName);
	}
}
