/*
 * Checks that FRandom repeats its sequence from an equal seed or a copied state and keeps range
 * results inside their bounds. It also checks that FSaveFile reads back the latest text it saved,
 * writes no plain text, and raises BadHashEvent when loaded with another salt. Save tests use a
 * fresh GUID-based name and wait for each save before reading.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

// The game's own rules that rest on the plug-in replacements: FRandom's repeatable sequences
// (MersenneTwister) and FSaveFile's compressed, obfuscated, signed saves (the LZMA coder).
public class PluginRulesTests
{
	[Fact]
	public void RandomRepeatsItsSequenceFromTheSameSeed()
	{
		FRandom a = new FRandom(1234);
		FRandom b = new FRandom(1234);
		for (int i = 0; i < 1000; i++)
		{
			// Both generators get the same mixed order of int and float calls, so the two
			// sequences must stay in step.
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

		// A default-constructed generator given the copied state must continue exactly where the
		// first one stands after its 700 draws.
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
			// RangeInt includes both ends (3 to 6), while RangeIntExclusive(0, 4) stops at 3.
			Assert.InRange(n, 3, 6);
			sawMin |= n == 3;
			sawMax |= n == 6;
			Assert.InRange(random.RangeIntExclusive(0, 4), 0, 3);
			Assert.InRange(random.RangeFloat(2f, 3f), 2f, 3f);
			Assert.InRange(random.RangeDouble(-5.0, 5.0), -5.0, 5.0);
		}
		// Over 2000 draws both ends should appear, showing the upper bound is reachable.
		Assert.True(sawMin && sawMax);
	}

	/// <summary>
	/// Save may still be running when it returns, so this polls SaveInProgess until it clears.
	/// </summary>
	static void SaveAndWait(FSaveFile file, string text)
	{
		file.Save(text);
		while (file.SaveInProgess) Thread.Sleep(5);
	}

	[Fact]
	public void SaveFileReadsBackWhatItWroteAndKeepsTheLatest()
	{
		string name = "PluginRules_" + Guid.NewGuid().ToString("N");
		FSaveFile file = new FSaveFile(name, true, true, false);
		SaveAndWait(file, "<PlayerData lives=\"3\" />");
		SaveAndWait(file, "<PlayerData lives=\"5\" />");

		bool badHash = false;
		Action onBadHash = () => badHash = true;
		FSaveFile.BadHashEvent += onBadHash;
		try
		{
			FSaveFile loaded = new FSaveFile(name, true, true, false);
			Assert.True(loaded.Load());
			Assert.Equal("<PlayerData lives=\"5\" />", loaded.DataAsUTF8String);
			// A signature made with the same salt must not raise the static event.
			Assert.False(badHash);
			loaded.Delete();
		}
		finally
		{
			// The event is static, so the handler is removed even on failure.
			FSaveFile.BadHashEvent -= onBadHash;
		}
	}

	[Fact]
	public void SaveFileStoresNoPlainTextAndFlagsASignatureMadeWithAnotherSalt()
	{
		string name = "PluginRules_" + Guid.NewGuid().ToString("N");
		FSaveFile file = new FSaveFile(name, true, true, false);
		SaveAndWait(file, "secret level progress");

		string[] bins = Directory.GetFiles(FSaveFile.PersistentDataPath, name + "*.bin");
		Assert.Single(bins);
		Assert.DoesNotContain("secret", File.ReadAllText(bins[0]));

		bool badHash = false;
		Action onBadHash = () => badHash = true;
		FSaveFile.BadHashEvent += onBadHash;
		try
		{
			// Load still succeeds; the salt mismatch is reported only through BadHashEvent.
			Assert.True(new FSaveFile(name, true, true, false, true, "another salt").Load());
			Assert.True(badHash);
		}
		finally
		{
			FSaveFile.BadHashEvent -= onBadHash;
			file.Delete();
		}
	}
}
