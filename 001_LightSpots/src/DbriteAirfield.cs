/*
 * Builds the runway outline for the radar once, from the airfield of Game or else MMBase. Every
 * frame it rescales the outline with the radar zoom while keeping the line width constant on
 * screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class DbriteAirfield : MonoBehaviour {

	RenderLine rl;
	Dbrite db;
	Airfield af;
	bool fieldsetup;
	List<Vector3> pos;

	void Start () 
	{
		db=Dbrite.instance;
		pos=new List<Vector3>();
		rl=GetComponent<RenderLine>();
	}
	
	void Update () 
	{
		if (Game.instance!=null)
		{
			af=Game.instance.airfield;
		}
		else
		{
			af=MMBase.instance.af;
		}
		
		if (af!=null)
		{
			if (!fieldsetup)
			{
				fieldsetup=true;

				int rdcnt=af.roads.Count;
				
				//fill LineRenderer.points with all runway lines
				for (int i=0;i<rdcnt;i++)
				{
					Road rd=af.roads[i];
					if (rd.type==Road.ROAD_TYPE.RT_RUNWAY || rd.type==Road.ROAD_TYPE.RT_RUNWAY_END)
					{
						int rdpcnt=rd.points.Count;
						for (int j=0;j<rdpcnt;j++)
						{
							Vector3 p=rd.points[j];
							// y is negated to match the flipped y of plane tags; each road's last
							// point gets z -1 and the others 0, marking where one road ends in the
							// shared list.
							p.y=-p.y;
							if (rd.points.Count-1==j)
							{
								p.z=-1f;
							}
							else
							{
								p.z=0f;
							}
							pos.Add(p);
						}
					}
				}
				
				rl.points=pos;
				
				rl.SetupLineRenderer();
			}
			
		}
		
		transform.localScale=Vector3.one*db.zoom;
		
		// Dividing by zoom cancels the transform scale: zoom 0.01 and winzoom 0.1 give 3000 local
		// units, 30 after scaling.
		float lw=3f/db.winzoom/db.zoom;
		if (rl.width!=lw)
		{
			rl.width=lw;
			rl.SetupLineRenderer();
		}
	}
}
