/*
 * Draws the aircraft radar in a window. Add spawns one DbriteItem tag per Airplane under
 * planesroot, and the airfield, ILS and ring layers read zoom, winzoom and fontzoom from the
 * static instance each frame. Update turns pointer input over the window content into zoom steps,
 * selection of the nearest tag, and right-drag rotation of a tag's label. It also raises
 * refreshpos for one frame every 3 scaled seconds so tags re-read plane positions. The saved
 * window layout is restored during the first frames and saved on destroy.
 */
using UnityEngine;

public class Dbrite : MonoBehaviour 
{
	public GameObject	prefab_plane;
	public GameObject	visible_airfield;
	public GameObject	visible_ils;
	
	public Transform cursor;				//red round thing for mouse
	public Transform planesroot;			//parent for all planes - datatags, runway lines, etc

	public static Dbrite instance;			
	
	public float zoom = 0.005f;				//zoom for the whole dbrite
	public float winzoom = 0.005f;			//this is used to scale icons to look equal. Represents current window's scale
	public float fontzoom = 1f;				//font/icon size scale
	private Vector3 offset;					//airport offset, equal to global 0,0

	private window win;						//this windows object
	private int firstmove;					//restore previous state first few frames
	public bool refreshpos;					//flag to re-read plane coordinates - each tick
	private float refreshtimer;

	private DbriteItem rotplane;
	private Vector3 ronstart;


	//Dbrite plane tag
	//aircraft info or outer markers just sprites. Changing zoom is cheap this way
	public DbriteItem Add(Airplane ap)
	{
		if (Game.instance!=null && Tutorial.instance.isWorks())
		{
			Tutorial.instance.AddTut("DBRITE","This radar will show you the planes before they land and after they take off. You can also see the extended center line of the active runways. Use your mouse's scroll wheel to zoom and the right button to move the airplane datatags.",4);
		}
		GameObject go=(GameObject)Instantiate(prefab_plane, planesroot.position, Quaternion.identity);
		DbriteItem di=go.GetComponent<DbriteItem>();
		di.link=ap;
		di.name=ap._name;
		di.txt_name.text=ap._name;
		go.transform.parent=planesroot;
		
		// Start and Update are called by hand so the tag has its child references and a position
		// on the frame it is created, not one frame later.
		di.Start();
		di.Update();//first-time positioning
		
		return go.GetComponent<DbriteItem>();
	}

	public void Remove(DbriteItem di)					
	{
		if (di!=null)
		{
			Destroy(di.gameObject);
		}
	}


	private void Awake()
	{
		// Other radar components and every DbriteItem read settings through this static, so the
		// last Dbrite to wake is the one they use.
		instance=this;		
		win=GetComponent<window>();
		// Counted down in Update; window state is loaded on the last four of these ten frames.
		firstmove=10;

		// Zero scale hides the cursor marker.
		cursor.localScale=Vector3.zero;
	}


	/// <summary>
	/// Sets winzoom to a tenth of the larger content axis scale, e.g. scale (2, 1.5) gives 0.2;
	/// tags and line widths divide by it to keep their on-screen size when the window is resized.
	/// </summary>
	private void updatewinzoom()
	{
		float sx=win.content.localScale.x;
		float sy=win.content.localScale.y;
		//equal icon size on all windows:
		if (sx>sy)
		{
			winzoom=sx/10;
		}
		else
		{
			winzoom=sy/10;
		}
	}

	void Start () 
	{
		updatewinzoom();
	}
	
	/// <summary>
	/// Maps the pointer into the content's local space scaled by 2000, then shrinks the axis with
	/// the smaller scale by the scale ratio; e.g. scale (2, 1) and local point (0.1, 0.1) give
	/// (200, 100).
	/// </summary>
	private Vector3 DecodeTouch()
	{
		Vector3 pos=Control.touching_pos;
		pos=win.content.transform.InverseTransformPoint(pos);
		
		pos.x*=2000;
		pos.y*=2000;
		
		if (win.content.localScale.x>win.content.localScale.y)
		{
			pos.y*=win.content.localScale.y/win.content.localScale.x;
		}
		else
		{
			pos.x*=win.content.localScale.x/win.content.localScale.y;
		}

		// Keeps the cursor's own depth so only x and y change.
		pos.z=cursor.localPosition.z;

		return pos;
	}

