using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The TIST level: Game and the managers the planes reach, the world (weather, cameras), the
/// tower's windows under the GUI camera (command window, strips, DBRITE, ADIRS), the banner,
/// tutorial and ESC menu, and the prefabs the scripts instantiate. Game wakes first, as the
/// windows register with it in their Awake.
/// </summary>
static class Level
{
	public static void TIST()
	{
		GameObject ggo = Build.Root("Game");
		Game game = ggo.AddComponent<Game>();
		game.GLOBAL_SCALE = World.SCALE;
		game.prefab_airplane = new GameObject[] {
			PlanePrefab(Airptype.CLASSES.WIDE_BODY_JET),
			PlanePrefab(Airptype.CLASSES.NARROW_BODY_JET),
			PlanePrefab(Airptype.CLASSES.REGIONAL_JET),
			PlanePrefab(Airptype.CLASSES.TURBOPROP),
			PlanePrefab(Airptype.CLASSES.PROP) };
		game.prefab_airplane_lamps = new GameObject[] { LampPrefab("lamp_beacon"), LampPrefab("lamp_navstrob"), LampPrefab("lamp_nav_left"), LampPrefab("lamp_nav_right") };

		GameObject pgo = Build.Root("PrefabManager");
		pgo.AddComponent<AudioSource>();
		PrefabManager pm = pgo.AddComponent<PrefabManager>();
		pm.sfx_recon = Build.Clip("sfx_recon");
		pm.sfx_recoff = Build.Clip("sfx_recoff");
		pm.prefabs = new GameObject[] { MultiMonitorPrefab(), CarPrefab(), ServiceCarPrefab("fuel_truck"), ServiceCarPrefab("baggage_tract"), ServiceCarPrefab("bus"), ServiceCarPrefab("catering_truck") };

		Build.Root("GUICreator").AddComponent<GUICreator>();
		Build.Root("AirplaneTextureManager").AddComponent<AirplaneTextureManager>();
		Build.Root("TowerSpeak").AddComponent<TowerSpeak>();

		// The weather system under the name RandomWeather looks for.
		GameObject wgo = Build.Root("UniStormSystemEditor");
		UniStormWeatherSystem_C storm = wgo.AddComponent<UniStormWeatherSystem_C>();
		storm.sun = Build.Child(wgo.transform, "Sun").AddComponent<Light>();
		wgo.AddComponent<Wind>();
		wgo.AddComponent<RandomWeather>();

		// The jet bridges: one IKGate per stand, named after it, under the manager (its Awake collects them).
		GameObject gm = Build.Root("IKGateManager");
		foreach (string stand in new string[] { "G1", "G2", "G3", "G4", "GA1" })
			Gate(gm.transform, stand);
		gm.AddComponent<IKGateManager>().prefab_towtruck = TowTruckPrefab();
		World.Airport();

		// The tower building; its ArealEffectizer starts before Game's first FixedUpdate counts them.
		GameObject tower = Build.Root("Tower");
		tower.AddComponent<Tower>();
		Build.Mesh(tower.transform, "tower_model");
		tower.AddComponent<ArealEffectizer>();

		// The view from the tower, north of the apron, over the field.
		GameObject cam = Build.Root("Main Camera");
		cam.tag = "MainCamera";
		cam.transform.position = World.At(-1500, -1250, 120);
		cam.transform.LookAt(World.At(0, 0));
		cam.AddComponent<Camera>();
		cam.AddComponent<AudioListener>();
		cam.AddComponent<DepthOfField>();
		cam.AddComponent<Bloom>();
		cam.AddComponent<ScreenSpaceAmbientOcclusion>();
		cam.AddComponent<Antialiasing>();
		cam.AddComponent<VignetteAndChromaticAberration>();
		cam.AddComponent<SunShafts>();
		Follow follow = cam.AddComponent<Follow>();
		follow.fovmin = 20;
		follow.fovmax = 60;
		Build.Root("CameraDirector").AddComponent<CameraDirector>();

		Build.Root("EventSystem").AddComponent<EventSystem>();

		// The windows' camera, below the ground so its rays meet only the windows (near enough to the
		// origin to keep the float precision of small drags).
		Transform gui = GuiCamera(-2000);
		Adirs adirs = AdirsWindow(gui);
		Dbrite dbrite = DbriteWindow(gui);
		Strip strip = StripWindow(gui);
		CommandWindow(gui, adirs, dbrite, strip);

		GameObject hud = Build.Root("HUD");
		hud.AddComponent<Canvas>();
		Banner(hud.transform);
		TutorialPopup(hud.transform);
		ConnLost connlost = hud.AddComponent<ConnLost>();
		Build.NetworkObject("NetworkGameManager", 3).AddComponent<NetworkGameManager>();
		GameObject lost = Build.Panel(hud.transform, "pop_connlost", false);
		Build.Text(lost.transform, "txt_connlost", "CONNECTION LOST");
		Build.Button(lost.transform, "btn_quit", "QUIT", connlost.Quit);
		connlost.pop_connlost = lost;
		StatMenu(hud.transform, connlost);

		Build.Wake();
	}

