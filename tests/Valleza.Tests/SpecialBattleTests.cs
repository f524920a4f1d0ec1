using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class SpecialBattleTests
{
	ITestOutputHelper mOut;
	public SpecialBattleTests(ITestOutputHelper output) { mOut = output; }

	[Fact]
	public void Explore()
	{
		Player.Home();
		Application.logMessageReceived += (m, st, t) => { if (t != LogType.Log) System.IO.File.AppendAllText("/tmp/sb/log.txt", t + ": " + m + "\n" + st + "\n"); };
		Player.Tap("PlayButton", 60);
		FApp.HUD.PageFVPPreGame.LevelName = "Town021";
		Player.Show(FApp.HUD.PageFVPPreGame);
		System.IO.File.WriteAllText("/tmp/sb/screen1.txt", Player.Screen);
		Player.Tap("DiffOpponentsButton", 30);
		System.IO.File.WriteAllText("/tmp/sb/screen2.txt", Player.Screen + "\nGold=" + FApp.PlayerData.Gold);
		Player.Tap("PlayButton", 120);
		System.IO.File.WriteAllText("/tmp/sb/screen3.txt", Player.Screen + "\nTop=" + FApp.HUD.TopPage + " World=" + FApp.World + " " + (FApp.World != null ? FApp.World.MapType.ToString() : ""));
	}
}
