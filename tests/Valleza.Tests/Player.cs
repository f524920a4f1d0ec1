using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Drives the game through the player stand-in as a user does: one game, booted by FBootstrap, for the whole run.
public static class Player
{
	static bool sBooted;

	/// <summary>
	/// Runs before any test, so the booted game reads the temporary save folder and the occupation
	/// interval from the start.
	/// </summary>
	[ModuleInitializer]
	internal static void UseTemporarySaves()
	{
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("valleza").FullName);
		// occupiers come with time on entering the world map; only the test of occupations lets them
		FPlayerData.DefaultSecondsBetweenOccupations = int.MaxValue;
	}

	public static void Boot()
	{
		if (!sBooted)
		{
			// Set before starting the scene, so a failed start is not tried again by later tests.
			sBooted = true;
			Program.StartScene();
			// Waits up to 600 frames for the HUD to show its first page, then 60 more for its
			// transition.
			for (int i = 0; i < 600 && !(FApp.HUD != null && FApp.HUD.Initialized && FApp.HUD.TopPage != null); i++)
				Run("frames 1");
			Run("frames 60");
		}
		Assert.False(PlayerHost.QuitRequested, "the game quit: " + Screen);
	}

	// back to the main menu, as a user backs out of every page
	public static void Home()
	{
		Boot();
		// At most 20 pages are popped. If that empties the stack, the main menu is shown.
		for (int i = 0; i < 20 && FApp.HUD.TopPage != null && FApp.HUD.TopPage != FApp.HUD.PageMainMenu; i++)
		{
			FApp.HUD.PopPage(FApp.HUD.TopPage);
			Run("frames 30");
		}
		if (FApp.HUD.TopPage == null)
			Show(FApp.HUD.PageMainMenu);
		Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
	}

	public static void Run(string command)
	{
		// Repeated spaces are dropped, so "tap  1 2" still has two arguments.
		Program.Execute(command.Split(' ', StringSplitOptions.RemoveEmptyEntries));
		Assert.False(PlayerHost.QuitRequested, "the game quit after '" + command + "'");
	}

	public static string Screen
	{
		get { return PlayerHost.ScreenPrinter(); }
	}

	// taps the center of the visible node of that name, as printed on the screen
	public static void Tap(string nodeName, int frames = 30)
	{
		// Taps the first match, so a name printed twice always hits the earlier node.
		Match match = Regex.Match(Screen, "\"" + Regex.Escape(nodeName) + "\" at \\((-?[0-9.]+),(-?[0-9.]+)\\)");
		Assert.True(match.Success, "no node \"" + nodeName + "\" on the screen:\n" + Screen);
		Run("tap " + match.Groups[1].Value + " " + match.Groups[2].Value);
		Run("frames " + frames.ToString(CultureInfo.InvariantCulture));
	}

	// shows the page the way its callers do and waits for its transition
	public static void Show(FUIPage page)
	{
		FApp.HUD.PushPage(page);
		Run("frames 60");
		Assert.Same(page, FApp.HUD.TopPage);
	}
}
