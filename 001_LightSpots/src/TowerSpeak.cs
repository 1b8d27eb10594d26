/*
 * Drives spoken output and push-to-talk recognition through an external bridge process, with
 * registry values under REGROOT as the only channel between them. Awake resets the shared state,
 * and LateUpdate starts the Init coroutine once the airfield exists. Init publishes the
 * recognition vocabularies, then enters a once-per-second loop that launches or relaunches the
 * bridge and hands it one queued phrase at a time. Say fills the queue that this loop drains.
 * LateUpdate also turns LeftShift or a positive mm_shift into a record toggle, copies recognized
 * text into the command window and submits it on release.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Microsoft.Win32;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;


public class TowerSpeak: MonoBehaviour
{
	/// <summary>
	/// Registry key shared with the bridge. Awake builds it as
	/// HKEY_CURRENT_USER\SOFTWARE\&lt;companyName&gt;\&lt;productName&gt;_spc, and StartPlugin
	/// passes the same two names to the bridge as arguments.
	/// </summary>
	static public string REGROOT = "";


	/// <summary>
	/// Copied from the recon argument of init and only written to the log in Init.
	/// </summary>
	bool _recerror = false;

	class Pharse
	{
		string _text;
		string _textToRecognize;

		public Pharse()
		{
		}
	}

	public string cmd = "";



	int _changed = 0;
	int errcnt = 0;

	bool _testmode = false;

	void init(string dictionary, bool recon)
	{
		_recerror = recon;
	}

	/// <summary>
	/// Only stores the level; it reaches the bridge as the first field of each speakstring built in
	/// Init.
	/// </summary>
	void SpeechSetVolume(float vol)
	{
		m_volume = vol;
	}

	/// <summary>
	/// Phonetic alphabet, with index 0 for A through index 25 for Z.
	/// </summary>
	static public string[] abc = new string[] { "ALFA", "BRAVO", "CHARLIE", "DELTA", "ECHO", "FOXTROT", "GOLF", "HOTEL", "INDIA", "JULIET", "KILO", "LIMA", "MIKE", "NOVEMBER", "OSCAR", "PAPA", "QUEBEC", "ROMEO", "SIERRA", "TANGO", "UNIFORM", "VICTOR", "WHISKEY", "XRAY", "YANKEE", "ZULU" };
	/// <summary>
	/// Spoken form of 0 to 99 by index, with NINER for every 9; for example, saynumbers[49] is
	/// FOURTY NINER.
	/// </summary>
	static public string[] saynumbers = new string[] { "ZERO","ONE","TWO", "THREE","FOUR","FIVE","SIX","SEVEN","EIGHT","NINER","TEN","ELEVEN","TWELVE","THIRTEEN","FOURTEEN","FIFTEEN","SIXTEEN","SEVENTEEN","EIGHTEEN","NINETEEN","TWENTY","TWENTY ONE","TWENTY TWO","TWENTY THREE","TWENTY FOUR","TWENTY FIVE","TWENTY SIX","TWENTY SEVEN","TWENTY EIGHT","TWENTY NINER","THIRTY","THIRTY ONE","THIRTY TWO","THIRTY THREE","THIRTY FOUR","THIRTY FIVE","THIRTY SIX","THIRTY SEVEN","THIRTY EIGHT","THIRTY NINER","FOURTY","FOURTY ONE","FOURTY TWO","FOURTY THREE","FOURTY FOUR","FOURTY FIVE","FOURTY SIX","FOURTY SEVEN","FOURTY EIGHT","FOURTY NINER","FIFTY","FIFTY ONE","FIFTY TWO","FIFTY THREE","FIFTY FOUR","FIFTY FIVE","FIFTY SIX","FIFTY SEVEN","FIFTY EIGHT","FIFTY NINER","SIXTY","SIXTY ONE","SIXTY TWO","SIXTY THREE","SIXTY FOUR","SIXTY FIVE","SIXTY SIX","SIXTY SEVEN","SIXTY EIGHT","SIXTY NINER","SEVENTY","SEVENTY ONE","SEVENTY TWO","SEVENTY THREE","SEVENTY FOUR","SEVENTY FIVE","SEVENTY SIX","SEVENTY SEVEN","SEVENTY EIGHT","SEVENTY NINER","EIGHTY","EIGHTY ONE","EIGHTY TWO","EIGHTY THREE","EIGHTY FOUR","EIGHTY FIVE","EIGHTY SIX","EIGHTY SEVEN","EIGHTY EIGHT","EIGHTY NINER","NINETY","NINETY ONE","NINETY TWO","NINETY THREE","NINETY FOUR","NINETY FIVE","NINETY SIX","NINETY SEVEN","NINETY EIGHT","NINETY NINER"};
	/// <summary>
	/// Digit words that Init uses to spell values digit by digit.
	/// </summary>
	static public string[] numbers = new string[] { "ZERO", "ONE", "TWO", "THREE", "FOUR", "FIVE", "SIX", "SEVEN", "EIGHT", "NINER" };
	/// <summary>
	/// Eight compass points in clockwise order from north; dirs2 holds the same points in capitals.
	/// </summary>
	static public string[] dirs = new string[] { "north", "northeast", "east", "southeast", "south", "southwest", "west", "northwest" };
	static public string[] dirs2 = new string[] { "NORTH", "NORTHEAST", "EAST", "SOUTHEAST", "SOUTH", "SOUTHWEST", "WEST", "NORTHWEST" };

	/// <summary>
	/// While positive it acts like a held LeftShift: LateUpdate counts it down in unscaled time,
	/// and Init holds back queued speech.
	/// </summary>
	static public float mm_shift = 0f;

	void Awake()
	{
		mm_shift = 0f;
		REGROOT = "HKEY_CURRENT_USER\\SOFTWARE\\" + Application.companyName + "\\" + Application.productName + "_spc";
		instance = this;
		saybuffer = new List<SayText>();
		// Scene build index 2 counts as test mode: Init then needs no Game and publishes only the
		// placeholder vocabularies.
		_testmode = SceneManager.GetActiveScene().buildIndex == 2;
		needinit = true;
		// State 0 makes the first pass of the Init loop launch the bridge.
		Registry.SetValue(REGROOT, "speakstate", "0");
		Registry.CurrentUser.Flush();
	}

	/// <summary>
	/// High-priority text goes to the head of the queue, so it is spoken next. The hash later seeds
	/// the random voice choices, so equal hashes get the same randomized gender, tone and speed.
	/// </summary>
	public void Say(string txt, int hash, bool high_priority)
	{
		if (high_priority)
		{
			saybuffer.Insert(0, new SayText(txt, hash));
		} else
		{
			saybuffer.Add(new SayText(txt, hash));
		}
	}

	[HideInInspector]
	public bool inited;

	float m_volume = 1f;

	/// <summary>
	/// Sets master times speech volume, or silence when say is false. While Init's loop runs it
	/// re-applies the settings product only when that product changes, so a false here lasts until
	/// those settings change.
	/// </summary>
	public void SetVolume(bool say)
	{
		if (say)
		{
			SpeechSetVolume(Settings.instance.vol_master * Settings.instance.vol_speech);
		}
		else
		{
			SpeechSetVolume(0f);
		}
	}

	void StartPlugin()
	{
		// Clearing speakstring and setting state 1 before the launch means no stale phrase is
		// picked up and the loop starts counting waits from zero.
		Registry.SetValue(REGROOT, "speakstring", string.Empty);
		Registry.SetValue(REGROOT, "speakstate", "1");
		Registry.CurrentUser.Flush();
		// The process runs with no window and its handle is disposed at once, so this class never
		// tracks it; a silent bridge is only noticed through errcnt in Init.
		Process p = new Process();
		p.StartInfo.FileName = Application.dataPath + "/TowerSpeak/towerspeakbridge.exe";
		// Arguments: the quoted company name, the quoted product name with _spc, PRO or NORMAL,
		// and the quoted folder above the data path.
		p.StartInfo.Arguments = "\"" + Application.companyName + "\" \"" + Application.productName + "_spc\" " + (Settings.PRO_VERSION ? "PRO" : "NORMAL") + " \"" + Application.dataPath + "/..\"";
		p.StartInfo.CreateNoWindow = true;
		p.StartInfo.UseShellExecute = false;
		p.Start();
		p.Dispose();
		errcnt = 0;
		Debug.LogWarning("SPEAK: Start speak plugin");
	}

	void Start()
	{
		SpeechSetVolume(Settings.instance.vol_master * Settings.instance.vol_speech);
	}

	float prevvol = -1f;

	IEnumerator Init()
	{
		
		inited = true;
		// startdelay is set in LateUpdate just before this coroutine starts: 1 s in test mode, 6 s
		// otherwise.
		yield return TM.WaitForRealSeconds(startdelay);
		// Waits until a Game exists (not needed in test mode) and its loadingcnt has reached
		// LOAD_EXPLANES.
		while ((Game.instance == null && !_testmode) || (Game.instance != null && Game.instance.loadingcnt < Game.LOAD_EXPLANES))
		{
			yield return TM.WaitForRealSeconds(0.1f);
		}
		Debug.Log("start speech!");
		Debug.Log("Record error state: " + _recerror);

		string speech_numbers = "";
		string speech_bignumbers = "";
		string speech_airplanes = "";
		string speech_runways = "";
		string speech_taxiways = "";

		
		// Short fixed entries are published and flushed first, so the bridge has lists to read
		// before the real ones are built; in test mode they stay the only ones.
		Registry.SetValue(REGROOT, "recog_numbers", "1|1A");
		Registry.SetValue(REGROOT, "recog_runways", "A|A");
		Registry.SetValue(REGROOT, "recog_taxiways", "T|T");
		Registry.SetValue(REGROOT, "recog_airplanes", "ASDF|FDSA");
		Registry.SetValue(REGROOT, "recog_bignumbers", "12|12A");
		Registry.CurrentUser.Flush();

		if (!_testmode)
		{
			// Entries take the form value;spoken|. For i = 25, thousands is 2 and hundreds is 5,
			// giving 2500;2 THOUSANDS 5 HUNDREDS|. For i = 5 the result is 500; 5 HUNDREDS| with a
			// leading space, and for i = 100 it is 10000;10 THOUSANDS|.
			for (int i = 1; i <= 100; i++)
			{
				string buf = "";
				int hundreds = (i % 10);
				int thousands = (i / 10);
				if (thousands > 0)
				{
					buf = "" + thousands + " THOUSAND";
					if (thousands > 1)
					{
						buf += "S";
					}
				}
				if (hundreds > 0)
				{
					buf = buf + " " + hundreds + " HUNDRED";
					if (hundreds > 1)
					{
						buf += "S";
					}
				}
				speech_bignumbers = speech_bignumbers + (i * 100) + ";" + buf + "|";
			}

			// Each value from 0 to 360 is spelled digit by digit with no leading zeros; for
			// example, 270 becomes 270; TWO SEVEN ZERO| and 7 becomes 7; SEVEN|.
			for (int i = 0; i <= 360; i++)
			{
				string buf = "";
				if (i < 10)
				{
					buf = " " + numbers[i];
				}
				else if (i < 100)
				{
					buf = " " + numbers[(i / 10)] + " " + numbers[(i % 10)];
				}
				else
				{
					buf = " " + numbers[(i / 100)] + " " + numbers[((i / 10) % 10)] + " " + numbers[(i % 10)];
				}
				speech_numbers = speech_numbers + i + ";" + buf + "|";
			}

			for (int i = 0; i <= 360; i++)
			{
				string buf = "";
				if (i < 10)
				{
					buf = " " + numbers[i];
				}
				else if (i < 100)
				{
					buf = " " + numbers[(i / 10)] + " " + numbers[(i % 10)];
				}
				else
				{
					buf = " " + numbers[(i / 100)] + " " + numbers[((i / 10) % 10)] + " " + numbers[(i % 10)];
				}
				speech_numbers = speech_numbers + i + ";" + buf + "|";
			}

			// Each runway and taxiway name goes in once, with the road's sayname as its spoken
			// form; roads of other types are left out.
			Airfield af = Game.instance.airfield;
			int rs = af.roads.Count;
			List<string> added = new List<string>();

			for (int i = 0; i < rs; i++)
			{
				Road r = af.roads[i];
				if (!added.Contains(r.name))
				{
					if (r.type == Road.ROAD_TYPE.RT_RUNWAY)
					{
						speech_runways = speech_runways + r.name + ";" + r.sayname + "|";
						added.Add(r.name);
					}
					if (r.type == Road.ROAD_TYPE.RT_TAXIWAY)
					{
						speech_taxiways = speech_taxiways + r.name + ";" + r.sayname + "|";
						added.Add(r.name);
					}
				}
			}
			added.Clear();
			int lcnt = Game.instance.loadingcnt;
			while (lcnt < Game.LOAD_EXPLANES)
			{
				Debug.LogWarning("Speech wait for loading!");
				yield return TM.WaitForRealSeconds(0.25f);
			}
			// Each airplane adds its _name with _sayname. If it has an outgoing timetable plane,
			// that plane is added too, with its spoken form from SetupSaynameFromTT. The added
			// list keeps names from repeating.
			int ac = Game.instance.airplanes.Count;
			for (int i = 0; i < ac; i++)
			{
				Airplane a = Game.instance.airplanes[i];
				if (!added.Contains(a.name))
				{
					speech_airplanes = speech_airplanes + a._name + ";" + a._sayname + "|";
					added.Add(a.name);
				}
				if (a._timetable.outgoing != null && !added.Contains(a._timetable.outgoing.plane))
				{
					speech_airplanes = speech_airplanes + a._timetable.outgoing.plane + ";" + a.SetupSaynameFromTT(a._timetable.outgoing) + "|";
					added.Add(a._timetable.outgoing.plane);
				}
			}
			added.Clear();
				
			Debug.Log("speech db lengths: " + speech_numbers.Length + " / " + speech_runways.Length + " / " + speech_taxiways.Length + " / " + speech_airplanes.Length + " / " + speech_bignumbers.Length);

			Debug.Log("speech airplanes: " + speech_airplanes);

			// The real vocabularies replace the placeholders in one flush, followed by a short
			// pause before the loop starts.
			Registry.SetValue(REGROOT, "recog_numbers", speech_numbers);
			Registry.SetValue(REGROOT, "recog_runways", speech_runways);
			Registry.SetValue(REGROOT, "recog_taxiways", speech_taxiways);
			Registry.SetValue(REGROOT, "recog_airplanes", speech_airplanes);
			Registry.SetValue(REGROOT, "recog_bignumbers", speech_bignumbers);
			Registry.CurrentUser.Flush();

			yield return TM.WaitForRealSeconds(0.25f);
		}

		SpeechSetVolume(Settings.instance.vol_master * Settings.instance.vol_speech);

		// Polled once per second. State 0 launches the bridge. State 1 means waiting, and more
		// than 10 consecutive waits relaunch the bridge. State 2 is handled below, and other
		// values do nothing. An empty or missing speakstate counts as 0, while a non-numeric one
		// makes int.Parse throw and ends the coroutine.
		while (true)
		{
			string sstate_s = Registry.GetValue(REGROOT, "speakstate", "0") as string;
			int state = 0;
			if (sstate_s != null && sstate_s.Length > 0)
			{
				state = int.Parse(sstate_s);
			}
			switch (state)
			{
				case 0:
					StartPlugin();

					break;
				case 1:
					errcnt++;

					if (errcnt > 10)
					{
						StartPlugin();
					}

					break;
				// This class never writes 2. It treats the value as the bridge being ready and
				// writes 1 back at the end, so each 2 is handled once.
				case 2:
					errcnt = 0;
					string prevsay = Registry.GetValue(REGROOT, "speakstring", "") as string;
					// prevvol starts at -1, so the first pass always pushes the current volume.
					if (prevvol != Settings.instance.vol_master * Settings.instance.vol_speech)
					{
						SpeechSetVolume(Settings.instance.vol_master * Settings.instance.vol_speech);
						prevvol = Settings.instance.vol_master * Settings.instance.vol_speech;
					}
					if (saybuffer.Count > 0)
					{
						// A phrase is handed over only once the previous speakstring has been
						// cleared, and not while recording, so speech waits during push-to-talk.
						if (prevsay == null || prevsay.Length == 0)
						{
							if (!Input.GetKey(KeyCode.LeftShift) && mm_shift <= 0f)
							{
								int tone = 0;
								int spd = 0;
								string gen = "male";

								int hash = saybuffer[0].hash;

								// Seeding with the phrase hash makes the random gender, tone and
								// speed below repeat for equal hashes; it also resets Unity's
								// shared Random sequence.
								Random.InitState(hash);

								// spc_gender 1 gives female and 2 gives a seeded coin flip; 0 or
								// any other value keeps male.
								if (Settings.instance.spc_gender == 1)
								{
									gen = "female";
								}
								if (Settings.instance.spc_gender == 2)
								{
									gen = ((Random.Range(0, 2) == 0) ? "female" : "male");
								}
								// spc_tone 0 to 4 maps to -10, -5, 0, 5 and 10. A value of 5 picks
								// one of those at random, since Random.Range(-2, 3) returns -2 to
								// 2. Other values keep 0.
								if (Settings.instance.spc_tone == 0)
								{
									tone = -10;
								}
								if (Settings.instance.spc_tone == 1)
								{
									tone = -5;
								}
								if (Settings.instance.spc_tone == 2)
								{
									tone = 0;
								}
								if (Settings.instance.spc_tone == 3)
								{
									tone = 5;
								}
								if (Settings.instance.spc_tone == 4)
								{
									tone = 10;
								}
								if (Settings.instance.spc_tone == 5)
								{
									tone = Random.Range(-2, 3) * 5;
								}
								// spc_speed 0 to 4 maps to -4, -2, 0, 2 and 3. A value of 5 picks
								// a whole number from -4 to 2. Other values keep 0.
								if (Settings.instance.spc_speed == 0)
								{
									spd = -4;
								}
								if (Settings.instance.spc_speed == 1)
								{
									spd = -2;
								}
								if (Settings.instance.spc_speed == 2)
								{
									spd = 0;
								}
								if (Settings.instance.spc_speed == 3)
								{
									spd = 2;
								}
								if (Settings.instance.spc_speed == 4)
								{
									spd = 3;
								}
								if (Settings.instance.spc_speed == 5)
								{
									spd = Random.Range(-4, 3);
								}

								// The format is volume|speed|tone|gender|text; for example, volume
								// 1, speed 0, tone -5 and female give 1|0|-5|female| followed by
								// the phrase. The phrase leaves the queue only after it is
								// written.
								string say = "" + m_volume + "|" + spd + "|" + tone + "|" + gen + "|" + saybuffer[0].say;
								Registry.SetValue(REGROOT, "speakstring", say);
								saybuffer.RemoveAt(0);
							}
						}
					}

					Registry.SetValue(REGROOT, "speakstate", "1");

				break;
			}
			yield return TM.WaitForRealSeconds(1);
		}
	}

	/// <summary>
	/// A queued phrase: its text plus the hash that seeds its voice choices.
	/// </summary>
	class SayText
	{
		public string say;
		public int hash;

		public SayText(string str,int h)
		{
			say = str;
			hash = h;
		}
	}

	List<SayText> saybuffer;
	float startdelay;
	bool needinit = true;

	/// <summary>
	/// Set in Awake, so it refers to the last TowerSpeak to wake.
	/// </summary>
	static public TowerSpeak instance;

	/// <summary>
	/// Local copy of the last value written to recogbutton, so LateUpdate can test it without
	/// reading the registry.
	/// </summary>
	bool recstate = false;

	/// <summary>
	/// Turning recording on clears recogstring, so text from the previous press is not shown.
	/// </summary>
	void SetRecButtonState(bool btn)
	{
		Registry.SetValue(REGROOT, "recogbutton", btn ? "1" : "0");
		if (btn)
		{
			Registry.SetValue(REGROOT, "recogstring", string.Empty);
		}
		recstate = btn;
	}


	bool GetRecButtonState()
	{
		return recstate;
	}

	/// <summary>
	/// The as cast yields null for a value that is not a string.
	/// </summary>
	string GetRecText()
	{
		return Registry.GetValue(REGROOT, "recogstring", string.Empty) as string;
	}

	public bool tabstart;

	/// <summary>
	/// Starts below zero. Each refresh adds 0.25, but the countdown only runs at zero or above, so
	/// the first refreshes fire on consecutive frames (-1, -0.75, -0.5, -0.25, 0) before a 0.25 s
	/// rhythm sets in.
	/// </summary>
	float txtrefresh_timer = -1f;

	void LateUpdate()
	{
		if (mm_shift > 0f)
		{
			mm_shift -= Time.unscaledDeltaTime;
		}
		if (txtrefresh_timer >= 0f)
		{
			txtrefresh_timer -= Time.unscaledDeltaTime;
		}

		// Init is started once, when the airfield exists or in test mode; startdelay is set first
		// because Init waits on it.
		if (needinit)
		{
			if ((Game.instance != null && Game.instance.airfield != null) || _testmode)
			{
				if (_testmode)
				{
					startdelay = 1;
				}
				else
				{
					startdelay = 6f;
				}
				StartCoroutine(Init());
				needinit = false;
			}			
		}

		// Push-to-talk only works while the command window exists and the game is not loading.
		if (Game.instance != null && Game.instance.cmdwin != null && !Game.instance.loading)
		{
			// Holding LeftShift keeps mm_shift just above zero on each frame, because the
			// countdown above runs first. The key and mm_shift therefore share one path: mm_shift
			// drops to zero or below on the first frame after release.
			if (Input.GetKey(KeyCode.LeftShift) && mm_shift <= 0f)
			{
				mm_shift = 0.0001f;
			}
			// Starts recording on a key press, or when mm_shift is positive while not recording;
			// recstate prevents a repeated start on later frames.
			if (Input.GetKeyDown(KeyCode.LeftShift) || (!GetRecButtonState() && mm_shift > 0f))
			{
				PrefabManager.instance.GetComponent<AudioSource>().PlayOneShot(PrefabManager.instance.sfx_recon);
				SetRecButtonState(true);
			}
			// Stops on key release, or when mm_shift has run out while recording, then submits
			// whatever text the command window holds.
			if (Input.GetKeyUp(KeyCode.LeftShift) || (GetRecButtonState() && mm_shift <= 0f))
			{
				PrefabManager.instance.GetComponent<AudioSource>().PlayOneShot(PrefabManager.instance.sfx_recoff);
				SetRecButtonState(false);
				Game.instance.cmdwin.SEND_clicked();
			}
			// While recording, the command window's text is replaced with recogstring whenever the
			// refresh timer allows.
			if (Input.GetKey(KeyCode.LeftShift) || mm_shift > 0f)
			{
				if (txtrefresh_timer <= 0f)
				{
					Game.instance.cmdwin.SetText(GetRecText());
					txtrefresh_timer += 0.25f;
				}
			}
		}
	}

	/// <summary>
	/// Leaves the shared key in the state Awake expects: silent, record button off and speakstate
	/// 0.
	/// </summary>
	void OnDestroy()
	{
		SpeechSetVolume(0f);
		SetRecButtonState(false);
		Registry.SetValue(REGROOT, "speakstate", "0");
		Registry.CurrentUser.Flush();
	}
}
