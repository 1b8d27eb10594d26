using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Tests
{
	// The data tests set the game's singletons, Application.dataPath and Console, so they run alone.
	[CollectionDefinition("Data", DisableParallelization = true)]
	public class DataCollection
	{
	}

	// Issue 4: the TIST data through the game's own parsers, airfield and router, loaded as Game.LoadMap loads it.
	[Collection("Data")]
	public class DataTests : IDisposable
	{
		readonly string dataPath = Application.dataPath;
		readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		readonly List<GameObject> objects = new List<GameObject>();
		readonly List<string> folders = new List<string>();
		Game game;

		public DataTests()
		{
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			Application.dataPath = Repo("001_LightSpots");
		}

		public void Dispose()
		{
			Game.instance = null;
			Settings.instance = null;
			foreach (GameObject go in objects)
				UnityEngine.Object.DestroyImmediate(go);
			foreach (string dir in folders)
				Directory.Delete(dir, true);
			Application.dataPath = dataPath;
			Thread.CurrentThread.CurrentCulture = culture;
		}

		static string Repo(string path)
		{
			for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
				if (Directory.Exists(Path.Combine(dir.FullName, path, "Resources")))
					return Path.Combine(dir.FullName, path);
			throw new DirectoryNotFoundException(path);
		}

		// A component on an inactive object: no Awake, the test sets what the level would.
		T Make<T>() where T : Component
		{
			GameObject go = new GameObject(typeof(T).Name);
			go.SetActive(false);
			objects.Add(go);
			return go.AddComponent<T>();
		}

		// Game.LoadMap's data steps, for the hour and runways the menu hands over.
		Game Load(int hour, params string[] runways)
		{
			Settings settings = Settings.instance = Make<Settings>();
			settings.icao = "TIST";
			settings.time = hour;
			settings.runways.AddRange(runways);
			game = Game.instance = Make<Game>();
			game.daytime = hour / 24f - 0.01f;
			game.loading = true;
			game.timetable = new Timetable(1, 1);
			game.dataptypes = new DatAPtypes("databases/airplanes");
			game.datairlines = new DatAirlines("databases/airlines");
			game.datairports = new DatAirports("databases/airports");
			game.dattimetable = new DatTimetable("databases/schedule");
			game.airfield = new Airfield(settings.icao.ToLower());
			game.airfield.CreateCrosses();
			game.airptypes = Resources.LoadAll("airplanes", typeof(TextAsset)).Select(t => new Airptype(t)).ToList();
			game.dattimetable.BuildTimetable(settings.icao);
			game.timetable.LoadGA("databases/gaandlocaltraffic");
			game.timetable.SortTimetable();
			return game;
		}

		static string Logged(Action action)
		{
			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(log);
			try { action(); }
			finally { Console.SetOut(console); }
			return log.ToString();
		}

		// Serves the given files as the Resources folder; a new folder each time, as the stand-in keeps what it loaded.
		void Files(params string[] pathAndText)
		{
			string dir = Path.Combine(Path.GetTempPath(), "LightSpotsData" + Guid.NewGuid().ToString("N"));
			folders.Add(dir);
			for (int i = 0; i < pathAndText.Length; i += 2)
			{
				string file = Path.Combine(dir, "Resources", pathAndText[i]);
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllText(file, pathAndText[i + 1]);
			}
			Application.dataPath = dir;
		}

		// As Airplane.CalcRoute: the nearest road ahead of the plane, then the Router stepped until it is done.
		List<Vector3> Route(Vector3 pos, float rot, Road target, int idx)
		{
			Airplane plane = Make<Airplane>();
			plane._pos = pos;
			plane._rot = rot;
			Road start;
			int startidx;
			game.airfield.GetRoadFromPoint(ref pos, out start, out startidx, Road.ROAD_TYPE.RT_GROUNDALL, rot);
			Router router = new Router(start, startidx, target, idx, plane);
			for (int i = 0; i < 100000 && !router.finished; i++)
				router.Step();
			return plane._route;
		}

		[Fact]
		public void AirfieldLoadsWithItsCrossingsGatesAndStands()
		{
			string log = Logged(() => Load(14, "10", "28"));
			Airfield af = game.airfield;

			Assert.DoesNotContain("Error:", log);
			Assert.Equal(new[] { "10", "28" }, af.allowed_runways.Select(r => r.name));
			Assert.Equal(90f, af.GetRoad("10").runwayheading[0], 3);
			Assert.Equal(270f, af.GetRoad("28").runwayheading[0], 3);
			// C, D, E and F cross both runways and both parallels; every crossing is paired from both sides.
			foreach (Road runway in af.runways)
				Assert.Equal("C D E F", string.Join(" ", runway.crosses.Select(c => c.cross.name).OrderBy(n => n)));
			Assert.Equal("A B", string.Join(" ", af.GetRoad("D").crosses.Select(c => c.cross.name).Where(n => n.Length == 1)));
			// (The service road's contacts with the stands are its own, unpaired: only the service cars read them.)
			Assert.All(af.roads.Where(r => r.crosses != null && r.type != Road.ROAD_TYPE.RT_TAXICAR).SelectMany(r => r.crosses), c => Assert.NotNull(c.pair));
			// A hold-short for both runways on each side of the runway on each crossing taxiway.
			Assert.Equal(8, af.gates.Count);
			Assert.All(af.gates, g => Assert.Equal(new[] { "10", "28" }, g.gateroads.Select(r => r.name)));
			Assert.Equal(new[] { "AAL,DAL,JBU,SBS", "AAL,DAL,JBU,SBS", "AAL,DAL,JBU,SBS", "AAL,DAL,JBU,SBS", "GA" }, af.terminals.Select(t => t.filter));
		}

		[Fact]
		public void EveryTypeFlownHasItsOwnFiguresAndTheRunwayServesIt()
		{
			Load(14, "10", "28");
			Airfield af = game.airfield;

			foreach (string code in new[] { "738", "320", "AT7", "CN1" })
			{
				Airptype type = game.GetAirpType(code);
				Assert.Equal(game.dataptypes.getByCode(code).icao, type._code);
				Assert.Equal(game.dataptypes.getByCode(code).classcode, type._class);
				foreach (Road runway in af.runways)
				{
					// An approach line ends on each runway's threshold and the runway is long enough to land on...
					Assert.Same(runway, af.GetRunwayFromIncoming(af.GetIncomingFromRunway(runway), type._landinglen * 1.1f));
					// ...and, from its first entry point, to take off from (Airplane.Handlers.cs).
					Assert.True(TM.dxy(runway.points[runway.points.Count - 1], runway.points[1]) >= type._takeofflen, code + " on " + runway.name);
				}
			}
		}

		[Fact]
		public void EveryStartHourHasTrafficThatFitsTheStands()
		{
			for (int hour = 0; hour < 24; hour++)
			{
				string log = Logged(() => Load(hour, "10", "28"));
				List<Timetable.Action_t> actions = game.timetable.actions;

				Assert.DoesNotContain("Unknow", log);
				Assert.True(actions.Count > 0, "no traffic at " + hour);
				Assert.All(actions, a => Assert.InRange(a.daytime, game.daytime, game.daytime + 0.25f));
				// Planes parked at the start each take a stand: four airline stands, one GA stand.
				Assert.InRange(actions.Count(a => a.action == Airplane.ACTIONS.ACTION_TERMINALSTART && !a.generalaviation), 0, 4);
				Assert.InRange(actions.Count(a => a.action == Airplane.ACTIONS.ACTION_TERMINALSTART && a.generalaviation), 0, 1);
				// A parked arrival turns into its departure only if it parks less than 0.04 day (57.6 min) before it
				// (Airplane.GroundUpdate.cs), so each pair is at most an hour apart.
				Assert.All(actions.Where(a => a.outgoing != null), a => Assert.True(a.outgoing.daytime - a.daytime <= 60 / 1440f, a.plane + " " + a.outgoing.plane));
			}
		}

		[Fact]
		public void EveryStartHourOpensWithAParkedDepartureNoLaterThanItsFirstArrival()
		{
			// The clock runs fast until a strip shows (Game.FixedUpdate); an arrival shows it only at its call, half a
			// minute of flight after it appears, by when the fast clock has run on for hours.
			for (int hour = 0; hour < 24; hour++)
			{
				List<Timetable.Action_t> actions = Load(hour, "10", "28").timetable.actions;
				Timetable.Action_t departure = actions.First(a => a.action == Airplane.ACTIONS.ACTION_TERMINALSTART);
				Timetable.Action_t arrival = actions.FirstOrDefault(a => a.action == Airplane.ACTIONS.ACTION_INCOMING);

				Assert.True(arrival == null || departure.daytime <= arrival.daytime, hour + ": " + departure.plane + " after " + (arrival == null ? "" : arrival.plane));
			}
		}

		[Fact]
		public void TutorialHourPairsArrivalsWithTheirDepartures()
		{
			List<Timetable.Action_t> actions = Load(14, "28").timetable.actions;

			Assert.Equal("AAL1404 AAL1405 JBU1004 SBS4104 N56VI SBS4204 SBS4107 AAL1407", string.Join(" ", actions.Select(a => a.plane)));
			Assert.Equal(Airplane.ACTIONS.ACTION_TERMINALSTART, actions[0].action);
			Timetable.Action_t arrival = actions[1];
			Assert.Equal(Airplane.ACTIONS.ACTION_INCOMING, arrival.action);
			Assert.Equal("KMIA", arrival.from);
			Assert.Equal("AMERICAN", arrival.callsign);
			Assert.True(arrival.outgoing.will_outgoing);
			Assert.Equal("AAL1406 TIST KMIA", arrival.outgoing.plane + " " + arrival.outgoing.from + " " + arrival.outgoing.to);
			// The local time is kept whatever the field's gmt offset: 14:05 is day fraction 0.5868.
			Assert.Equal(14 / 24f + 5 / 1440f, arrival.daytime, 3);
			// JetBlue's inbound landed at 13:25, before the window, so its 14:20 departure starts parked.
			Assert.Equal(Airplane.ACTIONS.ACTION_TERMINALSTART, actions[2].action);
			Timetable.Action_t ga = actions[4];
			Assert.True(ga.generalaviation);
			Assert.Equal("TUPJ NOVEMBER FIVE SIX VICTOR INDIA", ga.to + " " + ga.saycallsign);
		}

		[Fact]
		public void EveryStandHasARouteToBothRunwayEnds()
		{
			Airfield af = Load(14, "10", "28").airfield;

			foreach (Road stand in af.terminals)
				foreach (Road runway in af.runways)
				{
					// Parked as Airplane.InitTerminal places a plane, facing into the stand.
					int k = stand.points.Count / 2;
					List<Vector3> route = Route(stand.points[k - 1], TM.CalcDir(stand.points[k - 1], stand.points[k]), runway, 1);

					Assert.True(route.Count > 0, stand.name + " to " + runway.name);
					// The route passes the hold-short point where the plane waits for its clearance.
					Assert.Contains(af.gates, g => g.gateroads.Contains(runway) && route.Any(p => TM.d2xy(p, g.pos) < 2));
				}
		}

		[Fact]
		public void EveryRunwayExitLeadsBackToTheStands()
		{
			Airfield af = Load(14, "10", "28").airfield;

			foreach (Road runway in af.runways)
				foreach (Road.Cross_t exit in runway.crosses)
				{
					// The exit search wants more than 8 taxiway points on either side of the runway (Airplane.GroundState.cs).
					Assert.InRange(exit.crossidx, 9, exit.cross.points.Count - 10);
					foreach (Road.Knots_t gate in exit.cross.knots.Where(k => af.gates.Contains(k)))
					{
						// The plane stops with its tail past the hold-short point, facing away from the runway.
						float rot = TM.CalcDir(exit.contact, gate.pos);
						Vector3 pos = gate.pos + TM.CalcRotVec(rot, 80);
						foreach (Road stand in af.terminals)
							Assert.True(Route(pos, rot, stand, stand.points.Count / 2).Count > 0, runway.name + " exit " + exit.cross.name + " to " + stand.name);
					}
				}
		}

		[Fact]
		public void FixedColumnDatabasesReadTheirColumns()
		{
			Load(14, "10", "28");
			float lon, lat;

			// The header line is short enough to be skipped; the class is the text from column 51.
			Assert.Null(game.dataptypes.getByCode("IAT"));
			DatAPtypes.DatAPtype_t type = game.dataptypes.getByCode("AT7");
			Assert.Equal("AT72 ATR 72 TURBOPROP", type.icao + " " + type.fullname + " " + type.classcode);
			// Airports: IATA at columns 2-4, then latitude, N/S, longitude, E/W and ICAO after column 47.
			Assert.Equal("STT", game.datairports.GetAbsGeo("TIST", out lon, out lat).iata);
			Assert.Equal(18.34f, lat);
			Assert.Equal(-64.97f, lon);
			Assert.Equal("Cyril E. King", game.datairports.getByIATA("STT").name);
		}

		[Fact]
		public void CommentsAndFieldCountsDecideWhichLinesCount()
		{
			Load(14, "10", "28");
			Files(
				"databases/airlines.txt", "# ICAO,IATA,callsign,name,country\n/ also a comment\nAAL, AA ,AMERICAN,American Airlines,United States\nDAL,DL,,Delta Air Lines,United States\n",
				"databases/schedule.txt", "# arrivals\nMIA,STT,738,AA,1405,14:05,11:20,02:45,AA\n/ departures\nSTT,MIA,738,AA,1406,18:00,15:15,02:45,American Airlines\nJFK,STT,320,B6,1003,15:10,11:10,04:00,B6\n",
				"databases/gaandlocaltraffic.txt", " # GA\nTIST,TIST,14:30,CN1,N172ST,1,2,3,N172ST,NOVEMBER ONE SEVEN TWO SIERRA TANGO\nTISX,TUPJ,14:30,CN1,N56VI,0,0,0,N56VI,NOVEMBER FIVE SIX VICTOR INDIA\nTISX,TIST,14:40,CN1,N731BX,0,0,0,N731BX\n");

			// Airlines: five trimmed fields; an empty field drops the line.
			DatAirlines airlines = new DatAirlines("databases/airlines");
			Assert.Equal("AAL", airlines.getByIATA("AA").icao);
			Assert.Null(airlines.getByIATA("DL"));
			// Schedule: fields split on commas and spaces, so a name with a space makes a bad line, and parsing stops there.
			game.timetable = new Timetable(1, 1);
			string log = Logged(() => new DatTimetable("databases/schedule").BuildTimetable("TIST"));
			Assert.Contains("STRING LINE ERROR: 10", log);
			Assert.Equal("AAL1405", string.Join(" ", game.timetable.actions.Select(a => a.plane)));
			// GA: ten fields, this airport only; a line from and to it is local traffic with its circuits.
			game.timetable = new Timetable(1, 1);
			game.timetable.LoadGA("databases/gaandlocaltraffic");
			Timetable.Action_t local = game.timetable.actions.Single();
			Assert.True(local.localtraffic && local.generalaviation);
			Assert.Equal(Airplane.ACTIONS.ACTION_TERMINALSTART, local.action);
			Assert.Equal("N172ST 1 2 3", local.plane + " " + local.stopngo + " " + local.touchngo + " " + local.lowapp);
		}

		[Fact]
		public void GaLinesLoadPastABlankLineAndWithSpacesAfterTheCommas()
		{
			Load(14, "10", "28");
			Files("databases/gaandlocaltraffic.txt", "TISX, TIST, 14:40, CN1, N731BX, 0, 0, 0, N731BX, NOVEMBER SEVEN THREE ONE BRAVO XRAY\n \t \nTIST,TUPJ,15:30,CN1,N56VI,0,0,0,N56VI,NOVEMBER FIVE SIX VICTOR INDIA\n");

			game.timetable = new Timetable(1, 1);
			game.timetable.LoadGA("databases/gaandlocaltraffic");
			Assert.Equal("N731BX TISX TIST, N56VI TIST TUPJ", string.Join(", ", game.timetable.actions.Select(a => a.plane + " " + a.from + " " + a.to)));
		}

		[Fact]
		public void TypesResolveForEveryPlanePastOneWithoutItsEntry()
		{
			Load(14, "28");
			Airplane none = Make<Airplane>(), ap = Make<Airplane>();
			none._timetable = null;
			ap._timetable = game.timetable.actions.First(a => a.plane == "AAL1405");
			game.airplanes.AddRange(new[] { none, ap });

			game.timetable.SetupICAOpt();
			Assert.Equal("B738 B738", ap._timetable.icaotype + " " + ap._timetable.outgoing.icaotype);
		}

		[Fact]
		public void NumbersReadTheSameWhereTheDecimalPointIsAComma()
		{
			// The light rows' timings (0.5, 1.5, 0.1) show in the first frame's blink; the airports' coordinates.
			Func<string> read = () =>
			{
				float lon, lat;
				game.datairports.GetAbsGeo("TIST", out lon, out lat);
				return (lat * 100).ToString("0") + " " + (lon * 100).ToString("0") + " " + string.Join(" ", game.airfield.objects.SelectMany(o => o.Render(0.1f)).Select(p => p.color.a));
			};
			Load(14, "10", "28");
			string invariant = read();
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			Load(14, "10", "28");
			Assert.Equal(invariant, read());
		}

		[Fact]
		public void TerminalLinesSplitAtTheLastColon()
		{
			Load(14, "10", "28");
			Files("airfields/ktst_terminal.txt", "MAIN: AAL,DAL\nWEST:APRON: GA\nNO FILTER\n: OPEN\n");

			DatTerminals terminals = new DatTerminals("airfields/ktst_terminal");

			// The filter starts at the space after the colon; Airfield trims it.
			Assert.Equal(" AAL,DAL", terminals.getByName("MAIN").filter);
			Assert.Equal(" GA", terminals.getByName("WEST:APRON").filter);
			Assert.Null(terminals.getByName("NO FILTER"));
			Assert.Null(terminals.getByName(""));
		}
	}
}
