/*
 * Draws extended centre lines for the runways Settings marks as approach runways. They are rebuilt
 * whenever Settings.needrunwaysetup is positive and scaled like the other radar layers.
 */
using UnityEngine;
using System.Collections.Generic;

//connected to 'ILS' prefab
public class DbriteILS : MonoBehaviour {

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
			if (!fieldsetup || Settings.instance.needrunwaysetup>0)
			{
				fieldsetup=true;

				int rdcnt=af.runways.Count;
				// Cleared on each rebuild so runways no longer marked for approach drop out.
				pos.Clear();

				//fill LineRenderer.points with all runway lines
				for (int i=0;i<rdcnt;i++)
				{
					Road rd=af.runways[i];
					if (Settings.instance.isAppRunway(rd.name))
					{
						//approach longitude line
						int rdpcnt=rd.points.Count;
						// Starts at the runway's middle point and heads away from its last point.
						// Points are laid one mile apart from mile 1 to mile 15, 15 per runway,
						// with z alternating 0 and -1 and the final point -1.
						Vector3 p=rd.points[rdpcnt/2];
						Vector3 dir=p-rd.points[rdpcnt-1];
						dir.Normalize();
						float linelen=TM.milesToFeet(1f);
						float px=p.x+dir.x*TM.feetToPx(linelen);
						float py=p.y+dir.y*TM.feetToPx(linelen);

						for (int j=0;j<6+8;j++)
						{
							pos.Add(new Vector3(px,-py,(((j&1)<1)?0:-1)));
							px+=dir.x*TM.feetToPx(linelen);
							py+=dir.y*TM.feetToPx(linelen);
						}
						pos.Add(new Vector3(px,-py,-1f));
					}
				}

				rl.points=pos;
				rl.SetupLineRenderer();
			}
			
		}
		
		transform.localScale=Vector3.one*db.zoom;
		
		// As with the outline, dividing by zoom keeps the drawn width fixed on screen, here 4.5
		// units scaled by winzoom.
		float lw=4.5f/db.winzoom/db.zoom;
		if (rl.width!=lw)
		{
			rl.width=lw;
			rl.SetupLineRenderer();
		}
	}
}
