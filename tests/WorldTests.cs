using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

namespace Tests
{
	// Issue 12: the airport world around the planes, as the host joins it in the TIST level: jet bridges and tow
	// trucks, service cars, landside traffic and the airfield lights, the cameras, the weather and wind, add-on
	// content. Each test starts the engine afresh with the game tests' setup, and runs with the working folder
	// in a fresh temporary folder (the game looks for Extensions/ there). Sessions run at the command window's
	// 16x; "minutes" below are game minutes.
	[Collection("Game")]
	public class WorldTests : IDisposable
	{
		readonly GameTests game = new GameTests();
		readonly StringWriter log = new StringWriter();
		readonly string cwd = Environment.CurrentDirectory;
		readonly string folder = Path.Combine(Path.GetTempPath(), "LightSpotsWorld-" + Guid.NewGuid().ToString("N"));
		readonly int width = Screen.width, height = Screen.height;
		readonly bool fullscreen = Screen.fullScreen;

		public WorldTests()
		{
			Console.SetOut(log);
			Directory.CreateDirectory(folder);
			Environment.CurrentDirectory = folder;
			Follow.target = null;
		}

		public void Dispose()
		{
			// (applying the settings sets the screen, which outlives the engine's reset)
			Screen.SetResolution(width, height, fullscreen);
			Environment.CurrentDirectory = cwd;
			game.Dispose();
			Directory.Delete(folder, true);
		}

		// ---- playing ----

		// The menu's choices for a TIST session (runway 28), Play, and the level at 16x once it has loaded.
		static Game Session(string hour, string forecast = "Foggy", params string[] before)
		{
			GameTests.Boot();
			if (before.Length > 0)
			{
				// Settings applied: the screen scene, then the menu again.
				GameTests.Play(before);
				Assert.True(GameTests.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "menu" && GameObject.Find("btn_play") != null, 10));
				Player.Frame();
			}
			GameTests.Play("!click tgl_tutorial off", "!click 28 on", "!click 10 off", "!pick dd_time " + hour, "!pick dd_forecast " + forecast, "!click btn_play");
			Game g = GameTests.Load();
			GameTests.Play("!pick dpd_speed 16x");
			return g;
		}

		// A command typed into the command window; the typist's Return key comes up again after it.
		static void Say(string command)
		{
			GameTests.Play("!type if_cmd " + command, "!release Return");
		}

		// Frames until done, for at most that many game minutes at 16x.
		static bool Within(float minutes, Func<bool> done)
		{
			return GameTests.RunUntil(done, minutes * 60f / 16f);
		}

		bool Logged(string text)
		{
			return log.ToString().Contains(text);
		}

		static Airplane Plane(string name)
		{
			return Game.instance.airplanes.First(a => a.name == name);
		}

		static IKGate GateOf(Airplane ap)
		{
			return IKGateManager.instance.getGateByTerminal(ap._terminal.name);
		}

		static LiveAirport Service()
		{
			return GameObject.Find("LiveAirport").GetComponent<LiveAirport>();
		}

		static float Flat(Vector3 a, Vector3 b)
		{
			a.y = b.y = 0;
			return Vector3.Distance(a, b);
		}

		// Degrees between where the camera looks and the plane.
		static float Looking(Camera cam, Airplane ap)
		{
			Vector3 a = cam.transform.forward, b = ap.transform.position - cam.transform.position;
			double cos = (a.x * b.x + a.y * b.y + a.z * b.z) / (a.magnitude * b.magnitude);
			return (float)(Math.Acos(Math.Max(-1, Math.Min(1, cos))) * 180 / Math.PI);
		}

		static float Angle(float a, float b)
		{
			return Math.Abs(TM.DeltaAngle(a, b));
		}

		// The bridge's cab at the plane's front door: the hood stops half a unit short of it, beside the fuselage.
		static bool Docked(IKGate gate, Airplane ap)
		{
			return gate.state == IKGate.STATE.CONNECTED && Flat(gate.obj_sub.position, TM.reFindChild(ap.transform, "ctrl_door_docking").position) < 1f;
		}

