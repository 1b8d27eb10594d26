/*
 * Builds four circles of radius 5, 10, 15 and 20 miles once in Start, each sampled every 8
 * degrees, and rescales them each frame with the radar zoom at a fixed screen width.
 */
using UnityEngine;
using System.Collections.Generic;


//distance circles at 5,10,15,20
public class DbriteRings : MonoBehaviour 
{
	RenderLine rl;
	Dbrite db;
	List<Vector3> pos;

	void Start () 
	{
		db=Dbrite.instance;

		pos=new List<Vector3>();
		for (int i=0;i<4;i++)
		{
			float x=0;
			float y=0;
			x=Mathf.Cos(0f)*(i+1)*TM.milesToFeet(5f);
			y=Mathf.Sin(0f)*(i+1)*TM.milesToFeet(5f);
			for (int j=0;j<360/8+1;j++)
			{
				pos.Add(new Vector3(x,y,0f));
				x=Mathf.Cos(j*Mathf.PI/180*8)*(i+1)*TM.milesToFeet(5f);
				y=Mathf.Sin(j*Mathf.PI/180*8)*(i+1)*TM.milesToFeet(5f);
			}
			// After the loop x and y hold the 360-degree point, so each ring closes on its start
			// and is flagged with z -1.
			pos.Add(new Vector3(x,y,-1f));
		}
		rl=GetComponent<RenderLine>();
		rl.points=pos;
		rl.SetupLineRenderer();
	}
	
	void Update () 
	{
		transform.localScale=Vector3.one*db.zoom;

		float lw=2.25f/db.winzoom/db.zoom;
		if (rl.width!=lw)
		{
			rl.width=lw;
			rl.SetupLineRenderer();
		}

	}
}
