using System.Xml.Xsl;
using System.Collections.Generic;
using UnityEngine;
using System;

public partial class Airplane : MonoBehaviour {

	/// <summary>
	/// Replaces the single character at idx; idx must be within 0..s.Length-1, otherwise Substring
	/// throws.
	/// </summary>
	string Exchange(string s, int idx, char c)
	{
		string start = s.Substring(0,idx);
		string end = s.Substring(idx+1, s.Length - (idx+1));
		Debug.LogWarning("exchange: " + s + "  " + start + c + end);
		return start + c + end;
	}


	// Tahle f-ka jenom nahradi v parametrech silnice to co se speakujee (EXXY -> EXX YY)
	void ConvRoadName(string prefix)
	{
		// Only the first occurrence of prefix is handled; later occurrences stay unconverted.
		if (command_msg.Contains(prefix))
		{
			int idx = command_msg.IndexOf(prefix) + prefix.Length;
			// A prefix ending in a space is cut one character earlier, so rest still starts with a
			// space and the " name " pattern used in the replacement can match the first road.
			if (prefix [prefix.Length - 1] == ' ') {
				idx--;
			}
			string head = command_msg.Substring (0, idx);						// NE ZAHRNUJE TO NA POZICI IDX
			// A trailing space is appended so the last road name is also surrounded by spaces for
			// the replacement.
			string rest = command_msg.Substring (idx, command_msg.Length - idx) + " ";	// find roadname
			// IDX Obsahuje pozici na kterou se ukazuje prefix.
			char[] splitChar = { ' ', ',' };
			string [] splitList = rest.Split (splitChar, StringSplitOptions.RemoveEmptyEntries);
			// Tokens are converted while they resolve to roads; the first token that is not a road
			// stops the scan.
			for (int i = 0; i < splitList.Length; i++)
			{
				Road r = gmd.airfield.GetRoad(splitList[i].Trim());
				if (r != null)
				{
					// The replacement runs over all of rest, so every spaced occurrence of a matched
					// road name in the rest of the message is swapped for its sayname.
					rest = rest.Replace(" " + r.name + " ", " " + r.sayname + " ");
				}
				else {
					i = splitList.Length;
				}
			}
			command_msg = head + rest;
			Log (prefix + " roadcut: " + command_msg);
		}
	}

	// Metoda: Zkonvertuje command_msg na text pro mluvení.
	void SayRoger()
	{
		// msg is built before any conversion, so the displayed text keeps the raw command while
		// say gets the speakable form.
		string msg = _name + ": " + command_msg + " " + _name;

		// Order matters: each call rewrites command_msg, which the next call searches.
		ConvRoadName(" VIA");
		ConvRoadName(" TAXIWAY");
		ConvRoadName("RUNWAY");
		if (command_msg.Contains("PUSHBACK"))
		{
            if (_owner == OWNER.OWNER_GROUND)
            {
                ConvRoadName("GROUND, ");
            }
            else
            {
                ConvRoadName("TOWER, ");
            }
		}
		ConvRoadName(" AT ");		// v tomhle není runway.
		// climb to flight level zero three five přečtu jako 030 nakonec
		if (command_msg.Contains("CLIMB TO ") || command_msg.Contains("ALTITUDE ") || command_msg.Contains("CLIMB VIA RUNWAY HEADING TO "))
		{
			int idx = 0;
			if (command_msg.Contains("CLIMB TO "))
			{
				idx = command_msg.IndexOf("CLIMB TO ") + "CLIMB TO ".Length;
			}
			if (command_msg.Contains("ALTITUDE "))
			{
				idx = command_msg.IndexOf("ALTITUDE ") + "ALTITUDE ".Length;
			}
			if (command_msg.Contains ("CLIMB VIA RUNWAY HEADING TO ")) {
				idx = command_msg.IndexOf ("CLIMB VIA RUNWAY HEADING TO ") + "CLIMB VIA RUNWAY HEADING TO ".Length;
			}
			// Scans from just after the altitude keyword and stops at the first non-digit, so only
			// the contiguous digit run of the altitude is touched.
			for (int i = idx; i < command_msg.Length; i++)
			{
				// Each altitude digit is swapped for a placeholder symbol so the later per-digit
				// word replacement skips it; the symbols are turned back into plain digits
				// afterwards, so the altitude stays as written (e.g. "035" stays "035") instead of
				// being spelled out digit by digit.
				if (command_msg[i] >= '0' && command_msg[i] <= '9')
				{
					if (command_msg[i] == '0')
					{
						// Exchange keeps the string length, so index i stays valid for the rest of
						// the loop.
						command_msg = Exchange(command_msg, i, '(');
					}
					if (command_msg[i] == '1')
					{
						command_msg = Exchange(command_msg, i, ')');
					}
					if (command_msg[i] == '2')
					{
						command_msg = Exchange(command_msg, i, '&');
					}
					if (command_msg[i] == '3')
					{
						command_msg = Exchange(command_msg, i, '^');
					}
					if (command_msg[i] == '4')
					{
						command_msg = Exchange(command_msg, i, '%');
					}
					if (command_msg[i] == '5')
					{
						command_msg = Exchange(command_msg, i, '$');
					}
					if (command_msg[i] == '6')
					{
						command_msg = Exchange(command_msg, i, '#');
					}
					if (command_msg[i] == '7')
					{
						command_msg = Exchange(command_msg, i, '@');
					}
					if (command_msg[i] == '8')
					{
						command_msg = Exchange(command_msg, i, '<');
					}
					if (command_msg[i] == '9')
					{
						command_msg = Exchange(command_msg, i, '>');
					}
				}
				else {
					i = command_msg.Length;
				}
			}
		}

		// Konverze cisel:
		command_msg = command_msg.Replace("0", TowerSpeak.numbers [0] + " ");
		command_msg = command_msg.Replace("1", TowerSpeak.numbers [1] + " ");
		command_msg = command_msg.Replace("2", TowerSpeak.numbers [2] + " ");
		command_msg = command_msg.Replace("3", TowerSpeak.numbers [3] + " ");
		command_msg = command_msg.Replace("4", TowerSpeak.numbers [4] + " ");
		command_msg = command_msg.Replace("5", TowerSpeak.numbers [5] + " ");
		command_msg = command_msg.Replace("6", TowerSpeak.numbers [6] + " ");
		command_msg = command_msg.Replace("7", TowerSpeak.numbers [7] + " ");
		command_msg = command_msg.Replace("8", TowerSpeak.numbers [8] + " ");
		command_msg = command_msg.Replace("9", TowerSpeak.numbers [9] + " ");
		// The placeholder symbols must not appear anywhere else in command_msg, or they would turn
		// into digits here.
		command_msg = command_msg.Replace("(", "0");
		command_msg = command_msg.Replace(")", "1");
		command_msg = command_msg.Replace("&", "2");
		command_msg = command_msg.Replace("^", "3");
		command_msg = command_msg.Replace("%", "4");
		command_msg = command_msg.Replace("$", "5");
		command_msg = command_msg.Replace("#", "6");
		command_msg = command_msg.Replace("@", "7");
		command_msg = command_msg.Replace("<", "8");
		command_msg = command_msg.Replace(">", "9");

        string say = command_msg + " " + _sayname;
		Log("SAY: " + say);

        gmd.cmdwin.SendMsg(msg, CommandWin.MSG_TYPE.MSG_PILOT, say, this);
    }
	// confirmation that plane is negative for request
	void SayUnable()
	{
        string msg = _name + ": " + FAILED_CMD;
        string say = FAILED_CMD + " " + _sayname;
        gmd.cmdwin.SendMsg(msg, CommandWin.MSG_TYPE.MSG_PILOT, say, this);
	}

