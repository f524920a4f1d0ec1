using UnityEngine;
using Xunit;

public class AppTests
{
	[Fact]
	public void BootsToTheMainMenuAndPlayOpensTheWorldMap()
	{
		Player.Home();
		Assert.Contains("FPageMainMenu", Player.Screen);
		Assert.NotNull(FApp.CardManager);
		Assert.NotNull(FApp.PlayerData);

		Player.Tap("PlayButton", 60);
		Assert.Same(FApp.HUD.PageMetaMap, FApp.HUD.TopPage);
		Assert.Contains("ResourceBarGold", Player.Screen);
		Player.Tap("BackButton", 60);
		Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
	}
}
