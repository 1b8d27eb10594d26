/*
 * Advances one airborne or landing tick of the plane as a state machine on _state, and also holds
 * the pilot-report and command helpers. Incoming traffic flies toward waypoints on the runway's
 * extended line and descends to a 3° glide, and at 100 altitude it either lands or goes around. A
 * landing ends by leaving the runway, by a touch-and-go back into the pattern, or by a stop-and-go
 * takeoff. The flyover, flyaway, pattern and final-runway states handle missed approaches,
 * departures and local circuits, and the pattern and final-runway states hand back to incoming.
 * Each state changes _alt, _lv, _tilt or _trgrot and relies on SetAirSpeed and useTargetRot to
 * turn them into movement; _substate marks progress inside a state.
 */
using UnityEngine;

public partial class Airplane : MonoBehaviour {
	
private void StateUpdateAir(float sync) {
	switch( _state) {
		case STATES.STATE_INCOMING:
			_navstrobeon = true;
			_navon = true;
			_beaconon = true;
			// The first call within 20 miles of the target route's last knot brings up the arrival
			// strip and sends the check-in call. _trycontact makes sure this happens only once per
			// approach.
			if (!_trycontact && TM.d2xy(ref _pos, ref this._target.knots[this._target.knots.Count-1].pos) < TM.feetToPx(TM.milesToFeet(20.0f))*TM.feetToPx(TM.milesToFeet(20.0f))) {
				if (NeedStrip(false)) _showstrip = gmd.timetablewin.CreateItem(this, false);
				else gmd.timetablewin.ReinitItem(this);

				string msg;
				// General aviation and local traffic call in with the callsign alone. Airline
				// traffic adds _name from its fourth character on, so _name must have at least
				// three characters.
				if (_timetable.generalaviation || _timetable.localtraffic) {
					msg = _name + ": " + gmd.airfield.callsign + " Tower, " + _timetable.callsign + " with you Runway " + _trgrunway.name+".";
				} else {
					msg = _name + ": " + gmd.airfield.callsign + " Tower, " + _timetable.callsign + " " + _name.Substring(3) + " with you Runway " + _trgrunway.name+".";
				}
				// The spoken copy uses the say-names, so the voice output can differ from the text
				// shown in the command window.
				string saymsg= gmd.airfield.callsign + " Tower, " + _sayname + " with you Runway " + _trgrunway.sayname+".";
				gmd.cmdwin.SendMsg(msg, CommandWin.MSG_TYPE.MSG_PILOT, saymsg, this, false, false);


				_trycontact = true;
			}
			
			// On the first tick the route index is a rough estimate from the distance to the
			// origin: 35000 ft out gives 35000/7000 - 2 = 3. After that, substate 1 computes the
			// index properly on every tick.
			if (_substate==0) {
				_routepos = 0;
				_routepos = (int)((TM.dxy(_pos, Vector3.zero)/TM.feetToPx(7000.0f))-2);
				_substate = 1;
			} else {
				_routepos = 15;
				Vector3 tgpos = _trgrunway.knots[_trgrunway.knots.Count-1].pos;
				Vector3 lvect = _trgrunway.knots[0].pos-tgpos; lvect.Normalize();
				// The loop checks points every 5000 ft out from the runway midpoint along the
				// approach line, from the 15th point down to the 1st. The tolerance widens as
				// points get closer, from 4000 ft at i=15 to 9600 ft at i=1. Because i counts
				// down, the closest point in range wins; the decrement then aims one point further
				// in. Example: in range of i=3 means aiming at the 10000 ft point; nothing in
				// range means aiming at point 14.
				for (int i = 15; i>0; i--) {
					tgpos = _trgrunway.knots[_trgrunway.knots.Count / 2].pos;
					Vector3 offset = lvect; offset*=TM.feetToPx(5000)*i;
					tgpos += offset;
					if (TM.dxy(tgpos, _pos)<TM.feetToPx(10000-i*400)) _routepos = i;
				}
				_routepos--;
				if (_routepos<0) _routepos = 0;

				tgpos = _trgrunway.knots[_trgrunway.knots.Count / 2].pos;
				lvect *= TM.feetToPx(5000) * _routepos;
				tgpos += lvect;
				_trgrot = TM.CalcDir(_pos, tgpos);
				// _rotdir is cleared only for this call, so the heading change takes the shortest
				// way; the saved turn direction is then put back.
				ROTATEDIR odir = _rotdir; _rotdir = ROTATEDIR.RD_NONE; useTargetRot();_rotdir = odir;

				// Tutorial hints appear only below 1500, only while still incoming, and only if
				// the tutorial is running. Which hint appears depends on whether this plane is
				// already selected in the command window.
				if (_alt < 1500.0f && _action==ACTIONS.ACTION_INCOMING && Tutorial.instance.isWorks()) {
					if (gmd.cmdwin.cap==this) {
						Tutorial.instance.AddTut("SELECTION", "The selected plane is shown yellow on all displays and the callsign is typed in the Command Panel.");
						Tutorial.instance.AddTut("APPROACH CONTROL 2", "Once you decided the approaching airplane can be landed safely select the CLEARED TO LAND command and click on SEND.");
					} else {
						Tutorial.instance.AddTut("APPROACH CONTROL 1", _name + " is approaching runway " + _trgrunway.name + ". Select the plane by clicking on it on the ADIRS or the ARRIVAL STRIP.");
					}
				}
				
				Vector3 ftgpos = _trgrunway.knots[_trgrunway.knots.Count / 2].pos;
				// A plane still at 50 or higher within 1500 ft of the runway midpoint is too high
				// to land, so it switches to a flyover.
				if (_alt>=50 && TM.dxy(ref _pos, ref ftgpos)<TM.feetToPx(1500)) {
					SetState(STATES.STATE_FLYOVER, _trgrunway);
				}
			}

			// The aim point is the runway start, moved along the runway by the displaced
			// threshold.
			Vector3 threshold = _trgrunway.knots[0].pos;
			Vector3 rwdir = _trgrunway.knots[1].pos-_trgrunway.knots[0].pos;rwdir.Normalize();
			threshold += rwdir*_trgrunway.displaced_treshold;
			float dist = TM.dxy(ref threshold, ref _pos)-TM.milesToFeet(2.0f);
			if (dist<1.0f) dist = 1.0f;
			// The glide altitude is sin(3°) times the distance to the threshold, with π taken as
			// 3.14. At a distance of 10000 it is about 523. The plane only sinks while it is above
			// this line, and it is never allowed above its start altitude.
			float glidealt = Mathf.Sin(3.0f / 180.0f * 3.14f)*TM.dxy(threshold, _pos);
			if (_alt>glidealt) _alt-=_type.getRateOfDecentfpf()*Time.fixedDeltaTime;
			if (_alt>_startalt) _alt = _startalt;

			// Speed blends from approach speed at 10 miles or more to landing speed at the
			// threshold. At 5 miles the fraction is 0.5, so the speed is the mean of the two. The
			// first tick always uses the full approach speed.
			float approachfrac = TM.dxy(_pos, threshold)/TM.feetToPx(TM.milesToFeet(10.0f));
			if (_substate==0) approachfrac = 1.0f;
			if (approachfrac>1.0f) approachfrac = 1.0f;

			_lv = _type.getApproachSpeedppf()*(approachfrac)+_type.getLandingSpeedppf()*(1.0f-approachfrac);

			Vector3 lastknot = _target.knots[_target.knots.Count-1].pos;
			lastknot.z = 0.0f;
			// Between 150 and 50 altitude the plane lines up directly on the runway's last point.
			if (_alt<=150.0f && _alt>50.0f) {
				_trgrot = TM.CalcDir(_pos, _trgrunway.points[_trgrunway.points.Count-1]);
				useTargetRot();
			}

			// At 100 or lower the landing decision is made. With no Wind instance the result is
			// the enum's zero value, so neither the crosswind branch nor the tailwind branch can
			// fire. Any landing type meets crosswind or tailwind by turning into a flyover and
			// sending its own go-around call.
			if (_alt<=100.0f) {
				Wind.RESULT lresult = Wind.instance==null?0:Wind.instance.AskLandingWind(_trgrunway);
				bool wind_report_sent = false;
				if ((_landtrick==LANDING_TRICKS.LT_STOPANDGO || _landtrick==LANDING_TRICKS.LT_TOUCHANDGO || _landtrick==LANDING_TRICKS.LT_LAND) && lresult==Wind.RESULT.WIND_CROSS) {
					wind_report_sent = true;
					_landtrick = LANDING_TRICKS.LT_FLYOVER;
					string msg = _name + ": " + "CROSSWIND IS TOO HIGH, GOIND AROUND";
					string saymsg = "CROSSWIND IS TOO HIGH, GOIND AROUND " + _sayname;
					gmd.cmdwin.SendMsg(msg, CommandWin.MSG_TYPE.MSG_PILOT, saymsg, this, true, false);
				} else if ((_landtrick == LANDING_TRICKS.LT_STOPANDGO || _landtrick == LANDING_TRICKS.LT_TOUCHANDGO || _landtrick == LANDING_TRICKS.LT_LAND) && lresult == Wind.RESULT.WIND_TAIL) {
					wind_report_sent = true;
					_landtrick = LANDING_TRICKS.LT_FLYOVER;
					string msg = _name + ": TAILWIND IS TOO HIGH, GOIND AROUND";
					string saymsg = "TAILWIND IS TOO HIGH, GOIND AROUND " + _sayname;
					gmd.cmdwin.SendMsg(msg, CommandWin.MSG_TYPE.MSG_PILOT, saymsg, this, true, false);
				}


				// This mirrors the runway index into the opposite direction: with 5 points, index
				// 1 becomes 3. It runs on every decision, so calling it twice would restore the
				// old value.
				_trgrunwayidx = _trgrunway.points.Count -1 - _trgrunwayidx;
				// Local traffic told to fly over or to make a low approach (which is counted) goes
				// to the flyover state and remembers the runway for the next pattern.
				if ((_localtraffic) && (_landtrick == LANDING_TRICKS.LT_FLYOVER || _landtrick == LANDING_TRICKS.LT_LOWAPP)) {
					// A low approach uses up one of the local plane's _lowapp circuits. The runway
					// is kept in _patterntrgrunway so the next circuit can be flown to it.
					if (_landtrick==LANDING_TRICKS.LT_LOWAPP) _lowapp--;
					SetState(STATES.STATE_FLYOVER, _trgrunway);
					_patterntrgrunway = _trgrunway;
				} else if (_landtrick!=LANDING_TRICKS.LT_FLYOVER && _landtrick!=LANDING_TRICKS.LT_LOWAPP) {
					SetState(STATES.STATE_LAND);
				} else {
					// The generic go-around call is skipped when a wind call has already explained
					// why the plane is going around.
					if (!wind_report_sent) {
						string msg = _name + ": GOING AROUND";
						string saymsg = "GOING AROUND " + _sayname;
						gmd.cmdwin.SendMsg(msg, CommandWin.MSG_TYPE.MSG_PILOT, saymsg, this, true, false);
					}
					SetState(STATES.STATE_FLYOVER, _trgrunway);
				}
			}
			LandTiltSetup();

			LandTiltSetup();
            break;

		case STATES.STATE_LAND:
			_landon = true;
			_taxion = true;
			_navstrobeon = true;
			_navon = true;
			_beaconon = true;
			// On each tick the speed loses 1/12 of itself per second, until it reaches landing
			// speed times _slowdown. After touchdown _slowdown shrinks, and this is what slows the
			// roll.
			if (_lv>_type.getLandingSpeedppf()*_slowdown) {
				if (_lv>_type.getLandingSpeedppf()*_slowdown) _lv-=_lv/12*Time.fixedDeltaTime;
				else _lv = _type.getLandingSpeedppf()*_slowdown;
			}

			// Substate 0 is the flare. The heading is held on the runway end. The altitude is
			// capped at 100 per 1900 units of distance to the threshold, so 950 units out gives at
			// most 50. Once the threshold is more than 10° off the heading, for example after
			// passing it, the plane sinks at a steady 4 per second.
			if (_substate==0) {
				_stopngotimer = 10.0f;
				if (_slowdown<1.0f) _slowdown = 1.0f;

				threshold = _trgrunway.knots[0].pos;
				rwdir = _trgrunway.knots[1].pos-_trgrunway.knots[0].pos;rwdir.Normalize();

				threshold += rwdir*_trgrunway.displaced_treshold;

				_rot = TM.CalcDir(_pos, _trgrunway.points[_trgrunway.points.Count-1]);
				float thresh_deg = TM.CalcDir(_pos, threshold);
				float thresh_dist = TM.dxy(_pos, threshold);

				float find_alt = thresh_dist/1900.0f*100.0f;
				if (FMath.Abs(TM.DeltaAngle(thresh_deg,_rot))>10.0f) {
					_alt-=Time.fixedDeltaTime*4.0f;
				} else if (find_alt<_alt) {
					_alt = find_alt;
				}

				LandTiltSetup();

				if (_alt<=0.0f) {
					_alt = 0.0f;

					// A touch-and-go uses up one _touchngo and goes straight back into the pattern
					// on the side given by _localpattern. Any other landing counts toward the
					// runway's landing total and moves on to the rollout.
					if (_landtrick==LANDING_TRICKS.LT_TOUCHANDGO) {
						_touchngo--;
						_patterntrgrunway = _trgrunway;
						if (_localpattern==LOCALTRAFFIC_PATTERN.LP_LEFT) _rightpattern = false;
						else _rightpattern = true;

						SetState(STATES.STATE_PATTERN);
					} else {
						_trgrunway.landcnt++;
						Log("Landing cnt on runway: " + this._trgrunway.name + "    cnt: "+this._trgrunway.landcnt);
						_substate = 1;
					}
				}
			}

			if (_substate==1) {
				if (_tilt<-TM.TILTSPEED()) _tilt+=TM.TILTSPEED();
				else _tilt = 0.0f;
				// Braking is scaled so _slowdown falls from 1 to 0 in about
				// landinglen·(landing-taxi)/(100·landing) seconds. Example: length 2000, landing
				// speed 4 and taxi speed 1 give 100/6000 ≈ 0.0167 and a factor of ≈ 0.067, so
				// about 15 seconds.
				float brake_cx = 100.0f/(_type._landinglen*(_type.getLandingSpeedppf()-_type.getTaxiSpeedppf()));

				float brake_factor = brake_cx*_type.getLandingSpeedppf();
				_slowdown-=brake_factor*Time.fixedDeltaTime;

				// A normal landing leaves the runway once the speed is under 2.25 times taxi
				// speed. A stop-and-go instead waits until _slowdown reaches 0. It then brakes for
				// the 10-second _stopngotimer, uses up one _stopngo and takes off again.
				if (_landtrick!=LANDING_TRICKS.LT_STOPANDGO && _lv<_type.getTaxiSpeedppf()*2.25f) {
					SetState(STATES.STATE_ESCAPE_RUNWAY);
				} else if (_slowdown<0.0f) {
					_slowdown = 0.0f;
					_stopngotimer-=Time.fixedDeltaTime;
					if (_stopngotimer>0.0f)
						Brake(sync);
					if (_landtrick==LANDING_TRICKS.LT_STOPANDGO && _stopngotimer<0.0f) {
						_stopngo--;
						_patterntrgrunway = _trgrunway;
						if (_localpattern==LOCALTRAFFIC_PATTERN.LP_LEFT) _rightpattern = false;
						else _rightpattern = true;

						SetState(STATES.STATE_TAKEOFFUP);
					}
				}
			}




            break;
		case STATES.STATE_FLYOVER:			
			// The bank moves back toward level by at most one TILTSPEED step per tick.
			if (_tilt<-TM.TILTSPEED()) _tilt+=TM.TILTSPEED();			
			else if (_tilt>TM.TILTSPEED()) _tilt-=TM.TILTSPEED();
			else _tilt = 0.0f;
			// The plane climbs only once it has reached low speed, only below 100, and never above
			// a ceiling of 5000.
			if (_lv >= _type.getLowSpeedppf() && _alt < 100) {
				_alt+=GetAltSpeed();
			}
			if (_alt > 5000) _alt = 5000;
			if (_lv<_type.getLowSpeedppf()) _lv+=_type.getTakeoffAccelerationppf()*Time.fixedDeltaTime;
			SetAirSpeed();
			
			// A strip is created here only for incoming traffic that NeedStrip asks for and that
			// passes the Len2 range test. An existing strip is refreshed instead.
			if (NeedStrip(false) && _action == ACTIONS.ACTION_INCOMING && TM.Len2(ref _pos)<TM.feetToPx(TM.milesToFeet(25.0f))) {
				_showstrip = gmd.timetablewin.CreateItem(this, false);
			} else if (_showstrip) {
				gmd.timetablewin.ReinitItem(this);
			}
			
			// The plane is checked on reaching 200 ft of the runway end. An unhandled flyover with
			// no pattern runway scores -500 and flies away. Local traffic re-enters the pattern
			// instead.
			if (_trgrunway!=null && TM.dxy(_pos, _trgrunway.points[_trgrunway.points.Count-1])<TM.feetToPx(200.0f)) {
				if (_landtrick==LANDING_TRICKS.LT_FLYOVER && _patterntrgrunway==null) {
					_departure = true;
					Tutorial.instance.AddTut("UNHANDLED", _name + " called you on final but you didn't handle it. You received 500 points penalty for this error.");
					SendSystemMsg(MSG_UNHANDLED_PLANE, -500); 
					SetState(STATES.STATE_FLYAWAY);
				} else if (_localtraffic) {
					if (_localpattern==LOCALTRAFFIC_PATTERN.LP_LEFT) _rightpattern = false;
					else _rightpattern = true;

					SetState(STATES.STATE_PATTERN);
				}
			}
            break;
		case STATES.STATE_FLYAWAY:
			// Turns toward the target heading wait until the plane is above TURNTILT_ALT.
			if (_alt>TURNTILT_ALT) {
				if (Tutorial.instance.isWorks()) Tutorial.instance.AddTut("DEPARTURE CONTROL 4", "After takeoff you should send the plane to departure by using CONTACT DEPARTURE command.");
			}
			if (_alt>TURNTILT_ALT) useTargetRot();
			goUpToFlyAlt();

			if (_lv<_type.getLowSpeedppf()) _lv+=_type.getTakeoffAccelerationppf()*Time.fixedDeltaTime;
			SetAirSpeed();

			// _departureautoalt works as a one-shot trigger: when it is crossed, the plane is
			// marked departed and the value is reset to 0.
			if (_departureautoalt>0 && _departureautoalt<_alt) {
				_departure = true;
				_departureautoalt = 0;
			}

			// Beyond 21 miles, a plane that is not incoming and was never sent to departure costs
			// 100 points. _departure is then set, so the penalty is charged once.
			if (_pos.magnitude>TM.feetToPx(TM.milesToFeet(21.0f)) && _action!=ACTIONS.ACTION_INCOMING && !_departure) {
				if (Tutorial.instance.isWorks()) Tutorial.instance.AddTut("FORGOT CONTACT DEPARTURE", "After takeoff or go around you should send the plane to departure by the CONTACT DEPARTURE command.");
				SendSystemMsg(MSG_FORGOT_DEPARTURE, -100);
				_departure = true;
			}

			// Once the plane is departed and more than 5 miles out, it turns toward its
			// destination airport's coordinates. _departure_trg_selected makes sure this is done
			// only once. A latitude of exactly 0 is taken as a failed lookup.
			if (_departure && !_departure_trg_selected && _action==ACTIONS.ACTION_OUTGOING) {
				if (_pos.magnitude>TM.feetToPx(TM.milesToFeet(5.0f))) {
					_departure_trg_selected = true;
					float tolong = 0.0f;
					float tolat = 0.0f;
					DatAirports.DatAirport_t da = gmd.datairports.GetAbsGeo(_timetable.to, out tolong, out tolat);
					if (da!=null && tolat!=0.0f) {
						Vector3 vc = gmd.airfield.convGeo2Vec(tolong, tolat);
						_trgrot = TM.CalcDir(_pos, vc);
						Log("TURN AFTER TAKEOFF: " + _trgrot);
					} else {
						Log("TURN AFTER TAKEOFF failed " + _timetable.to);
					}
				}
			}

			// Beyond 25 miles, an incoming plane is restarted as a new arrival from its origin,
			// with a -500 penalty if it was never handled. Every other plane is marked deleted and
			// inactive.
			if (_pos.magnitude>TM.feetToPx(TM.milesToFeet(25.0f))) {
				if (!_departure && _action==ACTIONS.ACTION_INCOMING) {
					if (Tutorial.instance.isWorks()) Tutorial.instance.AddTut("UNHANDLED", _name + " called you on final but you didn't handle it. You received 500 points penalty for this error.");
					SendSystemMsg(MSG_UNHANDLED_PLANE, -500); 
					_departure = true;					
				}
				if (_action==ACTIONS.ACTION_INCOMING) {
					InitIncoming(_timetable.from, null);
				} else {
					_deleted = true;
					_active = false;
				}
			}
			break;
		case STATES.STATE_PATTERN:
		{
			// The wait countdown falls with distance flown (speed times sync), not with plain
			// time. Downwind turns are blocked until it reaches zero.
			_patternwaittime -= _lv*sync;
			// While a contact point is set, the plane steers to it; entry A forces the turn toward
			// the pattern side. Within 3 miles the point is cleared and a new heading is set.
			// Entry A heads to a point 10 + _patternextenddown miles out on the approach line.
			// Entry B heads to the same point, moved sideways by 1.1 turn radii.
			if (_patterncontact!=Vector3.zero) {
				float pdeg = TM.CalcDir(_pos, _patterncontact);
				if (_patternentry ==PATTERN_ENTRY.PE_A){
					SetTargetRot(pdeg, _rightpattern ? ROTATEDIR.RD_RIGHT : ROTATEDIR.RD_LEFT);
				} else {
					SetTargetRot(pdeg, ROTATEDIR.RD_NONE);
				}

				if (TM.dxy(_pos, _patterncontact)<TM.feetToPx(TM.milesToFeet(3.0f))) {
					_patterncontact = Vector3.zero;
					if (_patternentry ==PATTERN_ENTRY.PE_A) {
						Vector3 tgpos = _trgrunway.knots[_trgrunway.knots.Count-1].pos;
						Vector3 lvect = _trgrunway.knots[0].pos-tgpos; lvect.Normalize();
						if (_localtraffic) {
							lvect *= TM.feetToPx(TM.milesToFeet(10.0f + _patternextenddown));
						} else {
							lvect *= TM.feetToPx(TM.milesToFeet(10.0f + _patternextenddown));
						}
						tgpos += lvect;
						SetTargetRot(TM.CalcDir(_pos, tgpos), _rightpattern ? ROTATEDIR.RD_RIGHT : ROTATEDIR.RD_LEFT);
					}
					if (_patternentry ==PATTERN_ENTRY.PE_B) {
						Vector3 tgpos = _trgrunway.knots[_trgrunway.knots.Count-1].pos;
						Vector3 lvect = _trgrunway.knots[0].pos-tgpos; lvect.Normalize();
						if (_localtraffic) {
							lvect *= TM.feetToPx(TM.milesToFeet(10.0f + _patternextenddown));
						} else {
							lvect *= TM.feetToPx(TM.milesToFeet(10.0f + _patternextenddown));
						}
						tgpos += lvect;
						Vector3 side = TM.CreateLineNormal(Vector3.zero, lvect);
						side *= _type.getTurnRadius()*1.1f;
						// The side normal is flipped for a right-hand pattern, so the offset lies
						// on the pattern side.
						if (_rightpattern) side *= -1.0f;
						tgpos += side;
						SetTargetRot(TM.CalcDir(_pos, tgpos), ROTATEDIR.RD_NONE);
					}
				}
			} else {

				if (_patternentry ==PATTERN_ENTRY.PE_A) {
					Vector3 tgpos = _trgrunway.knots[_trgrunway.knots.Count-1].pos;
					Vector3 lvect = _trgrunway.knots[0].pos-tgpos; lvect.Normalize();
					if (_localtraffic) {
						lvect *= TM.feetToPx(TM.milesToFeet(10.0f + _patternextenddown));
					} else {
						lvect *= TM.feetToPx(TM.milesToFeet(10.0f + _patternextenddown));
					}
					tgpos += lvect;
					Vector3 side = TM.CreateLineNormal(Vector3.zero, lvect);
					side *= _type.getTurnRadius();
					if (_rightpattern) side *= -1.0f;
					Vector3 lpos = tgpos + side;
					float lpdeg = TM.CalcDir(_pos, lpos);
					// When the plane is within 7.5° of both the runway heading and the direction
					// to the runway start, it is on final. Entry then switches to C, with the
					// runway end as the contact point. The early return skips this tick's speed,
					// altitude and turn updates.
					if (FMath.Abs(TM.DeltaAngle(_trgrunway.runwayheading[0], _rot))<7.5f && FMath.Abs(TM.DeltaAngle(TM.CalcDir(_pos, _trgrunway.points[0]), _rot))<7.5f) {
						_patternentry = PATTERN_ENTRY.PE_C;
						_patterncontact = _trgrunway.points[_trgrunway.points.Count-1];	
						return;
					} else if (FMath.Abs(TM.DeltaAngle(lpdeg, _rot))>=90.0f) {
					    if (FMath.Abs(TM.DeltaAngle(_trgrot, _rot)) < 20.0f && _patternwaittime<=0.0f) {
						    if (_rightpattern) {
							    SetTargetRot(getRunwayQdir(_trgrot+90.0f), ROTATEDIR.RD_RIGHT);
						    } else {
						    	SetTargetRot(getRunwayQdir(_trgrot-90.0f), ROTATEDIR.RD_LEFT);
						    }
					    }	
					}	

				} 

				if (_patternentry ==PATTERN_ENTRY.PE_B) {
					Vector3 tgpos = _trgrunway.knots[_trgrunway.knots.Count-1].pos;
					Vector3 lvect = _trgrunway.knots[0].pos-tgpos; lvect.Normalize();
					if (_localtraffic) {
						lvect *= TM.feetToPx(TM.milesToFeet(10.0f + _patternextenddown));
					} else {
						lvect *= TM.feetToPx(TM.milesToFeet(10.0f + _patternextenddown));
					}
					tgpos += lvect;
					Vector3 side = TM.CreateLineNormal(Vector3.zero, lvect);
					side *= _type.getTurnRadius();
					if (_rightpattern) side *= -1.0f;
					Vector3 lpos = tgpos + side;
					float lpdeg = TM.CalcDir(_pos, lpos);
					if (FMath.Abs(TM.DeltaAngle(_trgrunway.runwayheading[0], _rot))<7.5f && FMath.Abs(TM.DeltaAngle(TM.CalcDir(_pos, _trgrunway.points[0]), _rot))<7.5f) {
						_patternentry = PATTERN_ENTRY.PE_C;
						_patterncontact = _trgrunway.points[_trgrunway.points.Count-1];	
						return;
					} else if (FMath.Abs(TM.DeltaAngle(lpdeg, _rot))>=90.0f) {
					    if (FMath.Abs(TM.DeltaAngle(_trgrot, _rot)) < 20.0f && _patternwaittime<=0.0f) {
						    if (_rightpattern) {
							    SetTargetRot(getRunwayQdir(_trgrot+90.0f), ROTATEDIR.RD_RIGHT);
						    } else {
						    	SetTargetRot(getRunwayQdir(_trgrot-90.0f), ROTATEDIR.RD_LEFT);
						    }
					    }	
					}	
				} 

				if (_patternentry ==PATTERN_ENTRY.PE_C) {
					Vector3 tgpos = _trgrunway.knots[_trgrunway.knots.Count-1].pos;
					Vector3 lvect = _trgrunway.knots[0].pos-tgpos; lvect.Normalize();
					if (_localtraffic) {
						lvect *= TM.feetToPx(TM.milesToFeet(10.0f + _patternextenddown));
					} else {
						lvect *= TM.feetToPx(TM.milesToFeet(10.0f + _patternextenddown));
					}
					tgpos += lvect;
					Vector3 side = TM.CreateLineNormal(Vector3.zero, lvect);
					side *= _type.getTurnRadius();
					if (_rightpattern) side *= -1.0f;
					Vector3 lpos = tgpos + side;
					float lpdeg = TM.CalcDir(_pos, lpos);
					// In entry C, _patternoverfly tells the leg over the runway apart from the
					// circuit after it. Once the overfly is done, lining up again hands the plane
					// back to the incoming state.
					if (_patternoverfly) {
						if (FMath.Abs(TM.DeltaAngle(_trgrunway.runwayheading[0], _rot))<7.5f && FMath.Abs(TM.DeltaAngle(TM.CalcDir(_pos, _trgrunway.points[0]), _rot))<7.5f) {
							SetState(STATES.STATE_INCOMING);
						} else if (FMath.Abs(TM.DeltaAngle(lpdeg, _rot))>=90.0f) {
						    if (FMath.Abs(TM.DeltaAngle(_trgrot, _rot)) < 20.0f && _patternwaittime<=0.0f) {
							    if (_rightpattern) {
								    SetTargetRot(getRunwayQdir(_trgrot+90.0f), ROTATEDIR.RD_RIGHT);
							    } else {
							    	SetTargetRot(getRunwayQdir(_trgrot-90.0f), ROTATEDIR.RD_LEFT);
							    }
						    }	
						}	
					} else {
						// On the overfly leg the plane aims at a point _patternextendup + 0.5
						// miles past the runway end. When that point is 25° or more off the
						// heading, and the wait has run out, the plane turns crosswind. From then
						// on it targets the remembered pattern runway.
						Vector3 ftgpos = _trgrunway.points[_trgrunway.points.Count-1];
						Vector3 flvect = _trgrunway.points[_trgrunway.points.Count-1]-_trgrunway.points[0]; flvect.Normalize();
						flvect *= TM.feetToPx(TM.milesToFeet(_patternextendup+0.5f));
						ftgpos += flvect;
						
						float xpdeg = TM.CalcDir(_pos, ftgpos);

						if (FMath.Abs(TM.DeltaAngle(xpdeg,_rot))>=25.0f) {
						    if (_patternwaittime<=0.0f) {
							    if (_rightpattern) {
								    SetTargetRot(getRunwayQdir(_trgrot+90.0f), ROTATEDIR.RD_RIGHT);
							    } else {
							    	SetTargetRot(getRunwayQdir(_trgrot-90.0f), ROTATEDIR.RD_LEFT);
							    }
							    _patternoverfly = true;
                                _trgrunway = _patterntrgrunway;
						    }	
						}	
					}
				}
			}



			// Every pattern branch that does not return shares this update: accelerate to low
			// speed, hold pattern altitude, and turn only above TURNTILT_ALT.
			if (_lv<_type.getLowSpeedppf()) _lv+=_type.getTakeoffAccelerationppf()*Time.fixedDeltaTime;
			SetAirSpeed();
			goUpToPatternFlyAlt();
			if (_alt>TURNTILT_ALT) useTargetRot();

			}
			break;
		case STATES.STATE_FINALRUNWAY:

				// With a contact point set, the plane flies straight to it. Within 3 miles it
				// switches to the incoming state.
				if (_patterncontact!=Vector3.zero) {
					SetTargetRot(TM.CalcDir(_pos, _patterncontact), ROTATEDIR.RD_NONE);
					useTargetRot();
					if (TM.dxy(_pos, _patterncontact)<TM.feetToPx(TM.milesToFeet(3.0f))) {
						_patterncontact = Vector3.zero;
						SetState(STATES.STATE_INCOMING);
					}
				} else {
					goUpToFlyAlt();
					if (_alt>TURNTILT_ALT)  useTargetRot();

					Vector3 ftgpos = _trgrunway.knots[_trgrunway.knots.Count-1].pos;
					Vector3 flvect = _trgrunway.knots[0].pos-ftgpos; flvect.Normalize();

					if (_lv<_type.getLowSpeedppf()) _lv+=_type.getTakeoffAccelerationppf()*Time.fixedDeltaTime;
					else _lv = _type.getLowSpeedppf();
					SetAirSpeed();
					// The aim point moves in by 2 miles per substate: 18 miles out at substate 0,
					// then 16, 14 and 12. Each time the plane comes within two turn radii of the
					// point, the substate goes up by one. At substate 4 the plane becomes
					// incoming.
					flvect *= TM.feetToPx(TM.milesToFeet(18-_substate*2));
					float thrdist = TM.dxy(_trgrunway.knots[0].pos, _pos);
					ftgpos += flvect;
				
					float aimdist = TM.dxy(ref ftgpos, ref _pos);
					if (_substate==0) {
						// The alignment tolerance shrinks with distance from the runway start: 15°
						// at 20 miles and 7.5° at 10 miles. A plane already lined up jumps to
						// substate 4, or to substate 2 if it is within 5 miles. Otherwise it heads
						// for the nearer of two points set two turn radii to either side of the
						// 18-mile point, which leaves room to turn in.
						float distfrac = thrdist/TM.feetToPx(TM.milesToFeet(20.0f));

						if (FMath.Abs(TM.DeltaAngle(_trgrunway.runwayheading[0],_rot))<distfrac*15.0f && FMath.Abs(TM.DeltaAngle(TM.CalcDir(_pos, _trgrunway.knots[0].pos), _rot))<distfrac*15.0f) {
							_substate = 4;
							if (thrdist<TM.feetToPx(TM.milesToFeet(5))) _substate = 2;
						} else {
							Vector3 side = TM.CreateLineNormal(Vector3.zero, flvect);
							side *= _type.getTurnRadius()*2.0f;
							Vector3 aim1 = ftgpos + side;
							Vector3 aim2 = ftgpos - side;

							if (TM.d2xy(ref aim1, ref _pos)<TM.d2xy(ref aim2, ref _pos)) {
								_trgrot = TM.CalcDir(_pos, aim1);
							} else {
								_trgrot = TM.CalcDir(_pos, aim2);
							}
						}
					} else {
						_trgrot = TM.CalcDir(_pos, ftgpos);
					}

					if (aimdist<_type.getTurnRadius()*2.0f)
						_substate++;
					
					if (_substate>=4) {
						SetState(STATES.STATE_INCOMING);
					}
				}
            break;
	}
}
		
/// <summary>
/// The text is uppercased and split on spaces, with empty entries dropped, so "cleared  to" becomes
/// ["CLEARED","TO"].
/// </summary>
private void smashparam(string str) {
	char[] delimiters = new char[] { ' '  };
	str = str.ToUpper();
	_params = str.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
}

/// <summary>
/// Each decimal digit is turned into a word separately, using character minus '0' as the index, and
/// every word is followed by a space. This only maps cleanly for non-negative numbers, whose
/// characters are all digits.
/// </summary>
private string SplitNumber(int number) {
	string digits = string.Empty+number;
	string res = string.Empty;
	for (int i = 0; i<digits.Length; i++) {
		res+=TowerSpeak.saynumbers[digits[i]-48]+" ";
	}
	return res;
}

/// <summary>
/// Characters up to and including space are ignored, so a null input fails, while an empty or
/// all-space string passes. "1 2" also passes.
/// </summary>
private bool isNumber(string txt) {
	if (txt==null) return false;
	for (int i = 0; i<txt.Length; i++) {
		if (txt[i]>' ') {
			if (txt[i]<'0' || txt[i]>'9') return false;
		}
	}
	return true;
}

private void SayOnGround() {
	string txt = _name+": ";
	string txt2 = string.Empty;
	
	// The call names Ground when ground control owns the plane, and Tower otherwise. The second
	// string is the uppercased spoken form.
	if (_owner==OWNER.OWNER_GROUND) {
		txt += gmd.airfield.callsign + " Ground, " + _name + " is on the ground.";
		txt2 = gmd.airfield.callsign.ToUpper() + " GROUND, " + _sayname + " IS ON THE GROUND.";		
	} else {
		txt += gmd.airfield.callsign + " Tower, " + _name + " is on the ground.";
		txt2 = gmd.airfield.callsign.ToUpper() + " TOWER, " + _sayname + " IS ON THE GROUND.";		
	}
	gmd.cmdwin.SendMsg(txt, CommandWin.MSG_TYPE.MSG_PILOT, txt2, this, true, false);
}

private void ReportHeading() {
	string txt = _name+": ";
	string txt2 = string.Empty;

	// Every report helper answers "on the ground" at altitude 0 or below, in place of the report
	// itself.
	if (_alt<=0.0f) {
		SayOnGround();
		return;
	}

	txt += "heading is " + (int)(_rot) + " degrees";
	txt2 += _sayname + ": HEADING IS " + SplitNumber((int)(_rot)) + " DEGREES";
	gmd.cmdwin.SendMsg(txt, CommandWin.MSG_TYPE.MSG_PILOT, txt2, this, true, false);
}
	
private void ReportPosition() {
	string txt = _name+": ";
	string txt2 = string.Empty;

	if (_alt<=0.0f) {
		SayOnGround();
		return;
	}

	// Adding 22.5° makes each 45° sector centred on its direction, so posdeg/45 picks an index
	// from 0 to 7. Example: 350° gives 12.5, which is index 0, and 30° gives 52.5, which is index
	// 1.
	float posdeg = TM.CalcDir(Vector3.zero, _pos) + 22.5f;
	if (posdeg>=360) posdeg -= 360;
	if (posdeg<0) posdeg += 360;

	int dist_nm = (int)(TM.dxy(_pos, Vector3.zero)/TM.milesToFeet(1.0f));

	txt += " " + dist_nm + " miles " + TowerSpeak.dirs[(int)(posdeg/45.0f)] + " from the airport";
	txt2 = _sayname + ": " + SplitNumber(dist_nm) + " MILES " + TowerSpeak.dirs2[(int)(posdeg/45.0f)] + " FROM THE AIRPORT.";
	gmd.cmdwin.SendMsg(txt, CommandWin.MSG_TYPE.MSG_PILOT, txt2, this, true, false);
}
	
private void ReportAirspeed() {
	string txt = _name+": ";
	string txt2 = string.Empty;

	if (_alt<=0.0f) {
		SayOnGround();
		return;
	}

	// The velocity length is scaled by a fixed factor and truncated, so a length of 200 reports
	// 118 knots.
	float lknots = _v.magnitude*0.5924838f;

	txt += " our speed is " + (int)lknots + " knots";
	txt2 = _sayname + " OUR SPEED IS " + SplitNumber((int)lknots) + " KNOTS";
	gmd.cmdwin.SendMsg(txt, CommandWin.MSG_TYPE.MSG_PILOT, txt2, this, true, false);
}
		
/// <summary>
/// Nothing happens if the named runway is already the target. An unknown name with no incoming
/// route also changes nothing. A null name that finds no runway clears the target and returns the
/// plane to incoming.
/// </summary>
private void SetRunwayForce(string rw_name) {
	if (_trgrunway!=null) {
		if (_trgrunway.name==rw_name) return;
	}
	
	Road lincoming = null;
	Road runway = null;
	bool succ = true;
	runway = gmd.airfield.GetRoad(rw_name);
	if (runway!=null)
		lincoming = gmd.airfield.GetIncomingFromRunway(runway);
	else succ = false;

	// The incoming route becomes the pattern runway, and a left-hand pattern is set. Within 2
	// miles of the runway start the plane goes straight to final; otherwise it flies the incoming
	// approach.
	if (succ && lincoming!=null) {
		_trgrunway = runway;
		_rightpattern = false;
		_patterntrgrunway = lincoming;
		SetTargetRot(TM.CalcDir(_pos, lincoming.points[0]), ROTATEDIR.RD_NONE);
		if (TM.dxy(_trgrunway.points[0], _pos)<TM.feetToPx(TM.milesToFeet(2.0f))) {
			SetState(STATES.STATE_FINALRUNWAY, lincoming);
		} else {
			SetState(STATES.STATE_INCOMING);
		}
	} else if (rw_name==null) {
		_trgrunway = null;
		SetState(STATES.STATE_INCOMING);
	} 
}
}
