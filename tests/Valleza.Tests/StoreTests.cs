using UnityEngine;
using Xunit;

public class StoreTests
{
	[Fact]
	public void Explore()
	{
		Player.Home();
		FApp.HUD.PageStore.OpenToTab("Gems");
		Player.Run("frames 60");
		Player.Tap("TabWater", 30);
		System.IO.File.WriteAllText("/tmp/h8/store.txt", Player.Screen);
		Player.Tap("ItemButtonWaterSmall", 60);
		System.IO.File.WriteAllText("/tmp/h8/store2.txt", Player.Screen);
		Player.Tap("Button0", 60);
		System.IO.File.WriteAllText("/tmp/h8/store3.txt", Player.Screen + "\nWater " + FApp.PlayerData.GetResourceAmount("Water") + " Gems " + FApp.PlayerData.GetResourceAmount("Gems") + "\n" + string.Join("\n", ValviLix.Analytics.AnalyticsService.Records.ConvertAll(r => r.RecordName)));
	}
}
