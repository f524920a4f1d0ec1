using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class BattleTests
{
	readonly ITestOutputHelper mOut;
	public BattleTests(ITestOutputHelper o) { mOut = o; }

	[Fact]
	public void Probe()
	{
		Player.Home();
		Player.Tap("PlayButton", 60);
		FCampaignLevel level = FApp.CampaignManager.GetLevel("Town001");
		FMapTerritory territory = FApp.HUD.PageMetaMap.GetTerritory(level);
		mOut.WriteLine("territory " + (territory != null) + " showpregame " + level.ShowPreGame + " life " + level.RequiresLife);
		FApp.HUD.PushPage(FApp.HUD.PageLoading);
		Player.Run("frames 60");
		FApp.HUD.PageMetaMap.AllowUpdates = false;
		mOut.WriteLine("start " + FApp.StartLevel(level, FWorld.MapSubtype.Town, null));
		FApp.HUD.PushPageUnder(FApp.HUD.PagePreGame, FApp.HUD.PageLoading);
		for (int i = 0; i < 20; i++)
		{
			Player.Run("frames 30");
			mOut.WriteLine(i + " top " + FApp.HUD.TopPage + " world " + (FApp.World != null) + (FApp.World != null ? " over " + FApp.World.Over + " paused " + FApp.World.Paused + " squads " + FApp.World.Squads.Count : ""));
		}
		mOut.WriteLine(Player.Screen);
	}
}
