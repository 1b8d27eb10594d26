// Stand-in for Steamworks.NET's SteamManager component: starts the stand-in Steam client, keeps its object across scenes and runs the callbacks each frame.
using UnityEngine;
using Steamworks;

/// <summary>
/// Sits on the boot object beside TowerSteamManager. Steam is up while this component is enabled;
/// TowerSteamManager disables it when NOSTEAM is set.
/// </summary>
public class SteamManager : MonoBehaviour
{
    public static bool Initialized { get; private set; }

    void Awake()
    {
        // The boot object goes on to scene 1 and stays for the whole run.
        DontDestroyOnLoad(gameObject);
    }

    void OnEnable()
    {
        Initialized = SteamAPI.Init();
    }

    void OnDisable()
    {
        if (Initialized)
        {
            SteamAPI.Shutdown();
            Initialized = false;
        }
    }

    void Update()
    {
        SteamAPI.RunCallbacks();
    }
}
