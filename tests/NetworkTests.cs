using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// Issue 11: two games on this machine over loopback TCP. This test run is one game (the joining client, with the
	// engine afresh as in GameTests); the other is build/LightSpots.exe as a child process hosting on a test port,
	// played with console lines on its standard input and read from its standard output. Both follow the clock
	// while a network peer runs, so the waits here are in real seconds. Then the rules the jobs rest on.
	[Collection("Game")]
	public class NetworkTests : GameTestBase
	{
		const string COMPANY = "LightSpotsNetworkTests";
		const string ADDRESS = "127.0.0.1";
		// Not UNet's 7777: a test port of its own for each test, so no socket of an earlier test is in the way.
		const int PORT = 27790;

		public NetworkTests()
			: base(COMPANY)
		{
		}

		// The other game: the built program in batch mode on the port.
		Child Other(int port)
		{
			return Run("LightSpots.exe", "-batchmode -port " + port);
		}

		// Frames until done or that many real seconds have passed.
		static bool Within(double seconds, Func<bool> done)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!done())
			{
				if (clock.Elapsed.TotalSeconds > seconds)
					return false;
				Player.Frame();
				// alone, the frames run as fast as they go: give the other game time
				if (!NetworkClient.active)
					Thread.Sleep(1);
			}
			return true;
		}

		static void RunReal(double seconds)
		{
			Within(seconds, () => false);
		}

		// Console lines, one a frame; a key the line tapped (Return after typing) is let go after its frame, as the
		// console player does at the next frame.
		static void Play(params string[] lines)
		{
			foreach (string line in lines)
			{
				GameTests.Play(line);
				ConsolePlayer.Apply("!release Return");
			}
		}

		static Menu_Multiairport MultiplayerPanel()
		{
			Play("!click btn_multi_game");
			return Menu_Multiairport.instance;
		}

		// The other game hosts as that controller; this one joins by address. Returns once connected.
		Child HostAndJoin(int port, string controller)
		{
			GameTests.Boot();
			Child host = Other(port);
			Assert.True(Within(30, () => host.Saw("Menu Airport Awake")), host.ToString());
			// (after the menu's first frame: SideMenu.Start opens the new-game panel)
			host.Type("!wait 0.1", "!click btn_multi_game", "!click btn_host", "!pick dd_controller " + controller);
			Assert.True(Within(10, () => host.Saw("OnStartServer!")), host.ToString());
			// a player joins a moment later (one joining at the very frame the host starts gets the menu as it was
			// before the host's first update: as in UNet, the initial state does not call the level hook)
			RunReal(0.5);

			MultiplayerPanel();
			NetworkMgr.instance.networkPort = port;
			Play("!type if_ipnumber " + ADDRESS, "!click btn_join");
			Assert.True(Within(10, () => NetworkConnectionMgr.instance != null && NetworkConnectionMgr.instance.isActiveAndEnabled
				&& NetworkConnectionMgr.instance.isConnected()));
			return host;
		}

		// Play on this side (ready), then on the host; both load the level. Returns this side's Game once loaded.
		static Game PlayBoth(Child host, Action each = null)
		{
			Play("!click btn_play");
			Assert.True(NetworkConnectionMgr.instance.wanaready);
			// the ready flag goes with the next keep-alive
			RunReal(0.5);
			host.Type("!click btn_play");
			Assert.True(Within(60, () =>
			{
				if (each != null)
					each();
				return Game.instance != null && !Game.instance.loading && !Game.instance.faststart;
			}));
			Player.Frame();
			return Game.instance;
		}

		static string History(Game game)
		{
			return game.cmdwin.txt_history.text;
		}

		// ---- one test per job ----

		// Job 1: host, join by address, status, keep-alive and ready flag, drop back when the host goes.
		[Fact]
		public void JoinConnectsToTheHostAndDropsBackWhenItGoes()
		{
			Child host = HostAndJoin(PORT + 1, "Tower");
			Menu_Multiairport menu = Menu_Multiairport.instance;
			NetworkConnectionMgr ncm = NetworkConnectionMgr.instance;

			Assert.Equal(ADDRESS, PlayerPrefs.GetString("network_ip", ""));
			// the keep-alive commands start with the spawn: none is sent (and refused) while still connecting
			Assert.DoesNotContain("Send command attempted", log.ToString());
			Assert.Equal("Connected to " + ADDRESS, menu.txt_netstatus.text);
			Assert.False(menu.panel_setup.activeSelf);
			host.Type("!screen");
			Assert.True(Within(5, () => host.Saw("txt_netstatus: Player connected")));

			// The host's keep-alive (4 and a little more, every 0.2 s) holds the client's countdown up.
			RunReal(1.5);
			Assert.InRange(ncm.serverconnect, 3.8f, 4.1f);

			// Play on the host starts nothing until the client is ready.
			host.Type("!click btn_play");
			RunReal(1);
			Assert.False(host.Saw("Start Network Game Manager Server!"));
			Assert.Equal("menu", SceneManager.GetActiveScene().name);

			host.Type("!quit");
			Assert.True(Within(10, () => menu.panel_setup.activeSelf));
			// the status text follows at the next frame
			Player.Frame();
			Assert.Equal("Not connected", menu.txt_netstatus.text);
			Assert.False(NetworkClient.active);
			Assert.False(ncm.gameObject.activeSelf);
		}

		// Job 2: the host's choices appear on the client; Play on both sides starts the level on both.
		[Fact]
		public void HostsChoicesReachTheClientAndPlayStartsBoth()
		{
			Child host = HostAndJoin(PORT + 2, "Ground");
			Menu_Multiairport menu = Menu_Multiairport.instance;
			host.Type("!pick dd_time 09:00", "!pick dd_forecast Foggy", "!slide sld_traffic 50", "!click 10 on", "!click 28 off");

			Toggle rw10 = menu.runways.Single(r => r.name == "10").GetComponent<Toggle>();
			Toggle rw28 = menu.runways.Single(r => r.name == "28").GetComponent<Toggle>();
			Assert.True(Within(5, () => menu.dd_time.value == 9 && menu.dd_forecast.value == (int)Settings.FORECAST.FOGGY
				&& menu.sld_traffic.value == 50 && rw10.isOn && !rw28.isOn));
			// the opposite controller
			Assert.Equal((int)Airplane.OWNER.OWNER_TOWER, menu.dd_controller.value);
			Assert.Equal("TIST - Saint Thomas", NetworkMenu.instance.level_code);

			// the host's start flag stays up while the client loads: the client starts its level once (each start
			// applies a new runway list)
			HashSet<List<string>> starts = new HashSet<List<string>>();
			PlayBoth(host, () => starts.Add(Settings.instance.runways));
			Assert.Equal(2, starts.Count);
			Assert.Equal("TIST", SceneManager.GetActiveScene().name);
			Assert.Equal(Airplane.OWNER.OWNER_TOWER, Settings.instance.controller);
			Assert.Equal(9, Settings.instance.time);
			Assert.Equal(new[] { "10" }, Settings.instance.runways);
			Assert.True(host.Saw("Start Network Game Manager Server!"));
			Assert.True(host.Saw("Controller position: OWNER_GROUND"));
		}

		// Job 3: both pass each loading stage together; the server makes the planes, the client gets them with
		// their state, routes, strips and types.
		[Fact]
		public void BothLoadInLockStepAndTheClientGetsTheServersPlanes()
		{
			Child host = HostAndJoin(PORT + 3, "Tower");
			Play("!click btn_play");
			RunReal(0.5);
			host.Type("!click btn_play");
			// what this side saw of both sides' stages while it loaded
			List<int[]> stages = new List<int[]>();
			Assert.True(Within(60, () =>
			{
				Game g = Game.instance;
				if (g != null && NetworkGameManager.instance != null)
					stages.Add(new[] { g.loadingcnt, NetworkGameManager.instance.server_loadingcnt });
				return g != null && !g.loading && !g.faststart;
			}));
			foreach (int stage in new[] { 1, Game.LOAD_AIRPREFABS, Game.LOAD_GA, Game.LOAD_OUTGOING, Game.LOAD_ALLPLANES, Game.LOAD_EXPLANES })
				Assert.All(stages.Where(s => s[0] > stage), s => Assert.True(s[1] >= stage, "client past stage " + stage + " before the server"));
			Assert.True(Within(5, () => NetworkGameManager.instance.server_loadingcnt == Game.LOAD_FINISHED));

			Game game = Game.instance;
			List<string> created = host.Lines("CREATE SERVER AIRPLANE: ").Select(l => l.Substring(l.LastIndexOf(": ") + 2)).ToList();
			Assert.NotEmpty(created);
			Assert.Equal(created.OrderBy(n => n), game.airplanes.Select(a => a._name).OrderBy(n => n));
			Assert.Equal(NetworkGameManager.instance.airplane_cnt, game.airplanes.Count);
			RunReal(1);
			foreach (Airplane ap in game.airplanes)
			{
				string init = host.Lines("* " + ap._name + " => Init airplane").Single();
				Assert.Contains("code: " + ap._type._code + " ", init);
				Assert.Equal(ap._name, ap._timetable.plane);
				Assert.Contains(init.Contains("OWNER_TOWER") ? "OWNER_TOWER" : "OWNER_GROUND", ap._owner.ToString());
				// the incoming ones have their runway; every plane the server shows a strip for has one here
				if (init.Contains(" r: 28 "))
					Assert.Equal("28", ap._trgrunway.name);
				Assert.Equal(ap._netstrip, ap._showstrip != null);
			}
			Assert.Contains(game.airplanes, a => a._showstrip != null);
		}

		// Job 4: the roles; a command typed on the client runs on the server, messages about the client's planes
		// come back (message 48), hand-off, and deleting on the client deletes on the server.
		[Fact]
		public void ClientCommandsRunOnTheServerAndPlanesChangeHands()
		{
			Child host = HostAndJoin(PORT + 4, "Tower");
			Game game = PlayBoth(host);
			Assert.Equal(Airplane.OWNER.OWNER_GROUND, Settings.instance.controller);
			Assert.True(host.Saw("Controller position: OWNER_TOWER"), "controller " + host);

			Assert.True(Within(5, () => game.GetAirplane("AAL1404") != null));
			Airplane aal = game.GetAirplane("AAL1404");
			Assert.Equal(Airplane.OWNER.OWNER_GROUND, aal._owner);
			// the ground plane's call went to the ground controller's side
			Assert.True(Within(5, () => History(game).Contains("AAL1404: Saint Thomas Ground, AMERICAN 1404 requesting push and start.")), History(game));

			Play("!type if_cmd AAL1404 PUSHBACK APPROVED, EXPECT RUNWAY 28");
			Assert.True(Within(5, () => History(game).Contains("PUSHBACK APPROVED. AAL1404") && aal._state == Airplane.STATES.STATE_TO_RUNWAY), History(game));
			Assert.True(host.Saw("AAL1404 =>   PARSE CMD:  PUSHBACK APPROVED, EXPECT RUNWAY 28"), "parse " + host);
			// the taxi route the server worked out comes over, two points at a time, and the plane moves here as there
			Vector3 atGate = aal.GetComponent<NetworkAirplane>()._pos;
			Assert.True(Within(10, () => aal._route.Count > 1 && Vector3.Distance(atGate, aal.GetComponent<NetworkAirplane>()._pos) > 0.1f), "moves " + atGate + " " + aal.GetComponent<NetworkAirplane>()._pos + " " + aal._route.Count + " " + aal._state);

			// hand-off to the tower: the plane is the server's now, and says so there
			Play("!type if_cmd AAL1404 CONTACT TOWER");
			Assert.True(Within(5, () => aal._owner == Airplane.OWNER.OWNER_TOWER), host.ToString());
			Assert.True(host.Saw("ADD HISTORY: AAL1404 with you."), "with you " + host);

			// a tower plane is not the ground's to command: the server says so, here
			Play("!type if_cmd AAL1404 HOLD POSITION");
			Assert.True(Within(5, () => History(game).Contains("AAL1404: is not under your control!")), History(game));

			// the callsign alone in the field picks the plane and offers Delete
			int count = NetworkGameManager.instance.airplane_cnt;
			game.cmdwin.if_cmd.text = "AAL1404";
			Assert.True(Within(1, () => game.cmdwin.btn_delete.activeSelf));
			Assert.Same(aal, game.cmdwin.cap);
			Play("!click btn_delete");
			Assert.True(Within(5, () => NetworkGameManager.instance.airplane_cnt == count - 1));
			Assert.DoesNotContain(aal, game.airplanes);

			// this game closes: the host shows the connection-lost popup once the client's keep-alive has run out
			Player.Reset();
			Stopwatch clock = Stopwatch.StartNew();
			while (!host.Saw("pop_connlost/txt_connlost: CONNECTION LOST") && clock.Elapsed.TotalSeconds < 10)
			{
				host.Type("!screen");
				Thread.Sleep(500);
			}
			Assert.True(host.Saw("pop_connlost/txt_connlost: CONNECTION LOST"), "popup " + host);
		}

		// Job 5: clock, speed, lights, wind, weather, score and runways follow the server; no pause in network play; a
		// lost connection pauses and shows the popup, whose Quit goes back to the menu. Here the client is the tower.
		[Fact]
		public void SharedStateFollowsTheServerAndALostConnectionShowsThePopup()
		{
			Child host = HostAndJoin(PORT + 5, "Ground");
			Game game = PlayBoth(host);
			NetworkGameManager ngm = NetworkGameManager.instance;
			Assert.Equal(Airplane.OWNER.OWNER_TOWER, Settings.instance.controller);
			Assert.False(game.cmdwin.btn_pause.gameObject.activeSelf);

			host.Type("!pick dpd_speed 4x", "!click tgl_lights off");
			Assert.True(Within(5, () => game.cmdwin.dpd_speed.value == 2 && !game.cmdwin.tgl_lights.isOn));
			float start = game.daytime;
			RunReal(1);
			Assert.True(game.daytime > start);
			// between the server's updates the client's clock runs on by itself
			Assert.InRange(game.daytime - ngm.daytime, -2f / 86400, 2f / 86400);
			// the client's wind turns by itself between the server's updates
			Assert.InRange(Wind._winddir - ngm.wind_dir, -1f, 1f);
			Assert.InRange(Wind._windforce - ngm.wind_force, -1f, 1f);
			Assert.Equal(ngm.weather, UniStormWeatherSystem_C.instance.weatherForecaster);
			Assert.Equal(ngm.score, game.score);

			// the tower's runway choice goes to the server, and comes back as the server's
			Toggle rw10 = game.cmdwin.runways_root.Find("10").GetComponent<Toggle>();
			Assert.False(rw10.isOn);
			Play("!click 10 on");
			Assert.True(Within(5, () => host.Saw("Add allowed runway: 10") && ngm.runways.Split('#').Contains("10")
				&& Settings.instance.runways.Contains("10")), host.ToString());

			host.Type("!quit");
			Assert.True(Within(10, () => GameObject.Find("pop_connlost") != null));
			Assert.Equal(0f, Time.timeScale);
			Play("!click btn_quit");
			Assert.True(Within(5, () => SceneManager.GetActiveScene().buildIndex == Program.SCENE_MENU));
			Assert.Equal(1f, Time.timeScale);
		}

		// ---- the rules ----

		// Join gives up after 5 s of "Connecting" when nobody hosts at the address: back to the setup panel.
		[Fact]
		public void JoinWithNobodyHostingGivesUpAfterFiveSeconds()
		{
			GameTests.Boot();
			Menu_Multiairport menu = MultiplayerPanel();
			NetworkMgr.instance.networkPort = PORT + 6;
			Play("!type if_ipnumber " + ADDRESS, "!click btn_join");

			Assert.Equal("Connecting to " + ADDRESS + "...", menu.txt_netstatus.text);
			Stopwatch clock = Stopwatch.StartNew();
			Assert.True(Within(10, () => menu.panel_setup.activeSelf));
			Assert.InRange(clock.Elapsed.TotalSeconds, 4.5, 6);
			Player.Frame();
			Assert.Equal("Not connected", menu.txt_netstatus.text);
			Assert.False(NetworkClient.active);
		}

		// Hosting spawns the menu's network objects; leaving the panel stops the server and puts them back to sleep,
		// so hosting again starts the keep-alive afresh.
		[Fact]
		public void HostingAgainStartsTheKeepAliveAfresh()
		{
			GameTests.Boot();
			Menu_Multiairport menu = MultiplayerPanel();
			NetworkMgr.instance.networkPort = PORT + 8;
			Play("!click btn_host");
			NetworkConnectionMgr ncm = NetworkConnectionMgr.instance;
			Assert.True(NetworkServer.active && ncm.isActiveAndEnabled && NetworkMenu.instance.isActiveAndEnabled);
			Assert.Equal("Waiting for a player...", NetworkMgr.instance.txt_status);
			RunReal(1);
			Assert.InRange(ncm.clientconnected, 4.3f, 4.6f);

			Play("!click btn_new_game", "!click btn_multi_game");
			Assert.False(NetworkServer.active || ncm.gameObject.activeSelf || NetworkMenu.instance.gameObject.activeSelf);
			Play("!click btn_host");
			Assert.True(NetworkServer.active && ncm.isActiveAndEnabled);
			Assert.InRange(ncm.clientconnected, 4.9f, 5f);
		}

		// A network script on a sleeping object: no Awake or OnEnable, the test sets its SyncVars.
		static T Script<T>() where T : NetworkBehaviour
		{
			GameObject go = new GameObject(typeof(T).Name);
			go.SetActive(false);
			go.AddComponent<NetworkIdentity>();
			return go.AddComponent<T>();
		}

		static byte[] Serialize(NetworkBehaviour script, bool initialState, out bool wrote)
		{
			NetworkWriter writer = new NetworkWriter();
			wrote = script.OnSerialize(writer, initialState);
			return writer.ToArray();
		}

		static void Deserialize(NetworkBehaviour script, byte[] bytes, bool initialState)
		{
			NetworkReader reader = new NetworkReader(bytes);
			script.OnDeserialize(reader, initialState);
		}

		// The packed dirty mask an update starts with.
		static uint Mask(byte[] bytes)
		{
			return new NetworkReader(bytes).ReadPackedUInt32();
		}

		// Initial state: every field, no mask. Update: the dirty mask, then only the dirty fields; nothing dirty, the
		// mask alone and false.
		[Fact]
		public void ConnectionManagerStateRoundTrips()
		{
			NetworkConnectionMgr server = Script<NetworkConnectionMgr>(), client = Script<NetworkConnectionMgr>();
			bool wrote;
			server.Networkserverconnect = 4.25f;
			server.Networkstart = true;
			Deserialize(client, Serialize(server, true, out wrote), true);
			Assert.True(wrote);
			Assert.Equal(4.25f, client.serverconnect);
			Assert.True(client.start);

			server.ClearAllDirtyBits();
			Assert.Equal(new byte[] { 0 }, Serialize(server, false, out wrote));
			Assert.False(wrote);

			server.Networkserverconnect = 4.5f;
			server.Networkstart = true;
			client.start = false;
			byte[] update = Serialize(server, false, out wrote);
			Assert.True(wrote);
			Assert.Equal(1u, Mask(update));
			Deserialize(client, update, false);
			Assert.Equal(4.5f, client.serverconnect);
			Assert.False(client.start);
		}

		[Fact]
		public void MenuStateRoundTripsAndTheLevelHookRunsOnUpdatesOnly()
		{
			GameObject mgo = new GameObject("menu");
			mgo.SetActive(false);
			Menu_Multiairport menu = Menu_Multiairport.instance = mgo.AddComponent<Menu_Multiairport>();
			menu.dd_airport = new GameObject("dd_airport").AddComponent<Dropdown>();
			menu.dd_airport.options.Add(new Dropdown.OptionData("TIST - Saint Thomas"));
			menu.dd_airport.options.Add(new Dropdown.OptionData("KXYZ - Elsewhere"));
			NetworkMenu server = Script<NetworkMenu>(), client = Script<NetworkMenu>();
			bool wrote;

			server.Networklevel_code = "KXYZ - Elsewhere";
			server.Networktraffic_dens = 50;
			server.Networkforecast = 2;
			server.Networktime = 9;
			server.Networkcontroller = 1;
			server.Networkrandomseed = -123456;
			server.Networkrunways = "TIST28#TIST10#";
			Deserialize(client, Serialize(server, true, out wrote), true);
			Assert.Equal(new object[] { "KXYZ - Elsewhere", 50f, 2, 9, 1, -123456, "TIST28#TIST10#" },
				new object[] { client.level_code, client.traffic_dens, client.forecast, client.time, client.controller, client.randomseed, client.runways });
			Assert.Equal(0, menu.dd_airport.value);

			server.ClearAllDirtyBits();
			server.Networktime = 10;
			server.Networklevel_code = "KXYZ - Elsewhere";
			server.Networkrunways = "TIST28#";
			server.Networklevel_code = "TIST - Saint Thomas";
			menu.dd_airport.value = 1;
			byte[] update = Serialize(server, false, out wrote);
			Assert.Equal(1u | 8u | 64u, Mask(update));
			Deserialize(client, update, false);
			Assert.Equal(0, menu.dd_airport.value);
			Assert.Equal(10, client.time);
			Assert.Equal("TIST28#", client.runways);
			Assert.Equal(2, client.forecast);
		}

		[Fact]
		public void GameManagerStateRoundTrips()
		{
			NetworkGameManager server = Script<NetworkGameManager>(), client = Script<NetworkGameManager>();
			bool wrote;
			server.Networkdaytime = 0.4f;
			server.Networkspd_up = 3;
			server.Networklamps_on = true;
			server.Networkpause_on = true;
			server.Networkserver_loadingcnt = Game.LOAD_FINISHED;
			server.Networkairplane_cnt = 7;
			server.Networkwind_dir = 289;
			server.Networkwind_force = 6;
			server.Networkscore = 1200;
			server.Networkweather = 4;
			server.Networkrunways = "28#10#";
			Deserialize(client, Serialize(server, true, out wrote), true);
			Assert.Equal(new object[] { 0.4f, 3, true, true, 11, 7, 289f, 6f, 1200, 4, "28#10#" },
				new object[] { client.daytime, client.spd_up, client.lamps_on, client.pause_on, client.server_loadingcnt, client.airplane_cnt,
					client.wind_dir, client.wind_force, client.score, client.weather, client.runways });

			server.ClearAllDirtyBits();
			server.Networkscore = 1300;
			server.Networkrunways = "28#";
			server.Networkpause_on = false;
			client.daytime = 0.5f;
			byte[] update = Serialize(server, false, out wrote);
			Assert.True(wrote);
			Assert.Equal(8u | 256u | 1024u, Mask(update));
			Deserialize(client, update, false);
			Assert.Equal(1300, client.score);
			Assert.Equal("28#", client.runways);
			Assert.False(client.pause_on);
			Assert.Equal(0.5f, client.daytime);
		}

		[Fact]
		public void AirplaneStateRoundTrips()
		{
			NetworkAirplane server = Script<NetworkAirplane>(), client = Script<NetworkAirplane>();
			bool wrote;
			server.Network_pos = new Vector3(1, 2, 3);
			server.Network_route = new Vector4(4, 5, 6, 7);
			server.Network_routecnt = -2;
			server.Network_rot = 280;
			server.Network_alt = 6693;
			server.Network_tilt = -5;
			server.Network_name = "AAL1404";
			server.Network_sayname = "AMERICAN ONE FOUR ZERO FOUR";
			server.Network_type = -4321987654321L;
			server.Network_trgrunway = 3;
			server.Network_atroad = 4;
			server.Network_terminal = 5;
			server.Network_globalterminal = 6;
			server.Network_netidx = 1;
			server.Network_lv = 140;
			server.Network_timetable = 987654321987L;
			server.Network_timetable_outgoing = 0;
			server.Network_statevars = (int)Airplane.OWNER.OWNER_GROUND | (3 << 8) | (2 << 16);
			server.Network_localtraffvars = 1 << 8;
			server.Network_bools = 4 | 8 | 4096;
			Deserialize(client, Serialize(server, true, out wrote), true);
			Assert.Equal(new object[] { new Vector3(1, 2, 3), new Vector4(4, 5, 6, 7), -2, 280f, 6693f, -5f, "AAL1404", "AMERICAN ONE FOUR ZERO FOUR",
					-4321987654321L, 3, 4, 5, 6, 1, 140f, 987654321987L, 0L, 1 | (3 << 8) | (2 << 16), 256, 4 | 8 | 4096 },
				new object[] { client._pos, client._route, client._routecnt, client._rot, client._alt, client._tilt, client._name, client._sayname,
					client._type, client._trgrunway, client._atroad, client._terminal, client._globalterminal, client._netidx, client._lv,
					client._timetable, client._timetable_outgoing, client._statevars, client._localtraffvars, client._bools });

			server.ClearAllDirtyBits();
			server.Network_pos = new Vector3(1, 2, 4);
			server.Network_routecnt = 0;
			server.Network_name = "AAL1404";
			server.Network_timetable_outgoing = 123456789L;
			server.Network_bools = 8;
			client._alt = 100;
			byte[] update = Serialize(server, false, out wrote);
			Assert.True(wrote);
			Assert.Equal(1u | 4u | 65536u | 524288u, Mask(update));
			Deserialize(client, update, false);
			Assert.Equal(new Vector3(1, 2, 4), client._pos);
			Assert.Equal(0, client._routecnt);
			Assert.Equal(123456789L, client._timetable_outgoing);
			Assert.Equal(8, client._bools);
			Assert.Equal(100f, client._alt);
		}

		// A command frame carries its hash: the server runs the method registered under it on its own copy of the
		// object, never the client's copy. Server and client here are this one game, over loopback.
		[Fact]
		public void CommandsReachTheServersCopyByTheirHash()
		{
			GameObject sgo = new GameObject("Settings");
			sgo.SetActive(false);
			Settings.instance = sgo.AddComponent<Settings>();
			NetworkManager manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
			manager.networkAddress = ADDRESS;
			manager.networkPort = PORT + 7;
			manager.serverBindToIP = true;
			manager.serverBindAddress = ADDRESS;
			Assert.True(manager.StartServer());
			GameObject prefab = new GameObject("manager");
			prefab.SetActive(false);
			prefab.AddComponent<NetworkIdentity>();
			prefab.AddComponent<NetworkGameManager>();
			ClientScene.RegisterPrefab(prefab);
			GameObject spawned = UnityEngine.Object.Instantiate(prefab);
			spawned.SetActive(true);
			spawned.name = "server's";
			NetworkServer.Spawn(spawned);
			NetworkGameManager server = spawned.GetComponent<NetworkGameManager>();

			manager.StartClient();
			GameObject copy = null;
			Assert.True(Within(5, () => (copy = GameObject.Find("manager(Clone)")) != null));
			NetworkGameManager client = copy.GetComponent<NetworkGameManager>();
			Assert.Equal(spawned.GetComponent<NetworkIdentity>().netId, copy.GetComponent<NetworkIdentity>().netId);

			client.CallCmdClientLoading(Game.LOAD_GA);
			client.CallCmdClientRunways("10#28#");
			Assert.True(Within(5, () => server.client_loadingcnt == Game.LOAD_GA && Settings.instance.runways.Count == 2));
			Assert.Equal(new[] { "10", "28" }, Settings.instance.runways);
			Assert.Equal(2, Settings.instance.needrunwaysetup);
			Assert.Equal(0, client.client_loadingcnt);
		}

		// Runways travel as names each ended by '#': empty for none, empty parts dropped.
		[Fact]
		public void ARunwayListIsHashEndedNames()
		{
			GameObject sgo = new GameObject("Settings");
			sgo.SetActive(false);
			Settings settings = Settings.instance = sgo.AddComponent<Settings>();
			NetworkGameManager manager = Script<NetworkGameManager>();
			settings.runways.Add("10");

			manager.CmdClientRunways("28#");
			Assert.Equal(new[] { "28" }, settings.runways);
			manager.CmdClientRunways("09L#27R##");
			Assert.Equal(new[] { "09L", "27R" }, settings.runways);
			manager.CmdClientRunways(string.Empty);
			Assert.Empty(settings.runways);
			Assert.Equal(2, settings.needrunwaysetup);
		}

		// With two controllers a plane answers only its owner: a command from this side is refused for the other
		// side's planes, one carried from the client only for this side's; alone (both roles) nothing is refused.
		[Fact]
		public void APlaneTakesCommandsFromItsOwnerOnly()
		{
			GameTests.Boot();
			Play("!click tgl_tutorial off", "!click 28 on", "!pick dd_time 14:00", "!slide sld_traffic 100", "!click btn_play");
			Game game = GameTests.Load();
			Airplane ground = game.airplanes.First(a => a._owner == Airplane.OWNER.OWNER_GROUND);
			Airplane tower = game.airplanes.First(a => a._owner == Airplane.OWNER.OWNER_TOWER);
			Func<Airplane, int> refusals = ap => History(game).Split('\n').Count(l => l.Contains(ap._name + ": is not under your control!"));

			ground.Command("HOLD POSITION", false);
			tower.Command("HOLD POSITION", false);
			Assert.Equal(0, refusals(ground) + refusals(tower));

			Settings.instance.controller = Airplane.OWNER.OWNER_TOWER;
			Assert.False(ground.Command("HOLD POSITION", false));
			Assert.Equal(1, refusals(ground));
			ground.Command("HOLD POSITION", true);
			Assert.Equal(1, refusals(ground));
			Assert.False(tower.Command("HOLD POSITION", true));
			Assert.Equal(1, refusals(tower));
			tower.Command("HOLD POSITION", false);
			Assert.Equal(1, refusals(tower));
		}
	}
}
