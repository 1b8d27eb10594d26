/*
 * A radar marker for one airplane. Each frame it places itself at the plane's position times zoom
 * with y flipped, turns the icon to the heading, and swings the name tag and leader line around by
 * rotoffset. Color shows selection and ownership. Once its link is cleared or missing past the
 * start-up frames, it destroys itself.
 */
using UnityEngine;

public class AdirsItem : MonoBehaviour
{
	public Airplane link;
	public TextMesh txt_name;
	Transform line;
	Transform icon;
	Transform text;
	Adirs adirs;
	SpriteRenderer spr;
	/// <summary>
	/// Tag angle in degrees, written by Adirs on a right drag; 180 puts the tag straight up.
	/// </summary>
	public float rotoffset;
	int inittime;
	Game gmd;
	void Start()
	{
		if (Game.instance!=null)
		{
			gmd=Game.instance;
		} else
		{
			gmd=null;
		}
		adirs=Adirs.instance;
		spr=GetComponentInChildren<SpriteRenderer>();
		rotoffset=180f;
		inittime=5;
		icon=transform.GetChild(0);
		text=transform.GetChild(1);
		line=transform.GetChild(2);
	}
	void Update()
	{
		if (!object.Equals(gmd,null))
		{
			if ((gmd.loading))
				return;
		}
		// Counts frames from Start; a missing link destroys the marker only after five frames.
		inittime--;
		if (link==null)
		{
			if (inittime<0)
				Destroy(gameObject);
			return;
		}
		// A deleted plane clears link, so the null branch destroys the marker on the next frame.
		if (link._deleted)
		{
			link=null;
			return;
		}
		if (!object.Equals(gmd,null) && link==gmd.cmdwin.cap || MMBase.instance!=null && MMBase.instance.current_plane==link)
		{
			spr.color=Color.yellow;
			txt_name.color=Color.yellow;
			line.GetComponent<SpriteRenderer>().color=Color.yellow;
		} else
		{
			spr.color=Color.white;
			txt_name.color=Color.white;
			line.GetComponent<SpriteRenderer>().color=Color.white;
		}
		if (Settings.instance.controller!=Airplane.OWNER.OWNER_BOTH && link._owner!=Settings.instance.controller)
		{
			// Dims planes of other controllers: white becomes (1/3, 1/3, 1/3) at full alpha, and
			// the name and line vanish.
			spr.color=(Color.black*2+spr.color)/3;
			txt_name.color=Color.clear;
			line.GetComponent<SpriteRenderer>().color=Color.clear;
		}
		if (!object.Equals(gmd,null))
		{
			txt_name.transform.localScale=Vector3.one*adirs.fontzoom;
			transform.localScale=Vector3.one/adirs.winzoom*5f;
			text.localPosition=Quaternion.Euler(new Vector3(0f,0f,rotoffset+180f))*new Vector3(0f,2.8f,0f);
			// Line length is 0.7+0.5cos(2·rotoffset), using 3.14 for pi: about 1.2 at rotoffset
			// 180 and 0.2 at 90.
			line.localScale=new Vector3(0.04f,0.7f+Mathf.Cos(rotoffset/180f*3.14f*2f)*0.5f,1f);
		} else
		{
			txt_name.transform.localScale=Vector3.one*adirs.fontzoom/2;
			// Outside Game the marker size comes from the screen dimensions and zoom instead of
			// winzoom.
			transform.localScale=Vector3.one/(Screen.height+Screen.width)*10000f*(adirs.zoom+1f)/1.05f;
			text.localPosition=Quaternion.Euler(new Vector3(0f,0f,rotoffset+180f))*new Vector3(0f,90f*adirs.zoom+1.1f,0f);
			line.localScale=new Vector3(0.01f,0.35f+0.2f/adirs.fontzoom+Mathf.Cos(rotoffset/180f*3.14f*2f)*0.3f*adirs.fontzoom,1f);
		}
		if (txt_name.text!=link._name)
			txt_name.text=link._name;
		Vector3 p=link._pos;
		p.y=-p.y;
		transform.localPosition=p*adirs.zoom;
		icon.localRotation=Quaternion.Euler(new Vector3(0f,0f,-link._rot));
		// The icon grows with zoom, while the marker itself keeps a constant screen size.
		icon.localScale=Vector3.one*Adirs.instance.zoom*75f;
		line.localPosition=Quaternion.Euler(new Vector3(0f,0f,rotoffset+180f))*new Vector3(0,0.8f*Adirs.instance.zoom*75f,0f);
		line.localRotation=Quaternion.Euler(new Vector3(0f,0f,rotoffset+180f));
	}
}