	// ---- prefabs ----

	/// <summary>
	/// A plane of one class: AudioSource, the model as child 0 with lamp anchors, particles and
	/// the points the jet bridge and tow truck look for, and its network parts.
	/// </summary>
	static GameObject PlanePrefab(Airptype.CLASSES cls)
	{
		GameObject go = Build.Prefab("airplane_" + cls.ToString().ToLower());
		AudioSource snd = go.AddComponent<AudioSource>();
		snd.clip = Build.Clip("snd_engine");
		snd.loop = true;

		Transform model = Build.Mesh(go.transform, "model").transform;
		// Its paint: the airline liveries go on "diffuse" materials (Airplane.SearchAirlineTexture).
		model.GetComponent<MeshRenderer>().sharedMaterial = Build.Mat("airplane_diffuse");
		model.gameObject.AddComponent<Animation>();
		// The nose wheel a third of a typical length of the class ahead of the centre (the model's -y
		// is its nose): the tow truck parks where a parked jet's nose wheel stands and hooks on there.
		float[] lengths = { 200, 126, 100, 89, 27 };
		Build.Child(model, "ctrl_wheel_front").transform.localPosition = new Vector3(0, -lengths[(int)cls] / 3, 0) * World.SCALE;
		// The front left door (the model's +x is its right, +z up), where the jet bridge docks.
		Build.Child(model, "ctrl_door_docking").transform.localPosition = new Vector3(-lengths[(int)cls] / 20, -lengths[(int)cls] * 0.35f, lengths[(int)cls] / 14) * World.SCALE;
		GameObject beacon = Build.Child(model, "beacon");
		GameObject navstrob = Build.Child(model, "navstrob");
		GameObject navleft = Build.Child(model, "nav_left");
		GameObject navright = Build.Child(model, "nav_right");
		GameObject land = Build.Child(model, "land");
		GameObject taxi = Build.Child(model, "taxi");
		for (int i = 0; i < 2; i++)
		{
			GameObject prt = Build.Child(model, "particle_engine_" + i);
			prt.AddComponent<ParticleSystem>();
			prt.SetActive(false);
			prt = Build.Child(model, "particle_smoke_" + i);
			prt.AddComponent<ParticleSystem>();
			prt.SetActive(false);
		}

		Airplane ap = go.AddComponent<Airplane>();
		ap.typeClass = cls;
		ap._lamps_beacon = new GameObject[] { beacon };
		ap._lamps_navstrob = new GameObject[] { navstrob };
		ap._lamps_nav = new GameObject[] { navleft, navright };
		ap._lamps_land = new GameObject[] { land };
		ap._lamps_taxi = new GameObject[] { taxi };
		go.AddComponent<ArealEffectizer>();
		// Its extent (span and length alike), met by the camera shots' trigger boxes.
		go.AddComponent<BoxCollider>().size = new Vector3(lengths[(int)cls], lengths[(int)cls], lengths[(int)cls] / 6) * World.SCALE;
		go.AddComponent<NetworkIdentity>();
		go.AddComponent<NetworkAirplane>();
		return go;
	}

	static GameObject LampPrefab(string name)
	{
		GameObject go = Build.Prefab(name);
		go.AddComponent<Light>();
		return go;
	}