	void SayRouteError()
	{
        string msg = _name + ": We request a more logical routing to the terminal/runway";
        string say = "We request a more logical routing to the terminal/runway " + _sayname;
        gmd.cmdwin.SendMsg(msg, CommandWin.MSG_TYPE.MSG_PILOT, say, this);
	}

	void SayTakeofflen()
	{
        string msg = _name + ": Unable to takeoff from this runway. The runway is too short for takeoff";
        string say = "Unable to takeoff from this runway. The runway is too short for takeoff " + _sayname;
        gmd.cmdwin.SendMsg(msg, CommandWin.MSG_TYPE.MSG_PILOT, say, this);

    }

	void SayLandinglen()
	{
        string msg = _name + ": Unable to land. The runway is too short!";
        string say = "Unable to land. The runway is too short! " + _sayname;
        gmd.cmdwin.SendMsg(msg, CommandWin.MSG_TYPE.MSG_PILOT, say, this);
    }

	// pokud terminal je blokován odletem, nelze požádat o blizší routing do terminálu
	void SayUnableTerminal()
	{
        string msg = _name + ": Negative, A departing airplane is blocking the gate, handle that plane first!";
        string say = "Negative, A departing airplane is blocking the gate, handle that plane first! " + _sayname;
        gmd.cmdwin.SendMsg(msg, CommandWin.MSG_TYPE.MSG_PILOT, say, this);
    }

	// Only for arrival airplanes.
	void ContactDeparture()
	{
		_departureautoalt = 0;
		string msg = _name + ": ";
        // Accepted only while airborne, not landing, and with no extra parameters.
        if (_state != STATES.STATE_LAND && _alt > 0 && _params.Length == 0)
        {
            _departure = true;
            SetState(STATES.STATE_FLYAWAY);

            if (Settings.PRO_VERSION) {
                // daytime is compared as a fraction of the day; e.g. 0.3 falls under 0.375 and
                // gives "Good Morning".
                if (gmd.daytime < 0.16f)
                {
                    msg += "Roger, Good Evening.";
                }
                else if (gmd.daytime < 0.375f)
                {
                    msg += "Roger, Good Morning.";
                }
                else if (gmd.daytime < 0.75f)
                {
                    msg += "Roger, Good Day.";
                }
                else
                {
                    msg += "Roger, Good Evening.";
                }
            }
            else {
                msg += "Roger, Good Bye.";
            }
        }
        else
        {
            msg += FAILED_CMD;
        }
        // The spoken text drops the "_name: " prefix, which is _name.Length + 2 characters.
        gmd.cmdwin.SendMsg(msg, CommandWin.MSG_TYPE.MSG_PILOT, msg.Substring(_name.Length + 2), this);
    }

