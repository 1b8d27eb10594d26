/*
 * Holds game settings in a persistent singleton, loads them from PlayerPrefs, applies screen and
 * graphics choices, and saves changes. Awake keeps the first instance alive across scene loads and
 * destroys later copies; Start then builds the setup from prefs. Saving screen prefs reloads scene
 * 1, where Update rebuilds the setup once and, on a later frame, loads scene 2. Quality level 3
 * means custom graphics toggles read from and written to prefs; levels 0 to 2 use fixed presets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Settings : MonoBehaviour {
    public static bool TIMELOCK = false;

    public class Monitor
    {
        public int width;
        public int height;
    };
    public static Settings instance;

    public enum FORECAST { CLEAR = 0, FOGGY, STORMY, RANDOM };
    public static bool PRO_VERSION = true;

    public static string HELP_URL = String.Empty;

    public Monitor monitor;

    public int traffic=100;

    //Screen setup
    public int quality;
    public bool fullscreen;
    public bool vsync;

    //Sound setup
    public float vol_master;
    public float vol_speech;
    public float vol_sfx;
    public float vol_env;
    public int spc_gender;
    public int spc_tone;
    public int spc_speed;
    /// <summary>
    /// Case-sensitive linear search of the selected runways.
    /// </summary>
    public bool isAppRunway(string rwy)
    {
        for (int i=0;i<runways.Count;i++)
        {
            if (rwy.Equals(runways[i]))
                return true;
        }
        return false;
    }

    //Map Setup
    public List<string> runways;
    public int time;
    public int forecast;

    //Lang Setup
    public string icao;
    public bool tutorial;

    public Airplane.OWNER controller;

    //Exit to menu with screen refresh
    private bool needrefresh;
    public bool  extension;

    //Graphics Setup
    public int dd_gfx_tex, dd_gfx_shadow, dd_gfx_antialias, dd_gfx_bloom;
    public bool chk_chrome, chk_sunshaft, chk_dof, chk_reflection, chk_ssao;

    /// <summary>
    /// NeedRunwaySetup sets it to 2 and every LateUpdate subtracts 1. Set during an Update, it
    /// stays above zero until the LateUpdate of the next frame, then keeps going negative.
    /// </summary>
    public int needrunwaysetup = 0;

    public void NeedRunwaySetup()
    {
        needrunwaysetup = 2;
    }

    /// <summary>
    /// Applies the Unity quality level and, for levels 0 to 2, a fixed set of toggles. Level 3
    /// keeps whatever toggles are already loaded.
    /// </summary>
    public void GfxSetupByQuality(int quality)
    {
        QualitySettings.SetQualityLevel(quality);
        switch (quality)
        {
            case 0:
                {
                    chk_chrome = false;
                    chk_sunshaft = false;
                    chk_dof = false;
                    chk_reflection = false;
                    chk_ssao = false;
                    dd_gfx_antialias = 0;
                    dd_gfx_bloom = 0;
                    dd_gfx_tex = 1;
                    dd_gfx_shadow = 1;
                }
                break;
            case 1:
                {
                    chk_chrome = false;
                    chk_sunshaft = true;
                    chk_dof = false;
                    chk_reflection = false;
                    chk_ssao = true;
                    dd_gfx_antialias = 1;
                    dd_gfx_bloom = 1;
                    dd_gfx_tex = 1;
                    dd_gfx_shadow = 2;
                }
                break;
            case 2:
                {
                    chk_chrome = true;
                    chk_sunshaft = true;
                    chk_dof = true;
                    chk_reflection = true;
                    chk_ssao = true;
                    dd_gfx_antialias = 3;
                    dd_gfx_bloom = 1;
                    dd_gfx_tex = 2;
                    dd_gfx_shadow = 3;
                }
                break;
            case 3://do nothing custom
                break;
        }
    }

	/// <summary>
	/// The help URL, the controller and the random seed are set before the duplicate check, so a
	/// duplicate instance still performs them.
	/// </summary>
	void Awake()
	{
        controller = Airplane.OWNER.OWNER_BOTH;
        if (PRO_VERSION)
            HELP_URL = "http://www.docs.example/tower-promanual";
        else
            HELP_URL = "http://www.docs.example/tower-manual";

		// The long tick count is cast to int, so only its low 32 bits seed the generator.
		UnityEngine.Random.InitState((int)DateTime.Now.Ticks);

        // Only the first instance survives; later copies destroy their GameObject.
        if (Settings.instance != null)
        {
            UnityEngine.Object.DestroyObject(gameObject);
            return;
        }
        Settings.instance = this;
        UnityEngine.Object.DontDestroyOnLoad (gameObject);

		monitor = new Monitor ();
        Debug.Log ("readed prefs: fullscreen=" + fullscreen + " vsync=" + vsync);
		Debug.Log ("Monitors found: " + Display.displays.Length);
	}

	void Start()
	{
        BuildSetupFromPrefs();

    }

	/// <summary>
	/// Reads the custom graphics toggles whatever the quality level. Monitor size falls back to the
	/// display's rendering size when no size was stored for that index.
	/// </summary>
	void LoadMonitor(int idx){
		Monitor mon = new Monitor ();

        chk_chrome = PlayerPrefs.GetInt("chk_chrome", 1) > 0;
        chk_sunshaft = PlayerPrefs.GetInt("chk_sunshaft", 1) > 0;
        chk_dof = PlayerPrefs.GetInt("chk_dof", 1) > 0;
        chk_reflection = PlayerPrefs.GetInt("chk_reflection", 1) > 0;
        chk_ssao = PlayerPrefs.GetInt("chk_ssao", 1) > 0;

        dd_gfx_antialias = PlayerPrefs.GetInt("dd_gfx_antialias", 3);
        dd_gfx_bloom = PlayerPrefs.GetInt("dd_gfx_bloom", 2);
        dd_gfx_tex = PlayerPrefs.GetInt("dd_gfx_tex", 2);
        dd_gfx_shadow = PlayerPrefs.GetInt("dd_gfx_shadow", 2);

        mon.width = PlayerPrefs.GetInt("monitor_" + idx + "_w", Display.displays[idx].renderingWidth);
        mon.height = PlayerPrefs.GetInt("monitor_" + idx + "_h", Display.displays[idx].renderingHeight);
		Debug.Log ("Load monitor settings: " + mon.width + 'x' + mon.height);  
		monitor = mon;
	}

	/// <summary>
	/// In windowed mode a height within 120 pixels of the desktop is reduced by 120. For example,
	/// 1000 on a 1080 desktop becomes 880.
	/// </summary>
	public void SetupMonitor(Monitor m, int w, int h){
		Screen.SetResolution(w, h, fullscreen);
		if (!fullscreen) {
			Debug.Log ("height: " + h + "  resolution: " + Screen.currentResolution.height);
			if (h+120 >= Screen.currentResolution.height) {
				h -= 120;
				Screen.SetResolution(w, h, false);
			}
		}
	}

	/// <summary>
	/// Stores the size only; it is used the next time LoadMonitor runs.
	/// </summary>
	public void ApplyMonitor ( int idx, int w, int h)
	{
		PlayerPrefs.SetInt ("monitor_" + idx + "_w", w);
		PlayerPrefs.SetInt ("monitor_" + idx + "_h", h);

		PlayerPrefs.Save ();
	}
	public void SetupMonitor(Monitor m)
	{
		SetupMonitor (m, m.width, m.height);
	}

    public void BuildSetupFromPrefs()
    {
        // Quality is saved by name. An empty or unknown name keeps the current level.
        string savedq =	PlayerPrefs.GetString("quality", String.Empty);
        quality = QualitySettings.GetQualityLevel();
        for (int i=0;i<QualitySettings.names.Length;i++)
        {
            if (savedq == QualitySettings.names[i].ToString())
                quality = i;
        }
        vsync = PlayerPrefs.GetInt("vsync", 0) > 0;
        fullscreen = PlayerPrefs.GetInt("fullscreen", 0) >0;

        // This also runs LoadMonitor, which loads the custom toggles. The branch below replaces
        // them with a preset unless quality is 3.
        ApplySettingsScreen();


        vol_master = PlayerPrefs.GetFloat("vol_master", 1);
        vol_speech = PlayerPrefs.GetFloat("vol_speech", 1);
        vol_sfx = PlayerPrefs.GetFloat("vol_sfx", 1);
        vol_env = PlayerPrefs.GetFloat("vol_env", 1);
        spc_gender = PlayerPrefs.GetInt("speech_gender", 0);
        spc_tone = PlayerPrefs.GetInt("speech_tone", 2);
        spc_speed = PlayerPrefs.GetInt("speech_speed", 2);

       
        if (quality == 3)
        {
            chk_chrome = PlayerPrefs.GetInt("chk_chrome", 1) > 0;
            chk_sunshaft = PlayerPrefs.GetInt("chk_sunshaft", 1) > 0;
            chk_dof = PlayerPrefs.GetInt("chk_dof", 1) > 0;
            chk_reflection = PlayerPrefs.GetInt("chk_reflection", 1) > 0;
            chk_ssao = PlayerPrefs.GetInt("chk_ssao", 1) > 0;

            dd_gfx_antialias = PlayerPrefs.GetInt("dd_gfx_antialias", 3);
            dd_gfx_bloom = PlayerPrefs.GetInt("dd_gfx_bloom", 2);
            dd_gfx_tex = PlayerPrefs.GetInt("dd_gfx_tex", 2);
            dd_gfx_shadow = PlayerPrefs.GetInt("dd_gfx_shadow", 2);
        }
        else
        {
            GfxSetupByQuality(quality);
        }
    }

    /// <summary>
    /// Custom graphics toggles are saved here too, but only at quality 3.
    /// </summary>
    public void ApplySoundPrefs(float master, float speech, float sfx, float env, int s_gen, int s_tone, int s_speed)
    {
        vol_master = master;
        vol_speech = speech;
        vol_sfx = sfx;
        vol_env = env;
        spc_gender = s_gen;
        spc_tone = s_tone;
        spc_speed = s_speed;

        PlayerPrefs.SetFloat("vol_master", vol_master);
        PlayerPrefs.SetFloat("vol_speech", vol_speech);
        PlayerPrefs.SetFloat("vol_sfx", vol_sfx);
        PlayerPrefs.SetFloat("vol_env", vol_env);
        PlayerPrefs.SetInt("speech_gender", spc_gender);
        PlayerPrefs.SetInt("speech_tone", spc_tone);
        PlayerPrefs.SetInt("speech_speed", spc_speed);


        if (quality == 3 )
        {
            PlayerPrefs.SetInt("chk_chrome", chk_chrome ? 1 : 0);
            PlayerPrefs.SetInt("chk_sunshaft", chk_sunshaft ? 1 : 0);
            PlayerPrefs.SetInt("chk_dof", chk_dof ? 1 : 0);
            PlayerPrefs.SetInt("chk_reflection", chk_reflection ? 1 : 0);
            PlayerPrefs.SetInt("chk_ssao", chk_ssao ? 1 : 0);

            PlayerPrefs.SetInt("dd_gfx_antialias", dd_gfx_antialias);
            PlayerPrefs.SetInt("dd_gfx_bloom", dd_gfx_bloom);
            PlayerPrefs.SetInt("dd_gfx_tex", dd_gfx_tex);
            PlayerPrefs.SetInt("dd_gfx_shadow", dd_gfx_shadow);
        }
        PlayerPrefs.Save();
    }

    public void ApplySettingsScreen()
    {
        LoadMonitor(0);
        SetupMonitor(monitor);

        QualitySettings.SetQualityLevel(quality);
 

 

        QualitySettings.vSyncCount = vsync ? 1 : 0;


    }

    /// <summary>
    /// Sets needrefresh and loads scene 1, where Update rebuilds the setup from the saved prefs.
    /// </summary>
    public void SaveScreenPrefs(bool vsy, int qua, bool fullscr, bool multimonitor)
    {
        vsync = vsy; fullscreen = fullscr;quality = qua;
        needrefresh = true;


        PlayerPrefs.SetInt("vsync", vsync ? 1 : 0);
        PlayerPrefs.SetString("quality", QualitySettings.names[qua]);
        PlayerPrefs.SetInt("fullscreen", fullscr ? 1 : 0);

		PlayerPrefs.SetInt("multimonitor", multimonitor? 1 : 0);
        PlayerPrefs.Save();

        SceneManager.LoadScene(1);
    }

    /// <summary>
    /// Runway list and airport code are kept in memory only. The list is stored by reference, not
    /// copied.
    /// </summary>
    public void ApplyMapSetup(string code, List<string> rws, int hour, int weather, int percent)
    {
        icao = code;
        runways = rws;
        time = hour;

        PlayerPrefs.SetInt("map_time", time);
        forecast = weather;
        PlayerPrefs.SetInt("map_forecast", forecast);

        traffic = percent;
        PlayerPrefs.SetInt("map_traffic", traffic);
        PlayerPrefs.Save();
    }

    void Update()
    {
        if (SceneManager.GetActiveScene().buildIndex == 1)
        {
            if (needrefresh)
            {
                Screen.fullScreen = true;
                BuildSetupFromPrefs();
                BuildSetupFromPrefs();
                needrefresh = false;
 
                //I don't know why.. but it needs another double call for fullscreen action..
                Screen.fullScreen = true;
            }
            else
            {
                // Without a pending refresh, scene 1 only restores windowed mode if needed and
                // moves on to scene 2.
                if (!fullscreen)
                {
                    Screen.fullScreen = false;
                }
                SceneManager.LoadScene(2);
            }
        }
    }

    void LateUpdate()
    {
        needrunwaysetup--;
    }
}
