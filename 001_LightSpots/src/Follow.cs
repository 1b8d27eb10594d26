/*
 * Controls the main camera. Start applies the Settings choices for image effects and texture
 * quality, and records the home position and rotation. Update skips while loading or fast-starting
 * and aims depth-of-field. Only when no CameraDirector shot is running does it call FreeTurn,
 * which handles scroll zoom plus one of three modes. These are freecam flight with WASD and
 * right-drag look, orbiting with middle-drag that eases back home, and following the static target
 * from target_pos. target, target_pos and look_pos are static, shared with any code that sets
 * them.
 */
using UnityEngine;

public class Follow : MonoBehaviour
{
	private float fov;
	private GameObject[] block_zoom;
	public float fovmin;
	public float fovmax;
	public bool freecam;
	public bool freelook;
	public static Transform target;
	Vector3 strpos;

	Vector2 prevtouch;
	Quaternion deflook;
	public static Vector3 target_pos;
	public static Vector3 look_pos,clook_pos;

	Settings st;
	UnityStandardAssets.ImageEffects.DepthOfField eff_dof;
	UnityStandardAssets.ImageEffects.Bloom eff_bloom;
	UnityStandardAssets.ImageEffects.ScreenSpaceAmbientOcclusion eff_ssao;
	UnityStandardAssets.ImageEffects.Antialiasing eff_anti;
	UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration eff_chrome;
	UnityStandardAssets.ImageEffects.SunShafts eff_sunshaft;
	float spd = 40;
	// Use this for initialization
	void Start ()
	{
		// Scroll zoom is ignored while the touched object is any object tagged "blocker".
		block_zoom = GameObject.FindGameObjectsWithTag ("blocker");
		st = Settings.instance;
		eff_dof = GetComponent<UnityStandardAssets.ImageEffects.DepthOfField>();
		eff_bloom = GetComponent<UnityStandardAssets.ImageEffects.Bloom>();
		eff_ssao = GetComponent<UnityStandardAssets.ImageEffects.ScreenSpaceAmbientOcclusion>();
		eff_anti = GetComponent<UnityStandardAssets.ImageEffects.Antialiasing>();
		eff_chrome = GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>();
		eff_sunshaft = GetComponent<UnityStandardAssets.ImageEffects.SunShafts>();
		eff_dof.enabled = st.chk_dof;
		eff_ssao.enabled = st.chk_ssao;
		eff_chrome.enabled = st.chk_chrome;
		eff_sunshaft.enabled = st.chk_sunshaft;
		// Index 0 turns antialiasing off and 1 to 3 choose its mode. Any other value keeps the
		// component's own setting.
		if (st.dd_gfx_antialias == 0) {
			eff_anti.enabled=false;
		} else
		if(st.dd_gfx_antialias == 1) {
			eff_anti.mode = UnityStandardAssets.ImageEffects.AAMode.FXAA3Console;
		} else
		if(st.dd_gfx_antialias == 2)
		{ 
			eff_anti.mode = UnityStandardAssets.ImageEffects.AAMode.SSAA;

		} else
		if(st.dd_gfx_antialias == 3)
		{
			eff_anti.mode = UnityStandardAssets.ImageEffects.AAMode.DLAA;
		}

		// Index 0 disables bloom, 1 gives intensity 0.2 and 2 gives 0.6.
		if (st.dd_gfx_bloom == 0) {
			eff_bloom.enabled = false;
		} else
		if (st.dd_gfx_bloom == 1) {
			eff_bloom.bloomIntensity = 0.2f;
		} else
		if (st.dd_gfx_bloom == 2) {
			eff_bloom.bloomIntensity = 0.6f;
		}
		// Texture and reflection settings apply only when quality is 3. Texture index 0 sets a
		// limit of 2, a quarter resolution, while index 2 keeps full resolution.
		if (st.quality == 3) {
			if (st.dd_gfx_tex == 0) {
				QualitySettings.masterTextureLimit = 2;
			} else if (st.dd_gfx_tex == 1) {
				QualitySettings.masterTextureLimit = 1;
			} else	if (st.dd_gfx_tex == 2) {
				QualitySettings.masterTextureLimit = 0;
			}
			QualitySettings.realtimeReflectionProbes = st.chk_reflection;
		}
		eff_dof.maxBlurSize = 1;
		eff_dof.highResolution = true;
		freecam = false;
		Application.targetFrameRate = 999;
		// strpos is the home position that orbit mode eases back to, and target_pos starts there
		// too.
		strpos = transform.position;
		fov = GetComponent<Camera>().fieldOfView;
		deflook = transform.rotation;
		target_pos = strpos;
	}
	bool isZoomable()
	{
		for (int i=0; i<block_zoom.Length; i++)
			if (Control.touching == block_zoom [i])
				return false;
		return true;
	}
	public void FreeTurn ()
	{
		// A middle click releases the followed target, but only while cmdwin.cap is null.
		if (Input.GetMouseButtonDown (2) && Game.instance.cmdwin.cap==null)
			target = null;
		if (isZoomable() && Input.GetAxis ("Mouse ScrollWheel") != 0) {
			// Each scroll step changes fov by 4, widening when scrolling down, clamped to
			// fovmin..fovmax.
			fov += (Input.GetAxis ("Mouse ScrollWheel") < 0 ? 1 : -1) * 4;
			if (fov > fovmax)
				fov = fovmax;
			if (fov < fovmin)
				fov = fovmin;
			GetComponent<Camera>().fieldOfView = fov;
		}
		if (freecam) {

			Vector3 m_pos = transform.position;
			if(Input.GetKey(KeyCode.UpArrow)||Input.GetKey(KeyCode.W))
			{m_pos += transform.forward * Time.deltaTime * spd;}
			if(Input.GetKey(KeyCode.DownArrow)||Input.GetKey(KeyCode.S))
			{m_pos -= transform.forward * Time.deltaTime * spd;}
			if(Input.GetKey(KeyCode.LeftArrow)||Input.GetKey(KeyCode.A))
			{m_pos -= transform.right * Time.deltaTime * spd;}
			if(Input.GetKey(KeyCode.RightArrow)||Input.GetKey(KeyCode.D))
			{m_pos += transform.right * Time.deltaTime * spd;}
			// A drag across the full screen width turns the camera 200 degrees.
			if (Input.GetMouseButton (1)) {
				transform.RotateAround (m_pos, Vector3.up,
				         (Control.touch.x - prevtouch.x) / Screen.width * 200);
				transform.RotateAround (m_pos, transform.right,
				         - (Control.touch.y - prevtouch.y) / Screen.height * 200);
			}
			transform.position = m_pos;
		} else if (target == null) {
			Vector3 m_pos = transform.position;
			if (Input.GetMouseButton (2)) {
				transform.RotateAround (m_pos, Vector3.up,
				         (Control.touch.x - prevtouch.x) / Screen.width * 200);
				// eulerAngles.x runs 0..360, so it is mapped to -180..180 before clamping pitch to
				// [-60,70]. Example: 350 becomes -10. A drag of half the screen height upward asks
				// for -110, which clamps to -60, so the camera rotates by -50.
				float rx = transform.eulerAngles.x;	
				if (rx >= 180)
					rx -= 360;
				if (rx <= -180)
					rx += 360;
				float nrx = rx - (Control.touch.y - prevtouch.y) / Screen.height * 200;
				if (nrx > 70)
					nrx = 70;
				if (nrx < -60)
					nrx = -60;
				transform.RotateAround (m_pos, transform.right,
				         nrx - rx);
				// Storing the rotation here lets the camera keep its new orientation after the
				// button is released.
				deflook = transform.rotation;
				
			}
			if ( Input.GetMouseButtonDown (1))
				freelook = false;
			// With no middle drag, the camera eases toward strpos and deflook at a rate of
			// 2*deltaTime per frame.
			if (!Input.GetMouseButton (2)) {
				Vector3 oldpos = transform.position;
				transform.position = (oldpos + (strpos - oldpos) * Time.deltaTime * 2);
				transform.rotation = Quaternion.Lerp (transform.rotation, deflook, Time.deltaTime * 2);
			}
		} else if (target != null) {
			look_pos = target.position;

				Vector3 oldpos = transform.position;
				// Position eases toward target_pos at deltaTime per frame. Rotation blends
				// 1.5*deltaTime of the way toward facing the target.
				transform.position = (oldpos + (target_pos - oldpos) * Time.deltaTime);
				Quaternion oldrot = transform.rotation;
				transform.LookAt(look_pos);
				transform.rotation = Quaternion.Lerp (oldrot, transform.rotation, Time.deltaTime * 1.5f);

		}
		// prevtouch is saved after every call so the next drag delta covers one frame.
		prevtouch = Control.touch;
	}