	// Tady se zkouší landing protoze to je incoming
	void HandleNewIncoming(LANDING_TRICKS landtrick)
	{
		bool ok = true;

		if (_trgrunway == null) {
			ok = false;
		}
		// Below 101 the plane is treated as too low to accept a landing clearance.
		if (_alt < 101) {
			ok = false;
        }
		if (_params.Length == 0) {
			ok = false;
        }
		if (ok)
		{
			// The first parameter must name the runway already assigned to the plane.
			if (_params [0] != _trgrunway.name)
			{
				ok = false;
			}
		}
		// local traffic check
		if (_localtraffic)
		{
			// Touch and go check. If not
			if (landtrick == LANDING_TRICKS.LT_LOWAPP && _lowapp <= 0)
			{
				ok = false;
			}
			if (landtrick == LANDING_TRICKS.LT_TOUCHANDGO && _touchngo <= 0)
			{
				ok = false;
			}
			if (landtrick == LANDING_TRICKS.LT_STOPANDGO && _stopngo <= 0)
			{
				ok = false;
			}
		}
		else {
			if (landtrick != LANDING_TRICKS.LT_LAND)
			{
				ok = false;
			}
		}


		// holdshort check
		_landhold = null;
		if (ok) {
			if (landtrick == LANDING_TRICKS.LT_LAND || landtrick == LANDING_TRICKS.LT_STOPANDGO) {
				// The runway needs a 10% margin over the landing length, e.g. a type landing
				// length of 1000 needs a runway of at least 1100.
				if (_trgrunway.getLen() < _type._landinglen*1.1f) {
					ok = false;
					SayLandinglen ();
					// Returns after the refusal message so that SayUnable is not also sent.
					return;
				}
				if (command_msg.Contains ("HOLD SHORT OF TAXIWAY") || command_msg.Contains ("HOLD SHORT OF RUNWAY")) {
					// The crossing road name is the last word (the ninth after CLEARED TO LAND, the
					// eleventh after CLEARED FOR STOP AND GO); shorter parameter lists skip the
					// hold-short handling without refusing.
					if (_params.Length > 8) {
						string roadname = _params [_params.Length - 1];
						Road.Cross_t cross = null;
						// Iterates from the end, so when several crossings share the name, the
						// first one in the list wins.
						for (int i = 0; i < _trgrunway.crosses.Count; i++) {
							if (_trgrunway.crosses [_trgrunway.crosses.Count - i - 1].cross.name == roadname) {
								cross = _trgrunway.crosses [_trgrunway.crosses.Count - i - 1];
							}
						}
						if (cross == null) {
							ok = false;		// road doesn't cross
						} else { 
							// The usable length is the distance from the threshold point to the
							// crossing, minus the displaced threshold, and it gets the same 10%
							// margin.
							float len = TM.dxy (cross.contact, _trgrunway.points [0]) - _trgrunway.displaced_treshold;
							if (len < _type._landinglen * 1.1f) {
								ok = false;
								SayLandinglen ();
								return;
							}
							cross = cross.pair;	// get from road.line1idx to road.line2idx(can't be bigger)
							_landhold = cross;
							_holdshort.Add (cross);
						}
					}
				}
			}
		}
		if (ok) {
			_landtrick = landtrick;
			SayRoger ();
		} else {
			SayUnable ();
		}
	}

	// Tady se zkouší arrival odpoved na kontakt tower -> jsi cleared to land
	void HandleIncoming (LANDING_TRICKS landtrick)
	{
		bool ok = true;
		// Check altitude. I assume that there is a radius where airplane can fly 
		// and which is accepted by tower
		if (_trgrunway == null) {
			ok = false;
		}
		if (_alt < 101) {
			ok = false;
		}
		// Either no parameters or exactly "RUNWAY <assigned runway>".
		if (_params.Length > 0 && _params.Length != 2) {
			ok = false;
		}
		if (ok && _params.Length == 2) {
			ok = false;
			if (_params.Length == 2 && _params [0] == "RUNWAY" && _params [1] == _trgrunway.name) {
				ok = true;  
			}
		}
		// local traffic check
		if (_localtraffic)
		{
			// Touch and go check. If not
			if (landtrick == LANDING_TRICKS.LT_LOWAPP && _lowapp <= 0)
			{
				ok = false;
			}
			if (landtrick == LANDING_TRICKS.LT_TOUCHANDGO && _touchngo <= 0)
			{
				ok = false;
			}
			if (landtrick == LANDING_TRICKS.LT_STOPANDGO && _stopngo <= 0)
			{
				ok = false;
			}
		}
		else {
			if (landtrick != LANDING_TRICKS.LT_LAND)
			{
				ok = false;
			}
		}
		if (ok)
		{
			if (landtrick == LANDING_TRICKS.LT_LAND || landtrick == LANDING_TRICKS.LT_STOPANDGO)
			{
			    if (_trgrunway.getLen() < _type._landinglen * 1.1f)
				{
					ok = false;
					SayLandinglen();
					return;
				}
			}
		}
		if (ok) {
			_landtrick = landtrick;
			SayRoger();
		} else {
			SayUnable();
		}

	}

