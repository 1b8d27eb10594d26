/*
 * Drives a tow truck that leaves a parking spot on a road, backs onto a plane's front wheel, pulls
 * it while the plane is trailing, and returns along the road knots. FixedUpdate runs UpdateIt once
 * per speedup step, and UpdateIt picks GoHome or GoLink. The _car_linked, spd, knotpos and sleep
 * fields carry progress between steps. Each active step sets light_timer to one second, which
 * keeps the lights on.
 */
using UnityEngine;

public class TowTruck : MonoBehaviour
{
	public IKGate _gate;

	public Road _terminal;
	public Airplane _plane;
	public bool _car_linked;
	public Transform _wheelspos;
	public Transform _link;

	public float spd;
	public GameObject[] lights;
	float light_timer;
	float holdtimer;

	Vector3 endpos;
	int knotoffset;
	int knotpos;
	public bool sleep;

	Quaternion LookAt(Vector3 from, Vector3 to)
	{
		Quaternion q_new;
		float yaw=180f-TM.CalcDir3D(from,to);
		Vector3 en=new Vector3(0f,yaw,0f);
		
		q_new=transform.localRotation;
		q_new.eulerAngles=en;
		
		return q_new;
	}

	/// <summary>
	/// Horizontal distance that ignores height.
	/// </summary>
	float DistXZ(Vector3 p1, Vector3 p2)
	{
		return Mathf.Sqrt((p1.x-p2.x)*(p1.x-p2.x)+(p1.z-p2.z)*(p1.z-p2.z)); 
	}
	
	Vector3 prev_wheel;

	/// <summary>
	/// knot must lie in 1..points.Count-1, since the heading uses knot-1; out-of-range values are
	/// logged, not clamped. The truck faces along that segment, parks 100*GLOBAL_SCALE past the
	/// knot, and that spot (y=0) becomes endpos.
	/// </summary>
	public void Init(Road road, int knot, IKGate gate)
	{
		_plane=null;
		_link=null;
		_terminal=road;
		_gate=gate;
		if (knot>_terminal.points.Count-1)
			Debug.LogError("knot offset error: "+_terminal.name+"  "+knot+" > "+(_terminal.points.Count-1));
		if (knot<=0)
			Debug.LogError("knot offset error: "+_terminal.name+"  "+knot+" <= 0");
		knotoffset=knot;
		transform.localRotation=LookAt(TM.get3Dpos(_terminal.points[knotoffset-1]),TM.get3Dpos(_terminal.points[knotoffset]));
		transform.position=TM.get3Dpos(_terminal.points[knotoffset]);
		transform.position+=transform.forward*100f*Game.instance.GLOBAL_SCALE;
		endpos=transform.position;
		endpos.y=0f;
	}

	public void SetPlane(Airplane ap)
	{
		_plane=ap;
	}

	// Use this for initialization
	void Start ()
	{
	
	}

	/// <summary>
	/// Reverses the wheel point onto trg: speed ramps 3 per second to a cap of 0.1. The step is cut
	/// to half the remaining distance so it cannot overshoot. Within 0.2 it counts as linked.
	/// </summary>
	void RetreatToTarget(Vector3 trg, float sync)
	{
		light_timer=1f;
		if (_car_linked)
			return;
		if (spd<0.1f)
			spd+=sync*3f;
		else
			spd=0.1f;
		float mov=(transform.forward*spd*sync).magnitude;
		if (mov>DistXZ(_wheelspos.position,trg))
			mov=DistXZ(_wheelspos.position,trg)*0.5f;
		transform.position-=transform.forward*mov;
		Vector3 whpos=_wheelspos.position;
		whpos.y=trg.y;
		if (DistXZ(_wheelspos.position,trg)>0.2f)
			transform.rotation=Quaternion.Slerp(transform.rotation,LookAt(trg,_wheelspos.position),sync*5f);
		else
			_car_linked=true;
	}


