/*
 * Loads and runs one airport session as a scene singleton. Start launches LoadMap, a coroutine
 * that builds the databases, airfield and timetable, creates airplanes in two passes (non-incoming
 * actions, then incoming ones), swaps in extension models, sets up graphics and assigns network
 * indices, raising loadingcnt through the LOAD_ stages. When a NetworkGameManager exists, each
 * stage waits until both its client and server counters reach the same value. Scaled time stays at
 * zero until the LOAD_EXPLANES stage. After that, FixedUpdate advances daytime, timers and tracked
 * play time, and Update opens the stat menu once loading has ended.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

using UnityEngine.Networking;

using Steamworks;

public class Game : MonoBehaviour
{
    /// <summary>
    /// Overwritten in Start with the SessionStat instance's object; Update activates it on Escape
    /// or F12, but only after loading has finished.
    /// </summary>
    public GameObject StatMenu;

    /// <summary>
    /// Set in Awake, Start and LoadMap, and cleared in OnDestroy, so it is null once the scene
    /// object is gone.
    /// </summary>
    public static Game instance;

    /// <summary>
    /// Load stages in increasing order. Every wait compares counters with less-than, so a new stage
    /// must take a value between its neighbours to keep the order intact.
    /// </summary>
    public static int LOAD_TIMETABLE = 1;
    public static int LOAD_DATABASES = 2;
    public static int LOAD_SCHEDULE = 3;
    public static int LOAD_AIRFIELD = 4;
    public static int LOAD_CROSSES = 5;
    public static int LOAD_AIRPREFABS = 6;
    public static int LOAD_GA = 7;
    public static int LOAD_OUTGOING = 8;
    public static int LOAD_ALLPLANES = 9;
    public static int LOAD_EXPLANES = 10;
    public static int LOAD_FINISHED = 11;

    void OnDestroy()
    {
        // Cleared before the network teardown; the network objects are destroyed only when a
        // NetworkMgr exists.
        instance = null;

        if (NetworkMgr.instance != null) {
            NetworkMgr.instance.DestroyAll();
        }
    }

    public GameObject[] prefab_airplane;
    public GameObject[] prefab_airplane_lamps;

    public Timetable timetable;
    public Airfield airfield;
    public DatAirports datairports;
    public DatAirlines datairlines;
    public DatAPtypes dataptypes;
    public DatTimetable dattimetable;

    /// <summary>
    /// Returns a new instance of the first lamp prefab whose name contains key as a substring, so
    /// array order decides between overlapping names. The caller owns the copy, and null comes back
    /// when nothing matches.
    /// </summary>
    public GameObject getPlaneLamp(string key)
    {
        for (int i = 0; i < prefab_airplane_lamps.Length; i++) {
            if (prefab_airplane_lamps[i].name.Contains(key)) {
                return Instantiate(prefab_airplane_lamps[i]);
            }
        }
        return null;
    }

    /// <summary>
    /// True from Awake until the last step of LoadMap; it blocks the stat menu in Update and the
    /// stat_gametime count in FixedUpdate.
    /// </summary>
    public bool loading;

    public List<Airplane> airplanes;
    /// <summary>
    /// Fraction of a day, where 1 is 24 hours; Awake starts it from the settings hour and
    /// FixedUpdate adds fixedDeltaTime*speedup/86400 per step.
    /// </summary>
    public float daytime;
    /// <summary>
    /// Game-time multiplier used for daytime, steamtime, respawntimer and stat_gametime; Awake sets
    /// it to 1.
    /// </summary>
    public float speedup;

    public TimetableWin timetablewin;
    public CommandWin cmdwin;

    /// <summary>
    /// Multiplies the airplane's 2D position and altitude when CreateAirplane places it in the
    /// world.
    /// </summary>
    public float GLOBAL_SCALE = 1f;
    /// <summary>
    /// When set, daytime is copied into the weather system's startTime in SetupWeather and on every
    /// fixed step.
    /// </summary>
    public bool WEATHERSYNC = true;

    [HideInInspector]
    public int loadingcnt;

    void Awake()
    {
		Application.targetFrameRate = 9999;
		
        instance = this;
        faststart = true;

        loading = true;
        speedup = 1f;

        airplanes = new List<Airplane>();
        // Example: a settings time of 12 gives 12/24 − 0.01 = 0.49, which is 0.01 of a day (14.4
        // minutes) before the set hour.
        daytime = (Settings.instance.time / 24f) - 0.01f;
        active_airplanes = new List<Airplane>();

        // Requested in Awake, ahead of LoadMap, which later reads AssetsManager's plane_xmls and
        // plane_prefabs.
        AssetsManager.instance.LoadAllAirplanePacks("Extensions/Airplanes");
    }

    public int scoreground = 0;
    public int score = 0;

    /// <summary>
    /// Session counters; stat_gametime grows by scaled fixed time only while neither loading nor
    /// faststart is set.
    /// </summary>
    public int stat_landing = 0;
    public int stat_takeoff = 0;
    public int stat_accident = 0;
    /// <summary>
    /// Decremented by one on each fixed step while it is above zero.
    /// </summary>
    public int crosstraffic = 0;
    public float stat_gametime = 0;

    /// <summary>
    /// Reduced by fixedDeltaTime*speedup on each fixed step while it is positive, so it can end
    /// slightly below zero.
    /// </summary>
    public float respawntimer = 0;

    public List<Airptype> airptypes;
    /// <summary>
    /// Extension types from AssetsManager are added before the built-in text assets under
    /// Resources/airplanes. Because GetAirpType takes the first match, an extension type wins over
    /// a built-in type with the same code. Index 0, which is the fallback, is the first extension
    /// entry if there is one.
    /// </summary>
    void SearchForAirplanes()
    {
        airptypes = new List<Airptype>();

        for (int i = 0; i < AssetsManager.instance.plane_xmls.Count; i++) {
            airptypes.Add(new Airptype(AssetsManager.instance.plane_xmls[i]));
        }

        UnityEngine.Object[] newplanefiles = Resources.LoadAll("airplanes", typeof(TextAsset));
        for (int i = 0; i < newplanefiles.Length; i++)
        {
            airptypes.Add(new Airptype(newplanefiles[i]));
        }
    }

    /// <summary>
    /// Linear search that returns the first active airplane with an exactly matching name, or null;
    /// inactive airplanes with that name are skipped.
    /// </summary>
    public Airplane GetAirplane(string planename)
    {
        for (int i = 0; i < airplanes.Count; i++) {
            if (airplanes[i]._active && airplanes[i]._name == planename) {
                return airplanes[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Looks up the database record for code, then tries an exact ICAO match in airptypes, then the
    /// first entry of the same class whose code contains "DEFAULT", and finally falls back to
    /// airptypes[0]. Example: an ICAO with no entry of its own resolves to its class's DEFAULT
    /// entry.
    /// </summary>
    public Airptype GetAirpType(string code)
    {
        DatAPtypes.DatAPtype_t dbtype = Game.instance.dataptypes.getByCode(code);
        for (int i = 0; i < airptypes.Count; i++)
            {
                if (airptypes[i]._code == dbtype.icao)
                {
                    Debug.Log("Custom plane found: " + dbtype.icao);
                    return airptypes[i];
                }
            }
        for (int i = 0; i < airptypes.Count; i++) {
            if (airptypes[i]._class == dbtype.classcode &&
                airptypes[i]._code.Contains("DEFAULT"))
            {
                return airptypes[i];
            }
        }
        Debug.Log("Type not found...");
        return airptypes[0];
    }

    /// <summary>
    /// Picks one weather value for the forecast setting and writes it to both forceWeatherChange
    /// and weatherForecaster before InstantWeather applies it. Integer Random.Range excludes its
    /// upper bound, so Range(0, 2) yields 0 or 1 and Range(1, 12) yields 1 to 11.
    /// </summary>
    void SetupWeather()
    {
        if (WEATHERSYNC) {
            UniStormWeatherSystem_C.instance.startTime = daytime;
        }

        UniStormWeatherSystem_C.instance.staticWeather = Settings.instance.forecast != 3;
        int pick = 0;
        switch ((Settings.FORECAST)Settings.instance.forecast) {
            case Settings.FORECAST.FOGGY:
                Debug.Log("Selected weather: foggy");
                UniStormWeatherSystem_C.instance.forceWeatherChange = 1;
                UniStormWeatherSystem_C.instance.weatherForecaster = 1;
            break;
            case Settings.FORECAST.STORMY:
                pick = UnityEngine.Random.Range(0, 2);
                Debug.Log("Selected weather: stormy");
                // A coin flip between the two stormy values.
                UniStormWeatherSystem_C.instance.forceWeatherChange = pick > 0 ? 3 : 12;
                UniStormWeatherSystem_C.instance.weatherForecaster = pick > 0 ? 3 : 12;
            break;
            case Settings.FORECAST.RANDOM:
                pick = UnityEngine.Random.Range(1, 12);
                Debug.Log("Selected weather: rnd");
                UniStormWeatherSystem_C.instance.forceWeatherChange = pick;
                UniStormWeatherSystem_C.instance.weatherForecaster = pick;
            break;
            default:
                pick = UnityEngine.Random.Range(0, 2);
                // Maps the 0-or-1 pick to one of two values; this branch serves every forecast not
                // matched above.
                pick = (pick > 0 ? 4 : 6);
                Debug.Log("Selected weather: sunny -> " + pick);
                UniStormWeatherSystem_C.instance.forceWeatherChange = pick;
                UniStormWeatherSystem_C.instance.weatherForecaster = pick;
            break;
        }
        UniStormWeatherSystem_C.instance.InstantWeather();
        // Assigned again after InstantWeather, so the flag ends on the forecast rule whatever the
        // call did to it in between.
        UniStormWeatherSystem_C.instance.staticWeather = Settings.instance.forecast != 3;
    }


    /// <summary>
    /// Runs across many frames. Each stage sets loadingcnt and, in a networked game, polls until
    /// both peers' counters reach that stage before going on, which keeps peers in step through the
    /// whole sequence.
    /// </summary>
    IEnumerator LoadMap()
    {
        instance = this;
        // Lets a few fixed steps and frames pass before the first stage is announced.
        yield return new WaitForFixedUpdate();
        yield return new WaitForEndOfFrame();
        yield return TM.WaitForRealSeconds(0.2f);
        yield return new WaitForFixedUpdate();
        yield return new WaitForEndOfFrame();

        loadingcnt = LOAD_TIMETABLE;
        if (NetworkGameManager.instance != null) {
            // Re-checks after each TM.WaitForRealSeconds(0.1f) until both client_loadingcnt and
            // server_loadingcnt reach this stage. The same pattern repeats after every later
            // stage.
            while (NetworkGameManager.instance.client_loadingcnt < LOAD_TIMETABLE || NetworkGameManager.instance.server_loadingcnt < LOAD_TIMETABLE) {
                yield return TM.WaitForRealSeconds(0.1f);
            }
        }

        // Scaled time stays frozen from here until the LOAD_EXPLANES stage, so Time.deltaTime is
        // zero while the remaining stages run.
        Time.timeScale = 0;
        Debug.LogWarning("Controller position: " + Settings.instance.controller.ToString());
        timetable = new Timetable(1, 1);
        yield return new WaitForEndOfFrame();
        dataptypes = new DatAPtypes("databases/airplanes");
        datairlines = new DatAirlines("databases/airlines");
        datairports = new DatAirports("databases/airports");
        loadingcnt = LOAD_DATABASES;
        yield return new WaitForEndOfFrame();
        dattimetable = new DatTimetable("databases/schedule");
        loadingcnt = LOAD_SCHEDULE;
        yield return new WaitForEndOfFrame();
        airfield = new Airfield(Settings.instance.icao.ToLower());
        loadingcnt = LOAD_AIRFIELD;
        yield return new WaitForEndOfFrame();
        airfield.CreateCrosses();
        loadingcnt = LOAD_CROSSES;
        yield return new WaitForEndOfFrame();

        // Runs only after the airfield and its crosses exist.
        timetable.SetupICAOpt();
        yield return new WaitForEndOfFrame();
        SearchForAirplanes();

        if (NetworkGameManager.instance != null) {
            if (NetworkClient.active) {
                for (int i = 0; i < prefab_airplane.Length; i++) {
                    // On clients, each airplane prefab is registered with ClientScene so that
                    // objects spawned from it by the server can be created locally.
                    ClientScene.RegisterPrefab(prefab_airplane[i]);
                }
            }
        }

        loadingcnt = LOAD_AIRPREFABS;

        if (NetworkGameManager.instance != null) {
            while (NetworkGameManager.instance.client_loadingcnt < LOAD_AIRPREFABS || NetworkGameManager.instance.server_loadingcnt < LOAD_AIRPREFABS) {
                yield return TM.WaitForRealSeconds(0.1f);
            }
        }

        Debug.Log("Wait for Speech init!");
        // Polled every frame until TowerSpeak reports it is initialised, with no timeout.
        while (!TowerSpeak.instance.inited) {
            yield return new WaitForEndOfFrame();
        }

        dattimetable.BuildTimetable(Settings.instance.icao);                // restore schedule
        timetable.LoadGA("databases/gaandlocaltraffic");                   // restore local traffics
        timetable.SortTimetable();

        loadingcnt = LOAD_GA;

        if (NetworkGameManager.instance != null) {
            while (NetworkGameManager.instance.client_loadingcnt < LOAD_GA || NetworkGameManager.instance.server_loadingcnt < LOAD_GA) {
                yield return TM.WaitForRealSeconds(0.1f);
            }
        }

        Debug.Log("Timetable: " + timetable.actions.Count);

        // Yield budget shared by the two creation loops and the graphics loop, and never reset
        // between them. After each pause it refills to 10 offline in the creation loops, 5 offline
        // in the graphics loop, and 2 when networked. Example: the first pause comes after 5
        // actions.
        int refreshtimer = 5;

        // Runs only when no network client is active. This pass handles every action except
        // incoming ones, and CreateAirplane may still skip an action.
        if (!NetworkClient.active) {
            for (int i = 0; i < timetable.actions.Count; i++) {
                if (timetable.actions[i].action != Airplane.ACTIONS.ACTION_INCOMING) {
                    CreateAirplane(timetable.actions[i]);
                }

                // Counts every action, including skipped ones, so pauses follow loop iterations
                // rather than created airplanes.
                refreshtimer--;

                if (refreshtimer <= 0) {
                    yield return TM.WaitForRealSeconds(0.01f);

                    if (NetworkGameManager.instance == null) {
                        refreshtimer = 10;
                    } else {
                        refreshtimer = 2;
                    }
                }
            }
        }

        loadingcnt = LOAD_OUTGOING;

        yield return new WaitForEndOfFrame();


        if (NetworkGameManager.instance != null) {
            while (NetworkGameManager.instance.client_loadingcnt < LOAD_OUTGOING || NetworkGameManager.instance.server_loadingcnt < LOAD_OUTGOING) {
                yield return TM.WaitForRealSeconds(0.1f);
            }
        }


        yield return new WaitForFixedUpdate();

        // The second pass creates the incoming flights, after peers have confirmed LOAD_OUTGOING.
        if (!NetworkClient.active) {
            for (int i = 0; i < timetable.actions.Count; i++) {
                if (timetable.actions[i].action == Airplane.ACTIONS.ACTION_INCOMING) {
                    CreateAirplane(timetable.actions[i]);
                }

                refreshtimer--;

                if (refreshtimer <= 0) {
                    yield return TM.WaitForRealSeconds(0.01f);
                    if (NetworkGameManager.instance == null) {
                        refreshtimer = 10;
                    } else {
                        refreshtimer = 2;
                    }
                }
            }
        }
        loadingcnt = LOAD_ALLPLANES;

        if (NetworkGameManager.instance != null) {
            while (NetworkGameManager.instance.client_loadingcnt < LOAD_ALLPLANES || NetworkGameManager.instance.server_loadingcnt < LOAD_ALLPLANES) {
                yield return TM.WaitForRealSeconds(0.1f);
            }
        }

        // With an active client, waits until the local airplane list holds as many entries as
        // NetworkGameManager.airplane_cnt.
        while (NetworkClient.active && instance.airplanes.Count != NetworkGameManager.instance.airplane_cnt) {
            yield return TM.WaitForRealSeconds(0.2f);
        }

        yield return new WaitForFixedUpdate();

        SetupWeather();

        yield return new WaitForEndOfFrame();

        // For each airplane, looks for an extension prefab whose name contains the ICAO code of
        // its type. The first match replaces the built-in model; no match, or an unknown type,
        // keeps the built-in one.
        GameObject exp = null;
        for (int i = 0; i < airplanes.Count; i++) {
            var ap = airplanes[i];
            exp = null;
            for (int j = 0; j < AssetsManager.instance.plane_prefabs.Count && exp == null; j++) {
                // An unknown type ends the search at once and leaves exp null.
                if (dataptypes.getByCode(ap._timetable.type) == null) {
                    Debug.LogWarning("EX ERROR: Invalid airplane type: " + ap._timetable.type + " / " + ap._timetable.callsign);
                    break;
                }
                // Null slots in plane_prefabs are skipped without ending the search.
                if (AssetsManager.instance.plane_prefabs[j] == null) {
                    Debug.LogWarning("EX ERROR: assetsmanager airplane's prefab is null: " + ap._timetable.type + " / " + ap._timetable.callsign);
                    continue;
                }
                if (AssetsManager.instance.plane_prefabs[j].name.Contains(dataptypes.getByCode(ap._timetable.type).icao)) {
                    exp = AssetsManager.instance.plane_prefabs[j];
                }
            }

            if (exp != null) {
                ap.gfx = null;
                // The extension instance is aligned with the airplane and its lamp arrays are
                // taken over. Its first child then replaces the airplane's old first child as the
                // model, and the emptied container is destroyed.
                exp = Instantiate(exp);
                var container = exp.GetComponent<AirplaneContainer>();

                container.transform.position = ap.transform.position;
                container.transform.localScale = ap.transform.localScale;
                container.transform.rotation = ap.transform.rotation;

                ap._lamps_beacon = container._lamps_beacon;
                ap._lamps_land = container._lamps_land;
                ap._lamps_nav = container._lamps_nav;
                ap._lamps_navstrob = container._lamps_navstrob;
                ap._lamps_taxi = container._lamps_taxi;


                // Disabled before destruction so the container component gets no further Update
                // calls.
                container.enabled = false;
                Destroy(ap.transform.GetChild(0).gameObject);
                container.transform.GetChild(0).SetParent(ap.transform);
                Destroy(container.gameObject);
                // After a swap, yields when i is a multiple of 4 (0, 4, 8, ...), spreading
                // instantiation over frames.
                if ((i & 3) == 0) {
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        if (NetworkGameManager.instance != null) {
            while (NetworkGameManager.instance.client_loadingcnt < LOAD_ALLPLANES || NetworkGameManager.instance.server_loadingcnt < LOAD_ALLPLANES) {
                yield return TM.WaitForRealSeconds(0.1f);
            }
        }
        yield return new WaitForEndOfFrame();


        // Runs after the swap loop, so each airplane's setup follows its model change.
        for (int i = 0; i < airplanes.Count; i++) {
            airplanes[i].GFXSetup();
            airplanes[i].SearchAirlineTexture();

            refreshtimer--;

            if (refreshtimer <= 0) {
                yield return TM.WaitForRealSeconds(0.01f);
                if (NetworkGameManager.instance == null) {
                    refreshtimer = 5;
                } else {
                    refreshtimer = 2;
                }
            }
        }

        for (int i = 0; i < airplanes.Count; i++) {
            // Network indices start at 1 and follow list order.
            airplanes[i]._netidx = i + 1;
        }
        yield return new WaitForEndOfFrame();

        loadingcnt = LOAD_EXPLANES;

        if (NetworkGameManager.instance != null) {
            while (NetworkGameManager.instance.client_loadingcnt < LOAD_EXPLANES || NetworkGameManager.instance.server_loadingcnt < LOAD_EXPLANES) {
                yield return TM.WaitForRealSeconds(0.1f);
            }
        }

        // Scaled time resumes only after all peers reach LOAD_EXPLANES, the same stage at which
        // FixedUpdate starts simulating.
        Time.timeScale = 1;

        yield return new WaitForEndOfFrame();
        // Thirty frames pass before LOAD_FINISHED, and thirty more before loading is cleared.
        for (int i = 0; i < 30; i++) {
            yield return new WaitForEndOfFrame();
        }

        loadingcnt = LOAD_FINISHED;

        for (int i = 0; i < 30; i++) {
            yield return new WaitForEndOfFrame();
        }

        loading = false;
        yield return new WaitForEndOfFrame();
    }

    public bool faststart;

    /// <summary>
    /// Creates at most one airplane from a timetable action, only when no client is active. Actions
    /// flagged will_outgoing are dropped before the throttle. Every other action adds
    /// Settings.traffic to trafficgen, and an airplane is made only when the sum reaches 100.
    /// Example: with traffic 30 the sums run 30, 60, 90, 120, so the fourth action creates a plane
    /// and 20 carries over; about 3 in 10 actions produce one.
    /// </summary>
    void CreateAirplane(Timetable.Action_t action)
    {
        if (NetworkClient.active) {
            return;
        }
        if (action.will_outgoing) {
            return;
        }

        trafficgen += Settings.instance.traffic;
        if (trafficgen >= 100) {
            trafficgen -= 100;
        } else {
            return;
        }

        Airplane ap;

        GameObject prefab = null;
        bool genair = action.generalaviation;
        // Picks the first prefab whose Airplane typeClass equals the database class of the
        // action's type. An unknown type never matches and leads to the error below, after the
        // throttle has already been consumed.
        for (int i = 0; i < prefab_airplane.Length && prefab == null; i++) {
            if (dataptypes.getByCode(action.type) != null && prefab_airplane[i].GetComponent<Airplane>().typeClass == dataptypes.getByCode(action.type).classcode) {
                prefab = prefab_airplane[i];
            }
        }

        if (prefab == null) {
            Debug.LogError("PREFAB ERROR!");
            return;
        }

        Vector3 outOfView = Vector3.one * 9000;
        // Spawned 9000 units out on every axis, then moved once Init has filled _pos and _alt.
        var planeobj = GameObject.Instantiate(prefab, outOfView, Quaternion.identity);
        planeobj.SetActive(true);
        ap = planeobj.GetComponent<Airplane>();
        ap._timetable = action;

        // _timetable is assigned first, then StartSetup runs before Init.
        ap.StartSetup();
        ap.Init(action);

        airplanes.Add(ap);
        // Added to the list first, then spawned to clients while a server is running.
        if (NetworkServer.active) {
            NetworkServer.Spawn(planeobj);
        }
        if (genair) {
            Debug.LogWarning("Local traffic found: " + ap.gameObject.name);
        }

        // Maps the 2D position onto the ground plane, with y negated into z. Example: _pos (100,
        // 50), _alt 10 and scale 1 give (100, 10, -50).
        ap.transform.position = new Vector3((ap._pos.x * instance.GLOBAL_SCALE), ap._alt * instance.GLOBAL_SCALE, (-ap._pos.y) * instance.GLOBAL_SCALE);

        Debug.LogWarning("CREATE SERVER AIRPLANE: " + ap._name);
    }

    /// <summary>
    /// Carries the throttle remainder between calls to CreateAirplane.
    /// </summary>
    int trafficgen = 0;

    /// <summary>
    /// Unity functions
    /// </summary>

    void Start()
    {
        // Sets the singleton again before LoadMap starts, and takes the stat menu from
        // SessionStat.
        instance = this;
        StatMenu = SessionStat.instance.gameObject;
        StartCoroutine(LoadMap());
    }

    /// <summary>
    /// Rebuilt on every fixed step after loading, from the airplanes whose _active is set.
    /// </summary>
    public List<Airplane> active_airplanes;
    
    void FixedUpdate()
    {
        // Steps the shared ArealEffectizer index around globalcnt once per fixed step, even during
        // loading.
        ArealEffectizer.currentidx = (ArealEffectizer.currentidx + 1) % ArealEffectizer.globalcnt;

        if (WEATHERSYNC) {
            UniStormWeatherSystem_C.instance.startTime = daytime;
        }

        // Before LOAD_EXPLANES, only the index step and the weather sync run.
        if (loadingcnt < LOAD_EXPLANES) {
            return;
        }

        active_airplanes.Clear();
        for (int i = 0, cnt = airplanes.Count; i < cnt; i++) {
            Airplane p = airplanes[i];
            if (p._active) {
                active_airplanes.Add(p);
            }
        }

        if (NetworkClient.active) {
            faststart = false;
        }

        // While no airplane shows a strip, each fixed step adds an extra 1/2880 of a day, which is
        // 30 seconds. The first strip turns faststart off for good, and clients never fast-start.
        if (faststart) {
            bool active = false;
            for (int i = 0, cnt = airplanes.Count; i < cnt; i++) {
                if (airplanes[i]._showstrip != null) {
                    active = true;
                }
            }
            if (active) {
                faststart = false;
            } else {
                daytime += 1f / 2880;
            }
        } else {
            // Accumulates play time in hours, only outside fast start. Example: fixedDeltaTime
            // 0.02 and speedup 1 add 0.02/3600 per step, so 0.001 hours is passed after about 180
            // steps.
            steamtime += Time.fixedDeltaTime * speedup / (3600f);
        }

        // Once above 0.001 hours, the accumulated value is sent as a Steam stat, or added to the
        // stat_total_time PlayerPrefs entry when no TowerSteamManager exists. Then 0.001 is taken
        // off.
        if (steamtime > 1f / 1000f) {
            if (TowerSteamManager.instance != null) {
                TowerSteamManager.instance.m_StatsAndAchievements.SendStat(SteamStatsAndAchievements.Stats.TOTAL_TIME, steamtime);
            } else {
                PlayerPrefs.SetFloat("stat_total_time", PlayerPrefs.GetFloat("stat_total_time", 0) + steamtime);
                PlayerPrefs.Save();
            }
            steamtime -= 1f / 1000f;
        }

        if (crosstraffic > 0) {
            crosstraffic--;
        }

        if (respawntimer > 0) {
            respawntimer -= Time.fixedDeltaTime * speedup;
        }

        if (!loading && !faststart) {
            stat_gametime += Time.fixedDeltaTime * speedup;
        }
        // Normal clock advance: with speedup 1, a full day takes 86400 seconds of fixed time.
        daytime += Time.fixedDeltaTime * speedup / 86400.0f;
    }

    /// <summary>
    /// Hours of play not yet reported.
    /// </summary>
    float steamtime = 0.0f;
    
    void Update()
    {
        if (!loading) {
            // Escape and F12 both open the stat menu; nothing here closes it.
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.F12)) {
                Debug.Log("Try open ESC menu");
                StatMenu.SetActive(true);
            }
        }
    }
}