		// The rest pose the host builds: the rotunda facing 135 degrees, the cab straight, the telescope in.
		static bool AtRest(IKGate gate)
		{
			return Angle(gate.obj_main.eulerAngles.y, 135) < 0.1f && Angle(gate.obj_sub.localRotation.eulerAngles.z, 0) < 0.1f
				&& Math.Abs(gate.tele2.localPosition.y + 6) < 0.01f && Math.Abs(gate.tele3.localPosition.y + 2) < 0.01f && Math.Abs(gate.rubber.localScale.y - 1) < 0.01f;
		}

		// A zip archive, the stand-in's asset bundle: entry path and text (or bytes).
		string Bundle(string path, params object[] entries)
		{
			string file = Path.Combine(folder, path);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
				for (int i = 0; i < entries.Length; i += 2)
				{
					byte[] bytes = entries[i + 1] as byte[] ?? Encoding.UTF8.GetBytes((string)entries[i + 1]);
					using (Stream s = zip.CreateEntry((string)entries[i]).Open())
						s.Write(bytes, 0, bytes.Length);
				}
			return path;
		}

		void Text(string path, string text)
		{
			string file = Path.Combine(folder, path);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, text);
		}

		// A PNG's signature and header: the stand-in takes an image's size from it.
		static byte[] Png(int width, int height)
		{
			byte[] png = new byte[33];
			new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 }.CopyTo(png, 0);
			BitConverter.GetBytes(width).Reverse().ToArray().CopyTo(png, 16);
			BitConverter.GetBytes(height).Reverse().ToArray().CopyTo(png, 20);
			png[24] = 8;
			png[25] = 6;
			return png;
		}

		// ---- the jobs ----

		[Fact]
		public void ADepartureLeavesItsBridgeAndItsTowTruckPushesItBack()
		{
			Session("11:00");
			// DAL2172 waits at its stand for push and start; its bridge has reached the front door.
			Airplane ap = Plane("DAL2172");
			IKGate gate = GateOf(ap);
			Assert.True(Within(3, () => Docked(gate, ap)));
			TowTruck truck = gate.truck;
			Assert.Equal("truck_" + ap._terminal.name, truck.name);
			Vector3 home = truck.transform.position;
			Vector3 parked = ap._pos;

			Say("DAL2172 PUSHBACK APPROVED, EXPECT RUNWAY 28");
			// The tug hooks onto the nose wheel and holds the plane until the bridge is back at rest...
			Assert.True(Within(3, () => gate.state == IKGate.STATE.DISCONNECTED));
			Assert.True(AtRest(gate));
			Assert.True(truck._car_linked);
			// (it creeps a few feet: each step the tug stops it again)
			Assert.True(TM.dxy(parked, ap._pos) < 25, "moved " + TM.dxy(parked, ap._pos));
			// ...then pushes it back to the taxiway, lets go when it stops and drives home.
			float furthest = 0;
			Assert.True(Within(4, () => { furthest = Math.Max(furthest, Flat(truck.transform.position, home)); return !ap._trailing && TM.dxy(parked, ap._pos) > 100; }));
			Assert.True(Logged("DAL2172: Saint Thomas Ground, DELTA 2172 ready to taxi."));
			Assert.True(furthest > 10);
			Assert.True(Within(5, () => truck.sleep && Flat(truck.transform.position, home) < 0.2f));
		}

		[Fact]
		public void AnArrivalParksItsBridgeDocksAndTheBaggageCarComesAtOnce()
		{
			Session("11:00");
			// it calls at 11:40, a quarter of an hour after DAL2172
			Airplane ap = Plane("AAL1401");
			Assert.True(Within(17, () => Logged("AMERICAN 1401 with you Runway 28.")));
			Say("AAL1401 RUNWAY 28 CLEARED TO LAND");
			Assert.True(Within(10, () => ap._state == Airplane.STATES.STATE_WAITING));
			Say("AAL1401 TAXI TO TERMINAL");
			Assert.True(Within(6, () => ap._imatterminal && !ap._active));

			IKGate gate = GateOf(ap);
			LiveAirportCar baggage = Service().package;
			Assert.True(Within(0.2f, () => baggage.current.airplane == ap || baggage.route.Any(r => r.airplane == ap)));
			Assert.True(Within(3, () => Docked(gate, ap)));
			// It drives the service road to the stand and pulls up beside the plane.
			Assert.True(Within(5, () => baggage.current.airplane == ap && baggage.state == LiveAirportCar.STATE.PARK));
			Assert.InRange(Flat(baggage.transform.position, ap.transform.position), 3f, 4.5f);
		}

		[Fact]
		public void ServiceCarsReachADepartureInTheirWindowsBeforeItLeaves()
		{
			Session("14:00");
			// JBU1004 leaves at 14:20 from its stand; the session starts at 13:50.
			Airplane ap = Plane("JBU1004");
			LiveAirport la = Service();
			var sent = new Dictionary<LiveAirportCar, float>();
			var there = new Dictionary<LiveAirportCar, float>();
			LiveAirportCar[] cars = { la.package, la.food };
			Assert.True(Within(12, () =>
			{
				foreach (LiveAirportCar car in cars)
				{
					if (!sent.ContainsKey(car) && (car.current.airplane == ap || car.route.Any(r => r.airplane == ap)))
						sent[car] = ap.getTimeToGoMins();
					if (!there.ContainsKey(car) && car.current.airplane == ap && car.state == LiveAirportCar.STATE.PARK)
						there[car] = ap.getTimeToGoMins();
				}
				return there.Count == cars.Length;
			}));
			// The baggage car 27 to 32 minutes before, the catering truck 20 to 25; both are there well before.
			Assert.InRange(sent[la.package], 27f, 32f);
			Assert.InRange(sent[la.food], 20f, 25f);
			Assert.True(there.Values.All(t => t > 15));
			Assert.False(ap._live_package || ap._live_food);
			Assert.True(la.tanker.current.airplane != ap && la.bus.current.airplane != ap);
		}

		[Fact]
		public void LandsideCarsDriveTheirRoadAndTheLightsFollowTheToggleAndTheDark()
		{
			Game g = Session("14:00");
			// The road north of the terminal was filled before the first frame: a car is on it, part way.
			Car car = GameObject.Find("car(Clone)").GetComponent<Car>();
			Vector3 from = car.anm.name == "road_east" ? MapPoint(-3500, -1390) : MapPoint(3500, -1410);
			Vector3 to = car.anm.name == "road_east" ? MapPoint(3500, -1390) : MapPoint(-3500, -1410);
			Assert.InRange(Vector3.Distance(car.transform.position, from) + Vector3.Distance(car.transform.position, to), 699.9f, 700.1f);
			Assert.False(car.lamps[0].activeSelf);
			// It drives on along the road and is gone at its end.
			Vector3 was = car.transform.position;
			GameTests.Play("!pick dpd_speed 1x");
			Player.RunFor(1);
			Assert.InRange(Vector3.Distance(was, car.transform.position), 3f, 6f);
			GameTests.Play("!pick dpd_speed 16x");
			Assert.True(Within(3, () => car == null));

			// The lights: steady ones in one mesh, blinking ones in another, as the airfield file lays them out.
			Transform lights = GameObject.Find("LightsSpotGenerator").transform;
			var spots = lights.GetComponentsInChildren<LightSpots.LightSpotsRenderer>();
			Func<bool, int> count = blinking => g.airfield.objects.Where(o => o.points != null && (o.blink != 0) == blinking).Sum(o => Math.Max(1, o.points.Count));
			Assert.Equal(count(false), spots.Single(s => s.name == "static").points.Count);
			LightSpots.LightSpotsRenderer dynamic = spots.Single(s => s.name == "dynamic");
			Assert.Equal(count(true), dynamic.points.Count);
			byte[] before = dynamic.points.Select(p => p.color.a).ToArray();
			Player.Frame();
			Assert.NotEqual(before, dynamic.points.Select(p => p.color.a).ToArray());
			// By day they follow the lights toggle...
			Assert.True(spots.All(s => s.gameObject.activeSelf));
			GameTests.Play("!click tgl_lights off");
			Assert.True(spots.All(s => !s.gameObject.activeSelf));
			// ...after dark they are on anyway, and the cars have their lamps on.
			g.WEATHERSYNC = false;
			UniStormWeatherSystem_C.instance.startTime = 22f / 24f;
			Assert.True(Within(0.5f, () => spots.All(s => s.gameObject.activeSelf)));
			Car night = null;
			Assert.True(Within(1, () => (night = GameObject.Find("car(Clone)")?.GetComponent<Car>()) != null && night.lamps[0].activeSelf));
			Assert.True(CarGenerator.ambientstrength < 0.52f);
		}

		static Vector3 MapPoint(float x, float y)
		{
			return new Vector3(x, 0, -y) * 0.1f;
		}

		[Fact]
		public void TheCameraFollowsTheSelectedPlaneZoomsAndPlaysItsShots()
		{
			Session("11:00", "Foggy", "!click btn_settings", "!pick dd_quality 2", "!click btn_apply");
			// The image effects as the graphics settings have them (the best preset).
			Camera cam = Camera.main;
			Settings st = Settings.instance;
			Assert.Equal(2, st.quality);
			Assert.True(cam.GetComponent<DepthOfField>().enabled && cam.GetComponent<VignetteAndChromaticAberration>().enabled && cam.GetComponent<SunShafts>().enabled);
			Assert.Equal(AAMode.DLAA, cam.GetComponent<Antialiasing>().mode);
			Assert.Equal(0.2f, cam.GetComponent<Bloom>().bloomIntensity);

			// The plane picked on its strip is followed: the camera stays at the tower and turns to it.
			Airplane ap = Plane("DAL2172");
			Vector3 tower = cam.transform.position;
			GameTests.Play("!click tgl_strip on", "!click STRIP/DAL2172", "!wait 0");
			Assert.Same(ap.transform, Follow.target);
			// (the strip put its callsign into the command field: the rest of the command follows it)
			Say("PUSHBACK APPROVED, EXPECT RUNWAY 28");
			Assert.True(Within(1, () => Looking(cam, ap) < 2));
			Assert.True(Vector3.Distance(tower, cam.transform.position) < 0.5f);
			Assert.Same(ap.transform, cam.GetComponent<DepthOfField>().focalTransform);
			// Two notches of the wheel zoom in 8 degrees.
			GameTests.Play("!wheel 100 100 2");
			GameTests.Play("!wait 0");
			Assert.Equal(52f, cam.fieldOfView);

			// Shots are off until the camera button is clicked; then the plane leaving its stand gets one.
			WindowButton button = g().cmdwin.btn_camera;
			Assert.True(button.toggled);
			GameTests.Play("!click btn_camera");
			Assert.False(button.toggled);
			CameraDirector director = CameraDirector.instance;
			CameraAction shot = GameObject.Find("cam_pushback").GetComponent<CameraAction>();
			Assert.True(Within(2, () => director.current != null));
			Assert.Equal("cam_pushback", director.current.name);
			Assert.Same(ap, director.current.airplane);
			// (at 1x the ten seconds of the shot last)
			GameTests.Play("!pick dpd_speed 1x");
			float far = Vector3.Distance(cam.transform.position, tower);
			Player.RunFor(1);
			Assert.Same(shot, director.current);
			Assert.True(Vector3.Distance(cam.transform.position, tower) > far + 1);
			Assert.True(Looking(cam, ap) < 1);
			// The button again cuts it.
			GameTests.Play("!click btn_camera");
			Assert.True(button.toggled);
			Assert.True(Within(0.2f, () => director.current == null));
		}

		static Game g()
		{
			return Game.instance;
		}

		[Fact]
		public void TheStormyForecastSetsTheWeatherAndTheWindAnswersThePlanes()
		{
			Game session = Session("11:00", "Stormy");
			// The forecast: storm, fixed; rain on the terminal's walls.
			UniStormWeatherSystem_C storm = UniStormWeatherSystem_C.instance;
			Assert.Contains(storm.weatherForecaster, new[] { 3, 12 });
			Assert.True(storm.staticWeather);
			Assert.Equal(1f, storm.rainSound_vol);
			Material wall = GameObject.Find("terminal_model").GetComponent<MeshRenderer>().sharedMaterial;
			Assert.Equal(0.98f, wall.GetFloat("_Glossiness"));
			Assert.Equal(2f / 3, wall.GetColor("_SpecColor").r, 4);
			// A stormy wind: its force between 10 and 70 kt (twice the calm day's), half as steady; it moves as
			// time goes. (The weather is fixed, so the weather types' own factors are not applied.)
			Wind wind = Wind.instance;
			Assert.Equal(10f, wind._wi_forcemin);
			Assert.Equal(70f, wind._wi_forcemax);
			Assert.Equal(35f, wind._wi_stab);
			float dir = Wind._winddir, force = Wind._windforce;
			Player.RunFor(1);
			Assert.NotEqual(dir, Wind._winddir);
			Assert.NotEqual(force, Wind._windforce);

			// A tailwind on runway 28 (blowing toward 270): the landing goes around, the takeoff waits.
			Assert.True(Within(17, () => Logged("AMERICAN 1401 with you Runway 28.")));
			Say("AAL1401 RUNWAY 28 CLEARED TO LAND");
			Say("DAL2172 PUSHBACK APPROVED, EXPECT RUNWAY 28");
			Wind._winddir = 270;
			Wind._windforce = 20;
			Assert.True(Within(4, () => Logged("DAL2172: Saint Thomas Ground, DELTA 2172 ready to taxi.")));
			Say("DAL2172 TAXI TO RUNWAY 28 VIA A C");
			Assert.True(Logged("DAL2172: TAILWIND IS TOO HIGH, TAKEOFF DELAYED"));
			Assert.True(Within(10, () => Logged("AAL1401: TAILWIND IS TOO HIGH, GOIND AROUND")));
			Assert.NotEqual(Airplane.STATES.STATE_LAND, Plane("AAL1401")._state);
		}

		[Fact]
		public void ExtensionsAddAirplanesLiveriesAndAnExternalSchedule()
		{
			// An airline's own schedule for TIST, an airplane pack with a type of its own figures, a livery pack.
			Text("Extensions/Airfields/TIST/tist_schedule.txt",
				"# from,to,type,operator,flight,arrival,departure,flytime,airline\n" +
				"STT,MIA,738,AA,1900,16:40,13:55,02:45,AA\n" +
				"MIA,STT,738,AA,1901,14:10,11:25,02:45,AA\n");
			string xml = File.ReadAllText(Path.Combine(GameTests.Repo("001_LightSpots"), "Resources/airplanes/B738.xml"));
			Bundle("Extensions/Airplanes/boeing", "b738.xml", xml.Replace("Boeing 737-800", "Boeing 737-800 Winglets"), "b738_model.prefab", "not carried");
			Bundle("Extensions/Airplanes/Texturepacks/liveries", "textures/b738_aa.png", Png(64, 32));
			Session("14:00");
			Game session = Game.instance;

			// The schedule is the external one (local times as written: no time zone shift), the GA lines the shipped ones.
			Assert.True(Logged("Search external data: Extensions/Airfields/TIST/tist_schedule.txt"));
			Assert.True(session.dattimetable.extension);
			Assert.Equal(new[] { "AAL1900", "AAL1901", "N56VI" }, session.airplanes.Select(a => a._timetable.plane).Where(n => n != null).Distinct().OrderBy(n => n));
			// The pack's type comes first; its model cannot be carried by the stand-in's bundles.
			Assert.Equal("Boeing 737-800 Winglets", session.GetAirpType("738")._type);
			Assert.Equal("Boeing 737-800 Winglets", Plane("AAL1900")._type._type);
			Assert.Empty(AssetsManager.instance.plane_prefabs);
			// The livery for B738 of AA is on the American plane's model.
			Texture2D livery = AirplaneTextureManager.instance.getTexture("B738", "AA");
			Assert.Equal("b738_aa", livery.name);
			Assert.Equal(64, livery.width);
			Assert.Same(livery, TM.reFindChild(Plane("AAL1900").transform, "model").GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
		}

		[Fact]
		public void APlaneWhoseTypeIsUnknownOrHasNoModelIsLeftOutAndTheRestLoad()
		{
			// A helicopter (no such model in the level) and a type the database lacks, beside a 737.
			string types = File.ReadAllText(Path.Combine(GameTests.Repo("001_LightSpots"), "Resources/databases/airplanes.txt"));
			Text("Extensions/Airfields/TIST/tist_airplanes.txt", types + "EC35 EC5 Eurocopter EC135                          HELICOPTER\n");
			Text("Extensions/Airfields/TIST/tist_schedule.txt",
				"STT,MIA,EC5,AA,1900,16:40,14:30,02:45,AA\n" +
				"STT,MIA,XXX,AA,1902,16:40,14:40,02:45,AA\n" +
				"STT,MIA,738,AA,1904,16:40,14:50,02:45,AA\n");
			Session("14:00");

			Assert.Equal(new[] { "AAL1904", "N56VI" }, Game.instance.airplanes.Select(a => a._timetable.plane).OrderBy(n => n));
			Assert.True(Logged("PREFAB ERROR!"));
		}

		[Fact]
		public void BundlesThatDoNotLoadAndOddlyNamedTexturesArePassedOver()
		{
			GameTests.Boot();
			Text("Extensions/Airplanes/notabundle", "text");
			Text("Extensions/Airplanes/Texturepacks/notabundle", "text");
			Bundle("Extensions/Airplanes/Texturepacks/liveries", "textures/logo.png", Png(8, 8), "textures/b738_aa.png", Png(64, 32));
			AssetsManager.instance.LoadAllAirplanePacks("Extensions/Airplanes");
			Assert.Null(AssetsManager.SearchTextAssetInBundles("airfields/tist"));
			AssetsManager.instance.UnloadAll();

			new GameObject("liveries").AddComponent<AirplaneTextureManager>();
			Assert.Equal("b738_aa", AirplaneTextureManager.instance.getTexture("B738", "AA")?.name);
		}

		// ---- the rules ----

		[Fact]
		public void TheBridgeDocksStepByStepAndRetractsTheSameWayBack()
		{
			Session("11:00");
			Airplane ap = Plane("DAL2172");
			IKGate gate = GateOf(ap);
			var steps = new List<IKGate.STATE> { gate.state };
			Func<IKGate.STATE, Func<bool>> record = until => () =>
			{
				if (steps.Last() != gate.state)
					steps.Add(gate.state);
				// the short steps at a walking pace, so no frame passes over one of them
				g().cmdwin.dpd_speed.value = gate.state == IKGate.STATE.RUBBER || gate.state == IKGate.STATE.CONNECTED || gate.state == IKGate.STATE.HEIGHT ? 1 : 4;
				return gate.state == until;
			};
			Assert.True(Within(3, record(IKGate.STATE.CONNECTED)));
			// Swing toward the door, run the telescope out (swinging again when the door drifts off the line),
			// tilt to the sill, turn the cab, stretch the hood.
			Assert.Equal("TURN1 TELESCOPE HEIGHT TURN2 RUBBER CONNECTED", string.Join(" ", steps.SkipWhile(s => s == IKGate.STATE.DISCONNECTED).Where((s, i) => s != IKGate.STATE.TURN1 || i == 0).Distinct()));
			Assert.True(gate.rubber.localScale.y >= 1.25f - 1e-4f);
			Assert.NotEqual(0f, gate.obj_sub.localRotation.eulerAngles.z);

			steps.Clear();
			steps.Add(gate.state);
			Say("DAL2172 PUSHBACK APPROVED, EXPECT RUNWAY 28");
			Assert.True(Within(3, record(IKGate.STATE.DISCONNECTED)));
			// Back: hood in, cab turned straight, telescope in, swing home.
			Assert.Equal("CONNECTED RUBBER TURN2 TELESCOPE TURN1 DISCONNECTED", string.Join(" ", steps));
			Assert.True(AtRest(gate));

			// A prop at the GA stand never gets the bridge: it counts as docked at once and the bridge never moves.
			Airplane ga = Plane("N56VI");
			IKGate gagate = GateOf(ga);
			Assert.Equal("GA1", gagate.gatename);
			Assert.Null(gagate.plane);
			Assert.True(AtRest(gagate));
		}

		[Fact]
		public void ServiceCarsAreSentOnceInTheirWindowsAndToArrivalsAtOnce()
		{
			Session("14:00");
			LiveAirport la = Service();
			// Each car starts parked at the service road's point 2, in its own lane beside it.
			Vector3 park = TM.get3Dpos(la.road.points[la.parking_knot]);
			Assert.Equal(0f, Flat(la.bus.transform.position, park), 3);
			Assert.Equal(0.45f, Flat(la.tanker.transform.position, park), 3);
			Assert.Equal(0.45f, Flat(la.food.transform.position, park), 3);

			Airplane ap = Plane("JBU1004");
			Func<LiveAirportCar, bool> sent = car => car.current.airplane == ap || car.route.Any(r => r.airplane == ap);
			Func<float, LiveAirportCar[]> at = minutes =>
			{
				ap._acttime = g().daytime + minutes / (60f * 24f);
				GameTests.Play("!wait 0");
				return new[] { la.bus, la.tanker, la.food, la.package }.Where(sent).ToArray();
			};
			ap._live_bus = true;
			// The baggage car 27 to 32 minutes before departure (it went at the start, when JBU1004 had about 30 to go).
			Assert.Equal(new[] { la.package }, at(33));
			Assert.False(ap._live_package);
			// The bus and the catering truck 20 to 25, the tanker 10 to 15; each car once.
			Assert.Equal(new[] { la.package }, at(25.5f));
			Assert.Equal(new[] { la.bus, la.food, la.package }, at(24.5f));
			Assert.Equal(new[] { la.bus, la.food, la.package }, at(15.5f));
			Assert.Equal(new[] { la.bus, la.tanker, la.food, la.package }, at(14.5f));
			foreach (LiveAirportCar car in new[] { la.bus, la.tanker, la.food, la.package })
				Assert.Equal(1, car.route.Count(r => r.airplane == ap) + (car.current.airplane == ap ? 1 : 0));

			// An arrival at a stand gets the bus and the baggage car at once, whatever its time.
			Airplane arr = Plane("AAL1404");
			arr._action = Airplane.ACTIONS.ACTION_INCOMING;
			arr._live_bus = arr._live_package = true;
			arr._acttime = g().daytime + 1;
			GameTests.Play("!wait 0");
			Assert.True(la.bus.route.Concat(new[] { la.bus.current }).Any(r => r.airplane == arr));
			Assert.True(la.package.route.Concat(new[] { la.package.current }).Any(r => r.airplane == arr));
			Assert.False(arr._live_bus || arr._live_package);
			// A service road without a bus or baggage car leaves such an arrival be.
			la.bus = la.package = null;
			arr._live_bus = arr._live_package = true;
			GameTests.Play("!wait 0", "!wait 0");
			Assert.True(arr._live_bus && arr._live_package);
			Assert.DoesNotContain("NullReferenceException", log.ToString());
		}

		[Fact]
		public void TheWindTurnsBackLandingsAndTakeoffsByItsAngleAndForce()
		{
			Session("11:00");
			Road rw28 = g().airfield.GetRoad("28");
			Road rw10 = g().airfield.GetRoad("10");
			Func<Road, float, float, Wind.RESULT> ask = (rw, dir, force) =>
			{
				Wind._winddir = dir;
				Wind._windforce = force;
				return Wind.instance.AskLandingWind(rw);
			};
			// The wind's direction is where it blows to: along the runway's heading (270 for 28) is a tailwind,
			// refused above 10 kt within 30 degrees of it...
			Assert.Equal(Wind.RESULT.WIND_OK, ask(rw28, 270, 10));
			Assert.Equal(Wind.RESULT.WIND_TAIL, ask(rw28, 270, 10.5f));
			Assert.Equal(Wind.RESULT.WIND_TAIL, ask(rw28, 241, 11));
			Assert.Equal(Wind.RESULT.WIND_TAIL, ask(rw10, 70, 11));
			// ...a crosswind from 30 to 90 degrees above 17 kt...
			Assert.Equal(Wind.RESULT.WIND_CROSS, ask(rw28, 240, 17.5f));
			Assert.Equal(Wind.RESULT.WIND_OK, ask(rw28, 240, 17));
			Assert.Equal(Wind.RESULT.WIND_CROSS, ask(rw28, 181, 30));
			Assert.Equal(Wind.RESULT.WIND_CROSS, ask(rw10, 10, 30));
			// ...and a headwind is always fine.
			Assert.Equal(Wind.RESULT.WIND_OK, ask(rw28, 180, 60));
			Assert.Equal(Wind.RESULT.WIND_OK, ask(rw28, 90, 60));
			Assert.Equal(Wind.RESULT.WIND_OK, ask(rw10, 270, 60));
			Assert.Equal(Wind.RESULT.WIND_OK, ask(rw28, 5, 60));
			// The foggy forecast keeps the air still.
			Assert.Equal(0f, Wind.instance._wi_forcemax);
		}

		[Fact]
		public void ExternalFilesComeFirstThenBundlesThenTheShippedData()
		{
			GameTests.Boot();
			Settings.instance.icao = "TIST";
			// The stand groups: shipped...
			Func<string> main = () => new DatTerminals("airfields/tist_terminal").getByName("MAIN").filter.Trim();
			Assert.Equal("AAL,DAL,JBU,SBS", main());
			// ...a loaded bundle's text before them...
			AssetsManager.instance.LoadAsset(Bundle("Extensions/Airfields/TIST/TIST_databases", "assets/airfields/tist_terminal.txt", "MAIN: DAL"));
			Assert.Equal("DAL", main());
			// ...an external file before both, unless it is empty.
			Text("Extensions/Airfields/TIST/tist_terminal.txt", "MAIN: JBU");
			Assert.Equal("JBU", main());
			Text("Extensions/Airfields/TIST/tist_terminal.txt", "");
			Assert.Equal("DAL", main());

			// The databases: an external file named after the ICAO and the database, else the shipped one.
			Assert.Equal("American Airlines", new DatAirlines("databases/airlines").getByIATA("AA").name);
			Text("Extensions/Airfields/TIST/tist_airlines.txt", "AAL,AA,AMERICAN,Mainline American,USA\n");
			Assert.Equal("Mainline American", new DatAirlines("databases/airlines").getByIATA("AA").name);
			Assert.True(Logged("Search external data: Extensions/Airfields/TIST/tist_airlines.txt"));
			// Another airport's folder is not looked at.
			Settings.instance.icao = "TISX";
			Assert.Equal("American Airlines", new DatAirlines("databases/airlines").getByIATA("AA").name);
		}
	}
}
