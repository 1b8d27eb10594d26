/*
 * Drives one viewer window that mirrors a game over the socket held by MMClient. Awake picks the
 * window kind (ADIRS, DBRITE or STRIP) and its polling interval from command-line flags. Update
 * then walks STATE from connecting, through a first sync that loads the airfield or opens the
 * strip list, to a polling loop. Each loop reply is parsed into Airplane objects, which are
 * created or refreshed and handed to the Adirs, Dbrite or timetable views; planes missing from a
 * reply are destroyed. Requests and replies alternate, because MMClient.Send empties the shared
 * recv text before each request.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class MMBase : MonoBehaviour {

	public enum STATE
	{
		TRY_TO_CONNECT,
		CONNECT_FIRSTSYNC,
		UPDATER,
		CLOSE
	}

	public enum WINTYPE
	{
		ERROR,ADIRS,DBRITE,STRIP
	}

	public GameObject adirs;
	public GameObject dbrite;
	public GameObject strip;
	public GameObject prefab_mmplane;
	public AdirsDetect detector;
	public static MMBase instance;
	[HideInInspector]
	public Airfield af;
	public List<Airplane> airplanes;
	public float speedup;
	public TimetableWin timetablewin;
	/// <summary>
	/// Seconds left before Update acts again; while it is positive, Update only counts it down.
	/// </summary>
	float timer;
	public float refresh_rate = 1;
	MMClient client;
	/// <summary>
	/// Connection attempts made so far; Update quits the application once this passes 3.
	/// </summary>
	int errcnt;
	/// <summary>
	/// Name queued by SelectPlane, sent on the next polling tick and then cleared.
	/// </summary>
	string select_plane;
	public Airplane current_plane;
	/// <summary>
	/// Number of complete #PLANES* replies handled; it is stamped on each plane seen in a reply, so
	/// planes absent from the latest one can be found.
	/// </summary>
	int planecnt;
	public WINTYPE wintype;
	public STATE state;

	void Awake()
	{
		instance = this;
		this.planecnt = 0;
		Application.targetFrameRate = 30;
		timer = 0;
		errcnt = 0;
		speedup = 1;
		this.airplanes = new List<Airplane> ();
		this.wintype = WINTYPE.ADIRS;
		// Flags are checked in order, so when several are given the last one wins; with none the
		// window stays ADIRS and keeps its configured refresh_rate.
		string[] args = Environment.GetCommandLineArgs ();
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "-dbrite") {
				this.wintype = WINTYPE.DBRITE;
				this.refresh_rate = 0.16f;
			}
			if (args[i] == "-adirs") {
				this.wintype = WINTYPE.ADIRS;
				this.refresh_rate = 0.05f;
			}
			if (args [i] == "-strip") {
				this.wintype = WINTYPE.STRIP;
				this.refresh_rate = 0.3f;
			}
		}
		if (this.wintype == WINTYPE.ERROR)
			Application.Quit ();
	}

	// Use this for initialization
	void Start () {
		this.client = GetComponent<MMClient> ();
		this.state = STATE.TRY_TO_CONNECT;
	}

	/// <summary>
	/// Parses one ';'-separated record whose field 0 is the plane name. STRIP records carry a flag,
	/// an owner, five strip columns plus col5_b and a cleared flag; other records carry x, y,
	/// altitude, rotation and owner, and DBRITE adds two more fields. A known name reuses its
	/// Airplane, and a new name gets a prefab instance.
	/// </summary>
	void AddPlane(string plane)
	{
		Airplane airplaneclass = null;
		string[] fields = plane.Split (new char[] { ';' });
		for (int i = 0; i < airplanes.Count; i++) {
			if (airplanes[i].name == fields[0]) {
				airplaneclass = airplanes[i];
				// Setting i to Count ends the search at the first match.
				i = airplanes.Count;
			}
		}
		if (airplaneclass == null) {
			GameObject planeobj = Instantiate(this.prefab_mmplane) as GameObject;
			planeobj.name = fields[0];
			airplaneclass = planeobj.GetComponent<Airplane>();
			airplaneclass._name = planeobj.name;
			airplaneclass._adi = null;
			airplaneclass._dbi = null;
			airplaneclass._active = true;
			airplaneclass._showstrip = null;
			airplanes.Add(airplaneclass);
			if(this.wintype == WINTYPE.STRIP)
			{
				airplaneclass._showstrip = timetablewin.CreateItem(airplaneclass,fields[1] == "1");
				airplaneclass._owner = (Airplane.OWNER)int.Parse (fields[2]);
				airplaneclass._showstrip.col1.text = fields[3];
				airplaneclass._showstrip.col2.text = fields[4];
				airplaneclass._showstrip.col3.text = fields[5];
				airplaneclass._showstrip.col4.text = fields[6];
				airplaneclass._showstrip.col5.text = fields[7];
				airplaneclass._showstrip.col5_b.text = fields[8];
				airplaneclass._showstrip.cleared_checkmark.SetActive(fields[9]=="1");
			}
		}
		// Marks the plane as present in the current reply; Update destroys any plane whose mark
		// lags behind planecnt.
		airplaneclass._netidx = planecnt;
		if (this.wintype == WINTYPE.STRIP) {
			if(airplaneclass._showstrip != null)
			{
				airplaneclass._owner = (Airplane.OWNER)int.Parse(fields[2]);
				airplaneclass._showstrip.col1.text = fields[3];
				airplaneclass._showstrip.col2.text = fields[4];
				airplaneclass._showstrip.col3.text = fields[5];
				airplaneclass._showstrip.col4.text = fields[6];
				airplaneclass._showstrip.col5.text = fields[7];
				airplaneclass._showstrip.col5_b.text = fields[8];
				airplaneclass._showstrip.cleared_checkmark.SetActive(fields[9]=="1");
			}
		} 
		else {
			airplaneclass._pos.x = float.Parse (fields [1]);
			airplaneclass._pos.y = float.Parse (fields [2]);
			airplaneclass._alt = float.Parse (fields [3]);
			airplaneclass._rot = float.Parse (fields [4]);
			airplaneclass._owner = (Airplane.OWNER)int.Parse (fields [5]);
			if (this.wintype == WINTYPE.DBRITE) {
				airplaneclass._lv = float.Parse (fields [6]);
				airplaneclass._departure = (fields[7] == "1");
			}
			// At or above 99.5 the plane is taken out of the Adirs view and added to Dbrite; below
			// it the reverse, so a plane moves between the two views as it crosses this altitude.
			if (airplaneclass._alt >= 99.5f){
				if (!object.Equals(airplaneclass._adi,null))
				{
					if(Adirs.instance != null)
					{
						Adirs.instance.Remove(airplaneclass._adi);
					}
					airplaneclass._adi = null;
				}
				if(object.Equals(airplaneclass._dbi,null) && Dbrite.instance != null)
					airplaneclass._dbi = Dbrite.instance.Add(airplaneclass);
			}
			else{
				if(object.Equals(airplaneclass._adi,null) && Adirs.instance != null)
					airplaneclass._adi = Adirs.instance.Add(airplaneclass);
				if(!object.Equals(airplaneclass._dbi,null) && Dbrite.instance != null)
				{
					Dbrite.instance.Remove(airplaneclass._dbi);
					airplaneclass._dbi = null;
				}
			}
		}
	}

	/// <summary>
	/// Leaves current_plane null when no name matches; with duplicate names the last match wins.
	/// </summary>
	void SelectByName(string n)
	{
		this.current_plane = null;
		for (int i = 0; i < airplanes.Count; i++) {
			if(this.airplanes[i]._name == n)
			{
				this.current_plane = this.airplanes[i];
			}
		}
	}

	/// <summary>
	/// Resetting timer lets the next Update act at once instead of waiting out refresh_rate.
	/// </summary>
	public void SelectPlane(string nam)
	{
		this.select_plane = nam;
		this.timer = 0;
	}
	
	// Update is called once per frame
	void Update () {
		// Sent after '*' in every radar request: "1" while left Control is held, otherwise "0".
		string held_H = "0";
		if(Input.GetKey (KeyCode.LeftControl))
			held_H = "1";
		// Every state waits here between ticks; CONNECT_FIRSTSYNC never sets timer, so it is
		// checked every frame.
		if (timer > 0) {
			timer -= Time.deltaTime;
			return;
		}
		switch (this.state) {
		case STATE.TRY_TO_CONNECT:
			// StartConnect blocks for up to two seconds. Every attempt counts, so the fourth
			// attempt quits the application.
			if(client.connectState == MMClient.CONNECT_STATE.NOT_CONNECTED)
			{
				client.StartConnect();
				errcnt++;
				Debug.LogWarning("MMconnection errcnt: "+errcnt);
			}
			if(errcnt > 3)
			{
				Application.Quit ();
			}
			if(client.connectState == MMClient.CONNECT_STATE.CONNECTED)
				this.state = STATE.CONNECT_FIRSTSYNC;
			timer = refresh_rate;
			break;
		case STATE.CONNECT_FIRSTSYNC:
			if(client.connectState == MMClient.CONNECT_STATE.CONNECTED)
			{
				// In STRIP mode a status reply needs no airfield, so the strip list opens and the
				// first strip request goes out.
				if(client.recv.Contains("#STATUS*"))
				{
					if(this.wintype == WINTYPE.STRIP)
					{
						this.strip.SetActive(true);
						client.Send ("#RADAR_STRIP*"+held_H+"%");
						this.state = STATE.UPDATER;
					}
				}
				else if(client.recv.Contains ("#AIRFIELD*")){
					// Only a reply ending in '%' is complete; a partial one is left to grow in
					// recv, and only its length is logged.
					if(client.recv[client.recv.Length-1] == '%')
					{
						// Drops the 10-character "#AIRFIELD*" prefix and the closing '%'.
						client.recv = client.recv.Substring (10,client.recv.Length-11);
						// Gives MMClient's watchdog ten seconds before it would quit the
						// application.
						client.clientlive = 10;
						af = new Airfield(client.recv, false);
						af.CreateCrosses ();
						this.state = STATE.UPDATER;
						client.clientlive = 10;
						if(this.wintype == WINTYPE.ADIRS)
						{
							this.adirs.SetActive(true);
							client.Send ("#RADAR_ADIRS*"+held_H+"%");
						}
						if(this.wintype == WINTYPE.DBRITE)
						{
							this.dbrite.SetActive(true);
							client.Send ("#RADAR_DBRITE*"+held_H+"%");
						}
						Debug.Log ("Airfield loaded: "+af.roads.Count);
					}
					else
						Debug.Log ("Airfield loaded size: "+client.recv.Length);
				}
				else
				{
					// Any other non-empty reply is answered with the first request for this window
					// kind; an empty recv waits for more data.
					if(this.wintype == WINTYPE.STRIP)
					{
						if(client.recv.Length > 0)
							client.Send ("#RADAR_STRIP*"+held_H+"%");
					}
					else if(client.recv.Length > 0)
						client.Send ("#AIRFIELD%");
				}
			}
			break;
		case STATE.UPDATER:
			// The polling loop runs at most once per refresh_rate.
			timer = refresh_rate;

			// A pending selection takes priority; its #SELECT_OK% reply then restarts the radar
			// requests.
			if (select_plane != null) {
				client.Send("#SELECT*"+select_plane+"%");
				select_plane = null;
			} else {
				if (client.recv.Contains ("#SELECT_OK%")) {
					if(this.wintype == WINTYPE.ADIRS)
						client.Send ("#RADAR_ADIRS*"+held_H+"%");
					if(this.wintype == WINTYPE.DBRITE)
						client.Send ("#RADAR_DBRITE*"+held_H+"%");
					if(this.wintype == WINTYPE.STRIP)
						client.Send ("#RADAR_STRIP*"+held_H+"%");
				} else if (client.recv.Contains ("#PLANES*")) {
					// Acts only once the reply ends in '%', so a reply split across socket reads
					// is handled whole.
					if (client.recv [client.recv.Length - 1] == '%') {
						this.planecnt++;
						if (client.recv.Contains ("#STATUS*")) {
							// Takes the text between "#STATUS*" and the character just before
							// "#PLANES*", which assumes recv starts with the status tag. For
							// "#STATUS*a;b%#PLANES*..." IndexOf gives 12, and Substring(8, 3)
							// yields "a;b".
							string[] status = client.recv.Substring (8, client.recv.IndexOf ("#PLANES*") - 9).Split (new char[] { ';' });
							this.SelectByName (status [0]);
							Settings.instance.controller = (Airplane.OWNER)int.Parse (status [1]);
							this.speedup = float.Parse (status [2]);
							// The runway list is rebuilt from each status, and only DBRITE refills
							// it.
							Settings.instance.runways.Clear ();
							if (this.wintype == WINTYPE.ADIRS) {
								string terminaldata = status [3];
								// Text after " VIA" is drawn as a road with false, text after
								// "RUNWAY" is drawn with true, and anything else clears the
								// drawing with an empty string.
								if (terminaldata.Contains (" VIA")) {
									detector.DrawRoad (terminaldata.Substring (terminaldata.IndexOf ("VIA") + 3), false);
								} else if (terminaldata.Contains ("RUNWAY")) {
									detector.DrawRoad (terminaldata.Substring (terminaldata.IndexOf ("RUNWAY") + 6), true);
								} else {
									detector.DrawRoad (string.Empty, false);
								}
								if (this.current_plane != null) {
									// Road indices are 1-based and 0 means none: a term of 3
									// selects af.roads[2].
									int glob = int.Parse (status [5]);
									int term = int.Parse (status [6]);
									if (term > 0) {
										this.current_plane._terminal = af.roads [term - 1];
									} else {
										this.current_plane._terminal = null;
									}
									if (glob > 0) {
										this.current_plane._globalterminal = af.roads [glob - 1];
									} else {
										this.current_plane._globalterminal = null;
									}
									this.current_plane._action = (Airplane.ACTIONS)int.Parse (status [7]);
								}
								// "00" means no route; otherwise the form is name:count:x:y:...,
								// so a count of 2 reads route[2] to route[5] as two points.
								if (status [4] != "00") {
									string[] route = status [4].Split (new char[] { ':' });
									for (int i = 0; i < this.airplanes.Count; i++) {
										// If no plane has the route's name, current_plane keeps
										// the one SelectByName chose.
										if (this.airplanes [i]._name == route [0]) {
											this.current_plane = this.airplanes [i];
										}
									}
									if (this.current_plane != null) {
										int max = int.Parse (route [1]);
										this.current_plane._route.Clear ();
										for (int i = 0; i < max; i++) {
											float px = float.Parse (route [i * 2 + 2]);
											float py = float.Parse (route [i * 2 + 3]);
											this.current_plane._route.Add (new Vector3 (px, py, 0));
										}
									}
									if (status [0] == "-") {
										Adirs.instance.Update ();
										this.current_plane = null;
									}
								}
							}
							if (this.wintype == WINTYPE.DBRITE) {
								// DBRITE reads status field 3 as a comma-separated runway list.
								Settings.instance.runways.AddRange(status [3].Split(new char[]{','}));
								Settings.instance.needrunwaysetup = 2;
							}
						}
						// Drops any status part, then the 8-character "#PLANES*" tag and the
						// closing '%', which leaves '*'-separated plane records.
						client.recv = client.recv.Substring (client.recv.IndexOf ("#PLANES*"));
						
						client.recv = client.recv.Substring (8, client.recv.Length - 9);
						string[] records = client.recv.Split (new char[] { '*' });
						for (int i = 0; i < records.Length; i++) {
							// Records of 10 characters or fewer, such as the empty string after a
							// trailing '*', are skipped.
							if (records [i].Length > 10) {
								this.AddPlane (records [i]);
							}
						}
						// Planes not stamped with this reply's planecnt are destroyed together
						// with any strip item; i-- keeps the index on the element that moved into
						// the removed slot.
						for (int i = 0; i < airplanes.Count; i++) {
							if (airplanes[i]._netidx != planecnt) {
								if(airplanes[i]._showstrip != null)
									Destroy(airplanes[i]._showstrip.gameObject);
								Destroy(airplanes[i].gameObject);
								airplanes.RemoveAt(i);
								i--;
							}
						}
						// A new request goes out only after a full reply has been handled, and
						// Send clears recv for its answer.
						if (this.wintype == WINTYPE.ADIRS)
							client.Send ("#RADAR_ADIRS*"+held_H+"%");
						if (this.wintype == WINTYPE.DBRITE)
							client.Send ("#RADAR_DBRITE*"+held_H+"%");
						if (this.wintype == WINTYPE.STRIP)
							client.Send ("#RADAR_STRIP*"+held_H+"%");
					}
				}
			}
			break;
		}
	}
}