	void Update () 
	{
		updatewinzoom();		//in case the window resized

		if (Control.touching==win.content.gameObject)
		{
			// A negative scroll offset zooms in, a positive one zooms out.
			if (Control.zoom_offset<0)
			{
				HandleButtons("btn_zoom_in");
			}
			else
			if (Control.zoom_offset>0)
			{
				HandleButtons("btn_zoom_out");
			}

			if (Control.touch_press || Control.touch_rpress)
			{
				Vector3 pos=DecodeTouch();
				DbriteItem closestitem=null;

				cursor.localPosition=pos;
				
				// The pick radius shrinks as the window grows: winzoom 0.2 gives 500 units, and
				// tags farther away than that are ignored.
				float mindist=(1f/winzoom)*100;
				Airplane closest=null;
				for (int i=0;i<planesroot.childCount;i++)
				{
					DbriteItem item=planesroot.GetChild(i).GetComponent<DbriteItem>();
					if (item!=null)
					{
						// Matching z makes the distance purely planar.
						pos.z = item.transform.localPosition.z;
						float dist=Vector3.Distance(pos,item.transform.localPosition);
						if (dist<mindist)
						{
							mindist=dist;
							closest=item.link;
							closestitem=item;
						}
					}
				}
				if (closest!=null)
				{
					if (Control.touch_press)
					{
						Debug.Log("Clicked: "+closest._name);
						if (Game.instance!=null)
						{
							Game.instance.cmdwin.SetPlane(closest._name);
						}
						else
						if (MMBase.instance!=null)
						{
							MMBase.instance.SelectPlane(closest._name);
						}
					}
					else
					if (Control.touch_rpress)
					{
						rotplane=closestitem;
						// Stored relative to planesroot so the drag is measured in the same frame
						// as the tags.
						ronstart=DecodeTouch() - planesroot.transform.localPosition;
					}
				}
			}
		}

		// While the right button stays held, the grabbed tag's rotoffset follows the drag
		// direction once the drag exceeds 80 units; releasing drops the grab.
		if (Control.touch_ron && rotplane)
		{
			Vector3 ronend=DecodeTouch() - planesroot.transform.localPosition;
			if ((ronstart-ronend).magnitude>80f)
			{
				rotplane.rotoffset=TM.CalcDir(ronstart,ronend);
			}
		}
		else
		{
			rotplane=null;
		}

		//restore window position on first few frames
		if (firstmove>0)
		{
			// firstmove values 4 to 1 trigger a load, so the saved layout, or the -200,-200
			// default, is applied four times.
			if (firstmove<5)
			{
				win.LoadState("dbrite",-200f,-200f);
			}
			firstmove--;
		}

		//get new plane coordinates
		if (Game.instance!=null)
		{
			// The timer runs on simulation time, so at speedup 2 positions refresh every 1.5 real
			// seconds.
			refreshtimer-=Time.deltaTime*Game.instance.speedup;
		}
		else
		{
			refreshtimer-=Time.deltaTime*MMBase.instance.speedup;
		}

		if (refreshtimer<0)
		{
			// Stays true for one frame only; each DbriteItem copies its plane's position during
			// that frame.
			refreshpos=true;
			// Adding rather than resetting carries any overshoot into the next period.
			refreshtimer+=3f;		//update coords only every X seconds
		}
		else
		{
			refreshpos=false;
		}
	}

	/// <summary>
	/// Launches mmwindow.exe from a folder beside the data path with -dbrite and unchecks the
	/// in-game dbrite toggle; Dispose releases only the handle, not the launched process.
	/// </summary>
	private void StartPlugin()
	{
		System.Diagnostics.Process p=new System.Diagnostics.Process();
        p.StartInfo.FileName=Application.dataPath+"/../mmwindow/mmwindow.exe";
        p.StartInfo.Arguments="-dbrite";
        p.StartInfo.CreateNoWindow=false;
        p.StartInfo.UseShellExecute=false;
        p.Start();
        p.Dispose();
		Debug.LogWarning("Start dbirte 2nd window");

		Game.instance.cmdwin.tgl_dbrite.isOn=false;


	}

	void HandleButtons(string btn)
	{
		//miscellaneous
		if (btn=="btn_window")
		{
			StartPlugin();
		}
		if (btn=="btn_text_up")
		{
			fontzoom*=1.25f;
		}
		if (btn=="btn_text_down")
		{
			fontzoom*=0.75f;
		}
		// The steps are not inverse: one zoom in followed by one zoom out leaves zoom at 0.9375 of
		// its value.
		if (btn=="btn_zoom_in")
		{
			zoom=zoom*1.25f;
		}
		if (btn=="btn_zoom_out")
		{
			zoom=zoom*0.75f;
		}
		//limit zoom etc
		if (zoom < 0.007f)
		{
			zoom=0.007f;
		}
		if (zoom > 0.08f)
		{
			zoom=0.08f;
		}
		if (fontzoom<0.5f)
		{
			fontzoom=0.5f;
		}
		if (fontzoom>1.5f)
		{
			fontzoom=1.5f;
		}

		if (btn=="btn_vis")
		{
			visible_ils.SetActive(!visible_ils.activeInHierarchy);
		}
		if (btn=="btn_map")
		{
			visible_airfield.SetActive(!visible_airfield.activeInHierarchy);
		}
	
	}



	private void OnDestroy()
	{
		// Saved under the same "dbrite" key that LoadState reads.
		win.SaveState("dbrite");
	}


}
