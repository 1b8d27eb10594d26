/*
 * Drives the multiplayer airport setup menu. It adds airfield menu blocks and loading backgrounds
 * found in extension bundles, fills the airport, weather, hour and controller dropdowns and the
 * runway toggles from PlayerPrefs, and lets the player host or join through NetworkMgr. Update
 * mirrors the network status, gives a joining client five seconds to connect, and shows only the
 * block of the selected airport. Starting goes through NetworkConnectionMgr: a connected client
 * raises wanaready, a ready host calls PlayGame2 at once, and clients call PlayGame2 themselves
 * once startgame is set. PlayGame2 stores the setup in Settings and loads the level through a
 * coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;
using UnityEngine.Networking;

using UnityEngine.SceneManagement;

public class Menu_Multiairport : MonoBehaviour
{
    /// <summary>
    /// Points at the most recently awakened instance of this menu.
    /// </summary>
    public static Menu_Multiairport instance;

    /// <summary>
    /// One block per Menu_AirportItem, in the same order as the airport dropdown options, so a
    /// dropdown index selects a block.
    /// </summary>
    public List<GameObject> right_blocks;

    public Dropdown dd_airport;
    public Dropdown dd_forecast;
    public Dropdown dd_time;
    public Dropdown dd_controller;
    public InputField if_name;
    public InputField if_ipnumber;

    public GameObject panel_setup;
    public GameObject ErrorWindow;
    public Loading loading;

    public Sprite[] loadingbgs;

    public Slider sld_traffic;
    public Text txt_traffic;
    public Text txt_netstatus;


    /// <summary>
    /// Seconds left for a client to leave the Connecting status; counted down in Update with
    /// unscaled time.
    /// </summary>
    float connecting_timer;

    /// <summary>
    /// Runway toggles found under this menu by BuildRunwayList; rebuilt on every OnEnable.
    /// </summary>
    public List<GameObject> runways;

    Menu_AirportItem[] items;

    /// <summary>
    /// Highest airport index that starts a level; PlayGame2 sends OpenLink for any higher index and
    /// Update colors the caption yellow for it.
    /// </summary>
    [HideInInspector]
    public int lastvalid;

    /// <summary>
    /// True while hosting or not yet joined; false after StartClient, which makes the setup
    /// controls read-only.
    /// </summary>
    bool server;

    void Awake()
    {
        instance = this;

        connecting_timer = 0.0f;

        Debug.Log("Menu multiAirport Awake");

        // Each returned name is treated as an airfield folder whose menu bundle is that folder
        // plus the lowercased name with _menu appended.
        string[] extensions = AssetsManager.instance.GetAllFromPath("./Extensions/Airfields/");
        List<Sprite> bgs = new List<Sprite>();

        for (int i = 0; i < loadingbgs.Length; i++)
        {
            bgs.Add(loadingbgs[i]);
        }

        for (int i = 0; i < extensions.Length; i++)
        {
            Debug.Log("extension found: " + extensions[i]);
            AssetBundle bundle = AssetsManager.instance.LoadAsset("./Extensions/Airfields/" + extensions[i] + "/" + extensions[i].ToLower() + "_menu");
            if (bundle != null)
            {
                GameObject prefab = bundle.LoadAsset<GameObject>(extensions[i].ToUpper() + ".prefab");
                Sprite loading_bg = bundle.LoadAsset<Sprite>("loading_bg_" + extensions[i].ToLower() + ".png");
                bgs.Add(loading_bg);

                // The new block takes the parent, position and size of the TIST block under the
                // first child, loses its Clone suffix, and is moved to three places before the end
                // of its siblings.
                GameObject block = (GameObject)Instantiate(prefab, prefab.transform.position, Quaternion.identity);
                block.transform.parent = transform.GetChild(0);
                block.transform.localScale = Vector3.one;
                block.transform.position = transform.GetChild(0).FindChild("TIST").position;
                block.name = block.name.Replace("(Clone)", string.Empty);
                block.GetComponent<RectTransform>().sizeDelta = transform.GetChild(0).FindChild("TIST").GetComponent<RectTransform>().sizeDelta;
                block.transform.SetSiblingIndex(block.transform.parent.childCount - 3);
            }
        }

        loadingbgs = bgs.ToArray();

        // Gathered after the extension blocks are added so they get dropdown entries too; OnEnable
        // reads this array, so it is called only once the array is filled.
        items = GetComponentsInChildren<Menu_AirportItem>();

        OnEnable();
    }

    /// <summary>
    /// Depth-first search that stops at the first object tagged runway on each branch, so objects
    /// below a runway are not searched.
    /// </summary>
    void BuildRunwayList(Transform root)
    {
        if (root.tag == "runway")
        {
            runways.Add(root.gameObject);
        }
        else
        {
            for (int i = 0; i < root.childCount; i++)
            {
                BuildRunwayList(root.GetChild(i));
            }
        }
    }

    void OnEnable()
    {
        // Networking is switched on while this menu is shown; the settings and statistics menus
        // switch it off in their OnEnable.
        NetworkMgr.instance.NetworkEnable();

        // Each opening starts in host mode, so the setup controls stay editable until StartClient.
        server = true;

        if_ipnumber.text = PlayerPrefs.GetString("network_ip", string.Empty);

        AllowLeftBlock();

        runways = new List<GameObject>();
        BuildRunwayList(transform);

        Debug.Log("OnEnable!!!!!");
        Debug.Log("Runways found: " + runways.Count);

        for (int i = 0; i < runways.Count; i++)
        {
            // A toggle's saved state is keyed by its grandparent's name and its own name joined by
            // an underscore, e.g. grandparent A and toggle B read key A_B; a missing key reads 0,
            // which means off.
            runways[i].GetComponent<Toggle>().isOn = PlayerPrefs.GetInt(runways[i].transform.parent.parent.name + "_" + runways[i].name, 0) > 0;
        }

        dd_airport.options.Clear();
        Dropdown.OptionData option = null;

        right_blocks = new List<GameObject>();

        for (int i = 0; i < items.Length; i++)
        {
            right_blocks.Add(items[i].gameObject);

            option = new Dropdown.OptionData();
            option.text = items[i].SHORTNAME;
            dd_airport.options.Add(option);
        }
        // With every block valid this is the last index, e.g. 5 blocks give 4.
        lastvalid = right_blocks.Count - 1;

        // Assigning -1 first makes the next assignment count as a change, so the caption refreshes
        // for the rebuilt options even when the stored index equals the current one; the same
        // pattern is used for the other dropdowns.
        dd_airport.value = -1;
        dd_airport.value = PlayerPrefs.GetInt("map_idx", 0);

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

        // 24 entries, one per hour; hours below 10 get a leading zero, e.g. 7 gives 07:00 and 15
        // gives 15:00.
        for (int i = 0; i < 24; i++)
        {
            option = new Dropdown.OptionData();

            if (i < 10)
            {
                option.text = "0" + i + ":00";
            }
            else
            {
                option.text = string.Empty + i + ":00";
            }

            dd_time.options.Add(option);
        }

        dd_time.value = -1;
        dd_time.value = PlayerPrefs.GetInt("map_time", 0);

        CloseError();
        panel_setup.SetActive(true);

        // Traffic is stored as a whole percentage, 100 when never saved.
        sld_traffic.value = PlayerPrefs.GetInt("map_traffic", 100);
        txt_traffic.text = (int)(sld_traffic.value) + "%";

        // Only reset, not loaded from PlayerPrefs; PlayGame2 casts this index to Airplane.OWNER.
        dd_controller.value = -1;
    }

    void ShowRunwayError()
    {
        ErrorWindow.SetActive(true);
    }

    public void CloseError()
    {
        ErrorWindow.SetActive(false);
    }

    IEnumerator coGoLevel(string lvlname)
    {
        // Waits a few frames so the loading screen that PlayGame2 activated can be drawn before
        // the loads below.
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.1f);
        yield return new WaitForEndOfFrame();

        // Extension levels need their databases bundle, with all its assets loaded, and their
        // airfield bundle before the scene of the same name is loaded.
        if (Settings.instance.extension)
        {
            yield return new WaitForSeconds(0.05f);
            AssetsManager.instance.LoadAsset("Extensions/Airfields/" + lvlname + "/" + lvlname + "_databases").LoadAllAssets();
            yield return new WaitForSeconds(0.05f);
            AssetsManager.instance.LoadAsset("Extensions/Airfields/" + lvlname + "/" + lvlname + "_airfield");
            yield return new WaitForSeconds(0.05f);
        }

        yield return new WaitForSeconds(0.05f);
        SceneManager.LoadScene(lvlname);
    }

    public void PlayGame()
    {
        //if client is not ready
        if (NetworkConnectionMgr.instance == null)
        {
            return;
        }

        if (!NetworkConnectionMgr.instance.isConnected())
        {
            return;
        }

        // The client branch is checked first, so the server branch runs only when
        // NetworkClient.active is false.
        if (NetworkClient.active && NetworkConnectionMgr.instance.isConnected())
        {
            NetworkConnectionMgr.instance.wanaready = true;
        }
        else if (NetworkServer.active && NetworkConnectionMgr.instance.isConnected() && NetworkConnectionMgr.instance.isReady())
        {
            PlayGame2();
        }
    }

    public void PlayGame2()
    {
        // Set before any check, so it stays set even when the method returns early for a link
        // entry or a missing runway.
        NetworkConnectionMgr.instance.Networkstart = true;

        if (dd_airport.value > lastvalid)
        {
            this.SendMessage("OpenLink");
            return;
        }

        // The level code is the first four characters of the option text in uppercase, so option
        // texts need at least four characters; only TIST, KLAX and KPHL count as built in, any
        // other code is loaded from extension bundles by coGoLevel.
        string LevelID = dd_airport.options[dd_airport.value].text.Substring(0, 4).ToUpper();
        //airport build!
        Settings.instance.extension = !(LevelID.Equals("TIST") || LevelID.Equals("KLAX") || LevelID.Equals("KPHL"));

        List<string> selectedrwys = new List<string>();

        for (int i = 0; i < runways.Count; i++)
        {
            Toggle toggle = runways[i].GetComponent<Toggle>();
            // Blocks of unselected airports are inactive, so activeInHierarchy keeps only the
            // toggles of the shown airport.
            if (toggle != null && toggle.isOn && toggle.gameObject.activeInHierarchy)
            {
                selectedrwys.Add(toggle.name);
            }
        }

        if (selectedrwys.Count < 1)
        {
            Debug.Log("no runway selected!");
            ShowRunwayError();
            return;
        }

        // dd_time.value is the hour itself, since the time dropdown lists 00:00 to 23:00 in order.
        Settings.instance.ApplyMapSetup(LevelID.ToUpper(), selectedrwys, dd_time.value, dd_forecast.value, (int)sld_traffic.value);

        Settings.instance.tutorial = false;

        Settings.instance.controller = (Airplane.OWNER)dd_controller.value;
        loading.txt_levelname.text = dd_airport.options[dd_airport.value].text;
        loading.gameObject.SetActive(true);

        // No break: when several sprite names contain the code the last one wins, and with no
        // match the background is left unchanged.
        for (int i = 0; i < loadingbgs.Length; i++)
        {
            if (loadingbgs[i].name.ToUpper().Contains(LevelID.ToUpper()))
            {
                loading.bg.sprite = loadingbgs[i];
            }
        }
        StartCoroutine(coGoLevel(LevelID.ToUpper()));
    }

    /// <summary>
    /// Reloads the saved hour with the same -1 reset that OnEnable uses.
    /// </summary>
    void SetupMapTimer()
    {
        dd_time.value = -1;
        dd_time.value = PlayerPrefs.GetInt("map_time", 0);
    }

    /// <summary>
    /// Only the host edits the setup; on a client the same controls are shown disabled.
    /// </summary>
    void AllowLeftBlock()
    {
        dd_airport.interactable = server;
        dd_time.interactable = server;
        dd_forecast.interactable = server;
        dd_controller.interactable = server;
        sld_traffic.interactable = server;
    }

    public void StartServer()
    {
        server = true;
        panel_setup.SetActive(false);
        NetworkMgr.instance.StartServer();
        AllowLeftBlock();
    }

    public void StartClient()
    {
        // Gives the connection five seconds in the Connecting status before Update gives up.
        connecting_timer = 5.0f;
        server = false;
        panel_setup.SetActive(false);
        // The address is saved before connecting so OnEnable can prefill it next time.
        PlayerPrefs.SetString("network_ip", if_ipnumber.text);
        PlayerPrefs.Save();
        NetworkMgr.instance.StartClient(if_ipnumber.text);
        AllowLeftBlock();
    }

    public void Update()
    {
        // The Connecting text copied here from NetworkMgr drives the timeout below.
        txt_netstatus.text = NetworkMgr.instance.txt_status;

        if (txt_netstatus.text.Contains("Connecting"))
        {
            // Unscaled time keeps the timeout running even when Time.timeScale is 0; on timeout
            // the frame ends early with networking disabled and the setup panel back.
            connecting_timer -= Time.unscaledDeltaTime;
            if (connecting_timer <= 0.0f)
            {
                NetworkMgr.instance.NetworkDisable();
                panel_setup.SetActive(true);
                return;
            }
        }

        txt_traffic.text = (int)(sld_traffic.value) + "%";

        // While setup is shown no airport block is visible; after hosting or joining, a lost
        // connection returns to setup, otherwise only the selected block is shown.
        if (panel_setup.activeInHierarchy)
        {
            for (int i = 0; i < right_blocks.Count; i++)
            {
                right_blocks[i].SetActive(false);
            }
        }
        else if (NetworkConnectionMgr.instance != null && !NetworkConnectionMgr.instance.isConnected())
        {
            NetworkMgr.instance.NetworkDisable();
            panel_setup.SetActive(true);
        }
        else
        {
            for (int i = 0; i < right_blocks.Count; i++)
            {
                // Only blocks whose state must change are touched, so the caption color is updated
                // only when the selection changes.
                if (right_blocks[i].activeInHierarchy != (i == dd_airport.value))
                {
                    right_blocks[i].SetActive(i == dd_airport.value);

                    if (dd_airport.value > lastvalid)
                    {
                        dd_airport.GetComponentInChildren<Text>().color = Color.yellow;
                    }
                    else
                    {
                        dd_airport.GetComponentInChildren<Text>().color = Color.white;
                    }
                }
            }
        }

        // Clients start their own level once the host flags startgame; the flag stays up, so the
        // level is started only while its loading screen is not shown yet.
        if (NetworkConnectionMgr.instance != null && NetworkClient.active && NetworkConnectionMgr.instance.startgame && NetworkConnectionMgr.instance.isConnected() && !loading.gameObject.activeSelf)
        {
            PlayGame2();
        }
    }
}
