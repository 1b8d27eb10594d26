/*
 * Moves an aircraft on the ground each update: it follows a taxi route, stops at hold-short
 * crossings and gates, parks at a terminal, turns an arrived flight into its outgoing leg, lines
 * up, and runs the takeoff roll. StateUpdateGround switches on _state, and its taxi states call
 * WalkOnTheRoute. WalkOnTheRoute moves _routepos along _route, raises _taxistop, _roadend or
 * _escape_needstop, and steers through TaxiToPoint. The two methods talk through shared fields
 * such as _route, _routepos, _roadend, _substate, _prevgate and _prev_holdshort. The sync argument
 * scales each step's speed, rotation and timer changes.
 */
using UnityEngine;
using System;


public partial class Airplane : MonoBehaviour {
	public enum ACTIONS {
		ACTION_NONE,
		ACTION_INCOMING,
		ACTION_OUTGOING,
		ACTION_TOUCHANDGO,
		ACTION_STOPANDGO,
		ACTION_LOWAPPORACH,
		ACTION_TERMINALSTART
	}
	
	public enum AFTERTAKEOFF_TRICKS {
		AT_NONE,
		AT_TURNLEFT,
		AT_TURNRIGHT,
		AT_HEADING,
		AT_PATTERNLEFT,
		AT_PATTERNRIGHT,
		AT_TURNLEFTHEADING,
		AT_TURNRIGHTHEADING
	}
	
	public enum EMERGENCY {
		NONE,
		NORADIO,
		MEDICAL,
		MECHANICAL,
		BIRDSTRIKE
	}
	
	public enum LANDING_TRICKS {
		LT_FLYOVER,
		LT_LAND,
		LT_LOWAPP,
		LT_TOUCHANDGO,
		LT_STOPANDGO
	}
	
	public enum LOCALTRAFFIC_PATTERN {
		LP_LEFT,
		LP_RIGHT
	}
	
	public enum OWNER {
		OWNER_TOWER,
		OWNER_GROUND,
		OWNER_BOTH
	}
	
	public enum PATTERN_ENTRY {
		PE_NONE,
		PE_A,
		PE_B,
		PE_C
	}
	
	public enum ROTATEDIR {
		RD_NONE,
		RD_LEFT,
		RD_RIGHT
	}
	
