using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// The game tests run the stand-in engine, whose state is static, so they run alone, one after another.
	[CollectionDefinition("Game", DisableParallelization = true)]
	public class GameCollection
	{
	}

	// What each game test starts from and leaves: the engine afresh in batch mode, its own preferences folder and
	// registry key, the log caught.
	public abstract class GameTestBase : IDisposable
	{
		protected readonly TextWriter console = Console.Out;
		protected readonly StringWriter log = new StringWriter();
		readonly List<string> folders = new List<string>();
		readonly List<Child> children = new List<Child>();
		readonly string company;

		protected GameTestBase(string company)
		{
			this.company = company;
			Console.SetOut(log);
			Program.Setup();
			Player.Reset();
			Player.batchMode = true;
			Application.companyName = company;
			Application.dataPath = GameTests.Repo("001_LightSpots");
			Application.persistentDataPath = Folder();
		}

		public virtual void Dispose()
		{
			foreach (Child c in children)
				c.Dispose();
			Player.Reset();
			Console.SetOut(console);
			GameTests.DeleteRegistry(company);
			foreach (string dir in folders)
				if (Directory.Exists(dir))
					Directory.Delete(dir, true);
		}

		protected string Folder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "LightSpotsTests-" + Guid.NewGuid().ToString("N"));
			folders.Add(dir);
			return dir;
		}

		// A built program as a child process with a home of its own, ended with the test.
		protected Child Run(string program, string arguments)
		{
			Child c = new Child(program, arguments, Folder());
			children.Add(c);
			return c;
		}
	}

	// A built program (the game, or an mm window) under mono, with a home (preferences, registry) of its own: what
	// it prints is kept, console lines are typed to it. Its output is read on threads of its own, not the pool's:
	// the pool's threads are this process's socket callbacks (the game's MMServer, UNet), which a blocked read would
	// hold up.
	public sealed class Child : IDisposable
	{
		public readonly Process process;
		readonly List<string> lines = new List<string>();

		public Child(string program, string arguments, string home)
		{
			Directory.CreateDirectory(home);
			string exe = Path.Combine(Path.GetDirectoryName(GameTests.Repo("001_LightSpots")), "build", program);
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				CreateNoWindow = true
			};
			psi.EnvironmentVariables["HOME"] = home;
			process = new Process { StartInfo = psi };
			process.Start();
			foreach (StreamReader reader in new[] { process.StandardOutput, process.StandardError })
				new Thread(() =>
				{
					string line;
					while ((line = reader.ReadLine()) != null)
						lock (lines)
							lines.Add(line);
				}) { IsBackground = true }.Start();
		}

		public void Type(params string[] input)
		{
			foreach (string line in input)
				process.StandardInput.WriteLine(line);
			process.StandardInput.Flush();
		}

		public bool Saw(string text)
		{
			return Lines(text).Count > 0;
		}

		public List<string> Lines(string text)
		{
			lock (lines)
				return lines.Where(l => l.Contains(text)).ToList();
		}

		// What it printed, for a failure message.
		public override string ToString()
		{
			lock (lines)
				return string.Join(Environment.NewLine, lines.Where(l => !l.StartsWith("  at ") && !l.StartsWith("Warning: SPEAK") && !l.Contains("icon found")));
		}

		// Asked to quit, then ended.
		public void Dispose()
		{
			try
			{
				if (!process.HasExited)
					Type("!quit");
				if (!process.WaitForExit(5000))
					process.Kill();
			}
			catch (Exception)
			{
			}
		}
	}

	// Issue 5: the game's scripts as the host joins them, played with the console player's lines: boot to the
	// menu, a session set up in the menu, the TIST level loaded; then the rules these rest on. Each test starts
	// the engine afresh, with its own preferences. The data come from 001_LightSpots/Resources; the speech
	// helper is not beside them, so its start is only logged (the speech link has its own tests).
	[Collection("Game")]
	public class GameTests : GameTestBase
	{
		const string COMPANY = "LightSpotsTests";

		public GameTests()
			: base(COMPANY)
		{
		}

		internal static string Repo(string path)
		{
			for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
				if (Directory.Exists(Path.Combine(dir.FullName, path, "Resources")))
					return Path.Combine(dir.FullName, path);
			throw new DirectoryNotFoundException(path);
		}

		// Frames until done; false when that much game time passed first.
		// Mono's registry: a key that an earlier test deleted can stay open in this process without its folder.
		internal static void DeleteRegistry(string company)
		{
			try
			{
				Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\" + company, false);
			}
			catch (IOException)
			{
			}
		}

		internal static bool RunUntil(Func<bool> done, float seconds)
		{
			float end = Time.realtimeSinceStartup + seconds;
			while (!done())
			{
				if (Time.realtimeSinceStartup > end)
					return false;
				Player.Frame();
			}
			return true;
		}

		// Console lines, one a frame as the console player takes them.
		internal static void Play(params string[] lines)
		{
			foreach (string line in lines)
			{
				ConsolePlayer.Apply(line);
				Player.Frame();
			}
		}

		// Scene 0 up to the main menu.
		internal static Menu_Airport Boot()
		{
			Player.LoadFirstScene(Program.SCENE_BOOT);
			Assert.True(RunUntil(() => SceneManager.GetActiveScene().buildIndex == Program.SCENE_MENU && GameObject.Find("panel_airport") != null, 10));
			Player.Frame();
			return GameObject.Find("panel_airport").GetComponent<Menu_Airport>();
		}

		// From Play in the menu until the level has loaded and the clock, run fast until the first strip shows,
		// goes at its pace.
		internal static Game Load()
		{
			Assert.True(RunUntil(() => Game.instance != null && !Game.instance.loading && !Game.instance.faststart, 60));
			// the overlay sees it at its next Update
			Player.Frame();
			return Game.instance;
		}

		static bool IsOn(string toggle)
		{
			return GameObject.Find(toggle).GetComponent<Toggle>().isOn;
		}

		// What the schedule calls for: every action that is not the second half of a turnaround.
		static List<Timetable.Action_t> Due(Game game)
		{
			return game.timetable.actions.Where(a => !a.will_outgoing).ToList();
		}

		[Fact]
		public void BootReachesTheMainMenu()
		{
			Menu_Airport menu = Boot();

			Assert.Equal("menu", SceneManager.GetActiveScene().name);
			Assert.Contains("Load monitor settings", log.ToString());
			Assert.True(Settings.instance != null && GameObject.Find("Steam") != null);
			Assert.Equal("TIST - Saint Thomas", menu.dd_airport.captionText.text);
			Assert.True(GameObject.Find("btn_play") != null);
		}

		[Fact]
		public void MenuChoicesReachSettingsAndTheLevel()
		{
			Boot();
			Play("!click tgl_tutorial off", "!click 28 on", "!click 10 off", "!pick dd_time 09:00", "!pick dd_forecast Foggy",
				"!slide sld_traffic 50", "!click btn_play");

			Assert.Equal("TIST", Settings.instance.icao);
			Assert.Equal(new[] { "28" }, Settings.instance.runways);
			Assert.Equal(9, Settings.instance.time);
			Assert.Equal((int)Settings.FORECAST.FOGGY, Settings.instance.forecast);
			Assert.Equal(50, Settings.instance.traffic);
			Assert.False(Settings.instance.tutorial);
			Assert.True(GameObject.Find("Loading") != null);
			Assert.True(RunUntil(() => Game.instance != null, 5));
			Assert.Equal("TIST", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void LevelLoadsTheScheduledPlanesAndStartsTheClock()
		{
			Boot();
			Play("!click tgl_tutorial off", "!click 28 on", "!pick dd_time 09:00", "!pick dd_forecast Foggy", "!slide sld_traffic 100", "!click btn_play");
			Game game = Load();

			Assert.Equal(Game.LOAD_FINISHED, game.loadingcnt);
			Assert.True(GameObject.Find("Loading") == null);
			List<Timetable.Action_t> due = Due(game);
			Assert.NotEmpty(due);
			Assert.Equal(due, game.airplanes.Select(a => a._timetable).OrderBy(a => due.IndexOf(a)));
			foreach (Airplane ap in game.airplanes)
				Assert.Contains("CREATE SERVER AIRPLANE: " + ap._name, log.ToString());
			Assert.Equal(1, UniStormWeatherSystem_C.instance.weatherForecaster);

			float start = game.daytime;
			Assert.InRange(start * 24f, 8.5f, 10f);
			Player.RunFor(1);
			Assert.True(game.daytime > start);
			Assert.StartsWith(game.daytime * 24f < 9f ? "08:" : "09:", game.cmdwin.txt_clock.text);
		}

		[Fact]
		public void PlayWithoutARunwayShowsTheErrorWindow()
		{
			Boot();
			Play("!click tgl_tutorial off", "!click 28 off", "!click 10 off", "!click btn_play");

			Assert.True(GameObject.Find("ErrorWindow") != null);
			Player.RunFor(1);
			Assert.Equal("menu", SceneManager.GetActiveScene().name);
			Assert.True(GameObject.Find("Loading") == null);
			Play("!click btn_close");
			Assert.True(GameObject.Find("ErrorWindow") == null);
		}

		[Fact]
		public void TrafficPercentageThinsTheSchedule()
		{
			Boot();
			Play("!click tgl_tutorial off", "!click 28 on", "!pick dd_time 09:00", "!slide sld_traffic 50", "!click btn_play");
			Game game = Load();

			int due = Due(game).Count;
			Assert.True(due > 1);
			Assert.Equal(due * 50 / 100, game.airplanes.Count);
		}

		[Fact]
		public void ChoicesAreRestoredFromPlayerPrefs()
		{
			Boot();
			Play("!click tgl_tutorial off", "!click 28 on", "!click 10 on", "!pick dd_time 17:00", "!pick dd_forecast Stormy", "!slide sld_traffic 40");
			// The game ends (the menu saves its choices as it goes) and starts again from the saved file.
			Player.Reset();
			string saved = Path.Combine(Application.persistentDataPath, "prefs");
			Application.persistentDataPath = Folder();
			Directory.CreateDirectory(Application.persistentDataPath);
			File.Copy(saved, Path.Combine(Application.persistentDataPath, "prefs"));
			Menu_Airport menu = Boot();

			Assert.False(menu.tgl_tutorial.isOn);
			Assert.True(IsOn("28") && IsOn("10"));
			Assert.Equal(17, menu.dd_time.value);
			Assert.Equal((int)Settings.FORECAST.STORMY, menu.dd_forecast.value);
			Assert.Equal(40f, menu.sld_traffic.value);
		}
	}
}
