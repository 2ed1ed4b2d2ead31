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
		Assert.False(FParse.TryInt("", out int val, 3));
		Assert.Equal(3, val);
	}

	[Fact]
	public void ParseBoolTakesWordsAndZeroOrOneOnly()
	{
		Assert.True(FParse.Bool("True"));
		Assert.True(FParse.Bool("1"));
		Assert.False(FParse.Bool("0", true));
		Assert.True(FParse.Bool("2", true));
		Assert.False(FParse.TryBool("2", out bool b));
	}
}
