/*
 * Turns controller command text into changes of this aircraft's state. It also runs the per-frame
 * activation of scheduled aircraft, score and system messages, and the placing of departures at a
 * terminal. Command stores the raw text in command_msg and checks who controls the aircraft. It
 * then tries the known prefixes in a fixed order through cmdTest, which fills _params from the
 * text after the prefix. Each handler reads _params and command_msg, sets shared flags such as
 * _takeoff, _taxistop, _taxistoptakeoff and _waitnext_and_lineup, and answers with SayRoger or
 * SayUnable. UpdateIt keeps an aircraft inactive until its time and spacing checks pass, then adds
 * it to gmd.active_airplanes and runs the ground and air updates each frame.
 */
using UnityEngine;
using System;

public partial class Airplane : MonoBehaviour
{
    /// <summary>
    /// Handles a PRO runway clearance that starts with the runway name, such as line-up, takeoff or
    /// a departure handoff. The clearance is refused unless that name is the current target runway
    /// and at least three parameters follow.
    /// </summary>
    void HandleTaxiToRunwayAllows ()
	{
		bool ok = true;
		int paramlen = _params.Length;
		// A pending push-and-start request or a missing target runway refuses every runway
		// clearance.
		if (_trgrunway == null || _requestingpush)
			ok = false;
		else
		if (paramlen < 3)
			ok = false;
		else
		if (_trgrunway.name != _params [0])
			ok = false;

		// A value of 0 means no altitude was given for the automatic handoff to departure. A
		// refused clearance keeps the one given before.
		if (ok)
			_departureautoalt = 0;
		// The two handoff phrasings carry the altitude at different parameter positions. If both
		// phrasings match, the second check runs last, so its altitude is the one kept.
		if (command_msg.Contains ("CONTACT DEPARTURE")) {
			if (command_msg.Contains ("CLEARED FOR TAKEOFF UPON REACHING ALTITUDE")) {
				// A non-number or an altitude below 1 refuses the clearance, even when the runway
				// checks passed.
				if (ok && isNumber (_params [7])) {
					int alt = int.Parse (_params [7]);
					if (alt < 1)
						ok = false;
					else
						_departureautoalt = alt;
				} else
					ok = false;
			}

			if (command_msg.Contains ("CLIMB TO") && command_msg.Contains ("ON REACHING") && command_msg.Contains ("CONTACT DEPARTURE CLEARED FOR TAKEOFF")) {
				if (ok && isNumber (_params [3])) {
					int alt = int.Parse (_params [3]);
					if (alt < 1)
						ok = false;
					else
						_departureautoalt = alt;
				} else
					ok = false;
			}
		} else
		if (command_msg.Contains ("CLIMB VIA RUNWAY HEADING TO") && command_msg.Contains (" ON REACHING TURN ") && command_msg.Contains ("CLEARED FOR TAKEOFF")) {
			// The turn altitude is read from parameter 6 and the heading value from parameter 13.
			// Both must be numbers of at least 1.
			if (ok && isNumber (_params [6]) && isNumber (_params [13])) {
				int turnalt = int.Parse (_params [6]);
				if (turnalt < 1 || int.Parse (_params [13]) < 1)
					ok = false;
				else {
					// The heading value is stored as given. A plain TURN LEFT or TURN RIGHT in the
					// text picks the turn direction, and without one the aircraft simply flies the
					// heading.
					_takeofftrickrot = int.Parse (_params [13]);
					Log ("CLIMBVIA ACTIVATE:  alt: " + turnalt + "   headrot:" + _takeofftrickrot);
					if (command_msg.Contains ("TURN LEFT")) {
						_takeofftrick = AFTERTAKEOFF_TRICKS.AT_TURNLEFTHEADING;
					} else if (command_msg.Contains ("TURN RIGHT")) {
						_takeofftrick = AFTERTAKEOFF_TRICKS.AT_TURNRIGHTHEADING;
					} else {
						_takeofftrick = AFTERTAKEOFF_TRICKS.AT_HEADING;
					}
					TURNTILT_ALT = turnalt;
				}
			} else
				ok = false;

		}

		// -1 means the aircraft does not wait for a landing aircraft. Every accepted clearance
		// resets it before the branches below may set it again.
		if (ok) {
			_waitnext_and_lineup = -1;
			// Tested before the plain LINE UP AND WAIT because that phrase is contained in this
			// one. Swapping the order would never let this branch run.
			if (command_msg.Contains ("LINE UP AND WAIT BEHIND NEXT LANDING AIRCRAFT")) {
				_taxistoptakeoff = false;
				// Stores the runway's landcnt as it is now, so the wait refers to the landing
				// count at the moment of the clearance.
				_waitnext_and_lineup = _trgrunway.landcnt;
				Log ("runway landcnt = " + _waitnext_and_lineup);
				_takeoff = false;
			} else if (command_msg.Contains ("LINE UP AND WAIT")) {
				_takeoff = false;
				_taxistop = false;
				_taxistoptakeoff = true;
			} else if (command_msg.Contains ("CLEARED FOR TAKEOFF")) {
				_taxistoptakeoff = false;
				_takeoff = false;
				_taxistop = false;
				_takeoff = true;
			}
			SayRoger ();
		} else
			SayUnable ();
	}