	/// <summary>
	/// Instantiated by GUICreator in each level: the multi-monitor manager (the server for the
	/// mm windows lives from the boot scene on).
	/// </summary>
	static GameObject MultiMonitorPrefab()
	{
		GameObject go = Build.Prefab("MultiMonitorGUI");
		go.AddComponent<MultiMonitorManager>();
		return go;
	}

	static GameObject CarPrefab()
	{
		GameObject go = Build.Prefab("car");
		Build.Mesh(go.transform, "model");
		go.AddComponent<Car>().lamps = new GameObject[] { Build.Mesh(go.transform, "lamps") };
		return go;
	}

	static GameObject ServiceCarPrefab(string name)
	{
		GameObject go = Build.Prefab(name);
		Build.Mesh(go.transform, "model");
		go.AddComponent<LiveAirportCar>().lights = new GameObject[] { Build.Child(go.transform, "lights") };
		return go;
	}

	static GameObject TowTruckPrefab()
	{
		GameObject go = Build.Prefab("towtruck");
		Build.Mesh(go.transform, "model");
		TowTruck tt = go.AddComponent<TowTruck>();
		tt._wheelspos = Build.Child(go.transform, "wheelspos").transform;
		tt.lights = new GameObject[] { Build.Child(go.transform, "lights") };
		return go;
	}

	/// <summary>
	/// A jet bridge at a stand: the rotating base, the telescope sections on their wheel base, the
	/// hood and the rubber. A plane parks at the stand's point knotoffset plus its class offset.
	/// It stands at the terminal north-west of the parked jet's front door (World.BridgeAt): the
	/// rotunda (obj_main, 10 ft up, facing south-east) turns, the tunnel (tele1) tilts; the
	/// sections slide out along their parent's -y, so they sit in a frame turned -90 degrees about
	/// x (its -y is the tunnel's forward, its z up) at half size: tele2 30 ft out, tele3 and the cab
	/// (obj_sub) 10 ft further each, the wheel base under tele3 moving with both sections, the
	/// rubber hood 5 ft ahead of the cab.
	/// </summary>
	static IKGate Gate(Transform manager, string stand)
	{
		GameObject go = Build.Child(manager, stand);
		go.transform.position = World.BridgeAt(stand);
		Transform main = Build.Child(go.transform, "obj_main").transform;
		main.localPosition = new Vector3(0, 1, 0);
		main.localRotation = Quaternion.Euler(0, 135, 0);
		Transform tele1 = Build.Mesh(main, "tele1").transform;
		Transform tunnel = Build.Child(tele1, "tunnel").transform;
		tunnel.localRotation = Quaternion.Euler(-90, 0, 0);
		tunnel.localScale = Vector3.one * 0.5f;
		Transform tele2 = Build.Mesh(tunnel, "tele2").transform;
		tele2.localPosition = new Vector3(0, -6, 0);
		Transform tele3 = Build.Mesh(tele2, "tele3").transform;
		tele3.localPosition = new Vector3(0, -2, 0);
		Transform wheelbase = Build.Child(tunnel, "wheelbase").transform;
		wheelbase.localPosition = new Vector3(0, -8, -2);
		Transform sub = Build.Mesh(tele3, "obj_sub").transform;
		sub.localPosition = new Vector3(0, -2, 0);
		IKGate gate = go.AddComponent<IKGate>();
		gate.gatename = stand;
		gate.knotoffset = 4;
		gate.obj_main = main;
		gate.obj_sub = sub;
		gate.tele1 = tele1;
		gate.tele2 = tele2;
		gate.tele3 = tele3;
		gate.wheelbase = wheelbase;
		gate.wheels = Build.Mesh(wheelbase, "wheels").transform;
		gate.rubber = Build.Mesh(sub, "rubber").transform;
		gate.rubber.localPosition = new Vector3(0, -1, 0);
		return gate;
	}

	static GameObject StripItemPrefab(string name)
	{
		GameObject go = Build.Prefab(name);
		go.AddComponent<RectTransform>();
		go.AddComponent<Image>();
		StripItem si = go.AddComponent<StripItem>();
		si.col1 = Build.Text(go.transform, "col1");
		si.col2 = Build.Text(go.transform, "col2");
		si.col3 = Build.Text(go.transform, "col3");
		si.col4 = Build.Input(go.transform, "col4");
		si.col5 = Build.Text(go.transform, "col5");
		si.col5_b = Build.Text(go.transform, "col5_b");
		si.cleared_checkmark = Build.Image(go.transform, "cleared_checkmark").gameObject;
		go.AddComponent<Button>().onClick.AddListener(si.Click);
		return go;
	}

