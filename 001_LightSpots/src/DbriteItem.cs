using UnityEngine;

/// <summary>
/// Datatag for one airplane. It destroys itself once its plane is null, inactive or deleted.
/// </summary>
public class DbriteItem : MonoBehaviour 
{
	public Airplane link;					//link to airplane
	public TextMesh txt_name;				//textmesh of 'name'
	public TextMesh txt_data;				//textmesh of 'data'
	public float rotoffset;					//used to rotate alt/lv ctrl/mouse
	
	private Transform info;
	private Transform line;
	private Dbrite db;
	private float _airfield_alt;
	private Vector3 op;	//dbrite item position
	private TextMesh Ticon;

	public void Start()
	{
		db=Dbrite.instance;
		
		_airfield_alt=0f;
		// The tag sits far off-screen until the first position refresh copies the plane's
		// position.
		op=Vector3.one*500000f;

		// The prefab's child order is fixed: 0 is the icon, 1 the text, 2 the leader line.
		Ticon=transform.GetChild(0).GetComponent<TextMesh>();
		info=transform.GetChild(1);					//dbrite text
		line=transform.GetChild(2);					//line to the plane icon
		rotoffset=180;

		transform.localPosition=op;								//actual plane pos here
	}

	public void Update()
	{
		if (Game.instance!=null && Game.instance.loading)
		{
			return;
		}
		if (link==null || !link._active || link._deleted)
		{
			DestroyObject(gameObject);
			return;
		}

		if ((Game.instance!=null && link==Game.instance.cmdwin.cap) || (MMBase.instance!=null && MMBase.instance.current_plane==link))
		{
			Ticon.color=Color.yellow;
			txt_name.color=Color.yellow;
			txt_data.color=Color.yellow;
			line.GetComponent<SpriteRenderer>().color=Color.yellow;
		}
		else
		{
			Ticon.color=Color.white;
			txt_name.color=Color.white;
			txt_data.color=Color.white;
			line.GetComponent<SpriteRenderer>().color=Color.white;
		}
		if (Settings.instance.controller!=Airplane.OWNER.OWNER_BOTH && link._owner!=Settings.instance.controller)
		{
			// Planes belonging to the other controller keep a dimmed icon, one third of its color
			// with two thirds black. Their text and line are hidden.
			Ticon.color=(Color.black*2+Ticon.color)/3;
			txt_name.color=Color.clear;
			txt_data.color=Color.clear;
			line.GetComponent<SpriteRenderer>().color=Color.clear;
		}

		if (info.gameObject.activeInHierarchy!=!link._departure)
		{
			info.gameObject.SetActive(!link._departure);		//not visible when departure
		}
		if (line.gameObject.activeInHierarchy!=!link._departure)
		{
			line.gameObject.SetActive(!link._departure);		//not visible when departure
		}
		
		transform.localScale=Vector3.one/db.winzoom*100*db.fontzoom;
		
		// Read before op is refreshed, so a new position is drawn from the next frame.
		Vector3 lop=op;										//plane pos
		lop.y=-lop.y;	//flip y
		
		if (db.refreshpos)
		{
			op=link._pos;										//no flip value here - field has AF's coord as 0,0
		}
		transform.localPosition=lop*db.zoom;

		//alt/lv
		int _alt=(int)((link._alt+_airfield_alt+10)/100f);

		if (link._type!=null)
		{
			txt_data.text=""+
				((_alt<100)?"0":"")+((_alt<10)?"0":"")+(_alt)+" "+
				(int)link._type.convertPpfToKnots(link._lv)
				;
		}
		else
		{
			txt_data.text=""+
				((_alt<100)?"0":"")+((_alt<10)?"0":"")+(_alt)+" "+
				(int)link._lv
				;
		}

		// The +180 means the default rotoffset of 180 puts the text straight above the icon.
		info.localPosition=Quaternion.Euler(new Vector3(0,0,rotoffset+180))*new Vector3(0,2.8f,0);		//alt/lv
		
		Vector3 loffs=Quaternion.Euler(new Vector3(0,0,rotoffset+180))*new Vector3(0,0.8f,0);		//line to plane icon
		loffs.y+=0.2f;																				//raise it up a bit for icon + tags
		line.localPosition=loffs;
		line.localRotation=Quaternion.Euler(new Vector3(0,0,rotoffset+180));
		// The line length is 0.65+0.4*cos(2*rotoffset). That gives about 1.05 when the tag is
		// above or below the icon and 0.25 when it is to the side.
		line.localScale=new Vector3(0.04f,0.65f+Mathf.Cos(rotoffset/180f*3.14f*2)*0.4f,1f);
	}
	
}