	// Update is called once per frame
	void Update () {
		if (Game.instance.loading) return;
		if ( Game.instance.faststart) return;
	if (st.chk_dof) {
			// With a target, focus locks onto it. Otherwise focus comes from a ray through the
			// screen centre.
			if (target) {
				eff_dof.focalTransform = target;
				eff_dof.focalSize = 0.5f;
				eff_dof.aperture = 0.5f;
			} else {
				eff_dof.focalTransform = null;
				RaycastHit hit;
				var center = Vector3.zero;
				center.x = Screen.width/2;
				center.y = Screen.height/2;
				Ray ray = Camera.main.ScreenPointToRay(center);
				if (Physics.Raycast (ray, out hit)) {
						// Example: a hit at 20 gives focalLength 32. Hits at 100 or more, and
						// misses, give 100.
						if(hit.distance<100)
							eff_dof.focalLength = hit.distance*1.6f; 
						else
							eff_dof.focalLength = 100;
				} else {
							eff_dof.focalLength = 100;
					}
				// At fovmin this gives focalSize 0.5 and aperture 0.6, and at fovmax 1.5 and 0.4.
				eff_dof.focalSize =  (fov-fovmin) / (fovmax - fovmin)+0.5f;
				eff_dof.aperture = 0.6f - (fov - fovmin) / (fovmax - fovmin)*0.2f;
			}
		}
		// While a CameraAction shot runs, FreeTurn is skipped so that shot alone moves the camera.
		if (CameraDirector.instance.current != null) return;
		FreeTurn ();
	}
}