	// Immobile	(_taxidri)
	//			TURN LEFT (right) 
	//			HEADING 120°		_taxidri a diri3rd parameter je rotace.
	//			X DEGREES LEFT (right)
	void HandleTurn(bool right )
	{
		bool ok = true;
		 
		if (_alt < 10) {
			ok = false;
		} 
			// Expects either "HEADING nnn" or "n DEGREES".
			if (_params.Length != 2) {
			ok = false;
		} else if (_params [0] == "HEADING" && _params[1].Length == 3  && isNumber(_params[1]) ) {
			// at least xxx
				// conv to float.
				float heading;
				// This branch's result is always overwritten by the next if/else; the leading-zero
				// handling that takes effect strips one '0', and s2f then parses the rest.
				if (_params [1].Length>2 && _params [1] [0] == '0' && _params [1] [1] == '0') {
					heading = TM.s2f (_params [1].Substring(2), -1);
				}
				if (_params [1].Length>1 && _params [1] [0] == '0') {
					heading = TM.s2f (_params [1].Substring (1), -1);
				} else {
					heading = TM.s2f (_params [1], -1);
				}
				// Headings are accepted only in the range 1..360.
				if (heading <= 0 || heading >= 361) {
					ok = false;
				} else {
					if (right) {
						SetTargetRot (heading, ROTATEDIR.RD_RIGHT);
					} else {
						SetTargetRot (heading, ROTATEDIR.RD_LEFT);
					}
				}
			} else if ((_params [1] == "DEGREE" || _params [1] == "DEGREES")
			           && isNumber (_params [0])) {
				float degrees = TM.s2f (_params [0], -1);
				if (degrees <= 0 || degrees >= 361) {
					ok = false;
				} else {
					if (right) {
						// The relative turn is added to or subtracted from the current rotation;
						// SetTargetRot receives the unwrapped sum.
						SetTargetRot (_rot + degrees, ROTATEDIR.RD_RIGHT);
					} else {
						SetTargetRot (_rot - degrees, ROTATEDIR.RD_LEFT);
					}
				}
			} else {
				ok = false;
			}

		if (ok) {
			SetState(STATES.STATE_FLYAWAY);
			SayRoger ();
			// After a turn, the landing trick resets to flyover until a new landing command sets
			// it again.
			_landtrick = LANDING_TRICKS.LT_FLYOVER;	// set defaultly to flyover, only when command is asked, change 
		} else {
			SayUnable ();
		}
	}

	void HandlePattern(bool right)
	{
		Road pattern = null;
		bool ok = true;
		if (_alt < 10) {
			ok = false;
		} if (_params.Length != 1) {
			ok = false;
		} else {
			pattern = gmd.airfield.GetRoad(_params[0]);
			if (pattern == null) {
				ok = false;
			}
		}
		if (ok) {
			_rightpattern = right;
			_patterntrgrunway = pattern;
		    SetState(STATES.STATE_PATTERN);
			SayRoger ();
		} else {
			SayUnable ();
		}
	}

	// extends
	void HandlePatternExtend(bool up)
	{
		// pouzivat pouze minimalni vzdalenosti mezi 5 mile a 30-40max mile.
		bool ok =  true;
		// must be in air
		if (_alt <= 1) {
			ok = false;
		}
		if (_params.Length != 2) {
			ok = false;
		} 
		if (_state	!= STATES.STATE_PATTERN) {
			ok =  false;
		}
		float len = -1;
		if (ok && isNumber(_params[0])) {
			if (_params[1] != "MILE" && _params[1] != "MILES") {
				ok = false;
			} else {
				len = TM.s2f(_params[0], -1);
			}
		}
		// Extensions must be in the range 0..30 miles; a non-numeric first parameter leaves len at
		// -1 and is refused.
		if (ok && len > 0 && len <= 30)
		{
			if (up) { 
				_patternextendup = len;
			} else {
				_patternextenddown = len;
			}
			SayRoger();
		}
		else {
			SayUnable ();
		}
	}


	// Pokud flyover v poslední chvíli na kratší extzended final.
	void HandleGoAround()
	{
		bool ok = true;

		// A plane already flying away is silently ignored, with no readback.
		if (_state == STATES.STATE_FLYAWAY) {
			return;
		}
		if (_alt < 10) {
			ok = false;
		}
		if (_params.Length > 0) {
			ok = false;
		}

		if (ok) {
			// The target is set to the current heading, so the plane keeps flying straight.
			SetTargetRot(_rot, ROTATEDIR.RD_LEFT);
			SetState(STATES.STATE_FLYAWAY);
			_trgrunway = null;		// invalidate trgrunway
			SayRoger();
			_landtrick = LANDING_TRICKS.LT_FLYOVER;
		} else {
			SayUnable();
		}
	}

