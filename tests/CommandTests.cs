using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
	// Issue 6: tower control in the running TIST level. Commands are typed into the command window as the console
	// player types them (the line, then Return) and read back from its history; the planes are the level's own,
	// flown by their own scripts at the window's 16x speed. First one test per job, then the rules they rest on.
	// The forecast is Foggy, which keeps the wind calm, except where a test sets the wind.
	[Collection("Game")]
	public class CommandTests : GameTestBase
	{
		const float SPEED = 16f;
		Game game;

		public CommandTests()
			: base("LightSpotsCommandTests")
		{
		}

		// ---- the session ----

		// TIST from the menu at that hour, runway 28, fog (calm wind), all traffic; the window at 16x. The clock runs
		// fast until the first plane calls (from 09:00 the departure SBS4103 at 09:30; arrivals are made due with Due).
		// The random generator is seeded, so the stands the planes get are the same each run.
		Game Start(int hour)
		{
			UnityEngine.Random.InitState(6);
			GameTests.Boot();
			GameTests.Play("!click tgl_tutorial off", "!click 28 on", "!click 10 off", "!pick dd_time " + hour.ToString("00") + ":00",
				"!pick dd_forecast Foggy", "!slide sld_traffic 100", "!click btn_play");
			game = GameTests.Load();
			GameTests.Play("!pick dpd_speed 16x");
			return game;
		}

		// A line typed into the command field and sent with Return, as the console player types it.
		void Type(string line)
		{
			GameTests.Play(line, "!release Return");
		}

		// The command history, newest first, without the clock.
		List<string> History()
		{
			return game.cmdwin.txt_history.text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(l => l.Substring(l.IndexOf(" - ") + 3)).ToList();
		}

		// The newest history line.
		string Last()
		{
			return History().FirstOrDefault();
		}

		// A command typed, then its answer: the newest line after it.
		string Answer(string line)
		{
			Type(line);
			return Last();
		}

		bool Heard(string text)
		{
			return History().Any(l => l.Contains(text));
		}

		Airplane Plane(string name)
		{
			return game.airplanes.First(a => a._name == name);
		}

		// Frames until done, for at most that many minutes of game time at 16x.
		static bool Until(Func<bool> done, float minutes)
		{
			return GameTests.RunUntil(done, minutes * 60f / SPEED);
		}

		// Flies on for that many minutes of game time.
		static void Wait(float minutes)
		{
			Player.RunFor(minutes * 60f / SPEED);
		}

		static T Get<T>(object o, string field)
		{
			return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		// A scheduled plane starts its flight now rather than at its time.
		void Due(Airplane ap)
		{
			ap._acttime = game.daytime;
		}

		// A departure that has called: pushed back and taxiing to runway 28 along A, stopped at its stop bar.
		void ToStopBar(Airplane ap, string callsign)
		{
			Type(ap._name + " PUSHBACK APPROVED, EXPECT RUNWAY 28");
			Assert.True(Until(() => Heard(callsign + " ready to taxi."), 10));
			Type(ap._name + " RUNWAY 28 TAXI VIA A");
			Assert.True(Until(() => Stopped(ap) && ap._pos.y < -300 && Math.Abs(ap._pos.x - 3450) < 10, 30));
		}

		static bool Stopped(Airplane ap)
		{
			return ap._lv == 0 && Get<bool>(ap, "_taxistop");
		}

		static List<string> Spoken()
		{
			object buffer = typeof(TowerSpeak).GetField("saybuffer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(TowerSpeak.instance);
			return ((System.Collections.IEnumerable)buffer).Cast<object>().Select(s => Get<string>(s, "say")).ToList();
		}

		// ---- the jobs ----

		[Fact]
		public void PilotsCallInToTheHistoryAndTheSpeech()
		{
			Start(9);

			Assert.Equal("SBS4103: Saint Thomas Tower, SEABORNE 4103 requesting push and start.", Last());
			Assert.Contains("Saint Thomas Tower, SEABORNE FOUR ONE ZERO THREE requesting push and start.", Spoken());
			// an arrival calls once within 20 miles of the runway
			Airplane ap = Plane("DAL2171");
			Due(ap);
			Assert.True(Until(() => ap._active, 1));
			Assert.True(TM.dxy(ap._pos, ap._trgrunway.points[0]) > TM.milesToFeet(21));
			Assert.True(Until(() => Heard("DAL2171: Saint Thomas Tower, DELTA 2171 with you Runway 28."), 2));
			Assert.InRange(TM.dxy(ap._pos, ap._trgrunway.points[0]), TM.milesToFeet(19.5f), TM.milesToFeet(20));
			Assert.Contains("Saint Thomas Tower, DELTA TWO ONE SEVEN ONE with you Runway TWO EIGHT .", Spoken());
		}

		[Fact]
		public void DepartureGoesFromPushbackToDepartureControl()
		{
			Start(9);
			Airplane ap = Plane("SBS4103");

			Assert.Equal("SBS4103: GROUND,  28 PUSHBACK APPROVED. SBS4103", Answer("SBS4103 PUSHBACK APPROVED, EXPECT RUNWAY 28"));
			Assert.Equal(Airplane.STATES.STATE_TO_RUNWAY, ap._state);
			Assert.True(Until(() => Heard("SBS4103: Saint Thomas Ground, SEABORNE 4103 ready to taxi."), 5));
			Assert.Equal("SBS4103: RUNWAY 28 TAXI VIA A SBS4103", Answer("SBS4103 RUNWAY 28 TAXI VIA A"));
			Assert.Equal("SBS4103: HOLD SHORT OF TAXIWAY E SBS4103", Answer("SBS4103 HOLD SHORT OF TAXIWAY E"));
			// it stops on A before E, then goes on to the stop bar of runway 28 on F
			Assert.True(Until(() => Stopped(ap), 20));
			Assert.InRange(ap._pos.x, 1000, 1300);
			Assert.Equal("SBS4103: CONTINUE TAXI SBS4103", Answer("SBS4103 CONTINUE TAXI"));
			Assert.True(Until(() => Stopped(ap) && ap._pos.x > 3400, 20));
			Assert.InRange(ap._pos.y, -400, -300);
			Assert.Equal("SBS4103: RUNWAY 28 LINE UP AND WAIT SBS4103", Answer("SBS4103 RUNWAY 28 LINE UP AND WAIT"));
			Assert.True(Until(() => ap._state == Airplane.STATES.STATE_TAKEOFFUP, 10));
			Wait(1);
			Assert.Equal(0, ap._lv);
			Assert.InRange(ap._pos.y, -10, 10);
			Assert.Equal("SBS4103: AFTER DEPARTURE TURN LEFT 30 DEGREES RUNWAY 28 CLEARED FOR TAKEOFF SBS4103",
				Answer("SBS4103 AFTER DEPARTURE TURN LEFT 30 DEGREES RUNWAY 28 CLEARED FOR TAKEOFF"));
			Assert.True(Until(() => ap._state == Airplane.STATES.STATE_FLYAWAY, 5));
			Assert.Contains("SBS4103 Successful takeoff. +10 pts", History());
			Assert.Equal(10, game.score);
			// past the turn altitude it turns left 30 degrees off the runway heading
			float heading = ap._trgrunway.runwayheading[0];
			Assert.True(Until(() => Math.Abs(TM.DeltaAngle(ap._rot, heading - 30)) < 0.5f, 5));
			Assert.True(ap._alt > 500);
			Assert.Equal("+10", game.cmdwin.txt_score.text);
			Assert.Equal("SBS4103: Roger, Good Day.", Answer("SBS4103 CONTACT DEPARTURE"));
			Assert.True(ap._departure);
			Type("SBS4103 REPORT HEADING");
			Assert.Equal("CMD: SBS4103 REPORT HEADING", Last());
		}

		[Fact]
		public void ArrivalLandsParksAndTurnsIntoItsDeparture()
		{
			// at 13:00 the clock runs fast to SBS4203's call at 13:20; JetBlue's 13:25 arrival calls after it, 55 minutes
			// before its departure
			Start(13);
			Airplane ap = Plane("JBU1003");
			Assert.True(Until(() => Heard("JBU1003: Saint Thomas Tower, JETBLUE 1003 with you Runway 28."), 10));

			Assert.Equal("JBU1003: RUNWAY 28 CLEARED TO LAND JBU1003", Answer("JBU1003 RUNWAY 28 CLEARED TO LAND"));
			Assert.True(Until(() => ap._state == Airplane.STATES.STATE_ESCAPE_RUNWAY, 15));
			Assert.Contains("JBU1003 Successful landing. +10 pts", History());
			Assert.Equal("+10", game.cmdwin.txt_score.text);
			Assert.Equal(2, ap._trgrunway.landcnt);
			// it vacates onto a taxiway to the side of the stands and stops short of runway 28's stop bar
			Assert.True(Until(() => ap._state == Airplane.STATES.STATE_WAITING, 10));
			Assert.InRange(ap._pos.y, -400, -300);
			Assert.Equal("JBU1003: TAXI TO TERMINAL VIA A JBU1003", Answer("JBU1003 TAXI TO TERMINAL VIA A"));
			Road stand = ap._terminal;
			Assert.Equal(Road.ROAD_TYPE.RT_TERMINAL, stand.type);
			Assert.Contains("JBU", stand.filter);
			Assert.True(stand.locked);
			// parked less than an hour before its departure, it turns into it
			Assert.True(Until(() => !ap._active, 15));
			Assert.Equal("JBU1004", ap._name);
			Assert.Equal(Airplane.ACTIONS.ACTION_OUTGOING, ap._action);
			Assert.Equal(Airplane.STATES.STATE_WAITING, ap._state);
			Assert.True(TM.dxy(ap._pos, stand.points[6]) < 60);
			Due(ap);
			Assert.True(Until(() => Heard("JBU1004: Saint Thomas Tower, JETBLUE 1004 requesting push and start."), 1));
			Assert.Equal("JBU1004: TOWER,  28 PUSHBACK APPROVED. JBU1004", Answer("JBU1004 PUSHBACK APPROVED, EXPECT RUNWAY 28"));
			Assert.True(Until(() => Heard("JBU1004: Saint Thomas Tower, JETBLUE 1004 ready to taxi."), 5));
		}

		[Fact]
		public void TheGearComesDownOnceBelowTheGlideSlope()
		{
			Start(9);
			Airplane ap = Plane("DAL2171");
			Due(ap);
			Assert.True(Until(() => Heard("DAL2171: Saint Thomas Tower"), 3));
			Type("DAL2171 RUNWAY 28 CLEARED TO LAND");
			// low on the approach between 11000 and 10000 ft out the gear comes down and stays down
			Assert.True(Until(() => ap._pos.magnitude < 10900, 10));
			ap._alt = 200;
			bool open = false;
			int moves = 0;
			Assert.True(Until(() => { if (Get<bool>(ap, "_wheels_open") != open) { open = !open; moves++; } return ap._pos.magnitude < 10000; }, 1));
			Assert.Equal(1, moves);
			Assert.True(open);
		}

		[Fact]
		public void LocalTrafficFliesCircuitsCountingItsStopAndGoes()
		{
			Start(8);
			Airplane ap = Plane("N172ST");
			Assert.True(ap._localtraffic);
			Assert.Equal(new[] { 1, 2, 0 }, new[] { ap._stopngo, ap._touchngo, ap._lowapp });
			ToStopBar(ap, "N172ST");

			Assert.Equal("N172ST: Negative!", Answer("N172ST CLEARED FOR TAKEOFF"));
			Assert.Equal("N172ST: LEFT CLOSED TRAFFIC APPROVED RUNWAY 28 CLEARED FOR TAKEOFF N172ST",
				Answer("N172ST LEFT CLOSED TRAFFIC APPROVED RUNWAY 28 CLEARED FOR TAKEOFF"));
			Assert.True(Until(() => ap._state == Airplane.STATES.STATE_PATTERN, 10));
			// the left circuit: upwind past the far end, crosswind, downwind south of the field
			Assert.True(Until(() => ap._pos.y > 10000, 10));
			Assert.Equal("N172ST: RUNWAY 28 CLEARED FOR STOP AND GO HOLD SHORT OF TAXIWAY D N172ST",
				Answer("N172ST RUNWAY 28 CLEARED FOR STOP AND GO HOLD SHORT OF TAXIWAY D"));
			Assert.True(Until(() => ap._state == Airplane.STATES.STATE_LAND, 20));
			Assert.True(Until(() => ap._state == Airplane.STATES.STATE_TAKEOFFUP, 5));
			Assert.True(Until(() => ap._state == Airplane.STATES.STATE_PATTERN, 5));
			Assert.Equal(0, ap._stopngo);
			// clearances count from 101 ft up
			Assert.Equal("N172ST: Negative!", Answer("N172ST RUNWAY 28 CLEARED TO TOUCH AND GO"));
			Assert.True(Until(() => ap._alt > 500, 5));
			Assert.Equal("N172ST: Negative!", Answer("N172ST RUNWAY 28 CLEARED FOR STOP AND GO"));
			Assert.Equal("N172ST: Negative!", Answer("N172ST RUNWAY 28 CLEARED FOR LOW APPROACH"));
			Assert.Equal("N172ST: RUNWAY 28 CLEARED TO TOUCH AND GO N172ST", Answer("N172ST RUNWAY 28 CLEARED TO TOUCH AND GO"));
			Assert.Equal(Airplane.LANDING_TRICKS.LT_TOUCHANDGO, ap._landtrick);
		}

		[Fact]
		public void LocalTrafficLowApproachIsCountedAndTheCircuitGoesOn()
		{
			Start(8);
			Airplane ap = Plane("N172ST");
			ToStopBar(ap, "N172ST");
			Type("N172ST LEFT CLOSED TRAFFIC APPROVED RUNWAY 28 CLEARED FOR TAKEOFF");
			Assert.True(Until(() => ap._state == Airplane.STATES.STATE_PATTERN && ap._pos.y > 10000, 20));
			// as a schedule line with one low approach
			ap._lowapp = 1;
			Assert.Equal("N172ST: RUNWAY 28 CLEARED FOR LOW APPROACH N172ST", Answer("N172ST RUNWAY 28 CLEARED FOR LOW APPROACH"));
			Assert.True(Until(() => ap._state == Airplane.STATES.STATE_FLYOVER, 20));
			Assert.Equal(0, ap._lowapp);
			Assert.Same(ap._trgrunway, Get<Road>(ap, "_patterntrgrunway"));
			// past the far end it flies the left circuit again, back to the approach of 28
			Assert.True(Until(() => ap._state == Airplane.STATES.STATE_PATTERN, 5));
			Assert.True(Until(() => ap._state == Airplane.STATES.STATE_INCOMING, 20));
			Assert.Equal("28", ap._trgrunway.name);
		}

		[Fact]
		public void PilotsReportHeadingPositionAndAirspeed()
		{
			Start(9);
			Due(Plane("DAL2171"));
			Assert.True(Until(() => Heard("DAL2171: Saint Thomas Tower"), 3));

			Assert.Equal("DAL2171: heading is 270 degrees", Answer("DAL2171 REPORT HEADING"));
			Assert.Matches(@"^DAL2171:  (19|20) miles east from the airport$", Answer("DAL2171 REPORT POSITION"));
			string speed = Answer("DAL2171 REPORT AIRSPEED");
			Assert.Matches(@"^DAL2171:  our speed is 2\d\d knots$", speed);
			Assert.Contains("DELTA TWO ONE SEVEN ONE: HEADING IS TWO SEVEN ZERO  DEGREES", Spoken());
			GameTests.Play("!click btn_lastcall");
			Assert.Equal("LAST PLANE CALLED", game.cmdwin.if_cmd.text);
			GameTests.Play("!press Return", "!release Return");
			Assert.Equal(speed, Last());
			Assert.Equal(speed, History()[1]);
		}

		[Fact]
		public void RefusalsAndErrorsAnswerAsListed()
		{
			Start(9);
			Airplane arrival = Plane("DAL2171");
			Airplane departure = Plane("AAL1404");
			Due(arrival);
			Due(departure);
			Assert.True(Until(() => Heard("AAL1404: Saint Thomas Tower, AMERICAN 1404 requesting push and start."), 2));
			Assert.True(Until(() => Heard("DAL2171: Saint Thomas Tower"), 3));

			Assert.Equal("DAL2171: Say again!", Answer("DAL2171 CLEARED TO LAND"));
			Assert.Equal("DAL2171: Negative!", Answer("DAL2171 RUNWAY 10 CLEARED TO LAND"));
			Assert.Equal("BAD CMD: DAL2171", Answer("DAL2171"));
			Assert.Equal("PLANE NOT FOUND: DAL2170", Answer("DAL2170 RUNWAY 28 CLEARED TO LAND"));
			Assert.Equal("AAL1404: Negative!", Answer("AAL1404 TAXI TO RUNWAY 28"));
			Assert.Equal("AAL1404: Unable to takeoff from this runway. The runway is too short for takeoff",
				Answer("AAL1404 PUSHBACK APPROVED, EXPECT RUNWAY 28 AT E"));
			Wind._winddir = 270;
			Wind._windforce = 15;
			Assert.Equal("AAL1404: TAILWIND IS TOO HIGH, TAKEOFF DELAYED", Answer("AAL1404 PUSHBACK APPROVED, EXPECT RUNWAY 28"));
			Wind._windforce = 0;
			Assert.Equal(Airplane.STATES.STATE_WAITING, departure._state);
			Assert.Equal("DAL2171: Unable to land. The runway is too short!", Answer("DAL2171 RUNWAY 28 CLEARED TO LAND HOLD SHORT OF TAXIWAY D"));
			Type("DAL2171 RUNWAY 28 CLEARED TO LAND");
			Assert.True(Until(() => arrival._state == Airplane.STATES.STATE_ESCAPE_RUNWAY, 15));
			// every airline stand held by a departure
			foreach (Road stand in game.airfield.terminals.Where(r => r.filter.Contains("DAL")))
				stand.locked = true;
			Assert.Equal("DAL2171: Negative, A departing airplane is blocking the gate, handle that plane first!", Answer("DAL2171 TAXI TO TERMINAL"));
			Assert.Null(arrival._terminal);
		}

		// Landings and takeoffs score +10 in the departure and arrival tests.
		[Fact]
		public void PenaltiesComeOffTheScoreShownInTheWindow()
		{
			Start(9);
			Due(Plane("DAL2171"));

			// the arrival nobody clears flies over the runway; the departure nobody answers waits 15 minutes
			Assert.True(Until(() => Heard("Unhandled plane DAL2171! -500 pts"), 15));
			Assert.Equal("-500", game.cmdwin.txt_score.text);
			Assert.True(Until(() => Heard("Wait penalty SBS4103:  -50 pts "), 20));
			Assert.Equal(-550, game.score);
			Assert.Equal("-550", game.cmdwin.txt_score.text);
			Assert.Equal(-550, game.stat_accident);
			Assert.Equal(0, game.scoreground);
		}

		[Fact]
		public void CommandWindowControlsSpeedPauseInfoDeleteAndClock()
		{
			Start(9);
			CommandWin cw = game.cmdwin;
			Due(Plane("DAL2171"));

			Assert.Matches(@"^09:3\d:\d\d$", cw.txt_clock.text);
			Assert.Equal(16f, game.speedup);
			GameTests.Play("!pick dpd_speed 4x");
			Assert.Equal(4f, game.speedup);
			string clock = cw.txt_clock.text;
			Player.RunFor(15);
			Assert.InRange(TimeSpan.Parse(cw.txt_clock.text) - TimeSpan.Parse(clock), TimeSpan.FromSeconds(59), TimeSpan.FromSeconds(61));

			GameTests.Play("!click btn_pause");
			Assert.True(cw.btn_pause.toggled);
			clock = cw.txt_clock.text;
			Player.RunFor(5);
			Assert.Equal(0f, Time.timeScale);
			Assert.Equal(clock, cw.txt_clock.text);
			GameTests.Play("!click btn_pause");
			Player.RunFor(5);
			Assert.NotEqual(clock, cw.txt_clock.text);

			// a plane picked on a strip or radar: its callsign in the field, its info below
			cw.SetPlane("DAL2171");
			Player.Frame();
			Assert.Equal("DAL2171 ", cw.if_cmd.text);
			Assert.Same(Plane("DAL2171"), cw.cap);
			Assert.Matches(@"^DAL2171\nSPEED: \d+ knots\n  DIR: 2\d\d\n  ALT: \d+\n TILT: -?\d+\nSTATE: STATE_INCOMING$", cw.info_block.text);
			GameTests.Play("!click btn_delete");
			Assert.DoesNotContain(game.airplanes, a => a._name == "DAL2171");
			Assert.Equal(string.Empty, cw.if_cmd.text);
			Assert.Equal("PLANE NOT FOUND: DAL2171", Answer("DAL2171 REPORT HEADING"));
		}

		// ---- the rules ----

		[Fact]
		public void GroundClearancesReadTheirWordsAtFixedPositions()
		{
			Start(9);
			Airplane ap = Plane("SBS4103");
			Type("SBS4103 PUSHBACK APPROVED, EXPECT RUNWAY 28");
			Assert.True(Until(() => Heard("SEABORNE 4103 ready to taxi."), 5));

			// word 0 is the runway assigned in the taxi clearance
			Assert.Equal("SBS4103: Negative!", Answer("SBS4103 RUNWAY 10 CLEARED FOR TAKEOFF"));
			// the hand-off altitude is word 7 ...
			Type("SBS4103 RUNWAY 28 CLEARED FOR TAKEOFF UPON REACHING ALTITUDE 3000 CONTACT DEPARTURE");
			Assert.Equal(3000, ap._departureautoalt);
			Assert.True(ap._takeoff);
			Assert.Equal("SBS4103: Negative!", Answer("SBS4103 RUNWAY 28 CLEARED FOR TAKEOFF UPON REACHING ALTITUDE X CONTACT DEPARTURE"));
			// ... or word 3 after CLIMB TO
			Type("SBS4103 RUNWAY 28 CLIMB TO 5000 FEET ON REACHING CONTACT DEPARTURE CLEARED FOR TAKEOFF");
			Assert.Equal(5000, ap._departureautoalt);
			// the turn altitude is word 6 and the heading word 13
			Assert.Equal("SBS4103: RUNWAY 28 CLIMB VIA RUNWAY HEADING TO 3000 FEET ON REACHING TURN LEFT HEADING 180 CLEARED FOR TAKEOFF SBS4103",
				Answer("SBS4103 RUNWAY 28 CLIMB VIA RUNWAY HEADING TO 3000 FEET ON REACHING TURN LEFT HEADING 180 CLEARED FOR TAKEOFF"));
			Assert.Equal(0, ap._departureautoalt);
			Assert.Equal(3000f, ap.TURNTILT_ALT);
			Assert.Equal("AT_TURNLEFTHEADING", Get<object>(ap, "_takeofftrick").ToString());
			Assert.Equal(180f, Get<float>(ap, "_takeofftrickrot"));
			// the wind form has exactly 9 words: numbers at 0 and 2, the runway at 5
			Assert.Equal("SBS4103: WIND IS 270 AT 5 KNOTS RUNWAY 28 CLEARED FOR TAKEOFF SBS4103", Answer("SBS4103 WIND IS 270 AT 5 KNOTS RUNWAY 28 CLEARED FOR TAKEOFF"));
			Assert.Equal("SBS4103: Negative!", Answer("SBS4103 WIND IS 270 AT 5 RUNWAY 28 CLEARED FOR TAKEOFF"));
			Assert.Equal("SBS4103: Negative!", Answer("SBS4103 WIND IS 270 AT 5 KNOTS RUNWAY 10 CLEARED FOR TAKEOFF"));
			// a heading after departure has three digits, then the runway and the takeoff clearance
			Type("SBS4103 AFTER DEPARTURE FLY HEADING 180 RUNWAY 28 CLEARED FOR TAKEOFF");
			Assert.Equal("AT_HEADING", Get<object>(ap, "_takeofftrick").ToString());
			Assert.Equal("SBS4103: Negative!", Answer("SBS4103 AFTER DEPARTURE FLY HEADING 18 RUNWAY 28 CLEARED FOR TAKEOFF"));
			Assert.Equal("SBS4103: Negative!", Answer("SBS4103 AFTER DEPARTURE FLY HEADING 180 CLEARED FOR TAKEOFF"));
			// lining up behind the next landing keeps the runway's landing count
			Type("SBS4103 RUNWAY 28 LINE UP AND WAIT BEHIND NEXT LANDING AIRCRAFT");
			Assert.Equal(ap._trgrunway.landcnt, ap._waitnext_and_lineup);
			Assert.False(ap._takeoff);
			// a taxi clearance names its runway first, then VIA, TAXI VIA or AT
			Assert.Equal("SBS4103: Negative!", Answer("SBS4103 TAXI TO RUNWAY 28 A"));
			Assert.Equal("SBS4103: Negative!", Answer("SBS4103 TAXI TO RUNWAY 28 VIA"));
			Assert.Equal("SBS4103: Negative!", Answer("SBS4103 TAXI TO RUNWAY 28 VIA G1"));
			Assert.Equal("SBS4103: Negative!", Answer("SBS4103 TAXI TO RUNWAY 28 AT G1"));
			Type("SBS4103 RUNWAY 28 TAXI VIA A B");
			Assert.Equal(new[] { "A", "B" }, ap._via.Select(r => r.name));
			// from E it holds at E's stop bar, and enters runway 28 past E
			Type("SBS4103 TAXI TO RUNWAY 28 AT E VIA A");
			Assert.Equal("E", ap._atroad.name);
			Assert.Equal(new[] { "A" }, ap._via.Select(r => r.name));
			Assert.True(Until(() => Stopped(ap), 20));
			Assert.InRange(ap._pos.x, 1290, 1310);
			Assert.InRange(ap._pos.y, -400, -300);
			Type("SBS4103 RUNWAY 28 CLEARED FOR TAKEOFF");
			Assert.True(Until(() => ap._state == Airplane.STATES.STATE_TAKEOFFUP, 5));
			Assert.InRange(ap._pos.x, 1000, 1300);
		}

		[Fact]
		public void AirborneInstructionsReadTheirWordsAtFixedPositions()
		{
			Start(9);
			Airplane ap = Plane("DAL2171");
			Due(ap);
			Assert.True(Until(() => Heard("DAL2171: Saint Thomas Tower"), 3));

			// headings have three digits, 001 to 360; turns by degrees go from the present heading
			Assert.Equal("DAL2171: Negative!", Answer("DAL2171 TURN LEFT HEADING 90"));
			Assert.Equal("DAL2171: Negative!", Answer("DAL2171 TURN LEFT HEADING 361"));
			Assert.Equal("DAL2171: TURN RIGHT HEADING 300 DAL2171", Answer("DAL2171 TURN RIGHT HEADING 300"));
			Assert.Equal(Airplane.STATES.STATE_FLYAWAY, ap._state);
			Assert.Equal(Airplane.LANDING_TRICKS.LT_FLYOVER, ap._landtrick);
			Assert.Equal(300f, Get<float>(ap, "_trgrot"));
			float rot = ap._rot;
			Assert.Equal("DAL2171: TURN LEFT 45 DEGREES DAL2171", Answer("DAL2171 TURN LEFT 45 DEGREES"));
			Assert.True(Math.Abs(TM.DeltaAngle(Get<float>(ap, "_trgrot"), rot - 45)) < 5);
			Assert.Equal("DAL2171: Negative!", Answer("DAL2171 TURN LEFT 45"));
			// extensions only in the pattern, 1 to 30 miles
			Assert.Equal("DAL2171: Negative!", Answer("DAL2171 EXTEND DOWNWIND 3 MILES"));
			Assert.Equal("DAL2171: ENTER LEFT PATTERN RUNWAY 28 DAL2171", Answer("DAL2171 ENTER LEFT PATTERN RUNWAY 28"));
			Assert.Equal(Airplane.STATES.STATE_PATTERN, ap._state);
			Assert.Equal("DAL2171: Negative!", Answer("DAL2171 EXTEND DOWNWIND 31 MILES"));
			Assert.Equal("DAL2171: Negative!", Answer("DAL2171 EXTEND UPWIND 3 KM"));
			Type("DAL2171 EXTEND DOWNWIND 5 MILES");
			Type("DAL2171 EXTEND UPWIND 1 MILE");
			Assert.Equal(new[] { 5f, 1f }, new[] { Get<float>(ap, "_patternextenddown"), Get<float>(ap, "_patternextendup") });
			// final to a runway with an approach
			Assert.Equal("DAL2171: Negative!", Answer("DAL2171 ENTER FINAL RUNWAY A"));
			Assert.Equal("DAL2171: ENTER FINAL RUNWAY 28 DAL2171", Answer("DAL2171 ENTER FINAL RUNWAY 28"));
			// lined up already, it is handed on to the approach at once; it still needs a landing clearance
			Assert.Contains(ap._state, new[] { Airplane.STATES.STATE_FINALRUNWAY, Airplane.STATES.STATE_INCOMING });
			Assert.Equal(Airplane.LANDING_TRICKS.LT_FLYOVER, ap._landtrick);
		}

		[Fact]
		public void RightPatternEntryATurnsRightOntoBase()
		{
			Start(9);
			Airplane ap = Plane("DAL2171");
			Due(ap);
			Assert.True(Until(() => Heard("DAL2171: Saint Thomas Tower"), 3));
			// four miles north-northwest of the far end of 28, heading for it: entry A of a right pattern
			Road rw = ap._trgrunway;
			float heading = rw.runwayheading[0];
			ap._pos = rw.points[rw.points.Count - 1] + TM.CalcRotVec(heading + 60, TM.milesToFeet(4));
			ap._rot = heading - 120;
			Type("DAL2171 ENTER RIGHT PATTERN RUNWAY 28");
			Assert.Equal(Airplane.PATTERN_ENTRY.PE_A, Get<Airplane.PATTERN_ENTRY>(ap, "_patternentry"));
			// it flies the downwind, opposite to the runway, and at its end turns right onto base
			Assert.True(Until(() => Get<Vector3>(ap, "_patterncontact") == Vector3.zero && ap._rot == Get<float>(ap, "_trgrot"), 10));
			float downwind = ap._rot;
			Assert.True(Until(() => Get<float>(ap, "_trgrot") != downwind, 10));
			Assert.True(Math.Abs(TM.DeltaAngle(Get<float>(ap, "_trgrot"), downwind + 90)) < 1);
			Assert.Equal(Airplane.ROTATEDIR.RD_RIGHT, Get<Airplane.ROTATEDIR>(ap, "_rotdir"));
		}

		[Fact]
		public void OnlyTheProPhraseSetIsLive()
		{
			Start(9);
			Airplane ap = Plane("DAL2171");
			Due(ap);
			Assert.True(Until(() => Heard("DAL2171: Saint Thomas Tower"), 3));

			// the departure asks for push and start, and the first clearance must approve it
			Assert.Contains("SBS4103: Saint Thomas Tower, SEABORNE 4103 requesting push and start.", History());
			Assert.True(Plane("SBS4103")._requestingpush);
			foreach (string plain in new[] { "CLEARED TO LAND", "CLEARED TO LAND RUNWAY 28", "CLEARED TO TOUCH AND GO", "CLEARED FOR STOP AND GO" })
				Assert.Equal("DAL2171: Say again!", Answer("DAL2171 " + plain));
			Assert.Equal("DAL2171: Negative!", Answer("DAL2171 CLEARED FOR LOW APPROACH"));
			Assert.Equal("DAL2171: Negative!", Answer("DAL2171 TAKE NEXT AVAILABLE EXIT ON RIGHT"));
			Assert.Equal("DAL2171: RUNWAY 28 CLEARED TO LAND DAL2171", Answer("DAL2171 RUNWAY 28 CLEARED TO LAND"));
			Assert.Equal(Airplane.LANDING_TRICKS.LT_LAND, ap._landtrick);
			// an airline flight only lands
			Assert.Equal("DAL2171: Negative!", Answer("DAL2171 RUNWAY 28 CLEARED TO TOUCH AND GO"));
			Assert.Equal("DAL2171: TAKE NEXT AVAILABLE EXIT ON RIGHT DAL2171", Answer("DAL2171 TAKE NEXT AVAILABLE EXIT ON RIGHT"));
			Assert.Equal("DAL2171: VACATE RUNWAY LEFT ONTO TAXIWAY C DAL2171", Answer("DAL2171 VACATE RUNWAY LEFT ONTO TAXIWAY C"));
			Assert.Equal("DAL2171: Negative!", Answer("DAL2171 EXIT AT TAXIWAY G1"));
			// handing over between tower and ground only in multiplayer
			Assert.Equal("DAL2171: Say again!", Answer("DAL2171 CONTACT GROUND"));
		}

		[Fact]
		public void OwnershipAndContactGateCommands()
		{
			Start(9);
			Airplane ap = Plane("DAL2171");
			Due(ap);

			// active but not yet called in: the command is logged and nobody answers
			Assert.True(Until(() => ap._active, 1));
			Assert.False(Get<bool>(ap, "_trycontact"));
			Type("DAL2171 REPORT HEADING");
			Assert.Equal("CMD: DAL2171 REPORT HEADING", Last());
			Assert.True(Until(() => Heard("DAL2171: Saint Thomas Tower"), 3));
			Assert.Equal("DAL2171: heading is 270 degrees", Answer("DAL2171 REPORT HEADING"));
			// with a tower and a ground controller, each works only its own planes: departures start with ground
			Settings.instance.controller = Airplane.OWNER.OWNER_TOWER;
			Assert.Equal("SBS4103: is not under your control!", Answer("SBS4103 PUSHBACK APPROVED, EXPECT RUNWAY 28"));
			Assert.True(Plane("SBS4103")._requestingpush);
			Assert.Equal("DAL2171: heading is 270 degrees", Answer("DAL2171 REPORT HEADING"));
			Settings.instance.controller = Airplane.OWNER.OWNER_GROUND;
			Assert.Equal("DAL2171: is not under your control!", Answer("DAL2171 REPORT HEADING"));
			Assert.Equal("SBS4103: GROUND,  28 PUSHBACK APPROVED. SBS4103", Answer("SBS4103 PUSHBACK APPROVED, EXPECT RUNWAY 28"));
			Settings.instance.controller = Airplane.OWNER.OWNER_BOTH;
			// a parked plane is not found; a handed-off one no longer listens
			Assert.Equal("PLANE NOT FOUND: AAL1404", Answer("AAL1404 REPORT HEADING"));
			Type("DAL2171 TURN LEFT HEADING 090");
			Assert.Equal("DAL2171: Roger, Good Day.", Answer("DAL2171 CONTACT DEPARTURE"));
			Type("DAL2171 TURN LEFT HEADING 180");
			Assert.Equal("CMD: DAL2171 TURN LEFT HEADING 180", Last());
		}

		[Fact]
		public void RunwayLengthAndWindDecideClearances()
		{
			Start(9);
			// the wind holds what the test sets
			GameObject.Find("UniStormSystemEditor").GetComponent<Wind>().enabled = false;
			Airplane departure = Plane("SBS4103");
			Airplane arrival = Plane("DAL2171");
			Due(arrival);
			Assert.True(Until(() => Heard("DAL2171: Saint Thomas Tower"), 3));

			// an ATR 72 needs 3600 ft: from D 2400 ft of runway 28 are left, from E 4800
			Assert.Equal("SBS4103: Unable to takeoff from this runway. The runway is too short for takeoff", Answer("SBS4103 PUSHBACK APPROVED, EXPECT RUNWAY 28 AT D"));
			Assert.Null(departure._trgrunway);
			// wind toward the runway's heading above 10 knots is a tailwind, 30 to 90 degrees off above 17 a crosswind
			Wind._winddir = 280;
			Wind._windforce = 11;
			Assert.Equal("SBS4103: TAILWIND IS TOO HIGH, TAKEOFF DELAYED", Answer("SBS4103 PUSHBACK APPROVED, EXPECT RUNWAY 28 AT E"));
			Wind._winddir = 210;
			Wind._windforce = 18;
			Assert.Equal("SBS4103: CROSSWIND IS TOO HIGH, TAKEOFF DELAYED", Answer("SBS4103 PUSHBACK APPROVED, EXPECT RUNWAY 28 AT E"));
			Wind._windforce = 17;
			Assert.Equal("SBS4103: GROUND,  28 AT E PUSHBACK APPROVED. SBS4103", Answer("SBS4103 PUSHBACK APPROVED, EXPECT RUNWAY 28 AT E"));
			Wind._winddir = 90;
			Wind._windforce = 30;
			// a Boeing 737 needs 5000 ft and 10 % more: D is 4600 ft from the threshold of 28, C 6950
			Assert.Equal("DAL2171: Unable to land. The runway is too short!", Answer("DAL2171 RUNWAY 28 CLEARED TO LAND HOLD SHORT OF TAXIWAY D"));
			Assert.Equal(Airplane.LANDING_TRICKS.LT_FLYOVER, arrival._landtrick);
			Type("DAL2171 RUNWAY 28 CLEARED TO LAND HOLD SHORT OF TAXIWAY C");
			Assert.Equal(Airplane.LANDING_TRICKS.LT_LAND, arrival._landtrick);
			// an exit must lie 1.2 landing lengths from the threshold: E is 2200 ft from it
			Assert.Equal("DAL2171: Unable to land. The runway is too short!", Answer("DAL2171 EXIT AT TAXIWAY E"));
			Assert.Equal("DAL2171: EXIT AT TAXIWAY C DAL2171", Answer("DAL2171 EXIT AT TAXIWAY C"));
			// at 100 ft the wind is asked again: a tailwind sends it around
			Assert.True(Until(() => arrival._alt < 150, 10));
			Wind._winddir = 270;
			Wind._windforce = 15;
			Assert.True(Until(() => Heard("DAL2171: TAILWIND IS TOO HIGH, GOIND AROUND"), 2));
			Assert.Equal(Airplane.STATES.STATE_FLYOVER, arrival._state);
			Wind._windforce = 0;
		}

		[Fact]
		public void HoldShortNamesRunwaysAndTaxiwaysAfterTheirKeyword()
		{
			Start(9);
			Airplane ap = Plane("SBS4103");
			Type("SBS4103 PUSHBACK APPROVED, EXPECT RUNWAY 28");
			Assert.True(Until(() => Heard("SEABORNE 4103 ready to taxi."), 5));
			Type("SBS4103 RUNWAY 28 TAXI VIA A");
			List<Road.Cross_t> holds = Get<List<Road.Cross_t>>(ap, "_holdshort");

			foreach (string wrong in new[] { "E", "TAXIWAY", "TAXIWAY 28", "RUNWAY E", "RUNWAY TAXIWAY E", "TAXIWAY E G1" })
				Assert.Equal("SBS4103: Negative!", Answer("SBS4103 HOLD SHORT OF " + wrong));
			Assert.Empty(holds);
			Assert.Equal("SBS4103: HOLD SHORT OF TAXIWAY E F RUNWAY 10 SBS4103", Answer("SBS4103 HOLD SHORT OF TAXIWAY E F RUNWAY 10"));
			// every crossing of the named roads, each place once
			Assert.Equal(new[] { "E", "F", "10" }, holds.Select(c => c.thisroad.name).Distinct());
			Assert.All(holds, h => Assert.Single(holds, o => TM.dxy(o.contact, h.contact) < 100));
			Assert.Contains(holds, h => h.thisroad.name == "E" && h.cross.name == "A");
			// a taxi clearance clears them; a later one replaces them
			Type("SBS4103 HOLD SHORT OF RUNWAY 28 TAXIWAY E");
			Assert.Equal(new[] { "28", "E" }, holds.Select(c => c.thisroad.name).Distinct());
			Type("SBS4103 RUNWAY 28 TAXI VIA A");
			Assert.Empty(holds);
			// it stops short of E, holds its position, and goes on when told
			Type("SBS4103 HOLD SHORT OF TAXIWAY E");
			Assert.True(Until(() => Stopped(ap), 20));
			Assert.InRange(ap._pos.x, 1000, 1300);
			Type("SBS4103 CONTINUE TAXI");
			Assert.True(Until(() => ap._lv > 10, 2));
			Assert.Equal("SBS4103: HOLD POSITION SBS4103", Answer("SBS4103 HOLD POSITION"));
			Assert.True(Until(() => ap._lv == 0, 2));
			Wait(2);
			Assert.Equal(0, ap._lv);
			Type("SBS4103 CONTINUE TAXI");
			Assert.True(Until(() => Stopped(ap) && ap._pos.x > 3400, 20));
		}

		[Fact]
		public void FollowCompanyTaxiesBehindTheLeader()
		{
			// at 12:00 the clock runs fast to AAL1402's call at 12:50; American's 1404 is parked
			Start(12);
			Airplane leader = Plane("AAL1402");
			Airplane follower = Plane("AAL1404");
			Type("AAL1402 PUSHBACK APPROVED, EXPECT RUNWAY 28");
			Assert.True(Until(() => Heard("AMERICAN 1402 ready to taxi."), 10));
			// with no company taxiing it answers Negative and keeps its runway
			Assert.Equal("AAL1402: Negative!", Answer("AAL1402 FOLLOW COMPANY"));
			Wait(0.5f);
			Assert.Equal("28", leader._trgrunway == null ? null : leader._trgrunway.name);
			Assert.Equal(Airplane.STATES.STATE_TO_RUNWAY, leader._state);
			Type("AAL1402 TAXI TO RUNWAY 28 VIA A");
			Due(follower);
			Assert.True(Until(() => Heard("AMERICAN 1404 requesting push and start."), 1));
			Type("AAL1404 PUSHBACK APPROVED, EXPECT RUNWAY 28");
			Assert.True(Until(() => Heard("AMERICAN 1404 ready to taxi."), 10));

			// the company is the first three letters of the callsign; it takes over the leader's runway and route
			Assert.Equal("AAL1404: FOLLOW COMPANY AAL1404", Answer("AAL1404 FOLLOW COMPANY"));
			Assert.Same(leader._trgrunway, follower._trgrunway);
			Assert.True(Until(() => Stopped(leader) && leader._pos.x > 3400, 20));
			Assert.True(Until(() => follower._lv == 0 && follower._secondarycoll == leader, 20));
			Assert.Equal(Airplane.STATES.STATE_TO_RUNWAY, follower._state);
			Assert.InRange(TM.dxy(follower._pos, leader._pos), 100, 500);

			// the follower took the leader's route as its own: a later clearance to it leaves the leader's alone
			Assert.Equal("AAL1404: RUNWAY 28 TAXI VIA B AAL1404", Answer("AAL1404 RUNWAY 28 TAXI VIA B"));
			Assert.Equal(new[] { "B" }, follower._via.Select(r => r.name));
			Assert.Equal(new[] { "A" }, leader._via.Select(r => r.name));
		}

		[Fact]
		public void ArrivalInstructionsChangeTheApproach()
		{
			Start(9);
			Airplane ap = Plane("DAL2171");
			Due(ap);
			Assert.True(Until(() => Heard("DAL2171: Saint Thomas Tower"), 3));

			// with runway 28 assigned only its parallel may be given; the words after it are CLEARED TO LAND
			Assert.Equal("DAL2171: Negative!", Answer("DAL2171 CHANGE TO RUNWAY 10 CLEARED TO LAND"));
			Assert.Equal("DAL2171: Negative!", Answer("DAL2171 CHANGE TO RUNWAY 28 X X X"));
			Assert.Equal("DAL2171: GO AROUND DAL2171", Answer("DAL2171 GO AROUND"));
			Assert.Equal(Airplane.STATES.STATE_FLYAWAY, ap._state);
			Assert.Null(ap._trgrunway);
			Type("DAL2171 GO AROUND");
			Assert.Equal("CMD: DAL2171 GO AROUND", Last());
			Assert.Equal("DAL2171: CHANGE TO RUNWAY 28 CLEARED TO LAND DAL2171", Answer("DAL2171 CHANGE TO RUNWAY 28 CLEARED TO LAND"));
			Assert.Equal(Airplane.STATES.STATE_INCOMING, ap._state);
			Assert.Equal("28", ap._trgrunway.name);
			Assert.Equal(Airplane.LANDING_TRICKS.LT_LAND, ap._landtrick);
			// told to take the next exit on the left, it vacates runway 28 to the south
			Type("DAL2171 TAKE NEXT AVAILABLE EXIT ON LEFT");
			Assert.True(Until(() => ap._state == Airplane.STATES.STATE_WAITING, 15));
			Assert.InRange(ap._pos.y, 300, 400);
			Assert.Contains("DAL2171 Successful landing. +10 pts", History());
		}

		[Fact]
		public void SeparationRulesCostPoints()
		{
			Start(9);
			Airplane a = Plane("DAL2171");
			Airplane b = Plane("SBS4103");
			Due(a);
			Assert.True(Until(() => Heard("DAL2171: Saint Thomas Tower"), 3));
			GameTests.Play("!pick dpd_speed 1x");
			// SBS4103 put in the air head-on a mile ahead: 1000 ft above is separated ...
			b._pos = a._pos + TM.CalcRotVec(a._rot, TM.milesToFeet(1));
			b._rot = a._rot + 180;
			b._alt = a._alt + 1000;
			Player.RunFor(0.5f);
			Assert.DoesNotContain(History(), l => l.Contains("Alert"));
			// ... at the same height it is not
			b._alt = a._alt;
			Player.RunFor(0.5f);
			Assert.Contains(History(), l => l.StartsWith("Air Collision Alert! ( ") && l.EndsWith(" ) -500 pts"));
			Assert.Equal(-500, game.score);
			// closer than their lengths they crash
			b._pos = a._pos;
			Player.RunFor(0.5f);
			Assert.Contains(History(), l => l.StartsWith("Crash ") && l.EndsWith(". -1000 pts"));
			Assert.Equal(-1500, game.score);
			b._pos = a._pos + TM.CalcRotVec(a._rot, TM.milesToFeet(5));
			Player.RunFor(0.5f);
			// on the ground, two planes overlapping outside the stands
			a._alt = b._alt = 0;
			b._pos = a._pos + TM.CalcRotVec(a._rot, 40);
			Player.RunFor(0.5f);
			Assert.Contains(History(), l => l.StartsWith("Ground Collision Alert! ( ") && l.EndsWith(" ) -500 pts"));
			Assert.Equal(-2000, game.score);
		}

		[Fact]
		public void SeparationRadiusIsNarrowedForOnePairOnly()
		{
			Start(9);
			Airplane c = Plane("SBS4103");
			Airplane a = Plane("DAL2171");
			Airplane b = Plane("JBU1000");
			Due(a);
			Assert.True(Until(() => Heard("DAL2171: Saint Thomas Tower"), 3));
			Due(b);
			Assert.True(Until(() => Heard("JBU1000: Saint Thomas Tower"), 3));
			Assert.Equal(new[] { c, a, b }, game.active_airplanes.Take(3));
			GameTests.Play("!pick dpd_speed 1x");
			// SBS4103, first in the list, crosses both at their height six miles off: its pair gets the narrow radius ...
			c._pos = a._pos + TM.CalcRotVec(a._rot + 90, TM.milesToFeet(6));
			c._rot = a._rot + 90;
			c._alt = a._alt;
			// ... and the next pair, head-on a mile apart, still loses separation
			b._pos = a._pos + TM.CalcRotVec(a._rot, TM.milesToFeet(1));
			b._rot = a._rot + 180;
			b._alt = a._alt;
			Player.RunFor(0.5f);
			Assert.Contains(History(), l => l.StartsWith("Air Collision Alert! ( ") && l.EndsWith(" ) -500 pts"));
		}

		[Fact]
		public void ArrivalWaitsForSpacingToTrafficOfTheOppositeRunway()
		{
			Start(9);
			Airplane first = Plane("DAL2171");
			Airplane next = Plane("AAL1401");
			Due(first);
			Assert.True(Until(() => Heard("DAL2171: Saint Thomas Tower"), 3));
			// the runway turned round: DAL2171 still flies for 28, new arrivals come for 10
			GameTests.Play("!click 10 on", "!pick dpd_speed 1x");
			// DAL2171 four miles from where the next arrival would start: the close-parallel 2.5 miles do not apply
			first._pos = game.airfield.GetRoad("10").getIncomingPos(TM.milesToFeet(22)) + new Vector3(0, TM.milesToFeet(4), 0);
			Due(next);
			Player.RunFor(0.5f);
			Assert.Equal("28", first._trgrunway.name);
			Assert.False(next._active);
		}

		[Fact]
		public void TakeoffWithALandingOnTheRunwayIsARunwayAlert()
		{
			Start(9);
			Airplane departure = Plane("SBS4103");
			Airplane arrival = Plane("DAL2171");
			Due(arrival);
			ToStopBar(departure, "SEABORNE 4103");
			Type("DAL2171 RUNWAY 28 CLEARED TO LAND");

			Assert.True(Until(() => arrival._state == Airplane.STATES.STATE_ESCAPE_RUNWAY, 15));
			Type("SBS4103 RUNWAY 28 CLEARED FOR TAKEOFF");
			Assert.True(Until(() => Heard("Runway Alert! ( SBS4103 - DAL2171 ) -500 pts"), 3));
			Assert.Equal(10 - 500, game.score);
		}
	}
}