	/// <summary>
	/// StateUpdateGround handles only the WAITING, ESCAPE_RUNWAY, TO_TERMINAL, TO_RUNWAY and
	/// TAKEOFFUP states.
	/// </summary>
	public enum STATES {
		STATE_NONE,
		STATE_INCOMING,
		STATE_LAND,
		STATE_FLYOVER,
		STATE_PATTERN,
		STATE_FINALRUNWAY,
		STATE_FLYAWAY,
		STATE_WAITING,
		STATE_TO_TERMINAL,
		STATE_TO_RUNWAY,
		STATE_ESCAPE_RUNWAY,
		STATE_TAKEOFFUP
	}
	
	
	/// <summary>
	/// Each step first decides whether a crossing or gate ends the taxi. It then advances _routepos
	/// by distance thresholds and steers toward the current route point, in reverse when a
	/// turnaround applies. With no route, or once _roadend is set, it only brakes.
	/// </summary>
	void WalkOnTheRoute( float sync) {
		if (_route==null || _route.Count==0 || _roadend) {
			Brake(sync);
			return;
		}
		
		// Starts at a point 600000 ft out on every axis, so any real stop is nearer. It ends as
		// the nearer of the last hold-short contact and the last gate. Crossings and gates close
		// to it are then ignored, so the plane does not stop again where it just stopped.
		Vector3 nearstop = Vector3.one*TM.feetToPx(600000);
		if (_prev_holdshort!=null && TM.dxy(_pos, _prev_holdshort.contact)<TM.dxy(_pos, nearstop)) {
			nearstop = _prev_holdshort.contact;
		}
		
		if (_prevgate!=null && TM.dxy(_pos,_prevgate.pos)<TM.dxy(_pos,nearstop)) {
			nearstop = _prevgate.pos;
		}
		
		for (int i=0;i<_holdshort.Count;i++) {
			Road.Cross_t cross = _holdshort[i];
			
			bool isOk = true;
			float dist = TM.feetToPx(200);
			// The landing hold crossing triggers from 250 ft instead of 200, and its exclusion
			// radius around nearstop grows to match, at 250+10 ft.
			if (cross==_landhold) {
				dist = TM.feetToPx(250);
			}
			
			if (TM.dxy(cross.contact, nearstop) < dist+TM.feetToPx(10)) {
				isOk = false;
			}
			
			// No second stop on the road of the previous hold-short, and runway crossings never
			// stop the plane here.
			if (_prev_holdshort!=null && _prev_holdshort.thisroad.name.Equals(cross.thisroad.name) ) {
				isOk = false;
			}
			if (cross.thisroad.type == Road.ROAD_TYPE.RT_RUNWAY) {
				isOk = false;
			}
			
			// Example: 180 ft from a taxiway crossing that is not near nearstop, the plane stops
			// and remembers that crossing.
			if (isOk && TM.dxy(cross.contact, _pos)<dist) {
				_taxistop = true;
				_prev_holdshort = cross;
				
				LogW("Stop cross at: "+cross.thisroad.name+" X "+cross.cross.name);
			}
		}
		
		// Unit heading, flattened to the ground plane so it can be dotted with gate directions.
		Vector3 headvec = TM.CalcRotVec(_rot, 1f);
		headvec.z = 0;
		
		int cnt = gmd.airfield.gates.Count;
		for (int i=0;i<cnt;i++) {
			Road.Knots_t gate = gmd.airfield.gates[i];
			
			bool isOk = true;
			Vector3 togate = gate.pos-_pos;
			togate.z = 0;
			float dott = Vector3.Dot(togate, gate.gatedir);
			float dotp = Vector3.Dot(headvec, gate.gatedir);
			
			// The first matching rule rejects the gate. While hold-shorts are pending, a gate is
			// skipped when isRunwayInHoldshort is false for its roads, unless it is the takeoff
			// gate.
			if (!isRunwayInHoldshort(gate.gateroads) && _holdshort.Count>0 && gate!=_takeoffgate) { 
				isOk = false;
			} else if (TM.d2xy(ref _pos, ref gate.pos)>TM.feetToPx(TAXI_TURNSPEED)*TM.feetToPx(TAXI_TURNSPEED)) { 
				isOk = false;
			} else if (TM.dxy(nearstop, gate.pos)<TM.feetToPx(160) || gate==_takeoffgate && (_takeoff || _taxistoptakeoff)) { 
				isOk = false;
			} else if (dotp>0 && _state!=STATES.STATE_ESCAPE_RUNWAY || (dott<0 && _state==STATES.STATE_ESCAPE_RUNWAY)) { 
				isOk = false;
			} else {
				// The gate must sit on the route, between 80 points behind and 50 points ahead of
				// _routepos, clamped to the list. A route point matches when its squared distance
				// is below 2.
				int sidx = _routepos-80; 
				int eidx = _routepos+50; 
				
				if (sidx < 0) {
					sidx = 0;
				}
				if (eidx > _route.Count) {
					eidx = _route.Count;
				}
				
				bool gatefound = false;
				for (int j=sidx;j<eidx && !gatefound;j++) {
					float dist2 = TM.d2xy(_route[j], gate.pos);
					
					if (dist2<2) {
						gatefound = true;
					}
				}
				
				if (!gatefound) {
					isOk = false;
				}
			}
			
			if (isOk) {
				_prevgate = gmd.airfield.gates[i];
				
				Log("stop gate at: "+(_prevgate==null?"null":""+_prevgate.pos)+"   takeoffgate: "+(_takeoffgate==null?"null":""+_takeoffgate.pos));
				
				if (_action!=ACTIONS.ACTION_INCOMING && Tutorial.instance.isWorks()) {
					Tutorial.instance.AddTut("DEPARTURE CONTROL 3","When a plane reaches the designated runway it will stop. You need to issue a takeoff clearance by the CLEARED FOR TAKEOFF command.",Tutorial.FLAG_SHOW_AVAILABLE);
				}
				
				// When escaping a runway the stop is deferred. The _escape_needstop block below
				// fires it after the plane has passed the gate.
				if (_state==STATES.STATE_ESCAPE_RUNWAY) {
					_escape_needstop = true;
				} else {
					_taxistop = true;
				}
			}
		}
			
		if (_taxistop || _roadend) {
			Brake(sync);
			
			// A hold becomes a lineup wait when _waitnext_and_lineup is a valid index below the
			// runway's landcnt and there is no takeoff clearance. Resetting the index to -1 makes
			// this happen once.
			if (_trgrunway!=null && _waitnext_and_lineup>=0 && _waitnext_and_lineup<_trgrunway.landcnt && !_takeoff) {
				Log("Activate lineup from: "+_waitnext_and_lineup+"   runwaycnt: "+_trgrunway.landcnt);
				_taxistoptakeoff = true;
				_taxistop = false;
				_waitnext_and_lineup = -1;
			}
			
			return;
		}
		
		// Within the last five points, both targets are the current point, so the plane aims at
		// one spot instead of blending toward the next.
		Vector3 midp1 = _route[_routepos];
		Vector3 midp2 = _route[_routepos==_route.Count-1?_routepos:_routepos+1];
		
		if (_routepos>_route.Count-5) {
			midp2 = midp1;
		}
		
		float dist1 = TM.dxy(_pos, midp1);
		bool turnaround = false;
		
		// A route that starts at a terminal needs a pushback check. The plane backs up if the
		// point two behind is a terminal point; when already moving forward (_lv>0), the current
		// point is checked instead. Otherwise the current point is moved 100 ft back against the
		// route direction and marked as a reverse point with z=-1. Clearing _routestart makes this
		// run once. Index _routepos+2 must exist.
		if (_routestart!=null && _routestart.type==Road.ROAD_TYPE.RT_TERMINAL) {
			int cnt2 = _routestart.points.Count;
			int checkidx = _routepos;
			
			checkidx -= 2;
			if (_lv>0) { checkidx += 2; }
			if (checkidx<0) { checkidx = 0; }
			
			for (int i=0;i<cnt2 && !turnaround;i++) {
				if (_route[checkidx]==_routestart.points[i]) {
					turnaround = true;
				}
			}
			
			if (!turnaround) {
				Vector3 revpoint = _route[_routepos]-_route[_routepos+2];
				revpoint.Normalize();
				revpoint *= TM.feetToPx(100);
				revpoint += _route[_routepos];
				
				revpoint.z = -1;
				_route[_routepos] = revpoint;
				
				_routestart = null;
			}
		}
		
		// A negative z marks a reverse point. Outside TO_RUNWAY the plane backs toward it and
		// passes it within 40 ft.
		if (_route[_routepos].z<0 && _state!=STATES.STATE_TO_RUNWAY) {
			if (dist1<TM.feetToPx(40)) {
				_routepos++;
			}
			turnaround = true;
		}
		
		int maxturnpos = _route.Count-4;
		// Near the end of a terminal route, the last three points are rewritten to terminal points
		// from the target knot on, clamped to the last one. Example: with 5 terminal points and
		// knot 3, they become points 3, 4, 4.
		if (_state==STATES.STATE_TO_TERMINAL && _routepos>_route.Count-_terminal_targetknot-5) {
			int knot = _terminal_targetknot;
			if (knot >= _terminal.points.Count) {
				knot = _terminal.points.Count-1;
			}
			
			_route[_route.Count-3] = _terminal.points[knot];
			knot ++;
			if (knot >= _terminal.points.Count) {
				knot = _terminal.points.Count-1;
			}
			_route[_route.Count-2] = _terminal.points[knot];
			knot ++;
			if (knot >= _terminal.points.Count) {
				knot = _terminal.points.Count-1;
			}
			_route[_route.Count-1] = _terminal.points[knot];
			
			// The capture radius grows by 5 ft for each point left, added to DEFAULT_AIRCMD_LIMIT
			// feet.
			int acceptdist = DEFAULT_AIRCMD_LIMIT + (_route.Count-_routepos)*5;
			
			if (dist1<TM.feetToPx(acceptdist)) {
				_routepos++;
			}
		} else if (_state==STATES.STATE_TO_RUNWAY && _routepos>_route.Count-3) {
			if (_routepos>_route.Count-2) {
				float distline = TM.distVec3toSegment(_pos, _trgrunway.points[0], _trgrunway.points[_trgrunway.points.Count-1]);
				if (distline<TM.feetToPx(5)) {
					_routepos++;
				}
			} else if (_routepos>_route.Count-3 && dist1<TM.feetToPx(40)) {
				_routepos++;
			}
		} else if (turnaround || _state==STATES.STATE_TO_RUNWAY && _routepos>_route.Count-6) {
			if (dist1<TM.feetToPx(65) && _routepos<maxturnpos) {
				_routepos++;
			} else if (dist1<TM.feetToPx(40)) {
				_routepos++;
			}
		} else if (dist1<TM.feetToPx(110) && _routepos<maxturnpos) {
			_routepos++;
		} else if (dist1<TM.feetToPx(70)) {
			_routepos++;
		}
		

		if (_escape_needstop) {
			if (_state==STATES.STATE_ESCAPE_RUNWAY && _prevgate!=null) {
				Vector3 togate = _prevgate.pos-_pos;
				togate.z = 0;
				float dott = Vector3.Dot(togate, _prevgate.gatedir);
				// The deferred stop fires once the plane is more than half its length plus 5 ft
				// past the gate and the gate lies behind it. It also ends the road.
				if (TM.dxy(_prevgate.pos,_pos)>TM.feetToPx(5+_type._length/2) && dott<0) {
					_escape_needstop = false;
					_taxistop = true;
					_roadend = true;
				}
			}
		}
		
		if (_route.Count>0) {
			// The road ends when _routepos has run past the last index while within 5 of that
			// point. The clamp below keeps _route indexing valid and brakes while still more than
			// 1 away.
			if (dist1<5 && _routepos==_route.Count) {
				_roadend = true;
			}
			
			if (_routepos>=_route.Count) {
				_routepos--;
				if (dist1>1) { 
					Brake(sync); 
				}
			}
			
			// Reverse taxi flips the heading by 180 and turns _lv into -_lv/2, so TaxiToPoint's
			// forward logic drives backward. The inverse transform restores both afterward.
			// Example: _lv=0.4 becomes -0.2 during the call and 0.4 after it if TaxiToPoint leaves
			// it unchanged.
			if (turnaround) {
				_trailing = true;
				_rot += 180;
				_lv = -_lv/2;
				
				midp1 = _route[_routepos];
				TaxiToPoint(midp1, midp2, sync, _state==STATES.STATE_TO_RUNWAY && _routepos>_route.Count-2);
				
				_rot -= 180;
				_lv = -_lv*2;
			} else {
				// After reversing, negative speed decays by sync/16 each step until the heading is
				// within 0.1 of _trgrot. Alignment ends trailing and turns a pending pushback
				// request into a stop plus a "ready to taxi" call. The call goes to Ground or
				// Tower depending on the owner.
				if (_lv<0 && Mathf.Abs(TM.DeltaAngle(_rot, _trgrot))>0.1f) {
					_lv -= _lv*sync/16f;
				} else if (Mathf.Abs(TM.DeltaAngle(_rot, _trgrot))<=0.1f) {
					if (_requestingpush) {
						_requestingpush = false;
						_taxistop = true;
						string msg;
						string gmdmessage;
						
						if (_owner == Airplane.OWNER.OWNER_GROUND) {
							gmdmessage = " Ground, ";
						} else {
							gmdmessage = " Tower, ";
						}
						
						if (_timetable.generalaviation || _timetable.localtraffic) {
							msg = _name+": "+gmd.airfield.callsign + gmdmessage + _timetable.callsign + " ready to taxi.";
						} else {
							// Airline flights add the part of _name from the fourth character on
							// after the callsign.
							msg   = _name+": "+gmd.airfield.callsign + gmdmessage + _timetable.callsign + " " + _name.Substring(3) + " ready to taxi.";
						}
						// gmdmessage is reused as the spoken text, built with _sayname.
						gmdmessage = gmd.airfield.callsign + gmdmessage + _sayname + " ready to taxi.";
						
						gmd.cmdwin.SendMsg(msg, CommandWin.MSG_TYPE.MSG_PILOT, gmdmessage, this, false, false);
					}
					
					_trailing = false;
				}
				TaxiToPoint(midp1, midp2, sync, _state==STATES.STATE_TO_RUNWAY && _routepos>_route.Count-2);
			}
		}
	}
	
