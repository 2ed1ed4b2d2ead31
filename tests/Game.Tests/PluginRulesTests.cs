using Xunit;

// The game's own rules that rest on the plug-in replacements: FRandom's repeatable sequences (MersenneTwister).
public class PluginRulesTests
{
	[Fact]
	public void RandomRepeatsItsSequenceFromTheSameSeed()
	{
		FRandom a = new FRandom(1234);
		FRandom b = new FRandom(1234);
		for (int i = 0; i < 1000; i++)
		{
			Assert.Equal(a.RangeInt(0, 100), b.RangeInt(0, 100));
			Assert.Equal(a.RangeFloat(-1f, 1f), b.RangeFloat(-1f, 1f));
		}
		Assert.Equal(1234, a.Seed);
	}

	[Fact]
	public void RandomGoesOnFromASavedState()
	{
		FRandom random = new FRandom(99);
		for (int i = 0; i < 700; i++) random.RangeInt(0, 10);
		uint[] state = random.CopyState();

		FRandom restored = new FRandom();
		restored.SetState(state);
		for (int i = 0; i < 1000; i++) Assert.Equal(random.RangeUInt(5, 500), restored.RangeUInt(5, 500));
	}

	[Fact]
	public void RandomRangesKeepTheirBounds()
	{
		FRandom random = new FRandom(7);
		bool sawMin = false, sawMax = false;
		for (int i = 0; i < 2000; i++)
		{
			int n = random.RangeInt(3, 6);
			Assert.InRange(n, 3, 6);
			sawMin |= n == 3;
			sawMax |= n == 6;
			Assert.InRange(random.RangeIntExclusive(0, 4), 0, 3);
			Assert.InRange(random.RangeFloat(2f, 3f), 2f, 3f);
			Assert.InRange(random.RangeDouble(-5.0, 5.0), -5.0, 5.0);
		}
		Assert.True(sawMin && sawMax);
	}
}
