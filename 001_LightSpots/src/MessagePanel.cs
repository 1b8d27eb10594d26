/*
 * Shows queued rich-text messages one at a time in a sliding panel. AddText wraps a message in a
 * color tag and queues it. Update shows each message for five seconds while easing the panel
 * toward its starting height, then eases it 120 units lower once the queue is empty. Nothing moves
 * while Game.instance.loading is set.
 */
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

	public void AddText(COLOR color,string txt)
	{
		string colored = "<color=";
		if(color == COLOR.NORMAL)
			colored += "#FFFFFF";
		if(color == COLOR.NEGATIVE)
			colored += "#FF9090";
		if(color == COLOR.POSITIVE)
			colored += "#90FF90";
		colored += ">"+txt+"</color>";
		texts.Add (colored);
	}

	void Start () {
		strpos = panel.localPosition.y;
		texts = new List<string>();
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
			Vector3 pos = panel.localPosition;
			// Moves 15 × deltaTime of the remaining gap each frame, so at 30 fps it closes half
			// the gap.
			pos.y += (strpos - pos.y) * Time.deltaTime *15;
			panel.localPosition = pos;
		}
		else if(texts.Count > 0)
		{
			timer = 5;
			text.text = texts[0];
			texts.RemoveAt(0);
		}
		else
		{
			Vector3 pos = panel.localPosition;
			pos.y += (strpos-120 - pos.y) * Time.deltaTime *15;
			panel.localPosition = pos;
		}
	}
}