    /// <summary>
    /// Handles the PRO form that begins with a wind report and ends in a takeoff clearance. It
    /// needs exactly 9 parameters: numbers at positions 0 and 2, and the target runway's name at
    /// position 5. An accepted clearance starts the takeoff at once and drops any line-up wait.
    /// </summary>
    void HandleTaxiToRunwayAllowsWind()
	{
		bool ok = true;
		int paramlen = _params.Length;
		if (_trgrunway == null || _requestingpush)
			ok = false;
		else
		if (paramlen != 9)
			ok = false;
		else
        if (!isNumber(_params [0]))
			ok = false;
		else
        if (!isNumber(_params[2]))
			ok = false;
		else
        if (_trgrunway.name != _params[5])
			ok = false;
		else
        if (!command_msg.Contains ("CLEARED FOR TAKEOFF"))
			ok = false;

		if (ok) {
			_takeoff = false;
			_taxistoptakeoff = false;
			_taxistop = false;
			_waitnext_and_lineup = -1;
			_takeoff = true;
			SayRoger ();
		} else
			SayUnable ();
	}

    /// <summary>
    /// Sends a landed aircraft to a terminal. Only aircraft on the ground that are incoming or
    /// local traffic are accepted. A leading VIA hands the rest of the parameters to CollectVia.
    /// Without VIA, any parameter refuses the command, and the old via route is cleared.
    /// </summary>
    void HandleTaxiToTerminal()
	{
		bool ok = true;
		if (_alt > 0f)
			ok = false;
		else
            if (_action != ACTIONS.ACTION_INCOMING && !_localtraffic)
			ok = false;
		else
            if (_params.Length > 0 && _params [0] == "VIA")
            ok = CollectVia(1);
		else {
			if (_params.Length > 0)
				ok = false;
			_via.Clear ();
		}

		// A terminal is only looked for when none is held yet. If none is free, a separate reply
		// is given and the method returns early, so neither roger nor unable is said and
		// _escapeterminal keeps its value.
		if (ok && _terminal == null) {
			_terminal = gmd.airfield.GetFreeTerminal (this);
			if (_terminal == null) {
				SayUnableTerminal ();
				return;
			}
		}

		if (ok) {
            // While the aircraft is still landing, or leaving the runway before the road end, only
            // _escapeterminal is set. In every other case the state changes to taxiing to the
            // terminal right away.
            if ((_state == STATES.STATE_ESCAPE_RUNWAY && !_roadend) || _state == STATES.STATE_LAND)
				_escapeterminal = true;
			else
                SetState(STATES.STATE_TO_TERMINAL);
			_followcompany = null;
			_atroad = null;
			_holdshort.Clear ();
			_takeoff = false;
			_roadend = false;
			// Locks the chosen terminal for this aircraft.
			_terminal.locked = true;
            _taxistop = false;
			SayRoger ();
		} else {
			_escapeterminal = false;
			SayUnable ();
		}
	}

	/// <summary>
	/// Accepted only on the ground with no parameters. It makes the aircraft stop at the runway in
	/// position instead of taking off.
	/// </summary>
	void HandleTaxiIntoPosAndHold()
	{
		if (_alt > 0f || _params.Length > 0)
			SayUnable ();
		else {
			_taxistoptakeoff = true;
			_takeoff = false;
			_taxistop = false;
			SayRoger ();
		}
	}

	/// <summary>
	/// Valid only during a full-stop landing (LT_LAND) in the incoming or landing state, and only
	/// with no parameters. It records only which side the next exit should be on.
	/// </summary>
	void HandleNextExit(bool right)
	{
        if (_landtrick != LANDING_TRICKS.LT_LAND || _params.Length > 0 || (_state != STATES.STATE_INCOMING && _state != STATES.STATE_LAND))
			SayUnable ();
		else {
			_nearestexitdir = right ? ROTATEDIR.RD_RIGHT : ROTATEDIR.RD_LEFT;
			SayRoger ();
		}
	}

	/// <summary>
	/// Chooses a named taxiway as the exit from the target runway. The taxiway must be one of the
	/// runway's crossings and lie far enough from its first point.
	/// </summary>
	void HandleExitAt(ROTATEDIR rd)
	{
		bool ok = true;
        if (_landtrick != LANDING_TRICKS.LT_LAND || _params.Length != 1 || ((_state != STATES.STATE_INCOMING && _state != STATES.STATE_LAND) || (_params.Length != 1 || _trgrunway == null)))
		{
			Log("HandleExit: default problems...");
			ok = false;
		}
		else
        {
            // Looks up the single parameter as a road name; an unknown name refuses the command.
            Road road = gmd.airfield.GetRoad(_params[0]);
			if (road == null) {
				ok = false;
				Log ("HandleExit: Road not found: " + _params[0]);
			} else {
				_exitroad = null;
				// Every crossing is checked. If two crossings share the road's name, the last one
				// wins.
				for (int i = 0; i < _trgrunway.crosses.Count; i++) {
					if (_trgrunway.crosses [i].cross.name == road.name)
						_exitroad = _trgrunway.crosses [i];
				}
				if (_exitroad == null) {
					Log ("Exit road not found: " + road.name);
					ok = false;
				} else {
					// The exit must be at least 1.2 times the type's landing length from the
					// runway's first point. For a landing length of 1000, an exit at 1100 is
					// refused, because 1100 is less than 1200. In that case a landing-length reply
					// is given in place of unable.
					float exitdist = TM.dxy (_exitroad.contact, _trgrunway.points [0]);
					if (exitdist < _type._landinglen * 1.2f) {
						_exitroad = null;
						ok = false;
						SayLandinglen ();
						return;
					}
					// RD_NONE comes from EXIT AT TAXIWAY, which gives no side.
					_nearestexitdir = rd;
					_landhold = _exitroad;
				}
			}
		}

		if (!ok)
			SayUnable ();
		else
			SayRoger ();
	}

