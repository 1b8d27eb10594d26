/*
 * Drives a draggable, resizable window built from a title frame, background, content RectTransform
 * and corner sizer. Each LateUpdate it brings the window forward when touched and sets its depth
 * from its sibling index. It also recomputes the visible world bounds, applies drag or resize from
 * Control's touch state, and then rescales every part from width and height. Move clamps the
 * position inside screenmin/screenmax, so those bounds must already have been computed by
 * LateUpdate. SaveState and LoadState keep position and size in PlayerPrefs under a key prefix.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasWindow : MonoBehaviour {
	/// <summary>
	/// width and height are in window units, and the content sizeDelta is 100 times them. minx and
	/// miny are the lower limits while resizing.
	/// </summary>
	public float minx,miny,width,height;
	public Transform title_frame;
	public Transform title_bg;
	public RectTransform content;
	public Transform sizer;
	public Transform[] rightbuttons;
	public bool lock_x_scale,lock_y_scale,topcenter,autofullsize;
	[HideInInspector]
	public bool start_move,start_size;
	private Vector2 strpos;
	public Vector3 screenmin,screenmax;
	private int display;
	private Vector3 defw_frame;
	private Vector3 defw_bg;
	private Vector3 def_content;
	public Canvas mycanvas;
	private int ui_id;
	// Use this for initialization
	void Start () {
		defw_bg = title_bg.localScale;
		defw_frame = title_frame.localScale;
		// A width of 10 keeps title_frame at its original scale (see the scale math below).
		def_content = Vector3.one * 10; def_content.z = 1;
		ui_id = LayerMask.NameToLayer("UI");
		HandleButtons("");
	}
	/// <summary>
	/// Stores four floats under key+"_x", "_y", "_w" and "_h". Without Game.instance it does
	/// nothing.
	/// </summary>
	public void SaveState(string key)
	{
		if (Game.instance == null) return;
		Vector3 pos = transform.localPosition;
		PlayerPrefs.SetFloat (key + "_x", pos.x);
		PlayerPrefs.SetFloat (key + "_y", pos.y);
		PlayerPrefs.SetFloat (key + "_w", width);
		PlayerPrefs.SetFloat (key + "_h", height);
		PlayerPrefs.Save ();
	}
	/// <summary>
	/// defx and defy apply only when no position is saved, while width and height fall back to
	/// their current values. Move(Vector3.zero) then clamps the loaded position into the screen
	/// bounds.
	/// </summary>
	public void LoadState(string key,float defx,float defy)
	{
		if (Game.instance == null) return;
		Vector3 pos = transform.localPosition;
		pos.x = PlayerPrefs.GetFloat (key + "_x", defx);
		pos.y = PlayerPrefs.GetFloat (key + "_y", defy);
		width = PlayerPrefs.GetFloat (key + "_w",width);
		height = PlayerPrefs.GetFloat (key + "_h",height);
		transform.localPosition = pos;
		Move (Vector3.zero);
	}
		
	void HandleButtons(string btn) {
	}
	
	/// <summary>
	/// Clamps a screen-space point to [0,Screen.width] by [0,Screen.height] before it is converted
	/// to world space.
	/// </summary>
	Vector3 Limit(Vector3 p) {
		if (p.x > Screen.width)
						p.x = Screen.width;
		if (p.y > Screen.height)
						p.y = Screen.height;
		if (p.x < 0)
						p.x = 0;
		if (p.y < 0)
						p.y = 0;
		return p;
	}
	public void Move(Vector3 offset) {
		Vector3 p = transform.localPosition;
		p += offset;
		// The position is the window's top-left. The window reaches down by height, so the lower
		// limit on y includes height and the right limit subtracts width. Example: screenmin.x -20
		// keeps p.x at -15 or more.
		if(p.x<(screenmin.x+5)) p.x =screenmin.x+5;
		if(p.y<(screenmin.y+(height-4.9f))) p.y= (screenmin.y+(height-4.9f));
		if(p.x>(screenmax.x-width+5)) p.x=(screenmax.x-width+5);
		if(p.y>(screenmax.y-5.6f)) p.y=(screenmax.y-5.6f);
		transform.localPosition = p;
	}
	void MoveFrontMyWindow() {
			// A press on a UI-layer child of this window moves it to the second-to-last sibling
			// index.
			if (Control.touch_press && Control.touching != null && Control.touching.layer == ui_id && Control.touching.transform.parent == transform)
					  transform.SetSiblingIndex (transform.parent.childCount - 2); // set near last
	}
	// Update is called once per frame
	void LateUpdate ()
    {   Camera maincam = transform.parent.GetComponent<Camera>();
		MoveFrontMyWindow(); // move on front of other windows
		Vector3 p = transform.localPosition;
		// Example: sibling index 2 gives z 60. Later siblings sit closer to the camera.
		p.z = 90 - transform.GetSiblingIndex ()*15;  // sibling_index is the index to set on front of "Canvas Window"-s
		transform.localPosition = p;
		this.content.parent.GetComponent<Canvas>().planeDistance = p.z; // it needs only z distance, otherwise GraphicsRaycaster places the string by (x,y,z) - so z==0 (thats bad)
		// Both corners are taken at depth 50 as offsets from the camera position, and Move clamps
		// against them.
		screenmin = maincam.ScreenToWorldPoint (new Vector3 (0, 0, 50))- maincam.transform.position;
		screenmax = maincam.ScreenToWorldPoint (new Vector3 (Screen.width, Screen.height, 50))- maincam.transform.position;
		// A drag starts only when the press lands on the title frame and lasts while the touch is
		// held. strpos is reset every frame, so each delta covers just that frame's motion.
		if (Control.touch_press && Control.touching == title_frame.gameObject) {
						start_move = true;
						strpos = Limit (Control.touch);
				}
		if (Control.touch_on && start_move) {
						Vector3 endpos;
						Vector3 tpos = strpos;
						endpos= Limit (Control.touch);
						tpos = maincam.ScreenToWorldPoint (tpos)-maincam.transform.position;
						endpos = maincam.ScreenToWorldPoint (endpos)-maincam.transform.position;
						Vector3 delta = endpos - tpos;
						Move (delta);
						strpos = Limit (Control.touch);
				} else {
						start_move = false;
				}



		// Resizing works like dragging, but the press must land on the sizer.
		if (Control.touch_press && Control.touching == sizer.gameObject) {
						start_size = true;
						strpos = Limit (Control.touch);
				}
		if (Control.touch_on && start_size) {
						Vector3 endpos;
						Vector3 tpos = strpos;
						endpos = Limit (Control.touch);
						float cw;
						tpos = maincam.ScreenToWorldPoint (tpos);
						endpos = maincam.ScreenToWorldPoint (endpos);
						Vector3 delta = endpos - tpos;
						if(lock_x_scale) delta.x = 0;
						if(lock_y_scale) delta.y = 0;
						cw = width;
						width += delta.x;
						if (width < minx) width = minx;
						// Height shrinks when the touch moves up and grows when it moves down,
						// because the window hangs below its top edge.
						height -= delta.y;
						if (height < miny) height = miny;
						strpos = Limit (Control.touch);
						// cw becomes the width change left after clamping. Example: width 12, minx
						// 12, delta.x -2 clamps back to 12, so cw is 0 and the right buttons don't
						// move.
						cw = width - cw;
						for(int i=0;i<rightbuttons.Length;i++)
						{
							Vector3 rp = rightbuttons[i].transform.localPosition;
							rp.x += cw;
							rightbuttons[i].transform.localPosition =rp;
						}
						// A new size changes the limits, so the position is clamped again.
						Move (Vector3.zero);
				} else {
						start_size = false;
				}

		Vector3 scale = defw_frame;
		// Example: width 20 against the default 10 doubles the frame's x scale.
		scale.x = (width/(def_content.x)) * defw_frame.x;
		title_frame.localScale = scale;

		float framescale = scale.x;
		scale = defw_bg;
		// The background keeps the same scale gap to the frame that it had at start.
		scale.x = framescale - (defw_frame.x - defw_bg.x);
		title_bg.localScale = scale;

		scale = def_content;
		scale.x = width;
		scale.y = height;
		content.sizeDelta = new Vector2 (scale.x*100, scale.y*100);

		scale = transform.localPosition*100;
		scale.z = 0;
		// Example: width 10 gives sizeDelta.x 1000, so x shifts by 0. With topcenter, y is raised
		// by a fixed 500 instead of by half the height.
		scale.x += content.sizeDelta.x/2 - 500;
		if (topcenter)
						scale.y -= -500;
				else
						scale.y -= content.sizeDelta.y / 2 - 500;
		content.localPosition =scale;

		scale = sizer.localPosition;
		// This puts the sizer at the bottom-right corner. Example: width 10, height 10 gives
		// (4.75, -4.75).
		scale.x = width - 5-0.25f;
		scale.y = 5-height+0.25f;
		sizer.localPosition = scale;

		// This overrides height and position every frame after the layout above, so the new height
		// shapes the parts on the next frame. Example: a screen 1080 high gives height 21.6 and y
		// 5.8.
		if(autofullsize)
		{
			Vector3 mypos = Vector3.zero;
			mypos.z = 90;
			height = (Screen.height/50f);
			mypos.y = height/2-5;
			transform.localPosition = mypos;
		}
	}
}
