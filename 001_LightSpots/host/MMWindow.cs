using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The mm window (build/mmwindow/mmwindow.exe -adirs|-dbrite|-strip): the scene of the second
/// program the radars and the strip board start. MMBase, MMClient, MMTester's labels and
/// MMWindowsizer on one object (MMBase first: MMWindowsizer reads MMBase.instance in its Awake);
/// Settings, which MMBase fills with the game's controller and runways; under the GUI camera the
/// ADIRS, DBRITE and STRIP windows as the level builds them, full size and asleep until MMBase
/// wakes the one of its kind; the plane copy MMBase makes for each plane of the game.
/// </summary>
public static class MMWindow
{
	/// <summary>
	/// The program is an mm window when it is given -adirs, -dbrite or -strip.
	/// </summary>
	public static bool Wanted(string[] args)
	{
		return Array.IndexOf(args, "-adirs") >= 0 || Array.IndexOf(args, "-dbrite") >= 0 || Array.IndexOf(args, "-strip") >= 0;
	}

	/// <summary>
	/// After Program.Setup: this program's data folder is mmwindow_Data beside it (nothing is read
	/// from it), and its preferences are its own, so that on quitting it does not write its copy
	/// over the game's.
	/// </summary>
	public static void Setup()
	{
		string exe = typeof(Program).Assembly.Location;
		Application.dataPath = Path.Combine(Path.GetDirectoryName(exe), Path.GetFileNameWithoutExtension(exe) + "_Data");
		Application.persistentDataPath = Path.Combine(Application.persistentDataPath, "mmwindow");
	}

	public static void Scene()
	{
		Build.Root("Settings").AddComponent<Settings>();
		Build.Root("EventSystem").AddComponent<EventSystem>();

		GameObject mgo = Build.Root("MMBase");
		MMBase mm = mgo.AddComponent<MMBase>();
		mgo.AddComponent<MMClient>();
		mgo.AddComponent<MMWindowsizer>();
		// MMTester's labels (connection state, last reply), kept at one pixel size at any screen
		// height by MMCamresizer (on the windows' camera it would scale them out of the reach of
		// Control's pick ray).
		MMTester tester = mgo.AddComponent<MMTester>();
		GameObject labels = Build.Child(mgo.transform, "labels");
		labels.AddComponent<Canvas>();
		labels.AddComponent<MMCamresizer>();
		tester.txt_serverstate = Build.Text(labels.transform, "txt_serverstate");
		tester.txt_clientstate = Build.Text(labels.transform, "txt_clientstate");
		tester.txt_clienttext = Build.Text(labels.transform, "txt_clienttext");

		// The windows' camera, as in the level.
		Transform gui = Level.GuiCamera(-100000);

		Adirs adirs = Level.AdirsWindow(gui);
		adirs.GetComponent<window>().autofullsize = true;
		Dbrite dbrite = Level.DbriteWindow(gui);
		dbrite.GetComponent<window>().autofullsize = true;
		Strip strip = Level.StripWindow(gui);
		strip.GetComponent<CanvasWindow>().autofullsize = true;
		mm.adirs = Asleep(adirs.gameObject);
		mm.dbrite = Asleep(dbrite.gameObject);
		mm.strip = Asleep(strip.gameObject);
		mm.detector = adirs.detector;
		mm.timetablewin = strip.GetComponent<TimetableWin>();

		// A plane of the game as the windows need it: a name and an Airplane holding what the
		// replies carry (no model; with no Game its own updates do nothing).
		GameObject plane = Build.Prefab("prefab_mmplane");
		plane.AddComponent<Airplane>();
		mm.prefab_mmplane = plane;

		Build.Wake();
	}

	static GameObject Asleep(GameObject go)
	{
		go.SetActive(false);
		return go;
	}
}