	/// <summary>
	/// Makes a taxiing aircraft follow the nearest other aircraft on the ground that is taxiing to
	/// a runway and whose name starts with the same three characters. A null runway accepts a
	/// leader bound for any runway. Command always passes null.
	/// </summary>
	void HandleFollowCompany(Road runway)
	{
		Airplane leader = null;
		bool ok = true;
		// Cleared first, so a refused command leaves no leader.
		_followcompany = null;
		if (_requestingpush)
			ok = false;
		if (_alt > 0f)
			ok = false;
		if (_params.Length > 0)
			ok = false;
		if (ok) {
			// The large start value makes the first match always count as the nearest so far.
			float nearest = 100000000f;
            for (int i = 0; i < gmd.airplanes.Count; i++)
			{
				Airplane other = gmd.airplanes [i];
				// Comparing characters 0 to 2 of both names requires each name to be at least
				// three characters long.
				if (other != this && other._alt <= 0f && other._trgrunway != null && other._state == STATES.STATE_TO_RUNWAY && other._name [0] == this._name [0] && other._name [1] == this._name [1] && other._name [2] == this._name [2])
				{
					if (runway == null || object.ReferenceEquals (other._trgrunway, runway)) {
						float dist = TM.d2xy (ref other._pos, ref this._pos);
						if (dist < nearest) {
							nearest = dist;
							_via.Clear ();
							// Each new nearest candidate overwrites the runway and route. The
							// values kept come from the final leader.
							_trgrunway = other._trgrunway;
							_trgrunwayidx = other._trgrunwayidx;
							leader = other;
							// A copy, so that clearing or changing it leaves the leader's route
							// alone.
							_via = new System.Collections.Generic.List<Road> (other._via);
						}
					}
				}
			}
		}
		if (leader == null)
			ok = false;
		if (ok) {
			_holdshort.Clear ();
			_takeoff = false;
            _taxistop = false;
			_imatterminal = false;
			_waitnext_and_lineup = -1;
			// The follower starts at the leader's current road.
			_atroad = leader._atroad;
			_followcompany = leader;
			SetState (STATES.STATE_TO_RUNWAY);
			SayRoger ();
			return;
		}
		SayUnable ();
	}

	/// <summary>
	/// Returns true when str begins with cmd. On a match it sets _params from the text after the
	/// prefix, skipping one more character (the separator), or sets an empty array for an exact
	/// match. For example, cmd "TURN LEFT" with str "TURN LEFT HEADING 270" passes "HEADING 270" to
	/// smashparam. Each successful test overwrites _params, even if the condition that follows it
	/// fails.
	/// </summary>
	bool cmdTest(string cmd, string str)
	{
		if (cmd.Length <= str.Length && cmd == str.Substring (0, cmd.Length))
		{
			if (str.Length > cmd.Length)
				smashparam (str.Substring (cmd.Length + 1));
			else
				_params = new string[0];
			return true;
		}
		return false;
	}

	/// <summary>
	/// Hands the aircraft to ground control, then sends the pilot's check-in. The final flag is the
	/// inverse of whether the command came from a client.
	/// </summary>
	public void HandleContactGround(bool client)
	{
		SayRoger ();
		_owner = OWNER.OWNER_GROUND;
		Game.instance.cmdwin.SendMsg (_name + " with you.", CommandWin.MSG_TYPE.MSG_PILOT, _sayname + " with you", this, false, !client);
	}

	public void HandleContactTower(bool client)
	{
		SayRoger ();
		_owner = OWNER.OWNER_TOWER;
		Game.instance.cmdwin.SendMsg (_name + " with you.", CommandWin.MSG_TYPE.MSG_PILOT, _sayname + " with you", this, false, !client);
	}

