using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	// Issue 10: the mm windows (build/mmwindow/mmwindow.exe -adirs|-dbrite|-strip) and the game's MMServer, over
	// loopback port 22225. One test per job: this test run is the game (the engine afresh, as in GameTests) and the
	// windows are child processes played with console lines (or started by the game's own window buttons), or the
	// test speaks the protocol itself. Then the rules: with an mm window in this process (MMBase, MMClient) against
	// a test server that plays the game's part, and, where a fault would end a process (this test host lets
	// exceptions on other threads pass), with the window or the game as a process of its own.
	// The port is fixed in the code: each test runs on a loopback of its own (PrivateLoopback, entered and left on
	// the test's thread), so it neither meets a game running on this machine nor is met by one. Waits are in real
	// seconds: the windows follow the clock.
	[Collection("Game")]
	public class MMTests : GameTestBase
	{
		const string COMPANY = "LightSpotsMMTests";
		const int PORT = 22225;

		// windows the game started
		readonly List<int> orphans = new List<int>();

		public MMTests()
			: base(COMPANY)
		{
			SceneManager.AddScene(Program.SCENE_MMWINDOW, "mmwindow", MMWindow.Scene);
		}

		public override void Dispose()
		{
			foreach (int pid in orphans)
				try
				{
					Process.GetProcessById(pid).Kill();
				}
				catch (ArgumentException)
				{
				}
				catch (InvalidOperationException)
				{
				}
			base.Dispose();
		}

		static string Build(string path)
		{
			return Path.Combine(Path.GetDirectoryName(GameTests.Repo("001_LightSpots")), "build", path);
		}

		// Frames of this process (with a breath for the sockets' threads) until done, or false after that many
		// real seconds.
		static bool Pump(Func<bool> done, double seconds)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!done())
			{
				if (clock.Elapsed.TotalSeconds > seconds)
					return false;
				Player.Frame();
				Thread.Sleep(1);
			}
			return true;
		}

		// Console lines; a pointer line takes the frames its press needs.
		static void Do(params string[] lines)
		{
			foreach (string line in lines)
			{
				GameTests.Play(line);
				while (ConsolePlayer.pointerBusy)
					Player.Frame();
			}
		}

		// The game in TIST at 09:00: SBS4103 waits at its stand with its departure strip.
		static Game StartGame()
		{
			GameTests.Boot();
			Do("!click tgl_tutorial off", "!click 28 on", "!click 10 off", "!pick dd_time 09:00", "!click btn_play");
			return GameTests.Load();
		}

		static Airplane Plane(string name)
		{
			return Game.instance.airplanes.First(a => a._name == name);
		}

		// ---- a child process: an mm window, or the game ----

		// Prints the window's screen every half second, while the game runs its frames, until a new screen line
		// has that text. Twice, on two frames running: a window empties its last reply as it sends the next request,
		// every few frames, and a print every half second could keep meeting those frames.
		static string Screen(Child w, string text, double seconds = 10)
		{
			int from = w.Lines(text).Count;
			string found = null;
			Stopwatch clock = new Stopwatch();
			Pump(() =>
			{
				if (!clock.IsRunning || clock.Elapsed.TotalSeconds > 0.5)
				{
					w.Type("!screen", "!screen");
					clock.Restart();
				}
				List<string> seen = w.Lines(text);
				found = seen.Count > from ? seen[from] : null;
				return found != null;
			}, seconds);
			return found;
		}

		Child Open(string kind)
		{
			return Run("mmwindow/mmwindow.exe", "-" + kind + " -console");
		}

		// ---- the test as a window: the protocol spoken on a socket of its own ----

		sealed class Peer : IDisposable
		{
			readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			readonly StringBuilder got = new StringBuilder();

			public Peer()
			{
				socket.Connect(IPAddress.Loopback, PORT);
				socket.NoDelay = true;
				socket.ReceiveTimeout = 10000;
			}

			// What arrives until the text so far is whole by done (the game does not run meanwhile: the
			// replies come from the socket's thread).
			public string Read(Func<string, bool> done)
			{
				byte[] buffer = new byte[65536];
				while (!done(got.ToString()))
				{
					int n = socket.Receive(buffer);
					if (n == 0)
						throw new IOException("closed by the game after: " + got);
					got.Append(Encoding.ASCII.GetString(buffer, 0, n));
				}
				string reply = got.ToString();
				got.Length = 0;
				return reply;
			}

			public string Ask(string request, Func<string, bool> done)
			{
				socket.Send(Encoding.ASCII.GetBytes(request));
				return Read(done);
			}

			// A reply to a radar request: status, '%', plane list, '%'.
			public string Radar(string request)
			{
				return Ask(request, s => s.Contains("#PLANES*") && s.EndsWith("%"));
			}

			public bool closed { get { return socket.Poll(2000000, SelectMode.SelectRead) && socket.Available == 0; } }

			// Gone with a goodbye: nothing more is sent.
			public void Leave()
			{
				socket.Shutdown(SocketShutdown.Send);
			}

			// Gone without a word: the connection is reset.
			public void Reset()
			{
				socket.LingerState = new LingerOption(true, 0);
				socket.Close();
			}

			public void Dispose()
			{
				socket.Close();
			}
		}

		static string[] Records(string reply)
		{
			string list = reply.Substring(reply.IndexOf("#PLANES*") + 8).TrimEnd('%');
			return list.Split(new[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
		}

		// ---- the game's part played by the test, for an mm window in this process ----

		sealed class FakeGame : IDisposable
		{
			readonly TcpListener listener = new TcpListener(IPAddress.Loopback, PORT);
			Socket peer;
			readonly StringBuilder pending = new StringBuilder();
			public readonly List<string> requests = new List<string>();
			Func<string, string> answering = r => null;
			string waiting;

			// How the game answers from now on; a request left without an answer gets it now.
			public Func<string, string> answer
			{
				set
				{
					answering = value;
					if (waiting != null)
						Answer(waiting);
				}
			}

			void Answer(string request)
			{
				string reply = answering(request);
				waiting = reply == null ? request : null;
				if (reply != null)
					Send(reply);
			}

			public FakeGame()
			{
				listener.Start();
			}

			// The window's requests so far, each answered; called between frames.
			public void Serve()
			{
				if (listener.Pending())
				{
					// a window (again, after the last went): a new connection
					if (peer != null)
						peer.Close();
					peer = listener.AcceptSocket();
					peer.NoDelay = true;
					pending.Length = 0;
					waiting = null;
					requests.Clear();
					Send("CONNECTED");
				}
				while (peer != null && peer.Available > 0)
				{
					byte[] buffer = new byte[4096];
					pending.Append(Encoding.ASCII.GetString(buffer, 0, peer.Receive(buffer)));
					string all = pending.ToString();
					int end;
					while ((end = all.IndexOf('%')) >= 0)
					{
						string request = all.Substring(0, end + 1);
						all = all.Substring(end + 1);
						requests.Add(request);
						Answer(request);
					}
					pending.Length = 0;
					pending.Append(all);
				}
			}

			public void Send(string text)
			{
				peer.Send(Encoding.ASCII.GetBytes(text));
			}

			public void Dispose()
			{
				if (peer != null)
					peer.Close();
				listener.Stop();
			}
		}

		// Window frames, the test server answering between them.
		static bool Pump(FakeGame game, Func<bool> done, double seconds)
		{
			return Pump(() =>
			{
				game.Serve();
				return done();
			}, seconds);
		}

		// An mm window of that kind in this process, as mmwindow.exe builds it (the kind and its refresh rate set
		// as its command line would).
		static MMBase OpenHere(MMBase.WINTYPE kind, float refresh)
		{
			Player.LoadFirstScene(Program.SCENE_MMWINDOW);
			MMBase mm = MMBase.instance;
			mm.wintype = kind;
			mm.refresh_rate = refresh;
			return mm;
		}

		static readonly string Airfield = File.ReadAllText(Path.Combine(GameTests.Repo("001_LightSpots"), "Resources", "airfields", "tist.xml"));

		// Connected and past the first sync (the airfield built for the radars), the first radar request in.
		static void Sync(FakeGame game, MMBase mm, string radar)
		{
			game.answer = r => r == "#AIRFIELD%" ? "#AIRFIELD*" + Airfield + "%" : null;
			Assert.True(Pump(game, () => game.requests.Contains(radar), 10), string.Join(" ", game.requests));
			Assert.Equal(MMBase.STATE.UPDATER, mm.state);
			// on the first connect, not giving up
			Assert.False(Player.quitRequested);
		}

		static Airplane Shown(string name)
		{
			GameObject go = GameObject.Find(name);
			return go != null ? go.GetComponent<Airplane>() : null;
		}

		// ================= jobs =================

		[Fact]
		public void TheGameServesWindowsFromTheBootSceneOn()
		{
			using (new PrivateLoopback())
			{
				GameTests.Boot();
				using (Peer menu = new Peer())
				{
					Assert.Equal("CONNECTED", menu.Read(s => s == "CONNECTED"));
					Assert.Equal("#WAIT%", menu.Ask("#AIRFIELD%", s => s.EndsWith("%")));
					// outside a game the windows are let go, once the game has listed the window
					Assert.True(GameTests.RunUntil(() => menu.closed, 5));
				}

				Do("!click tgl_tutorial off", "!click 28 on", "!click 10 off", "!pick dd_time 09:00", "!click btn_play");
				Assert.True(GameTests.RunUntil(() => Game.instance != null && Game.instance.loading, 5));
				using (Peer peer = new Peer())
				{
					Assert.Equal("CONNECTED", peer.Read(s => s == "CONNECTED"));
					Assert.Equal("#LOADING%", peer.Ask("#AIRFIELD%", s => s.EndsWith("%")));

					Game game = GameTests.Load();
					Assert.Equal("#AIRFIELD*" + game.airfield.xmlairfield + "%", peer.Ask("#AIRFIELD%", s => s.EndsWith("%") && s.Length > 11));
					// the plane lists asked for are built at the next frame
					Player.Frame();
					Airplane sbs = Plane("SBS4103");

					string strip = peer.Radar("#RADAR_STRIP*0%");
					Assert.StartsWith("#STATUS*-;2;1%#PLANES*", strip);
					StripItem si = sbs._showstrip;
					Assert.Equal(new[] { string.Join(";", "SBS4103", "1", ((int)sbs._owner).ToString(), si.col1.text, si.col2.text, si.col3.text, si.col4.text, si.col5.text, si.col5_b.text, "0") },
						Records(strip));

					string adirs = peer.Radar("#RADAR_ADIRS*0%");
					Assert.StartsWith("#STATUS*-;2;1;" + AdirsDetect.adirs_roads + ";00;-1;-1;0%#PLANES*", adirs);
					Assert.Contains(string.Join(";", "SBS4103", sbs._pos.x.ToString(), sbs._pos.y.ToString(), sbs._alt.ToString(), sbs._rot.ToString(), ((int)sbs._owner).ToString()), Records(adirs));

					Assert.Equal("#STATUS*-;2;1;28%#PLANES*%", peer.Radar("#RADAR_DBRITE*0%"));

					// a click in a window selects in the game; a held LeftControl there holds push-to-talk here
					Assert.Equal("#SELECT_OK%", peer.Ask("#SELECT*SBS4103%", s => s.EndsWith("%")));
					Player.Frame();
					Assert.Same(sbs, game.cmdwin.cap);
					adirs = peer.Radar("#RADAR_ADIRS*1%");
					Assert.StartsWith("#STATUS*SBS4103;2;1;", adirs);
					Assert.Contains(";SBS4103:" + sbs._route.Count, adirs);
					Assert.Equal(0.4f, TowerSpeak.mm_shift);
					Player.Frame();
					Assert.Equal("1", Registry.GetValue(TowerSpeak.REGROOT, "recogbutton", ""));
				}
				// a window that leaves is let go in the game too
				using (Peer left = new Peer())
				{
					left.Read(s => s == "CONNECTED");
					left.Leave();
					Assert.True(left.closed, "the game keeps the connection its window left");
				}
			}
		}

		[Fact]
		public void WindowsShowTheGamesPlanesFollowThemAndSelectInTheGame()
		{
			using (new PrivateLoopback())
			{
				Game game = StartGame();
				Airplane sbs = Plane("SBS4103");
				Child adirs = Open("adirs");
				Child strip = Open("strip");

				Assert.True(Pump(() => adirs.Saw("Airfield loaded: "), 45), adirs.ToString());
				Assert.Contains("Airfield loaded: " + game.airfield.roads.Count, adirs.ToString());
				// the title and saved geometry are Windows' own: here the calls fail and the window goes on
				Assert.True(adirs.Saw("Exception: EntryPointNotFoundException: GetActiveWindow") || adirs.Saw("Exception: DllNotFoundException"));
				Assert.True(Screen(adirs, "GUICamera/ADIRS/content/office/planes/adirs_item(Clone)/text/txt_name: SBS4103") != null, adirs.ToString());
				Assert.True(Screen(strip, "GUICamera/STRIP/Canvas/content/departures/list/strip_departure(Clone)/col1: " + sbs._showstrip.col1.text.Replace("\n", " | ")) != null, strip.ToString());

				// pushed back, it moves here and there
				Vector3 stand = sbs._pos;
				Do("!pick dpd_speed 16x", "!type if_cmd " + sbs._name + " PUSHBACK APPROVED, EXPECT RUNWAY 28");
				Assert.True(Pump(() => (sbs._pos - stand).magnitude > 20, 20), game.cmdwin.txt_history.text);

				// a click on its tag there selects it here (the window takes no input in its first second); the window
				// then has its route
				adirs.Type("!wait 1", "!click ADIRS/SBS4103");
				Assert.True(Pump(() => game.cmdwin.cap == sbs, 10), adirs.ToString());
				string shown = Screen(adirs, "MMBase/labels/txt_clienttext: #STATUS*SBS4103;");
				Assert.True(shown != null, adirs.ToString());
				Assert.Matches(";SBS4103:[1-9][0-9]*:", shown);
				string[] rec = shown.Substring(shown.IndexOf("#PLANES*SBS4103;") + 8).Split(';');
				Assert.True(new Vector2(float.Parse(rec[1], CultureInfo.InvariantCulture) - stand.x, float.Parse(rec[2], CultureInfo.InvariantCulture) - stand.y).magnitude > 20, shown);

				// the game goes back to the menu: the windows quit (the strip board within 2 s; a radar keeps 10 s
				// from loading the airfield)
				SceneManager.LoadScene(Program.SCENE_MENU);
				Assert.True(Pump(() => strip.process.HasExited, 10), strip.ToString());
				Assert.Equal(0, strip.process.ExitCode);
			}
		}

		[Fact]
		public void WindowButtonsStartTheWindowsTheCodeNamesAndTurnTheirOwnOff()
		{
			using (new PrivateLoopback())
			{
				Game game = StartGame();
				// the windows are started at dataPath/../mmwindow/mmwindow.exe, the build's lay-out, with a home of
				// their own; what they print goes to a file
				Application.dataPath = Build("LightSpots_Data");
				string home = Environment.GetEnvironmentVariable("HOME");
				Environment.SetEnvironmentVariable("HOME", Folder());
				string printed = Path.Combine(Directory.CreateDirectory(Folder()).FullName, "windows.log");
				int me = Process.GetCurrentProcess().Id;
				try
				{
					using (new ChildOutput(printed))
						Do("!click ADIRS/btn_window", "!click DBRITE/btn_window", "!click STRIP/btn_window");
				}
				finally
				{
					Environment.SetEnvironmentVariable("HOME", home);
				}
				// a child shows its command line once it has started mono
				Pump(() => Children(me).Count == 3, 5);
				orphans.AddRange(Children(me));
				Assert.False(game.cmdwin.tgl_adirs.isOn || game.cmdwin.tgl_dbrite.isOn || game.cmdwin.tgl_strip.isOn);
				string exe = Application.dataPath + "/../mmwindow/mmwindow.exe";
				Assert.Equal(new[] { "-adirs", "-dbrite", "-strip" }, orphans.Select(pid => CommandLine(pid)).Select(c =>
				{
					Assert.Contains(exe, c);
					return c.Substring(c.IndexOf(exe) + exe.Length).Trim();
				}).OrderBy(a => a));

				// all three connect to the game; the radars build its airfield
				Func<string, int> count = text => ChildOutput.Read(printed).Split('\n').Count(l => l.StartsWith(text));
				Assert.True(Pump(() => count("Client connected") == 3 && count("Airfield loaded: " + game.airfield.roads.Count) == 2, 15), ChildOutput.Read(printed));
				Assert.DoesNotContain("Unhandled Exception", ChildOutput.Read(printed));
			}
		}

		// The mm windows this process started (its own children running mmwindow.exe).
		static List<int> Children(int parent)
		{
			List<int> found = new List<int>();
			foreach (string dir in Directory.GetDirectories("/proc"))
			{
				int pid;
				if (!int.TryParse(Path.GetFileName(dir), out pid))
					continue;
				try
				{
					string stat = File.ReadAllText(dir + "/stat");
					int ppid = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
					if (ppid == parent && CommandLine(pid).Contains("mmwindow.exe") && !Zombie(pid))
						found.Add(pid);
				}
				catch (IOException)
				{
				}
			}
			return found;
		}

		static string CommandLine(int pid)
		{
			return File.ReadAllText("/proc/" + pid + "/cmdline").Replace('\0', ' ').Trim();
		}

		static bool Zombie(int pid)
		{
			try
			{
				string stat = File.ReadAllText("/proc/" + pid + "/stat");
				return stat.Substring(stat.LastIndexOf(')') + 2).StartsWith("Z");
			}
			catch (IOException)
			{
				return true;
			}
		}

		// ================= rules =================

		// A reply counts once its last character is '%': the airfield and a radar reply arriving in two pieces are
		// taken only when whole; the bare greeting starts the first sync.
		[Fact]
		public void RepliesAreTakenWholeUpToTheirPercentSign()
		{
			using (new PrivateLoopback())
			{
				using (FakeGame game = new FakeGame())
				{
					MMBase mm = OpenHere(MMBase.WINTYPE.ADIRS, 0.05f);
					string half = Airfield.Substring(0, Airfield.Length / 2);
					game.answer = r => r == "#AIRFIELD%" ? "#AIRFIELD*" + half : null;
					Assert.True(Pump(game, () => mm.GetComponent<MMClient>().recv.Length == 10 + half.Length, 10));
					Pump(game, () => false, 0.3);
					Assert.Null(mm.af);
					Assert.False(mm.adirs.activeSelf);
					game.Send(Airfield.Substring(half.Length) + "%");
					Assert.True(Pump(game, () => game.requests.Contains("#RADAR_ADIRS*0%"), 10));
					Assert.Equal(new Airfield(Airfield, false).roads.Count, mm.af.roads.Count);
					Assert.True(mm.adirs.activeSelf);

					game.Send("#STATUS*-;2;1;;00;-1;-1;0%#PLANES*SBS4103;10;2");
					Assert.True(Pump(game, () => mm.GetComponent<MMClient>().recv.EndsWith(";10;2"), 10));
					Pump(game, () => false, 0.3);
					Assert.Null(Shown("SBS4103"));
					int asked = game.requests.Count;
					game.Send("0;0;90;1*%");
					Assert.True(Pump(game, () => Shown("SBS4103") != null, 10));
					Assert.Equal(new Vector3(10, 20, 0), Shown("SBS4103")._pos);
					// and the next request follows the whole reply
					Assert.True(Pump(game, () => game.requests.Count > asked, 10));
					Assert.Equal("#RADAR_ADIRS*0%", game.requests.Last());
				}
			}
		}

		// The status before the plane list: the game's selected plane, its controller, speed-up; for ADIRS the
		// command text (the roads it names drawn), the selected plane's route, stands and action.
		[Fact]
		public void TheStatusFieldsSetTheSelectionControllerSpeedAndRoute()
		{
			using (new PrivateLoopback())
			{
				using (FakeGame game = new FakeGame())
				{
					MMBase mm = OpenHere(MMBase.WINTYPE.ADIRS, 0.05f);
					Sync(game, mm, "#RADAR_ADIRS*0%");
					string planes = "%#PLANES*SBS4103;-600;-869;0;90;1*AAL1404;100;50;0;0;1*%";
					game.answer = r => r.StartsWith("#RADAR_ADIRS*") ? "#STATUS*SBS4103;1;4;SBS4103 TAXI TO RUNWAY 28 VIA B;SBS4103:2:1.5:2:3:-4;3;2;1" + planes : null;
					Assert.True(Pump(game, () => mm.current_plane != null, 10));

					Airplane sbs = Shown("SBS4103");
					Assert.Same(sbs, mm.current_plane);
					Assert.Equal(Airplane.OWNER.OWNER_GROUND, Settings.instance.controller);
					Assert.Equal(4f, mm.speedup);
					Assert.Equal(new[] { new Vector3(1.5f, 2, 0), new Vector3(3, -4, 0) }, sbs._route);
					Assert.Same(mm.af.roads[1], sbs._terminal);
					Assert.Same(mm.af.roads[2], sbs._globalterminal);
					Assert.Equal((Airplane.ACTIONS)1, sbs._action);
					Assert.NotEmpty(mm.detector.GetComponent<RenderLine>().points);

					// nothing selected in the game: none here
					game.answer = r => r.StartsWith("#RADAR_ADIRS*") ? "#STATUS*-;2;1;;00;-1;-1;0" + planes : null;
					Assert.True(Pump(game, () => mm.current_plane == null, 10));
					Assert.Equal(Airplane.OWNER.OWNER_BOTH, Settings.instance.controller);
					Assert.Empty(mm.detector.GetComponent<RenderLine>().points);

					// a road picked here has no command window to go to
					mm.detector.SearchRoad(Vector3.zero);
					Assert.Null(mm.detector.selected);
				}
			}
		}

		// Each record is one plane: on the radars its place, height, heading and owner (DBRITE also its speed and
		// whether it departs), at 99.5 and up on DBRITE, below on ADIRS; on the strip board its strip. The DBRITE
		// status carries the runways in use.
		[Fact]
		public void RecordsBecomePlanesOnTheRadarsAndStrips()
		{
			using (new PrivateLoopback())
			{
				using (FakeGame game = new FakeGame())
				{
					MMBase mm = OpenHere(MMBase.WINTYPE.DBRITE, 0.05f);
					Sync(game, mm, "#RADAR_DBRITE*0%");
					game.answer = r => r.StartsWith("#RADAR_DBRITE*") ? "#STATUS*-;2;1;10,28%#PLANES*AAL1405;-5000;1200;3000;270;0;140;0*JBU1004;800;-20;150.5;95;0;160;1*%" : null;
					Assert.True(Pump(game, () => Shown("JBU1004") != null, 10));
					Airplane aal = Shown("AAL1405");
					Assert.Equal(new Vector3(-5000, 1200, 0), aal._pos);
					Assert.Equal(3000f, aal._alt);
					Assert.Equal(270f, aal._rot);
					Assert.Equal(Airplane.OWNER.OWNER_TOWER, aal._owner);
					Assert.Equal(140f, aal._lv);
					Assert.False(aal._departure);
					Assert.True(Shown("JBU1004")._departure);
					Assert.Same(aal, aal._dbi.link);
					Assert.Equal(new[] { "10", "28" }, Settings.instance.runways);
					Assert.Equal(2, Dbrite.instance.planesroot.childCount);

					Player.Reset();
					mm = OpenHere(MMBase.WINTYPE.ADIRS, 0.05f);
					Sync(game, mm, "#RADAR_ADIRS*0%");
					game.answer = r => r.StartsWith("#RADAR_ADIRS*") ? "#STATUS*-;2;1;;00;-1;-1;0%#PLANES*SBS4103;-600;-869;0;90;1*AAL1405;-5000;1200;3000;270;0*%" : null;
					Assert.True(Pump(game, () => Shown("AAL1405") != null, 10));
					Assert.Equal(Airplane.OWNER.OWNER_GROUND, Shown("SBS4103")._owner);
					Assert.Same(Shown("SBS4103"), Shown("SBS4103")._adi.link);
					Assert.Null(Shown("AAL1405")._adi);
					Assert.Equal(1, Adirs.instance.planesroot.childCount);

					Player.Reset();
					mm = OpenHere(MMBase.WINTYPE.STRIP, 0.05f);
					game.answer = r => r.StartsWith("#RADAR_STRIP*") ? "#STATUS*-;2;1%#PLANES*SBS4103;1;1;SBS4103\nAT7\n3341;0930\n\n0001;TIST\nTJSJ;-\n\n-;28;;1*AAL1405;0;0;AAL1405\nB738\n1234;1405\n3000\n0002;KMIA\nTIST;-;;;0*%" : null;
					Assert.True(Pump(game, () => Shown("AAL1405") != null, 10));
					StripItem dep = Shown("SBS4103")._showstrip;
					StripItem arr = Shown("AAL1405")._showstrip;
					Assert.Same(mm.timetablewin.dep_root, dep.transform.parent);
					Assert.Same(mm.timetablewin.arr_root, arr.transform.parent);
					Assert.Equal(new[] { "SBS4103\nAT7\n3341", "0930\n\n0001", "TIST\nTJSJ", "-\n\n-", "28", "" },
						new[] { dep.col1.text, dep.col2.text, dep.col3.text, dep.col4.text, dep.col5.text, dep.col5_b.text });
					Assert.True(dep.cleared_checkmark.activeSelf);
					Assert.False(arr.cleared_checkmark.activeSelf);
					Assert.Equal(Airplane.OWNER.OWNER_TOWER, Shown("AAL1405")._owner);
				}
			}
		}

		// A plane the game no longer sends goes, with its object, its radar tag and its strip.
		[Fact]
		public void PlanesMissingFromAReplyGoWithTheirObjects()
		{
			using (new PrivateLoopback())
			{
				using (FakeGame game = new FakeGame())
				{
					MMBase mm = OpenHere(MMBase.WINTYPE.ADIRS, 0.05f);
					Sync(game, mm, "#RADAR_ADIRS*0%");
					string both = "#STATUS*-;2;1;;00;-1;-1;0%#PLANES*SBS4103;-600;-869;0;90;1*AAL1404;100;50;0;0;1*%";
					game.answer = r => r.StartsWith("#RADAR_ADIRS*") ? both : null;
					Assert.True(Pump(game, () => Shown("AAL1404") != null, 10));
					Assert.Equal(2, Adirs.instance.planesroot.childCount);
					game.answer = r => r.StartsWith("#RADAR_ADIRS*") ? "#STATUS*-;2;1;;00;-1;-1;0%#PLANES*SBS4103;-600;-869;0;90;1*%" : null;
					Assert.True(Pump(game, () => GameObject.Find("AAL1404") == null, 10));
					Assert.NotNull(Shown("SBS4103"));
					Assert.Equal(new[] { "SBS4103" }, mm.airplanes.Select(a => a.name));
					Assert.Equal(1, Adirs.instance.planesroot.childCount);

					Player.Reset();
					mm = OpenHere(MMBase.WINTYPE.STRIP, 0.05f);
					game.answer = r => r.StartsWith("#RADAR_STRIP*") ? "#STATUS*-;2;1%#PLANES*SBS4103;1;1;a;b;c;d;e;f;0*AAL1405;0;0;a;b;c;d;e;f;0*%" : null;
					Assert.True(Pump(game, () => Shown("AAL1405") != null, 10));
					Assert.Equal(1, mm.timetablewin.arr_root.childCount);
					game.answer = r => r.StartsWith("#RADAR_STRIP*") ? "#STATUS*-;2;1%#PLANES*SBS4103;1;1;a;b;c;d;e;f;0*%" : null;
					Assert.True(Pump(game, () => GameObject.Find("AAL1405") == null, 10));
					Assert.Equal(0, mm.timetablewin.arr_root.childCount);
					Assert.Equal(1, mm.timetablewin.dep_root.childCount);
				}
			}
		}

		// Without a game to connect to, a window gives up after three failed connects: it quits.
		[Fact]
		public void AWindowQuitsAfterThreeFailedConnects()
		{
			using (new PrivateLoopback())
			{
				Child strip = Open("strip");
				Assert.True(strip.process.WaitForExit(15000), strip.ToString());
				Assert.True(strip.Saw("MMconnection errcnt: 4"), strip.ToString());
				Assert.False(strip.Saw("MMconnection errcnt: 5"));
				Assert.Equal(0, strip.process.ExitCode);
			}
		}

		// A window that drops its connection (reset, no goodbye) leaves the game running and serving the others:
		// the game here is the built program, in TIST.
		[Fact]
		public void AWindowGoneWithoutAWordLeavesTheGameServing()
		{
			using (new PrivateLoopback())
			{
				Child game = Run("LightSpots.exe", "-batchmode");
				game.Type("!wait 1", "!click tgl_tutorial off", "!click 28 on", "!click 10 off", "!pick dd_time 09:00", "!click btn_play");
				string reply = null;
				Assert.True(Pump(() => (reply = Served("#RADAR_STRIP*0%")).StartsWith("#STATUS*"), 30), game.ToString());

				Peer gone = new Peer();
				gone.Read(s => s == "CONNECTED");
				gone.Radar("#RADAR_STRIP*0%");
				gone.Reset();
				Thread.Sleep(500);
				using (Peer peer = new Peer())
				{
					Assert.Equal("CONNECTED", peer.Read(s => s == "CONNECTED"));
					// a reply carries the list built after the request before
					peer.Radar("#RADAR_STRIP*0%");
					Thread.Sleep(200);
					Assert.Contains("#PLANES*SBS4103;", peer.Radar("#RADAR_STRIP*0%"));
				}
				Assert.False(game.process.HasExited, game.ToString());
			}
		}

		// One request to a game in another process, on a connection of its own: the reply, or what the game did.
		static string Served(string request)
		{
			try
			{
				using (Peer peer = new Peer())
				{
					peer.Read(s => s == "CONNECTED");
					return peer.Ask(request, s => s.EndsWith("%"));
				}
			}
			catch (Exception e) when (e is SocketException || e is IOException)
			{
				Thread.Sleep(200);
				return e.Message;
			}
		}
	}

	// What the processes started meanwhile print: this process's standard output (fd 1) points at a file while they
	// start, so they inherit it (the game starts its windows without taking their output).
	sealed class ChildOutput : IDisposable
	{
		[DllImport("libc", SetLastError = true)]
		static extern int dup(int fd);
		[DllImport("libc", SetLastError = true)]
		static extern int dup2(int fd, int fd2);
		[DllImport("libc", SetLastError = true)]
		static extern int open(string path, int flags, int mode);
		[DllImport("libc", SetLastError = true)]
		static extern int close(int fd);

		const int O_WRONLY = 1, O_CREAT = 0x40, O_APPEND = 0x400;
		readonly int saved;

		public ChildOutput(string path)
		{
			saved = dup(1);
			int file = open(path, O_WRONLY | O_CREAT | O_APPEND, 420);
			if (saved < 0 || file < 0)
				throw new IOException("cannot redirect standard output to " + path);
			dup2(file, 1);
			close(file);
		}

		public static string Read(string path)
		{
			using (FileStream f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (StreamReader r = new StreamReader(f))
				return r.ReadToEnd();
		}

		public void Dispose()
		{
			dup2(saved, 1);
			close(saved);
		}
	}

	// The loopback the mm tests run on: the test's thread moves into a network namespace of its own (Linux, with
	// the right to), whose loopback no other program shares; the windows it starts are in there with it. Without
	// the right the machine's loopback is used, once no other program (a game running) holds the port.
	sealed class PrivateLoopback : IDisposable
	{
		[DllImport("libc", SetLastError = true)]
		static extern int unshare(int flags);
		[DllImport("libc", SetLastError = true)]
		static extern int setns(int fd, int nstype);
		[DllImport("libc", SetLastError = true)]
		static extern int open(string path, int flags);
		[DllImport("libc", SetLastError = true)]
		static extern int close(int fd);
		[DllImport("libc", SetLastError = true)]
		static extern int socket(int domain, int type, int protocol);
		[DllImport("libc", SetLastError = true)]
		static extern int ioctl(int fd, UIntPtr request, byte[] ifreq);

		const int CLONE_NEWNET = 0x40000000;
		const int O_CLOEXEC = 0x80000;
		const uint SIOCGIFFLAGS = 0x8913, SIOCSIFFLAGS = 0x8914;

		int home = -1;

		public PrivateLoopback()
		{
			try
			{
				home = open("/proc/thread-self/ns/net", O_CLOEXEC);
				if (home >= 0 && unshare(CLONE_NEWNET) == 0)
				{
					if (LoopbackUp())
						return;
					setns(home, CLONE_NEWNET);
				}
			}
			catch (DllNotFoundException)
			{
			}
			catch (EntryPointNotFoundException)
			{
			}
			Leave();
			WaitForPort();
		}

		// lo is down in a new namespace: up it goes (SIOCGIFFLAGS, then SIOCSIFFLAGS with IFF_UP).
		static bool LoopbackUp()
		{
			int s = socket(2, 2, 0);
			if (s < 0)
				return false;
			byte[] ifreq = new byte[40];
			ifreq[0] = (byte)'l';
			ifreq[1] = (byte)'o';
			bool up = ioctl(s, (UIntPtr)SIOCGIFFLAGS, ifreq) == 0;
			ifreq[16] |= 1;
			up = up && ioctl(s, (UIntPtr)SIOCSIFFLAGS, ifreq) == 0;
			close(s);
			return up;
		}

		static void WaitForPort()
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (true)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 22225);
				try
				{
					probe.Start();
					probe.Stop();
					return;
				}
				catch (SocketException)
				{
					if (clock.Elapsed.TotalSeconds > 60)
						throw new InvalidOperationException("port 22225 is held by another program (a game running?)");
					Thread.Sleep(500);
				}
			}
		}

		void Leave()
		{
			if (home >= 0)
			{
				close(home);
				home = -1;
			}
		}

		public void Dispose()
		{
			if (home >= 0)
				setns(home, CLONE_NEWNET);
			Leave();
		}
	}
}
