// Stand-in for the Unity player: creates the first scene (Bootstrap with FBootstrap), runs frames and reads commands from stdin (frames, tap, drag, key, pause/resume the app, send a native plugin's message, print, quit).
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public static class Program
{
	private const int cDefaultDragFrames = 10;

	public static int Main(string[] args)
	{
		// Unlike the Unity player, which runs until closed, --frames N runs N frames and exits
		// with 0; without it, stdin commands drive frames until quit, end of input or a quit
		// request.
		int frames = -1;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--frames" && i + 1 < args.Length)
			{
				frames = int.Parse(args[++i], CultureInfo.InvariantCulture);
			}
		}
		if (!StartScene())
		{
			return 1;
		}
		if (frames >= 0)
		{
			RunFrames(frames);
			return 0;
		}
		string line;
		while (!PlayerHost.QuitRequested && (line = Console.ReadLine()) != null)
		{
			if (!Execute(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)))
			{
				break;
			}
		}
		return 0;
	}

	public static bool StartScene()
	{
		Type bootstrap = FindBootstrap();
		if (bootstrap == null)
		{
			Console.Error.WriteLine("UnityPlayer: the class FBootstrap was not found in the Valleza assembly");
			return false;
		}
		// Here the first scene is a single GameObject named Bootstrap carrying FBootstrap; the
		// Unity player loads the first scene listed in the build settings.
		GameObject scene = new GameObject("Bootstrap");
		scene.AddComponent(bootstrap);
		return true;
	}

	private static Type FindBootstrap()
	{
		try
		{
			return Assembly.Load("Valleza").GetType("FBootstrap");
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("UnityPlayer: cannot load the Valleza assembly: " + e.Message);
			return null;
		}
	}

	public static bool Execute(string[] words)
	{
		if (words.Length == 0)
		{
			return true;
		}
		try
		{
			switch (words[0])
			{
				case "frames":
					RunFrames(Int(words[1]));
					break;
				case "tap":
					Vector2 point = new Vector2(Float(words[1]), Float(words[2]));
					PlayerHost.SetMouse(point, true);
					RunFrames(1);
					PlayerHost.SetMouse(point, false);
					RunFrames(1);
					break;
				case "drag":
					Drag(new Vector2(Float(words[1]), Float(words[2])), new Vector2(Float(words[3]), Float(words[4])), words.Length > 5 ? Int(words[5]) : cDefaultDragFrames);
					break;
				case "key":
					PlayerHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
					RunFrames(1);
					break;
				case "type":
					if (!PlayerHost.TypeText(string.Join(" ", words, 1, words.Length - 1)))
					{
						Console.Error.WriteLine("UnityPlayer: no keyboard is open");
					}
					RunFrames(1);
					break;
				case "pause":
					PlayerHost.SetApplicationPause(true);
					break;
				case "resume":
					PlayerHost.SetApplicationPause(false);
					RunFrames(1);
					break;
				case "send":
					if (!PlayerHost.SendNativeMessage(words[1], words[2], string.Join(" ", words, 3, words.Length - 3)))
					{
						Console.Error.WriteLine("UnityPlayer: no object " + words[1]);
					}
					RunFrames(1);
					break;
				case "print":
					Console.WriteLine(PlayerHost.ScreenPrinter != null ? PlayerHost.ScreenPrinter() : "(no screen)");
					break;
				case "quit":
					return false;
				default:
					Console.Error.WriteLine("UnityPlayer: unknown command: " + string.Join(" ", words));
					break;
			}
		}
		catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
		{
			Console.Error.WriteLine("UnityPlayer: bad command '" + string.Join(" ", words) + "': " + e.Message);
		}
		return true;
	}

	private static void Drag(Vector2 from, Vector2 to, int steps)
	{
		PlayerHost.SetMouse(from, true);
		RunFrames(1);
		for (int i = 1; i <= steps; i++)
		{
			PlayerHost.SetMouse(Vector2.Lerp(from, to, (float)i / steps), true);
			RunFrames(1);
		}
		PlayerHost.SetMouse(to, false);
		RunFrames(1);
	}

	private static void RunFrames(int count)
	{
		for (int i = 0; i < count && !PlayerHost.QuitRequested; i++)
		{
			try
			{
				PlayerHost.RunFrame();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Exception in frame " + Time.frameCount + ": " + e);
			}
		}
	}

	private static int Int(string text)
	{
		return int.Parse(text, CultureInfo.InvariantCulture);
	}

	private static float Float(string text)
	{
		return float.Parse(text, CultureInfo.InvariantCulture);
	}
}