	/// <summary>
	/// Returns true when the command was handled. It also returns true when the handler said
	/// unable, and false when the aircraft ignored the command or did not understand it.
	/// </summary>
	public bool Command(string cmd, bool clientcmd)
	{
		command_msg = cmd;
		Log ("  PARSE CMD:  " + cmd);
		// When control is split, a local command needs the aircraft to be owned by this
		// controller, and a client command needs the other owner. For example, with controller
		// TOWER and owner GROUND, a local command gives (true != false), which rejects it. A
		// client command gives (true != true), which lets it through.
		if (Settings.instance.controller != OWNER.OWNER_BOTH && (_owner != Settings.instance.controller) != clientcmd) {
			string msg = _name + ": is not under your control!";
			// The substring drops the name and the following ": " for the spoken text.
			gmd.cmdwin.SendMsg (msg, CommandWin.MSG_TYPE.MSG_SYSTEM, msg.Substring (_name.Length + 2), null, true, clientcmd);
			return false;
		}
		// Departed, inactive or not-yet-calling aircraft ignore commands without any reply.
		if (_departure || !_active || !_trycontact)
			return false;
		// The order of the tests decides which handler a text reaches. The PRO setting chooses
		// between the bare clearance prefixes and the RUNWAY-prefixed forms. The runway clearances
		// are split further by altitude and by the phrases they contain.
		if (cmdTest ("CLEARED FOR LOW APPROACH", cmd) && _alt > 1f)
			HandleIncoming (LANDING_TRICKS.LT_LOWAPP);
		else if (cmdTest ("CLEARED TO LAND", cmd) && _alt > 1f && !Settings.PRO_VERSION)
			HandleIncoming (LANDING_TRICKS.LT_LAND);
		else if (cmdTest ("CLEARED TO TOUCH AND GO", cmd) && _alt > 1f && !Settings.PRO_VERSION)
			HandleIncoming (LANDING_TRICKS.LT_TOUCHANDGO);
		else if (cmdTest ("CLEARED FOR STOP AND GO", cmd) && _alt > 1f && !Settings.PRO_VERSION)
			HandleIncoming (LANDING_TRICKS.LT_STOPANDGO);
		else if (cmdTest ("RUNWAY", cmd) && _alt > 1f && cmd.Contains ("CLEARED FOR LOW APPROACH") && Settings.PRO_VERSION)
			HandleNewIncoming (LANDING_TRICKS.LT_LOWAPP);
		else if (cmdTest ("RUNWAY", cmd) && _alt > 1f && cmd.Contains ("CLEARED TO LAND") && Settings.PRO_VERSION)
			HandleNewIncoming (LANDING_TRICKS.LT_LAND);
		else if (cmdTest ("RUNWAY", cmd) && _alt > 1f && cmd.Contains ("CLEARED TO TOUCH AND GO") && Settings.PRO_VERSION)
			HandleNewIncoming (LANDING_TRICKS.LT_TOUCHANDGO);
		else if (cmdTest ("RUNWAY", cmd) && _alt > 1f && cmd.Contains ("CLEARED FOR STOP AND GO") && Settings.PRO_VERSION)
			HandleNewIncoming (LANDING_TRICKS.LT_STOPANDGO);
		else if (cmdTest ("LEFT CLOSED TRAFFIC APPROVED RUNWAY", cmd) && cmd.Contains ("CLEARED FOR TAKEOFF"))
			HandleLocalTakeoff (false);
		else if (cmdTest ("RIGHT CLOSED TRAFFIC APPROVED RUNWAY", cmd) && cmd.Contains ("CLEARED FOR TAKEOFF"))
			HandleLocalTakeoff (true);
		else if (cmdTest ("CONTACT DEPARTURE", cmd))
			ContactDeparture ();
		else if (cmdTest ("REPORT HEADING", cmd))
			ReportHeading ();
		else if (cmdTest ("REPORT POSITION", cmd))
			ReportPosition ();
		else if (cmdTest ("REPORT AIRSPEED", cmd))
			ReportAirspeed ();
		else if (cmdTest ("TURN LEFT", cmd))
			HandleTurn (false);
		else if (cmdTest ("TURN RIGHT", cmd))
			HandleTurn (true);
		else if (cmdTest ("ENTER LEFT PATTERN RUNWAY", cmd))
			HandlePattern (false);
		else if (cmdTest ("ENTER RIGHT PATTERN RUNWAY", cmd))
			HandlePattern (true);
		else if (cmdTest ("EXTEND DOWNWIND", cmd))
			HandlePatternExtend (false);
		else if (cmdTest ("EXTEND UPWIND", cmd))
			HandlePatternExtend (true);
		else if (cmdTest ("ENTER FINAL RUNWAY", cmd))
			HandleFinal ();
		else if (cmdTest ("CHANGE TO RUNWAY", cmd))
			HandleChangeRunway ();
		else if (cmdTest ("GO AROUND", cmd))
			HandleGoAround ();
		else if (cmdTest ("TAKE NEXT AVAILABLE EXIT ON LEFT", cmd) && Settings.PRO_VERSION)
			HandleNextExit (false);
		else if (cmdTest ("TAKE NEXT AVAILABLE EXIT ON RIGHT", cmd) && Settings.PRO_VERSION)
			HandleNextExit (true);
		else if (cmdTest ("EXIT AT TAXIWAY", cmd) && Settings.PRO_VERSION)
            HandleExitAt(ROTATEDIR.RD_NONE);
		else if (cmdTest ("VACATE RUNWAY LEFT ONTO TAXIWAY", cmd) && Settings.PRO_VERSION)
            HandleExitAt(ROTATEDIR.RD_LEFT);
		else if (cmdTest ("VACATE RUNWAY RIGHT ONTO TAXIWAY", cmd) && Settings.PRO_VERSION)
            HandleExitAt(ROTATEDIR.RD_RIGHT);
		else if (cmdTest ("CONTACT GROUND", cmd) && _params.Length == 0 && (Settings.instance.controller == OWNER.OWNER_TOWER) != clientcmd)
			HandleContactGround (clientcmd);
		else if (cmdTest ("CONTACT TOWER", cmd) && _params.Length == 0 && (Settings.instance.controller == OWNER.OWNER_GROUND) != clientcmd)
			HandleContactTower (clientcmd);
		else if (cmdTest ("AFTER DEPARTURE FLY HEADING", cmd))
			HandleAfterDeparture (AFTERTAKEOFF_TRICKS.AT_HEADING);
		else if (cmdTest ("AFTER DEPARTURE TURN LEFT", cmd))
			HandleAfterDeparture (AFTERTAKEOFF_TRICKS.AT_TURNLEFT);
		else if (cmdTest ("AFTER DEPARTURE TURN RIGHT", cmd))
			HandleAfterDeparture (AFTERTAKEOFF_TRICKS.AT_TURNRIGHT);
		else if (cmdTest ("CLEARED FOR TAKEOFF", cmd))
			HandleTakeoff ();
		else if (cmdTest ("CONTINUE TAXI", cmd))
			HandleTaxiContinue ();
		else if (cmdTest ("HOLD SHORT OF", cmd))
			HandleTaxiHoldShort ();
		else if (cmdTest ("HOLD POSITION", cmd))
			HandleTaxiHoldPosition ();
		else if (cmdTest ("TAXI TO RUNWAY", cmd))
			HandleTaxiToRunway ();
		else if (cmdTest ("PUSHBACK APPROVED, EXPECT RUNWAY", cmd) && Settings.PRO_VERSION)
			HandleTaxiToRunway ();
		else if (cmdTest ("RUNWAY", cmd) && Settings.PRO_VERSION && _alt < 1f && (cmd.Contains ("LINE UP") || cmd.Contains ("TAKEOFF")))
			HandleTaxiToRunwayAllows ();
		else if (cmdTest ("RUNWAY", cmd) && Settings.PRO_VERSION && _alt < 1f)
			HandleTaxiToRunway ();
		else if (cmdTest ("TAXI TO TERMINAL", cmd))
			HandleTaxiToTerminal ();
		else if (cmdTest ("TAXI TO RAMP", cmd))
			HandleTaxiToTerminal ();
		else if (cmdTest ("TAXI TO APRON", cmd))
			HandleTaxiToTerminal ();
		else if (cmdTest ("TAXI INTO POSITION AND HOLD", cmd))
			HandleTaxiIntoPosAndHold ();
		else if (cmdTest ("LINE UP AND WAIT", cmd))
			HandleTaxiIntoPosAndHold ();
		else if (cmdTest ("FOLLOW COMPANY", cmd))
            HandleFollowCompany(null);
		else if (cmdTest ("WIND IS", cmd) && Settings.PRO_VERSION)
			HandleTaxiToRunwayAllowsWind ();
		else {
			// Any text that matches no prefix and condition gets a pilot's "Say again!".
			string msg = _name + ": Say again!";
			gmd.cmdwin.SendMsg (msg, CommandWin.MSG_TYPE.MSG_PILOT, msg.Substring (_name.Length + 2), this, true, false);
			return false;
		}
		return true;
	}

