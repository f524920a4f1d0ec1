/*
 * checks framework pieces on their own: the save file's encoding and signature check, moving nodes
 * between containers, seeded random numbers, text parsing, and the bucketer read from a data file.
 * The assembly attribute turns off xUnit's parallel runs, because these tests and the others
 * change shared static state such as FSaveFile.PersistentDataPath and the active profile.
 */
using System;
using System.IO;
using System.Xml;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FrameworkTests
{
	[Fact]
	public void SaveFileRoundTripsAndFlagsAChangedSignature()
	{
		// the real save path and the event handler are both restored in finally, so later tests
		// keep the game's saves and no stray handler.
		string gameSaves = FSaveFile.PersistentDataPath;
		bool badHash = false;
		Action onBadHash = () => badHash = true;
		FSaveFile.BadHashEvent += onBadHash;
		try
		{
			FSaveFile.PersistentDataPath = Directory.CreateTempSubdirectory("valleza").FullName;
			FSaveFile save = new FSaveFile("TestSave");
			save.Save("<Player Gold=\"120\"/>");
			while (save.SaveInProgess)
				System.Threading.Thread.Sleep(5);
			string[] files = Directory.GetFiles(FSaveFile.PersistentDataPath);
			// the written .bin file does not hold the saved text in plain form.
			Assert.DoesNotContain("Gold", File.ReadAllText(Array.Find(files, f => f.EndsWith(".bin"))));

			FSaveFile loaded = new FSaveFile("TestSave");
			Assert.True(loaded.Load());
			Assert.Equal("<Player Gold=\"120\"/>", loaded.DataAsUTF8String);
			Assert.False(badHash);

			// with the signature file overwritten, the load still succeeds but raises
			// BadHashEvent.
			File.WriteAllText(Array.Find(files, f => f.EndsWith(".sig")), "0000");
			Assert.True(new FSaveFile("TestSave").Load());
			Assert.True(badHash);
		}
		finally
		{
			FSaveFile.BadHashEvent -= onBadHash;
			FSaveFile.PersistentDataPath = gameSaves;
		}
	}

	// a node added to another container, at the top or at an index, leaves its old one for it
	[Fact]
	public void AddingANodeOfAnotherContainerMovesItThere()
	{
		FNode first = new FNode();
		FNode second = new FNode();
		FNode node = new FNode();
		first.AddChild(node);
		second.AddChild(node);
		Assert.Same(second, node.Container);
		Assert.Equal(0, first.GetChildCount());
		Assert.Same(node, second.GetChildAt(0));
		first.AddChildAtIndex(node, 0);
		Assert.Same(first, node.Container);
		Assert.Equal(0, second.GetChildCount());
	}

	[Fact]
	public void RandomRepeatsForOneSeedAndResumesFromAState()
	{
		FRandom a = new FRandom(1234);
		FRandom b = new FRandom(1234);
		for (int i = 0; i < 20; i++)
			Assert.Equal(a.RangeInt(0, 1000), b.RangeInt(0, 1000));

		uint[] state = a.CopyState();
		float next = a.RangeFloat(0f, 1f);
		b.SetState(state);
		Assert.Equal(next, b.RangeFloat(0f, 1f));
		// two different seeds give different first numbers.
		Assert.NotEqual(new FRandom(1).RangeInt(0, 1000000), new FRandom(2).RangeInt(0, 1000000));
	}

	[Fact]
	public void ParseReadsNumbersAndVectorsAndFallsBackToDefaults()
	{
		Assert.Equal(1.5f, FParse.Float(" 1.5 "));
		Assert.Equal(7, FParse.Int("x", 7));
		Assert.True(FParse.Bool("true"));
		Assert.Equal(new Vector3(1f, 2f, 3f), FParse.ParseVector("1, 2, 3"));
		// two numbers fill x and z, leaving y at 0.
		Assert.Equal(new Vector3(4f, 0f, 5f), FParse.ParseVector("4 5"));
		// text that cannot be parsed gives a zero vector.
		Assert.Equal(Vector3.zero, FParse.ParseVector("a b c"));
	}

	[Fact]
	public void BucketerSortsValuesIntoTheThresholdsOfItsDataFile()
	{
		string dir = Path.Combine(AppContext.BaseDirectory, "Resources", "Data");
		// the file is written into the build's Resources/Data folder, so FBucketer loads it as it
		// would a shipped data file.
		File.WriteAllText(Path.Combine(dir, "TestBuckets.xml"),
			"<B><Gold Name=\"Gold\"><Threshold Value=\"100\"/><Thresholds Start=\"10\" End=\"30\" Increment=\"10\"/></Gold></B>");
		FBucketer.Init("Data/TestBuckets");
		Assert.Equal("< 10", FBucketer.Bucket("Gold", 5));
		// Start 10, End 30 and Increment 10 give thresholds 10, 20 and 30, plus the single 100, so
		// 25 falls in "20-30".
		Assert.Equal("20-30", FBucketer.Bucket("Gold", 25));
		Assert.Equal("> 100", FBucketer.Bucket("Gold", 150));
		// a name with no buckets gives an empty string.
		Assert.Equal(string.Empty, FBucketer.Bucket("Gems", 5));
	}
}