	void HandleFinal()
	{
		Road incoming = null;
		Road runway;
		Road oldtgrunway = _trgrunway;
		bool ok = true;
		if (_alt < 10) {
			ok = false;
		}


		if (_params.Length != 1) {
			ok = false;
		} else {
			runway = gmd.airfield.GetRoad(_params [0]);
			if (runway != null) {
				incoming = gmd.airfield.GetIncomingFromRunway (runway);
			} else {
				ok = false;
			}
		}
		if (ok && incoming != null) {
			_trgrunway = gmd.airfield.GetRoad(_params[0]);		// if a new runway is defined, overvrite pattern and all
			_rightpattern = false;
			_landtrick = LANDING_TRICKS.LT_FLYOVER;
			_patterntrgrunway = incoming;
			// calc line insterest with the pattern

			float dirrw = TM.CalcDir(_pos, _trgrunway.points[0]);
			// The runway direction vector is scaled by 25 and extended from the threshold to form
			// the final-approach segment that the heading ray is tested against.
			Vector3 vec5miles = _trgrunway.points[0] - _trgrunway.points[_trgrunway.points.Count-1];
			vec5miles *= 25;
			vec5miles += _trgrunway.points[0];
			Vector3 rayend, contact = Vector3.zero;
			// The plane's forward ray is 20 miles long; the intercept counts only if the plane
			// already points roughly at the threshold (within TAXI_TURNSPEED) and the ray crosses
			// the extended centerline.
			rayend = TM.CalcRotVec(_rot, TM.feetToPx(TM.milesToFeet(20)));
			rayend += _pos;
			rayend.z = 0;
			// pokud cil je za mnou. Tak gtfo. a pokud je to rovne 
			ok = false;
			if (FMath.Abs(TM.DeltaAngle(_rot, dirrw)) < TAXI_TURNSPEED &&
				TM.SegmentIntersect (_trgrunway.points [0], vec5miles, _pos, rayend, out contact)) {
				ok = true;
			}
			// The intercept point is used only when the plane is more than 4 miles from the
			// threshold and the contact is far enough out; otherwise the plane heads for the start
			// of the incoming road.
			if (ok && TM.dxy(_pos, _trgrunway.points[0]) > TM.feetToPx(TM.milesToFeet(4)) && 
				contact.magnitude > TM.feetToPx(TM.milesToFeet(6)))
			{
				dirrw = TM.CalcDir (_pos, contact);
				SetTargetRot (dirrw, ROTATEDIR.RD_NONE);
				_patterncontact = contact;
			} else {
				_patterncontact = Vector3.zero;
				dirrw = TM.CalcDir(_pos, incoming.points[0]);
				SetTargetRot(dirrw, ROTATEDIR.RD_NONE);
			}
				
			SayRoger();
			SetState(STATES.STATE_FINALRUNWAY, incoming);
			if (oldtgrunway != _trgrunway)
			{
				_landtrick = LANDING_TRICKS.LT_FLYOVER; // Pokud to je zmenena runway sem.
			}
		} else {
			SayUnable ();
		}
	}

	void HandleChangeRunway()
	{
		Road incoming = null;
		Road runway = null; 
		Road oldtrgrunway = _trgrunway;
		bool ok = true;
		if (_alt < 10) {
			ok = false;
		}


		if (_params.Length != 4) {
			ok = false;
		} else {
			runway = gmd.airfield.GetRoad (_params [0]);
			if (runway != null) {
				incoming = gmd.airfield.GetIncomingFromRunway (runway);
			} else {
				ok = false;
			}
			// Pokud chceme zmenit runway jsme moc blizko tresholdu?
			if (runway != null && TM.dxy (_pos, runway.points [0]) < TM.feetToPx (TM.milesToFeet (2.5f))) {
				ok = false;
			}
			if (!(_params[1 ]== "CLEARED" && _params[2] == "TO" && _params[3] == "LAND")) {
				ok = false;
			}
            // pro buildy není kontrolován swidth a sheight že to je stejný.
            // normálně se nechá pilotem akceptován request, ale pro build se musí odmítnout
            // podle headingu.
			if (oldtrgrunway != null && runway != null && oldtrgrunway != runway) {
				int	len = oldtrgrunway.name.Length;
				if (runway.name.Length != len) {
					ok = false;
				}
				// pokuid je nejaka runway L a prichazejici right tak je to podezrelé
				else if (runway.name [len - 1] == 'L' && oldtrgrunway.name [len - 1] != 'R') {
					ok = false;
				} else if (runway.name [len - 1] == 'R' && oldtrgrunway.name [len - 1] != 'L') {
					ok = false;
				}
				for (int i = 0; i < len - 1; i++) {
					if (runway.name [i] != oldtrgrunway.name [i]) {
						ok = false;
					}
				}
			}
		}
		if (ok && incoming != null) {
			_trgrunway = runway;		// if a new runway is defined, overvrite pattern and all
			_rightpattern = false;
			_patterntrgrunway = incoming;

			float dirrw = TM.CalcDir(_pos, incoming.points[0]);
			SetTargetRot(dirrw, ROTATEDIR.RD_NONE);
			SayRoger();

			// Within 2 miles of the threshold the plane goes straight to final; otherwise it
			// re-enters as incoming.
			if (TM.dxy (_trgrunway.points [0], _pos) < TM.feetToPx (TM.milesToFeet (2.0f))) {
				SetState (STATES.STATE_FINALRUNWAY, incoming);
			} else {
				SetState (STATES.STATE_INCOMING, (Road)null);
			}
			_landtrick = LANDING_TRICKS.LT_LAND;
		} else {
			SayUnable ();
		}
	}


