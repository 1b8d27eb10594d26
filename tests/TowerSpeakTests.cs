using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	// Issue 8: the game's side of the speech link (TowerSpeak, CommandWin, Menu_Settings as the host's scenes join
	// them), read from the registry in this process. Each test lays out its own game folder (data, the helper in
	// LightSpots_Data/TowerSpeak, tower3d.rec) and runs under its own company name, so the registry key and the
	// helper processes the game starts are its own; those processes are ended when the test ends. Where a test
	// needs the helper's answers, it plays them here (Mono gives each process its own copy of the registry, so the
	// started process cannot answer the game), or runs the helper's own code in this process.
	[Collection("Game")]
	public class TowerSpeakTests : IDisposable
	{
		const string Bridge = "towerspeakbridge.exe";

		readonly string company = "SpeakTest" + Guid.NewGuid().ToString("N");
		readonly string root;
		readonly string data;
		readonly string key;
		readonly TextWriter console = Console.Out;
		readonly StringWriter log = new StringWriter();
		readonly List<string> said = new List<string>();
		bool answer = true, listen = true;
		int pings;
		Thread bridge;

		public TowerSpeakTests()
		{
			root = Path.Combine(Path.GetTempPath(), company);
			data = Path.Combine(root, "LightSpots_Data");
			string resources = Path.Combine(GameTests.Repo("001_LightSpots"), "Resources");
			foreach (string file in Directory.GetFiles(resources, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(data, "Resources", file.Substring(resources.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(file, to);
			}
			Directory.CreateDirectory(Path.Combine(data, "TowerSpeak"));
			foreach (string file in new[] { Bridge, "System.Speech.dll" })
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(data, "TowerSpeak", file));
			File.Copy(Path.Combine(GameTests.Repo("001_LightSpots"), "..", "002_towerspeakbridge", "tower3d.rec"), Path.Combine(root, "tower3d.rec"));

			Console.SetOut(log);
			Program.Setup();
			Player.Reset();
			Player.batchMode = true;
			Application.companyName = company;
			Application.dataPath = data;
			Application.persistentDataPath = Path.Combine(root, "prefs");
			key = @"HKEY_CURRENT_USER\SOFTWARE\" + company + @"\" + Application.productName + "_spc";
		}

		public void Dispose()
		{
			towerspeakbridge.Recog.run = false; // ends a recogniser left running by a failed test
			if (bridge != null && bridge.IsAlive)
			{
				Set("recogbutton", "0");
				Thread.Sleep(300);
				Set("speakstate", "0");
				bridge.Join(5000);
				// the speak thread ends at its next poll; a recognition in its second of end silence reports after that
				Thread.Sleep(1200);
			}
			Console.SetOut(log);
			Player.Reset();
			Console.SetOut(console);
			Environment.SetEnvironmentVariable("TOWERSPEAK_MIC", null);
			EndHelpers();
			GameTests.DeleteRegistry(company);
			Directory.Delete(root, true);
		}

		string Get(string name)
		{
			return Registry.GetValue(key, name, null) as string;
		}

		void Set(string name, string value)
		{
			Registry.SetValue(key, name, value);
		}

		// The helper processes started for this test, with their command line from the program's path on.
		Dictionary<int, string[]> Helpers()
		{
			Dictionary<int, string[]> found = new Dictionary<int, string[]>();
			foreach (string dir in Directory.GetDirectories("/proc"))
			{
				int pid;
				string[] argv;
				if (!int.TryParse(Path.GetFileName(dir), out pid))
					continue;
				try { argv = File.ReadAllText(Path.Combine(dir, "cmdline")).TrimEnd('\0').Split('\0'); }
				catch (IOException) { continue; }
				catch (UnauthorizedAccessException) { continue; }
				int exe = Array.FindIndex(argv, a => a.EndsWith(Bridge));
				if (exe >= 0 && argv.Contains(company))
					found[pid] = argv.Skip(exe).ToArray();
			}
			return found;
		}

		// The helper processes once the game has started that many (a started program takes a moment to show).
		Dictionary<int, string[]> Launched(int count)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (Helpers().Count < count && sw.ElapsedMilliseconds < 3000)
				Thread.Sleep(20);
			return Helpers();
		}

		// Ends the helper processes started for this test, one the game has just started too (a copy of this process
		// until it becomes the helper program): done when a few looks in a row find none.
		void EndHelpers()
		{
			Stopwatch sw = Stopwatch.StartNew();
			for (int quiet = 0; quiet < 3 && sw.ElapsedMilliseconds < 5000; Thread.Sleep(50))
			{
				Dictionary<int, string[]> found = Helpers();
				foreach (int pid in found.Keys)
					End(pid);
				quiet = found.Count == 0 && !Starting() ? quiet + 1 : 0;
			}
		}

		static bool Starting()
		{
			int me = Process.GetCurrentProcess().Id;
			string self = File.ReadAllText("/proc/self/cmdline");
			foreach (string dir in Directory.GetDirectories("/proc"))
			{
				int pid;
				if (!int.TryParse(Path.GetFileName(dir), out pid))
					continue;
				try
				{
					if (pid != me && File.ReadAllText(Path.Combine(dir, "cmdline")) == self)
						return true;
				}
				catch (IOException) { }
				catch (UnauthorizedAccessException) { }
			}
			return false;
		}

		static void End(int pid)
		{
			try
			{
				using (Process p = Process.GetProcessById(pid))
				{
					p.Kill();
					p.WaitForExit(3000);
				}
			}
			catch (ArgumentException) { } // gone already
			catch (InvalidOperationException) { }
		}

		int Starts()
		{
			return log.ToString().Split('\n').Count(l => l.StartsWith("Warning: SPEAK: Start speak plugin"));
		}

		// The helper's side as a helper the game could see would play it: a ping (1) is answered with 2, and a line
		// to say is taken off speakstring.
		void Helper()
		{
			if (answer && Get("speakstate") == "1")
			{
				Set("speakstate", "2");
				pings++;
			}
			string say = Get("speakstring");
			if (listen && !string.IsNullOrEmpty(say))
			{
				said.Add(say);
				Set("speakstring", "");
			}
		}

		// The helper's own Program in this process, on the registry the game writes.
		void StartBridge(string[] args)
		{
			towerspeakbridge.Recog.exited = false;
			bridge = new Thread(() => typeof(towerspeakbridge.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args }));
			bridge.IsBackground = true;
			bridge.Start();
		}

		string SpeechLog()
		{
			using (FileStream fs = new FileStream(Path.Combine(root, "speech.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (StreamReader sr = new StreamReader(fs))
				return sr.ReadToEnd();
		}

		bool Run(Func<bool> done, float seconds)
		{
			return GameTests.RunUntil(() => { Helper(); return done(); }, seconds);
		}

		static Game Level()
		{
			GameTests.Boot();
			GameTests.Play("!click tgl_tutorial off", "!click 28 on", "!pick dd_time 09:00", "!slide sld_traffic 100", "!click btn_play");
			return GameTests.Load();
		}

		static void Voice(float master, float speech, int gender, int tone, int speed)
		{
			Settings.instance.vol_master = master;
			Settings.instance.vol_speech = speech;
			Settings.instance.spc_gender = gender;
			Settings.instance.spc_tone = tone;
			Settings.instance.spc_speed = speed;
		}

		[Fact]
		public void LevelPublishesWordListsAndStartsTheHelper()
		{
			Game game = Level();
			Assert.True(GameTests.RunUntil(() => Starts() == 1, 15));

			Assert.Equal("10;ONE ZERO |28;TWO EIGHT |", Get("recog_runways"));
			Assert.Equal("A;ALFA|B;BRAVO|C;CHARLIE|D;DELTA|E;ECHO|F;FOXTROT|", Get("recog_taxiways"));
			Assert.StartsWith("0; ZERO|1; ONE|", Get("recog_numbers"));
			Assert.Contains("|270; TWO SEVEN ZERO|", Get("recog_numbers"));
			Assert.StartsWith("100; 1 HUNDRED|200; 2 HUNDREDS|", Get("recog_bignumbers"));
			Assert.Contains("|2500;2 THOUSANDS 5 HUNDREDS|", Get("recog_bignumbers"));
			Assert.EndsWith("|10000;10 THOUSANDS|", Get("recog_bignumbers"));
			Assert.NotEmpty(game.airplanes);
			foreach (Airplane ap in game.airplanes)
				Assert.Contains(ap._name + ";" + ap._sayname + "|", Get("recog_airplanes"));

			string[] argv = Launched(1).Values.Single();
			Assert.Equal(new[] { data + "/TowerSpeak/" + Bridge, company, "LightSpots_spc", "PRO", data + "/.." }, argv);
			Assert.True(File.Exists(Path.Combine(argv[4], "tower3d.rec")));
			Assert.Equal("1", Get("speakstate"));
			Assert.Equal("", Get("speakstring"));
		}

		[Fact]
		public void HandshakeRestartsAGoneOrStalledHelper()
		{
			GameTests.Boot();
			Assert.True(Run(() => Starts() == 1, 2));

			// answered: pinged again every second and kept
			Assert.False(Run(() => Starts() > 1, 12));
			Assert.InRange(pings, 11, 13);

			// no answer: after ten more polls the helper is taken as stalled and started again
			answer = false;
			float since = Time.realtimeSinceStartup;
			Assert.True(Run(() => Starts() == 2, 13));
			Assert.InRange(Time.realtimeSinceStartup - since, 10, 12.5f);
			Assert.Equal("1", Get("speakstate"));

			// the value gone: started again at the next poll
			Registry.CurrentUser.OpenSubKey(@"SOFTWARE\" + company + @"\LightSpots_spc", true).DeleteValue("speakstate");
			Assert.True(Run(() => Starts() == 3, 1.1f));
			Assert.Equal("1", Get("speakstate"));
		}

		[Fact]
		public void PilotCallIsWrittenFromTheSoundSettings()
		{
			Game game = Level();
			Voice(0.5f, 0.8f, 1, 3, 4);

			Assert.True(Run(() => said.Count > 0, 30));
			string[] parts = said[0].Split('|');
			Assert.Equal(new[] { "0.4", "3", "5", "female" }, parts.Take(4));
			Assert.Equal(5, parts.Length);
			Assert.Contains(game.airplanes, ap => parts[4].Contains(ap._sayname));

			// a random voice is drawn for each line, seeded by the plane: the plane keeps its voice
			Voice(0.5f, 0.8f, 2, 5, 5);
			Airplane plane = game.airplanes[0];
			game.cmdwin.SendMsg(plane._name + ": one", CommandWin.MSG_TYPE.MSG_PILOT, "random one", plane, false);
			game.cmdwin.SendMsg(plane._name + ": two", CommandWin.MSG_TYPE.MSG_PILOT, "random two", plane, false);
			Assert.True(Run(() => said.Any(l => l.EndsWith("|random two")), 10));
			string one = said.Single(l => l.EndsWith("|random one")), two = said.Single(l => l.EndsWith("|random two"));
			Assert.Equal(one.Substring(0, one.LastIndexOf('|')), two.Substring(0, two.LastIndexOf('|')));
		}

		[Fact]
		public void MessagesGoHighPriorityFirstOneAtATimeAndWaitForPushToTalk()
		{
			Game game = Level();
			Airplane ap = game.airplanes[0];
			Voice(1, 1, 0, 2, 2);
			Assert.True(Run(() => Starts() == 1, 15));

			GameTests.Play("!hold LeftShift");
			game.cmdwin.SendMsg("low 1", CommandWin.MSG_TYPE.MSG_PILOT, "first low", ap, false);
			game.cmdwin.SendMsg("low 2", CommandWin.MSG_TYPE.MSG_PILOT, "second low", ap, false);
			game.cmdwin.SendMsg("high", CommandWin.MSG_TYPE.MSG_PILOT, "the high one", ap, true);
			int before = said.Count;
			Assert.False(Run(() => said.Count > before, 3));

			// released: one line, left alone until the helper has taken it
			GameTests.Play("!release LeftShift");
			listen = false;
			Assert.True(Run(() => !string.IsNullOrEmpty(Get("speakstring")), 2));
			string first = Get("speakstring");
			Assert.False(Run(() => Get("speakstring") != first, 3));

			// taken: the rest follow, the high one ahead of the two low ones, which keep their order
			listen = true;
			Assert.True(Run(() => said.Count(s => s.EndsWith("low")) == 2, 10));
			Assert.Equal(first, said[before]);
			Assert.Equal(new[] { "1|0|0|male|the high one", "1|0|0|male|first low", "1|0|0|male|second low" },
				said.Where(s => s.EndsWith(" low") || s.EndsWith("high one")));
		}

		[Fact]
		public void PushToTalkFillsTheCommandBoxAndSendsOnRelease()
		{
			Game game = Level();
			string cmd = game.airplanes[0]._name + " TAXI TO RUNWAY 28 VIA A";
			Set("recogstring", "earlier");

			GameTests.Play("!hold LeftShift");
			Assert.Equal("1", Get("recogbutton"));
			Assert.Equal("", Get("recogstring"));
			Assert.Contains("SOUND sfx_recon", log.ToString());

			// what the helper hears so far, then all of it
			Set("recogstring", game.airplanes[0]._name + " TAXI");
			Assert.True(GameTests.RunUntil(() => game.cmdwin.if_cmd.text == game.airplanes[0]._name + " TAXI", 0.3f));
			Set("recogstring", cmd);
			Assert.True(GameTests.RunUntil(() => game.cmdwin.if_cmd.text == cmd, 0.3f));
			Assert.DoesNotContain("SOUND sfx_recoff", log.ToString());

			GameTests.Play("!release LeftShift");
			Assert.Equal("0", Get("recogbutton"));
			Assert.Contains("SOUND sfx_recoff", log.ToString());
			Assert.Contains("CMD: " + cmd, game.cmdwin.txt_history.text);
			Assert.Equal("", game.cmdwin.if_cmd.text);
		}

		[Fact]
		public void MmWindowRequestTalksForAMomentThenSends()
		{
			Game game = Level();
			string cmd = game.airplanes[0]._name + " TAXI TO RUNWAY 28 VIA A";

			// as MMServer does when an mm window asks with its push-to-talk key down
			TowerSpeak.mm_shift = 0.4f;
			Player.Frame();
			Assert.Equal("1", Get("recogbutton"));
			Set("recogstring", cmd);
			Assert.True(GameTests.RunUntil(() => game.cmdwin.if_cmd.text == cmd, 0.3f));
			Assert.Equal("1", Get("recogbutton"));
			Assert.True(GameTests.RunUntil(() => Get("recogbutton") == "0", 0.5f));
			Assert.Contains("CMD: " + cmd, game.cmdwin.txt_history.text);
		}

		[Fact]
		public void MenuRunsTheLinkInTestModeAndTheVoiceTestUsesTheGamesVoice()
		{
			GameTests.Boot();
			Assert.False(GameTests.RunUntil(() => Starts() > 0, 0.8f));
			Assert.Null(Get("recog_numbers"));
			Assert.True(GameTests.RunUntil(() => Starts() > 0, 0.4f));
			Assert.Equal(new[] { "1|1A", "A|A", "T|T", "ASDF|FDSA", "12|12A" },
				new[] { "recog_numbers", "recog_runways", "recog_taxiways", "recog_airplanes", "recog_bignumbers" }.Select(Get));
			Assert.Equal("1", Get("speakstate"));
			Assert.Single(Launched(1));

			Voice(0.5f, 0.8f, 0, 2, 2);
			GameTests.Play("!click btn_settings", "!pick dd_speech_gender Prefer Female", "!pick dd_speech_tone Higher",
				"!pick dd_speech_speed Fastest", "!click btn_test");
			Assert.Matches(@"^0\.4\|3\|5\|female\|(Welcome to Tower 3 D!|Hello!|Greetings controller!|Good day!)$", Get("speakstring"));
			GameTests.Play("!pick dd_speech_speed Slower", "!pick dd_speech_gender Prefer Male", "!click btn_test");
			Assert.Matches(@"^0\.4\|-2\|5\|male\|", Get("speakstring"));
		}

		[Fact]
		public void LeavingASceneSetsSpeakstateZero()
		{
			GameTests.Boot();
			Assert.True(GameTests.RunUntil(() => Starts() == 1, 1.5f));
			Set("recogbutton", "1");

			GameTests.Play("!click btn_settings", "!click btn_apply");
			Assert.True(GameTests.RunUntil(() => SceneManager.GetActiveScene().buildIndex == Program.SCENE_SCREEN, 1));
			Assert.Equal("0", Get("speakstate"));
			Assert.Equal("0", Get("recogbutton"));

			// the menu again: its link starts the helper again
			Assert.True(GameTests.RunUntil(() => Starts() == 2, 3));
			Assert.Equal(Program.SCENE_MENU, SceneManager.GetActiveScene().buildIndex);
			Assert.Equal("1", Get("speakstate"));
		}

		// A scene left while its helper is still starting (here a long pattern file keeps the recogniser busy): the
		// helper, told to close before its recogniser is ready, still closes.
		[Fact]
		public void HelperStillStartingClosesWhenTheSceneIsLeft()
		{
			string rec = Path.Combine(root, "tower3d.rec");
			File.WriteAllText(rec, string.Concat(Enumerable.Repeat(File.ReadAllText(rec) + "\n", 1000)));
			GameTests.Boot();
			Assert.True(GameTests.RunUntil(() => Starts() == 1, 1.5f));
			KeyValuePair<int, string[]> started = Launched(1).Single();
			End(started.Key);
			StartBridge(started.Value.Skip(1).ToArray());

			GameTests.Play("!click btn_settings", "!click btn_apply");
			Assert.True(bridge.Join(10000));
			Console.SetOut(log);
			Assert.Contains("Close from app", SpeechLog());
			Assert.DoesNotContain("-- 5 --", SpeechLog());
		}

		// Both sides in this process: the helper's own Program, started with the command line the game gave its
		// helper process, reads the word lists and the queued message the game wrote, speaks the message as the
		// settings chose, and hears a command built from the published lists, which push-to-talk sends.
		[Fact]
		public void HelperUnderstandsWhatTheGameWrote()
		{
			Game game = Level();
			Airplane ap = game.airplanes[0];
			Voice(0.5f, 0.8f, 1, 3, 4);
			Assert.True(GameTests.RunUntil(() => Starts() == 1, 15));
			KeyValuePair<int, string[]> started = Launched(1).Single();
			End(started.Key);

			string mic = Path.Combine(root, "mic.txt");
			File.WriteAllText(mic, ap._sayname.ToLowerInvariant() + " taxi to runway two eight via alfa\n");
			Environment.SetEnvironmentVariable("TOWERSPEAK_MIC", mic);
			StartBridge(started.Value.Skip(1).ToArray());
			game.cmdwin.SendMsg(ap._name + ": ready", CommandWin.MSG_TYPE.MSG_PILOT, "Saint Thomas Tower, ready for the test", ap, true);

			// frames at a pace the helper's threads keep up with
			Func<Func<bool>, float, bool> paced = (done, seconds) => GameTests.RunUntil(() => { Thread.Sleep(2); return done(); }, seconds);
			Assert.True(paced(() => File.Exists(Path.Combine(root, "speech.log")) && SpeechLog().Contains("text=Saint Thomas Tower, ready for the test"), 20));
			Assert.Contains("SPEAK gender=Female voice=Stand-in Female volume=40 rate=3 pitch=+5Hz text=Saint Thomas Tower, ready for the test", SpeechLog());

			string cmd = ap._name + " TAXI TO RUNWAY 28 VIA A";
			GameTests.Play("!hold LeftShift");
			Assert.True(paced(() => game.cmdwin.if_cmd.text == cmd, 40));
			GameTests.Play("!release LeftShift");
			Assert.Contains("CMD: " + cmd, game.cmdwin.txt_history.text);
		}
	}
}
