/*
 * Highlights roads named in a command string, and turns a right-click on the radar into a road
 * name appended to the command. DrawRoad fills the shared point list from the parsed names.
 * SearchRoad finds the nearest taxiway, or runway plus crossing, and passes it to the command
 * window. Update keeps the highlight scaled with the radar zoom.
 */
using UnityEngine;
using System.Collections.Generic;

public class AdirsDetect : MonoBehaviour
{
	RenderLine linefield;
	Adirs adirs;
	Airfield af;
	List<Vector3> pos;
	public float linew;
	public Road selected;
	public static string adirs_roads;
	void Start()
	{
		adirs_roads=string.Empty;
		adirs=Adirs.instance;
		pos=new List<Vector3>();
		linefield=GetComponent<RenderLine>();
		if (Game.instance==null)
		{
			af=MMBase.instance.af;
		} else
		{
			af=Game.instance.airfield;
		}
	}

	public void DrawRoad(string sroads, bool runway)
	{
		// Runs Start itself if DrawRoad is called before Unity has started this component.
		if (linefield==null)
			Start();
		// For example, "A B VIA C" becomes A, B, C; names that match no road, and repeated roads,
		// are skipped.
		sroads=sroads.Replace(" VIA",string.Empty);
		sroads=sroads.Replace(" AT",string.Empty);
		string[] roads=sroads.Split(new char[]{' '},System.StringSplitOptions.RemoveEmptyEntries);
		// After the first draw, linefield.points and pos are the same list, so this also empties
		// pos.
		linefield.points.Clear();
		if (roads.Length==0)
		{
			linefield.SetupLineRenderer();
			return;
		}
		List<Road> found=new List<Road>();
		for (int i=0;i<roads.Length;i++)
		{
			Road r=af.GetRoad(roads[i]);
			if (r!=null)
				if (!found.Contains(r)) found.Add(r);
		}
		if (found.Count==0)
		{
			Debug.Log("roads==0");
			linefield.SetupLineRenderer();
			return;
		}
		// With a runway and a second road, only the part of the first road past their crossing is
		// drawn.
		if (runway && found.Count>1)
		{
			Debug.Log("Runway with AT!: "+found[0].name+" , "+found[1].name);
			Vector3 p;
			Road r1=found[0];
			Road r2=found[1];
			Vector3 crosspos=Vector3.zero;
			float dist=99999f;
			for (int i=0;i<r1.crosses.Count;i++)
			{
				if (r1.crosses[i].cross==r2)
				{
					crosspos=r1.crosses[i].contact;
				}
			}
			bool crossends=false;
			// A zero contact is treated as no crossing, and then the whole road is drawn.
			if (crosspos==Vector3.zero)
			{
				crossends=true;
			}
			int cnt=r1.points.Count-1;
			// Distances to the crossing shrink until the nearest point, and output starts once
			// they grow. For distances 50, 30, 10, 20, 40, only the point at 40 and the final
			// point are added.
			for (int i=0;i<cnt;i++)
			{
				if (crossends)
				{
					p=r1.points[i];
					p.y=-p.y;
					p.z=0f;
					pos.Add(p);
				} else
				{
					float dp=Vector3.Distance(r1.points[i],crosspos);
					if (dp>dist)
					{ crossends=true; } else
					{
						dist=dp;
					}
				}
			}
			p=r1.points[cnt];
			p.y=-p.y;
			p.z=-1;
			pos.Add(p);
		} else
		{
			int rcnt=found.Count;
			for (int r=0;r<rcnt;r++)
			{
				Road road=found[r];
				// Otherwise each road is sampled every fifth point, as in AdirsAirfield.
				int cnt=road.points.Count-5;
				for (int i=0;i<cnt;i+=5)
				{
					Vector3 p;
					p=road.points[i];
					p.y=-p.y;
					p.z=0f;
					pos.Add(p);
				}
				Vector3 v=road.points[road.points.Count-1];
				v.y=-v.y;
				v.z=-1;
				pos.Add(v);
			}
		}
		linefield.points=pos;
		linefield.SetupLineRenderer();
	}
	/// <summary>
	/// Without Game the command text is empty and the method returns at once, so the cmdwin calls
	/// below run only in Game.
	/// </summary>
	public void SearchRoad(Vector3 cp)
	{
		selected=null;
		if (Game.instance!=null)
		{
			af=Game.instance.airfield;
		} else
			if (MMBase.instance!=null)
		{
			af=MMBase.instance.af;
		}
		int cnt=af.roads.Count;
		float dist=500f;
		cp.z=0f;
		bool runway=false;
		string input=Game.instance!=null?Game.instance.cmdwin.if_cmd.text:string.Empty;
		int len=input.Length;
		if (len<10)
		{
			return;
		}
		// One trailing space is ignored; a command ending in "UNWAY" searches runways instead of
		// taxiways.
		if (input[len-1]==' ')len--;
		if (input[len-1]=='Y')
			if (input[len-2]=='A')
				if (input[len-3]=='W')
					if (input[len-4]=='N')
						if (input[len-5]=='U')
						{
			runway=true;
		}
		Road.ROAD_TYPE wanted=Road.ROAD_TYPE.RT_TAXIWAY;
		if (runway) wanted=Road.ROAD_TYPE.RT_RUNWAY;
		for (int i=0;i<cnt;i++)
		{
			Road r=af.roads[i];
			if (r.type==wanted)
			{
				Vector3 p;
				// Checks every third point within 500 of the click; for runways only the first
				// half of the points is checked.
				int cn=r.points.Count-5;
				if (runway)
					cn/=2;
				for (int j=0;j<cn;j+=3)
				{
					p=r.points[j];
					p.y=-p.y;
					p.z=0f;
					float d=Vector3.Distance(p,cp);
					if (d<dist)
					{
						dist=d;
						selected=r;
					}
				}
			}
		}
		if (selected!=null)
		{
			if (runway)
			{
				dist=99999f;
				// Stays -1 only when the runway has no crossings, and then it is added without
				// one.
				int nearestcross=-1;
				Vector3 cpos;
				for (int i=0;i<selected.crosses.Count;i++)
				{
					cpos=selected.crosses[i].contact;
					cpos.y=-cpos.y;
					cpos.z=0f;
					float d=Vector3.Distance(cpos,cp);
					if (d<dist)
					{
						dist=d;
						nearestcross=i;
					}
				}
				if (nearestcross>=0)
				{
					Game.instance.cmdwin.AddRunway(selected.name,selected.crosses[nearestcross].cross.name);
				} else
				{
					Game.instance.cmdwin.AddRunway(selected.name,null);
				}
			} else
			{
				Game.instance.cmdwin.AddViaRoad(selected.name);
			}
		}
	}
	void Update()
	{
		if (Game.instance==null)
		{
			af=MMBase.instance.af;
		} else
		{
			af=Game.instance.airfield;
		}
		if (af!=null)
		{
			transform.localScale=Vector3.one*adirs.zoom;
			float width=linew/adirs.winzoom/adirs.zoom;
			// Width is refreshed only while a road is selected.
			if (width!=linefield.width && selected!=null)
			{
				linefield.width=width;
				linefield.SetupLineRenderer();
			}
		}
	}
}