    /// <summary>
    /// Sends a message with no second name; in the format string {0} is this aircraft's name and
    /// {1} is the points.
    /// </summary>
    void SendSystemMsg(string msg, int pts)
	{
		SendSystemMsg(msg, pts, (string)null);
	}

    /// <summary>
    /// With other set, {1} is the other name and {2} is the points. Positive points go to the
    /// ground score and the total score. Negative points reduce the score and stat_accident and are
    /// recorded as penalties. The total-score statistic is updated with pts every time, including
    /// zero, through Steam when its manager exists and through PlayerPrefs otherwise.
    /// </summary>
    void SendSystemMsg(string msg, int pts, string other)
	{
		string formatted = string.Empty;
		if (other != null)
			formatted = string.Format (msg, this._name, other, pts);
		else
			formatted = string.Format (msg, this._name, pts);
		gmd.cmdwin.SendMsg (formatted, CommandWin.MSG_TYPE.MSG_SYSTEM, null, this, false, false);
		if (pts > 0) {
			gmd.scoreground += pts;
			gmd.score += pts;
			MessagePanel.instance.AddText (MessagePanel.COLOR.POSITIVE, formatted);
		} else if (pts < 0) {
			gmd.score += pts;
			gmd.stat_accident += pts;
			if (TowerSteamManager.instance != null)
				TowerSteamManager.instance.m_StatsAndAchievements.SendStat (SteamStatsAndAchievements.Stats.PENALTIES, pts);
			else
				PlayerPrefs.SetInt("stat_penalties", PlayerPrefs.GetInt("stat_penalties", 0) + pts);
			MessagePanel.instance.AddText (MessagePanel.COLOR.NEGATIVE, formatted);
		} else
			MessagePanel.instance.AddText (MessagePanel.COLOR.NORMAL, formatted);

		if (TowerSteamManager.instance != null)
			TowerSteamManager.instance.m_StatsAndAchievements.SendStat (SteamStatsAndAchievements.Stats.TOTAL_SCORE, pts);
		else
			PlayerPrefs.SetInt("stat_total_score", PlayerPrefs.GetInt("stat_total_score", 0) + pts);

		// PlayerPrefs is saved on every call.
		PlayerPrefs.Save ();
	}

