/*
 * Checks the static parsing, config and bucketing rules that the game's data loaders call; only
 * the config and bucket tests need setup, which is their Init calls.
 */
using Xunit;

// The game's own parsing and configuration rules that the data loaders rest on.
public class CoreRulesTests
{
	[Fact]
	public void ParseReadsInvariantNumbersAndFallsBackToTheDefault()
	{
		Assert.Equal(1000, FParse.Int("1,000"));
		Assert.Equal(2.5f, FParse.Float("2.5"));
		Assert.Equal(7, FParse.Int("seven", 7));
		// A failed TryInt still writes the given default, 3, into its out value.
		Assert.False(FParse.TryInt("", out int val, 3));
		Assert.Equal(3, val);
	}

	[Fact]
	public void ParseBoolTakesWordsAndZeroOrOneOnly()
	{
		Assert.True(FParse.Bool("True"));
		Assert.True(FParse.Bool("1"));
		Assert.False(FParse.Bool("0", true));
		// Only 0 and 1 count as digits, so "2" yields the default and TryBool reports failure.
		Assert.True(FParse.Bool("2", true));
		Assert.False(FParse.TryBool("2", out bool b));
	}

	[Fact]
	public void ConfigLinesSetFlagsNumbersAndStringsAndKeepUnknownNames()
	{
		FConfig.Init();
		// Each line is read on its own: "//" lines are skipped, a bare name sets a flag, a leading
		// "-" clears it, "=" assigns, quotes are stripped and unknown names are still kept.
		FConfigCore.ProcessString("// comment\nEnableStarBar\n-EnableLeaderboards\nStarterPackOfferTimeInSeconds=90\nForceLocale=\"fr\"\nNoSuchSetting=abc");
		Assert.True(FConfig.EnableStarBar);
		Assert.False(FConfig.EnableLeaderboards);
		Assert.Equal(90, FConfig.StarterPackOfferTimeInSeconds);
		Assert.Equal("fr", FConfig.ForceLocale);
		Assert.Equal("abc", FConfigCore.GetString("NoSuchSetting"));
	}

	[Fact]
	public void BucketerNamesTheRangeAValueFallsIn()
	{
		FBucketer.Init("Data/Buckets");
		Assert.Equal("< 10", FBucketer.Bucket("TotalGameTimeMinutes", 5));
		Assert.Equal("10-60", FBucketer.Bucket("TotalGameTimeMinutes", 30));
		Assert.Equal("> 300", FBucketer.Bucket("TotalGameTimeMinutes", 1000));
		Assert.Equal("5-10", FBucketer.Bucket("Turns", 7));
		Assert.Equal(string.Empty, FBucketer.Bucket("NoSuchBucket", 1));
	}
}
