using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MessagePanel : MonoBehaviour {

	public enum COLOR {
		NORMAL,NEGATIVE,POSITIVE
	}

	public static MessagePanel instance;
	public Text text;
	public RectTransform panel;
	float timer;
	List<string> texts;
	float strpos;

	void Awake()
	{
		instance = this; 
	}

	/// <summary>
	/// Queued messages are shown one at a time, each for 5 seconds, in the order added.
	/// </summary>
	public void AddText(COLOR color,string txt)
	{
		string cl = "<color=";
		if(color == COLOR.NORMAL)
			cl += "#FFFFFF";
		if(color == COLOR.NEGATIVE)
			cl += "#FF9090";
		if(color == COLOR.POSITIVE)
			cl += "#90FF90";
		cl += ">"+txt+"</color>";
		texts.Add (cl);
	}

	void Start () {
		strpos = panel.localPosition.y;
		texts = new List<string>();
		// Holds the welcome text for 5 seconds before any queued message replaces it.
		timer = 5;

		text.text = "<size=50><color=#FFFFFF>WELCOME TO TOWER 3D!</color></size>";
	}

	// Update is called once per frame
	void Update () 
	{
		if(Game.instance.loading)
			return;

		if (timer > 0) {
			timer -= Time.deltaTime;
			Vector3 tt = panel.localPosition;
			// Eases the panel toward its start position; the speed factor of 15 brings it close
			// within a fraction of a second.
			tt.y += (strpos - tt.y) * Time.deltaTime *15;
			panel.localPosition = tt;
		}
		else if(texts.Count > 0)
		{
			timer = 5;
			text.text = texts[0];
			texts.RemoveAt(0);
		}
		else
		{
			Vector3 tt = panel.localPosition;
			// With nothing left to show, slides the panel 120 units below its start to hide it.
			tt.y += (strpos-120 - tt.y) * Time.deltaTime *15;
			panel.localPosition = tt;
		}
	}
}
