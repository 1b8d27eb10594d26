/*
 * Runs the airport selection menu. Awake adds blocks and loading backgrounds from airfield
 * extension bundles. OnEnable fills the airport, weather and time dropdowns and restores saved
 * choices from PlayerPrefs, Update keeps the shown block, the tutorial lock and the traffic label
 * in step with the dropdowns, and OnDisable writes the choices back. PlayGame checks the
 * selection, passes it to Settings and starts a coroutine that loads any extension bundles and
 * then the scene named by the airport code.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
public class Menu_Airport : MonoBehaviour
{
	public List<GameObject> right_blocks;

	public Dropdown dd_airport, dd_forecast, dd_time;
	public Toggle tgl_tutorial;
	public GameObject ErrorWindow;
	public Loading loading;
	public Sprite[] loadingbgs;
	public Slider sld_traffic;
	public Text txt_traffic;
	GameObject[] runways;
	Menu_AirportItem[] items;
	bool prev_tutor;

	/// <summary>
	/// Index of the last dropdown entry backed by a real airport block; picking an entry beyond it
	/// sends OpenLink instead of starting a game.
	/// </summary>
	[HideInInspector]
	public int lastvalid;

	void Awake () {
		Debug.Log("Menu Airport Awake");
		AssetsManager.instance.UnloadAll();

		string[] extensions = AssetsManager.instance.GetAllFromPath("./Extensions/Airfields/");
		List<Sprite> bgsTmp = new List<Sprite>();


		for (int i = 0; i < loadingbgs.Length; i++) {
			bgsTmp.Add(loadingbgs[i]);
		}


		for (int i = 0; i < extensions.Length; i++) {
			Debug.Log("extension found: " + extensions[i]);
			// Each extension folder must hold a lower-case <name>_menu bundle containing an
			// upper-case <name>.prefab block and a loading_bg_<name>.png sprite.
			AssetBundle bundle = AssetsManager.instance.LoadAsset("./Extensions/Airfields/" + extensions[i] + "/" + extensions[i].ToLower() + "_menu");
			if (bundle != null) {
				GameObject prefab = bundle.LoadAsset<GameObject>(extensions[i].ToUpper() + ".prefab");
				Sprite bg = bundle.LoadAsset<Sprite>("loading_bg_" + extensions[i].ToLower() + ".png");
				bgsTmp.Add(bg);

				GameObject block = (GameObject)Instantiate(prefab, prefab.transform.position, Quaternion.identity);
				block.transform.parent = transform.GetChild(0);
				block.transform.localScale = Vector3.one;
				// New blocks copy the position and size of the built-in TIST block.
				block.transform.position = transform.GetChild(0).FindChild("TIST").position;
				block.name = block.name.Replace("(Clone)", string.Empty);
				block.GetComponent<RectTransform>().sizeDelta = transform.GetChild(0).FindChild("TIST").GetComponent<RectTransform>().sizeDelta;
				// Places the block so that two siblings remain after it.
				block.transform.SetSiblingIndex(block.transform.parent.childCount - 3);
			}
		}

		loadingbgs = bgsTmp.ToArray();
		// Items are collected after instantiation so that extension blocks also become dropdown
		// entries; OnEnable, called just below, needs this array.
		items = GetComponentsInChildren<Menu_AirportItem>();
        OnEnable();
	}

	void OnEnable() {
		if (NetworkMgr.instance != null)
		{
			NetworkMgr.instance.NetworkDisable();
		}

		if (runways == null){
			runways = GameObject.FindGameObjectsWithTag("runway");
		}

		Debug.Log("OnEnable!!!!!");
		Debug.Log("Runways found: " + runways.Length);

		// Load runways from PlayerPrefs
		for (int i = 0; i < runways.Length; i++)
		{
			// Each key joins the grandparent name with the toggle name, so block X with toggle 10
			// gives X_10; OnDisable writes the same keys.
			runways[i].GetComponent<Toggle>().isOn = PlayerPrefs.GetInt(runways[i].transform.parent.parent.name + "_" + runways[i].name, 0) > 0;
		}

		// populate list of menus
		dd_airport.options.Clear();
		prev_tutor = true;

		Dropdown.OptionData option = null;

		right_blocks = new List<GameObject> ();
		for (int i = 0; i < items.Length; i++) {
			right_blocks.Add(items[i].gameObject);
			option = new Dropdown.OptionData();
			option.text = items[i].SHORTNAME;
			dd_airport.options.Add(option);
		}
		// Counted before BmtMicro may add entries, so only real airport blocks are included.
		lastvalid = right_blocks.Count-1;
		
		// add missing
		if (TowerSteamManager.NOSTEAM)
			GetComponent<BmtMicro>().AddItems();

		dd_airport.value = -1;
		dd_airport.value = PlayerPrefs.GetInt("map_idx", 0);

		// The option order sets the forecast index passed to Settings: 0 Clear, 1 Foggy, 2 Stormy,
		// 3 Random.
		dd_forecast.options.Clear();
		option = new Dropdown.OptionData();
		option.text = "Clear";
		dd_forecast.options.Add(option);
		option = new Dropdown.OptionData();
		option.text = "Foggy";
		dd_forecast.options.Add(option);
		option = new Dropdown.OptionData();
		option.text = "Stormy";
		dd_forecast.options.Add(option);
		option = new Dropdown.OptionData();
		option.text = "Random";
		dd_forecast.options.Add(option);
		dd_forecast.value = -1;
		dd_forecast.value = PlayerPrefs.GetInt("map_forecast", 0);

		dd_time.options.Clear();
		// Entry i shows hour i, so the dropdown index is the hour; 7 shows 07:00.
		for (int i = 0; i < 24; i++) {
			option = new Dropdown.OptionData();
			if (i < 10) {
				option.text = "0" + i + ":00";
			} else {
				option.text = "" + i + ":00";
			}
			dd_time.options.Add(option);
		}
		dd_time.value = -1;
		dd_time.value = PlayerPrefs.GetInt("map_time", 0);
		// The tutorial starts ticked only if the saved flag, which defaults to 1, is set and the
		// chosen entry's text contains "TIST -".
		tgl_tutorial.isOn = PlayerPrefs.GetInt("map_tutor", 1) > 0 && dd_airport.options[dd_airport.value].text.Contains("TIST -");
		CloseError();

		// saved params
		sld_traffic.value = PlayerPrefs.GetInt("map_traffic", 100);
		txt_traffic.text = ((int)sld_traffic.value) + "%";
	}

	void ShowRunwayError() {
		ErrorWindow.SetActive(true);
	}

	public void CloseError() {
		ErrorWindow.SetActive(false);
	}

	IEnumerator coGoLevel (string lvlname) {
		// Lets a few frames and short delays pass after the loading screen is activated, before
		// the blocking bundle and scene loads.
		yield return new WaitForEndOfFrame();
		yield return new WaitForSeconds(0.1f);
		yield return new WaitForEndOfFrame();
		if (Settings.instance.extension) {
			yield return new WaitForSeconds(0.05f);
			// Extension airfields need their databases and airfield bundles loaded before the
			// scene of the same name.
			AssetsManager.instance.LoadAsset("Extensions/Airfields/" + lvlname + "/" + lvlname + "_databases").LoadAllAssets();
			yield return new WaitForSeconds(0.05f);
			AssetsManager.instance.LoadAsset("Extensions/Airfields/" + lvlname + "/" + lvlname + "_airfield");	
			yield return new WaitForSeconds(0.05f);
		}
		yield return new WaitForSeconds(0.05f);
		SceneManager.LoadScene(lvlname);
	}
	public void PlayGame() {
		Settings.instance.controller = Airplane.OWNER.OWNER_BOTH;

		// Entries past lastvalid start no game.
		if (dd_airport.value > lastvalid) {
			base.SendMessage("OpenLink");
			return;
		}

		// The code is the first four characters of the option text, so every option needs at least
		// four characters; three codes count as built in and all others as extensions.
		string lvlname = dd_airport.options[dd_airport.value].text.Substring(0,4).ToUpper();
		Settings.instance.extension = !(lvlname.Equals("TIST") || lvlname.Equals("KLAX") || lvlname.Equals("KPHL"));
		List<string> selected = new List<string>();

		for (int i = 0; i < runways.Length; i++) {
			Toggle t = runways[i].GetComponent<Toggle>();
			// Only toggles under the shown block are active in the hierarchy, so runways of hidden
			// airports are ignored.
			if (t != null && t.isOn && t.gameObject.activeInHierarchy) {
				selected.Add(t.name);
			}
		}


		if (selected.Count < 1) {
			Debug.Log("no runway selected!");
			ShowRunwayError();
			return;
		}
		// Time and forecast are passed as dropdown indices, that is, as the hour and the forecast
		// kind.
		Settings.instance.ApplyMapSetup(lvlname.ToUpper(), selected, dd_time.value, dd_forecast.value, (int) sld_traffic.value);
		Settings.instance.tutorial = tgl_tutorial.isOn && tgl_tutorial.gameObject.activeInHierarchy;
		if (Settings.instance.tutorial) {
			// The tutorial always starts at hour 14.
			Settings.instance.time = 14;
		}
		loading.txt_levelname.text = dd_airport.options[dd_airport.value].text;
		loading.gameObject.SetActive(true);

		for (int i = 0; i < loadingbgs.Length; i++) {
			// If several backgrounds contain the code, the last one in the array wins.
			if (loadingbgs[i].name.ToUpper().Contains(lvlname.ToUpper())) {
				loading.bg.sprite = loadingbgs[i];
			}
		}

		StartCoroutine(coGoLevel(lvlname.ToUpper()));
	}

	void SetupMapTimer() {
			dd_time.value = -1;
			dd_time.value = PlayerPrefs.GetInt("map_time", 0);
	}
	public void Update() {
		txt_traffic.text = ((int)sld_traffic.value) + "%";
		// The tutorial toggle is shown only for the TIST entry; while it is on, the time is locked
		// to 14 and only runway 28 stays selected.
		tgl_tutorial.gameObject.SetActive(dd_airport.options[dd_airport.value].text.Contains("TIST -"));
		if (tgl_tutorial.isOn && tgl_tutorial.gameObject.activeInHierarchy) {
			dd_time.value = 14;
			dd_time.captionText.text = "Tutorial";
			dd_time.interactable = false;
			for (int i = 0; i < runways.Length; i++) {
				Toggle t = runways[i].GetComponent<Toggle>();
				if (t != null && t.gameObject.activeInHierarchy) {
					t.isOn = t.name == "28";
				}
			}
		} else if (prev_tutor){
			// Runs on the frame the tutorial lock ends and restores the editable time and its
			// saved hour; OnEnable sets prev_tutor, so this also runs on the first frame.
			if (!tgl_tutorial.isOn || !tgl_tutorial.gameObject.activeInHierarchy) {
				dd_time.interactable = true;
				SetupMapTimer();
			}
		}
		prev_tutor = tgl_tutorial.isOn  && tgl_tutorial.gameObject.activeInHierarchy;
		// Shows only the block matching the dropdown and updates the caption colour when a block
		// changes state: tan past lastvalid, white otherwise.
		for (int i = 0; i < right_blocks.Count; i++) {
			if (right_blocks[i].activeInHierarchy != (i == dd_airport.value))
			{
				right_blocks[i].SetActive(i == dd_airport.value);
				if (dd_airport.value > lastvalid) {
					dd_airport.GetComponentInChildren<Text>().color = new Color(193f/255f, 162f / 255f, 119f / 255f);
				}
				else {
					dd_airport.GetComponentInChildren<Text>().color = Color.white;
				}
			}
		}
	}

	void OnDisable() {
		// Saves each choice under the keys OnEnable reads.
		PlayerPrefs.SetInt("map_time", dd_time.value);
		PlayerPrefs.SetInt("map_forecast", dd_forecast.value);
		PlayerPrefs.SetInt("map_idx", dd_airport.value);
		PlayerPrefs.SetInt("map_tutor", tgl_tutorial.isOn ? 1 : 0);
		PlayerPrefs.SetInt("map_traffic", (int) sld_traffic.value);
		if (runways != null)
		for (int i = 0; i < runways.Length; i++) {
			if (runways[i] != null)
			PlayerPrefs.SetInt(runways[i].transform.parent.parent.name + "_" + runways[i].name, runways[i].GetComponent<Toggle>().isOn ? 1 : 0);
		}
		PlayerPrefs.Save();
	}
}