	/// <summary>
	/// A radar tag: icon, text holder and leader line as children 0, 1 and 2.
	/// </summary>
	static GameObject RadarItem(string name, out TextMesh txt_name, out TextMesh txt_data)
	{
		GameObject go = Build.Prefab(name);
		Build.TextMesh(go.transform, "icon", "+").gameObject.AddComponent<SpriteRenderer>();
		Transform text = Build.Child(go.transform, "text").transform;
		txt_name = Build.TextMesh(text, "txt_name");
		txt_data = Build.TextMesh(text, "txt_data");
		Build.SpriteR(go.transform, "line");
		return go;
	}

	// ---- windows ----

	/// <summary>
	/// Parts of the window frames; the mouse picks them by collider, in the UI layer.
	/// </summary>
	static GameObject Part(Transform parent, string name)
	{
		GameObject go = Build.Child(parent, name);
		go.layer = LayerMask.NameToLayer("UI");
		go.AddComponent<SpriteRenderer>();
		go.AddComponent<BoxCollider>();
		return go;
	}

	/// <summary>
	/// Where a part sits in its window (window units: the default 10 by 10 content spans -5..5, the
	/// title bar runs along its top edge) and how large it is. Nearer parts (lower z) take the click.
	/// </summary>
	static GameObject Place(GameObject go, float x, float y, float z, float sx, float sy)
	{
		go.transform.localPosition = new Vector3(x, y, z);
		go.transform.localScale = new Vector3(sx, sy, 1);
		return go;
	}

	/// <summary>
	/// A button on the title bar, from the right edge leftwards; it moves with the right edge.
	/// </summary>
	static WindowButton WinButton(Transform win, string name, bool toggle = false)
	{
		window w = win.GetComponent<window>();
		CanvasWindow cw = win.GetComponent<CanvasWindow>();
		Transform[] right = w != null ? w.rightbuttons : cw.rightbuttons;
		GameObject go = Place(Part(win, name), 4.7f - right.Length * 0.6f, 5.3f, -1, 0.5f, 0.5f);
		System.Array.Resize(ref right, right.Length + 1);
		right[right.Length - 1] = go.transform;
		if (w != null)
			w.rightbuttons = right;
		else
			cw.rightbuttons = right;
		WindowButton b = go.AddComponent<WindowButton>();
		b.target_obj = win.gameObject;
		b.toggle = toggle;
		return b;
	}

	/// <summary>
	/// The title bar (its box starts at the left edge and grows rightwards with the width), the
	/// background behind it, and the size handle in the bottom right corner, in front of the content.
	/// </summary>
	static void FrameParts(GameObject go, out Transform title_frame, out Transform title_bg, out Transform sizer)
	{
		title_frame = Place(Part(go.transform, "title_frame"), -5, 5.3f, 0, 10, 0.6f).transform;
		title_frame.GetComponent<BoxCollider>().center = new Vector3(0.5f, 0, 0);
		title_bg = Place(Part(go.transform, "title_bg"), -5, 5.3f, 0.5f, 10, 0.6f).transform;
		title_bg.GetComponent<BoxCollider>().center = new Vector3(0.5f, 0, 0);
		sizer = Place(Part(go.transform, "sizer"), 4.75f, -4.75f, -1, 0.5f, 0.5f).transform;
	}

	static RenderLine Line(Transform parent, string name)
	{
		GameObject go = Build.Child(parent, name);
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>();
		return go.AddComponent<RenderLine>();
	}

	/// <summary>
	/// A frame of the radar windows: title bar, size handle and the content scaled 10 by 10.
	/// </summary>
	static window Frame(GameObject go, out Transform content)
	{
		go.layer = LayerMask.NameToLayer("UI");
		window win = go.AddComponent<window>();
		win.minx = 5;
		win.miny = 5;
		FrameParts(go, out win.title_frame, out win.title_bg, out win.sizer);
		content = Part(go.transform, "content").transform;
		content.gameObject.AddComponent<MeshRenderer>();
		content.localScale = new Vector3(10, 10, 1);
		win.content = content;
		return win;
	}

