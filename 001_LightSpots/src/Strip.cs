/*
 * Runs a canvas window that holds arrival and departure strip panels. It restores the saved window
 * position and turns scroll over the content into a text size stored in fontzoom. It also toggles
 * the two panel groups, launches the external mmwindow process with -strip, and saves the position
 * on destroy.
 */
using UnityEngine;

public class Strip : MonoBehaviour 
{
	public static Strip instance;			
	private bool arrivals_on=true;
	private bool departures_on=true;
	public float fontzoom;

	private int firstmove;
	private CanvasWindow win;
	public GameObject[] panel_arrivals;
	public GameObject[] panel_departures;

	void Awake()
	{
		instance=this;		
		win=GetComponent<CanvasWindow>();
		firstmove=10;

	}

	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Unlike the radar, the layout is loaded on each of the first ten frames, with 200,-200 as
		// default.
		if (firstmove>0)															//restore window position on first few frames
		{
			win.LoadState("strip",200,-200f);
			firstmove--;
		}

		if (Control.touching==win.content.gameObject)
		{
			if (Control.zoom_offset<0)
			{
				// Scroll changes text size here, not zoom: a negative offset enlarges by 1.25 and
				// a positive one shrinks by 0.75.
				HandleButtons("btn_text_up");
			}
			else
			if (Control.zoom_offset>0)
			{
				HandleButtons("btn_text_down");
			}
		}
	}
	
	private void StartPlugin()
	{
		System.Diagnostics.Process p=new System.Diagnostics.Process();
        p.StartInfo.FileName=Application.dataPath+"/../mmwindow/mmwindow.exe";
        p.StartInfo.Arguments="-strip";
        p.StartInfo.CreateNoWindow=false;
        p.StartInfo.UseShellExecute=false;
        p.Start();
        p.Dispose();
		
		Debug.LogWarning("Start strip 2nd window");
		// The in-game strip toggle is unchecked once the separate process has been started.
		Game.instance.cmdwin.tgl_strip.isOn=false;
	}

	void HandleButtons(string btn)
	{
		//miscellaneous
		if (btn=="btn_window")
		{
			StartPlugin();
		}
		if (btn=="btn_arrivals")
		{
			arrivals_on=!arrivals_on;
			// Every panel in the group follows the new flag, so the group shows or hides as a
			// whole.
			for (int i=0;i<panel_arrivals.Length;i++)
			{
				panel_arrivals[i].SetActive(arrivals_on);
			}
		}
		if (btn=="btn_departures")
		{
			departures_on=!departures_on;
			for (int i=0;i<panel_departures.Length;i++)
			{
				panel_departures[i].SetActive(departures_on);
			}
		}
		if (btn=="btn_text_up")
		{
			fontzoom*=1.25f;
		}
		if (btn=="btn_text_down")
		{
			fontzoom*=0.75f;
		}
		// fontzoom starts at its inspector value, 0 if unset, and this clamp lifts it to at least
		// 0.5 on the first button call.
		if (fontzoom<0.5f)
		{
			fontzoom=0.5f;
		}
		if (fontzoom>1.5f)
		{
			fontzoom=1.5f;
		}
	}

	private void OnDestroy()
	{
		// Saved under the same "strip" key that LoadState reads.
		win.SaveState("strip");
	}
}
