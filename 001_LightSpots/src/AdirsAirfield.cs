/*
 * Builds the static road map once, when the airfield first becomes available. Roads of the listed
 * types are sampled into one shared polyline, name labels are spawned as children, and the largest
 * road-end coordinate sets Adirs.mapsize. Every frame afterwards, the map is scaled by zoom and
 * its line width adjusted.
 */
using UnityEngine;
using System.Collections.Generic;

public class AdirsAirfield : MonoBehaviour
{
	public Road.ROAD_TYPE[] roads_for_render;
	public GameObject prefab_txt;
	public bool write_roadname_end;
	public bool write_roadname_crossmids;
	public bool dontscalewithzoom;
	/// <summary>
	/// Reset here in Awake; AdirsSetup.Start then overrides it, since Start runs after every Awake.
	/// </summary>
	public static float roadnamedistance=300f;
	float largest_dist;
	RenderLine linefield;
	Adirs adirs;
	Airfield af;
	void Awake()
	{
		roadnamedistance=300f;
	}
	void Start()
	{
		largest_dist=0f;
		adirs=Adirs.instance;
		pos=new List<Vector3>();
		linefield=GetComponent<RenderLine>();
	}
	bool isAllowed(Road.ROAD_TYPE rt)
	{
		for (int i=0;i<roads_for_render.Length;i++)
		{
			if (rt==roads_for_render[i])
				return true;
		}
		return false;
	}
	bool fieldsetup;
	List<Vector3> pos;
	public float linew;
	void Update()
	{
		if (Game.instance==null)
		{
			af=MMBase.instance.af;
		} else
		{
			af=Game.instance.airfield;
			if (Game.instance.loading)
				return;
		}
		// fieldsetup keeps the build to a single pass, even though af is re-read each frame.
		if (af!=null && !fieldsetup)
		{
			fieldsetup=true;
			int cnt=af.roads.Count;
			for (int i=0;i<cnt;i++)
			{
				Road road=af.roads[i];
				if (isAllowed(road.type))
				{
					Vector3 p;
					if (write_roadname_end)
					{
						// The label goes beyond the first point, pushed out by the vector from
						// point 3 to point 0; this needs at least 4 points.
						Vector3 dir=road.points[0]-road.points[3];
						p=road.points[0]+dir;
						p.y=-p.y;
						p.z=-35;
						GameObject go=Instantiate<GameObject>(prefab_txt);
						go.GetComponent<TextMesh>().text=road.name;
						go.transform.localScale=Vector3.one*30;
						go.transform.position=p;
						go.transform.SetParent(transform,false);
					}
					if (write_roadname_crossmids)
					{
						for (int j=0;j<road.crosses.Count-1;j++)
						{
							Vector3 p1=road.points[road.crosses[j].thisidx];
							Vector3 p2=road.points[road.crosses[j+1].thisidx];
							float dist=Vector3.Distance(p1,p2);
							if (dist>roadnamedistance)
							{
								// A label at the middle index between consecutive crossings
								// farther apart than roadnamedistance; for example, crossings at
								// indices 10 and 30 give index 20.
								p=road.points[(road.crosses[j].thisidx+road.crosses[j+1].thisidx)/2];
								p.y=-p.y;
								p.z=-35;
								GameObject go=Instantiate<GameObject>(prefab_txt);
								go.GetComponent<TextMesh>().text=road.name;
								go.transform.localScale=Vector3.one*30;
								go.transform.position=p;
								go.transform.SetParent(transform,false);
							}
						}
					}
					// Takes every fifth point and skips the last five. For 12 points, that is
					// indices 0 and 5, plus index 11 added below.
					for (int j=0;j<road.points.Count-5;j+=5)
					{
						p=road.points[j];
						p.y=-p.y;
						p.z=0;
						pos.Add(p);
					}
					p=road.points[road.points.Count-1];
					p.y=-p.y;
					p.z=-1;
					pos.Add(p);
					// Only each road's last point feeds largest_dist.
					if (largest_dist<Mathf.Abs(p.x)) largest_dist=Mathf.Abs(p.x);
					if (largest_dist<Mathf.Abs(p.y)) largest_dist=Mathf.Abs(p.y);
				}
			}
			linefield.points=pos;
			linefield.SetupLineRenderer();
			// For example, a largest coordinate of 4500 gives mapsize 4.5.
			Adirs.instance.mapsize=largest_dist/1000f;
		}
		transform.localScale=Vector3.one*adirs.zoom;
		float width=linew/adirs.winzoom/adirs.zoom;
		// A fixed width, 40 times linew.
		if (dontscalewithzoom) width=linew/0.025f;
		if (width!=linefield.width)
		{
			linefield.width=width;
			linefield.SetupLineRenderer();
		}
	}
}