	/// <summary>
	/// What a radar's own camera looks at: map, tags, cursor and lines, shown on the content (see
	/// RadarView). Adirs pans all its children together.
	/// </summary>
	static Transform Office(Transform content, float units)
	{
		GameObject go = Build.Child(content, "office");
		go.transform.localScale = Vector3.one / units;
		RadarView view = go.AddComponent<RadarView>();
		view.content = content;
		view.units = units;
		return go.transform;
	}

	/// <summary>
	/// A frame of the canvas windows: title bar, size handle and a Canvas holding the content.
	/// </summary>
	static CanvasWindow CanvasFrame(GameObject go, float width, float height, out RectTransform content)
	{
		go.layer = LayerMask.NameToLayer("UI");
		CanvasWindow win = go.AddComponent<CanvasWindow>();
		win.width = width;
		win.height = height;
		win.minx = 5;
		win.miny = 3;
		FrameParts(go, out win.title_frame, out win.title_bg, out win.sizer);
		GameObject canvas = Build.Rect(go.transform, "Canvas");
		canvas.AddComponent<Canvas>();
		content = (RectTransform)Build.Rect(canvas.transform, "content").transform;
		win.content = content;
		return win;
	}

	// The windows' camera at that height, with the game's input (Control) on it: orthographic (the frames
	// turn screen drags into world moves at any depth), 22 units high.
	internal static Transform GuiCamera(float y)
	{
		GameObject gui = Build.Root("GUICamera");
		gui.transform.position = new Vector3(0, y, 0);
		Camera guicam = gui.AddComponent<Camera>();
		guicam.orthographic = true;
		guicam.orthographicSize = 11;
		gui.AddComponent<Control>().iGUICam = new Camera[] { guicam };
		return gui.transform;
	}

	internal static Adirs AdirsWindow(Transform gui)
	{
		GameObject go = Build.Child(gui, "ADIRS");
		Transform content;
		Frame(go, out content);
		Part(go.transform, "btn_compass");
		Adirs adirs = go.AddComponent<Adirs>();
		foreach (string b in new string[] { "btn_window", "btn_text_up", "btn_text_down", "btn_zoom_in", "btn_zoom_out" })
			WinButton(go.transform, b);

		// The map is the office's first child: zooming keeps it in place.
		Transform office = Office(content, 100);
		RenderLine map = Line(office, "airfield");
		AdirsAirfield af = map.gameObject.AddComponent<AdirsAirfield>();
		af.roads_for_render = new Road.ROAD_TYPE[] { Road.ROAD_TYPE.RT_RUNWAY, Road.ROAD_TYPE.RT_TAXIWAY, Road.ROAD_TYPE.RT_TERMINAL, Road.ROAD_TYPE.RT_TAXIWAY_PARKING };
		af.write_roadname_crossmids = true;
		af.linew = 2;
		GameObject txt = Build.Prefab("roadname");
		txt.AddComponent<TextMesh>();
		af.prefab_txt = txt;
		AdirsDetect detect = Line(office, "detector").gameObject.AddComponent<AdirsDetect>();
		detect.linew = 4;
		adirs.detector = detect;
		adirs.route = Line(office, "route");
		adirs.termlines = Line(office, "termlines");
		adirs.planesroot = Build.Child(office, "planes").transform;
		adirs.cursor = Build.SpriteR(office, "cursor").transform;
		adirs.terminal_marker = Build.SpriteR(office, "terminal_marker").transform;
		adirs.visible_airfield = map.gameObject;

		TextMesh name, data;
		GameObject item = RadarItem("adirs_item", out name, out data);
		item.AddComponent<AdirsItem>().txt_name = name;
		adirs.prefab_plane = item;
		return adirs;
	}

