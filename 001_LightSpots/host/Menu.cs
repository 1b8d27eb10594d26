/*
 * Builds the whole main menu scene in code through the Build helpers, then wires each new widget
 * into the fields of the menu component that drives it. Scene2 makes the root services, the
 * loading overlay, and the canvas with five tab panels. It then adds the side menu whose toggles
 * switch those panels, and hands each panel to its own builder. One Loading component and one
 * background array are created once and given to both the single-player and multiplayer panels, so
 * both Play buttons share them. Build.Wake runs only after every field has been set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scene 2, the main menu: the side menu's tabs and their panels (new game, multiplayer,
/// settings, statistics, exit), the speech link in test mode and the loading overlay.
/// </summary>
static class Menu
{
	/// <summary>
	/// Passed to each airport item as its SHORTNAME, while the item's game object itself is named
	/// only TIST.
	/// </summary>
	public const string TIST = "TIST - Saint Thomas";
	// The labels of the statistics, line by line beside the figures (the level's ESC menu has them too).
	public const string STAT_LABELS = "TAKEOFFS\nLANDINGS\n\nPOINTS\nPENALTIES\nSCORE\n\nPLAY TIME";

	/// <summary>
	/// Creates everything in one pass with no saved scene. The panels are made empty first so they
	/// exist when the side menu is wired, and are filled by their own builders only afterwards.
	/// </summary>
	public static void Scene2()
	{
		// Roots outside the canvas: the event system that Unity UI needs before any pointer input
		// reaches the buttons, plus the speech and download services.
		Build.Root("EventSystem").AddComponent<EventSystem>();
		Build.Root("TowerSpeak").AddComponent<TowerSpeak>();
		Build.Root("Downloader").AddComponent<Downloader>();

		// Shown by Play; it keeps itself over the level until the level has loaded.
		GameObject lgo = Build.Root("Loading", false);
		lgo.AddComponent<Canvas>();
		Loading loading = lgo.AddComponent<Loading>();
		loading.bg = Build.Image(lgo.transform, "bg");
		loading.txt_levelname = Build.Text(lgo.transform, "txt_levelname");
		loading.txt_percent = Build.Text(lgo.transform, "txt_percent");
		// One array instance, passed to both panel builders, so the single-player and multiplayer
		// screens share the same loading backgrounds.
		Sprite[] loadingbgs = new Sprite[] { Build.Sprite("loading_bg_tist") };

		GameObject canvas = Build.Root("Canvas");
		canvas.AddComponent<Canvas>();
		Transform ct = canvas.transform;

		// Made before SideMenu, MenuMusic and Logo, so as earlier siblings on the canvas they are
		// drawn beneath those. Only panel_airport lacks the false flag, matching NEW GAME, the one
		// tab toggle built with true.
		GameObject panel_airport = Build.Panel(ct, "panel_airport");
		GameObject panel_multiairport = Build.Panel(ct, "panel_multiairport", false);
		GameObject panel_settings = Build.Panel(ct, "panel_settings", false);
		GameObject panel_information = Build.Panel(ct, "panel_information", false);
		GameObject panel_exit = Build.Panel(ct, "panel_exit", false);

		GameObject sgo = Build.Rect(ct, "SideMenu");
		SideMenu side = sgo.AddComponent<SideMenu>();
		side.btn_new_game = Build.Toggle(sgo.transform, "btn_new_game", "NEW GAME", true);
		side.btn_multi_game = Build.Toggle(sgo.transform, "btn_multi_game", "MULTIPLAYER");
		side.btn_settings = Build.Toggle(sgo.transform, "btn_settings", "SETTINGS");
		side.btn_information = Build.Toggle(sgo.transform, "btn_information", "STATISTICS");
		side.btn_exit = Build.Toggle(sgo.transform, "btn_exit", "EXIT");
		// The five tab toggles are handed to Build.Group together; HELP is a plain button left
		// outside that group.
		Build.Group(side.btn_new_game, side.btn_multi_game, side.btn_settings, side.btn_information, side.btn_exit);
		Build.Button(sgo.transform, "btn_help", "HELP", side.OpenHelp);
		side.panel_airport = panel_airport;
		side.panel_multiairport = panel_multiairport;
		side.panel_settings = panel_settings;
		side.panel_information = panel_information;
		side.panel_exit = panel_exit;

		// Both builders get the same loading overlay and background array, and each also makes its
		// own airport list and its own error window.
		Airport(panel_airport, loading, loadingbgs);
		Multiairport(panel_multiairport, loading, loadingbgs);
		Build.NetworkObject("NetworkMenu", 1).AddComponent<NetworkMenu>();
		Build.NetworkObject("NetworkConnectionMgr", 2).AddComponent<NetworkConnectionMgr>();
		SettingsPanel(panel_settings);
		Statistics(panel_information);

		// Menu_Exit is given the side menu's own NEW GAME toggle, the same instance rather than
		// another one.
		Menu_Exit exit = panel_exit.AddComponent<Menu_Exit>();
		exit.btn_newgame = side.btn_new_game;
		Build.Text(panel_exit.transform, "txt_question", "Do you really want to exit?");
		Build.Button(panel_exit.transform, "btn_yes", "YES", exit.Exit);
		Build.Button(panel_exit.transform, "btn_no", "NO", exit.No);

		GameObject mgo = Build.Rect(ct, "MenuMusic");
		mgo.AddComponent<AudioSource>().clip = Build.Clip("menu_music");
		MenuMusicController music = mgo.AddComponent<MenuMusicController>();
		music.tgl_mus = Build.Toggle(mgo.transform, "tgl_music", "MUSIC", true);

		GameObject pgo = Build.Rect(ct, "Logo");
		MenuPromode promode = pgo.AddComponent<MenuPromode>();
		promode.blur = Build.Mat("blur");
		promode.spriteblur = Build.Mat("spriteblur");
		promode.logo_normal = Build.Image(pgo.transform, "logo_normal");
		promode.logo_pro = Build.Image(pgo.transform, "logo_pro");
		ProSwitcher pro = pgo.AddComponent<ProSwitcher>();
		pro.proobjects = new GameObject[] { Build.Text(pgo.transform, "txt_pro", "PRO").gameObject };
		pro.noproobjects = new GameObject[] { Build.Text(pgo.transform, "txt_normal", "").gameObject };
		pro.destory = true;

		// The last step, run after every component field above has been assigned.
		Build.Wake();
	}

	/// <summary>
	/// The block of an airport in the list, named after its code, with its runway toggles
	/// tagged "runway" (their saved key is "TIST_28").
	/// </summary>
	static void AirportItem(Transform list)
	{
		GameObject item = Build.Rect(list, "TIST");
		item.AddComponent<Menu_AirportItem>().SHORTNAME = TIST;
		Build.Image(item.transform, "img");
		Transform rws = Build.Rect(item.transform, "runways").transform;
		Build.Toggle(rws, "10", "10").gameObject.tag = "runway";
		Build.Toggle(rws, "28", "28").gameObject.tag = "runway";
	}

	/// <summary>
	/// Each call makes a separate window whose OK button runs the given close action. The window is
	/// returned so the calling builder can store it in its own ErrorWindow field.
	/// </summary>
	static GameObject ErrorWindow(Transform parent, UnityEngine.Events.UnityAction close)
	{
		GameObject err = Build.Panel(parent, "ErrorWindow", false);
		Build.Text(err.transform, "txt_error", "Please select at least one runway!");
		Build.Button(err.transform, "btn_close", "OK", close);
		return err;
	}

	static void Airport(GameObject panel, Loading loading, Sprite[] loadingbgs)
	{
		Transform p = panel.transform;
		AirportItem(Build.Rect(p, "Airports").transform);

		Menu_Airport ma = panel.AddComponent<Menu_Airport>();
		panel.AddComponent<BmtMicro>();
		ma.dd_airport = Build.Dropdown(p, "dd_airport");
		// The list's item label, copied for each entry when the list opens, colours the offers.
		Transform item = Build.Rect(ma.dd_airport.transform.Find("Template"), "Item").transform;
		Build.Text(item, "Item Label").gameObject.AddComponent<Menu_ItemColorizer>().mia = ma;
		ma.dd_forecast = Build.Dropdown(p, "dd_forecast");
		ma.dd_time = Build.Dropdown(p, "dd_time");
		ma.tgl_tutorial = Build.Toggle(p, "tgl_tutorial", "TUTORIAL");
		// Traffic runs from 0 to 100, while the volume sliders in SettingsPanel run from 0 to 1.
		ma.sld_traffic = Build.Slider(p, "sld_traffic", 0, 100, true);
		ma.txt_traffic = Build.Text(p, "txt_traffic");
		ma.loading = loading;
		ma.loadingbgs = loadingbgs;
		Build.Button(p, "btn_play", "PLAY", ma.PlayGame);
		ma.ErrorWindow = ErrorWindow(p, ma.CloseError);
	}

	static void Multiairport(GameObject panel, Loading loading, Sprite[] loadingbgs)
	{
		Transform p = panel.transform;
		AirportItem(Build.Rect(p, "Airports").transform);

		Menu_Multiairport mm = panel.AddComponent<Menu_Multiairport>();
		mm.dd_airport = Build.Dropdown(p, "dd_airport");
		mm.dd_forecast = Build.Dropdown(p, "dd_forecast");
		mm.dd_time = Build.Dropdown(p, "dd_time");
		mm.dd_controller = Build.Dropdown(p, "dd_controller", "Tower", "Ground");
		mm.sld_traffic = Build.Slider(p, "sld_traffic", 0, 100, true);
		mm.txt_traffic = Build.Text(p, "txt_traffic");
		mm.txt_netstatus = Build.Text(p, "txt_netstatus");
		mm.loading = loading;
		mm.loadingbgs = loadingbgs;
		Build.Button(p, "btn_play", "PLAY", mm.PlayGame);
		mm.ErrorWindow = ErrorWindow(p, mm.CloseError);

		// The setup panel, built without the false flag, holds the name and IP fields with HOST
		// and JOIN; the rest of this panel mirrors the single-player one.
		GameObject setup = Build.Panel(p, "panel_setup");
		mm.if_name = Build.Input(setup.transform, "if_name");
		mm.if_ipnumber = Build.Input(setup.transform, "if_ipnumber");
		Build.Button(setup.transform, "btn_host", "HOST", mm.StartServer);
		Build.Button(setup.transform, "btn_join", "JOIN", mm.StartClient);
		mm.panel_setup = setup;
	}

	static void SettingsPanel(GameObject panel)
	{
		Transform p = panel.transform;
		Menu_Settings ms = panel.AddComponent<Menu_Settings>();

		// panel_full is built without the false flag and panel_gfx with it; GRAPHICS calls
		// SetGFXPanel and BACK calls SetFullPanel to switch between the two.
		GameObject full = Build.Panel(p, "panel_full");
		Transform f = full.transform;
		ms.panel_full = full;
		ms.dd_resolutions = new Dropdown[] { Build.Dropdown(f, "dd_resolution") };
		ms.dd_quality = Build.Dropdown(f, "dd_quality");
		ms.chk_fullscreen = Build.Toggle(f, "chk_fullscreen", "FULLSCREEN");
		ms.chk_multimonitor = Build.Toggle(f, "chk_multimonitor", "MULTI MONITOR");
		ms.sld_master = Build.Slider(f, "sld_master", 0, 1, false);
		ms.sld_speech = Build.Slider(f, "sld_speech", 0, 1, false);
		ms.sld_sfx = Build.Slider(f, "sld_sfx", 0, 1, false);
		ms.sld_env = Build.Slider(f, "sld_env", 0, 1, false);
		ms.dd_speech_gender = Build.Dropdown(f, "dd_speech_gender");
		ms.dd_speech_tone = Build.Dropdown(f, "dd_speech_tone");
		ms.dd_speech_speed = Build.Dropdown(f, "dd_speech_speed");
		ms.note = Build.Text(f, "note", "Voices depend on the speech voices installed.").gameObject;
		Build.Button(f, "btn_test", "TEST", ms.PlayTest);
		Build.Button(f, "btn_gfx", "GRAPHICS", ms.SetGFXPanel);

		GameObject gfx = Build.Panel(p, "panel_gfx", false);
		Transform g = gfx.transform;
		ms.panel_gfx = gfx;
		ms.dd_gfx_quality = Build.Dropdown(g, "dd_gfx_quality");
		ms.dd_gfx_tex = Build.Dropdown(g, "dd_gfx_tex");
		ms.dd_gfx_shadow = Build.Dropdown(g, "dd_gfx_shadow");
		ms.dd_gfx_antialias = Build.Dropdown(g, "dd_gfx_antialias");
		ms.dd_gfx_bloom = Build.Dropdown(g, "dd_gfx_bloom");
		ms.chk_chrome = Build.Toggle(g, "chk_chrome", "CHROMATIC ABERRATION");
		ms.chk_sunshaft = Build.Toggle(g, "chk_sunshaft", "SUN SHAFTS");
		ms.chk_dof = Build.Toggle(g, "chk_dof", "DEPTH OF FIELD");
		ms.chk_reflection = Build.Toggle(g, "chk_reflection", "REFLECTIONS");
		ms.chk_ssao = Build.Toggle(g, "chk_ssao", "AMBIENT OCCLUSION");
		Build.Button(g, "btn_back", "BACK", ms.SetFullPanel);

		// APPLY is a child of the settings panel itself, not of either subpanel, so it is not part
		// of the pair that GRAPHICS and BACK switch.
		Build.Button(p, "btn_apply", "APPLY", ms.Apply);
	}

	/// <summary>
	/// The figures beside their labels, and the achievement icons, which show their titles while
	/// the pointer is over them.
	/// </summary>
	static void Statistics(GameObject panel)
	{
		Transform p = panel.transform;
		Menu_Stat st = panel.AddComponent<Menu_Stat>();
		// The label block is eight lines including two blank ones, so the figures written into
		// rightside must keep the same line positions to sit beside their labels.
		Build.Text(p, "leftside", STAT_LABELS);
		st.rightside = Build.Text(p, "rightside");
		Transform icons = Build.Rect(p, "iconlist").transform;
		for (int i = 0; i < 9; i++)
		{
			// A fresh copy for each pass. A C# for loop shares one i across all iterations, so a
			// lambda capturing i would see 9 on every icon; with idx, hovering ach_3 calls
			// OnPointerEnterAch(3).
			int idx = i;
			EventTrigger trigger = Build.Image(icons, "ach_" + i).gameObject.AddComponent<EventTrigger>();
			Build.Trigger(trigger, EventTriggerType.PointerEnter, () => st.OnPointerEnterAch(idx));
			Build.Trigger(trigger, EventTriggerType.PointerExit, st.OnPointerExitAch);
		}
		st.iconlist = icons;
		st.txt_achname = Build.Text(Build.Panel(p, "tooltip").transform, "txt_achname");
		Build.Button(p, "btn_reset", "RESET ALL", st.ResetAllStats);
	}
}
