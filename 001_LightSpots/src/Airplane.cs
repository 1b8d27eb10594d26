/*
 * Simulates and draws one aircraft in a Unity scene. It covers setup from a timetable entry or as
 * a network client, route finding through a Router that is stepped in a coroutine, and graphics
 * setup for lamps, particles and airline textures. When NW.active is false, FixedUpdate runs the
 * simulation step UpdateIt gmd.speedup times per tick. When it is true, FixedUpdate instead blends
 * the 2D position _pos, heading _rot and altitude _alt toward the network values. In both cases
 * FixedUpdate then eases the model transform toward those values. Update moves the plane between
 * the Adirs and Dbrite lists by altitude, then culls it and drives wheels, lamps, sound and
 * particles from the same shared state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NW = UnityEngine.Networking.NetworkClient;

public partial class Airplane : MonoBehaviour
{

    public Airptype.CLASSES typeClass;
    public string typeAirline;
    public GameObject gfx;
    private Game gmd;
    /// <summary>
    /// Displayed yaw of the model. It trails _rot and is eased toward it in FixedUpdate, and also
    /// in Update while loading.
    /// </summary>
    public float rot3d;
    public float TURNTILT_ALT = 500f;
    private string command_msg;
    private string[] _params;
    private float _retrydelay;


    /// <summary>
    /// Expressed as a fraction of a day, the same unit as gmd.daytime and _acttime: 0.009722223 ×
    /// 1440 minutes gives 14.
    /// </summary>
    public const float RELIST_OFFSETTIME = 0.009722223f; // = 14 min
    public const string MSG_UNHANDLED_PLANE                 = "Unhandled plane {0}! {1} pts";
    public const string MSG_FORGOT_DEPARTURE                 = "You forgot to send the {0} to departure {1} pts";
    public const string MSG_GOING_AROUND                 = "GOING AROUND";
    public const string MSG_CROSSWIND_ERROR              = "CROSSWIND IS TOO HIGH, GOIND AROUND";
    public const string MSG_TAILWIND_ERROR                 = "TAILWIND IS TOO HIGH, GOIND AROUND";

    public const int DEFAULT_AIRCMD_LIMIT                = 10;
    public const string FAILED_CMD                          = "Negative!";
    public const string TERMINALFAILED_CMD                  = "Negative, A departing airplane is blocking the gate, handle that plane first!";
    public const string OK_CMD                              = "Roger.";
    public const string LANDINGFAILED_CMD                   = "Unable to land. The runway is too short!";
    public const string TAKEOFFFAILED_CMD                   = "Unable to takeoff from this runway. The runway is too short for takeoff";
    public const string ROUTEFAILED_CMD                     = "We request a more logical routing to the terminal/runway";

    public const float CLOSEFACTOR = 18f;
    public const float CLOSEROTFACTOR = 14f;
    public const float CLOSESPEEDFACTOR = 5;

    public const string MSG_LANDING_SUCCESSFUL   = "{0} Successful landing. +{1} pts";
    public const string MSG_CRASH           = "Crash {0} - {1}. {2} pts";
    public const string MSG_GROUND_CLOSE    = "Ground Collision Alert! ( {0} - {1} ) {2} pts";
    public const string MSG_AIR_CLOSE       = "Air Collision Alert! ( {0} - {1} ) {2} pts";
    public const string MSG_RUNWAY_SEPARATION            = "Runway Alert! ( {0} - {1} ) {2} pts";
    public const string MSG_CAT1_SEPARATION            = "Turbulance Cat I Alert! ( {0} - {1} ) {2} pts";
    public const string MSG_CAT2_SEPARATION            = "Turbulance Cat II Alert! ( {0} - {1} ) {2} pts";
    public const string MSG_CAT3_SEPARATION            = "Turbulance Cat III Alert! ( {0} - {1} ) {2} pts";

    public const string MSG_TAKEOFF_SUCCESSFUL   = "{0} Successful takeoff. +{1} pts";
    public const string MSG_CROSSWIND_GROUND_ERROR                 = "CROSSWIND IS TOO HIGH, TAKEOFF DELAYED";

    public const string MSG_TAILWIND_GROUND_ERROR                 = "TAILWIND IS TOO HIGH, TAKEOFF DELAYED";

    public const float TAXI_TURNSPEED = 80;


    public const float SLOWDOWN_FACTOR = 2;

    int prev_secondary_road_close = 99;


    //network
    public int _netidx;
    /// <summary>
    /// Init always starts a plane as OWNER_BOTH.
    /// </summary>
    public OWNER _owner;//network ownership
    public bool _netstrip;

    public bool LogSecCollision;

    public bool _live_food;
    public bool _live_bus;
    public bool _live_tanker;
    public bool _live_cargo;
    public bool _live_package;
    public bool _need_roadcalculator;

    public bool _localtraffic;
    public bool _imatterminal;

    bool _windtested;      //was playing with crosswind and such stuff

    public int _stopngo;
    public float _stopngotimer;
    public int _touchngo;
    public int _lowapp;
    public int _departureautoalt;

    public EMERGENCY _emergency;

    bool _escape_needstop;

    float _patternwaittime;
    float _waitpenalty_timer;

    float _snd_vol;
    float lampswitchtimer;

    ROTATEDIR _nearestexitdir;
    Road.Cross_t _exitroad;


    Road.Knots_t _takeoffgate;

    LOCALTRAFFIC_PATTERN _localpattern;

    PATTERN_ENTRY _patternentry;

    public Timetable.Action_t _timetable;

    bool _patternoverfly;

    bool _speechactive;

    public bool _requestingpush;

    public int _waitnext_and_lineup;

    Road.Cross_t _landhold;

    public StripItem _showstrip;
    public DbriteItem _dbi;
    public AdirsItem _adi;// adirs
    AudioSource _sndfly;

    public LANDING_TRICKS _landtrick;
    AFTERTAKEOFF_TRICKS _takeofftrick;

    float _takeofftrickrot;

    Road _patterntrgrunway;

    public Road _trgrunway;
    int _trgrunwayidx;

    Road _from;

    public List<Road> _via;  //where we goin' through
    List<Road.Cross_t> _holdshort;  //to where we should stop

    public List<Vector3> _followroute;
    public List<Vector3> _route; //we takin' this route
    public bool _departure; //departure or arriving
    bool _trycontact;

    public bool _deleted;

    bool _departure_trg_selected;

    public Airptype _type;
    bool _taxistop;
    bool _nocoll;
    public Airplane _secondarycoll;

    bool _escapeterminal;

    public bool _trailing;
    public bool _takeoff;

    // takeoff calc
    Airplane _followcompany;
    int _followcloseidx; // YOUR IDX TO STOP
    int _followfcloseidx;
    bool _taxistoptakeoff;

    // not modified previous owner manip with stuff - current state
    public Vector3 _pos;
    public float _tilt;

    Road.Cross_t _prev_holdshort;

    Road.Knots_t _prevgate;

    ROTATEDIR _rotdir;
    public Vector3 _v;
    Vector3 _patterncontact;

    public float _lv; //linear velocity
    public float _rot; //rotation in 2D (compass)
    float _rotspd;
    float _trgrot;

    /// <summary>
    /// Compared against 99.5 to pick Dbrite or Adirs, and against 50 and 250 for the landing gear.
    /// </summary>
    public float _alt;

    float _startalt; // starting runway alt

    float _light_time;

    float _slowdown; //shortly before the pattern/route switch - activate slowdown to make rotation easier...
    float _lamptimer;
    float _landsteps;

    /// <summary>
    /// Init adds 1 (one day) when the timetable time is already past, so the value can exceed 1.
    /// </summary>
    public float _acttime; //this is real airfield's time when the plane should start its route
    float _takeofftravel;

    float _patternextendup; //to extend the normal pattern
    float _patternextenddown; //to extend the normal pattern

    bool _nosepcoll;

    public bool _active;
    bool _roadend;
    bool _rightpattern;

    public int _routepos;

    Road _routestart; //calculated from
    int _routestartidx;

    //network sync
    public Vector3 _netpos;
    public float _netrot;
    public float _netalt;
    public GameObject[] _lamps_nav;
    public GameObject[] _lamps_beacon;
    public GameObject[] _lamps_land;
    public GameObject[] _lamps_taxi;
    public GameObject[] _lamps_navstrob;
    public List<Transform> prt_engines;
    public List<Transform> prt_wheelsmokes;
    public List<Transform> prt_wheelwaters;
    private bool _first_incoming_override;
    public bool _navon;
    public bool _beaconon;
    public bool _landon;
    public bool _taxion;
    public bool _navstrobeon;
    /// <summary>
    /// Current gear state. HandleWheels plays an animation only when its requested state differs
    /// from this.
    /// </summary>
    private bool _wheels_open;

    //somewhat constants
    public Road _terminal;
    public Road _globalterminal;
    public Road _atroad;
    /// <summary>
    /// Non-null while a route calculation is running. RouteCalculator sets it back to null once the
    /// router reports finished.
    /// </summary>
    public Router _router;
    public string _name;
    public string _sayname;

    public ACTIONS _action;
    public STATES _state;

    int _substate;

    public Road _target;
    int _terminal_targetknot;


    // Use this for initialization
    void OnEnable()
    {
        //dynamic airplane gfx only pool
        gfx = null;
        gmd = null;
        if (Game.instance != null)
        {
            gmd = Game.instance;
            if (gmd.loadingcnt <= Game.LOAD_ALLPLANES && NW.active)
            {
                StartSetup();
                gmd.airplanes.Add(this);
            }

        }
    }

    /// <summary>
    /// Both times are fractions of a day, so the difference times 1440 gives minutes. Example:
    /// _acttime 0.5 and daytime 0.49 give 0.01 × 1440 = 14.4. The result turns negative once the
    /// time has passed.
    /// </summary>
    public float getTimeToGoMins()
    {
        return (_acttime - gmd.daytime) * 60 * 24;
    }

    /// <summary>
    /// Without retest, an existing strip makes this return false, so callers do not create a second
    /// one. Update passes retest true to check only the conditions, and it destroys the strip when
    /// they fail. A strip is wanted only for planes that are not deleted and not departing, and not
    /// for an inactive plane in ACTION_INCOMING.
    /// </summary>
    bool NeedStrip(bool retest = false) //local only
    {
        if (_showstrip != null && !retest)
            return false;
        if (!_active && _action == ACTIONS.ACTION_INCOMING)
            return false;
        if (_deleted)
            return false;
        if (_departure)
            return false;
        return true;
    }


    /// <summary>
    /// Moves a pooled lamp object onto the marker go, copying its world pose before parenting it
    /// under the marker. Scale is GLOBAL_SCALE squared times 2; for example, 0.1 gives 0.02.
    /// </summary>
    void LampSetup(Transform lamp, GameObject go) //posrot and parent only
    {
        Transform trans = go.transform;
        lamp.position = trans.transform.position;
        lamp.rotation = trans.transform.rotation;
        lamp.localScale = Vector3.one * gmd.GLOBAL_SCALE * gmd.GLOBAL_SCALE * 2f;
        lamp.parent = trans.transform;
    }

    /// <summary>
    /// Depth-first search. A matching node must contain n in its name and carry a ParticleSystem;
    /// once one matches, its children are not searched further. Matches are appended to lst, which
    /// is not cleared here.
    /// </summary>
    void reFindParticleObjects(Transform root, string n, List<Transform> lst)
    {
        if (root.name.Contains(n) && root.GetComponent<ParticleSystem>() != null)
        {
            lst.Add(root);
        }
        else
        {
            for (int i = 0; i < root.childCount; i++)
            {
                this.reFindParticleObjects(root.GetChild(i), n, lst);
            }
        }
    }

    /// <summary>
    /// Recurses through the whole hierarchy. On objects tagged airplane_meshpart every material
    /// gets tex. Elsewhere, only materials whose name contains "diffuse" or "Diffuse" get it.
    /// </summary>
    void coExchangeTexture(Transform root, Texture2D tex)
    {
        Renderer rend = root.GetComponent<Renderer>();
        if (rend != null)
        {
            for (int i = 0; i < rend.materials.Length; i++)
            {
                if (rend.materials[i].name.Contains("diffuse") || rend.materials[i].name.Contains("Diffuse") || root.tag.Equals("airplane_meshpart"))
                {
                    rend.materials[i].mainTexture = tex;
                }
            }
        }
        for (int i = 0; i < root.childCount; i++)
        {
            this.coExchangeTexture(root.GetChild(i), tex);
        }
    }

    /// <summary>
    /// Different plane model for each airline, that may have own airline textures - search...
    /// </summary>
    public void SearchAirlineTexture()
    {
        // The timetable type code resolves to an ICAO type, which together with the airline
        // operator selects the texture. When no texture is found, the model keeps the materials it
        // already has.
        Texture2D tex = AirplaneTextureManager.instance.getTexture(gmd.dataptypes.getByCode(_timetable.type).icao, _timetable.airline_operator);
        if (tex != null)
        {
            this.coExchangeTexture(this.transform, tex);
        }
    }

    /// <summary>
    /// ClientInit runs only in network mode; local planes are reset through Init instead.
    /// </summary>
    public void StartSetup()
    {
        this.gfx = null;

        //find components
        if (NW.active)
        {
            ClientInit();
        }

        _first_incoming_override = true;
        // Random first delay of 1–5 seconds before HandleLights applies lamp states for the first
        // time.
        lampswitchtimer = Random.Range(1f, 5f);
        _sndfly = GetComponent<AudioSource>();

        _waitpenalty_timer = 900f;

    }

    /// <summary>
    /// The first child is taken as the model and hidden; HandleCulling shows it later by distance.
    /// Pooled lamps are attached under the marker objects, and then every marker is deactivated,
    /// which hides those lamps until HandleLights turns the markers on by the _*on flags.
    /// </summary>
    public void GFXSetup()
    {
        gfx = transform.GetChild(0).gameObject;
        gfx.SetActive(false);

        for (int i = 0; i < _lamps_beacon.Length; i++)
        {
            this.LampSetup(gmd.getPlaneLamp("beacon").transform, _lamps_beacon[i]);
        }
        for (int i = 0; i < _lamps_navstrob.Length; i++)
        {
            this.LampSetup(gmd.getPlaneLamp("navstrob").transform, _lamps_navstrob[i]);
        }
        for (int i = 0; i < _lamps_nav.Length; i++)
        {
            // Nav markers with "left" in their name get the left lamp; every other nav marker gets
            // the right one.
            if (_lamps_nav[i].name.Contains("left"))
            {
                this.LampSetup(gmd.getPlaneLamp("nav_left").transform, _lamps_nav[i]);
            }
            else
            {
                this.LampSetup(gmd.getPlaneLamp("nav_right").transform, _lamps_nav[i]);
            }
        }

        for (int i = 0; i < _lamps_beacon.Length; i++)
        {
            _lamps_beacon[i].SetActive(false);
        }
        for (int i = 0; i < _lamps_land.Length; i++)
        {
            _lamps_land[i].SetActive(false);
        }
        for (int i = 0; i < _lamps_nav.Length; i++)
        {
            _lamps_nav[i].SetActive(false);
        }
        for (int i = 0; i < _lamps_navstrob.Length; i++)
        {
            _lamps_navstrob[i].SetActive(false);
        }
        for (int i = 0; i < _lamps_taxi.Length; i++)
        {
            _lamps_taxi[i].SetActive(false);
        }

        // These lists must already exist, because matches are appended to them.
        reFindParticleObjects(transform, "particle_engine", prt_engines);
        reFindParticleObjects(transform, "particle_smoke", prt_wheelsmokes);
        reFindParticleObjects(transform, "particle_water", prt_wheelwaters);


        for (int i = 0; i < prt_engines.Count; i++)
        {
            // Engine particles are shrunk to a tenth of their authored start size.
            prt_engines[i].GetComponent<ParticleSystem>().startSize /= 10;
        }

    }


    /// <summary>
    /// Editor gizmo. Route point (x, y) is placed at world (x, 25, y), and a sphere is drawn at
    /// every point except the last.
    /// </summary>
    public void RenderRoute()
    {
        Gizmos.color = Color.green;
        for (int i = 0; i < _route.Count - 1; i++)
        {
            Vector3 p1 = _route[i];
            Vector3 p2 = _route[i + 1];
            p1.z = p1.y;
            p1.y = 25;
            p2.z = p2.y;
            p2.y = 25;
            Gizmos.DrawWireSphere(p1, 10);
        }
    }

    /// <summary>
    /// Spreads route finding over frames. Each pass first waits 0.1 s extra while the plane is
    /// moving faster than 0.01, then runs up to 200 Router.Step calls, then waits 0.01 s. The loop
    /// ends when the router reports finished, and clearing _router marks the calculation as done.
    /// </summary>
    private IEnumerator RouteCalculator()
    {
        while (_router != null && !_router.finished)
        {
            if (FMath.Abs(_lv) > 0.01f)
            {
                yield return new WaitForSeconds(0.1f);
            }
            int i = 0;
            while (i < 200 && _router != null)
            {
                _router.Step();
                i++;
            }
            yield return new WaitForSeconds(0.01f);
        }
        _router = null;
        yield break;
    }


    //calc route from 2 points
    bool CalcRoute(Road i_road, int i_idx)
    {
        Vector3 trg = i_road.points[i_idx];

        Road closeroad;
        _taxistop = false;

        // On the way to the runway, a plane already within the runway width (feet converted to px)
        // of the line from the first to the last runway point needs no route.
        if (_state == STATES.STATE_TO_RUNWAY && TM.distVec3toSegment(_pos, _trgrunway.points[0], _trgrunway.points[_trgrunway.points.Count - 1]) < TM.feetToPx(_trgrunway.width))
        {
            return true;
        }

        _roadend = false;
        int closeidx;

        // GetRoadFromPoint takes the position by ref, so a copy is passed and _pos is left
        // unchanged.
        Vector3 refpos = this._pos;
        gmd.airfield.GetRoadFromPoint(ref refpos, out closeroad, out closeidx, Road.ROAD_TYPE.RT_GROUNDALL, _rot);

        _routestart = closeroad;
        _routestartidx = closeidx;
        Log("Start calc route from: " + (closeroad != null ? closeroad.name : "null") +"  start idx: " + closeidx);

        if (closeroad == null)
        {
            Log("Road calculation start error!");
            return false;
        }

        Log("Calc from: " + closeroad.name);

        // Closer than 15 to the target point, no routing is done: the road end counts as reached
        // and the previous gate is forgotten.
        if (TM.dxy(_pos, trg) < 15)
        {
            _prevgate = null; 
            _roadend = true;
            return true;
        }

        // The old route is cleared and _routepos reset before the new Router starts, so stale
        // points are not followed while the new route is computed.
        _route.Clear();

        _router = new Router(_routestart, _routestartidx, i_road, i_idx, this);
        _routepos = 0;

        StartCoroutine(RouteCalculator());
        
        return true;
    }

    //physics
    void FixedUpdate()
    {
        if (gmd == null)
            return;
        if (gfx == null)
            return;
        if (_deleted && gfx != null)
        {
            GameObject.Destroy(gfx);
            gfx = null;
            return;
        }
        if (_deleted)
            return;
        
        // The strip is updated here only while the strip toggle is off.
        if (_showstrip != null && !gmd.cmdwin.tgl_strip.isOn)
        {
            _showstrip.Update();
        }

        float dt = Time.fixedDeltaTime;

        // Each simulation step uses the same fixed dt, so a speedup of N advances N steps per
        // physics tick.
        if (!NW.active)
        {
            if (_type == null)
            {
                _type = Game.instance.GetAirpType(_timetable.type);
            }

            // do the game simulation
            for (int i = 0; i < gmd.speedup; i++)
            {
                UpdateIt(dt);
            }
        }
        else
        {
            //interpolations
            if (!_deleted)
            {
                for (int i = 0; i < gmd.speedup; i++)
                {
                    // Dead-reckons at 75% of the current velocity, then closes 2·dt of each
                    // remaining gap to the network values. With dt 0.02 that is 4% per iteration.
                    _v = TM.CalcRotVec(_rot, _lv);
                    _pos += _v * dt * 0.75f;
                    _pos += (_netpos - _pos) * (dt * 2f);
                    _rot += TM.DeltaAngle(_netrot, _rot) * (dt * 2f);
                    _alt += (_netalt - _alt) * (dt * 2f);
                }
            }
            // Network mode: a strip is created when the server flags one and none exists. An
            // existing strip is reinitialized on every tick and destroyed once the flag clears.
            if (_netstrip && _showstrip == null && _timetable != null)
            {
                _showstrip = gmd.timetablewin.CreateItem(this, _action != ACTIONS.ACTION_INCOMING);
            }
            else if (_showstrip && _timetable != null) // check the strip bar every time
            {
                gmd.timetablewin.ReinitItem(this);
                if (!_netstrip)
                {
                    GameObject.Destroy(_showstrip.gameObject);
                    _showstrip = null;
                }
            }
        }


        // Model smoothing uses world x = _pos.x·scale, y = _alt·scale and z = -_pos.y·scale.
        for (int i = 0; i < gmd.speedup; i++)
        { 
            if (gfx.activeSelf)
            {
                Vector3 gfxpos = transform.position;
                float gmp = gmd.GLOBAL_SCALE;

                // If any axis is off by more than 200 world units, the model snaps to the target
                // instead of gliding there across the map.
                if (FMath.Abs(gfxpos.x - _pos.x * gmp) > 200 || FMath.Abs(gfxpos.z - -_pos.y * gmp) > 200 || FMath.Abs(gfxpos.y - _alt * gmp) > 200)
                { //sky high airplane differencies - immediate transition
                    gfxpos.x = _pos.x * gmp;
                    gfxpos.y = _alt * gmp;
                    gfxpos.z = -_pos.y * gmp;
                 }

                // Moves a fraction dt of the gap on each iteration. For example, dt 0.02 covers 2%
                // of the distance.
                gfxpos.x += (_pos.x * gmp - gfxpos.x) * dt;
                gfxpos.y += (_alt * gmp - gfxpos.y) * dt;
                gfxpos.z += (-_pos.y * gmp - gfxpos.z) * dt;
                this.transform.position = gfxpos;

                // The quaternion is built from rot3d before this iteration eases it, so the
                // applied rotation trails by one step. The -90 pitch plus _tilt orients the model.
                Quaternion q = Quaternion.Euler(new Vector3(-90 + _tilt, rot3d, 0));

                // The blend factor is capped at 0.25; dt 0.02 gives 0.06.
                float rotblend = dt * 3.0f;
                if (rotblend > 0.25)
                    rotblend = 0.25f;
                rot3d += TM.DeltaAngle(this._rot, this.rot3d)*rotblend;
                gfx.transform.localRotation = q;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (gmd == null)
            return;

        // Strip cleanup runs before the gfx check, so it also happens for planes without a model.
        if (!NeedStrip(true) && _showstrip != null)
        {
            Destroy(_showstrip.gameObject);
            _showstrip = null;
        }

        if (gfx == null)
            return;

        if (_deleted)
        {
            _active = false;
        }

        // While active, a plane is in exactly one of the two lists: Dbrite at altitude 99.5 and
        // above, Adirs below. Inactive or deleted planes are removed from both.
        if (_active)
        {
            if (_alt >= 99.5f)
            {
                if (_adi != null)
                {
                    Adirs.instance.Remove(_adi);
                    _adi = null;
                }
                if (_dbi == null)
                {
                    _dbi = Dbrite.instance.Add(this); //ADD DBRITE!
                }
            }
            else
            {
                if (_adi == null)
                { // add adi
                    _adi = Adirs.instance.Add(this);
                }
                if (_dbi != null)
                { //remove dbrite
                    Dbrite.instance.Remove(_dbi);
                    _dbi = null;
                }
            }
        }
        else
        {
            if (_adi != null)
            {
                Adirs.instance.Remove(_adi);
                _adi = null;
            }
            if (_dbi != null)
            {
                Dbrite.instance.Remove(_dbi);
                _dbi = null;
            }
        }

        HandleCulling();

        if (_deleted || !gfx.activeSelf)
            return;
        

        // While loading, only the rotation (a fixed 25% blend per frame) and the lamps are
        // updated.
        if (gmd.loading && !_deleted)
        {
            Quaternion q = Quaternion.Euler(new Vector3(-90 + _tilt, rot3d, 0));

            this.rot3d += TM.DeltaAngle(this._rot, this.rot3d) * 0.25f;
            gfx.transform.localRotation = q;

            HandleLights();
            
            return;
        }
        else
        {
            // Right after loading, nothing more runs until loadingcnt reaches 10.
            if (gmd.loadingcnt < 10 || gmd.loading) //only render and let the update code to finish... (static things like texture and airline operator)
                return;
        }

        HandleWheels();
        HandleLights();
        HandleSnd();
        HandleParticles();

    }



    /// <summary>
    /// Each removal is skipped if its singleton is null, but the item reference is cleared either
    /// way.
    /// </summary>
    private void OnDestroy()
    { 
        if (_adi != null)
        {
            if (Adirs.instance != null)
                Adirs.instance.Remove(_adi);
            _adi = null;
        }
        if (_dbi != null)
        {
            if (Dbrite.instance != null)
                Dbrite.instance.Remove(_dbi);
            _dbi = null;
        }
        
    }


    /// <summary>
    /// General aviation and local traffic use the spoken callsign as given. Other planes get the
    /// airline callsign followed by the spoken word for each digit in tt.plane, with non-digits
    /// skipped. For example, a plane containing the digits 1, 2, 3 yields callsign + " " +
    /// numbers[1] + " " + numbers[2] + " " + numbers[3].
    /// </summary>
    public string SetupSaynameFromTT(Timetable.Action_t tt)
    {
        string sayname ="";
        if (tt.generalaviation || tt.localtraffic)
            sayname = tt.saycallsign;
        else
        {
            sayname = tt.callsign;
            for (int i = 0; i < tt.plane.Length; i++)
            {
                if (tt.plane[i] >= '0' && tt.plane[i] <= '9')
                {
                    sayname += " ";
                    sayname += TowerSpeak.numbers[tt.plane[i] - '0'];
                }
            }
        }

        return sayname;
    }

    //initialization
    public void Init(Timetable.Action_t iact)
    {
        gmd = Game.instance;

        _router = null;
        _trgrunway = null;
        _globalterminal = null;
        _terminal = null;

        _adi = null;
        _dbi = null;

        _owner = OWNER.OWNER_BOTH;
        _waitnext_and_lineup = -2;
        _nearestexitdir = ROTATEDIR.RD_NONE;
        _via = new List<Road>();
        _route = new List<Vector3>();
        _type = Game.instance.GetAirpType(iact.type);

        _params = null;
        _patternentry = PATTERN_ENTRY.PE_NONE;
        _landtrick = LANDING_TRICKS.LT_FLYOVER;
        _takeofftrick = AFTERTAKEOFF_TRICKS.AT_NONE;

        _via = new List<Road>();
        _holdshort = new List<Road.Cross_t>();
        _followroute = new List<Vector3>();
        _route = new List<Vector3>();
        _pos = Vector3.zero;
        _pos.x = 100000;

        _rotdir = ROTATEDIR.RD_NONE;
        _v = Vector3.zero;

        _name = _sayname = string.Empty;

        _timetable = iact;
        _acttime = iact.daytime;
        // Example: daytime 0.9 and a timetable time of 0.1 give _acttime 1.1, which is 0.1 of the
        // next day.
        if (_acttime < gmd.daytime)
            _acttime += 1f;

        _name = iact.plane;

        _light_time = 0;
        _patternentry = PATTERN_ENTRY.PE_NONE;
        _landtrick = LANDING_TRICKS.LT_FLYOVER;
        _takeofftrick = AFTERTAKEOFF_TRICKS.AT_NONE;


        _tilt = 0;
        _prevgate = null;
        _rotdir = ROTATEDIR.RD_NONE;
        _v = Vector3.zero;

        _action = ACTIONS.ACTION_NONE;
        _state = STATES.STATE_NONE;


        gmd = Game.instance;

        _localtraffic = iact.localtraffic;

        _stopngo = iact.stopngo;
        _touchngo = iact.touchngo;
        _lowapp = iact.lowapp;

        if (iact.action == ACTIONS.ACTION_INCOMING)
        {
            InitIncoming(iact.from, null);
        }
        else if (iact.action == ACTIONS.ACTION_TERMINALSTART && !iact.will_outgoing)
        { //skip already flown departure from terminal
            InitTerminal();
        }
        else
        {
            Log("Init failed, autodestroy: action = "+iact.action.ToString());
            _deleted = true;
            return;
        }

        _sayname = SetupSaynameFromTT(_timetable); // callsign saying only

        Log("Init airplane   type: "+_type._type+" code: "+_type._code+" category: "+_type._category+" class: "+_type._class);

        this.gameObject.name = _name;

        // Propeller and turboprop planes get a bus, all others food. Every plane gets a tanker,
        // and all but propeller planes get a package.
        if (_type._class == Airptype.CLASSES.PROP || _type._class == Airptype.CLASSES.TURBOPROP)
        {
            _live_bus = true;
        }
        else
        {
            _live_food = true;
        }
        _live_tanker = true;
        _live_package = _type._class != Airptype.CLASSES.PROP;
    }


    /// <summary>
    /// Repeats Init's reset for a network client. It leaves _timetable, _type, _owner and _acttime
    /// untouched.
    /// </summary>
    public void ClientInit()
    {
        gmd = Game.instance;
        _waitnext_and_lineup = -2;
        _nearestexitdir = ROTATEDIR.RD_NONE;
        _via = new List<Road>();
        _route = new List<Vector3>();

        _params = null;
        _patternentry = PATTERN_ENTRY.PE_NONE;
        _landtrick = LANDING_TRICKS.LT_FLYOVER;
        _takeofftrick = AFTERTAKEOFF_TRICKS.AT_NONE;

        _via = new List<Road>();
        _holdshort = new List<Road.Cross_t>();
        _followroute = new List<Vector3>();
        _route = new List<Vector3>();
        _pos = Vector3.zero;
        _pos.x = 100000;

        _rotdir = ROTATEDIR.RD_NONE;
        _v = Vector3.zero;

        _name = _sayname = string.Empty;

        _light_time = 0;
        _patternentry = PATTERN_ENTRY.PE_NONE;
        _landtrick = LANDING_TRICKS.LT_FLYOVER;
        _takeofftrick = AFTERTAKEOFF_TRICKS.AT_NONE;


        _tilt = 0;
        _prevgate = null;
        _rotdir = ROTATEDIR.RD_NONE;
        _v = Vector3.zero;

        _action = ACTIONS.ACTION_NONE;
        _state = STATES.STATE_NONE;


    }

    /// <summary>
    /// Does nothing while the model is hidden or when the clip is missing.
    /// </summary>
    void PlayAnimation(string anmname, float fadetime)
    {
        if (!gfx.activeSelf)
            return;
        var anim = transform.GetChild(0).GetComponent<Animation>();
        if (anim != null && anim.GetClip(anmname) != null)
        {
            anim.CrossFade(anmname, fadetime);
        }
    }

    void HandleWheels()
    {
        if (!gfx.activeSelf)
            return;
        bool req_open = _wheels_open;

        // Gear stays retracted far out (over 11000 ft) and above 50 units of altitude. Beyond 5000
        // ft it also retracts, except while incoming or landing. Below altitude 50 it is always
        // down. Past 10000 ft below 250 it is lowered for incoming or landing planes. Otherwise it
        // stays as it is.
        if (_pos.magnitude > TM.feetToPx(11000) && _alt > 50 && _wheels_open)
        {
            req_open = false;
        }
        else if (_pos.magnitude > TM.feetToPx(5000) && _alt > 50 && _wheels_open && _state != STATES.STATE_INCOMING && _state != STATES.STATE_LAND)
        {
            req_open = false;
        }
        else if (_alt < 50)
        {
            req_open = true;
        }
        else if (_pos.magnitude > TM.feetToPx(10000) && _alt < 250 && !_wheels_open)
        {
            if (_state == STATES.STATE_INCOMING || _state == STATES.STATE_LAND)
            {
                req_open = true;
            }
        }

        // Because HandleWheels returns early while the model is hidden, a culled plane keeps its
        // last gear state until it is shown again.
        if (req_open != _wheels_open)
        {
            _wheels_open = req_open;
            if (_wheels_open)
            {
                PlayAnimation("wheels_opening", 0.2f);
            }
            else
            {
                PlayAnimation("wheels_closing", 0.2f);
            }
        }
    }

    /// <summary>
    /// Hides the model beyond a _pos magnitude of 18000 and shows it inside that radius. At exactly
    /// 18000 nothing changes.
    /// </summary>
    void HandleCulling()
    {
        if (_deleted)
            return;

        if (gfx.activeSelf && _pos.magnitude > 18000)
        {
            gfx.SetActive(false);
        }
        else if (!gfx.activeSelf && _pos.magnitude < 18000)
        {
            gfx.SetActive(true);
        }
    }

    /// <summary>
    /// Lamp states are applied only when the random 1–5 second timer, scaled by speedup, runs out,
    /// so flag changes show up with a delay. SetActive is called only on lamps whose state differs.
    /// </summary>
    void HandleLights()
    {
        if (lampswitchtimer > 0)
        {
            lampswitchtimer -= Time.deltaTime * Game.instance.speedup;
            return;
        }
        lampswitchtimer = Random.Range(1f, 5f);
        for (int i = 0; i < _lamps_beacon.Length; i++)
        {
            if (_lamps_beacon[i].activeSelf != _beaconon)
                _lamps_beacon[i].SetActive(_beaconon);
        }

        for (int i = 0; i < _lamps_land.Length; i++)
        {
            if (_lamps_land[i].activeSelf != _landon)
                _lamps_land[i].SetActive(_landon);
        }

        for (int i = 0; i < _lamps_nav.Length; i++)
        {
            if (_lamps_nav[i].activeSelf != _navon)
                _lamps_nav[i].SetActive(_navon);
        }

        for (int i = 0; i < _lamps_navstrob.Length; i++)
        {
            if (_lamps_navstrob[i].activeSelf != _navstrobeon)
                _lamps_navstrob[i].SetActive(_navstrobeon);
        }

        for (int i = 0; i < _lamps_taxi.Length; i++)
        {
            if (_lamps_taxi[i].activeSelf != _taxion)
                _lamps_taxi[i].SetActive(_taxion);
        }
    }

    /// <summary>
    /// The engine emitters are switched on as a group when the first one is inactive. Their
    /// emission rate follows half the linear velocity; for example, _lv 60 gives 30.
    /// </summary>
    void HandleParticles()
    {
        if (prt_engines.Count > 0)
        {
            if (!prt_engines[0].gameObject.activeSelf)
            {
                for (int i = 0; i < prt_engines.Count; i++)
                {
                    prt_engines[i].gameObject.SetActive(true);
                }
            }
            for (int i = 0; i < prt_engines.Count; i++)
            {
                var em = prt_engines[i].GetComponent<ParticleSystem>().emission;
                em.rate = new ParticleSystem.MinMaxCurve(_lv / 2f);
            }
        }
        // While landing, wheel smoke starts once the first smoke emitter's world height drops
        // below 0.1. It is not switched off here.
        if (_state == STATES.STATE_LAND && prt_wheelsmokes.Count > 0)
        {
            if (!prt_wheelsmokes[0].gameObject.activeSelf)
            {
                if (prt_wheelsmokes[0].position.y < 0.1f)
                {
                    for (int i = 0; i < prt_wheelsmokes.Count; i++)
                    {
                        prt_wheelsmokes[i].gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sound fades in by dt per frame up to volume factor 1 while the plane is active and moving
    /// through a state. Otherwise the volume and pitch fall, and below zero the source is muted and
    /// disabled.
    /// </summary>
    void HandleSnd()
    {
        float dt = Time.deltaTime * Game.instance.speedup;

        if (_active && _pos != Vector3.zero && !_deleted && _state != STATES.STATE_NONE && _state != STATES.STATE_WAITING)
        {
            if (!_sndfly.enabled)
            {
                _sndfly.enabled = true;
            }
            // Pitch is 0.75 plus speed relative to landing speed, scaled by the fade factor. At
            // landing speed and full volume it is 1.75.
            float pitch = 0.75f + FMath.Abs(_lv) / _type.getLandingSpeedppf();
            if (_sndfly.mute)
                _sndfly.mute = false;

            _sndfly.pitch = pitch * _snd_vol;
            _snd_vol += dt;
            _sndfly.volume = _snd_vol * Settings.instance.vol_master * Settings.instance.vol_sfx;
            if (_snd_vol > 1)
                _snd_vol = 1;
        }
        else
        {
            _sndfly.pitch -= dt / 2;
            _snd_vol -= dt;
            if (_snd_vol < 0)
            {
                _sndfly.mute = true;
                _sndfly.enabled = false;
                _snd_vol = 0;
            }
            _sndfly.volume = _snd_vol * Settings.instance.vol_master * Settings.instance.vol_sfx;
        }
    }

    /// <summary>
    /// Every line carries the game time, altitude, takeoff flags, the lineup counter and the owner.
    /// Terminal and runway names are added when they are set.
    /// </summary>
    public void Log(string str)
    {
        string prefix = TM.FloatTimeToStrTime(gmd.daytime)+" alt: "+(int)_alt+ " takeoff: "+_takeoff+"/"+_taxistoptakeoff+"/"+_waitnext_and_lineup +" "+_owner.ToString() ;
        if (_terminal != null)
            prefix += " t: " + _terminal.name;
        if (_trgrunway != null)
            prefix += " r: " + _trgrunway.name;

        Debug.Log(prefix + " * " + _name + " => " + str);
    }
}
