using Xunit;

// The start as a player meets it: FAppInit and FBootstrap on the stand-in's frames, then the pages.
public class StartTests
{
	[Fact]
	public void TheGameOpensToTheMainMenuAndContinuesToTheMetaMap ()
	{
		string output = HostRun.Play ("MainMenu", "screen", "tap Campaign", "screen");
		// The output is split at the tap: before it is the menu's screen, after it the map's. If
		// the tap never shows, Substring throws and the test fails.
		string menu = output.Substring (0, output.IndexOf ("> tap Campaign"));
		string map = output.Substring (output.IndexOf ("> tap Campaign"));
		Assert.Contains ("FPageMainMenu \"MainMenu\"", menu);
		Assert.Contains ("FLabel \"CampaignLabel\" 'Play'", menu);
		Assert.Contains ("FPageMetaMap \"MetaMap\"", map);
		Assert.Contains ("MapLevelButtonMap001", map);
	}
}