	void GoLink(float sync)
	{
		light_timer=1f;
		if (sleep)
			return;
		// If the plane has no "ctrl_wheel_front" child, the truck sleeps instead of searching each
		// step.
		if (object.Equals(_link, null) && !object.Equals(_plane, null)){
			_link=TM.reFindChild(_plane.transform,"ctrl_wheel_front");
			if (object.Equals(_link, null)){
				sleep=true;
				return;
			}
		}
		if (object.Equals(_link, null) || object.Equals(_plane, null) || _plane._deleted)
		{
			_link=null;
			_plane=null;
			return;
		}
		if (_car_linked && _gate.state==IKGate.STATE.DISCONNECTED)
		{
			Vector3 plwh=_link.position;
			plwh.y=0f;

			// Speed ramps 5 per second to 15; the step fraction is capped at 1, so the wheel point
			// at most lands on the plane wheel.
			float mov=sync*spd;
			spd+=sync*5f;

			if (spd>15f)
				spd=15f;

			if (mov>1f)
				mov=1f;
			
			Vector3 whpos=_wheelspos.position;
            whpos.y = _link.position.y;
            transform.position+=(_link.position-whpos)*mov;
			transform.rotation=Quaternion.Slerp(transform.rotation,LookAt(_wheelspos.position,prev_wheel),sync);

			// Sets the return path to start at the middle knot, e.g. knotoffset 6 gives knotpos 3.
			knotpos=knotoffset/2;

			// Keeps the link for 1.5 s after trailing stops.
			if (_plane._trailing)
				holdtimer=1.5f;
		}
		else
		{
			_plane._lv=-0.00000001f;
            Vector3 plwh = _link.position;
			plwh.y=0f;

			RetreatToTarget(plwh,sync);
		}
		// Samples only after 0.25 of travel, so the heading follows a steady trail.
		if (Vector3.Distance(_wheelspos.position,prev_wheel)>0.25f)
			prev_wheel=_wheelspos.position;

	}

	void GoHome(float sync)
	{
		if (sleep)
			return;
		if (!object.Equals(_plane, null) && DistXZ(_plane.transform.position,transform.position)>5f)
			_plane=null;
		else if (!object.Equals(_plane, null))			
			_plane._lv=0f;
		_link=null;
		Vector3 trg;
		if (knotpos>0)
		{
			trg=TM.get3Dpos(_terminal.points[knotpos]);
		}
		else
		{
			trg=endpos;
			if (DistXZ(_wheelspos.position,trg)<0.1f)
			{
				sleep=true;
				return;
			}
		}
		light_timer=1f;
		trg.y=transform.position.y;
		transform.rotation=Quaternion.Slerp(transform.rotation,LookAt(transform.position,trg),sync*spd);
		if (spd<0.35f)
			spd+=sync*3f;
		else
			spd=0.35f;

		float mov=(transform.forward*spd*sync).magnitude;
		if (mov>DistXZ(_wheelspos.position,trg))
			mov=DistXZ(_wheelspos.position,trg)*0.5f;
		transform.position+=transform.forward*mov;
		if (DistXZ(_wheelspos.position,trg)<0.7f)
		{
			if (knotpos==0)
			{
				spd-=sync*4f;
				if (spd<0f)
					spd=0f;
			}
			else
			{
				// Walks the knots up to knotoffset, then wraps to 0 to head for endpos, e.g. 3, 4,
				// 5, then 0.
				knotpos+=1;
			if (knotpos==knotoffset)
				knotpos=0;
		}
	}
}

	bool home;
	
	void UpdateIt(float sync)
	{
		if (light_timer>0f)
			light_timer-=sync;
		if (holdtimer>0f)
			holdtimer-=sync;

		bool go_home;
		// Switching mode resets speed; leaving home wakes a sleeping truck.
		go_home=(object.Equals(_plane, null) || (!_plane._trailing && holdtimer<=0f));
		if (home!=go_home)
		{
			spd=0f;
			home=go_home;
			if (!home)
				sleep=false;
		}

		if (home)
			GoHome(sync);
		else
			GoLink(sync);

	}

	void FixedUpdate ()
	{
		float fsp=Game.instance.speedup;
		float sync=Time.fixedDeltaTime;
		int cnt=lights.Length;
		// A fractional speedup rounds up: 1.5 runs two steps.
		for (float i=0f; i<fsp; i++)
		{
			UpdateIt(sync);
		}
		// Needs at least one light; toggles all only when the first differs.
		if (lights[0].activeSelf!=(light_timer>0f))
		{
			for (int i=0;i<cnt;i++)
			lights[i].SetActive((light_timer>0f));
		}

	}


}
