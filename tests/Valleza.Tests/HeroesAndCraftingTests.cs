using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class HeroesAndCraftingTests
{
	readonly ITestOutputHelper mOut;
	public HeroesAndCraftingTests(ITestOutputHelper output) { mOut = output; }

	[Fact]
	public void Scratch()
	{
		Player.Home();
		FApp.PlayerData.ApplyMatchLoot(new FMatchLootCollection(null, new Dictionary<string, int> { { "IronOre", 3 }, { "Leather", 2 } }, null));
		Player.Tap("PlayButton", 60);
		Player.Tap("Inventory", 60);
		mOut.WriteLine(Player.Screen);
		Player.Run("tap 200 1000");
		Player.Run("frames 60");
		mOut.WriteLine(Player.Screen);
	}
}