	/// <summary>
	/// Per-frame update. Inactive aircraft wait until daytime reaches _acttime and then try to
	/// activate. _retrydelay is counted down in sync units.
	/// </summary>
	void UpdateIt(float sync)
	{
		if (_deleted)
			return;
		if (!_active)
		{
			// While the retry delay runs, nothing else happens for an inactive aircraft, including
			// the light changes below.
			if (_retrydelay > 0f)
            {
                _retrydelay -= sync;
				return;
			}
			// An activation time between 1 and 2 is moved back by one unit while daytime is below
			// 0.25. An _acttime of 1.1 becomes 0.1, so it can be reached early in the day.
			if(gmd.daytime < 0.25f && _acttime >= 1f && _acttime < 2f)
				_acttime -= 1f;
			// An aircraft that has arrived at the terminal counts down _lamptimer while inactive.
			// It then switches off all lights and goes back to waiting.
			if (_state == STATES.STATE_TO_TERMINAL) {
				_lamptimer -= sync;
				if (_lamptimer <= 0f) {
					_landon = false;
					_taxion = false;
					_navstrobeon = false;
					_navon = false;
					_beaconon = false;
					_state = STATES.STATE_WAITING;
				}
			}
			if (gmd.daytime >= _acttime)
			{
				string msg = string.Empty;
				string say = string.Empty;
                if (_state == STATES.STATE_INCOMING)
				{
					// An arrival also needs a free global terminal. Otherwise it retries after a
					// random delay of 200 to 1999 sync units (the integer Range excludes 2000).
					InitIncoming(_timetable.from, null);
					if (!gmd.airfield.GetFreeGlobalTerminal(this))
					{
						Log ("***** no free terminal");
						_retrydelay = UnityEngine.Random.Range (200, 2000);
						return;
					}
					// The first arrival may switch to the allowed runway, within 85° of the
					// current heading, that has a point nearest to the global terminal's first
					// point. It is then placed 22 miles out on that runway's approach.
					if (_first_incoming_override) {
						_first_incoming_override = false;
						float nearest = 9.999999E+06f;
						Road road = null;
                        Vector3 pos = _globalterminal.points[0];
						for (int i = 0; i < gmd.airfield.allowed_runways.Count; i++)
						{
							if (FMath.Abs(TM.DeltaAngle(_trgrunway.runwayheading[0], gmd.airfield.allowed_runways[i].runwayheading[0])) < 85f)
							{
								for (int j = 0; j < gmd.airfield.allowed_runways[i].points.Count; j++)
								{
									Vector3 p = gmd.airfield.allowed_runways [i].points [j];
									float dist = Vector3.Distance (pos, p);
									if (dist < nearest) {
										road = gmd.airfield.allowed_runways [i];
										nearest = dist;
									}
								}
							}
						}
						if (!object.ReferenceEquals (road, _trgrunway) && road != null)
                        {
                            Log("Override default target runway (" + _trgrunway.name + "->" + road.name + ")");
                            _trgrunway = road;
							_pos = _trgrunway.getIncomingPos (TM.feetToPx(TM.milesToFeet (22f)));
						}
					} else {
						// Later arrivals take the first allowed runway within 85° of the current one,
						// cycling through them from a random index.
						int next = UnityEngine.Random.Range (0, gmd.airfield.allowed_runways.Count);
						for (int k = 0; k < gmd.airfield.allowed_runways.Count; k++)
						{
							// The index wraps with the modulus. With 3 runways and a start of 2,
							// the order checked is 2, 0, 1.
							Road runway = gmd.airfield.allowed_runways [next++ % gmd.airfield.allowed_runways.Count];
							if (FMath.Abs (TM.DeltaAngle (_trgrunway.runwayheading [0], runway.runwayheading [0])) < 85f) {
								_trgrunway = runway;
								_pos = _trgrunway.getIncomingPos (TM.feetToPx(TM.milesToFeet (22f)));
								break;
							}
						}
					}
					// Delays activation while an airborne active aircraft is too close to the
					// entry point. The base spacing is 5.25 miles, or 8.35 miles when cross
					// traffic is flagged. A faster arrival adds 12 miles times its relative speed
					// excess. At 1.2 times the other's speed this gives 5.25 + 12 × 0.2 = 7.65
					// miles. A slower arrival is clamped to the base.
					int count = gmd.active_airplanes.Count;
					int crosscount = _trgrunway.runwaycross.Count;
					for (int i2 = 0; i2 < count; i2++)
					{
						Airplane airplane = gmd.active_airplanes [i2];
						if (airplane._alt > 0f) {
							float dist = TM.dxy (airplane._pos, _pos);
							float otherspeed = airplane._type.getApproachSpeedppf ();
							float ownspeed = _type.getApproachSpeedppf ();
							float minspacing = TM.feetToPx (TM.milesToFeet (5.25f));
							if (gmd.crosstraffic > 0)
								minspacing += TM.feetToPx (TM.milesToFeet (3.1f));
							float spacing = minspacing + TM.feetToPx (TM.milesToFeet (12f)) * ((ownspeed - otherspeed) / otherspeed);
							if (spacing < minspacing)
								spacing = minspacing;
							// Aircraft on a different runway whose heading is within 10° of this
							// one use a fixed smaller spacing, when close parallel operations are
							// enabled.
							if (GUICreator.instance.allow_close_pararell && this._trgrunway != null && airplane._trgrunway != null && !object.ReferenceEquals (this._trgrunway, airplane._trgrunway) && FMath.Abs (TM.DeltaAngle (this._trgrunway.runwayheading [0], airplane._trgrunway.runwayheading [0])) < 10f)
								spacing = TM.milesToFeet (2.5f);
							if (dist < spacing) {
								_retrydelay = UnityEngine.Random.Range (200, 2000);
								return;
							}
							// Each crossing runway's 22-mile entry point is then checked with 3
							// more miles of spacing. A conflict there raises gmd.crosstraffic, up
							// to 2, which widens the spacing in later checks.
							spacing += TM.feetToPx (TM.milesToFeet (3f));
							for (int i3 = 0; i3 < crosscount; i3++)
							{
								Vector3 pos = _trgrunway.runwaycross [i3].getIncomingPos (TM.feetToPx (TM.milesToFeet (22f)));
								if (TM.dxy (pos, airplane._pos) < spacing) {
									Log ("***** close cross incoming range");
									_retrydelay = UnityEngine.Random.Range (200, 2000);
									if (gmd.crosstraffic < 2)
										gmd.crosstraffic++;
									return;
								}
							}
						}
					}
					Log ("Activate incoming plane.");
				}
				else
				{
					// A departure without both terminals retries 10 daytime units later.
					if (_terminal == null || _globalterminal == null) {
						Log ("NO FREE TERMINAL!");
						_acttime += 10f;
						return;
					}
					// gmd.respawntimer is shared by all aircraft. While it is positive no
					// departure calls in, and each call that goes ahead sets it to 15.
					if (gmd.respawntimer > 0f)
						return;
					gmd.respawntimer = 15f;
					string text = " Tower, ";
					// In a networked game the first call goes to Ground instead of Tower.
					if (NetworkGameManager.instance != null)
						text = " Ground, ";
					if (NeedStrip (false))
						_showstrip = gmd.timetablewin.CreateItem (this, true);
					if (Settings.PRO_VERSION) {
						if (_timetable.generalaviation || _timetable.localtraffic) {
							msg = _name + ": " + gmd.airfield.callsign + text + _timetable.callsign + " requesting push and start.";
						} else {
							// Airline traffic adds the part of _name after its first three
							// characters to the spoken callsign.
							msg = _name + ": " + gmd.airfield.callsign + text + _timetable.callsign + " " + _name.Substring (3) + " requesting push and start.";
						}
						say = gmd.airfield.callsign + text + _sayname + " requesting push and start.";
					} else {

						if (_timetable.generalaviation || _timetable.localtraffic) {
							msg = _name + ": " + gmd.airfield.callsign + text + _timetable.callsign + " ready to taxi.";
						} else {
							msg = _name + ": " + gmd.airfield.callsign + text + _timetable.callsign + " " + _name.Substring (3) + " ready to taxi.";
						}
						say = gmd.airfield.callsign + text + _sayname + " ready to taxi.";
					}
					// In the PRO version the aircraft waits for pushback approval. Runway
					// clearances are refused while this is set.
					_requestingpush = Settings.PRO_VERSION;
					// The global terminal is released here, once the departure has made its call.
					_globalterminal.globallock = false;
					_globalterminal = null;
					gmd.cmdwin.SendMsg (msg, CommandWin.MSG_TYPE.MSG_PILOT, say, this, false, false);
					_trycontact = true;
				}

			    // An arrival that has no runway stays inactive and tries again next frame.
			    if (_state == STATES.STATE_INCOMING && _trgrunway == null)
					return;

                _beaconon = true;
				_navon = true;
				_active = true;
				gmd.active_airplanes.Add (this);
			}
			else if(gmd.daytime >= _acttime - (1f/1440f))
            {
                _beaconon = true;
				_navon = true;
			}
			else if(gmd.daytime >= _acttime - (20f/1440f))
            {
                _navon = true;
			}
			if (_speechactive) {
				if (TowerSpeak.instance.inited) {
					_speechactive = false;
				}
			}
			return;
		}
		if (!_speechactive) {
			if (TowerSpeak.instance.inited) {
				_speechactive = true;
			}
		}

        // _light_time cycles within 0 to 1.
        _light_time += sync;
		if (_light_time >= 1f)
			_light_time -= 1f;
		// The ground and air updates and the collision test run before the velocity is rebuilt
		// from _rot and _lv, and the position moves by velocity × sync.
		StateUpdateGround (sync);
		StateUpdateAir (sync);
		CollTest ();
		_v = TM.CalcRotVec (_rot, _lv);
		_pos += _v * sync;
	}

