/*
 * Runs the app in-process through the player host and checks FApp's state and the printed screen
 * in xUnit tests; each test calls Player.Home, then drives the app with taps and with command
 * lines of the kind Program.Execute reads (pause, resume, frames, send). AppTests covers going to
 * the background and back, stat sessions after a long absence, options that survive a save and
 * reload of the player data, and the debug page's reset, config reload and time shift.
 * AppOnlineTests uses a GameServerFixture to switch the server off and on again. The tests share
 * the static app, so several of them put back the settings, files and flags they change before
 * they end.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Valleza.Server;
using Xunit;

// The app in the background and back, the options pages, the debug pages.
public class AppTests
{
	[Fact]
	public void GoingToTheBackgroundSavesAndComingBackResumes()
	{
		Player.Home();
		int sessions = FStat.SessionCount;
		// The tip index is bumped first so that the reloaded value can only match if the pause
		// wrote a new save.
		FApp.PlayerData.TipIndex += 1;
		int tip = FApp.PlayerData.TipIndex;

		Player.Run("pause");
		Assert.NotEqual(DateTime.MaxValue, FApp.TimeUserMultitaskedOut);
		// The wait must come before the reload, or the reload could read the file before the
		// worker thread has written the new tip.
		WaitForSaves();
		FApp.ReloadPlayerData();
		Assert.Equal(tip, FApp.PlayerData.TipIndex);

		Player.Run("resume");
		Player.Run("frames 30");
		Assert.Equal(DateTime.MaxValue, FApp.TimeUserMultitaskedOut);
		// The absence here is only a few frames long, so the resume must not count a new stat
		// session.
		Assert.Equal(sessions, FStat.SessionCount);
		Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
	}

	[Fact]
	public void ALongAbsenceStartsANewStatSessionAndRepeatedSignalsAreIgnored()
	{
		Player.Home();
		int sessions = FStat.SessionCount;
		// A resume with no pause before it must not start a session.
		Player.Run("resume");
		Assert.Equal(sessions, FStat.SessionCount);

		Player.Run("pause");
		DateTime left = FApp.TimeUserMultitaskedOut;
		Player.Run("frames 2");
		// A second pause while already out must keep the first leave time.
		Player.Run("pause");
		Assert.Equal(left, FApp.TimeUserMultitaskedOut);

		// Moving the leave time back by cTimeMultitaskedOutForStatSession seconds makes the
		// absence at least that long at the resume, which must add exactly one session.
		FApp.TimeUserMultitaskedOut = left.AddSeconds(-FApp.cTimeMultitaskedOutForStatSession);
		Player.Run("resume");
		Assert.Equal(sessions + 1, FStat.SessionCount);
		Player.Run("frames 30");
	}

	[Fact]
	public void OptionsAreKeptAndShowAboutCreditsAndThePrivacyLink()
	{
		Player.Home();
		Assert.Contains("text=\"Valleza\"", Player.Screen);
		Assert.DoesNotContain("MainMenu.", Player.Screen);
		bool hitpointBars = FApp.PlayerData.HitpointBarsAlwaysOn;
		bool music = FApp.SoundManager.MusicVolume > 0;

		Player.Tap("OptionsButton", 60);
		Assert.Same(FApp.HUD.PageOptions, FApp.HUD.TopPage);
		Player.Tap("MusicVolume", 5);
		Player.Tap("ToggleHPBars", 5);
		Assert.Equal(!music, FApp.SoundManager.MusicVolume > 0);
		Assert.Equal(!hitpointBars, FApp.PlayerData.HitpointBarsAlwaysOn);

		Player.Tap("About", 60);
		Assert.Contains("How to play", Player.Screen);
		Assert.DoesNotContain("Made by", Player.Screen);
		Player.Tap("Resume", 60);
		Player.Tap("Credits", 60);
		Assert.Contains("Made by", Player.Screen);
		Assert.DoesNotContain("How to play", Player.Screen);
		Player.Tap("Resume", 60);

		// The privacy link's OpenURL is checked through stdout, so Console.Out is captured for the
		// tap and put back in finally, so that a failing tap does not leave later tests writing
		// into this buffer.
		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(output);
		try
		{
			Player.Tap("Privacy Policy", 5);
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Contains("OpenURL http", output.ToString());

		Player.Tap("BackButton", 60);
		Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
		// Saves are flushed and the data reloaded, so the flipped options are checked as read
		// back, not as held in memory.
		WaitForSaves();
		FApp.ReloadPlayerData();
		Assert.Equal(!music, FApp.SoundManager.MusicVolume > 0);
		Assert.Equal(!hitpointBars, FApp.PlayerData.HitpointBarsAlwaysOn);

		// Both toggles are flipped once more to leave the shared app with its first settings.
		Player.Tap("OptionsButton", 60);
		Player.Tap("MusicVolume", 5);
		Player.Tap("ToggleHPBars", 5);
		Player.Tap("BackButton", 60);
		Assert.Equal(music, FApp.SoundManager.MusicVolume > 0);
	}

	[Fact]
	public void DebugOptionsResetProgressButKeepThePlayerAndTheBuyer()
	{
		Player.Home();
		FApp.PlayerData.TipIndex = 7;
		FApp.PlayerData.Lives = FApp.PlayerData.MaximumLives - 1;
		int lives = FApp.PlayerData.Lives;
		Guid player = FApp.PlayerData.PlayerGuid;
		bool buyer = FApp.PlayerData.IsBuyer;
		// The buyer flag is forced on so that the check after the reset proves a set flag is kept;
		// its earlier value is put back afterwards.
		FApp.PlayerData.IsBuyer = true;

		Player.Show(FApp.HUD.PageOptionsDebug);
		Player.Tap("Reset", 60);
		// Button0 confirms the reset dialog; the wait then lasts until the debug page is on top
		// again.
		Player.Tap("Button0", 60);
		GameServerFixture.Until(() => FApp.HUD.TopPage == FApp.HUD.PageOptionsDebug);
		Assert.Same(FApp.HUD.PageOptionsDebug, FApp.HUD.TopPage);
		Assert.Equal(0, FApp.PlayerData.TipIndex);
		Assert.Equal(lives, FApp.PlayerData.Lives);
		Assert.Equal(player, FApp.PlayerData.PlayerGuid);
		Assert.True(FApp.PlayerData.IsBuyer);
		FApp.PlayerData.IsBuyer = buyer;
		Player.Tap("OkButton", 60);
		Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
	}

	[Fact]
	public void TheUserConfigIsReadAgainWhenTheEditorSavesIt()
	{
		Player.Home();
		Player.Show(FApp.HUD.PageOptionsDebug);
		Player.Tap("EditUserConfig", 5);
		int seconds = FConfig.GetScoresCacheSeconds;
		try
		{
			// The written file holds a comment line and an unknown setting next to a changed
			// value, e.g. 30 cached seconds becomes 35, so the reread must skip the first two and
			// still apply the third.
			File.WriteAllText(FApp.UserConfigFilename, "# edited\nNoSuchSetting=1\nGetScoresCacheSeconds=" + (seconds + 5) + "\n");
			Player.Run("send FPluginRelay FAppConfigSaved");
			Assert.Equal(seconds + 5, FConfig.GetScoresCacheSeconds);
		}
		finally
		{
			// The file is deleted and the setting restored even when the check fails, so that
			// later tests see the old config.
			File.Delete(FApp.UserConfigFilename);
			FConfig.GetScoresCacheSeconds = seconds;
		}
		Player.Tap("OkButton", 60);
	}

	[Fact]
	public void TheDebugPageFastForwardsEveryTimer()
	{
		Player.Home();
		Player.Show(FApp.HUD.PageOptionsDebug);
		Player.Tap("Shift", 5);
		Player.Tap("DebugShiftButton", 5);
		DateTime tribute = FApp.PlayerData.LastTributeCollectionTime;
		DateTime occupation = FApp.PlayerData.LastOccupationTime;

		Player.Tap("TimeLapse2", 5);
		// TimeLapse2 must move both timers back by exactly one day.
		Assert.Equal(tribute.AddDays(-1), FApp.PlayerData.LastTributeCollectionTime);
		Assert.Equal(occupation.AddDays(-1), FApp.PlayerData.LastOccupationTime);

		Player.Tap("DebugShiftButton", 5);
		// Turning the shift button off again must hide the time-lapse buttons, and the next tap
		// releases Shift.
		Assert.DoesNotContain("TimeLapse2", Player.Screen);
		Player.Tap("Shift", 5);
		Assert.False(FApp.HUD.IsShiftDown);
		Player.Tap("OkButton", 60);
	}

	// runs frames until the marked or queued saves are written (on a worker thread), as before the app is closed
	static void WaitForSaves()
	{
		// The save file is read from FPlayerData's private field mSaveFile by name, so renaming
		// that field breaks this helper.
		FSaveFile file = (FSaveFile)typeof(FPlayerData).GetField("mSaveFile", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(FApp.PlayerData);
		// At most 400 one-frame steps, each with a 5 ms sleep, run while a save is marked, queued
		// or still being written.
		for (int i = 0; i < 400 && (FApp.PlayerData.NeedSave || FApp.PlayerData.QueuedSave || file.SaveInProgess); i++)
		{
			Player.Run("frames 1");
			Thread.Sleep(5);
		}
		Assert.False(file.SaveInProgess);
	}
}

// The debug options' offline/online switch against the game server stand-in.
public class AppOnlineTests : IClassFixture<GameServerFixture>
{
	readonly GameServerFixture mServer;

	public AppOnlineTests(GameServerFixture server)
	{
		mServer = server;
	}

	[Fact]
	public void GoingOfflineEndsTheSessionAndGoingOnlineStartsANewOne()
	{
		mServer.Online();
		Player.Home();
		Player.Show(FApp.HUD.PageOptionsDebug);

		TapOfflineButton();
		Assert.False(FServer.EnableServer);
		Assert.Contains("text=\"Go Online\"", Player.Screen);

		int sessions = 0;
		// The counter is hooked to EstablishedSession and removed in finally, so that later tests
		// do not count into it.
		Action established = () => sessions++;
		FServer.EstablishedSession += established;
		try
		{
			TapOfflineButton();
			// Until's result is asserted, so a session that never comes fails with a message
			// rather than a later mismatch.
			Assert.True(GameServerFixture.Until(() => sessions == 1 && FServer.HaveEstablished), "no new session");
		}
		finally
		{
			FServer.EstablishedSession -= established;
		}
		Assert.Contains("text=\"Go OFFLINE\"", Player.Screen);
		Assert.Same(FApp.HUD.PageOptionsDebug, FApp.HUD.TopPage);
		Player.Tap("OkButton", 60);
	}

	// the switch shares its node name with the reset button: it is found by its text
	static void TapOfflineButton()
	{
		// A screen line with at (512,300), then a size, then text="Go Online" gives the groups 512
		// and 300, which become the command tap 512 300.
		Match match = Regex.Match(Player.Screen, "at \\((-?[0-9.]+),(-?[0-9.]+)\\) size \\S+ text=\"Go (OFFLINE|Online)\"");
		Assert.True(match.Success, "no offline/online switch on the screen:\n" + Player.Screen);
		Player.Run("tap " + match.Groups[1].Value + " " + match.Groups[2].Value);
		// Sixty frames let the switch act and the page redraw before the screen is read again.
		Player.Run("frames 60");
	}
}
