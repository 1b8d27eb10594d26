/*
 * A ground radar window: one marker per airplane on a scrollable, zoomable map, with the current
 * plane's taxi route and terminal lines drawn over it. Airplane markers are created by Add and
 * parented under planesroot. Each frame, Update reads mouse input on the window content to zoom,
 * pan, select a plane or rotate its data tag, and then redraws the lines for the remembered plane.
 * The values zoom, winzoom, fontzoom and mapsize live on the static instance, where AdirsItem,
 * AdirsAirfield and AdirsDetect read them. Update does nothing until either Game or MMBase
 * supplies an airfield.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class Adirs : MonoBehaviour
{
	public GameObject prefab_plane;
	public GameObject visible_airfield;
	public GameObject visible_ils;
	public Transform cursor;
	public Transform terminal_marker;
	public Transform planesroot;
	/// <summary>
	/// Set in Awake, so the other radar components must not read it before that.
	/// </summary>
	public static Adirs instance;
	public RenderLine route;
	public RenderLine termlines;
	public AdirsDetect detector;
	/// <summary>
	/// Map-to-radar scale, clamped in HandleButtons to 0.01/mapsize..1/mapsize; for example,
	/// mapsize 4 allows 0.0025 to 0.25.
	/// </summary>
	public float zoom=0.005f;
	/// <summary>
	/// One tenth of the larger content scale, recomputed every frame; marker sizes and line widths
	/// are divided by it so they keep a steady on-screen size.
	/// </summary>
	public float winzoom=0.005f;
	public float fontzoom=1f;
	public float mapsize;
	public bool modev2=true;
	/// <summary>
	/// Pan bound in OffsetMap, multiplied there by zoom*winzoom.
	/// </summary>
	float limit=4500;
	/// <summary>
	/// Data tag being turned with a right drag, and the drag's start point in unscaled map units.
	/// </summary>
	AdirsItem rotplane;
	Vector3 ronstart;
	/// <summary>
	/// Plane whose lines are drawn; it outlives the selection until the plane climbs above 5 or, in
	/// a network game, belongs to another controller.
	/// </summary>
	public Airplane prevplane=null;
	Road prevglobalterm;
	/// <summary>
	/// The AdirsItem gets its link and name here, before its own Start runs; the tutorial hint
	/// appears only in Game mode.
	/// </summary>
	public AdirsItem Add(Airplane ap)
	{
		if (Game.instance!=null && Tutorial.instance.isWorks()) Tutorial.instance.AddTut("ADIRS","This is your radar to see the ground movement. Use your mouse's scroll wheel to zoom in and out,the left mouse drag to move the radar and the right button to move the airplane datatags.",2);
		GameObject go=(GameObject)Instantiate(prefab_plane,planesroot.position,Quaternion.identity);
		go.GetComponent<AdirsItem>().link=ap;
		go.GetComponent<AdirsItem>().txt_name.text=ap._name;
		go.transform.parent=planesroot;
		return go.GetComponent<AdirsItem>();
	}
	public void Remove(AdirsItem di)
	{
		if (di!=null)
			Destroy(di.gameObject);
	}
	window win;
	int firstmove;
	void Awake()
	{
		prevplane=null;
		instance=this;
		win=GetComponent<window>();
		// A ten-frame countdown: while it is 4 to 1 the saved window state is loaded, and a tag
		// drag is cancelled during every counted frame.
		firstmove=10;
		cursor.localScale=Vector3.zero;
		transform.FindChild("btn_compass").gameObject.SetActive(false);
	}
	/// <summary>
	/// For example, content scale (30, 20) gives winzoom 3.
	/// </summary>
	void updatewinzoom()
	{
		float maxX=win.content.localScale.x;
		float maxY=win.content.localScale.y;
		if (maxX>maxY)
			winzoom=maxX/10f; else
				winzoom=maxY/10f;
	}
	void Start()
	{
		updatewinzoom();
	}
	Vector3 ConvertGlobalToLocal(Vector3 p)
	{
		return p;
	}
	/// <summary>
	/// Converts the pointer into content-local units times 100, then shrinks the axis with the
	/// smaller scale by the ratio. For scale (30, 20), a local point (0.1, 0.1) becomes (10, 6.67).
	/// It also moves the cursor to that point as a side effect.
	/// </summary>
	Vector3 DecodeTouch()
	{
		Vector3 t=Control.touching_pos;
		t=win.content.transform.InverseTransformPoint(t);
		t.x*=100f;
		t.y*=100f;
		if (win.content.localScale.x>win.content.localScale.y)
			t.y*=win.content.localScale.y/win.content.localScale.x; else
				t.x*=win.content.localScale.x/win.content.localScale.y;
		t.z=cursor.localPosition.z;
		cursor.localPosition=t;
		return t;
	}
	/// <summary>
	/// Zoom-in multiplies by 1.25 and zoom-out by 0.75, so one of each leaves 0.9375 of the start.
	/// Font size is clamped to 0.5..1.5.
	/// </summary>
	void HandleButtons(string btn)
	{
		bool zoomed=false;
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
		float old=zoom;
		if (btn=="btn_zoom_in")
		{
			zoom*=1.25f;
			if (Game.instance==null && zoom>0.015f) zoom=0.015f;
			zoomed=true;
		}
		if (btn=="btn_zoom_out")
		{
			zoom*=0.75f;
			zoomed=true;
		}
		if (zoom<0.01f/mapsize) zoom=0.01f/mapsize;
		if (zoom>1f/mapsize) zoom=1f/mapsize;
		// Shifts every map layer by the first layer's position times (zoom-old), in two separately
		// clamped steps; for example, position (10, 0) with zoom going from 0.01 to 0.0125 moves
		// by (0.025, 0).
		if (zoomed)
		{
			Transform office=planesroot.parent;
			Vector3 p=office.GetChild(0).localPosition;
			OffsetMap(p*-old,1f);
			OffsetMap(p*zoom,1f);
		}
		if (fontzoom<0.5f) fontzoom=0.5f;
		if (fontzoom>1.5f) fontzoom=1.5f;
	}
	Vector3 prev_pos;
	bool moving;
	public void Update()
	{
		if (Game.instance!=null)
		{
			af=Game.instance.airfield;
		} else
		if (MMBase.instance!=null)
		{
			af=MMBase.instance.af;
		} else
		return;
		updatewinzoom();
		if (firstmove>0)
		{
			if (firstmove<5)
				win.LoadState("adirs",200f,200f);
			firstmove--;
			rotplane=null;
		}
		// Input counts only while the pointer's touched object is this window's content.
		if (Control.touching==win.content.gameObject)
		{
			// A negative wheel offset zooms in, a positive one zooms out.
			if (Control.zoom_offset<0)
			{
				HandleButtons("btn_zoom_in");
			} else
				if (Control.zoom_offset>0)
				{
					HandleButtons("btn_zoom_out");
				}
			if (Control.touch_press || Control.touch_rpress)
			{
				Vector3 p=DecodeTouch();
				prev_pos=p;
				p-=planesroot.transform.localPosition;
				moving=true;
				// Pick radius is 5/winzoom content units, divided by zoom outside Game. The loop
				// shrinks dist at each hit, so the nearest marker inside the radius wins.
				float dist=1f/winzoom*5f;
				if (Game.instance==null)
				{
					dist/=zoom;
				}
				Airplane closest=null;
				AdirsItem closestr=null;
				for (int i=0;i<planesroot.childCount;i++)
				{
					AdirsItem di=planesroot.GetChild(i).GetComponent<AdirsItem>();
					if (di!=null)
					{
						Vector3 pos=di.transform.localPosition;
						// Copying z makes the distance purely planar.
						p.z=pos.z;
						float d=Vector3.Distance(p,pos);
						if (d<dist)
						{
							dist=d;
							closestr=di;
							closest=di.link;
						}
					}
				}
				if (closest!=null)
				{
					// A left press selects the plane; a right press on it starts turning its tag.
					if (Control.touch_press)
					{
						Debug.Log("Clicked: "+closest._name);
						if (Game.instance==null)
						{
							MMBase.instance.SelectPlane(closest._name);
						} else
						{
							Game.instance.cmdwin.SetPlane(closest._name);
						}
					} else
						if (Control.touch_rpress)
						{
							rotplane=closestr;
							// Stored in map units, dividing by zoom, so a zoom during the drag
							// does not move the anchor.
							ronstart=(DecodeTouch()-planesroot.transform.localPosition)/zoom;
						}
				}
			} else
				if (Control.touch_on && moving)
				{
					// Pans by the movement since the last frame; moving is set only by a press on
					// the content, so a drag begun elsewhere does not pan.
					Vector3 p=DecodeTouch();
					Vector3 offset=p-prev_pos;
					prev_pos=p;
					OffsetMap(offset,1f);
				} else
				{
					moving=false;
				}
			if (Control.touch_ron && rotplane)
			{
				Vector3 p=(DecodeTouch()-planesroot.transform.localPosition)/zoom;
				// Turns the tag only after the drag exceeds 5/zoom map units, which is 5 content
				// units.
				if ((ronstart-p).magnitude>5f/zoom)
				{
					rotplane.rotoffset=TM.CalcDir(ronstart,p);
				}
			} else
			{
				rotplane=null;
			}
			// A right press away from any plane hands the point to the detector to pick a road.
			if (Control.touch_rpress && rotplane==null)
			{
				Vector3 p=(DecodeTouch()-planesroot.transform.localPosition)/zoom;
				detector.SearchRoad(p);
			}
		}
		Airplane cap=null;
		if (Game.instance!=null)
		{
			cap=Game.instance.cmdwin.cap;
		} else
			if (MMBase.instance!=null)
			{
				cap=MMBase.instance.current_plane;
			}
		if (prevplane!=null && prevplane._alt>5f) prevplane=null;
		if ((prevplane!=null) && NetworkGameManager.instance && (Settings.instance.controller!=prevplane._owner))
			prevplane=null;
		if (cap!=null)
		{
			// Switching to another plane clears both line sets so old paths don't linger.
			if (prevplane!=null && prevplane!=cap)
			{
				route.points.Clear();
				route.SetupLineRenderer();
				termlines.points.Clear();
				termlines.SetupLineRenderer();
			}
			prevplane=cap;
		}
		if (prevplane!=null && prevplane._terminal!=null && prevplane._active && prevplane._action==Airplane.ACTIONS.ACTION_INCOMING && prevplane._alt<10f)
		{
			terminal_marker.gameObject.SetActive(true);
			// The marker sits on the middle point of the terminal road. Y is negated, as
			// everywhere on the radar, and z 30 places it at a fixed depth.
			Vector3 p=prevplane._terminal.points[prevplane._terminal.points.Count/2];
			p.x=p.x*zoom+planesroot.localPosition.x;
			p.y=-p.y*zoom+planesroot.localPosition.y;
			p.z=30f;
			terminal_marker.localScale=Vector3.one*5f/winzoom;
			terminal_marker.localPosition=p;
		} else
		{
			terminal_marker.gameObject.SetActive(false);
		}
		if (prevplane!=null && prevplane._route!=null && prevplane._route.Count>0 && prevplane._alt<10f)
		{
			// The line object is scaled by zoom, so a width of 1/winzoom/zoom keeps it constant on
			// screen; modev2 fixes it at 160 instead.
			route.transform.localScale=Vector3.one*zoom;
			float width=1f/winzoom/zoom;
			if (modev2) width=160f;
			// Points are rebuilt only when the route length changes; a width change alone just
			// re-sets up the renderer.
			if (route.points.Count!=prevplane._route.Count || width!=route.width)
			{
				route.width=width;
				if (route.points.Count!=prevplane._route.Count)
				{
					int cnt=prevplane._route.Count;
					route.points.Clear();
					for (int i=0;i<cnt;i++)
					{
						Vector3 p;
						p=new Vector3();
						p.Set(prevplane._route[i].x,-prevplane._route[i].y,prevplane._route[i].z);
						route.points.Add(p);
					}
				}
				route.SetupLineRenderer();
			}
			if (route.gameObject.activeInHierarchy==false)
			{
				route.gameObject.SetActive(true);
			}
		} else
		if (route.gameObject.activeInHierarchy)
		{
			route.points.Clear();
			route.SetupLineRenderer();
			route.gameObject.SetActive(false);
		}
		// Concatenates every airfield terminal whose filter equals the plane's global terminal
		// filter. Each road's last point gets z -1, the same pattern used by AdirsAirfield and
		// AdirsDetect.
		if (prevplane!=null && prevplane._globalterminal!=null && prevplane._action==Airplane.ACTIONS.ACTION_INCOMING)
		{
			termlines.transform.localScale=Vector3.one*zoom;
			float width=1f/winzoom/zoom;
			if (modev2) width=120f;
			// Rebuilds when the target terminal changes, when the list is empty or when the width
			// changes.
			if (prevglobalterm!=prevplane._globalterminal || termlines.points.Count<=0 || width!=termlines.width)
			{
				prevglobalterm=prevplane._globalterminal;
				termlines.width=width;
				termlines.points.Clear();
				for (int j=0;j<af.terminals.Count;j++)
				{
					Road road=af.terminals[j];
					if (prevplane._globalterminal.filter.Equals(road.filter))
					{
						int cnt=road.points.Count;
						for (int i=0;i<cnt;i++)
						{
							Vector3 p;
							p=new Vector3();
							if (i==cnt-1)
							{
								p.Set(road.points[i].x,-road.points[i].y,-1);
							} else
							{
								p.Set(road.points[i].x,-road.points[i].y,road.points[i].z);
							}
							termlines.points.Add(p);
						}
					}
					termlines.SetupLineRenderer();
				}
			}
			if (termlines.gameObject.activeInHierarchy==false)
			{
				termlines.gameObject.SetActive(true);
			}
		} else
		if (termlines.gameObject.activeInHierarchy)
		{
			termlines.points.Clear();
			termlines.SetupLineRenderer();
			termlines.gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Moves planesroot and its siblings together, keeping each z. X and y are clamped to
	/// ±limit*zoom*winzoom; for example, zoom 0.005 and winzoom 3 give ±67.5.
	/// </summary>
	void OffsetMap(Vector3 offset, float scaleoffset)
	{
		Transform office=planesroot.parent;
		float range=zoom*winzoom;
		for (int i=0;i<office.childCount;i++)
		{
			Vector3 t=office.GetChild(i).localPosition;
			float z=t.z;
			t=(t+offset)*scaleoffset;
			t.z=z;
			if (t.x<-limit*range) t.x=-limit*range;
			if (t.x>limit*range) t.x=limit*range;
			if (t.y<-limit*range) t.y=-limit*range;
			if (t.y>limit*range) t.y=limit*range;
			office.GetChild(i).localPosition=t;
		}
	}
	/// <summary>
	/// Launches the executable next to the data folder with "-adirs" and switches the in-game radar
	/// toggle off; it requires Game.instance.
	/// </summary>
	void StartPlugin()
	{
		System.Diagnostics.Process pr=new System.Diagnostics.Process();
		pr.StartInfo.FileName=Application.dataPath+"/../mmwindow/mmwindow.exe";
		pr.StartInfo.Arguments="-adirs";
		pr.StartInfo.CreateNoWindow=false;
		pr.StartInfo.UseShellExecute=false;
		pr.Start();
		pr.Dispose();
		Debug.LogWarning("Start adirs 2nd window");
		Game.instance.cmdwin.tgl_adirs.isOn=false;
	}
	Airfield af;
	void OnDestroy()
	{
		// Saved under the same key that Update loads.
		win.SaveState("adirs");
	}
}