	// type touch and go | stop and go | low approach | flyover | turn finals
	void HandleAfterDeparture(AFTERTAKEOFF_TRICKS type)
	{
		int delta = 0;
		// The pro version adds two runway words to the parameter list, so every index is shifted
		// by delta.
		if (Settings.PRO_VERSION) {
			delta = 2;
		}
		// ja jsem se všude odchyloval od formátu
		bool ok = true;
		float heading = -1;
		if (Settings.PRO_VERSION) {
			if ((_params.Length != 6 && _params.Length != 7 ) || _trgrunway == null) {
				ok = false;
			} else {
				if (_params [2] .Equals( "RUNWAY") && _trgrunway.name.Equals( _params [3])) {
				} else if (_params [1] .Equals( "RUNWAY") && _trgrunway.name.Equals( _params [2])) {
				} else {
					ok = false;
				}
			}
		}

		if (_params.Length == 0 || !ok) {
			ok = false;
		}
		else {
			// 1 or 4 (+delta) parameters form "heading [CLEARED FOR TAKEOFF]"; 2 or 5 form the
			// numeric trick form.
			if (_params.Length == 1 + delta || _params.Length == 4 + delta) {
				if (type == AFTERTAKEOFF_TRICKS.AT_HEADING
					&& _params [0].Length == 3
					&& isNumber (_params [0])) {
					// at least xxx
					// conv to float.
					if (_params [0].Length > 2 && _params [0] [0] == '0' && _params [0] [1] == '0') {
						heading = TM.s2f (_params [0].Substring (2), -1);
					}
					if (_params [0].Length > 1 && _params [0] [0] == '0') {
						heading = TM.s2f (_params [0].Substring (1), -1);
					} else {
						heading = TM.s2f (_params [0].Substring (0), -1);
					}
					if (_params.Length == 4 + delta) {
						if (!(_params [1 + delta] == "CLEARED" && _params [2 + delta] == "FOR" 
							 	&& _params [3 + delta] == "TAKEOFF")) {
							ok = false;
						}
					}
			} else {ok = false;}
			}
			else if (_params.Length == 2 + delta || _params.Length == 5 + delta)
			{
				if (isNumber(_params[0]) && type != AFTERTAKEOFF_TRICKS.AT_HEADING)	{
					// conv to float.
					if (_params [0].Length > 2 && _params [0] [0] == '0' && _params [0] [1] == '0') {
						heading = TM.s2f (_params [0].Substring (2), -1);
					}
					if (_params [0].Length > 1 && _params [0] [0] == '0') {
						heading = TM.s2f (_params [0].Substring (1), -1);
					} else {
						heading = TM.s2f (_params [0], -1);
					}
					if (_params.Length == 5 + delta) {
						if (!(_params [2 + delta] == "CLEARED" && _params [3 + delta] == "FOR" 
							&& _params [4 + delta] == "TAKEOFF")) {
							ok = false;
						}
					}
				}
				else {ok = false;}
			}
			else {ok = false;}
		}

		if (_alt > 0) {
			ok = false;
		}
		if (heading <= 0 || heading > 360) {
			ok = false;
		}

		if (ok) {
			// With the takeoff clearance included, the command also releases the plane for
			// takeoff.
			if (_params.Length >= 4 + delta) {
				_taxistop = false;
				_takeoff = true;
				_taxistoptakeoff = false;
			}
			_takeofftrickrot = heading;
			_takeofftrick = type;
			SayRoger ();
		} else {
			SayUnable ();
		}
	}

	void HandleTakeoff()
	{
		bool ok = true;
		// If we are local traffic do not use this form.
		if (_localtraffic) {
			ok = false;
		}
		if (_alt > 0) {
			ok = false;
		}
		if (_params.Length > 0) {
			ok = false;
		}
		if (_trgrunway == null) {
			ok = false;
		}

		if (ok) {
			_taxistop = false;	
			_takeoff = true;
			_taxistoptakeoff = false; // Kdyby	
			SayRoger ();
		} else {
			SayUnable ();
		}
	}

	void HandleLocalTakeoff(bool right)
	{
		bool ok = true;
		if (_alt > 0) {
			ok = false;
		} else if(!_localtraffic) {
			ok = false;
		} else if (_params.Length != 4) {
			ok = false;
		} else if (_trgrunway == null) {
			ok = false;
		} else if (!_trgrunway.name.Equals ( _params [0])) {
			ok = false;
		}

		if (ok) {
			_taxistop = false;	
			_takeoff = true;
			_taxistoptakeoff = false; // Kdyby
			_rightpattern = right;
			if (right) {
				_localpattern = LOCALTRAFFIC_PATTERN.LP_RIGHT;
			} else {
				_localpattern = LOCALTRAFFIC_PATTERN.LP_LEFT;
			}
			SayRoger ();
		} else {
			SayUnable ();
		}
	}

