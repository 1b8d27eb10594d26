using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The TIST level's living airport, beside the planes: the apron service cars on the airfield's
/// service road, the landside traffic on its paths, the airfield lights, and the cinematic camera
/// shots. World units are map feet times SCALE (Game.GLOBAL_SCALE), with x east, z north and y up.
/// </summary>
static class World
{
	/// <summary>
	/// Game.GLOBAL_SCALE: one world unit is ten feet, the scale the scripts' vehicles are made for
	/// (a service car drives 0.8 units a second, a tow truck 0.35 home and 0.1 backing onto a nose
	/// wheel; a car is at a road point within 3 units and stops 4 units from a jet).
	/// </summary>
	public const float SCALE = 0.1f;

	/// <summary>
	/// A map point (feet, y south) at a height (feet) in the world.
	/// </summary>
	public static Vector3 At(float x, float y, float height = 0)
	{
		return new Vector3(x, height, -y) * SCALE;
	}

	// Where each stand's centreline runs (map x); the stands run north from taxiway A (y -580 to -1100).
	static readonly Dictionary<string, float> stands = new Dictionary<string, float> {
		{ "G1", -1000 }, { "G2", -600 }, { "G3", -200 }, { "G4", 200 }, { "GA1", 2300 } };

	/// <summary>
	/// The jet bridge's rotunda at a stand: at the terminal, 60 ft west of the centreline and 930 ft
	/// north of the runway, 70 to 90 ft from the front left door of a jet parked there.
	/// </summary>
	public static Vector3 BridgeAt(string stand)
	{
		return At(stands[stand] - 60, -930);
	}

	/// <summary>
	/// The parts after the planes' own: the service cars (LiveAirportManager takes its prefabs from
	/// PrefabManager in its Awake, so this comes after it), the terminal building, the landside
	/// traffic, the lights and the camera shots.
	/// </summary>
	public static void Airport()
	{
		Build.Root("LiveAirportManager").AddComponent<LiveAirportManager>();
		// One car of each kind parks at the service road's point 2, west of G1, and drives to the
		// stands the road crosses.
		LiveAirport la = Build.Root("LiveAirport").AddComponent<LiveAirport>();
		la.roadname = "SERVICE";
		la.parking_knot = 2;

		Terminal();
		Traffic();
		Lights();
		Shots();
	}

	/// <summary>
	/// The terminal building behind the stands. Its walls take the weather's wet look (specular
	/// colour, glossiness) and its lit windows (an emission map) glow after dark.
	/// </summary>
	static void Terminal()
	{
		GameObject go = Build.Root("Terminal");
		go.transform.position = At(600, -1150);
		Material wall = Build.Mat("terminal");
		wall.SetColor("_SpecColor", Color.black);
		wall.SetFloat("_Glossiness", 0.49f);
		wall.SetTexture("_EmissionMap", new Texture2D(4, 4));
		wall.SetColor("_EmissionColor", Color.black);
		Build.Mesh(go.transform, "terminal_model").GetComponent<MeshRenderer>().sharedMaterial = wall;
		go.AddComponent<ArealEffectizer>();
	}

	// ---- landside traffic ----

	/// <summary>
	/// Two paths along the landside road north of the terminal (map y -1400), one each way, as the
	/// animated paths the car generator spawns cars on: 7000 ft at about 30 mph.
	/// </summary>
	static void Traffic()
	{
		GameObject go = Build.Root("CarGenerator");
		CarGenerator gen = go.AddComponent<CarGenerator>();
		gen.anims = new Animation[] {
			Path(go.transform, "road_east", At(-3500, -1390), At(3500, -1390), 160),
			Path(go.transform, "road_west", At(3500, -1410), At(-3500, -1410), 160) };
	}

	/// <summary>
	/// An animated path: its "Take 001" clip moves the path object from one end to the other in
	/// that many seconds, facing the way it goes.
	/// </summary>
	static Animation Path(Transform parent, string name, Vector3 from, Vector3 to, float seconds)
	{
		Animation anim = Build.Child(parent, name).AddComponent<Animation>();
		AnimationClip clip = new AnimationClip();
		clip.name = "Take 001";
		clip.SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.Linear(0, from.x, seconds, to.x));
		clip.SetCurve("", typeof(Transform), "localPosition.y", AnimationCurve.Linear(0, from.y, seconds, to.y));
		clip.SetCurve("", typeof(Transform), "localPosition.z", AnimationCurve.Linear(0, from.z, seconds, to.z));
		Quaternion q = Quaternion.LookRotation(to - from, Vector3.up);
		clip.SetCurve("", typeof(Transform), "localRotation.x", AnimationCurve.Linear(0, q.x, seconds, q.x));
		clip.SetCurve("", typeof(Transform), "localRotation.y", AnimationCurve.Linear(0, q.y, seconds, q.y));
		clip.SetCurve("", typeof(Transform), "localRotation.z", AnimationCurve.Linear(0, q.z, seconds, q.z));
		clip.SetCurve("", typeof(Transform), "localRotation.w", AnimationCurve.Linear(0, q.w, seconds, q.w));
		anim.AddClip(clip, "Take 001");
		return anim;
	}

	// ---- lights ----

	/// <summary>
	/// The generator builds the airfield's light objects into copies of the light-spot container:
	/// a LightSpotsRenderer with its mesh and a material that takes the "_TintColor".
	/// </summary>
	static void Lights()
	{
		GameObject spot = Build.Prefab("LightSpot");
		spot.AddComponent<MeshFilter>();
		Material m = Build.Mat("lightspot");
		m.SetColor("_TintColor", Color.white);
		spot.AddComponent<MeshRenderer>().sharedMaterial = m;
		spot.AddComponent<LightSpots.LightSpotsRenderer>();
		Build.Root("LightsSpotGenerator").AddComponent<LightsSpotGenerator>().prefab_LightSpot = spot;
	}

	// ---- camera shots ----

	/// <summary>
	/// Cinematic shots (off until the camera button is clicked): a plane leaving its stand, a
	/// landing rolling out on runway 28 and a departure climbing out west. Each is a trigger box
	/// whose first child is where the camera starts.
	/// </summary>
	static void Shots()
	{
		Shot("cam_pushback", CameraAction.ACTIVATION.START_MOVING, At(650, -840, 30), new Vector3(3500, 60, 520), new Vector3(0, 40, -60), new Vector3(0, 6, 2));
		Shot("cam_landing", CameraAction.ACTIVATION.LANDING, At(2300, 0, 75), new Vector3(2600, 150, 300), new Vector3(0, 20, -40), new Vector3(-4, 2, 1));
		Shot("cam_takeoff", CameraAction.ACTIVATION.TAKEOFF, At(-4500, 0, 750), new Vector3(3000, 1500, 1000), new Vector3(0, 30, 60), new Vector3(0, 8, 2));
	}

	/// <summary>
	/// A shot's box: centre and size in world units and feet; the camera's start point (feet,
	/// from the box centre) and its offset from the plane (world units, along the plane's right,
	/// up and forward).
	/// </summary>
	static CameraAction Shot(string name, CameraAction.ACTIVATION on, Vector3 centre, Vector3 size, Vector3 start, Vector3 offset)
	{
		GameObject go = Build.Root(name);
		go.transform.position = centre;
		Build.Child(go.transform, "campoint").transform.localPosition = start * SCALE;
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = size * SCALE;
		CameraAction shot = go.AddComponent<CameraAction>();
		shot.activation_method = on;
		shot.launch_rarity = 50;
		shot.showtime = 10;
		shot.offset = offset;
		return shot;
	}
}