	/// <summary>
	/// Per-step ground state machine. Most states brake whenever they cannot move, so the plane
	/// never coasts while a state waits.
	/// </summary>
	void StateUpdateGround(float sync) {
		switch(_state) {
			case STATES.STATE_WAITING:
				if (_action!=ACTIONS.ACTION_INCOMING && Tutorial.instance.isWorks()) {
					if (gmd.cmdwin.cap==this) {
						Tutorial.instance.AddTut("SELECTION","The selected plane is highlighted in yellow on all displays and the callsign is typed in the Command Panel.",Tutorial.FLAG_SHOW_AVAILABLE);
						Tutorial.instance.AddTut("DEPARTURE CONTROL 2","Once you select a plane, just below the command window all available commands are shown. The available list of commands vary at different phases of the game. Select the TAXI TO RUNWAY command then the runway number and click SEND.",Tutorial.FLAG_SHOW_AVAILABLE);
					} else {
						Tutorial.instance.AddTut("DEPARTURE CONTROL 1",_name+" is waiting for departure. Select the plane by clicking on it on the ADIRS or the DEPARTURE STRIP.",Tutorial.FLAG_SHOW_AVAILABLE);
					}
				}
				Brake(sync);
				_waitpenalty_timer -= sync;
				// The timer counts down by sync. Each time it passes zero, 900 is added back and a
				// 50-point penalty is sent, so the penalty repeats every 900 units of waiting.
				if (_waitpenalty_timer<0) { 
					_waitpenalty_timer += 900f;
					
					if (Tutorial.instance.isWorks()) {
						Tutorial.instance.AddTut("PENALTY FOR DELAY","If you don't reply for 15 minutes you get a 50 points penalty.",Tutorial.FLAG_SHOW_AVAILABLE);
					}
					SendSystemMsg("Wait penalty {0}:  {1} pts ", -50); 
				}
				break;
			case STATES.STATE_ESCAPE_RUNWAY:
				// The escape route is walked only until two points before its end and only while
				// there is no secondary collision.
				if (!_secondarycoll && _route!=null && _routepos<_route.Count-2) {
					WalkOnTheRoute( sync);
				} else {
					Brake(sync);
				}
				
				// Navigation strobe and landing lights go off once the plane is at least a runway
				// width from the centerline.
				if (TM.distVec3toSegment(_pos, _trgrunway.points[0], _trgrunway.points[_trgrunway.points.Count-1])>=TM.feetToPx(_trgrunway.width)) {
					_navstrobeon = false;
					_landon = false;
				}
				// Past the halfway point and nearly stopped (|_lv|<0.05), the plane goes to the
				// terminal if _escapeterminal is set, otherwise to WAITING.
				if (_routepos>_route.Count/2) {
					if (Mathf.Abs(_lv)<0.05f) {
						if (Tutorial.instance.isWorks()) {
							Tutorial.instance.AddTut("APPROACH CONTROL 3",_name+" airplane is landed and you can send it to its parking by the TAXI TO TERMINAL command.",Tutorial.FLAG_SHOW_AVAILABLE);
						}
						if (_escapeterminal) {
							SetState(STATES.STATE_TO_TERMINAL);
							LogW("I try to go to terminal! "+name);
						} else {
							SetState(STATES.STATE_WAITING);
						}
						_escapeterminal = false;
						
					} else if (_roadend) {
						Brake(sync);
					}
				}
				break;
			case STATES.STATE_TO_TERMINAL:
				// On the first step the plane claims a gate, finds that gate's knot and plans the
				// route. If planning fails it falls back to WAITING.
				if (_need_roadcalculator) {
					_need_roadcalculator = false;
					IKGate gate = IKGateManager.instance.SetGatePlane(_terminal.name, this);
					int tknot = GetGateKnot(gate);
					_terminal_targetknot = tknot;
					
					if (!CalcRoute(_terminal, tknot)) {
						SetState(STATES.STATE_WAITING);
						break;
					}
				}
				
				if (_router!=null) {
					Brake(sync);
					
				} else if (!_taxistop && _route.Count>0 && !_secondarycoll) {
					WalkOnTheRoute( sync);
				} else {
					Brake(sync);
				}

				
				// The parking spot is the target knot moved back by a third of the aircraft's
				// length along the final terminal segment. This needs _terminal_targetknot >= 1.
				// Within 15 ft of that spot, the road ends.
				if (_router == null && !_roadend && _terminal!=null) {
					float length = TM.feetToPx(_type._length/3);
					Vector3 stoppos = _terminal.points[_terminal_targetknot];
					Vector3 prevpos = _terminal.points[_terminal_targetknot-1];
					float rot = TM.CalcDir(prevpos, stoppos);  
					
					Vector3 setback = Vector3.zero;
					
					setback = TM.CalcRotVec(rot, length);
					
					stoppos -= setback;
					
					if (TM.dxy(stoppos, _pos)<TM.feetToPx(15)) {
						_roadend = true;
					}
				}
				
				if (_roadend) {
					// Speed decays by Time.fixedDeltaTime here, not sync.
					_lv -= _lv/15*Time.fixedDeltaTime;
					
					_imatterminal = true;
					
					IKGateManager.instance.SetGatePlane(_terminal.name, this);
					// Once nearly stopped the plane is deactivated for 10 daytime units. If an
					// outgoing leg exists and departure is within 0.04 daytime, the same object
					// becomes that flight. Its timetable, names, flags, speed and route are reset
					// and it waits at the terminal.
					if (Mathf.Abs(_lv)<0.01f) {
						_active = false;
						_acttime = gmd.daytime+10f;
						
						IKGateManager.instance.SetGatePlane(_terminal.name, this);
						
						if (_timetable.outgoing!=null && _globalterminal!=null && gmd.daytime > _timetable.outgoing.daytime-0.04f ) {
							Log("start outgoing: "+_name);
							
							if (_showstrip!=null) {
								Destroy(_showstrip.gameObject);
								_showstrip = null;
							}
							
							_timetable = _timetable.outgoing;
							
							_landtrick = Airplane.LANDING_TRICKS.LT_FLYOVER;
							_name = _timetable.plane;
							_acttime = _timetable.daytime;
							if (NetworkGameManager.instance!=null) {
								_owner = Airplane.OWNER.OWNER_GROUND;
							}
							_action = Airplane.ACTIONS.ACTION_OUTGOING;
							_v = Vector3.zero;
							_lv = 0;
							
							_localtraffic = _timetable.localtraffic;
							_stopngo = _timetable.stopngo;
							_touchngo = _timetable.touchngo;
							_lowapp = _timetable.lowapp;
							
							_route.Clear();
							gameObject.name = _name;
							if (_timetable.generalaviation || _timetable.localtraffic) {
								_sayname = _timetable.saycallsign;
							} else {
								_sayname = _timetable.callsign;
								// Each digit in _name adds a spoken number word, indexed by the
								// character minus '0'. Example: "AB12" gives callsign + " " +
								// numbers[1] + " " + numbers[2].
								for (int nump=0;nump<_name.Length;nump++) {
									if (_name[nump]>='0' && _name[nump]<='9') {
										_sayname += " ";
										_sayname += TowerSpeak.numbers[_name[nump]-0x30];
									}
								}
							}
							_takeofftrick = AFTERTAKEOFF_TRICKS.AT_NONE;
							
							SetState(STATES.STATE_WAITING, _terminal);
							_trgrunway = null;
							_trgrunwayidx = 0;
							_imatterminal = true;
						}
						
					}
				}
				break;
			case STATES.STATE_TO_RUNWAY:
				
				if (_roadend) {
					Brake(sync);
				}
				
				if (_trgrunway==null) {
					SetState(STATES.STATE_WAITING);
					
					Log("TRACKROUTE: no trg runway");
					
					break;
				}
				
				// Substate 0 waits for a full stop, then builds the route once.
				if (_substate==0) {
					if (Mathf.Abs(_lv)>0) {
						Brake(sync);
						break;
					}
					if (_need_roadcalculator) {
						_need_roadcalculator = false;
						CalcRoute(_trgrunway, _trgrunwayidx);
					}
					
					// Trailing route points within TAXI_TURNSPEED ft of the centerline are
					// trimmed. The runway entry point is then added, plus a point 1000 px along
					// the direction to the runway point eight indices ahead, so the final leg
					// points down the runway. _trgrunwayidx+8 must be a valid index.
					while (_route.Count>0) {
						if (TM.distVec3toSegment(_route[_route.Count-1], _trgrunway.points[0], _trgrunway.points[_trgrunway.points.Count-1])<TM.feetToPx(TAXI_TURNSPEED)) {
							_route.RemoveAt(_route.Count-1);
						} else {
							break;
						}
					}
					
					if (_route.Count>0) { 
						Log("Add trash");
						Vector3 last = _trgrunway.points[_trgrunwayidx];
						Vector3 rwdir = _trgrunway.points[_trgrunwayidx+8] - last;
						rwdir.Normalize();
						
						_route.Add(last);
						_route.Add((last+rwdir*1000f));
						
						
						// Without pushback, _routepos becomes the last route point within 40 ft of
						// the plane.
						if (!_requestingpush) { /// airplane without pushback
							for (int i=0;i<_route.Count;i++) {
								if (TM.dxy(_route[i], _pos)<TM.feetToPx(40)) {
									_routepos = i;
								}
							}
						}
						_substate = 1;
						_followcloseidx = -1;
						_followfcloseidx = -1;
						_takeoffgate = null;
						
						// Searches the route backward (down to index 1) for a gate and keeps the
						// last one found.
						for (int i2=_route.Count-1;i2>0 && _takeoffgate==null;i2--) {
							_takeoffgate = searchGate(_route[i2]);
						}
					}
				}
				
				if (_substate==1) {
			  		// While more than five points short of the shared segment, the plane waits
			  		// behind the plane it follows. It lets go once that plane passes its own merge
			  		// index.
			  		if (_followfcloseidx>=0 && _followcompany!=null && _routepos<_followcloseidx-5) {
						if (_followcompany._routepos>_followfcloseidx) { 
							_followcompany = null;
						} else {
							Brake(sync);
						}
					} else if (_router!=null) {
						_followcloseidx = -1;
						_followfcloseidx = -1;
						Brake(sync);
					} else {
						if (_followcompany && _followcloseidx<0) {
							// Finds the first pair of consecutive matching points, ignoring the
							// last DEFAULT_AIRCMD_LIMIT points of each route. Setting i and j to
							// their limits ends both loops. The new route is this plane's prefix
							// plus the leader's remainder, and _route then refers to the
							// _followroute list itself. With no match, the plane goes to WAITING.
							if (_followcompany._route.Count>0 && _followcompany._router==null && _route.Count>0 && _followcloseidx<0 && _followfcloseidx<0) { // search common points
								int cnt1 = _route.Count;
								int cnt2 = _followcompany._route.Count;
								
								for (int i=0;i<cnt1-Airplane.DEFAULT_AIRCMD_LIMIT;i++) {
									for (int j=0;j<cnt2-Airplane.DEFAULT_AIRCMD_LIMIT;j++) {
										if (_route[i]==_followcompany._route[j] && _route[i+1]==_followcompany._route[j+1]) {
											_followcloseidx = i;
											_followfcloseidx = j; 
											i = cnt1;
											j = cnt2;
										}
									}
								}
								
								if (_followcloseidx<0) {
									SetState(STATES.STATE_WAITING);
									break;
								} else {
									_followroute.Clear();
									for (int i=0;i<_followcloseidx && i<_route.Count;i++) {
										_followroute.Add(_route[i]);
									}
									for (int i=_followfcloseidx;i<_followcompany._route.Count;i++) {
										_followroute.Add(_followcompany._route[i]);
									}
									
									_route = _followroute;
								}
							}
							
							Brake(sync);
							
						} else if (_route.Count>0 && !_secondarycoll) {
							WalkOnTheRoute( sync);
							
							if (_routepos>_route.Count-15) {
								_navstrobeon = true;
							}
							
						} else {
							Brake(sync);
						}
						
						
						if (!_trailing) {
							_taxion = true;
						}
						
						// At the last point the plane rotates toward the runway heading at 1/50 of
						// the angle left, capped at TAXI_TURNSPEED*sync/10 per step. The default
						// diff of 2 stops the road from ending before this alignment.
						float diff = 2;
						if (_routepos>_route.Count-2) {
							_trgrot = _trgrunway.runwayheading[0];
							float rotspeed = TM.DeltaAngle(_trgrot, _rot)/50;
							if (Mathf.Abs(rotspeed)>TAXI_TURNSPEED*sync/10f) {
								rotspeed = rotspeed/(Mathf.Abs(rotspeed))*TAXI_TURNSPEED*sync/10f;
							}
							
							_rot += rotspeed;
							
							diff = TM.DeltaAngle(_trgrot, _rot);
							Brake(sync/20f);
						}
						
						if (Mathf.Abs(diff)<0.025f) {
							if (_route.Count==0 || _routepos>_route.Count-3) {
								_roadend = true;
							}
						}
					}
				}
				
				if (_takeoff) {
					_landon = true;
				}
				
				if (_roadend) {
					Log("roadend!");
					Brake(sync);
					
					_substate = 0;
					_windtested = false;
					SetState(STATES.STATE_TAKEOFFUP, _trgrunway);
				}
				break;
			case STATES.STATE_TAKEOFFUP:
				// Without clearance, or while holding for lineup, the plane brakes and loses speed
				// faster. _windtested is reset so the wind check runs again after clearance.
				if (_taxistoptakeoff || !_takeoff) {
					Brake(sync);
	
					_lv -= _lv/2*sync/10;
					
					_windtested = false;
					
					break;
				} else {
					if (!_windtested) {
						_windtested = true;
						// When TestTakeoffWind returns false, this step ends before the roll.
						if (!TestTakeoffWind(_trgrunway)) {
							break;
						}
					}
				}
				
				float tdiff = TM.DeltaAngle(_trgrot, _rot);
				if (_substate==0) {
					Brake(sync);
				}
				// The roll starts once aligned within 0.025, and substate 1 latches it. Speed
				// grows by the type's takeoff acceleration until it reaches its low speed.
				if (Math.Abs(tdiff)<0.025f || _substate==1) {
					_substate = 1;
					if (_lv<_type.getLowSpeedppf()) {
						_lv += _type.getTakeoffAccelerationppf()*sync;
					}

					SetAirSpeed();
					
					_takeofftravel += _lv*sync;
					
					// Rotation starts at four fifths of the takeoff length. Example: 5000 ft gives
					// 4000 ft. Tilt moves toward -15, or -10 for prop and turboprop types.
					if (_takeofftravel >= TM.feetToPx(_type._takeofflen)/5*4) {
						float tilmax = 15;
						if (_type._class == Airptype.CLASSES.PROP || _type._class == Airptype.CLASSES.TURBOPROP) {
							tilmax = 10;
						}

						if (_tilt>-tilmax) {
							_tilt -= TM.TILTSPEED();
						} else {
							_tilt = -tilmax;
						}
					}

					// At the full takeoff length, takeoff stats are recorded. Local traffic then
					// enters the pattern on the configured side; other traffic flies away.
					if (_takeofftravel >= TM.feetToPx(_type._takeofflen)) {
						SendSystemMsg(MSG_TAKEOFF_SUCCESSFUL, DEFAULT_AIRCMD_LIMIT);
						Game.instance.stat_takeoff += DEFAULT_AIRCMD_LIMIT;
						if (TowerSteamManager.instance!=null) {
							TowerSteamManager.instance.m_StatsAndAchievements.SendStat(SteamStatsAndAchievements.Stats.TAKEOFFS, 1);
						} else {
							PlayerPrefs.SetInt("stat_takeoffs", PlayerPrefs.GetInt("stat_takeoffs", 0)+1);
							PlayerPrefs.Save();
						}
						
						if (_localtraffic) {
							_patterntrgrunway = _trgrunway;
			   				if (_localpattern == LOCALTRAFFIC_PATTERN.LP_LEFT) {
								_rightpattern = false;
							} else {
								_rightpattern = true;
							}
							
							SetState(Airplane.STATES.STATE_PATTERN);
						} else {
							SetState(STATES.STATE_FLYAWAY);
						}
					}
				}
				
				break;
		}
	}
}
