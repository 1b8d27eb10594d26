/*
 * Airborne behaviour of an airplane: a log line with a state prefix, speed caps, setup of an
 * arrival, per-state setup for the air states, route following, turning toward a target heading,
 * and climb or descent through tilt and altitude steps. InitIncoming picks an incoming road and
 * hands it to SetState. SetStateAir returns false when it has already finished the setup itself,
 * redirected the plane or marked it deleted. The turn and climb helpers are stepped once per fixed
 * frame and share _rot, _trgrot, _rotdir, _tilt and _alt, with headings kept in the range (0,360].
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class Airplane : MonoBehaviour {

//----------------------------------------------------------------------------------------------
// LOG ********************************************************
// ***********************************************************

	public void LogW(string str) {
		// The terminal and runway names appear only when those fields are set.
		string prefix=
			TM.FloatTimeToStrTime(gmd.daytime) + " " +
			"alt: "+(int)_alt + " " +
			"takeoff: "+_takeoff + "/"+_taxistoptakeoff + "/" + _waitnext_and_lineup +
			((_terminal!=null)?(" t: "+_terminal.name):"") + 
			((_trgrunway!=null)?(" r: "+_trgrunway.name):"");
		Debug.LogWarning ("!"+prefix+" * " + _name + " => "+ str);
	}
	//
	void SetAirSpeed() {
		// Below 1500 altitude the speed is capped at the low speed, otherwise at cruising speed.
		if (_alt<1500 && _lv>_type.getLowSpeedppf()) {
			_lv=_type.getLowSpeedppf();
		} else {
			if (_lv>_type.getCrusingSpeedppf()) {
				_lv=_type.getCrusingSpeedppf();
			}
		}
	}
	//
	void InitIncoming(string from, Road old) {
		_active		= false;
		_action		= Airplane.ACTIONS.ACTION_INCOMING;
		_target		= null;
		_trycontact	= false;
		_landtrick	= Airplane.LANDING_TRICKS.LT_FLYOVER;
		_owner		= Airplane.OWNER.OWNER_TOWER;

		// A reused road delays the next action by RELIST_OFFSETTIME; otherwise the route name must
		// yield an incoming line whose runway fits the landing length plus 10%.
		if (old!=null) {
			_from 		= old;
			_acttime	= gmd.daytime + Airplane.RELIST_OFFSETTIME;
		} else {
			_from		= gmd.airfield.GetIncoming (from, _type._landinglen * 1.1f);
		}
		// With no line, the runway lengths are logged for diagnosis, the plane is flagged deleted
		// and _acttime is set ten daytime units ahead.
		if (_from==null) {
			string rws="";
			for (int i=0; i<Game.instance.airfield.runways.Count; i++) {
				Road r=Game.instance.airfield.runways [i];
				rws	 += " " + r.name+"("+(int)(r.getLen())+")";
			}
			Log ("Airplane deleted, no usable incoming line found. from route: " + from + "landing len(+10%): " + (int)(_type._landinglen*1.1f) +"    rw length:"+rws);
			_deleted	= true;
			_active		= false;
			_acttime 	= gmd.daytime + 10.0f;
			return;
		}
		SetState (Airplane.STATES.STATE_INCOMING, _from );
	}
	//
	bool SetStateAir(Airplane.STATES newstate, Road target) {
		switch ( newstate ) {
		case Airplane.STATES.STATE_INCOMING:
			_patterntrgrunway = null;

			_patternextenddown = 0.0f;
			_patternextendup = 0.0f;
			// With no target, a plane without a runway becomes a flyover; otherwise its incoming
			// road is derived from the runway and followed from route point 1.
			if (target==null) {
				if (_trgrunway==null) {
					SetState(Airplane.STATES.STATE_FLYOVER);
					return false;
				}
				_target = gmd.airfield.GetIncomingFromRunway(_trgrunway);
				_routepos	= 1;
			} else {
				// With a target, the plane starts at the road's first point, flattened to z 0, and
				// takes its altitude from the first knot's z.
				_target		= target;
				_pos		= _target.points [0];
				_pos.z		= 0;
				_routepos	= 1;
				_alt		= _target.knots [0].pos.z;
				_trgrunway	= gmd.airfield.GetRunwayFromIncoming( target, _type._landinglen * 1.1f );
				if (_trgrunway==null) {
					Log ("Airplane deleted, no usable runway found for this target: " + target.name);
					_deleted=true;
					_acttime 	= gmd.daytime + 10.0f;
					return false;
				}
				// The start is then moved out on the extended centerline and pointed at the
				// runway's middle point.
				_pos = _trgrunway.getIncomingPos (TM.feetToPx( TM.milesToFeet (22))); // 22 miles along on extended centerline
				_rot = TM.CalcDir (_pos, _trgrunway.points[_trgrunway.points.Count / 2]);
			}
			_startalt			= _alt;
			_v					= Vector3.zero;
			_departure			= false;
			_trgrunwayidx		= 0;
			_substate			= 0;
			// The no-target path returns here, so its altitude is not rescaled below.
			if (target==null) {
				_state=newstate;
				return false;
			}
			// Altitude scales with the distance to the threshold: at 22 miles altscale is about
			// 2.23, so a start altitude of 3000 becomes about 6694.
			float altscale	= TM.dxy( ref _pos, ref _trgrunway.knots[0].pos) / TM.feetToPx(TM.milesToFeet(9.86f)); // 9.86 miles is aprox. 3000m per 3600
			_alt=_startalt*altscale;
			break;
		case Airplane.STATES.STATE_LAND:
			_patterntrgrunway		= null;
			_substate				= 0;
			_escapeterminal			= false;
			_slowdown				= 1;
			break;
		case Airplane.STATES.STATE_FLYAWAY:
			_patterntrgrunway	= null;
			// The current heading becomes the target only when arriving from a non-air state, so
			// an existing air turn is kept.
			if ((_state!=Airplane.STATES.STATE_PATTERN)&&
				(_state!=Airplane.STATES.STATE_FLYOVER)&&
				(_state!=Airplane.STATES.STATE_INCOMING)&&
				(_state!=Airplane.STATES.STATE_FLYAWAY)) {

				_trgrot					= _rot;
			}
			// The after-takeoff trick is applied once and then cleared: relative turns add or
			// subtract _takeofftrickrot, heading tricks use it as an absolute heading, and pattern
			// tricks choose a side and re-enter SetState.
			if (_takeofftrick!=Airplane.AFTERTAKEOFF_TRICKS.AT_NONE) {
				switch (_takeofftrick) {
				case Airplane.AFTERTAKEOFF_TRICKS.AT_TURNLEFT:
					SetTargetRot(_rot - _takeofftrickrot, Airplane.ROTATEDIR.RD_LEFT);
					break; 
				case Airplane.AFTERTAKEOFF_TRICKS.AT_TURNRIGHT:
					SetTargetRot(_rot + _takeofftrickrot, Airplane.ROTATEDIR.RD_RIGHT);
					break;
				case Airplane.AFTERTAKEOFF_TRICKS.AT_HEADING:
					SetTargetRot(_takeofftrickrot, Airplane.ROTATEDIR.RD_NONE);
					break;
				case Airplane.AFTERTAKEOFF_TRICKS.AT_PATTERNLEFT:
					_rightpattern=false;
					SetState(Airplane.STATES.STATE_PATTERN);
					break;
				case Airplane.AFTERTAKEOFF_TRICKS.AT_PATTERNRIGHT:
					_rightpattern=true;
					SetState(Airplane.STATES.STATE_PATTERN);
					break;
				case Airplane.AFTERTAKEOFF_TRICKS.AT_TURNLEFTHEADING:
					SetTargetRot(_takeofftrickrot, Airplane.ROTATEDIR.RD_LEFT);
					break;
				case Airplane.AFTERTAKEOFF_TRICKS.AT_TURNRIGHTHEADING:
					SetTargetRot(_takeofftrickrot, Airplane.ROTATEDIR.RD_RIGHT);
					break;

				}
				_takeofftrick=Airplane.AFTERTAKEOFF_TRICKS.AT_NONE;
			}
			break;
		case Airplane.STATES.STATE_FLYOVER:
			_trgrot					= _rot;
			break;
		case Airplane.STATES.STATE_PATTERN:
			_patternwaittime	= 0;
			_landtrick				= Airplane.LANDING_TRICKS.LT_FLYOVER;
			_trgrunwayidx			= 0;
			_substate				= 0;
			_target					= target;

			_trgrot					= _rot;

			_patternoverfly	= false;

			_patternextenddown		= 0;
			_patternextendup 		= 0;

			float cleardir;
			Road rw;
			// A pending pattern runway takes precedence over the current target runway.
			if ( _patterntrgrunway!=null ) {
				rw		= _patterntrgrunway;
			} else {
				rw		= _trgrunway;
			}
			// The runway's first heading is the reference direction, and its last point is the
			// contact point.
			cleardir		= rw.runwayheading [0];

			_patterncontact = rw.points [rw.points.Count - 1];

			float bearing;
			bearing =TM.CalcDir( _patterncontact, _pos);

			_patternentry 	= PATTERN_ENTRY.PE_NONE;

			if (_rightpattern) {
				// right pattern
				float diff;
				// Right pattern: a diff in (-70,0) gives entry B, [0,110) gives A, and anything
				// else gives C. The left pattern mirrors this, so -30 gives A, 50 gives B and 150
				// gives C.
				diff=TM.DeltaAngle( bearing, cleardir);
				if ((diff<0) && (diff>-70)) {
					_patternentry	= PATTERN_ENTRY.PE_B;
				} else if ((diff>=0) && (diff<110)) {
					_patternentry	= PATTERN_ENTRY.PE_A;
				} else  {
					_patternentry	= PATTERN_ENTRY.PE_C;
				}
			} else {
				// left pattern
				float diff;
				diff=TM.DeltaAngle( bearing, cleardir);
				if ((diff<0) && (diff>-110)) {
					_patternentry	= PATTERN_ENTRY.PE_A;
				} else if ((diff>=0) && (diff<70)) {
					_patternentry	= PATTERN_ENTRY.PE_B;
				} else  {
					_patternentry	= PATTERN_ENTRY.PE_C;
				}
			}

			if (_patternentry==PATTERN_ENTRY.PE_A)
				Log ("pattern entry: a");
			if (_patternentry==PATTERN_ENTRY.PE_B)
				Log ("pattern entry: b");
			if (_patternentry==PATTERN_ENTRY.PE_C)
				Log ("pattern entry: c");
			if (_patternentry==PATTERN_ENTRY.PE_NONE)
				Log ("pattern entry: error");

			// For entry A the turn direction is fixed to the pattern side.
			if (_patternentry==PATTERN_ENTRY.PE_A) {
				
				if (_rightpattern) {
					// right pattern
					_rotdir			= ROTATEDIR.RD_RIGHT;
				} else {
					// left pattern
					_rotdir			= ROTATEDIR.RD_LEFT;
				}
			}

			if (_patternentry==PATTERN_ENTRY.PE_C) {

				// For entry C there are two candidates, 5 miles abeam on the pattern side and 10
				// miles further along the runway heading from that point.
				Vector3 cpf1, cpf2;
				if (_rightpattern) {
					// right pattern
					Vector3 abeam = TM.CalcRotVec(cleardir+90,TM.milesToFeet(5));
					cpf1			= _patterncontact + abeam;
					cpf2			= _patterncontact + abeam + TM.CalcRotVec(cleardir,TM.milesToFeet(10));
				} else {
					// left pattern
					Vector3 abeam 	= TM.CalcRotVec(cleardir-90,TM.milesToFeet(5));
					cpf1			= _patterncontact + abeam;
					cpf2			= _patterncontact + abeam + TM.CalcRotVec(cleardir,TM.milesToFeet(10));
				}

				// The two checks run in sequence, so the contact point ends up as the nearest of
				// the three points.
				if (TM.d2xy( _patterncontact, _pos)>TM.d2xy( cpf1, _pos)) {
					_patterncontact=cpf1;
				}
				if (TM.d2xy( _patterncontact, _pos)>TM.d2xy( cpf2, _pos)) {
					_patterncontact=cpf2;
				}

			}

			// The chosen runway becomes the target only after the entry is worked out, so a
			// pending pattern runway replaces the old target here.
			_trgrunway		= rw;

			break;
		case Airplane.STATES.STATE_FINALRUNWAY:
			_patterntrgrunway		= null;
			_substate				= 0;
			break;
		}	

		return true;
	}
	//
	bool calcRot (ref List<Vector3> p) {

		// The route point is flattened to z 0 so that only the horizontal distance counts.
		Vector3 proute = p [_routepos];
		proute.z = 0;
		float dist = TM.dxy (_pos, proute);

		// Within five frames' travel the next point is taken. Past the last point the index stays
		// on the last one and true signals the end of the route.
		if (dist < _v.magnitude * 5) {

			_routepos++;
			if (p.Count <= _routepos) {
				_routepos--;
				return true;
			}
		}
		// The heading is aimed at the current route point, and false means the route is still
		// being followed.
		_rot = TM.CalcDir (_pos, p [_routepos]);
		return false;
	}
	//
	void SetTargetRot(float target, Airplane.ROTATEDIR dir) {
		_rotdir=dir;
		_trgrot = target;
		// Both headings are wrapped into (0,360]; for example, a left turn of 30 from 10 gives
		// -20, which becomes 340.
		while (_trgrot>360) {
			_trgrot-=360;
		}
		while (_rot>360) {
			_rot-=360;
		}
		while (_trgrot<=0) {
			_trgrot+=360;
		}
		while (_rot<=0) {
			_rot+=360;
		}
	}
	//
	void useTargetRot () {
		float delta = TM.DeltaAngle (_trgrot, _rot);
		// The 1.1 margin lets a remaining turn smaller than about one step snap to the target
		// instead of overshooting it.
		if (FMath.Abs (delta) > FMath.Abs (_type.getTurnSpeedrpf() * Time.fixedDeltaTime * 1.1f)) {
			// RD_NONE turns by the sign of delta, while RD_LEFT and RD_RIGHT always turn their
			// fixed way, even the long way round.
			switch (_rotdir) {
			case Airplane.ROTATEDIR.RD_NONE :
				if (delta<0) {
					_rot -= _type.getTurnSpeedrpf() * Time.fixedDeltaTime;
				} else {
					_rot += _type.getTurnSpeedrpf() * Time.fixedDeltaTime;
				}
				break;
			case Airplane.ROTATEDIR.RD_LEFT :
				_rot -= _type.getTurnSpeedrpf() * Time.fixedDeltaTime;
				break;
			case Airplane.ROTATEDIR.RD_RIGHT :
				_rot += _type.getTurnSpeedrpf() * Time.fixedDeltaTime;
				break;
			}
		} else {
			_rot = _trgrot;
		}
		while (_rot > 360) {
			_rot -= 360;
		}
		while (_rot <= 0) {
			_rot += 360;
		}
	}
	//
	float GetAltSpeed() {
		// The rate factor runs from 0.3 on the ground to 1.0 at 200 and above; at altitude 100 it
		// is 0.65.
		float inf = _alt / 200;
		if (inf > 1) { inf = 1; }
		return _type.getRateOfClimbfpf() * Time.fixedDeltaTime * ( inf * 0.7f + 0.3f );
	}
	//
	void goUpToFlyAlt () {
		// Climbing drives tilt toward -maxtilt.
		float maxtilt=15;
		if ((_type._class == Airptype.CLASSES.PROP) || (_type._class == Airptype.CLASSES.TURBOPROP)) {
			maxtilt=10;	// to avoid stall
		}

		bool up=false;
		// Departures and non-local flyaways that are not incoming climb to _optimalalt. Once
		// there, up stays false and the same step is subtracted, so altitude settles around it.
		if ( (_departure) || ((_state == Airplane.STATES.STATE_FLYAWAY)&&(!_localtraffic)&&(_action!=Airplane.ACTIONS.ACTION_INCOMING)) ) {
			if (_alt < _type._optimalalt) {

				if (_tilt > -maxtilt) {
					_tilt-=TM.TILTSPEED();
				} else {
					_tilt=-maxtilt;
				}

				up=true;
			}
		} else {
			// Above 3000 the tilt levels and the plane descends. Below that, non-local traffic
			// climbs, and local traffic climbs only below 1500.
			if ( _alt>3000 ) {

				if ( _tilt<-TM.TILTSPEED() ) {
					_tilt+=TM.TILTSPEED();
				} else if ( _tilt>TM.TILTSPEED() ) {
					_tilt-=TM.TILTSPEED();
				} else {
					_tilt=0;
				}

			} else if ( (_localtraffic && _alt<1500) || (!_localtraffic) ) {
				up=true;
				if ( _tilt>-maxtilt ) {
					_tilt-=TM.TILTSPEED();
				} else {
					_tilt=-maxtilt;
				}
			}
		}

		if (up) {
			_alt += GetAltSpeed();
		} else {
			_alt -= GetAltSpeed();
		}

	}
	//
	void goUpToPatternFlyAlt () {

		float maxtilt=15;
		if ((_type._class == Airptype.CLASSES.PROP) || (_type._class == Airptype.CLASSES.TURBOPROP)) {
			maxtilt=10;	// to avoid stall
		}

		bool up=false;
		// Same scheme for pattern flight: departures and flyaways climb to 8000, and the others
		// hold around 1500.
		if ( (_departure) || (_state == Airplane.STATES.STATE_FLYAWAY) ) {
			if (_alt < 8000f) {

				if (_tilt > -maxtilt) {
					_tilt-=TM.TILTSPEED();
				} else {
					_tilt=-maxtilt;
				}

				up=true;
			}
		} else {
			if ( _alt<1500f ) {

				if ( _tilt>-maxtilt ) {
					_tilt-=TM.TILTSPEED();
				} else {
					_tilt=-maxtilt;
				}

				up=true;
			} else {
				if ( _tilt<-TM.TILTSPEED() ) {
					_tilt+=TM.TILTSPEED();
				} else if ( _tilt>TM.TILTSPEED() ) {
					_tilt-=TM.TILTSPEED();
				} else {
					_tilt=0f;
				}
			}
		}

		if (up) {
			_alt += GetAltSpeed();
		} else {
			_alt -= GetAltSpeed();
		}

	}
	//
	void LandTiltSetup () {
		// The tilt goal is 3 above 500 and blends linearly to -5 at the ground; at 250 it is
		// (750-1250)/500 = -1. Below 50 it is -7.
		float mintilt=3;
		if ( _alt<500f ) {
			mintilt=(mintilt*_alt+(-5)*(500-_alt))/500f;
		}
		if ( _alt<50f ) {
			mintilt=-7;
		}
		// Tilt moves one step toward the goal each call and so swings by a step around it.
		if ( _tilt>mintilt ) {
			_tilt-=TM.TILTSPEED();
		} else {
			_tilt+=TM.TILTSPEED();
		}
	}
	//
	float getRunwayQdir(float heading) {


		// Sets _patternwaittime as a side effect of every call.
		_patternwaittime 	= TM.milesToFeet(5f);

		for (int i=0; i<_trgrunway.runwayheading.Length; i++ ) {
			// Headings match within 10 degrees across the wrap: a heading of 355 against a runway
			// heading of 3 gives 3-355+360 = 8, so 3 is returned. Without a match the heading is
			// returned unchanged.
			if (	( FMath.Abs( _trgrunway.runwayheading[i] - heading )<10 ) || 
					( FMath.Abs( _trgrunway.runwayheading[i] - heading + 360 )<10 ) ||
					( FMath.Abs( _trgrunway.runwayheading[i] - heading - 360 )<10 ) ) {
				return _trgrunway.runwayheading[i];
			}
		}
		return heading;
	}
}
