/*
 * Sets up and runs an airplane's ground phase: taxi speed and steering, the exit route after
 * landing, and conflict checks against the other active planes. SetStateGround does the entry work
 * for ground states; for STATE_ESCAPE_RUNWAY it builds _route, a list of points from a hold-short
 * contact along a taxiway. TaxiToPoint and Brake then steer and set speed along such routes frame
 * by frame. CollTest compares this plane with every other active plane for crashes, ground
 * proximity, trailing links and air separation, and calls detectRunwaySeparation for
 * runway-specific tests. The _nocoll and _nosepcoll flags, set on both planes, stop an ongoing
 * incident from being reported again until a call finds none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class Airplane : MonoBehaviour {

  // returns false if something error, do not call SetState anymore!
  // if return is false, plane returns to waiting!
  bool SetStateGround(STATES newstate, Road target)
  {
    switch (newstate)
    {
      case STATES.STATE_WAITING:
        // The wait penalty timer starts at 15 * 60 = 900.
        _waitpenalty_timer = 15 * 60.0f;
        break;

      case STATES.STATE_TO_TERMINAL:
        // The route is emptied and _routepos reset so the next route calculation fills it from
        // index 0.
        _need_roadcalculator = true;
        _lamptimer = 1 / 72f;
        _route.Clear();
        _routepos = 0;
        _taxistop = false;
        break;

      case STATES.STATE_TAKEOFFUP:
        _takeofftravel = 0;
        break;

      case STATES.STATE_TO_RUNWAY:

        // Leaving the gate unlocks the terminal so another plane can be assigned to it.
        if (_terminal != null)
        {
          _terminal.locked = false;
          _terminal = null;
        }

        if (_trgrunway == null)
          return false;

        // An index past the end of the runway is moved three points before the end: with 40 points
        // and index 45 it becomes 37.
        if (_trgrunway.points.Count < _trgrunwayidx)
        {
          Log("ERROR IN TO RUNWAY INIT, invalid runway pointsize: " + _trgrunway.name);
          _trgrunwayidx = _trgrunway.points.Count - 3;
        }

        // All route and taxi-stop state is reset so the runway route is recomputed from scratch.
        _need_roadcalculator = true;
        _route.Clear();
        _routepos = 0;
        _router = null;
        _taxistoptakeoff = false;
        _substate = 0;
        _taxistop = false;
        _imatterminal = false;
        break;

      // Entered after touchdown: records the landing, then looks for a taxiway exit ahead of the
      // plane and builds the route onto it.
      case STATES.STATE_ESCAPE_RUNWAY:
        _takeoff = false;

        SendSystemMsg(MSG_LANDING_SUCCESSFUL, DEFAULT_AIRCMD_LIMIT);
        Game.instance.stat_landing += DEFAULT_AIRCMD_LIMIT;

        // The landing count goes to the stats manager when one exists; otherwise it is kept in
        // PlayerPrefs and saved at once.
        if (TowerSteamManager.instance != null)
          TowerSteamManager.instance.m_StatsAndAchievements.SendStat(SteamStatsAndAchievements.Stats.LANDINGS, 1);
        else
        {
          PlayerPrefs.SetInt("stat_landings", PlayerPrefs.GetInt("stat_landings", 0) + 1);
          PlayerPrefs.Save();
        }

        target = _trgrunway;
        _route.Clear();
        // PV is the unit heading vector. The loop picks the nearest runway point lying ahead of
        // the plane (positive dot product with the heading). If none is ahead, rwpp stays -1, the
        // route stays empty and the plane is sent to waiting below.
        Vector3 PV = TM.CalcRotVec(_rot, 1f);
        float MINDIST = 100000000f;
        int rwpp = -1;
        int sz = target.points.Count;
        for (int a = 0; a < sz; a++)
        {
          Vector3 PV2 = target.points[a] - _pos;
          if (MINDIST > TM.dxy(_pos, target.points[a]) && Vector3.Dot(PV, PV2) > 0)
          {
            rwpp = a;
            MINDIST = TM.dxy(_pos, target.points[a]);
          }
        }
        if (rwpp >= 0)
        {
          if (rwpp < sz - 2)
            rwpp++;
          Road crs = null;
          int crps = -1;
          bool isfirst = false;
          MINDIST = 100000000f;
          _routepos = 0;
          // NRM is a normal to the runway centreline. NRM1 and NRM2 are points on either side of
          // the first knot, and CNTR is the spot the exit should lead toward: the terminal centre,
          // or a free terminal for local or general aviation traffic.
          Vector3 NRM = TM.CreateLineNormal(target.points[0], target.points[sz - 1]);
          Vector3 NRM1 = target.knots[0].pos - NRM;
          Vector3 NRM2 = target.knots[0].pos + NRM;
          Vector3 CNTR = gmd.airfield.terminalcenter;  // mit arrivall 

          if (_timetable.localtraffic || _timetable.generalaviation)
          {
            Road fr_term = gmd.airfield.GetFreeTerminal(this);
            if (fr_term != null)
              CNTR = fr_term.points[fr_term.points.Count - 5];
          }

          // For a right exit, NRM is flipped if needed so that it points to the side of the runway
          // nearest CNTR. For a left exit it is always negated; for any other direction it is
          // kept.
          if (_nearestexitdir == ROTATEDIR.RD_RIGHT)
          {
            if (TM.dxy(NRM1, CNTR) < TM.dxy(NRM2, CNTR))
              NRM = -NRM;
          }
          else if (_nearestexitdir == ROTATEDIR.RD_LEFT)
            NRM = -NRM;

          // With an assigned landing hold only that crossing is tested. Otherwise every non-runway
          // crossing of the runway is tested. Both keep the nearest taxiway contact that passes.
          Vector3 holdshort = Vector3.zero;
          if (_landhold != null)
          {
            Vector3 V1 = Vector3.zero;
            bool tofirst = false;
            Road.Cross_t cr = _landhold;
            bool go = false;
            Vector3 CRPV = cr.contact - _pos;
            CRPV.Normalize();
            int cridx = cr.crossidx;
            Vector3 lowsample = Vector3.zero;
            Vector3 highsample = Vector3.zero;
            // Points 8 before and after the crossing index show which way the crossing road runs
            // relative to NRM. A zero sample means that side is out of range. If both sides
            // qualify, the high side wins because it is checked second.
            if (cridx - 8 > 0)
              lowsample = cr.cross.points[cridx - 8];
            if (cridx + 8 < cr.cross.points.Count)
              highsample = cr.cross.points[cridx + 8];

            if (lowsample != Vector3.zero && Vector3.Dot(lowsample - cr.contact, NRM) > 0)
            {
              V1 = cr.cross.points[cridx - 5] - cr.contact;
              go = true;
              tofirst = true;
            }
            if (highsample != Vector3.zero && Vector3.Dot(highsample - cr.contact, NRM) > 0)
            {
              V1 = cr.cross.points[cridx + 5] - cr.contact;
              go = true;
              tofirst = false;
            }

            if (V1 != Vector3.zero)
            {
              V1.Normalize();
              // V1 points 5 points along the chosen branch. Its direction is turned into degrees
              // and compared with the current heading, so only branches needing less than a 98
              // degree turn are accepted.
              float angle = TM.DeltaAngle(Mathf.Atan2(V1.x, -V1.y) * 180 / 3.14f, _rot);

              // Accepted only for a taxiway whose contact lies ahead of the plane, within the turn
              // limit, and nearer than the best found so far.
              if (go && cr.cross.type == Road.ROAD_TYPE.RT_TAXIWAY && Vector3.Dot(PV, CRPV) > 0.0f && FMath.Abs(angle) < 98 && TM.dxy(_pos, cr.contact) < MINDIST)
              {
                holdshort = cr.contact;
                MINDIST = TM.dxy(_pos, cr.contact);
                crs = cr.cross;
                crps = cr.crossidx;
                isfirst = tofirst;
              }
            }
          }
          else
          {
            for (int a = 0; a < target.crosses.Count; a++)
            {
              Vector3 V1 = Vector3.zero;
              bool tofirst = false;
              Road.Cross_t cr = target.crosses[a];
              if (cr.cross.type != Road.ROAD_TYPE.RT_RUNWAY)
              {
                bool go = false;
                Vector3 CRPV = cr.contact - _pos;
                CRPV.Normalize();
                int cridx = cr.crossidx;
                Vector3 lowsample = Vector3.zero;
                Vector3 highsample = Vector3.zero;
                if (cridx - 8 > 0)
                  lowsample = cr.cross.points[cridx - 8];
                if (cridx + 8 < cr.cross.points.Count)
                  highsample = cr.cross.points[cridx + 8];

                if (lowsample != Vector3.zero && Vector3.Dot(lowsample - cr.contact, NRM) > 0)
                {
                  V1 = cr.cross.points[cridx - 5] - cr.contact;
                  go = true;
                  tofirst = true;
                }
                if (highsample != Vector3.zero && Vector3.Dot(highsample - cr.contact, NRM) > 0)
                {
                  V1 = cr.cross.points[cridx + 5] - cr.contact;
                  go = true;
                  tofirst = false;
                }

                if (V1 != Vector3.zero)
                {
                  V1.Normalize();
                  float angle = TM.DeltaAngle(Mathf.Atan2(V1.x, -V1.y) * 180 / 3.14f, _rot);

                  if (go && cr.cross.type == Road.ROAD_TYPE.RT_TAXIWAY && Vector3.Dot(PV, CRPV) > 0.0f && FMath.Abs(angle) < 98 && TM.dxy(_pos, cr.contact) < MINDIST)
                  {
                    holdshort = cr.contact;
                    MINDIST = TM.dxy(_pos, cr.contact);
                    crs = cr.cross;
                    crps = cr.crossidx;
                    isfirst = tofirst;
                  }
                }
              }
            }
          }

          // Fallback when no crossing leads toward NRM's side: the same search, but the branch
          // direction is tested against the heading PV. Any forward-leading taxiway branch can
          // then qualify.
          MINDIST = 100000000f;
          if (crs == null)
          {
            for (int a = 0; a < target.crosses.Count; a++)
            {
              Vector3 V1 = Vector3.zero;
              bool tofirst = false;
              Road.Cross_t cr = target.crosses[a];
              if (cr.cross.type != Road.ROAD_TYPE.RT_RUNWAY)
              {
                Vector3 CRPV = cr.contact - _pos;
                bool go = false;
                CRPV.Normalize();
                int cridx = cr.crossidx;
                Vector3 lowsample = Vector3.zero;
                Vector3 highsample = Vector3.zero;
                if (cridx - 8 > 0)
                  lowsample = cr.cross.points[cridx - 8];
                if (cridx + 8 < cr.cross.points.Count)
                  highsample = cr.cross.points[cridx + 8];

                if (lowsample != Vector3.zero && Vector3.Dot(lowsample - cr.contact, PV) > 0)
                {
                  V1 = cr.cross.points[cridx - 5] - cr.contact;
                  go = true;
                  tofirst = true;
                }
                if (highsample != Vector3.zero && Vector3.Dot(highsample - cr.contact, PV) > 0)
                {
                  V1 = cr.cross.points[cridx + 5] - cr.contact;
                  go = true;
                  tofirst = false;
                }

                if (V1 != Vector3.zero)
                {
                  V1.Normalize();
                  float angle = TM.DeltaAngle(Mathf.Atan2(V1.x, -V1.y) * 180 / 3.14f, _rot);

                  if (go && cr.cross.type == Road.ROAD_TYPE.RT_TAXIWAY && Vector3.Dot(PV, CRPV) > 0.0f && FMath.Abs(angle) < 98 && TM.dxy(_pos, cr.contact) < MINDIST)
                  {
                    holdshort = cr.contact;
                    MINDIST = TM.dxy(_pos, cr.contact);
                    crs = cr.cross;
                    crps = cr.crossidx;
                    isfirst = tofirst;
                  }
                }
              }
            }
          }

          // The route starts at the hold-short contact, then walks the crossing road one point at
          // a time toward its first or last point. The walk stops at that end or once the summed
          // pdist reaches 500. For example, from crossidx 10 toward the first point it adds points
          // 9 down to 0.
          if (crs != null)
          {
            Log("escape cross: " + crs.name);
            _route.Add(holdshort);
            int endidx = 0;
            if (isfirst)
            {
              endidx = 0;
            }
            else
            {
              endidx = crs.points.Count - 1;
            }
            float walked = 0;
            while (crps != endidx && walked < 500)
            {
              if (crps > endidx)
                crps--;
              if (crps < endidx)
                crps++;
              _route.Add(crs.points[crps]);
              walked += crs.pdist[crps];
            }
            _routestart = null;
          }
          else
            _route.Clear();
          _roadend = false;
        }
        // No exit found: a map error is reported and the plane is switched to waiting from inside
        // this call.
        if (_route.Count == 0)
        {
          SendSystemMsg("MAP ERROR, no escape {0}: {1} pts ", -100);
          SetState(STATES.STATE_WAITING);
        }
        break;
    }
    return true;
  }

  /// <summary>
  /// Each call takes away sync/2 of the current speed: at sync 1, a speed of 4 drops to 2. Any
  /// speed of 0.5 or less, including a negative reversing speed, is set straight to 0.
  /// </summary>
  void Brake(float sync)
  {
    if (_lv > 0.5f)
    {
      _lv -= _lv * sync / 2f;
    }
    else
      _lv = 0;
  }

  /// <summary>
  /// Sets _trgrot and adjusts _lv and _rot toward route points. With torunway the target heading
  /// points straight at p. Otherwise the heading offsets to p and p2 are averaged, each weighted by
  /// its own distance, so the farther point counts more. For example, 10 degrees at distance 1 and
  /// 30 degrees at distance 3 give (10 + 90) / 4 = 25.
  /// </summary>
  void TaxiToPoint(Vector3 p, Vector3 p2, float sync, bool torunway)
  {
    float ma = 1f;

    float rotdelta = 0;
    if (torunway)
    {
      _trgrot = TM.CalcDir(_pos, p);
      rotdelta = TM.DeltaAngle(_trgrot, _rot);
    }
    else
    {
      float dst1 = TM.dxy(p, _pos);
      float dst2 = TM.dxy(p2, _pos);
      float rot1 = TM.CalcDir(_pos, p);
      float rot2 = TM.CalcDir(_pos, p2);

      rot1 = TM.DeltaAngle(rot1, _rot);
      rot2 = TM.DeltaAngle(rot2, _rot);

      rotdelta = (rot1 * dst1 + rot2 * dst2) / (dst1 + dst2);
    }
    _trgrot = _rot + rotdelta;

    // While leaving the runway, ma grows on straight stretches: the turn toward the point 15
    // ahead, divided by 5 and floored at 1, gives ma = 2.5 / sco. A 5 degree turn gives 2.5, and
    // 25 degrees gives 0.5, raised to 1. Within 400 ft of the landing hold, ma is 1.
    if (_state == STATES.STATE_ESCAPE_RUNWAY && _route != null && _route.Count > 0)
    {
      int loc = _routepos + 15;
      if (loc >= _route.Count)
        loc = _route.Count - 1;
      float sco = FMath.Abs(TM.DeltaAngle(TM.CalcDir(_pos, _route[loc]), _rot)) / 5;
      if (sco < 1)
        sco = 1f;
      ma = 2.5f / sco;

      if (_landhold != null && TM.dxy(_pos, _landhold.contact) < TM.feetToPx(400))
        ma = 1;

      if (ma < 1f)
        ma = 1f;
    }

    // Near the end of a terminal route (under 25 points left), or while reversing toward the
    // runway, the speed factor drops to 0.8. ttl adds 5 to the turn rate below in the same cases.
    bool cntroute = (_state == STATES.STATE_TO_TERMINAL && _route != null && _route.Count - _routepos < 25) || (_state == STATES.STATE_TO_RUNWAY && _lv < 0);

    if (cntroute)
    {
      ma = 0.8f;
    }

    int ttl = 0;
    if (cntroute) ttl = 5;

    // Speed is cut by the square of the turn still needed: 30 degrees gives 900 / 1800, so half
    // speed. From about 40 degrees up, the factor is held at the 0.1 floor.
    ma -= ma * FMath.Abs(rotdelta) * FMath.Abs(rotdelta) / 1800.0f;
    if (ma < 0.1f)
      ma = 0.1f;

    // Speed moves toward taxi speed times ma: Brake when above it, a twelfth of the taxi
    // acceleration per sync when below it.
    if (_lv > _type.getTaxiSpeedppf() * ma)
    {
      Brake(sync);
    }
    else
    if (_lv < _type.getTaxiSpeedppf() * ma)
    {
      _lv += _type.getTaxiAccelerationppf() / 12f * sync;
    }

    // While reversing, the turn step grows with speed. Once the remaining turn is smaller than one
    // TAXI_TURNSPEED step, the heading is set exactly to the target.
    if (_lv < 0)
    {
      if (rotdelta > TAXI_TURNSPEED * sync)
        _rot += TAXI_TURNSPEED * sync / 75f * (FMath.Abs(_lv) + 3);
      else if (rotdelta < -TAXI_TURNSPEED * sync)
        _rot -= TAXI_TURNSPEED * sync / 75f * (FMath.Abs(_lv) + 3);
      else
        _rot = _trgrot;
    }
    else if (!torunway)
    {

      float c = Mathf.Abs(rotdelta) / 50f;
      if (c > 1)
        c = 1;

      if (rotdelta > TAXI_TURNSPEED * sync)
        _rot += TAXI_TURNSPEED * sync / 100f * (FMath.Abs(_lv) + 2 + ttl) * c;
      else if (rotdelta < -TAXI_TURNSPEED * sync)
        _rot -= TAXI_TURNSPEED * sync / 100f * (FMath.Abs(_lv) + 2 + ttl) * c;
      else
        _rot = _trgrot;
    }
  }

  /// <summary>
  /// Only planes that are active, not departing and set to make contact are tested. The first loop
  /// covers crashes, ground proximity and taxi following. The second covers air and close-in
  /// separation. The runway tests come last.
  /// </summary>
  void CollTest()
  {
    if (!_trycontact || _departure || !_active)
      return;
    bool collisiondetected = false;

    int count = gmd.active_airplanes.Count;

    // The followed plane is dropped once it is deleted or farther than half of 262 ft plus both
    // plane lengths.
    if (_secondarycoll)
    {
      if (_secondarycoll._deleted)
        _secondarycoll = null;
      else
      if (TM.dxy(_secondarycoll._pos, _pos) > TM.feetToPx(262 + _secondarycoll._type._length + _type._length) / 2.0f)
        _secondarycoll = null;
    }

    // collision detection
    for (int a = 0; a < count; a++)
    {
      Airplane ap = gmd.active_airplanes[a];
      if (ap != this)
        if (FMath.Abs(ap._alt - _alt) < 995f)
        {

          // Both planes' z is zeroed before distances are measured; this writes to the other plane
          // as well.
          ap._pos.z = _pos.z = 0;

          // Airborne crash: both at 90 or higher, under 100 apart in altitude, and closer than the
          // combined length / 2.5.
          if (!collisiondetected)
            if (_alt >= 90 && ap._alt >= 90)
              if (FMath.Abs(ap._alt - _alt) < 100)
                if (TM.dxy(ap._pos, _pos) < TM.feetToPx(ap._type._length + _type._length) / 2.5f)
                {
                  collisiondetected = true;
                  if (!_nocoll)
                  {
                    SendSystemMsg(MSG_CRASH, -1000, ap._name);
                    ap._nocoll = true;
                    _nocoll = true;
                  }
                }

          // Low-level crash near the runway: applies only if either plane is landing or in its
          // takeoff roll.
          if (!collisiondetected)
            if (_alt < 100 && FMath.Abs(ap._alt - _alt) < 70)
              if (ap._state == STATES.STATE_LAND ||
                  ap._state == STATES.STATE_TAKEOFFUP ||
                  _state == STATES.STATE_LAND ||
                  _state == STATES.STATE_TAKEOFFUP)
                if (TM.dxy(ap._pos, _pos) < TM.feetToPx(ap._type._length + _type._length) / 2.5f)
                {
                  collisiondetected = true;
                  if (!_nocoll)
                  {
                    SendSystemMsg(MSG_CRASH, -1000, ap._name);
                    ap._nocoll = true;
                    _nocoll = true;
                  }
                }

          bool aptmin = ap._imatterminal;
          bool apstateright = ap._state != STATES.STATE_LAND &&
                      ap._state != STATES.STATE_TAKEOFFUP &&
                      ap._state != STATES.STATE_FLYAWAY &&
                      ap._state != STATES.STATE_FLYOVER;
          // Ground tests apply only while this plane is exactly at altitude 0 and the other is
          // within 70 of it.
          bool using_low_alt = FMath.Abs(ap._alt - _alt) < 70f && _alt == 0f;

          // Ground proximity within a third of the combined length is penalised. It is excused if
          // the other plane is at its terminal, or if this plane is stopped within 30 ft of the
          // end of its locked terminal.
          if (!collisiondetected)
            if (using_low_alt)
              if (TM.dxy(ap._pos, _pos) < TM.feetToPx((ap._type._length + _type._length) / 3f))
              {
                bool penalise = true;
                if (aptmin) penalise = false;
                if (!object.Equals(_terminal, null))
                  if (_terminal.locked)
                    if (_lv == 0)
                      if (TM.dxy(_pos, _terminal.points[_terminal.points.Count - 1]) < TM.feetToPx(30f))
                        penalise = false;

                if (penalise)
                {
                  collisiondetected = true;
                  if (!_nocoll)
                  {
                    SendSystemMsg(MSG_GROUND_CLOSE, -500, ap._name);
                    ap._nocoll = true;
                    _nocoll = true;
                  }
                }
              }
          // Sets up following on the ground: _secondarycoll names the plane this one must wait
          // behind. The other plane must not be at a terminal, must be in a ground-type state, and
          // must not already be following this one.
          if (!collisiondetected)
            if (using_low_alt && !aptmin && apstateright)
              if (ap._secondarycoll != this)
              {

                float dst = TM.dxy(ap._pos, _pos);

                float rad1 = TM.feetToPx(ap._type._length + _type._length) / 2 + TM.feetToPx(60);

                float rad3 = TM.feetToPx(240f) / 2;

                bool isstraight = rad1 + TM.feetToPx(120f) > dst;
                bool assumecrit = false;
                Vector3 assumepos = Vector3.zero;
                // A plane trailing out of a terminal road uses that road's first point as the
                // reference. assumecrit2 is true when the other plane is within rad1 + 500 ft of
                // it.
                if (_trailing && _routestart != null)
                  if (_routestart.type == Road.ROAD_TYPE.RT_TERMINAL)
                  {

                    assumecrit = true;
                    assumepos = _routestart.points[0];
                  }
                bool assumecrit2 = false;
                if (assumecrit)
                {
                  assumecrit2 = rad1 + TM.feetToPx(500f) > TM.dxy(ap._pos, assumepos);
                }

                bool aptterm = _imatterminal;
                bool aptterm2 = ap._imatterminal;

                // TRAIL COLLISION TEST
                if (_trailing && assumecrit && ap._trailing && rad1 + rad3 * 1.5f > TM.dxy(ap._pos, assumepos))
                {

                  // Both planes are trailing near the same terminal start. The one that has
                  // covered less of its route, as a fraction, follows the other. For example,
                  // 10/100 against 30/60 means this plane (0.1 < 0.5) links to ap, provided ap is
                  // not already following someone.
                  float pos1 = (float)_routepos / _route.Count;
                  float pos2 = (float)ap._routepos / ap._route.Count;

                  if (pos1 < pos2)
                  {
                    if (object.Equals(ap._secondarycoll, null))
                      _secondarycoll = ap;
                  }
                  else
                  {
                    if (object.Equals(_secondarycoll, null))
                      ap._secondarycoll = this;
                  }
                }
                // DOUBLE TRAIL
                else if (_trailing && assumecrit2 && !ap._taxistop && object.Equals(ap._secondarycoll, null) && FMath.Abs(TM.DeltaAngle(TM.CalcDir(ap._pos, _pos), _rot)) < TAXI_TURNSPEED)
                {
                  _secondarycoll = ap;
                }
                else if (aptterm && assumecrit2 && FMath.Abs(TM.DeltaAngle(TM.CalcDir(ap._pos, _pos), _rot)) < TAXI_TURNSPEED)
                {
                  _secondarycoll = ap;
                }
                else if (aptterm2 && assumecrit2 && FMath.Abs(TM.DeltaAngle(TM.CalcDir(_pos, ap._pos), ap._rot)) < TAXI_TURNSPEED)
                {
                  ap._secondarycoll = this;
                }
                else
                {
                  // default secondary collision test
                  if (LogSecCollision && TM.dxy(_pos, ap._pos) < TM.feetToPx(250f))
                    LogW("Test: " + _name + "  VS " + ap._name);

                  // Default test: the next 30 route points are scanned for one within
                  // TAXI_TURNSPEED ft of the other plane, and only while the planes are within
                  // rad1 + 120 ft. prev_secondary_road_close holds the nearest offset found and is
                  // reset to 99 while nothing is followed. A link is made only for a hit closer
                  // along the route than the previous one.
                  int start = _routepos;
                  int end = _routepos + 30;
                  if (start > _route.Count)
                    start = _route.Count;
                  if (end > _route.Count)
                    end = _route.Count;

                  bool turnoff = false;

                  if (object.Equals(_secondarycoll, null))
                    prev_secondary_road_close = 99;

                  for (int a2 = start; a2 < end; a2++)
                    if (TM.dxy(_route[a2], ap._pos) < TM.feetToPx(TAXI_TURNSPEED) && isstraight)
                      if (prev_secondary_road_close > (a2 - start))
                      {
                        turnoff = true;
                        prev_secondary_road_close = a2 - start;
                        if (LogSecCollision)
                          LogW("SecCollDetected: " + _name + "  linked to " + ap._name + "   psrc: " + prev_secondary_road_close);
                      }

                  if (turnoff)
                  {
                    _secondarycoll = ap;
                  }

                }
              }


        }
    }
    // While a crash or ground conflict is flagged, the plane is held at zero speed. The flag is
    // cleared only by a call that detects nothing.
    if (_nocoll)
      _lv = 0f;
    if (!collisiondetected)
      _nocoll = false;

    collisiondetected = false;

    {
      // Air separation limits: a 2.9 mile horizontal radius, 2.8 miles within 11 miles of the
      // origin, and 950 vertically. While a violation is already flagged, both limits grow by 10%,
      // so a pair must open up further before the flag clears.
      float runwayradius = 1400;
      bool nextcollosionfound = false;
      if (gmd.airfield._lampon)
        runwayradius = 2400f;
      float vert2 = 950f;
      float distfromc = _pos.magnitude;
      float hori1 = TM.feetToPx(TM.milesToFeet(2.9f));
      if (distfromc < TM.feetToPx(TM.milesToFeet(11f)))
        hori1 = TM.feetToPx(TM.milesToFeet(2.8f));

      if (_nosepcoll)
      {
        vert2 *= 1.1f;
        hori1 *= 1.1f;
      }

      // PV and PV22 are points five times the radius ahead of each plane. They form the projected
      // path segments used in the crossing test.
      Vector3 PV = TM.CalcRotVec(_rot, hori1 * 5);
      PV += _pos;

      Vector3 PV22;
      for (int a = 0; a < count; a++)
      {
        Airplane ap = gmd.active_airplanes[a];
        if (!ap._departure && ap != this)
          if (FMath.Abs(ap._alt - _alt) < 995f)
          {

            if (!collisiondetected)
            {
              bool nsepprc = true;
              PV22 = TM.CalcRotVec(ap._rot, hori1 * 5);
              PV22 += ap._pos;
              bool phase_taxicheck = false;

              // The radius is narrowed for this pair only.
              float hori2 = hori1;
              // With close parallel approaches allowed, headings within 95 degrees shrink the
              // radius to 200 ft. Otherwise, within 5 miles of the origin it becomes 0.9 miles.
              if (GUICreator.instance.allow_close_pararell && FMath.Abs(TM.DeltaAngle(ap._rot, _rot)) < 95f)
              {
                hori2 = TM.feetToPx(200f);
              }
              else if (distfromc < TM.feetToPx(TM.milesToFeet(5f)))
                hori2 = TM.feetToPx(TM.milesToFeet(0.9f));

              if (FMath.Abs(TM.DeltaAngle(ap._trgrot, _trgrot)) > 12 &&
                  FMath.Abs(TM.DeltaAngle(ap._trgrot, _trgrot)) < 100f)
                phase_taxicheck = true;

              if (_state == STATES.STATE_TAKEOFFUP || ap._state == STATES.STATE_TAKEOFFUP)
                phase_taxicheck = true;

              if (_state == STATES.STATE_INCOMING || _state == STATES.STATE_FLYOVER || _state == STATES.STATE_LAND)
                if (FMath.Abs(TM.DeltaAngle(ap._rot, _rot)) <= 8)
                  phase_taxicheck = true;

              // Inside 11 miles, a pair whose projected paths do not cross, whose headings are
              // within 90 degrees, and which meets one of the phase conditions above is exempt
              // from air separation.
              if (!TM.SegmentIntersect(_pos, PV, ap._pos, PV22) && distfromc < TM.feetToPx(TM.milesToFeet(11f)))
                if (FMath.Abs(TM.DeltaAngle(ap._rot, _rot)) <= 90)
                  if (phase_taxicheck)
                    nsepprc = false;

              // A separation loss needs all of these: within the vertical limit, within hori2, and
              // both planes at 100 or above.
              if (FMath.Abs(ap._alt - _alt) > vert2)
                nsepprc = false;
              else
              if (TM.dxy(ap._pos, _pos) > hori2)
                nsepprc = false;
              else
              if (ap._alt < 100 || _alt < 100)
                nsepprc = false;
              else
              if (nsepprc)
              {
                // The first report of a pair adds a tutorial note when the tutorial is running,
                // then sends the penalty message. Both planes are flagged.
                nextcollosionfound = true;
                collisiondetected = true;
                if (!_nosepcoll)
                {
                  if (Tutorial.instance.isWorks())
                    Tutorial.instance.AddTut("SEPARATION ERROR", _name + " and " + ap._name + " got too close to each other. You must separate the planes by minimum 1000 feet vertically or 5 miles horizontally in the air!", (int)IngameText.IDS.TUT_SEPARATION_ERROR);

                  SendSystemMsg(MSG_AIR_CLOSE, -500, ap._name);
                  ap._nosepcoll = true;
                  _nosepcoll = true;
                }
              }
            }

            // Close in (altitude between 20 and 1000), opposite headings within runwayradius ft, or
            // parallel steady headings within 700 ft, count as a runway separation loss.
            if (_alt < 1000 && ap._alt < 1000 && _alt > 20 && ap._alt > 20)
            {
              nextcollosionfound = false;
              ap._pos.z = _pos.z = 0;

              if (FMath.Abs(TM.DeltaAngle(ap._rot, _rot)) > 90)
              {
                if (TM.dxy(_pos, ap._pos) < TM.feetToPx(runwayradius))
                  nextcollosionfound = true;
              }
              else if (FMath.Abs(TM.DeltaAngle(ap._rot, _rot)) < 15)
                if (FMath.Abs(TM.DeltaAngle(ap._rot, ap._trgrot)) < 1)
                  if (FMath.Abs(TM.DeltaAngle(_rot, _trgrot)) < 1)
                    if (TM.dxy(ref _pos, ref ap._pos) < TM.feetToPx(700))
                      nextcollosionfound = true;

              if (nextcollosionfound)
              {
                collisiondetected = true;
                if (!_nosepcoll)
                {
                  SendSystemMsg(MSG_RUNWAY_SEPARATION, -500, ap._name);
                  _nosepcoll = true;
                  ap._nosepcoll = true;
                }
              }

            }
          }
      }
    }

    // Runway-specific tests run only for a plane landing or rolling for takeoff with _takeoff set,
    // and only if nothing else was found this call.
    if (_state == STATES.STATE_TAKEOFFUP || _state == STATES.STATE_LAND)
      if (!collisiondetected && !_taxistoptakeoff)
        if (_takeoff)
        {
          collisiondetected |= detectRunwaySeparation();
        }

    if (!collisiondetected)
      _nosepcoll = false;
  }

  /// <summary>
  /// Needs _trgrunway set, since its last index is read first. Each other plane within 995 altitude
  /// is checked for a shared runway, category spacing behind the runway's current user, and
  /// crossing runways.
  /// </summary>
  bool detectRunwaySeparation()
  {
    bool collisiondetected = false;

    int lastidx = _trgrunway.points.Count - 1;
    var count = gmd.active_airplanes.Count;

    // detect plane to plane collisions
    for (var a = 0; a < count; a++)
    {
      Airplane ap = gmd.active_airplanes[a];
      if (ap != this)
        if (FMath.Abs(ap._alt - _alt) < 995f)
        {
          ap._pos.z = _pos.z = 0;

          // Both on the ground inside the runway's half-width, both landing, leaving the runway,
          // or in an active takeoff roll: a standard runway separation error.
          if (ap._alt == 0 && _alt == 0)
            if (TM.distVec3toSegment(ap._pos, _trgrunway.points[0], _trgrunway.points[lastidx]) < TM.feetToPx(_trgrunway.width / 2f))
              if ((_state == STATES.STATE_TAKEOFFUP && _takeoff && !_taxistoptakeoff) || _state == STATES.STATE_LAND || _state == STATES.STATE_ESCAPE_RUNWAY)
                if ((ap._state == STATES.STATE_TAKEOFFUP && ap._takeoff && !ap._taxistoptakeoff) || ap._state == STATES.STATE_LAND || ap._state == STATES.STATE_ESCAPE_RUNWAY)
                {
                  collisiondetected = true;
                  if (!_nosepcoll)
                  {
                    LogW("Standard separation error!: " + ap._name);
                    SendSystemMsg(MSG_RUNWAY_SEPARATION, -500, ap._name);
                    _nosepcoll = true;
                    ap._nosepcoll = true;
                  }
                }

          // Category spacing behind a runway's current user is 6000 ft for III, 4500 ft for II and
          // 3000 ft for I. Any other category leaves it at 1.
          for (int h = gmd.airfield.runways.Count, i = 0; i < h; i++)
          {
            Road r = gmd.airfield.runways[i];
            float maxdistrunway = 1;
            if (r.runwaysepplane != null)
            {
              if (r.runwaysepplane._type._category == Airptype.CATEGORY.III)
                maxdistrunway = TM.feetToPx(6000);
              if (r.runwaysepplane._type._category == Airptype.CATEGORY.II)
                maxdistrunway = TM.feetToPx(4500);
              if (r.runwaysepplane._type._category == Airptype.CATEGORY.I)
                maxdistrunway = TM.feetToPx(3000);
            }

            // Flagged when the runway has a live timer owned by another plane, this plane is
            // landing or taking off, ap is within 60 ft of that runway, both are airborne, and
            // this plane is within the category distance of the owner.
            if (r.runwayseptimer > 0 && r.runwaysepplane != this)
              if (_state == STATES.STATE_LAND || _state == STATES.STATE_TAKEOFFUP)
                if (TM.distVec3toSegment(ap._pos, r.points[0], r.points[r.points.Count - 1]) < TM.feetToPx(60))
                  if (_alt >= 1 && ap._alt >= 1)
                    if (TM.dxy(r.runwaysepplane._pos, _pos) < maxdistrunway)
                    {
                      collisiondetected = true;
                      if (!_nosepcoll)
                      {
                        LogW("CAT Separation error!: " + ap._name);
                        if (r.runwaysepplane._type._category == Airptype.CATEGORY.III)
                          SendSystemMsg(MSG_CAT3_SEPARATION, -500, ap._name);
                        if (r.runwaysepplane._type._category == Airptype.CATEGORY.II)
                          SendSystemMsg(MSG_CAT2_SEPARATION, -500, ap._name);
                        if (r.runwaysepplane._type._category == Airptype.CATEGORY.I)
                          SendSystemMsg(MSG_CAT1_SEPARATION, -500, ap._name);
                        _nosepcoll = true;
                        ap._nosepcoll = true;
                      }
                    }

            // Any plane landing, taking off or flying over within the runway's half-width claims
            // it if unclaimed, and restarts its timer at 120.
            if (_state == STATES.STATE_LAND || _state == STATES.STATE_TAKEOFFUP || _state == STATES.STATE_FLYOVER)
              if (TM.distVec3toSegment(ap._pos, r.points[0], r.points[r.points.Count - 1]) < TM.feetToPx(r.width / 2f))
              {
                if (r.runwaysepplane == null)
                  r.runwaysepplane = this;

                r.runwayseptimer = 120f;
              }
          }

          // For runways crossing this plane's runway, both planes must be in active runway phases
          // and ap within that runway's width. Their headings are then projected 2 miles ahead,
          // and intersecting paths count as a runway separation loss.
          if (_trgrunway != null)
            if (_state == STATES.STATE_LAND || (_state == STATES.STATE_TAKEOFFUP && !_taxistoptakeoff && _takeoff) || _state == STATES.STATE_FLYOVER)
              for (int h = _trgrunway.runwaycrossclose.Count, i = 0; i < h; i++)
              {
                Road r = _trgrunway.runwaycrossclose[i];
                if (ap._state == STATES.STATE_LAND || (ap._state == STATES.STATE_TAKEOFFUP && !ap._taxistoptakeoff && ap._takeoff) || ap._state == STATES.STATE_FLYOVER)
                  if (TM.distVec3toSegment(ap._pos, r.points[0], r.points[r.points.Count - 1]) < TM.feetToPx(r.width))
                  {
                    Vector3 pv = TM.CalcRotVec(_rot, TM.feetToPx(TM.milesToFeet(2f)));
                    Vector3 pv2 = TM.CalcRotVec(ap._rot, TM.feetToPx(TM.milesToFeet(2f)));
                    Vector3 p1 = _pos;
                    Vector3 p2 = _pos + pv;
                    Vector3 p3 = ap._pos;
                    Vector3 p4 = ap._pos + pv2;
                    if (TM.SegmentIntersect(p1, p2, p3, p4))
                    {
                      collisiondetected = true;
                      if (!_nosepcoll)
                      {
                        SendSystemMsg(MSG_RUNWAY_SEPARATION, -500, ap._name);
                        _nosepcoll = true;
                        ap._nosepcoll = true;
                      }
                    }
                  }
              }
        }
    }
    return collisiondetected;
  }

  /// <summary>
  /// Returns the first airfield gate within 10 ft of p, in list order, or null when none is that
  /// close.
  /// </summary>
  Road.Knots_t searchGate(Vector3 p)
  {
    int count = gmd.airfield.gates.Count;
    for (int a = 0; a < count; a++)
    {
      Road.Knots_t gate = gmd.airfield.gates[a];
      if (TM.dxy(gate.pos, p) < TM.feetToPx(10))
        return gate;
    }
    return null;
  }

  /// <summary>
  /// True as soon as any road in rwl is the road of one of this plane's hold-short entries; false
  /// when either list is empty.
  /// </summary>
  bool isRunwayInHoldshort(List<Road> rwl)
  {
    for (int a = 0; a < rwl.Count; a++)
      for (int b = 0; b < _holdshort.Count; b++)
        if (_holdshort[b].thisroad == rwl[a])
          return true;
    return false;
  }
}