	internal static Dbrite DbriteWindow(Transform gui)
	{
		GameObject go = Build.Child(gui, "DBRITE");
		Transform content;
		Frame(go, out content);
		Dbrite dbrite = go.AddComponent<Dbrite>();
		foreach (string b in new string[] { "btn_window", "btn_text_up", "btn_text_down", "btn_zoom_in", "btn_zoom_out" })
			WinButton(go.transform, b);
		WinButton(go.transform, "btn_vis", true);
		WinButton(go.transform, "btn_map", true);

		Transform office = Office(content, 2000);
		RenderLine map = Line(office, "airfield");
		map.gameObject.AddComponent<DbriteAirfield>();
		RenderLine ils = Line(office, "ils");
		ils.gameObject.AddComponent<DbriteILS>();
		Line(office, "rings").gameObject.AddComponent<DbriteRings>();
		dbrite.visible_airfield = map.gameObject;
		dbrite.visible_ils = ils.gameObject;
		dbrite.planesroot = Build.Child(office, "planes").transform;
		dbrite.cursor = Build.SpriteR(office, "cursor").transform;

		TextMesh name, data;
		GameObject item = RadarItem("dbrite_item", out name, out data);
		DbriteItem di = item.AddComponent<DbriteItem>();
		di.txt_name = name;
		di.txt_data = data;
		dbrite.prefab_plane = item;
		return dbrite;
	}

	internal static Strip StripWindow(Transform gui)
	{
		GameObject go = Build.Child(gui, "STRIP");
		RectTransform content;
		CanvasFrame(go, 10, 8, out content);
		Strip strip = go.AddComponent<Strip>();
		strip.fontzoom = 1;
		foreach (string b in new string[] { "btn_window", "btn_arrivals", "btn_departures", "btn_text_up", "btn_text_down" })
			WinButton(go.transform, b);

		GameObject arr = Build.Panel(content, "arrivals");
		Build.Text(arr.transform, "title", "ARRIVALS");
		GameObject dep = Build.Panel(content, "departures");
		Build.Text(dep.transform, "title", "DEPARTURES");
		strip.panel_arrivals = new GameObject[] { arr };
		strip.panel_departures = new GameObject[] { dep };

		TimetableWin tw = go.AddComponent<TimetableWin>();
		tw.arr_root = (RectTransform)Build.Rect(arr.transform, "list").transform;
		tw.dep_root = (RectTransform)Build.Rect(dep.transform, "list").transform;
		tw.prefab_arr_item = StripItemPrefab("strip_arrival");
		tw.prefab_dep_item = StripItemPrefab("strip_departure");
		return strip;
	}

	const int CMDLINES = 8;
	const int CMDWORDS = 12;