	/// <summary>
	/// Returns false when nothing would change: the same action with the same or a null target.
	/// Switching to outgoing also moves the state to FLYAWAY. The target is then set from the
	/// argument after that state change.
	/// </summary>
	bool SetAction(ACTIONS newaction, Road target)
	{
		if (newaction == _action) {
			if (object.ReferenceEquals (target, _target) || target == null)
				return false;
		}
        if (newaction != ACTIONS.ACTION_OUTGOING)
        {
        }
        else
            SetState(STATES.STATE_FLYAWAY);
		_target = target;
		_action = newaction;
		return true;
	}

    public void SetState(STATES newstate)
    {
        SetState(newstate, null);
    }

	/// <summary>
	/// The ground and air state handlers can each veto the change. _target and _state change only
	/// when both accept, but the attempt is always logged.
	/// </summary>
	void SetState(STATES newstate, Road target)
	{
		Log ("STATE CHANGE from " + _state.ToString () + " to " + newstate.ToString ());
		if (!SetStateGround (newstate, target))
			return;
		if (!SetStateAir (newstate, target))
			return;
		_target = target;
		_state = newstate;
	}

	/// <summary>
	/// Moves the stop point along the terminal path by aircraft class: 2 for narrow-body and
	/// regional jets, 3 for turboprops and 5 for props. The result is clamped to the last point, so
	/// an offset of 4 for a prop with 8 points gives 9, clamped to 7.
	/// </summary>
	int GetGateKnot (IKGate ikg)
	{
		int knot = ikg.knotoffset;
        if (_type._class == Airptype.CLASSES.NARROW_BODY_JET)
			knot += 2;
        if (_type._class == Airptype.CLASSES.REGIONAL_JET)
			knot += 2;
        if (_type._class == Airptype.CLASSES.TURBOPROP)
			knot += 3;
        if (_type._class == Airptype.CLASSES.PROP)
			knot += 5;
		if (knot >= _terminal.points.Count)
			knot = _terminal.points.Count - 1;
		return knot;
	}

