using UnityEngine;
using Xunit;

public class WorldMapTests
{
	static int sStep;
	static void Dump(string what)
	{
		sStep++;
		System.IO.File.WriteAllText("/tmp/h6/x/" + sStep.ToString("00") + "_" + what + ".txt", Player.Screen + "\ngold " + FApp.PlayerData.Gold + " gems " + FApp.PlayerData.Gems + " top " + FApp.HUD.TopPage);
	}

	[Fact]
	public void Explore()
	{
		Player.Home();
		Player.Tap("PlayButton", 120);
		FApp.PlayerData.TestNextTerritoryState(FApp.CampaignManager.GetLevel("Town001"));
		FApp.PlayerData.TestNextTerritoryState(FApp.CampaignManager.GetLevel("Town002"));
		FApp.HUD.PageMetaMap.Refresh();
		Player.Run("frames 60");
		Dump("owned");
		Player.Tap("MapTerritoryTown002", 90);
		Dump("tap2");
		Player.Tap("BuyBuildable.GoldMine", 90);
		Dump("buymine");
		Player.Run("frames 120");
		Dump("after");
		Player.Tap("MapTerritoryTown001", 90);
		Dump("tap1");
	}
}
