using System;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's program: does what the Unity player does before the first scene (culture,
/// application names and paths), registers the scenes as code, and runs the frames from scene 0.
/// </summary>
public static class Program
{
	public const int SCENE_BOOT = 0;
	public const int SCENE_SCREEN = 1;
	public const int SCENE_MENU = 2;
	public const int SCENE_TIST = 3;
	public const int SCENE_MMWINDOW = 4;

	public static void Main(string[] args)
	{
		Setup();
		// -adirs, -dbrite or -strip: an mm window (build/mmwindow/mmwindow.exe, as the game starts it).
		bool mmwindow = MMWindow.Wanted(args);
		if (mmwindow)
		{
			MMWindow.Setup();
			SceneManager.AddScene(SCENE_MMWINDOW, "mmwindow", MMWindow.Scene);
		}
		Player.batchMode = Array.IndexOf(args, "-batchmode") >= 0;
		// -port N: the multiplayer port NetworkMgr hosts on and joins (default 7777), e.g. for a second pair of games.
		int port = Array.IndexOf(args, "-port");
		if (port >= 0 && port + 1 < args.Length)
			Boot.networkPort = int.Parse(args[port + 1], CultureInfo.InvariantCulture);
		// Started by the game, an mm window shares the game's standard input: it reads console
		// lines only when asked to (-console).
		if (!mmwindow || Array.IndexOf(args, "-console") >= 0)
			ConsolePlayer.Start(Console.In);
		Player.Run(mmwindow ? SCENE_MMWINDOW : SCENE_BOOT);
	}

	/// <summary>
	/// The scripts parse numbers with the current culture, as the player runs them: invariant.
	/// The data sit in LightSpots_Data beside the program.
	/// </summary>
	public static void Setup()
	{
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		Application.companyName = "LightSpots";
		Application.productName = "LightSpots";
		Application.dataPath = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "LightSpots_Data");

		SceneManager.AddScene(SCENE_BOOT, "boot", Boot.Scene0);
		SceneManager.AddScene(SCENE_SCREEN, "screen", Boot.Scene1);
		SceneManager.AddScene(SCENE_MENU, "menu", Menu.Scene2);
		SceneManager.AddScene(SCENE_TIST, "TIST", Level.TIST);
	}
}
