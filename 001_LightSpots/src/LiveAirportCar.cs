/*
 * Moves an airport service vehicle along a road polyline of knot indices, idling at a parking knot
 * and driving to queued stops. AddRoute queues Prg stops, and UpdateIt, run from FixedUpdate,
 * switches between two states. PARK counts down the current stop's timer, then takes the next
 * queued stop or the park stop. DRIVE steps one knot at a time toward the target and may close in
 * on an airplane. Init must run first because it sets pos, the park stop and current.
 */
using UnityEngine;
using System.Collections.Generic;

public class LiveAirportCar : MonoBehaviour {
	
	public GameObject[] lights;
	[HideInInspector]
	float xoffset = 0;

	public LiveAirport la;
	public float light_timer = 0;
	float spd = 0.0f;
	public enum STATE {PARK, DRIVE};
	public STATE state;
	int pos;
	float rot = 0;
	/// <summary>
	/// One stop: the knot index to reach, how long to wait after arriving, and an optional airplane
	/// to approach there.
	/// </summary>
	public class Prg {
		public float timer = 0;
		public int target = 0;
		public Airplane airplane;
	}

	public List<Prg> route = new List<Prg>();
	public Prg current;
	Prg park;

	public void Init (float xo) {

		light_timer = 0;
		xoffset = xo;
		pos = la.parking_knot;
		spd = 0;
		state = STATE.PARK;
		route = new List<Prg>();

		park = new Prg();
		park.timer = 1;
		park.target = la.parking_knot;
		current = park;
		// The offset is added to the current position, so a second Init shifts the car again.
		transform.position += GetOffset(pos);
		// Each call turns rot half of the remaining way toward knot pos + 5, so five calls close
		// about 31/32 of the gap if the heading stays put; pos + 5 must be a valid road point.
		UpdateRot(pos + 5, 0.5f);
		UpdateRot(pos + 5, 0.5f);
		UpdateRot(pos + 5, 0.5f);
		UpdateRot(pos + 5, 0.5f);
		UpdateRot(pos + 5, 0.5f);
	}

	
	public void AddRoute(int idx, float wait, Airplane ap) {
		Prg p = new Prg();
		p.target = idx;
		p.timer = wait;
		p.airplane = ap;
		route.Add(p);
	}

	Vector3 GetOffset(int idx) {
		// The direction comes from the segment after idx, or at the last point from the segment
		// before it; swapping (x, z) to (z, -x) turns it a right angle before xoffset scales it.
		int next = idx+1;
		if (next >= la.road.points.Count){
			next--;
			idx--;
		}
		Vector3 d = TM.get3Dpos(la.road.points[next] - la.road.points[idx]);
		d.Normalize();
		float x = d.x;
		d.x = d.z;
		d.z = -x;
		d *= xoffset;
		return d;
	}

	void UpdateRot(int trg, float sync) {
		float heading = TM.CalcDir3D(transform.position, TM.get3Dpos(la.road.points[trg]) + GetOffset(trg));
		rot += TM.DeltaAngle(heading,rot) * sync;
		transform.localRotation = Quaternion.Euler(0, 180 - rot, 0);
	}

	void Drive(int knot, float sync) {
		// tar is one knot from pos toward the target; Drive only runs while the target differs
		// from pos, so the car accelerates until that next knot is the target itself, then keeps
		// its speed.
		int tar = pos;
		if (current.target > pos) tar ++;
		if (current.target < pos) tar--;

		if (tar != current.target && pos != tar)
		spd += sync * 3.0f;
		Vector3 tarpos = TM.get3Dpos(la.road.points[tar]);

		// Coming within 3 units of the knot centre, without the offset, counts as arrival.
		if (Vector3.Distance(transform.position, tarpos) < 3.0f) pos = tar;
		if (spd > 0.8f) spd = 0.8f;
		if (spd < -0.2f) spd = -0.2f;
		transform.position += transform.forward * spd * sync;
		UpdateRot(tar, sync * 1.25f);
	}

	bool DriveIn(Vector3 tp, float sync) {
		int knot = pos;
		float brakeDistance = 5.0f;
		// With no airplane, or _lv above 0.1, the airplane is dropped and the car parks with a
		// timer of 1.
		if (current.airplane == null || current.airplane._lv > 0.1f) {
			current.airplane = null;
			current.timer = 1;
			return true;
		}

		if (current.airplane.typeClass == Airptype.CLASSES.PROP) brakeDistance = 1.0f; 
		if (current.airplane.typeClass == Airptype.CLASSES.TURBOPROP) brakeDistance = 3.0f; 
		if (current.airplane.typeClass == Airptype.CLASSES.REGIONAL_JET) brakeDistance = 3.0f; 
		if (current.airplane.typeClass == Airptype.CLASSES.NARROW_BODY_JET) brakeDistance = 4.0f; 
		if (current.airplane.typeClass == Airptype.CLASSES.WIDE_BODY_JET) brakeDistance = 4.0f; 

		// Classes not listed keep the brake distance of 5.
		if (Vector3.Distance(transform.position, tp) < brakeDistance) {
			return true;
		}
		if (spd > 0.8f) spd = 0.8f;
		if (spd < -0.2f) spd = -0.2f;
		transform.position += transform.forward * spd * sync;
		
		float heading = TM.CalcDir3D(transform.position, tp + GetOffset(knot));
		rot += TM.DeltaAngle(heading,rot) * sync;
		transform.localRotation = Quaternion.Euler(0, 180 - rot, 0);
		
		// Keeps the lights on while approaching; UpdateIt counts this down afterwards.
		light_timer = 500;
		return false;
	}

	void UpdateIt (float sync) {
		if (light_timer > 0)
		light_timer -= sync;

		for (int i = 0; i < lights.Length; i++) {
			if (lights[i].activeInHierarchy != (light_timer > 0))
				lights[i].SetActive(light_timer > 0);
		}

		switch(state) {
			case STATE.PARK:
				// Without an airplane, the remaining light time is cut to at most 10.
				if (current.airplane == null && light_timer > 10)
					light_timer = 10;
				if (current.timer > 0)
					current.timer -= sync;
				else if (route.Count > 0) {
					current = route[0];
					route.RemoveAt(0);

					state = STATE.DRIVE;
				}
				else {
					// With nothing queued, the car heads back to the parking knot; if it is
					// already there, it parks again on the next tick and waits 10 before checking
					// again.
					current = park;
					park.timer = 10;
					state = STATE.DRIVE;
				}
				break;
				
			case STATE.DRIVE:
				if (current.target == pos)
				{
					if (current.airplane != null) {
						if (DriveIn(current.airplane.transform.position, sync)) {
							state = STATE.PARK;
						}
					}
					else
						state = STATE.PARK;
				}
				else {
					Drive(current.target, sync);
				}
			break;
		}
	}
	void FixedUpdate() {
		// The time step is scaled by the game's speedup factor.
		UpdateIt (Time.fixedDeltaTime * Game.instance.speedup);
	}
}
