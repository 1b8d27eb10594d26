/*
 * Builds and dispatches controller commands for the airplanes, and keeps the command window's
 * toggles, runway list, clock and info panel in step with the game. Picking a plane resets the
 * command tree, and each click descends one node, appending its word to the input line and filling
 * the next row of toggles or sliders from that node's children. A finished line goes to the named
 * Airplane, or is forwarded to the server when running as a network client. Update polls every
 * frame: it re-derives the selected plane from the typed callsign, mirrors display toggles onto
 * scene objects, and applies pause and speed-up. SendMsg either routes a message to a network
 * client or speaks it and records it in a history capped at 30 lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class CommandWin : MonoBehaviour
{
	/// <summary>
	/// Values are cast to int when sent to clients; only MSG_PILOT updates the memory replayed by
	/// "LAST PLANE CALLED".
	/// </summary>
	public enum MSG_TYPE
	{
		MSG_SYSTEM = 0,
		MSG_TOWER,
		MSG_PILOT,
		MSG_ERROR
	}

	public TextMesh	txt_clock;
	public TextMesh	txt_score;

	public Button btn_ptt;
	public Button btn_send;
	public WindowButton btn_pause;
	public Dropdown	dpd_speed;
	public WindowButton btn_history;
	public WindowButton btn_camera;
	public GameObject panel_history;
	public InputField if_cmd;
	public Text txt_history;
	/// <summary>
	/// One row per depth of the command tree; cmdline counts the open rows, so cmdlines[cmdline -
	/// 1] is the row last filled.
	/// </summary>
	public Transform[] cmdlines;
	public GameObject cmdtree;
	public ColorBlock cb_normal;
	public ColorBlock cb_selected;
	public ColorBlock cb_on;

	public Text info_block;

	public AdirsDetect detector;

	public GameObject btn_delete;
	public Toggle tgl_lights;
	public Toggle tgl_adirs;
	public Toggle tgl_dbrite;
	public Toggle tgl_strip;

	public Transform runways_root;
	public Text		txt_wind_dir;
	public Text		txt_wind_force;
	public Transform wind_rot;

	public GameObject[] adirs_objs;
	public GameObject[] dbrite_objs;
	public GameObject[] strip_objs;

	/// <summary>
	/// Last pilot message, its spoken text and its plane, replayed by HandleCommand for "LAST PLANE
	/// CALLED".
	/// </summary>
	private string prev_cmd = null;
	private string prev_cmd_say = null;
	private Airplane prev_ap = null;
	/// <summary>
	/// Current node of cmdtree; SetPlane resets it to the root and ClickCmdLine moves it down one
	/// child per click.
	/// </summary>
	private Transform tree_root;
	private int cmdline = 0;

	public Airplane cap;
	private List<string> history;
	private Game gmd;
	/// <summary>
	/// Input text seen on the last CheckViaUpdate, so the route is redrawn only when the text
	/// changes.
	/// </summary>
	private string prev_vias;
	/// <summary>
	/// Countdown used by Update to delay window-state loading and to repeat runway setup during the
	/// first frames.
	/// </summary>
	private int firstmove = 20;
	private float stp = 0f;

	public void Awake()
	{
		history = new List<string>();
		// Game.instance must already exist when this Awake runs.
		Game.instance.cmdwin = this;
		prev_cmd = null;
		prev_cmd_say = null;
		prev_ap = null;
	}

	/// <summary>
	/// Returns the first other runway that isSameRunway matches (the opposite direction of the same
	/// strip), or null if there is none; gmd must be set by Start first.
	/// </summary>
	public Road GetRunwayPair(Road r)
	{
		for (int i = 0; i < gmd.airfield.runways.Count; i++)
			if (r != gmd.airfield.runways[i] && 
				gmd.airfield.isSameRunway(r, gmd.airfield.runways[i]))
				return gmd.airfield.runways[i];
		return null;
	}

	// Comprueba si la pista seleccionada ya está asignada en la interfaz
	private bool isRunwayAdded(string runwayname, int count)
	{
		for (int i = 0; i < count; i++)
			if (runways_root.GetChild(i).name == runwayname)
				return true;
		return false;
	}

	/// <summary>
	/// Turning a runway on adds it once and switches off its opposite direction. Turning it off
	/// removes every copy from the list. The toggle is then recoloured, allowed runways are
	/// recomputed, and a networked tower client pushes the list to the server.
	/// </summary>
	public void RunwayToggled(GameObject sender)
	{
		Debug.Log("RunwayToggled: " + sender.name);
		Toggle tgl = sender.GetComponent<Toggle>();

		if (tgl.isOn)
		{
			if (!Settings.instance.isAppRunway(sender.name))
				Settings.instance.runways.Add(sender.name);

			Road r = GetRunwayPair(gmd.airfield.GetRoad(sender.name));
			if (r != null)	// Pista usada en ramas opuestas - desmarcarla.
				for (int i = 0; i < runways_root.childCount; i++)
				{
					Toggle t = runways_root.GetChild(i).gameObject.GetComponent<Toggle>();
					if (t.name == r.name && t.isOn == true)
						t.isOn = false;
				}
		}
		else if (Settings.instance.isAppRunway(sender.name))
		{
			// The i-- after RemoveAt makes the element shifted into slot i get checked too, so
			// duplicates are all removed.
			for (int i = 0; i < Settings.instance.runways.Count; i++)
				if (Settings.instance.runways[i].Equals(sender.name))
				{
					Settings.instance.runways.RemoveAt(i);
					i--;
				}
		}

		if (Settings.instance.isAppRunway(sender.name))
			tgl.colors = cb_on;
		else
			tgl.colors = cb_normal;

		Settings.instance.NeedRunwaySetup();	// Set FLAGS to sync stuff.
		gmd.airfield.UpdateAllowedRunways();

		if (NetworkClient.active)
			if (Settings.instance.controller == Airplane.OWNER.OWNER_TOWER)
				UpdateClientTower();	// Transfer to ground operator.
	}

	// Establece la lista de pistas en la interfaz
	private void SetupRunways()
	{
		int ridx = 0;

		bool fill_empty = true;
		Road r_other = null;

		for (int i = 0; i < runways_root.childCount; i++)
		{
			Toggle tgl = runways_root.GetChild(i).gameObject.GetComponent<Toggle>();

			if (fill_empty)	// Before first one, insert an empty box
			{
				tgl.gameObject.SetActive(true);
				tgl.name = "-";
				tgl.GetComponent<Toggle>().enabled = false;
				tgl.GetComponent<Image>().color = Color.clear;
				tgl.GetComponentInChildren<Text>().text = string.Empty;
				fill_empty = false;
				continue;
			}

			Road r = null;
			if (r_other != null)
			{
				r = r_other;
				r_other = null;
				fill_empty = true;
			}
			else
			{
				// ridx never rewinds, so each runway is examined once, and runways shown by
				// earlier children are skipped.
				while ((r == null || isRunwayAdded(r.name, i)) && ridx < gmd.airfield.runways.Count)
				{
					r = gmd.airfield.runways[ridx];
					ridx++;
				}
				// The loop can end on an already-shown runway when the list is exhausted; clearing
				// r hides this child.
				if (r != null && isRunwayAdded(r.name, i))
					r = null;
			}

			if (r == null)
				tgl.gameObject.SetActive(false);
			else
			{
				tgl.gameObject.SetActive(true);
				tgl.name = r.name;
				tgl.GetComponentInChildren<Text>().text = r.name;
				tgl.isOn = Settings.instance.isAppRunway(r.name);

				// r now holds the pair, which is queued for the next child only if no earlier
				// child shows it.
				r = GetRunwayPair(r);	// If pair exists, add it to this row.

				tgl.gameObject.SetActive(true);
				tgl.interactable = true;

				if (tgl.isOn)
					tgl.colors = cb_on;
				else
					tgl.colors = cb_normal;

				if (r != null && !isRunwayAdded(r.name, i))
					r_other = r;
			}
		}
	}

	// Transfer control to ground operator
	private void UpdateClient()
	{
		for (int i = 0; i < runways_root.childCount; i++)
		{
			Toggle tgl = runways_root.GetChild(i).gameObject.GetComponent<Toggle>();
			if (tgl != null)
			{
				tgl.interactable = false;
				tgl.isOn = Settings.instance.runways.Contains(tgl.name);

				ColorBlock cb = tgl.colors;

				if (tgl.isOn)
					cb.disabledColor = (Color.gray + Color.green + Color.white) / 3f;
				else
					cb.disabledColor = (Color.gray + Color.white) / 2f;

				tgl.colors = cb;
			}
		}
	}

	// Transfer control to tower operator
	private void UpdateClientTower()
	{
		// Each name is followed by '#', e.g. ["09","27"] gives "09#27#".
		string str = string.Empty;
		for (int i = 0; i < Settings.instance.runways.Count; i++)
			str += Settings.instance.runways[i] + "#";

		NetworkGameManager.instance.CallCmdClientRunways(str);
	}

	public void Start()
	{
		gmd = Game.instance;

		tgl_adirs.isOn = true;
		tgl_dbrite.isOn = true;
		tgl_strip.isOn = true;

		for (int i = 0; i < cmdlines.Length; i++)
			cmdlines[i].gameObject.SetActive(false);

		// ColorBlock is a struct, so these are three independent copies taken from the first
		// toggle of the first row. Selected gets a white disabled colour, normal a grey one, and
		// "on" shows the pressed colour at rest with a highlight halfway to white.
		cb_normal = cb_selected = cmdlines[0].GetChild(0).GetComponent<Toggle>().colors;
		cb_selected.disabledColor = Color.white;
		cb_normal.disabledColor = Color.gray;
		cb_on = cb_normal;
		cb_on.normalColor = cb_on.pressedColor;
		cb_on.highlightedColor = (cb_on.normalColor + Color.white) / 2f;
	}

	public void ClearCmd()
	{
		if_cmd.text = string.Empty;

		for (int i = 0; i < cmdlines.Length; i++)
			cmdlines[i].gameObject.SetActive(false);
	}

	public void LastPlaneCalled()
	{
		// HandleCommand recognises this exact text.
		if_cmd.text = "LAST PLANE CALLED";

		for (int i = 0; i < cmdlines.Length; i++)
			cmdlines[i].gameObject.SetActive(false);
	}

	public void ClientDeleteAirplane(Airplane ap)
	{
		gmd.airplanes.Remove(ap);

		// Unlocks the terminal the plane held so it can be taken again, then flags the plane as
		// deleted.
		if (ap._terminal != null)
		{
			ap._terminal.locked = false;
			ap._terminal = null;
		}

		ap._deleted = true;
	}

	public void DeleteAirplane()
	{
		if (cap == null)
			return;

		// A client asks the server to delete by network index and also removes the plane locally;
		// otherwise the removal is local only. Both paths clear cap and the input.
		if (NetworkGameManager.instance != null && NetworkClient.active)
		{
			NetworkGameManager.instance.CallCmdClientDelete(cap._netidx);

			if_cmd.text = string.Empty;

			gmd.airplanes.Remove(cap);

			if (cap._terminal != null)
			{
				cap._terminal.locked = false;
				cap._terminal = null;
			}

			cap._deleted = true;
			cap = null;

			return;
		}

		gmd.airplanes.Remove(cap);

		if (cap._terminal != null)
		{
			cap._terminal.locked = false;
			cap._terminal = null;
		}

		cap._deleted = true;
		cap = null;

		if_cmd.text = string.Empty;
	}

	public void AddRunway(string road, string at = null)
	{
		// Expects non-empty input; adds a separating space when needed. Example: "AB1 RUNWAY" with
		// road "09" and at "A1" gives "AB1 RUNWAY 09 AT A1 ".
		if (if_cmd.text[if_cmd.text.Length - 1] != ' ')
			if_cmd.text += " ";

		if_cmd.text += road + " ";

		if (at != null)
			if_cmd.text += "AT " + at + " ";
	}

	/// <summary>
	/// Toggles a taxiway in the route after the first "VIA". Example: "AB1 TAXI VIA A B " with road
	/// "A" becomes "AB1 TAXI VIA B ", and with road "C" becomes "AB1 TAXI VIA A B C ".
	/// </summary>
	public void AddViaRoad(string road)
	{
		if (!if_cmd.text.Contains("VIA"))
		{
			// With a runway named but no "TAXI TO", the route is started as "TAXI VIA".
			if (!if_cmd.text.Contains("TAXI TO") && if_cmd.text.Contains("RUNWAY"))
				if_cmd.text += "TAXI VIA ";
			else
				if_cmd.text += "VIA ";
		}

		// vias is everything after the first "VIA", with a trailing space so the last taxiway can
		// also be matched as " name ".
		string vias = if_cmd.text.Substring(if_cmd.text.IndexOf("VIA") + 3) + " ";

		if (if_cmd.text[if_cmd.text.Length - 1] != ' ')
			if_cmd.text += " ";

		if (vias.Contains(" " + road + " "))
		{
			if_cmd.text = if_cmd.text.Replace(" " + road + " ", " ");
			return;
		}

		if_cmd.text += road + " ";
	}

	public void CheckViaUpdate()
	{
		if (prev_vias != if_cmd.text)
			prev_vias = if_cmd.text;
		else
			return;

		// Passes the text after the first "VIA" as a taxi route, or the text after "RUNWAY" with
		// the runway flag set; otherwise an empty string clears the drawing.
		if (if_cmd.text.Contains(" VIA"))
			detector.DrawRoad(if_cmd.text.Substring(if_cmd.text.IndexOf("VIA") + 3), false);
		else if (if_cmd.text.Contains("RUNWAY"))
			detector.DrawRoad(if_cmd.text.Substring(if_cmd.text.IndexOf("RUNWAY") + 6), true);
		else
			detector.DrawRoad(string.Empty, false);
	}

	/// <summary>
	/// Freezes the current row so only the chosen toggle stays interactable, shown in the selected
	/// colour, and its sliders are locked. It then descends with that toggle's name; isOn is reset
	/// so the same click is not seen again.
	/// </summary>
	public void StepCommand()
	{
		if (cmdline == 0)
			return;

		Toggle t = null;
		Slider s = null;
		Toggle selected = null;

		for (int i = 0; i < cmdlines[cmdline - 1].childCount; i++)
		{
			t = cmdlines[cmdline - 1].GetChild(i).GetComponent<Toggle>();
			s = cmdlines[cmdline - 1].GetChild(i).GetComponent<Slider>();

			if (t != null)
			{
				t.interactable = t.isOn;
				if (t.isOn)
				{
					t.colors = cb_selected;
					selected = t;
				}
			}

			if (s != null)
				s.interactable = false;
		}

		if (selected!=null)
		{
			selected.isOn = false;
			ClickCmdLine(selected.name);
		}
	}

	/// <summary>
	/// Finds the child of tree_root named cmd, appends its word to the input, and makes it the new
	/// tree_root. Names containing "tree" are roots and add no text; names starting with '-' add
	/// only the slider value. If the new node has children, the next row is filled and cmdline
	/// advances.
	/// </summary>
	public void ClickCmdLine(string cmd)
	{
		for (int i = 0; i < tree_root.childCount; i++)
			if (cmd == tree_root.GetChild(i).name)
				{
					if (!cmd.Contains("tree"))
					{
						// The previous row's slider value goes in before the new word, e.g. slider
						// at 90 then toggle "X" appends "90 X ".
						if (cmdline > 0) // Copy loaded data from "stored" sliders...
						{
							SliderCopyValue sc = cmdlines[cmdline - 1].GetChild(0).GetComponent<SliderCopyValue>();
							if (sc != null && sc.gameObject.activeInHierarchy)
								if_cmd.text += sc.txt.text + " ";
						}

						CMDTree_override cto = tree_root.GetChild(i).GetComponent<CMDTree_override>();
						string rcmd = cmd;
						// An override may return null for this plane, in which case the node's own
						// name is used.
						if (cto != null && cto.GetRealCmd(cap) != null)
							rcmd = cto.GetRealCmd(cap);

						if (cmd[0] != '-')
							if_cmd.text += rcmd + " ";
					}

					tree_root = tree_root.GetChild(i);
				}

		if (tree_root.childCount > 0)
		{
			cmdlines[cmdline].gameObject.SetActive(true);
			int ic = 0;

			for (int i = 0; i < cmdlines[cmdline].childCount; i++)
			{
				Toggle t = cmdlines[cmdline].GetChild(i).GetComponent<Toggle>();
				Slider s = cmdlines[cmdline].GetChild(i).GetComponent<Slider>();

				if (s != null)
				{
					s.gameObject.SetActive(true);

					// ic walks the tree node's children for sliders and toggles alike, so node
					// order must match the row's child order. A slider takes a node only if its
					// name is SLIDER_360 or SLIDER_180; otherwise the slider is hidden.
					if (tree_root.GetChild(ic).name == "SLIDER_360")
					{
						s.minValue = 1f;
						s.maxValue = 360f;
						s.value = 90f;
						s.wholeNumbers = true;
						s.interactable = true;
						ic++;
					}
					else if (tree_root.GetChild(ic).name == "SLIDER_180")
					{
						s.minValue = 1f;
						s.value = 45f;
						s.maxValue = 180f;
						s.wholeNumbers = true;
						s.interactable = true;
						ic++;
					}
					else
						s.gameObject.SetActive(false);
				}

				else if (t != null)
				{
					if (ic < tree_root.childCount)
					{
						t.gameObject.SetActive(true);
						string cmds = tree_root.GetChild(ic).name;

						if (tree_root.GetChild(ic).GetComponent<CMDTree_override>() != null)
							cmds = tree_root.GetChild(ic).GetComponent<CMDTree_override>().GetRealCmd(cap);
						
						// A null override leaves the option visible but not clickable.
						if (cmds == null)
						{
							t.interactable = false;
							t.colors = cb_normal;
							cmds = tree_root.GetChild(ic).name;
						}
						else
						{
							t.interactable = true;
							t.colors = cb_normal;
						}

						t.isOn = false;
						// The label object's name keeps the real command, while the toggle name
						// and visible text keep the tree name that ClickCmdLine looks up.
						t.transform.GetChild(0).GetComponent<Text>().name = cmds;
						t.name = tree_root.GetChild(ic).name;
						t.transform.GetChild(0).GetComponent<Text>().text = tree_root.GetChild(ic).name;
						ic++;
					}
					else
						t.gameObject.SetActive(false);
				}
			}

			cmdline++;
		}
	}

	/// <summary>
	/// Focuses the input with a wide light-blue caret; moving the caret to the end is deferred to
	/// MoveTextEnd_NextFrame.
	/// </summary>
	public void SetText(string txt)
	{
		if_cmd.text = txt;
		if_cmd.Select();
		if_cmd.ActivateInputField();
		if_cmd.caretColor = (Color.blue + Color.white * 2f) / 3f;
		if_cmd.caretWidth = 20;
		if_cmd.customCaretColor = true;

		StartCoroutine(MoveTextEnd_NextFrame());
	}

	public void SetPlane(string plname)
	{
		Debug.Log("SET PlANE: " + plname);

		cap = gmd.GetAirplane(plname);
		if (cap == null)
			return;

		cmdline = 0;
		tree_root = cmdtree.transform;

		for (int i = 0; i < cmdlines.Length; i++)
			cmdlines[i].gameObject.SetActive(false);

		// An altitude above 1 picks an air tree, and the action picks incoming or outgoing; e.g.
		// _alt 0.5 and outgoing gives tree_ground_outgoing.
		if (cap._alt > 1.0f)
		{
			if (cap._action == Airplane.ACTIONS.ACTION_INCOMING)
				ClickCmdLine("tree_air_incoming");
			else
				ClickCmdLine("tree_air_outgoing");
		} else {
			if (cap._action == Airplane.ACTIONS.ACTION_INCOMING)
			{
				Debug.Log("CMDTREE: tree_ground_incoming");
				ClickCmdLine("tree_ground_incoming");
			}
			else
			{
				ClickCmdLine("tree_ground_outgoing");
				Debug.Log("CMDTREE: tree_ground_outgoing");
			}
		}

		SetText(plname + " ");
	}

	private IEnumerator MoveTextEnd_NextFrame()
	{
		yield return 0; // Skip the first frame in which this is called.
		if_cmd.MoveTextEnd(false); // Do this during the next frame.
	}

	/// <summary>
	/// Newest entry first, stamped with the clock text; beyond 30 entries the oldest is dropped,
	/// and the whole panel text is rebuilt on each call.
	/// </summary>
	private void AddHistory(string line)
	{
		history.Insert(0, txt_clock.text + " - " + line);
		if (history.Count > 30)
			history.RemoveAt(history.Count - 1);

		string str = string.Empty;
		for (int i = 0; i < history.Count; i++)
			str += history[i] + '\n';

		txt_history.text = str;
	}

	public void SendMsg(string buf, MSG_TYPE type, string saybuf, Airplane ap, bool highpriority = true, bool clientmsg = false)
	{
		// On the server, plane-less client messages go out with index 0, and messages about a
		// plane owned by the other controller go to that plane's _netidx. Neither kind is spoken
		// or logged locally.
		if (NetworkServer.active && (ap == null && clientmsg))
		{
			NetworkGameManager.instance.SendClientMsg((int)type, buf, saybuf, 0, highpriority);
			return;
		}
	
		if (NetworkServer.active && (ap != null && ap._owner != Settings.instance.controller))
		{
			NetworkGameManager.instance.SendClientMsg((int)type, buf, saybuf, ap._netidx, highpriority);
			return;
		}

		if (ap != null)
			Debug.Log(TM.FloatTimeToStrTime(gmd.daytime) + " * " + ap.name + " => ADD HISTORY: " + buf);
		else
			Debug.Log(TM.FloatTimeToStrTime(gmd.daytime) + "  CMD_MSG: " + buf);

		if (type == MSG_TYPE.MSG_PILOT)
		{
			prev_cmd = buf;
			prev_cmd_say = saybuf;
			prev_ap = ap;
		}

		if (TowerSpeak.instance != null && saybuf != null)
		{
			// The voice key is the plane name's hash, so one plane keeps one voice; messages
			// without a plane get a random key.
			if (ap != null)
				TowerSpeak.instance.Say(saybuf, ap.name.GetHashCode(), highpriority);
			else
				TowerSpeak.instance.Say(saybuf, UnityEngine.Random.Range(-9999, 9999), highpriority);
		}

		AddHistory(buf);
	}

	/// <summary>
	/// A network client only forwards the raw text. Otherwise the text is trimmed, the callsign is
	/// everything before the first space, and the rest goes to Airplane.Command. Example: "AB12
	/// CLIMB 5000" gives plane "AB12" and command "CLIMB 5000". "AB12 " trims to a single word and
	/// is logged as BAD CMD.
	/// </summary>
	public void HandleCommand(string icmd, bool clientcmd = false)
	{
		if (NetworkClient.active)
		{
			NetworkGameManager.instance.CallCmdClientCommand(icmd);
			return;
		}

		if (icmd.Length > 0)
		{
			icmd = icmd.Trim();

			if (icmd == "LAST PLANE CALLED")
			{
				if (prev_ap == null)
					SendMsg("Nobody called", MSG_TYPE.MSG_SYSTEM, null, null, true);
				else
					SendMsg(prev_cmd, MSG_TYPE.MSG_PILOT, prev_cmd_say, prev_ap, true);
			}
			else
			{
				string plane = null;

				for (int i = 0; i < icmd.Length && plane == null; i++)
					if (icmd[i] == ' ')
						plane = icmd.Substring(0, i);

				if (plane == null)
				{ 
					AddHistory("BAD CMD: " + icmd);
					return; 
				}

				Airplane ap = gmd.GetAirplane(plane);
				if (ap != null)
				{
					AddHistory("CMD: " + icmd);
					ap.Command(icmd.Substring(plane.Length + 1), clientcmd);
				} 
				else 
					AddHistory("PLANE NOT FOUND: " + plane);
			}
		}

		// Runs even for empty input, so every path closes the open command rows.
		for (int i = 0; i < cmdlines.Length; i++)
			cmdlines[i].gameObject.SetActive(false);
	}

	public void Command(string c)
	{
		Debug.Log("COMMAND: " + c);

		HandleCommand(c, false);
		if_cmd.text = string.Empty;
	}

	public void SEND_clicked()
	{
		Command(if_cmd.text);
	}

	private void RefreshInfo()
	{
		string info = string.Empty;

		if (cap == null)
		{
			info_block.text = string.Empty;
			return;
		}

		info += cap._name + '\n';
		info += "SPEED: " + (int)(cap._v.magnitude * 0.5924838f) + " knots\n";
		info += "  DIR: " + (int)cap._rot + '\n';
		info += "  ALT: " + (int)cap._alt + '\n';
		info += " TILT: " + (int)cap._tilt + '\n';
		info += "STATE: " + cap._state.ToString();

		info_block.text = info;
	}

	public void OpenHelp()
	{
		Application.OpenURL(Settings.HELP_URL);
	}

	void Update()
	{
		if (Game.instance != null)
			AdirsDetect.adirs_roads = if_cmd.text;

		// Objects are switched only when the toggle differs from the first object, so each array
		// needs at least one element.
		if (tgl_adirs.isOn != adirs_objs[0].activeSelf)
			for (int i = 0; i < adirs_objs.Length; i++)
				adirs_objs[i].SetActive(tgl_adirs.isOn);

		if (tgl_dbrite.isOn != dbrite_objs[0].activeSelf)
			for (int i = 0; i < dbrite_objs.Length; i++)
				dbrite_objs[i].SetActive(tgl_dbrite.isOn);

		if (tgl_strip.isOn != strip_objs[0].activeSelf)
			for (int i = 0; i < strip_objs.Length; i++)
				strip_objs[i].SetActive(tgl_strip.isOn);

		// The delete button shows only while a plane is selected and the input is shorter than 9
		// characters.
		if (btn_delete.activeSelf != (cap != null && if_cmd.text.Length < 9))
			btn_delete.SetActive(cap != null && if_cmd.text.Length < 9);

		if (gmd.score > 0)
			txt_score.text = "+" + gmd.score;
		else
			txt_score.text = string.Empty + gmd.score;

		if (btn_pause.toggled)
			Time.timeScale = 0f;
		else
			Time.timeScale = 1f;

		// In networked play the pause button is hidden, and a ground controller re-syncs runway
		// toggles every frame.
		if (NetworkGameManager.instance != null)
		{
			if (btn_pause.gameObject.activeSelf)
				btn_pause.gameObject.SetActive(false);

			if (Settings.instance.controller == Airplane.OWNER.OWNER_GROUND)
				UpdateClient();
		}

		// When not loading, firstmove drops by 2 per frame until it falls below 10 (20, 18, ...,
		// 10, then 8). After that LoadState and SetupRunways run each frame while it counts down
		// by 1 to 0. While loading it stops at 9 and LoadState repeats.
		if (firstmove > 0)
		{
			if (firstmove < 10)
			{
				GetComponent<CanvasWindow>().LoadState("cmdwin", -200f, 200f);
			}
			else
				firstmove--;

			if (!Game.instance.loading)
			{
				SetupRunways();	// Load list of labeled runways... (THE FASTEST)
				firstmove--;
			}

			if (btn_history.toggled != panel_history.activeSelf)
				panel_history.SetActive(btn_history.toggled);
		}

		if (!Game.instance.loading)
		{
			if (Settings.PRO_VERSION)
			{
				// Shows the direction plus 180 modulo 360, e.g. _winddir 270 displays 90.
				txt_wind_dir.text = string.Empty + TM.f2s(((int)Wind._winddir + 180) % 360);
				txt_wind_force.text = string.Empty + TM.f2s(Wind._windforce);
				wind_rot.localRotation = Quaternion.Euler(0f, 0f, 360f - Wind._winddir);
			}

			if (Input.GetKeyDown(KeyCode.Return))
				Command(if_cmd.text);

			string callsign = null;

			// The callsign is the text before the first space, or the whole text when there is
			// none; cap is re-derived every frame, so typing a callsign selects the plane and the
			// camera follows it.
			for (int i = 0; i < if_cmd.text.Length && callsign == null; i++)
				if (if_cmd.text[i] == ' ')
					callsign = if_cmd.text.Substring(0, i);

			if (callsign == null)
				callsign = if_cmd.text;

			cap = Game.instance.GetAirplane(callsign);

			if (cap != null)
				Follow.target = cap.transform;

			if (btn_history.toggled != panel_history.activeInHierarchy)
				panel_history.SetActive(btn_history.toggled);

			// Dropdown index 1 to 4 gives speed-up 2, 4, 8 or 16; any other index gives 1.
			if (dpd_speed.value == 1)
				gmd.speedup = 2f;
			else if (dpd_speed.value == 2)
				gmd.speedup = 4f;
			else if (dpd_speed.value == 3)
				gmd.speedup = 8f;
			else if (dpd_speed.value == 4)
				gmd.speedup = 16.0f;
			else
				gmd.speedup = 1f;

			// Time display
			int	seconds = (int)(Game.instance.daytime * 24f * 60f * 60f);
			// daytime is a fraction of a day: 0.5 gives 43200 s, shown as 12:00:00, and 1.0 gives
			// 86400, which wraps to 00:00:00.
			if (seconds >= 24 * 60 * 60)
				seconds -= 24 * 60 * 60;

			txt_clock.text = TM.GetPadNum(seconds / (60 * 60), 2) + ':' + TM.GetPadNum((seconds / 60) % 60, 2) + ':' + TM.GetPadNum(seconds % 60, 2);

			RefreshInfo();
			CheckViaUpdate();
		}
	}

	void OnDestroy()
	{
		// Saved under the same key that Update passes to LoadState.
		GetComponent<CanvasWindow>().SaveState("cmdwin");
	}
}