	/// <summary>
	/// Puts a departing aircraft at a free terminal under ground control and at rest. It then holds
	/// both the local and the global lock on that terminal until it calls in.
	/// </summary>
	void InitTerminal()
	{
		_action = ACTIONS.ACTION_OUTGOING;
		_owner = OWNER.OWNER_GROUND;
		_terminal = gmd.airfield.GetFreeTerminal (this);
        _alt = 0f;
        _v = Vector3.zero;
		_lv = 0f;
		if (_terminal != null) {
			IKGate ikgate = IKGateManager.instance.SetGatePlane (_terminal.name, this);
			int knot = 0;
			// Without a gate, the middle point is used. The start pose uses points [knot-1] and
			// [knot], so the knot must be at least 1.
			if (ikgate == null)
				knot = _terminal.points.Count / 2;
			else
				knot = GetGateKnot (ikgate);
			_terminal_targetknot = knot;
			_pos = _terminal.points [knot - 1];
			_rot = TM.CalcDir (_terminal.points [knot - 1], _terminal.points [knot]);
			_trgrot = _rot;
			_terminal.locked = true;
			_terminal.globallock = true;
			_terminal.glplane = this;
			_globalterminal = _terminal;
		} else
            _landtrick = LANDING_TRICKS.LT_FLYOVER;
        _takeofftrick = AFTERTAKEOFF_TRICKS.AT_NONE;
        SetState(STATES.STATE_WAITING, _terminal);
		_trgrunway = null;
		_trgrunwayidx = 0;
        _imatterminal = true;

        // Hides planes without terminal
		if (_terminal == null)
			_pos.x = 100000f;
	}

	/// <summary>
	/// Picks an outgoing route and its runway. It reports false when no runway belongs to that
	/// route.
	/// </summary>
	bool SetupTakeoff()
	{
		_target = gmd.airfield.GetOutgoing (null);
		_trgrunway = gmd.airfield.GetRunwayFromOutgoing (_target);
		_trgrunwayidx = 0;
		return _trgrunway != null;
	}

	/// <summary>
	/// Allows takeoff when no runway is given or no wind object exists, the latter using the
	/// result's default value. A crosswind or tailwind result delays the takeoff with a pilot
	/// message and returns false.
	/// </summary>
	bool TestTakeoffWind(Road r)
	{
		if (r == null) {
			return true;
		}
        Wind.RESULT result = Wind.instance == null ? default(Wind.RESULT) : Wind.instance.AskLandingWind(r);
        if (result == Wind.RESULT.WIND_CROSS) 
        {
            string msg = _name + ": CROSSWIND IS TOO HIGH, TAKEOFF DELAYED";
            string say = "CROSSWIND IS TOO HIGH, TAKEOFF DELAYED " + _sayname;
            gmd.cmdwin.SendMsg(msg, CommandWin.MSG_TYPE.MSG_PILOT, say, this, true, false);
            return false;
        }
        if (result == Wind.RESULT.WIND_TAIL) 
        {
            string msg = _name + ": TAILWIND IS TOO HIGH, TAKEOFF DELAYED";
            string say = "TAILWIND IS TOO HIGH, TAKEOFF DELAYED " + _sayname;
            gmd.cmdwin.SendMsg(msg, CommandWin.MSG_TYPE.MSG_PILOT, say, this, true, false);
            return false;
        }
        return true;
    }

}