	static void CommandWindow(Transform gui, Adirs adirs, Dbrite dbrite, Strip strip)
	{
		GameObject go = Build.Child(gui, "COMMAND");
		RectTransform content;
		CanvasFrame(go, 12, 6, out content);
		CommandWin cw = go.AddComponent<CommandWin>();

		cw.txt_clock = Build.TextMesh(go.transform, "txt_clock");
		cw.txt_score = Build.TextMesh(go.transform, "txt_score");
		cw.btn_pause = WinButton(go.transform, "btn_pause", true);
		cw.btn_history = WinButton(go.transform, "btn_history", true);
		cw.btn_camera = WinButton(go.transform, "btn_camera", true);

		cw.if_cmd = Build.Input(content, "if_cmd");
		cw.if_cmd.gameObject.AddComponent<AutoUppercase>();
		cw.btn_send = Build.Button(content, "btn_send", "SEND", cw.SEND_clicked);
		cw.btn_ptt = Build.Button(content, "btn_ptt", "PTT", null);
		Build.Button(content, "btn_clear", "CLEAR", cw.ClearCmd);
		Build.Button(content, "btn_lastcall", "LAST CALL", cw.LastPlaneCalled);
		Build.Button(content, "btn_help", "HELP", cw.OpenHelp);
		cw.btn_delete = Build.Button(content, "btn_delete", "DELETE", cw.DeleteAirplane).gameObject;
		cw.dpd_speed = Build.Dropdown(content, "dpd_speed", "1x", "2x", "4x", "8x", "16x");
		cw.info_block = Build.Text(content, "info_block");
		cw.panel_history = Build.Panel(content, "panel_history");
		cw.txt_history = Build.Text(cw.panel_history.transform, "txt_history");

		cw.tgl_lights = Build.Toggle(content, "tgl_lights", "LIGHTS", true);
		cw.tgl_adirs = Build.Toggle(content, "tgl_adirs", "ADIRS");
		cw.tgl_dbrite = Build.Toggle(content, "tgl_dbrite", "DBRITE");
		cw.tgl_strip = Build.Toggle(content, "tgl_strip", "STRIP");
		cw.adirs_objs = new GameObject[] { adirs.gameObject };
		cw.dbrite_objs = new GameObject[] { dbrite.gameObject };
		cw.strip_objs = new GameObject[] { strip.gameObject };
		cw.detector = adirs.detector;

		cw.txt_wind_dir = Build.Text(content, "txt_wind_dir");
		cw.txt_wind_force = Build.Text(content, "txt_wind_force");
		cw.wind_rot = Build.Image(content, "wind_rot").transform;

		// Runway toggles: SetupRunways names them and fills them in pairs.
		Transform rws = Build.Rect(content, "runways").transform;
		for (int i = 0; i < 8; i++)
		{
			Toggle t = Build.Toggle(rws, "runway_" + i, string.Empty);
			GameObject tgo = t.gameObject;
			t.onValueChanged.AddListener(on => cw.RunwayToggled(tgo));
		}
		cw.runways_root = rws;

		// Command rows: row 0 holds word toggles only, the later ones a value slider first.
		cw.cmdlines = new Transform[CMDLINES];
		for (int i = 0; i < CMDLINES; i++)
		{
			Transform row = Build.Rect(content, "cmdline_" + i).transform;
			if (i > 0)
			{
				Slider s = Build.Slider(row, "slider", 1, 360, true);
				s.gameObject.AddComponent<SliderCopyValue>().txt = Build.Text(s.transform, "value");
			}
			for (int j = 0; j < CMDWORDS; j++)
				Build.Toggle(row, "word_" + j, string.Empty).onValueChanged.AddListener(on => cw.StepCommand());
			cw.cmdlines[i] = row;
		}

		// The command tree: a root per situation, below them the words.
		GameObject tree = Build.Child(go.transform, "cmdtree");
		CommandTree(tree.transform);
		cw.cmdtree = tree;
	}

	/// <summary>
	/// The guided commands, as the command window reads them: a node's name is the word it adds
	/// (an override's text instead, "%trgrunway" being the plane's runway), a name starting with '-'
	/// adds only the value of the slider on its row, SLIDER_360/SLIDER_180 put a heading or angle
	/// slider on the next row, and the generators add a node per runway (with VIA taxiways).
	/// </summary>
	static void CommandTree(Transform tree)
	{
		Transform air_in = Build.Child(tree, "tree_air_incoming").transform;
		Landing(air_in);
		Runways(Node(air_in, "ENTER FINAL RUNWAY"), true, false);
		AirCommands(air_in);
		Transform exit = Node(air_in, "TAKE NEXT AVAILABLE EXIT ON");
		Node(exit, "LEFT");
		Node(exit, "RIGHT");

		Transform air_out = Build.Child(tree, "tree_air_outgoing").transform;
		Node(air_out, "CONTACT DEPARTURE");
		AirCommands(air_out);
		Landing(air_out);

		Transform gnd_in = Build.Child(tree, "tree_ground_incoming").transform;
		Node(gnd_in, "TAXI TO TERMINAL");
		GroundCommands(gnd_in);

		Transform gnd_out = Build.Child(tree, "tree_ground_outgoing").transform;
		Runways(Node(gnd_out, "PUSHBACK APPROVED, EXPECT RUNWAY"), false, true);
		Runways(Node(gnd_out, "TAXI TO RUNWAY"), false, true);
		Transform rw = Node(gnd_out, "RUNWAY", "RUNWAY %trgrunway");
		Node(rw, "CLEARED FOR TAKEOFF");
		Node(rw, "LINE UP AND WAIT");
		Node(gnd_out, "CLEARED FOR TAKEOFF");
		Node(gnd_out, "LINE UP AND WAIT");
		GroundCommands(gnd_out);
		Transform fly = Node(gnd_out, "AFTER DEPARTURE FLY HEADING");
		Node(fly, "SLIDER_360");
		Node(Node(fly, "RUNWAY", "RUNWAY %trgrunway"), "CLEARED FOR TAKEOFF");
		foreach (string side in new string[] { "LEFT", "RIGHT" })
			Node(Node(Node(gnd_out, side + " CLOSED TRAFFIC APPROVED"), "RUNWAY", "RUNWAY %trgrunway"), "CLEARED FOR TAKEOFF");
	}

