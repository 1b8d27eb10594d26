/*
 * Runs one automatic camera shot tied to a trigger volume. OnTriggerStay collects active airplanes
 * inside the collider into pool, and OnTriggerExit takes them out. While idle, LateUpdate calls
 * TryActivate, which needs the camera button untoggled and CameraDirector free with its delay run
 * out. It then rolls a chance and picks the first pooled airplane matching activation_method.
 * During the shot the main camera eases toward an offset point beside that airplane and looks at
 * it. When the shot ends, CameraDirector.ResetCamera frees the director and restarts its delay.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraAction : MonoBehaviour {
	public enum ACTIVATION { START_MOVING, LANDING, TAKEOFF};
	public ACTIVATION activation_method;
	[Range(1,100)]
	public int launch_rarity;
	public Vector3 offset;
	public float showtime;
	public Vector3 follow_speed = Vector3.one;
	[Range(0,1)]
	public float rotation_speed=1;
	[Range(10,100)]
	public float fov;
	public bool dynamic_fov;
	public float dynamic_fov_base_distance;
	public Airplane airplane;
	public List<Airplane>pool; // at area
	private Vector3 str_campos,campos;
	private float playtimer;
	// Use this for initialization
	void Start () {	
		// Activate resets campos to this first-child position, so every shot starts its easing
		// from the same local point.
		str_campos = campos = transform.GetChild(0).localPosition;
		pool = new List<Airplane>(); 
		// While the button stays toggled, TryActivate returns at once, so no shot starts.
		Game.instance.cmdwin.btn_camera.toggled = true;
	}

	void TryActivate() {
		if ( Game.instance.cmdwin.btn_camera.toggled ) return;
		if ( CameraDirector.instance.current != null ) return;
		if ( CameraDirector.instance.timer > 0 ) return;
		// After a shot the airplane stays set, so this action won't fire again while that plane
		// remains in pool. Once it has left, the field is cleared and rolling resumes on a later
		// frame.
		if ( airplane != null ) // each effect can activate onces per airplane
		{
			if ( pool.Contains(airplane) ) return;
			airplane = null;
			return;
		}

		// Random.Range with ints excludes the upper bound, so roll is 0..99 and launch_rarity 100
		// passes every frame the other checks pass.
		int roll = Random.Range (0, 100);
		// Example: launch_rarity 10 passes on rolls 0..9, about one frame in ten.
		if (roll < launch_rarity) {
				// The airplane == null condition stops the loop at the first match in pool order.
				for(int i=0;i<pool.Count && airplane==null;i++)
				switch(activation_method)
				{
				case ACTIVATION.START_MOVING:
					if (pool[i]._route.Count > 0) // if route is assigned
								airplane = pool[i];
					break;
				case ACTIVATION.LANDING:
					if (pool[i]._state == Airplane.STATES.STATE_LAND) // if landing
								airplane = pool[i];
					break;
				case ACTIVATION.TAKEOFF:
					if (pool[i]._state == Airplane.STATES.STATE_TAKEOFFUP) // if takeoff
								airplane = pool[i];
					break;
				}
				if (airplane != null)
						Activate ();
		}
	}

	void Activate() {
		// Other CameraActions see current set and stay idle until ResetCamera clears it.
		CameraDirector.instance.current = this;
		playtimer = showtime;
		campos = str_campos;
	}

	// Update is called once per frame
	void LateUpdate () {
		if (playtimer > 0) {
			// Scaling by speedup makes showtime count in game time.
			playtimer -= Time.deltaTime * Game.instance.speedup;
			if(airplane!=null) {
								Vector3 trpos = airplane.transform.position;
								trpos += offset.x*airplane.transform.right; // offsetx
								trpos += offset.y*airplane.transform.up; // offsety
								trpos += offset.z*airplane.transform.forward; // offsetz
							    // The target is moved into this object's local space so it can be
							    // compared with the local campos one axis at a time.
							    trpos = transform.InverseTransformPoint(trpos);
							    // Each frame closes the fraction follow_speed*deltaTime of the
							    // gap. Example: gap 6, follow_speed.x 1, 60 fps gives a move of
							    // 0.1.
							    campos.x += (trpos.x-campos.x)*follow_speed.x*Time.deltaTime;
							    campos.y += (trpos.y-campos.y)*follow_speed.y*Time.deltaTime;
								campos.z += (trpos.z-campos.z)*follow_speed.z*Time.deltaTime;
								Camera.main.transform.position += (transform.TransformPoint(campos)-Camera.main.transform.position)*Time.deltaTime*2;
							   Camera.main.transform.LookAt(airplane.transform.position);
							   // Toggling the camera button, or capturing a different airplane,
							   // ends the shot at once. ResetCamera below then runs in the same
							   // frame.
							   if( Game.instance.cmdwin.btn_camera.toggled )
								 playtimer = -1;
							   if( Game.instance.cmdwin.cap != null )
								 if( Game.instance.cmdwin.cap != airplane)
								   playtimer = -1;
				}

			if (playtimer <= 0) {
				CameraDirector.instance.ResetCamera();
				}
		} else {
			TryActivate();
		}
	}

	void OnTriggerStay(Collider other) {
			// filter only airplanes
			Airplane plane = other.GetComponent<Airplane>();
			// Only active airplanes are considered, and the Contains check keeps duplicates out of
			// pool.
			if(plane!=null && plane._active)
			{
					bool pooled = pool.Contains(plane);
					if(plane._active && !pooled)
			  			 pool.Add(plane);
					if(pooled && !plane._active)
					   pool.Remove (plane);
			}
			
	}
	/// <summary>
	/// The airplane field is left set here; TryActivate clears it once the plane is no longer
	/// pooled.
	/// </summary>
	void OnTriggerExit(Collider other) {
			Airplane plane = other.GetComponent<Airplane>();
			if(plane!=null && pool.Contains(plane))
			   pool.Remove(plane);
	}
}
