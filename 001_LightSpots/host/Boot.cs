using UnityEngine;

/// <summary>
/// Scene 0 boots the objects that live for the whole run and moves on to scene 1, which applies
/// the screen settings and moves on to the menu.
/// </summary>
static class Boot
{
	// NetworkMgr's inspector port (the program's -port).
	public static int networkPort = 7777;

	/// <summary>
	/// Scene 0: the Steam object (TowerSteamManager loads scene 1 on its first Update; SteamManager
	/// keeps the object) and the singletons later scenes expect, each keeping itself.
	/// </summary>
	public static void Scene0()
	{
		GameObject steam = Build.Root("Steam");
		steam.AddComponent<SteamManager>();
		steam.AddComponent<SteamStatsAndAchievements>();
		steam.AddComponent<TowerSteamManager>();

		Build.Root("Settings").AddComponent<Settings>();
		Build.Root("AssetsManager").AddComponent<AssetsManager>();
		Build.Root("NetworkMgr").AddComponent<NetworkMgr>().networkPort = networkPort;
		// The mm windows' server: listens on loopback 22225 from here on and answers #WAIT outside a level.
		Build.Root("MMServer").AddComponent<MMServer>();

		Build.Wake();
	}

	/// <summary>
	/// Scene 1: Settings (kept from scene 0) acts here; this scene only frees what the last one
	/// left.
	/// </summary>
	public static void Scene1()
	{
		Build.Root("ScreenSetup").AddComponent<ScreenSetupScene>();

		Build.Wake();
	}
}