	void HandleTaxiContinue()
	{
		if (_alt > 0 || _params.Length > 0) {
			SayUnable ();
		} else {
			// Proceed along the plane route. In most cases there hasn't to be a route.
			if (_route != null && _route.Count > 0 && _routepos >= 0 && _routepos < _route.Count) {	
				// Advances _routepos to the nearest later route point, so the taxi continues from
				// the plane's actual position.
				float nearest = Vector3.Distance (_pos, _route [_routepos]);
				// If we point is within nearest and our position is closest to the _routepos, shift it.
				for (int i = _routepos + 1; i < _route.Count; i++) {
					float dist = Vector3.Distance (_pos, _route [i]);
					if (dist < nearest) {	// Only change if i is closer ro routepos.
						_routepos = i;
						nearest = dist;
					}
				}
			}
			_taxistop = false;
			SayRoger ();
		}
	}

	void AddHoldshortFromRoad(Road r)
	{
		for (int i = 0; i < r.crosses.Count; i++)
		{
            // A crossing with a road of the same name is skipped because it is not a real
            // crossing.
            if (r.crosses[i].cross.name.Equals(r.crosses[i].thisroad.name)) {
                continue;
            }		// Skip taxiway with same name as not a crossing.
			// zkontrolovat jeslti tam nemám stejný crosspoint podruhé.
			bool duplicate = false;
			for (int j = 0; j < _holdshort.Count; j++)
			{
				// Crossings within 100 feet of an already listed hold-short point count as
				// duplicates.
				if (TM.dxy(_holdshort[j].contact, r.crosses[i].contact) < TM.feetToPx(100)) 	{ duplicate = true; }
			}
			if (!duplicate ) {
                _holdshort.Add(r.crosses[i]);
			}
		}
	}

	void HandleTaxiHoldShort()
	{

		if (_alt > 0 || _params.Length == 0) {
			Log ("HandleTaxiHoldShort: alt>0 || params==0 ");
			SayUnable ();

		} else {
			bool ok = true;
			// read commands from the list by converting them to Road routes, read until 
			// some road is not unidentified then stop
			int state = 0;
			List<Road> roads = new List<Road>();
			for (int i = 0; i < _params.Length; i++)
			{
				Road r = gmd.airfield.GetRoad(_params[i]);
				switch (state)
				{
					case 0:	// runway || taxiway
						if ("RUNWAY" == _params[i])	{ state = 1; }
						else if ("TAXIWAY" == _params[i])	{ state = 2; }
						else {ok = false;}
						if (!ok) { Log ("case0, no runway or taxiway keyword "); }
						break;
					case 1:	// property runway 
						if ("TAXIWAY" == _params[i] && roads.Count > 0) { state = 2; }
						else if (r != null && r.type == Road.ROAD_TYPE.RT_RUNWAY) {
                            roads.Add(r);
						}
						else {ok = false;}
						if (!ok) { Log ("case1, no taxiway keyword "); }
						break;
					case 2:
						if ("RUNWAY" == _params[i] && roads.Count > 0) { state = 1; }
						else if (r != null && r.type == Road.ROAD_TYPE.RT_TAXIWAY){
							roads.Add(r);
						}
						else {ok = false;}
						if (!ok) { Log ("case2, no runway keyword "); }
						break;
				}
			}
			// Add crossings into route list.
			if (ok && roads.Count > 0) {
				// Holds are rebuilt only after the whole parameter list validates, so a rejected
				// command keeps the previous hold list.
				_holdshort.Clear ();
				for (int i = 0; i < roads.Count; i++)
				{
					AddHoldshortFromRoad(roads[i]);
				}
				SayRoger ();
			} else {
				if (!ok) {Log("tmplist==0");}
				SayUnable ();
			}
		}
	}

	// takeoff hold position
	void HandleTaxiHoldPosition()
	{
		if (_alt > 0 || _params.Length > 0 || _state == STATES.STATE_TAKEOFFUP) {
			SayUnable ();
		} else {
			_taxistop = true;
			SayRoger ();
		}
	}

	// startparam idx:  VIA A L A B  - vraci od pozice in via. Sem nelze prijit bez go via
	bool CollectVia(int strparamidx)
	{
		bool ok = true;
		// Returns false when VIA is the last word, with _via left unchanged.
		if (strparamidx == _params.Length)
		{
			return false;
		}
		_via.Clear ();
		// The loop stops at the first name that is not a runway or taxiway, and then _via is
		// cleared entirely.
		for (int i = strparamidx; i < _params.Length && ok; i++)
		{
			int count = gmd.airfield.roads.Count;
			bool found = false;
			for (int j = 0; j < count && !found; j++ )
			{
				Road r = gmd.airfield.roads[j];
				if (r.type == Road.ROAD_TYPE.RT_RUNWAY || r.type == Road.ROAD_TYPE.RT_TAXIWAY) {
					if (r.name == _params[i])
					{
						_via.Add(r);
						found = true;
					}
				}
			}
			if  (!found)
			{
				ok = false;
			}
		}

		if (!ok)
		{
			_via.Clear();
		}
		return ok;
	}

