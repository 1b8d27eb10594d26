using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// Issue 7: the tower's windows in the TIST level, played as a user plays them with console lines: strips, the
	// DBRITE and ADIRS radars clicked through Control (the scripts' own mouse code) with the pointer verbs, the guided
	// command tree, the runway toggles, the window frames, the tutorial and the banner. Then the rules they rest on.
	// The level starts at 12:00: the clock runs fast until the first strip, a departure waiting at its gate; the next
	// arrival is then made due, so it is inbound 22 miles out and on the scope. The game runs at its own 16x speed
	// where a plane has to get somewhere.
	[Collection("Game")]
	public class WindowTests : GameTestBase
	{
		// of this run alone: another run of the suite may be using the registry at the same time
		static readonly string COMPANY = "LightSpotsWindowTests" + System.Diagnostics.Process.GetCurrentProcess().Id;

		public WindowTests()
			: base(COMPANY)
		{
		}

		// Console lines; a pointer line takes the frames its press, drag or wheel needs.
		static void Do(params string[] lines)
		{
			foreach (string line in lines)
			{
				GameTests.Play(line);
				while (ConsolePlayer.pointerBusy)
					Player.Frame();
			}
		}

		// Menu to level: tutorial on or off, runway 28, the hour.
		static Game Start(bool tutorial = false, string hour = "12:00")
		{
			GameTests.Boot();
			Do("!click tgl_tutorial " + (tutorial ? "on" : "off"), "!click 28 on", "!click 10 off", "!pick dd_time " + hour, "!slide sld_traffic 100", "!click btn_play");
			Game game = GameTests.Load();
			if (!tutorial)
			{
				Airplane inbound = game.airplanes.First(a => a._action == Airplane.ACTIONS.ACTION_INCOMING);
				inbound._acttime = game.daytime;
				Assert.True(GameTests.RunUntil(() => DbriteTag(inbound) != null, 5));
				// its tag goes on the scope at the radar's next 3-second tick
				Player.RunFor(4);
			}
			return game;
		}

		static CommandWin Cmd { get { return Game.instance.cmdwin; } }

		static Airplane Departure()
		{
			return Game.instance.airplanes.First(a => a._active && a._action == Airplane.ACTIONS.ACTION_OUTGOING && a._alt <= 0);
		}

		static Airplane Arrival()
		{
			return Game.instance.airplanes.First(a => a._active && a._action == Airplane.ACTIONS.ACTION_INCOMING && a._alt > 100);
		}

		static T Find<T>(string path) where T : Component
		{
			return GameObject.Find(path).GetComponent<T>();
		}

		static DbriteItem DbriteTag(Airplane ap)
		{
			return Dbrite.instance.planesroot.GetComponentsInChildren<DbriteItem>().FirstOrDefault(t => t.link == ap);
		}

		static AdirsItem AdirsTag(Airplane ap)
		{
			return Adirs.instance.planesroot.GetComponentsInChildren<AdirsItem>().FirstOrDefault(t => t.link == ap);
		}

		static bool Heard(string text)
		{
			return Cmd.txt_history.text.Contains(text);
		}

		static void Near(float x, float y, Vector3 at)
		{
			Assert.Equal(x, at.x, 3);
			Assert.Equal(y, at.y, 3);
		}

		static bool SameColor(Color a, Color b)
		{
			return Mathf.Abs(a.r - b.r) < 0.01f && Mathf.Abs(a.g - b.g) < 0.01f && Mathf.Abs(a.b - b.b) < 0.01f;
		}

		// ---- the jobs ----

		[Fact]
		public void StripsListThePlanesAndSelectThem()
		{
			Game game = Start();
			Airplane dep = Departure(), arr = Arrival();
			arr._emergency = Airplane.EMERGENCY.MECHANICAL;
			Do("!pick dpd_speed 16x");
			Assert.True(GameTests.RunUntil(() => arr._showstrip != null, 10));
			Player.Frame();

			StripItem ds = dep._showstrip, as_ = arr._showstrip;
			Assert.Same(game.timetablewin.dep_root, ds.transform.parent);
			Assert.Same(game.timetablewin.arr_root, as_.transform.parent);
			string[] c1 = ds.col1.text.Split('\n');
			Assert.Equal(new[] { dep._name, dep._timetable.type }, c1.Take(2));
			Assert.Matches("^[0-7]{4}$", c1[2]);
			Assert.Equal(dep._timetable.from + "\n" + dep._timetable.to, ds.col3.text);
			Assert.Matches("^[0-9]{4}\n\n[0-9]{4}$", ds.col2.text);
			Assert.Matches("^[0-9]{4}\n[0-9]+\n[0-9]{4}$", as_.col2.text);
			Assert.Equal(arr._trgrunway.name.PadLeft(7), as_.col5.text);
			Assert.Equal("MECHANICAL EMERGENCY", as_.col4.text.Split('\n')[1]);

			// a click on the strip selects its plane, and its strip lights up
			Do("!click STRIP/" + arr._name);
			Assert.Same(arr, Cmd.cap);
			Assert.True(SameColor(Color.yellow, as_.GetComponent<Image>().color));
			Assert.False(SameColor(Color.yellow, ds.GetComponent<Image>().color));

			// the departure moves on: its runway and the pushback show
			Do("!click CLEAR", dep._name + " PUSHBACK APPROVED, EXPECT RUNWAY 28");
			Assert.True(GameTests.RunUntil(() => ds.col4.text.StartsWith("pushback\n"), 5), ds.col4.text);
			Assert.Equal("     28", ds.col5.text);

			Do("!click STRIP/btn_arrivals", "!click STRIP/btn_text_up");
			Assert.False(Strip.instance.panel_arrivals[0].activeSelf);
			Assert.True(Strip.instance.panel_departures[0].activeSelf);
			Assert.Equal(1.25f, Strip.instance.fontzoom);

			// it goes with its plane
			Do("!click STRIP/" + dep._name, "!click btn_delete");
			Assert.True(ds == null);
		}

		[Fact]
		public void DbriteTagsTheAirborneAndRefreshesEveryThreeGameSeconds()
		{
			Start();
			Airplane arr = Arrival();
			DbriteItem tag = DbriteTag(arr);
			Assert.NotNull(tag);
			Assert.Equal(arr._name, tag.txt_name.text);
			Assert.Equal(string.Format("{0:000} {1}", (int)((arr._alt + 10) / 100f), (int)arr._type.convertPpfToKnots(arr._lv)), tag.txt_data.text);

			// positions are read on a tick every 3 game seconds: 16 ticks in 48 game seconds at 16x
			Do("!pick dpd_speed 16x");
			Vector3 at = tag.transform.localPosition;
			int moves = 0;
			for (int i = 0; i < 180; i++)
			{
				Player.Frame();
				if (tag.transform.localPosition != at)
					moves++;
				at = tag.transform.localPosition;
			}
			Assert.InRange(moves, 15, 17);

			Do("!click DBRITE/" + arr._name);
			Assert.Same(arr, Cmd.cap);
			Assert.Equal(Color.yellow, tag.txt_name.color);

			// a right drag turns the tag towards where it goes (inwards here, so the pointer stays on the scope)
			bool east = tag.transform.localPosition.x > 0;
			Do("!rdrag DBRITE/" + arr._name + (east ? " -40 0" : " 40 0"));
			Assert.Equal(east ? 270f : 90f, tag.rotoffset, 0);

			// zoom steps of 1.25, from 0.007 up
			Assert.Equal(0.005f, Dbrite.instance.zoom);
			Do("!wheel DBRITE/content 2", "!click DBRITE/btn_text_up", "!click DBRITE/btn_vis");
			Assert.Equal(0.007f * 1.25f, Dbrite.instance.zoom, 6);
			Assert.Equal(1.25f, Dbrite.instance.fontzoom);
			Assert.False(Dbrite.instance.visible_ils.activeSelf);
		}

		[Fact]
		public void AdirsShowsTheGroundAndPutsAClickedTaxiwayIntoTheCommand()
		{
			Start();
			Airplane dep = Departure();
			AdirsItem tag = AdirsTag(dep);
			Assert.Equal(dep._name, tag.txt_name.text);
			Assert.Equal(new Vector3(dep._pos.x, -dep._pos.y, 0) * Adirs.instance.zoom, tag.transform.localPosition);
			Assert.Contains(Adirs.instance.GetComponentsInChildren<TextMesh>(), t => t.text == "B");

			Do("!click ADIRS/" + dep._name);
			Assert.Same(dep, Cmd.cap);
			Do("!click TAXI TO RUNWAY", "!click cmdline_1/28", "!rclick ADIRS/B");
			Assert.Equal(dep._name + " TAXI TO RUNWAY 28 VIA B ", Cmd.if_cmd.text);
			Player.Frame();
			Road b = Game.instance.airfield.GetRoad("B");
			List<Vector3> lit = Cmd.detector.GetComponent<RenderLine>().points;
			Assert.Equal((b.points.Count - 5 + 4) / 5 + 1, lit.Count);
			Assert.Equal(new Vector3(b.points[0].x, -b.points[0].y, 0), lit[0]);

			Transform map = Adirs.instance.planesroot.parent.GetChild(0);
			float zoom = Adirs.instance.zoom;
			Do("!wheel ADIRS/content 1");
			Assert.Equal(zoom * 1.25f, Adirs.instance.zoom, 5);
			Vector3 pan = map.localPosition;
			Do("!drag ADIRS/content 40 20");
			Assert.True(map.localPosition.x > pan.x && map.localPosition.y > pan.y);
			Assert.Equal(map.localPosition, Adirs.instance.planesroot.localPosition);

			// the selected plane's route is drawn once it has one
			Do("!click CLEAR", dep._name + " PUSHBACK APPROVED, EXPECT RUNWAY 28");
			// the route is worked out at the plane's next physics step
			Assert.True(GameTests.RunUntil(() => dep._route.Count > 0, 1), "no route");
			Player.Frame();
			Assert.Equal(dep._route.Select(p => new Vector3(p.x, -p.y, p.z)), Adirs.instance.route.points);

			// an arrival down and sent to the terminal gets its stand marked and its terminal's lines drawn
			Airplane arr = Arrival();
			Do("!pick dpd_speed 16x");
			Assert.True(GameTests.RunUntil(() => arr._showstrip != null, 10), "no call");
			Do(arr._name + " RUNWAY 28 CLEARED TO LAND");
			Assert.True(GameTests.RunUntil(() => arr._alt <= 0 && arr._state == Airplane.STATES.STATE_WAITING, 60), "no landing");
			Do("!click STRIP/" + arr._name, "!click TAXI TO TERMINAL", "!click SEND");
			Transform mark = Adirs.instance.terminal_marker;
			Vector3 stand = arr._terminal.points[arr._terminal.points.Count / 2], planes = Adirs.instance.planesroot.localPosition;
			Assert.True(mark.gameObject.activeSelf);
			Near(stand.x * Adirs.instance.zoom + planes.x, -stand.y * Adirs.instance.zoom + planes.y, mark.localPosition);
			Assert.Equal(Game.instance.airfield.terminals.Where(t => t.filter.Equals(arr._globalterminal.filter)).Sum(t => t.points.Count), Adirs.instance.termlines.points.Count);
		}

		[Fact]
		public void TheCommandTreeAloneTakesADepartureFromGateToDeparture()
		{
			Start();
			Airplane dep = Departure();
			string rw = "28";
			Do("!pick dpd_speed 16x");

			Do("!click STRIP/" + dep._name, "!click PUSHBACK APPROVED, EXPECT RUNWAY", "!click cmdline_1/" + rw);
			Assert.Equal(dep._name + " PUSHBACK APPROVED, EXPECT RUNWAY 28 ", Cmd.if_cmd.text);
			Do("!click SEND");
			Assert.True(Heard(dep._name + ": GROUND,  28 PUSHBACK APPROVED."), Cmd.txt_history.text);
			Assert.True(GameTests.RunUntil(() => Heard("ready to taxi"), 30), "no ready to taxi");

			Do("!click STRIP/" + dep._name, "!click TAXI TO RUNWAY", "!click cmdline_1/" + rw, "!click SEND");
			Assert.True(Heard(dep._name + ": TAXI TO RUNWAY 28 " + dep._name), Cmd.txt_history.text);
			bool rolled = false;
			Assert.True(GameTests.RunUntil(() => (rolled |= dep._lv > 10) && dep._lv == 0, 60), "no hold at the runway: " + dep._state + " " + dep._lv + " " + dep._pos + " rolled " + rolled + "\n" + Cmd.txt_history.text);

			// the heading comes from the slider on the row the last word sits on
			Do("!click STRIP/" + dep._name, "!click AFTER DEPARTURE FLY HEADING", "!slide cmdline_1/slider 270", "!click RUNWAY", "!click CLEARED FOR TAKEOFF");
			Assert.Equal(dep._name + " AFTER DEPARTURE FLY HEADING 270 RUNWAY 28 CLEARED FOR TAKEOFF ", Cmd.if_cmd.text);
			Do("!click SEND");
			Assert.True(GameTests.RunUntil(() => dep._alt > 100, 60), "no takeoff");
			// the score message slides in on the banner
			Assert.True(GameTests.RunUntil(() => MessagePanel.instance.text.text.Contains(dep._name + " Successful takeoff"), 20), MessagePanel.instance.text.text);
			Assert.StartsWith("<color=#90FF90>", MessagePanel.instance.text.text);

			// its tag shows on the scope at the next position tick
			Assert.True(GameTests.RunUntil(() => DbriteTag(dep) != null && DbriteTag(dep).transform.localPosition.magnitude < 1000, 5), "no tag");
			Do("!click DBRITE/" + dep._name, "!click CONTACT DEPARTURE", "!click SEND");
			Assert.True(Heard(dep._name + ": Roger, Good"), Cmd.txt_history.text);
			Assert.True(GameTests.RunUntil(() => Mathf.Abs(dep._rot - 270) < 1, 20), "no heading 270: " + dep._rot);
			Assert.True(dep._showstrip == null);
		}

		[Fact]
		public void ARunwayToggleSwitchesTheActiveSet()
		{
			Game game = Start();
			List<Vector3> ils28 = new List<Vector3>(Dbrite.instance.visible_ils.GetComponent<RenderLine>().points);

			Do("!click runways/10");
			Assert.Equal(new[] { "10" }, Settings.instance.runways);
			Assert.False(Find<Toggle>("runways/28").isOn);
			Assert.Equal(new[] { "10" }, game.airfield.allowed_runways.Select(r => r.name));

			// the scope's extended centre line: 14 one-mile points and an end, from 1 mile out on runway 10's side
			Player.Frame();
			Road r10 = game.airfield.GetRoad("10");
			Vector3 mid = r10.points[r10.points.Count / 2], dir = mid - r10.points[r10.points.Count - 1];
			dir.Normalize();
			Vector3 first = mid + dir * TM.milesToFeet(1);
			List<Vector3> ils = Dbrite.instance.visible_ils.GetComponent<RenderLine>().points;
			Assert.Equal(15, ils.Count);
			Assert.Equal(first.x, ils[0].x, 1);
			Assert.Equal(-first.y, ils[0].y, 1);
			Assert.NotEqual(ils28[0], ils[0]);
		}

		[Fact]
		public void WindowsMoveResizeComeForwardAndComeBackWhereTheyWereLeft()
		{
			Start();
			CanvasWindow cmd = Cmd.GetComponent<CanvasWindow>();
			window db = Dbrite.instance.GetComponent<window>();
			float unit = 2 * 11f / Screen.height;
			Vector3 at = cmd.transform.localPosition;
			float w = db.width, h = db.height;

			// (the scope sits in the bottom left corner: its size handle is dragged up and right)
			Do("!drag COMMAND/title_frame 200 -100", "!drag DBRITE/sizer 100 50");
			Assert.Equal(at.x + 200 * unit, cmd.transform.localPosition.x, 2);
			Assert.Equal(at.y - 100 * unit, cmd.transform.localPosition.y, 2);
			Assert.Equal(w + 100 * unit, db.width, 2);
			Assert.Equal(h - 50 * unit, db.height, 2);
			Assert.Equal(db.transform.parent.childCount - 2, db.transform.GetSiblingIndex());

			Do("!click tgl_adirs off");
			Player.Frame();
			Assert.False(Adirs.instance.gameObject.activeSelf);
			Do("!click tgl_adirs on");
			Player.Frame();
			Assert.True(Adirs.instance.gameObject.activeSelf);

			// the level ends; the next run starts from the saved file
			Vector3 cmdAt = cmd.transform.localPosition;
			float dbw = db.width, dbh = db.height;
			Do("!press Escape", "!click btn_quit");
			Assert.True(GameTests.RunUntil(() => Game.instance == null && GameObject.Find("btn_play") != null, 5));
			string saved = Path.Combine(Application.persistentDataPath, "prefs");
			Player.Reset();
			Application.persistentDataPath = Folder();
			Directory.CreateDirectory(Application.persistentDataPath);
			File.Copy(saved, Path.Combine(Application.persistentDataPath, "prefs"));
			Start();
			cmd = Cmd.GetComponent<CanvasWindow>();
			db = Dbrite.instance.GetComponent<window>();
			Assert.Equal(cmdAt.x, cmd.transform.localPosition.x, 3);
			Assert.Equal(cmdAt.y, cmd.transform.localPosition.y, 3);
			Assert.Equal(dbw, db.width, 3);
			Assert.Equal(dbh, db.height, 3);
		}

		[Fact]
		public void TheTutorialPausesOnEachPopupUntilNextAndStopsWhenAsked()
		{
			Start(tutorial: true);
			GameObject popup = Tutorial.instance.popup;
			Assert.True(popup.activeSelf);
			Assert.Equal("TUTORIAL - WELCOME TO TOWER!3D", Tutorial.instance.txt_title.text);
			Assert.Equal("NEXT", Tutorial.instance.txt_btn.text);
			Assert.Equal(0f, Time.timeScale);
			Assert.True(Cmd.btn_pause.toggled);
			Assert.False(Cmd.gameObject.activeSelf || Strip.instance.gameObject.activeSelf);
			float day = Game.instance.daytime;
			Player.RunFor(1);
			Assert.Equal(day, Game.instance.daytime);

			Do("!click btn_next");
			Assert.Equal("TUTORIAL - COMMAND PANEL", Tutorial.instance.txt_title.text);
			Assert.True(Cmd.gameObject.activeSelf);
			Assert.False(Adirs.instance.gameObject.activeSelf || Dbrite.instance.gameObject.activeSelf || Strip.instance.gameObject.activeSelf);

			Do("!click tgl_stoptutor on", "!click btn_next");
			Player.RunFor(2);
			Assert.False(popup.activeSelf);
			Assert.Equal(1f, Time.timeScale);
			Assert.False(Cmd.btn_pause.toggled);
			Assert.True(Adirs.instance.gameObject.activeSelf && Dbrite.instance.gameObject.activeSelf && Strip.instance.gameObject.activeSelf);
			Assert.True(Game.instance.daytime > day);

			// the banner's welcome stays 5 seconds, then the empty banner slides 120 units down
			Assert.Equal("<size=50><color=#FFFFFF>WELCOME TO TOWER 3D!</color></size>", MessagePanel.instance.text.text);
			float top = MessagePanel.instance.panel.localPosition.y;
			Player.RunFor(6);
			Assert.Equal(top - 120, MessagePanel.instance.panel.localPosition.y, 0);
		}

		// ---- the rules ----

		// Strips for the planes in play (departures from activation, arrivals once they have called), a tag on the
		// ground radar below 99.5 feet and on the scope above, none for a plane not yet in play; a plane of the other
		// controller is greyed.
		[Fact]
		public void OnlyPlanesInPlayHaveStripsAndEachRadarTagsItsOwn()
		{
			Game game = Start();
			Do("!pick dpd_speed 16x");
			Assert.True(GameTests.RunUntil(() => Arrival()._showstrip != null, 10));
			Player.Frame();

			foreach (Airplane ap in game.airplanes)
			{
				bool called = ap._action == Airplane.ACTIONS.ACTION_OUTGOING || Heard(ap._name + ": Saint Thomas Tower");
				Assert.Equal(ap._active && called, ap._showstrip != null);
				Assert.Equal(ap._active && ap._alt < 99.5f, AdirsTag(ap) != null);
				Assert.Equal(ap._active && ap._alt >= 99.5f, DbriteTag(ap) != null);
			}
			Assert.Equal(game.airplanes.Count(a => a._active && a._alt < 99.5f), Adirs.instance.planesroot.childCount);

			// a ground controller sees the tower's planes greyed and without text
			Settings.instance.controller = Airplane.OWNER.OWNER_GROUND;
			Airplane arr = Arrival(), dep = Departure();
			Assert.Equal(Airplane.OWNER.OWNER_TOWER, arr._owner);
			Player.Frame();
			Assert.Equal(Color.white / 2, arr._showstrip.GetComponent<Image>().color);
			Assert.Equal(Color.clear, DbriteTag(arr).txt_name.color);
			Assert.NotEqual(Color.clear, AdirsTag(dep).txt_name.color);
		}

		// An override's text replaces its word (the plane's runway for %trgrunway) and greys its word for a plane
		// without a runway; generated nodes list the active runways with the longest taxiways, or every runway;
		// a '-' word adds only the slider's value.
		[Fact]
		public void TreeWordsFollowOverridesGeneratorsAndSliders()
		{
			Start();
			Airplane dep = Departure(), arr = Arrival();

			Do("!click ADIRS/" + dep._name);
			Toggle runway = Find<Toggle>("cmdline_0/RUNWAY");
			Assert.False(runway.interactable);
			Do("!click cmdline_0/RUNWAY");
			Assert.Equal(dep._name + " ", Cmd.if_cmd.text);

			Do("!click TAXI TO RUNWAY");
			Assert.Equal(new[] { "28" }, Shown(1));
			Do("!click cmdline_1/28");
			string[] via = Shown(2);
			int taxiways = Game.instance.airfield.roads.Where(r => r.type == Road.ROAD_TYPE.RT_TAXIWAY).Select(r => r.name).Distinct().Count();
			Assert.Equal(Math.Min(8, taxiways), via.Length);
			Assert.All(via, v => Assert.Equal(Road.ROAD_TYPE.RT_TAXIWAY, Game.instance.airfield.GetRoad(v.Substring(4)).type));
			Assert.Equal(via.Length, via.Distinct().Count());
			Do("!click cmdline_2/" + via[0]);
			Assert.Equal(dep._name + " TAXI TO RUNWAY 28 " + via[0] + " ", Cmd.if_cmd.text);

			Do("!click CLEAR", "!click ADIRS/" + dep._name, "!click HOLD SHORT OF RUNWAY");
			Assert.Equal(new[] { "10", "28" }, Shown(1).OrderBy(s => s));

			Do("!click DBRITE/" + arr._name);
			Assert.True(Find<Toggle>("cmdline_0/RUNWAY").interactable);
			Assert.True(GameObject.Find("cmdline_0/RUNWAY/RUNWAY 28") != null);
			Do("!click cmdline_0/RUNWAY", "!click CLEARED TO LAND");
			Assert.Equal(arr._name + " RUNWAY 28 CLEARED TO LAND ", Cmd.if_cmd.text);

			Do("!click DBRITE/" + arr._name, "!click TURN LEFT HEADING", "!slide cmdline_1/slider 270", "!click -OK");
			Assert.Equal(arr._name + " TURN LEFT HEADING 270 ", Cmd.if_cmd.text);
			Do("!click DBRITE/" + arr._name, "!click TURN RIGHT", "!click DEGREES");
			Assert.Equal(arr._name + " TURN RIGHT 045 DEGREES ", Cmd.if_cmd.text);
		}

		// The words on a command row that take clicks.
		static string[] Shown(int row)
		{
			Transform r = Cmd.cmdlines[row];
			List<string> words = new List<string>();
			for (int i = 0; i < r.childCount; i++)
			{
				Toggle t = r.GetChild(i).GetComponent<Toggle>();
				if (t != null && t.gameObject.activeSelf)
					words.Add(t.name);
			}
			return words.ToArray();
		}

		// A runway's two directions share a row after a blank, one on at a time; switching the active one off
		// leaves none, and its other direction stays off.
		[Fact]
		public void RunwayDirectionsPairUpOneOnAtATime()
		{
			Game game = Start();
			Transform rows = Cmd.runways_root;
			Assert.Equal("-", rows.GetChild(0).name);
			Assert.False(rows.GetChild(0).GetComponent<Toggle>().enabled);
			string[] pair = { rows.GetChild(1).name, rows.GetChild(2).name };
			Assert.Equal(new[] { "10", "28" }, pair.OrderBy(s => s));
			for (int i = 3; i < rows.childCount; i++)
				Assert.False(rows.GetChild(i).gameObject.activeSelf && rows.GetChild(i).name != "-");
			Assert.Same(game.airfield.GetRoad("28"), Cmd.GetRunwayPair(game.airfield.GetRoad("10")));
			Assert.Same(game.airfield.GetRoad("10"), Cmd.GetRunwayPair(game.airfield.GetRoad("28")));

			Do("!click runways/28");
			Assert.Empty(Settings.instance.runways);
			Assert.False(Find<Toggle>("runways/10").isOn);
			Assert.Empty(game.airfield.allowed_runways);
			Player.Frame();
			Assert.Empty(Dbrite.instance.visible_ils.GetComponent<RenderLine>().points);

			// an airfield with one runway lists it after the blank
			game.airfield.runways.Remove(game.airfield.GetRoad("28"));
			typeof(CommandWin).GetMethod("SetupRunways", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Cmd, null);
			Assert.True(rows.GetChild(1).gameObject.activeSelf);
			Assert.Equal("10", rows.GetChild(1).name);
		}

		// Without saved state each window opens in its corner; a saved place off the screen is pulled back on it,
		// and a saved size is taken.
		[Fact]
		public void WindowsOpenInTheirCornersAndStayOnTheScreen()
		{
			Start();
			CanvasWindow cmd = Cmd.GetComponent<CanvasWindow>(), strip = Strip.instance.GetComponent<CanvasWindow>();
			window db = Dbrite.instance.GetComponent<window>(), ad = Adirs.instance.GetComponent<window>();
			Vector3 min = cmd.screenmin, max = cmd.screenmax;
			Near(min.x + 5, max.y - 5.6f, cmd.transform.localPosition);
			Near(max.x - strip.width + 5, min.y + strip.height - 4.9f, strip.transform.localPosition);
			Near(min.x + 5, min.y + db.height - 5, db.transform.localPosition);
			Near(max.x - ad.width + 5, max.y - 5.6f, ad.transform.localPosition);

			Do("!press Escape", "!click btn_quit");
			Assert.True(GameTests.RunUntil(() => GameObject.Find("btn_play") != null, 5));
			PlayerPrefs.SetFloat("cmdwin_x", 500);
			PlayerPrefs.SetFloat("cmdwin_y", -500);
			PlayerPrefs.SetFloat("strip_w", 14);
			PlayerPrefs.SetFloat("strip_h", 9);
			PlayerPrefs.SetFloat("adirs_x", -500);
			Do("!click btn_play");
			GameTests.Load();
			cmd = Cmd.GetComponent<CanvasWindow>();
			strip = Strip.instance.GetComponent<CanvasWindow>();
			ad = Adirs.instance.GetComponent<window>();
			Near(max.x - cmd.width + 5, min.y + cmd.height - 4.9f, cmd.transform.localPosition);
			Assert.Equal(14f, strip.width);
			Assert.Equal(9f, strip.height);
			Assert.Equal(min.x + 5, ad.transform.localPosition.x, 3);
		}
	}
}
