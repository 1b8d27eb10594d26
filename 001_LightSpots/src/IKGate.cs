/*
 * Animates airport boarding bridges toward a plane's docking door, and also drives light-spot
 * meshes, line scaling and service-car dispatch. IKGateManager.SetGatePlane assigns a plane to the
 * gate whose gatename matches. Each IKGate's FixedUpdate then runs GateStep on the fixed steps
 * where the manager's toggling spread flag matches the parity of the gate's sibling index.
 * GateStep repeats one connect or disconnect step per speed-up unit, and each step advances the
 * bridge through the STATE sequence by small increments. LightsSpotGenerator batches airfield
 * light points into meshes once and switches them by scene brightness. LiveAirport sends its
 * service cars to planes at the gates on its road.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class IKGate : MonoBehaviour
{

	public enum CONNECTION
	{
		LEFT,
		RIGHT
	}

	/// <summary>
	/// Connecting walks DISCONNECTED, TURN1, TELESCOPE, HEIGHT, TURN2, RUBBER, CONNECTED.
	/// Disconnecting walks back from CONNECTED to DISCONNECTED but skips HEIGHT, so tele1's pitch
	/// is left as it was.
	/// </summary>
	public enum STATE
	{
		DISCONNECTED,
		TURN1,
		TELESCOPE,
		HEIGHT,
		TURN2,
		RUBBER,
		CONNECTED
	}

	public CONNECTION side;
	public bool logging;
	/// <summary>
	/// Set by Setup; the first FixedUpdate after loading consumes it to run 10 GateStep(20) calls,
	/// which is 200 control steps at once.
	/// </summary>
	private bool fastinit;
	/// <summary>
	/// t2rot, myglobalrot and mylocalrot are written by GateControlConnect on each step so the
	/// current angles can be inspected.
	/// </summary>
	public float t2rot;
	public float myglobalrot;
	public float mylocalrot;
	/// <summary>
	/// With fakegate set, Setup captures no rest pose, and both control methods jump straight to
	/// CONNECTED or DISCONNECTED.
	/// </summary>
	public bool fakegate;
	/// <summary>
	/// When set, GateStep never creates a truck, so truck stays null and the road lookup is
	/// repeated on every step.
	/// </summary>
	public bool dontneedcar;

	public Road.TERMLIMITS size_limit;
	public Transform obj_main;
	public Transform obj_sub;
	public Transform tele1;
	public Transform tele2;
	public Transform tele3;
    public Transform rubber;
	public Transform wheelbase;
	public Transform wheels;
	public string gatename;
	public int knotoffset;

	public Transform door;

	Quaternion rot_main;
	Quaternion rot_sub;
	/// <summary>
	/// Rest local positions captured by Setup; the telescope pose is always rebuilt from these
	/// minus the current extensions.
	/// </summary>
	Vector3 t1_pos;
	Vector3 t2_pos;
	Vector3 t3_pos;
	/// <summary>
	/// Current extensions, each between 0 and 7.5. Each step moves tele3 by dt and tele2 by dt/2,
	/// and wheelbase moves by their sum.
	/// </summary>
	float t2_size, t3_size;

	public bool setup_mode;
    public GameObject prefab_markerplane;
    public GameObject markerplane;
	public Airplane plane;
	Road road;
	Airfield af;

	public STATE state = STATE.DISCONNECTED;

	/// <summary>
	/// turn1_base is obj_main's world yaw at rest and turn2_base is obj_sub's local z angle;
	/// disconnecting rotates back to these.
	/// </summary>
	public float ybase, turn1_base;
	private float turn2_base;

	public TowTruck truck;

	/// <summary>
	/// The parity of this index selects which alternate fixed step the gate runs on.
	/// </summary>
	int idx = 0;

	Game gmd = null;

	/// <summary>
	/// The XZ distance from the previous TELESCOPE step; TURN1 resets it to 0.
	/// </summary>
	float prevd;


	/// <summary>
	/// Because of ExecuteInEditMode this also runs in the editor. Clearing gmd makes FixedUpdate
	/// look up Game.instance again.
	/// </summary>
	void OnEnable()
	{
		gmd = null;
		Setup();
	}

	/// <summary>
	/// Forgets the plane and door and records the current transforms as the rest pose, so the
	/// bridge should be at rest when it runs. If it is extended, that pose becomes the retract
	/// target.
	/// </summary>
	void Setup()
	{
		door = null;
		plane = null;
		road = null;
		af = null;
		markerplane = null;
        fastinit = true;
        state = STATE.DISCONNECTED;

		if(!fakegate)
		{
			t1_pos = wheelbase.localPosition;
			t2_pos = tele2.localPosition;
			t3_pos = tele3.localPosition;

			t2_size = t3_size = 0;

			ybase = transform.rotation.eulerAngles.y;
			turn1_base = obj_main.rotation.eulerAngles.y;
			turn2_base = obj_sub.localRotation.eulerAngles.z;
		}

		idx = transform.GetSiblingIndex();
    }

	/// <summary>
	/// Maps a planar point onto the ground plane: it scales the point, moves its y into negated z
	/// and zeroes y, and drops the old z. With scale s, (2,3,z) becomes (2s,0,-3s).
	/// </summary>
	Vector3 get3Dpos(Vector3 p)
	{
        p *= AirfieldEditor.GLOBAL_SCALE;
        p.z = -p.y;
        p.y = 0;

        return p;
    }

	/// <summary>
	/// Horizontal distance that ignores height, so (0,5,0) to (3,0,4) gives 5.
	/// </summary>
	float DistXZ(Vector3 p1, Vector3 p2)
	{
        float dx = p1.x - p2.x;
        float dz = p1.z - p2.z;

        return Mathf.Sqrt((dx * dx) + (dz * dz));
    }

	/// <summary>
	/// Depth-first, pre-order search that can match root itself. It stops scanning siblings once a
	/// match is found and returns null when nothing matches.
	/// </summary>
	Transform reFindChild(Transform root, string n)
	{
		if(root.name == n) return root;

        Transform res = null;

		for(int i=0; (i < root.childCount) && (res == null); i++)
		{
            res = reFindChild(root.GetChild(i), n);
		}

        return (res);
    }

	/// <summary>
	/// Performs one retract step per call, in the reverse order of connecting. dt serves both as
	/// degrees and as distance units per step.
	/// </summary>
	void GateControlDisconnect()
	{
		// For example, a fixedDeltaTime of 0.02 gives 0.04 per step.
		float dt = Time.fixedDeltaTime * 2;

        if (state == STATE.DISCONNECTED) return;

        if (fakegate)
        {
            state = STATE.DISCONNECTED;
            return;
        }

        switch (state)
		{
        // Leaving CONNECTED uses up one call without moving anything.
        case STATE.CONNECTED:
            state = STATE.RUBBER;
            break;
        case STATE.RUBBER:
            // Retracting the hood: scale y shrinks back to 1 (its rest size), then the cab turns back.
            Vector3 s = rubber.localScale;
            s.y -= dt;
            if (s.y < 1)
            {
                s.y = 1;
                state = STATE.TURN2;
            }
            rubber.localScale = s;
            break;
        case STATE.TURN2:
            Quaternion r = obj_sub.transform.localRotation;
            Vector3 er = obj_sub.transform.localRotation.eulerAngles;

            // Turns obj_sub (about local z, as on the way out) back to the angle captured in Setup,
            // one dt per call, and stops once within dt.
            float d2 = TM.DeltaAngle(turn2_base, er.z);
            if (d2 > dt)
            {
                er.z += dt;
            }
            else if (d2 < -dt)
            {
                er.z -= dt;
            }

            r.eulerAngles = er;
            obj_sub.transform.localRotation = r;

            if (Mathf.Abs(d2) < dt)
            {
                 state = STATE.TELESCOPE;
            }
            break;
        case STATE.TELESCOPE:
			// tele2 retracts at half the rate of tele3, as it extended, and both are clamped at 0.
			t2_size -= dt/2;
			if(t2_size< 0) t2_size = 0;
			t3_size -= dt;
            if (t3_size < 0) t3_size = 0;

            Vector3 np = t1_pos;
            np.y -= (t2_size + t3_size);
            wheelbase.transform.localPosition = np;

            np = t2_pos;
            np.y -= t2_size;
            tele2.transform.localPosition = np;
            np = t3_pos;
            np.y -= t3_size;
            tele3.transform.localPosition = np;

            // The exact comparison with zero works because both sizes are clamped to exactly 0.
            if (t3_size + t2_size == 0)
            {
                state = STATE.TURN1;
            }

            
            break;
        // Yaws obj_main back toward turn1_base by dt per step. It finishes once within dt, without
        // snapping to the exact angle.
        case STATE.TURN1:
            Quaternion r1 = obj_main.transform.rotation;
            Vector3 er1 = obj_main.transform.rotation.eulerAngles;

            float d1 = TM.DeltaAngle(turn1_base, er1.y);
            if(d1 > dt)
            {
                er1.y += dt;
            }
            else if(d1 < -dt)
            {
                er1.y -= dt;
            }
            r1.eulerAngles = er1;
            obj_main.transform.rotation = r1;

            if ( Mathf.Abs(d1) < dt )
            {
                state = STATE.DISCONNECTED;
            }
            break;
		}
	}

	/// <summary>
	/// Performs one connect step per call. If the plane is gone, the gate clears it. If the plane
	/// is prop or turboprop, or in neither the waiting nor the to-terminal state, the gate is
	/// marked CONNECTED without moving; a later disconnect then retracts from wherever the bridge
	/// stands.
	/// </summary>
	void GateControlConnect()
	{
        if (logging)
        {
            Debug.Log("GateControlConnect");
        }

        if (object.Equals(plane, null) || plane._deleted)
        {
            door = null;
            plane = null;

			return;
        }

        if ((plane.typeClass == Airptype.CLASSES.PROP) ||
			(plane.typeClass == Airptype.CLASSES.TURBOPROP) ||
			((plane._state != Airplane.STATES.STATE_WAITING) && (plane._state != Airplane.STATES.STATE_TO_TERMINAL))
		)
		{
            door = null;
            plane = null;

			if(logging) Debug.Log("state = STATE.CONNECTED;");

			state = STATE.CONNECTED;
			return;
		}

        if (state == STATE.CONNECTED) return;

		

		if (fakegate)
		{
			if (logging) Debug.Log("state = fakegate");

			state = STATE.CONNECTED;
            return;
        }

        // The door is cached once found; until then the plane's hierarchy is searched again on
        // every step.
        if (door == null) door = reFindChild(plane.transform, "ctrl_door_docking");

        if(logging) Debug.Log("(door == null)" + (door==null));

        if (object.Equals(door, null)) return;

        if(logging) Debug.Log("( plane._lv>0)" + plane._lv);

        // Movement waits until plane._lv is 0 or less and plane._imatterminal is true.
        if (plane._lv > 0 || !plane._imatterminal) return;

        float dt = Time.fixedDeltaTime*2;

		float tmp = -(rubber.position.z - obj_sub.position.z);
		float dx = rubber.position.x - obj_sub.position.x;

		// Gives the heading in degrees of rubber seen from obj_sub, with z negated. Atan2 returns
		// a value in (-180,180], so after adding 180 the result is in (0,360], and only the upper
		// wrap can apply. Rubber lying straight along +x gives atan2 of 0, so rot is 180.
		float rot = Mathf.Atan2(tmp, dx) * 180 / Mathf.PI + 180;

		if(rot < -180) rot += 360;
		if(rot > 180) rot -= 360;

		myglobalrot = rot;

		Vector3 tpos = door.position;  


		// This is the heading from the door to obj_sub, with z negated in the same way; TURN2
		// compares it with rot.
		float t2_rot = Mathf.Atan2( -(obj_sub.transform.position.z - tpos.z), obj_sub.transform.position.x - tpos.x) * 180 / Mathf.PI;
		if(t2_rot > 180) t2_rot -= 360;

		t2rot = t2_rot;

        // While turning or telescoping, the aim point sits half a unit against the right axis of
        // the plane's first child and 0.15 along its up axis. From HEIGHT on, the door position
        // itself is used.
        if (state == STATE.TURN1 || state == STATE.TELESCOPE)
            tpos += -plane.transform.GetChild(0).right / 2f + plane.transform.GetChild(0).up * 0.15f;


        // The target yaw for obj_main is then 180 - d.
        float d = TM.CalcDir3D(obj_main.transform.position, tpos);

        Quaternion q;
        Vector3 v;
        float dr = 0;

        if (logging)
        {
            Debug.Log("switch (state)" + state);
        }

        switch (state)
		{
        case STATE.DISCONNECTED:
            state = STATE.TURN1;
            break;
        // Yaws toward 180 - d by dt per step and snaps to it once within dt. Resetting prevd keeps
        // an earlier distance from ending the next TELESCOPE phase early.
        case STATE.TURN1:
            prevd = 0;

                q = obj_main.transform.rotation;
            v = obj_main.transform.rotation.eulerAngles;

            dr = TM.DeltaAngle(180 - d, v.y);
            if (dr>dt)
            {
                v.y += dt;
            }
            else if(dr<-dt)
            {
                v.y -= dt;
            }
            else
            {
                v.y = 180 - d;
            }

            q.eulerAngles = v;
            obj_main.transform.rotation = q;
            if (Mathf.Abs(dr) <= dt)
            {
                state = STATE.TELESCOPE;
            }
            break;
        case STATE.TELESCOPE:
            v = obj_main.transform.rotation.eulerAngles;
            dr = TM.DeltaAngle(180 - d, v.y);
            // If the aim has drifted by more than dt, the gate goes back to turning before it
            // extends further.
            if (Mathf.Abs(dr) > dt)
            {
                state = STATE.TURN1;
                break;
            }

            dx = DistXZ(obj_sub.position, tpos);

            // Extension stops when the gate is within dt of the target, or when the distance fell
            // by more than dt since the last step. Because prevd is 0 on the first step, only the
            // first test can end that step. Once both sizes reach 7.5 the pose stops changing.
            if (dx < dt || prevd > dx + dt)
            {
                state = STATE.HEIGHT;
            }
            else
            {
                if (t2_size < 7.5f)
                {
                    t2_size += dt / 2;
                }
                else
                {
                    t2_size = 7.5f;
                }


                if (t3_size < 7.5f)
                {
                    t3_size += dt;
                }
                else
                {
                    t3_size = 7.5f;
                }

                Vector3 np = t1_pos;
                np.y -= (t2_size + t3_size);
                wheelbase.transform.localPosition = np;


                np = t2_pos;
                np.y -= t2_size;
                tele2.transform.localPosition = np;
                np = t3_pos;
                np.y -= t3_size;
                tele3.transform.localPosition = np;

            }
            prevd = dx;
            break;

            
        // Pitches tele1 about local x toward the elevation angle of the target. A target 1 unit
        // above tele1 at 1 unit of horizontal distance gives -45, because the height difference is
        // negated. The angle moves by dt/2 per step and snaps once within dt.
        case STATE.HEIGHT:
            Quaternion r = tele1.localRotation;
            Vector3 er = tele1.localRotation.eulerAngles;

            float dist = DistXZ(tpos, tele1.position);
            float ang = Mathf.Atan2(-(tpos.y - tele1.position.y), dist) * 180 / Mathf.PI;

            if (ang > 180)
                ang -= 360;

            // eulerAngles returns 0 to 360, so the angle is wrapped to compare with ang. An angle
            // of 350 becomes -10.
            float er_x = er.x;
            if (er_x > 180) er_x -= 360;
            if (er_x < -180) er_x += 360;

            float d2 = TM.DeltaAngle(ang, er_x);

            if (d2 > dt)
            {
                er.x += dt / 2;
            }
            else if (d2 < -dt)
            {
                er.x -= dt / 2;
            }
            else
            {
                er.x = ang;
            }
            r.eulerAngles = er;
            tele1.localRotation = r;

            if (Mathf.Abs(d2) < dt)
            {
                 state = STATE.TURN2;
            }
            break;
        case STATE.TURN2:
            // dt is a per-call local, so the fourfold rate applies to this turn only. RUBBER still
            // uses the base dt.
            dt *= 4;

            r = obj_sub.localRotation;
            er = r.eulerAngles;

            if(t2_rot < -180) t2_rot += 360;
            if(t2_rot > 180) t2_rot -= 360;


            mylocalrot = er.z;


            // Rotates obj_sub about local z until the rubber heading (rot) is within dt of the
            // door heading (t2_rot), without snapping.
            d2 = TM.DeltaAngle(t2_rot, rot);
            if (d2 > dt)
            {
                er.z += dt;
            }
            else if(d2 < -dt)
            {
                er.z -= dt;
            }

            r.eulerAngles = er;
            obj_sub.localRotation = r;


            if ( Mathf.Abs(d2) < dt)
            {
                state = STATE.RUBBER;
            }
            break;
        case STATE.RUBBER:
            Vector3 s = rubber.localScale;
            // Stretches the hood to scale 1.25. With dt = 0.04 it gains 0.004 per step, so going
            // from 1 takes about 63 steps.
            s.y += dt / 10;
            if (s.y > 1.25f)
            {
                state = STATE.CONNECTED;
                s.y = 1.25f;
            }
            rubber.localScale = s;
            break;
      
		}
    }

	/// <summary>
	/// Does nothing until Game.instance exists and its loadingcnt reaches 10.
	/// </summary>
	void FixedUpdate()
	{
		if(object.Equals(gmd, null)) 
		{
			if(Game.instance != null)
			{
			 	gmd = Game.instance;
			}
			else return;
		} 

		if(gmd.loadingcnt < 10)
		{
			return;
		}

		if(fastinit)
		{
			fastinit = false;
			for(int i=0; i < 10; i++)
			{
				GateStep(20);
			}
			return;
		}

	    // Odd-index gates run while spread is true and even-index gates while it is false, so each
	    // gate steps on every other fixed step.
	    if(IKGateManager.spread == (idx & 1) > 0) GateStep((int)(gmd.speedup));
	}

	/// <summary>
	/// Higher speedup runs more control steps per call with the same increments, which animates
	/// faster; the caller truncates speedup to an int.
	/// </summary>
	private void GateStep(int speedup)
    {
		// The truck is created lazily once an airfield exists; a gatename with no matching road
		// logs an error on every call.
		if( object.Equals(truck, null) && !object.Equals( gmd.airfield, null ) )
        {
            road = gmd.airfield.GetRoad(gatename);

            if (object.Equals(road, null))
            {
                Debug.LogError("No terminal for this gate: " + gatename);
            }
            else
            {
				// Names the gate and its truck after the road, and gives the truck the road,
				// knotoffset and this gate.
				if(!dontneedcar)
				{
					gameObject.name = "gate_" + road.name;
					truck = Instantiate(IKGateManager.instance.prefab_towtruck).GetComponent<TowTruck>();
					truck.name = "truck_" + road.name;
					Debug.Log("Terminal: " + road.name + "  maxknot: " + road.points.Count);     
					truck.Init(road, knotoffset, this);
				}
                
            }
        }
        else if(!object.Equals(plane, null))
        {
            // Once the truck exists, it is handed the current plane on every call.
            if (plane._deleted)
            {
                door = null;
                plane = null;
            }
            else truck.SetPlane(plane);
        }

        for (int i = 0; i < speedup; i++)
        {
            // Without a plane, each repetition retracts one step.
            if (!object.Equals(plane, null))
                GateControlConnect();
            else
            {
                door = null;
                plane = null;
                GateControlDisconnect();
            }
        }
    }

}
 
/// <summary>
/// Finds gates by name and assigns planes to them, and flips the shared parity flag that staggers
/// gate updates.
/// </summary>
public class IKGateManager : MonoBehaviour
{

	public static IKGateManager instance;

	public GameObject prefab_towtruck;

	public static bool spread;

	IKGate[] gates;
	/// <summary>
	/// Gates are collected once at Awake; later children, or children inactive at that time, are
	/// not included.
	/// </summary>
	void Awake()
	{
		gates = gameObject.GetComponentsInChildren<IKGate>();

		instance = this;
	}

	/// <summary>
	/// Linear search that returns the first gate whose gatename equals roadname, or null.
	/// </summary>
	public IKGate getGateByTerminal(string roadname)
	{
		for (int i = 0; i < gates.Length; i++)
		{
			if(gates[i].gatename.Equals(roadname))
				return gates[i];
		}
        return null;
    }


	/// <summary>
	/// Assigning a different plane, null included, resets state to DISCONNECTED without moving the
	/// bridge, so the next connect starts from the current pose. Returns the matching gate or null.
	/// </summary>
	public IKGate SetGatePlane(string road, Airplane ap)
    {

        for (int i = 0; i < gates.Length; i++)
        {
            if (gates[i].gatename == road)
            {
                if (gates[i].plane != ap)
                {
                    gates[i].state = IKGate.STATE.DISCONNECTED;
                }
                gates[i].plane = ap;
                return gates[i];
            }
        }
        return null;
    }

    void FixedUpdate()
	{
		// Toggled once per fixed step, so half of the gates step on each one.
		spread = !spread;
    }

	bool bugtest = false;
	/// <summary>
	/// While bugtest is set and loading has finished, it logs each terminal road that has no gate,
	/// once, and then clears the flag.
	/// </summary>
	void Update()
    {
        if (bugtest && !Game.instance.loading)
		{
			bugtest = false;
			var cnt = Game.instance.airfield.roads.Count;
			for(int i=0; i < cnt; i++)
			{
				Road r = Game.instance.airfield.roads[i];
				if(r.type == Road.ROAD_TYPE.RT_TERMINAL && getGateByTerminal(r.name) == null)
				{
					Debug.LogError("!!!! TERMINAL HAS NO GATE !!!! : " + r.name);
				}
			}
        }
    }
}

/// <summary>
/// On the first Update with an airfield, builds batched light-spot meshes from airfield objects:
/// non-blinking ones go in static containers and blinking ones in dynamic containers. After that it
/// shows or hides them each frame by brightness and refreshes the dynamic colors.
/// </summary>
public class LightsSpotGenerator : MonoBehaviour 
{
	public GameObject prefab_LightSpot;

	List<Gobject> dynamic_objs;

	List<GameObject> static_containers;
	List<GameObject> dynamic_containers;

	bool inited = false;

	Light sun;
	int tintcolor_id;

	void Start () 
	{
		// Depends on the weather system's sun already existing at Start.
		sun = UniStormWeatherSystem_C.instance.sun;
		tintcolor_id = Shader.PropertyToID("_TintColor");
	}

	void Update () 
	{
		if(!inited)
		{
			if(Game.instance != null && Game.instance.airfield != null)
			{
				Vector3 v = Vector3.zero;
				v.y = 0.1f;

				 static_containers = new List<GameObject>();
				dynamic_containers = new List<GameObject>();
				dynamic_objs = new List<Gobject>();

				Airfield af = Game.instance.airfield;
				GameObject staticCont = Instantiate(prefab_LightSpot) as GameObject;
				GameObject dynamicCont = Instantiate(prefab_LightSpot) as GameObject;
				staticCont.name = "static";
				dynamicCont.name = "dynamic";
				staticCont.transform.parent = transform;
				dynamicCont.transform.parent = transform;
				static_containers.Add(staticCont);
				dynamic_containers.Add(dynamicCont);
				List<LightSpots.LightSpotsPoint> listPoint_static = new List<LightSpots.LightSpotsPoint>();
				List<LightSpots.LightSpotsPoint> listPoint_dynamic = new List<LightSpots.LightSpotsPoint>();

				int cnt = af.objects.Count;
				for(int i=0; i < cnt; i++)
				{
					Gobject go = af.objects[i];
					if(go.points != null)
					{
						if(go.blink == 0)
						{
							listPoint_static.AddRange(go.Render(0.1f));
							// A batch is flushed after it exceeds 5000 points, so one container
							// can hold somewhat more than 5000.
							if(listPoint_static.Count > 5000)
							{
								staticCont.GetComponent<LightSpots.LightSpotsRenderer>().Init();
								staticCont.GetComponent<LightSpots.LightSpotsRenderer>().Build(listPoint_static);
								listPoint_static.Clear();
								staticCont = Instantiate(prefab_LightSpot) as GameObject;
								staticCont.name = "static";
								static_containers.Add(staticCont);
								staticCont.transform.parent = transform;
							}
						}
						else
						{
							listPoint_dynamic.AddRange(go.Render(0.1f));
							dynamic_objs.Add(go);
							if(listPoint_dynamic.Count > 5000)
							{
								dynamicCont.GetComponent<LightSpots.LightSpotsRenderer>().Init();
								dynamicCont.GetComponent<LightSpots.LightSpotsRenderer>().Build(listPoint_dynamic);
								listPoint_dynamic.Clear();
								dynamicCont = Instantiate(prefab_LightSpot) as GameObject;
								dynamicCont.name = "dynamic";
								dynamic_containers.Add(dynamicCont);
								dynamicCont.transform.parent = transform;
							}
						}
					}
				}

				// The last open container is built if it has points. Otherwise it is removed and
				// destroyed, which happens when nothing was added after the last flush.
				if(listPoint_static.Count > 0)
				{
					staticCont.GetComponent<LightSpots.LightSpotsRenderer>().Init();
					staticCont.GetComponent<LightSpots.LightSpotsRenderer>().Build(listPoint_static);
				}
				else
				{
					static_containers.Remove(staticCont);
                    Destroy(staticCont);
                }

                if (listPoint_dynamic.Count > 0)
				{
					dynamicCont.GetComponent<LightSpots.LightSpotsRenderer>().Init();
					dynamicCont.GetComponent<LightSpots.LightSpotsRenderer>().Build(listPoint_dynamic);
				}
				else
				{
					dynamic_containers.Remove(dynamicCont);
                    Destroy(dynamicCont); 
                }

                transform.position = v;
				inited = true;
			}
		}

		if(inited)
		{
			// bright is the mean of the RGB channels of sun colour times intensity plus ambient
			// light. Above 0.6 the spots are off unless the lights toggle forces them on.
			Color c = sun.color * sun.intensity + RenderSettings.ambientLight;
			float bright = (c.r + c.g + c.b) / 3;

            bool lightsOn;

            if (bright>0.6f) lightsOn = false;
			else lightsOn = true;

			if(Game.instance != null && Game.instance.cmdwin != null && Game.instance.cmdwin.tgl_lights.isOn) lightsOn = true;

            // bright 0.4 gives 0.8 in every channel, alpha included, and bright 1 gives 0.5.
            // Setting sharedMaterial affects every renderer that uses that material.
            Color blendcolor = (Color.white + Color.white * (1-bright))/2;

			int cnt = static_containers.Count;
			for(int i=0; i < cnt; i++)
			{
				if(static_containers[i].activeInHierarchy != lightsOn) static_containers[i].SetActive(lightsOn);
                static_containers[i].GetComponent<MeshRenderer>().sharedMaterial.SetColor(tintcolor_id, blendcolor);
			}

			cnt = dynamic_containers.Count;
			for(int i=0; i < cnt; i++)
			{
				if(dynamic_containers[i].activeInHierarchy != lightsOn) dynamic_containers[i].SetActive(lightsOn);
                dynamic_containers[i].GetComponent<MeshRenderer>().sharedMaterial.SetColor(tintcolor_id, blendcolor);
			}

			// Only the first dynamic container is refreshed. Its point list is rebuilt from every
			// blinking object's Render output, scaled by frame time times speedup, and then its
			// mesh colours are reapplied.
			if(lightsOn && dynamic_containers.Count > 0)
			{
				LightSpots.LightSpotsRenderer spots = dynamic_containers[0].GetComponent<LightSpots.LightSpotsRenderer>();
				spots.points.Clear();
                

                cnt = dynamic_objs.Count;
				for(int i=0; i < cnt; i++)
				{	
					Gobject go = dynamic_objs[i];
					spots.points.AddRange(go.Render(Time.deltaTime * Game.instance.speedup));
				}
					
					
				spots.meshBuffer.UpdateColors(spots.points);
				spots.meshBuffer.Apply();

			}
		}
	}
}

/// <summary>
/// Cancels the parent's y scale each frame by dividing the y scale captured at Start by it. A
/// captured 2 under a parent scale of 4 gives 0.5, and a parent scale of 0 gives infinity.
/// </summary>
public class LineResizer : MonoBehaviour
{
	Vector3 scl;
    void Start()
    {
        scl = transform.localScale;
    }

    // Update is called once per frame
    void Update()
    {
    	Vector3 v = scl;
    	v.y *= 1/transform.parent.localScale.y;
    	transform.localScale = v;
    }
}

/// <summary>
/// Once loading ends, resolves its taxicar road, gathers the gates named at that road's crossings,
/// and spawns the requested cars at the parking knot. On each later frame it assigns routes to
/// those cars for the planes at the gates.
/// </summary>
public class LiveAirport : MonoBehaviour
{
	public string roadname;
	public int parking_knot;
	[HideInInspector]
	public Road road;
	public bool need_bus = true;
	public bool need_tanker = true;
	public bool need_food = true;
	public bool need_cargo = true;
	public bool need_package = true;

	public LiveAirportCar bus;
	public LiveAirportCar tanker;
	public LiveAirportCar food;
	public LiveAirportCar cargo;
	public LiveAirportCar package;

	Game gmd;
	LiveAirportManager lam;

	List<IKGate> gates;

	void Start () 
	{
		gmd = Game.instance;

		gates = new List<IKGate>();

		lam = LiveAirportManager.instance;
	}

	/// <summary>
	/// Returns the index of the road point nearest to p. It returns 0 when the road has no points
	/// or none is closer than 99999.
	/// </summary>
	public int getIdx(Vector3 p)
	{
		float nearest = 99999f;
		int idx = 0;
		for(int i=0; i < road.points.Count; i++)
		{
			float d = Vector3.Distance(road.points[i], p);
			if(d < nearest)
			{
				nearest = d;
				idx = i;
			}
		}
		return idx;
	}

	void Update () 
	{
		// A missing road is looked up again on every frame, with an error logged each time.
		if(!Game.instance.loading && road == null)
		{
			road = gmd.airfield.GetRoad(roadname, Road.ROAD_TYPE.RT_TAXICAR);
			if(road == null)
			{
				Debug.LogError("invalid taxicar road: " + roadname);
				return;
			}

			int cnt = road.crosses.Count;
			for(int i=0; i < cnt; i++) 
			{
				IKGate gate = IKGateManager.instance.getGateByTerminal(road.crosses[i].cross.name);
				if(gate != null) gates.Add(gate);
			}

      		// All cars spawn at the same point; each gets a different Init value.
      		Vector3 v = TM.get3Dpos(road.points[parking_knot]);
      		

      		if(need_bus)
      		{
				GameObject go = (GameObject)Instantiate(lam.prefab_bus, v, Quaternion.identity);
				bus = go.GetComponent<LiveAirportCar>();
				bus.la = this;
				bus.Init(0);
      		}
      		if(need_tanker)
      		{
				GameObject go = (GameObject)Instantiate(lam.prefab_tanker, v, Quaternion.identity);
				tanker = go.GetComponent<LiveAirportCar>();
				tanker.la = this;
				tanker.Init(0.45f);
      		}     			      			      	      		
      		if(need_package)
      		{
      			GameObject go = (GameObject)Instantiate(lam.prefab_package, v, Quaternion.identity);
				package = go.GetComponent<LiveAirportCar>();
				package.la = this;
				package.Init(0.8f);
			}      		
      		if(need_food)
      		{
      			GameObject go = (GameObject)Instantiate(lam.prefab_food, v, Quaternion.identity);
				food = go.GetComponent<LiveAirportCar>();
				food.la = this;
				food.Init(-0.45f);
			}
		}
		else if(road != null)
		{
			int cnt = gates.Count;
			for(int i=0; i < cnt; i++)
			{
				Airplane ap = gates[i].plane;
				if(ap != null)
				{	
					float t = ap.getTimeToGoMins();
					// Incoming planes already at the terminal get package and bus routes right
					// away. Other planes are served in open time windows: bus and food between 20
					// and 25, tanker between 10 and 15, package between 27 and 32. Clearing each
					// flag means a service is dispatched once for each time its flag is set.
					if(ap._action == Airplane.ACTIONS.ACTION_INCOMING)
					{
						if(ap._imatterminal)
						{
							if(ap._live_package && package != null)
				     		{
				     			package.AddRoute(getIdx(gates[i].plane._pos), 240, ap);
				     			ap._live_package = false;
				     		}

							if(ap._live_bus && bus != null)
				     		{
				     			bus.AddRoute(getIdx(gates[i].plane._pos), 180, ap);
				     			ap._live_bus = false;
				     		}
						}
					}
					else
					{
						if(ap._live_bus && bus != null && t > 20 && t < 25)
			     		{
			     			bus.AddRoute(getIdx(gates[i].plane._pos), 180, ap);
			     			ap._live_bus = false;
			     		}

			     		if(ap._live_tanker && tanker != null && t > 10 && t < 15)
			     		{
			     			tanker.AddRoute(getIdx(gates[i].plane._pos), 240, ap);
			     			ap._live_tanker = false;
			     		}

			     		if(ap._live_food && food != null && t > 20 && t < 25)
			     		{
			     			food.AddRoute(getIdx(gates[i].plane._pos), 300, ap);
			     			ap._live_food = false;
			     		}

			     		if(ap._live_package && package != null && t > 27 && t < 32)
			     		{
			     			package.AddRoute(getIdx(gates[i].plane._pos), 360, ap);
			     			ap._live_package = false;
			     		}		     		
		     		}
				}
			}
		}
	}
}