	static Transform Node(Transform parent, string name, string real_cmd = null)
	{
		GameObject go = Build.Child(parent, name);
		if (real_cmd != null)
			go.AddComponent<CMDTree_override>().real_cmd = real_cmd;
		return go.transform;
	}

	static void Runways(Transform node, bool all, bool via)
	{
		CMDTree_generator gen = node.gameObject.AddComponent<CMDTree_generator>();
		gen.allrunways = all;
		gen.AddViaTaxiways = via;
	}

	/// <summary>
	/// The clearances for the plane's own runway.
	/// </summary>
	static void Landing(Transform root)
	{
		Transform rw = Node(root, "RUNWAY", "RUNWAY %trgrunway");
		foreach (string c in new string[] { "CLEARED TO LAND", "CLEARED FOR LOW APPROACH", "CLEARED TO TOUCH AND GO", "CLEARED FOR STOP AND GO" })
			Node(rw, c);
	}

	static void AirCommands(Transform root)
	{
		foreach (string side in new string[] { "LEFT", "RIGHT" })
		{
			Transform hdg = Node(root, "TURN " + side + " HEADING");
			Node(hdg, "SLIDER_360");
			Node(hdg, "-OK");
		}
		foreach (string side in new string[] { "LEFT", "RIGHT" })
		{
			Transform turn = Node(root, "TURN " + side);
			Node(turn, "SLIDER_180");
			Node(turn, "DEGREES");
		}
		Runways(Node(root, "ENTER LEFT PATTERN RUNWAY"), true, false);
		Runways(Node(root, "ENTER RIGHT PATTERN RUNWAY"), true, false);
		Node(root, "GO AROUND");
		Transform rep = Node(root, "REPORT");
		foreach (string r in new string[] { "HEADING", "POSITION", "AIRSPEED" })
			Node(rep, r);
	}

	static void GroundCommands(Transform root)
	{
		Node(root, "HOLD POSITION");
		Node(root, "CONTINUE TAXI");
		Runways(Node(root, "HOLD SHORT OF RUNWAY"), true, false);
	}

	static void Banner(Transform hud)
	{
		GameObject go = Build.Rect(hud, "MessagePanel");
		MessagePanel mp = go.AddComponent<MessagePanel>();
		GameObject panel = Build.Panel(go.transform, "panel");
		mp.panel = (RectTransform)panel.transform;
		mp.text = Build.Text(panel.transform, "text");
	}

	static void TutorialPopup(Transform hud)
	{
		GameObject go = Build.Rect(hud, "Tutorial");
		Tutorial tut = go.AddComponent<Tutorial>();
		GameObject popup = Build.Panel(go.transform, "popup", false);
		tut.popup = popup;
		tut.txt_title = Build.Text(popup.transform, "txt_title");
		tut.txt_text = Build.Text(popup.transform, "txt_text");
		tut.tgl_stoptutor = Build.Toggle(popup.transform, "tgl_stoptutor", "DON'T SHOW TUTORIAL");
		// The button's own text is the one selected when a popup opens.
		GameObject next = Build.Rect(popup.transform, "btn_next");
		tut.txt_btn = next.AddComponent<Text>();
		next.AddComponent<Button>().onClick.AddListener(tut.Next);
	}

	/// <summary>
	/// The ESC menu: it starts active so SessionStat registers, then hides until Game shows it.
	/// </summary>
	static void StatMenu(Transform hud, ConnLost connlost)
	{
		GameObject go = Build.Panel(hud, "StatMenu");
		SessionStat ss = go.AddComponent<SessionStat>();
		Build.Text(go.transform, "leftside", Menu.STAT_LABELS);
		ss.rightside = Build.Text(go.transform, "rightside");
		ss.connlost = connlost;
		Build.Button(go.transform, "btn_resume", "BACK TO GAME", ss.Resume);
		Build.Button(go.transform, "btn_quit", "EXIT TO MENU", ss.Quit);
	}
}