	void HandleTaxiToRunway()
	{
		if (!Settings.PRO_VERSION) {
			_requestingpush = false;
		} 
		// vycist parametry z messagu a jeslit je message TO_RUNWAY tak se to true.
		bool ok = true;
		int viaidx = -1;
		Road trg = null;
		Road atroad = null;
		// Plane has to be on ground with command  TAXI to Runway XXX
		int paramlen = _params.Length;

		// Pushback must be in the message exactly when the plane is requesting a pushback.
		if (!_requestingpush && command_msg.Contains ("PUSHBACK")) {
			ok = false;
		} else if (_requestingpush && !command_msg.Contains ("PUSHBACK")) {
			ok = false;
		}
		else if (_alt > 0)
		{
			ok = false;
		}
		else if (_action == ACTIONS.ACTION_INCOMING)
		{
			ok = false;
		}
		// nepovolene kombinace v parametrech
		else if (paramlen == 0)
		{
			ok = false;
		}
		else if (paramlen > 1 && _params [1] == "LINE" && paramlen < 3)
		{
			ok = false;
		}
		else if (paramlen > 1 && _params [1] == "AT" && paramlen < 3)
		{
			ok = false;
		}
		else if (paramlen > 1 && _params [1] == "VIA" && paramlen < 3) {
			ok = false;
		}
		else if (paramlen > 1 && _params [1] == "TAXI" && (paramlen < 3 || _params [2] == "VIA") && paramlen < 4)
		{
			ok = false;
		}
		else if (paramlen > 1 && _params [1] == "FOLLOW" && paramlen < 3)
		{
			ok = false;
		}
		// ke kontrole
		else
		{
			if (paramlen > 2 && _params [1] == "AT") {
				atroad = gmd.airfield.GetRoad (_params [2]);
				if (atroad == null) {
					ok = false;
				}
			}
			// check RUNWAYX
			if (ok)
			{
				trg = gmd.airfield.GetRoad(_params[0]);
				if (trg == null)
				{
					ok = false;
				}
				else
				{ 
					// RUNWAY 08 LINE UP AND WAIT VIA A L
					// RUNWAY 08 VIA A L                     only form with longer form of command.. Else runway at ..
					if (paramlen > 1 && _params [1] != "AT" && _params [1] != "VIA")
					{
						if ( _params[1] != "TAXI" || _params [2] != "VIA")
						{
							if (_params [1] != "FOLLOW" && _params [1] != "LINE") {
								ok = false;
							}
						}
					}
					if (ok)
					{
						if (paramlen > 1 && _params[1] == "VIA")
						{
							viaidx = 2;
						}
						if (paramlen > 2 && _params[1] == "TAXI" && _params[2] == "VIA")
						{
							viaidx = 3;
						}
						if (paramlen > 3 && _params[3] == "VIA")
						{
							viaidx = 4;
						}
						if (viaidx > 0)
						{
							ok = CollectVia(viaidx);
						}
						else
						{
							_via.Clear();
						}

						if (ok)
						{
							// follow company
							if (paramlen == 3 && _params[1] == "FOLLOW" && _params[2] == "COMPANY")
							{
								HandleFollowCompany(trg);
							}
							else
							{
								_followcompany = null;
								_atroad = null;
							}

							// runway if atroad
							if (atroad != null)
							{
								// With an AT road, the takeoff starts at the point after the
								// crossing; without one it starts at point 1.
								_trgrunwayidx = -1;
								int len = trg.crosses.Count;
								for (int j = 0; j < len; j++) // find exact point from the road list.
								{
									Road.Cross_t cross = trg.crosses[j];
									if (cross.cross == atroad) {
										_trgrunwayidx = cross.thisidx+1;
									}
								}
								if (_trgrunwayidx == -1)
								{
									ok = false;
								}
							} else {
								_trgrunwayidx = 1;
							}
						}
					}
				}
			}
		}
		// A refused wind check returns without any readback here.
		if (!TestTakeoffWind(trg))
		{
			return;
		}

		if (ok)
		{
			// A repeated pushback for a plane already taxiing to the runway only reads back the
			// pushback and changes no state.
			if (_state == STATES.STATE_TO_RUNWAY && command_msg.Contains("PUSHBACK") ){
                string towerground = "TOWER, ";                 
                if (_owner == OWNER.OWNER_GROUND)
                {
                    towerground = "GROUND, ";
                }
                command_msg = command_msg.Replace("PUSHBACK APPROVED, EXPECT RUNWAY", towerground) + " PUSHBACK APPROVED.";
				SayRoger();
				return;
			}

			_trgrunway = trg;
			_atroad = atroad;
			// deal with takeofflen hereish
			float len = TM.dxy(_trgrunway.points[_trgrunway.points.Count-1], _trgrunway.points[_trgrunwayidx]);
			if ( len < _type._takeofflen) {
				SayTakeofflen();
				_trgrunway = null;
				return;
			}
			_trgrunway = trg;
			_holdshort.Clear();
			_takeoff = false;
			_taxistop = false;
			_imatterminal = false;
			_waitnext_and_lineup = -1;
			if (command_msg.Contains("PUSHBACK") ) {
				string towerground = "TOWER, ";                 
				if (_owner == OWNER.OWNER_GROUND)
				{
					towerground = "GROUND, ";
				}
				command_msg = command_msg.Replace("PUSHBACK APPROVED, EXPECT RUNWAY", towerground) + " PUSHBACK APPROVED.";
				}
			SayRoger();
			SetState(STATES.STATE_TO_RUNWAY, (Road)null);
		}
		else
		{
			SayUnable();
		}
	}
}
