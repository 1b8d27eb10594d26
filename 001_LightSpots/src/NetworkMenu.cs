using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

[NetworkSettings(channel = 2, sendInterval = .5f)]
public class NetworkMenu : NetworkBehaviour
{
    Menu_Multiairport menu;
    [SyncVar(hook = "OnChangeLevel")]
    public string level_code;
    [SyncVar]
    public float traffic_dens;
    [SyncVar]
    public int forecast;
    [SyncVar]
    public int time;
    [SyncVar]
    public int controller;
    [SyncVar]
    public int randomseed;
    [SyncVar]
    public string runways;


    public static NetworkMenu instance;
    float refreshtimer;


    public override void OnStartClient()
    {
        base.OnStartClient();
        Debug.LogWarning("OnStartClient!");
    }
    public override void OnStartServer()
    {
        base.OnStartServer();
        Debug.LogWarning("OnStartServer!");
    }

    void OnChangeLevel(string lc)
    {
        menu = Menu_Multiairport.instance;
        for (int p = 0; p < menu.dd_airport.options.Count; p++)
        {
            if (menu.dd_airport.options[p].text.Equals(lc))
            {
                menu.dd_airport.value = p;
                return;
            }
        }
        menu.dd_airport.value = -1;
    }

    private void OnEnable()
    {
        instance = this;
        randomseed = (int)System.DateTime.Now.Ticks;
    }

    void Update()
    {
        refreshtimer -= Time.unscaledDeltaTime;
        if (refreshtimer > 0) return;
        refreshtimer = .1f;

        menu = Menu_Multiairport.instance;
        if(menu != null)
        {
            if (NetworkServer.active)//server update
            {
                level_code = menu.dd_airport.options[menu.dd_airport.value].text;
                time = menu.dd_time.value;
                forecast = menu.dd_forecast.value;
                controller = menu.dd_controller.value;
                traffic_dens = menu.sld_traffic.value;
                Random.InitState(randomseed);
                //runways setup update
                string s = string.Empty;
                if (Menu_Multiairport.instance != null)
                {
                    for (int r = 0; r < Menu_Multiairport.instance.runways.Count; r++)
                    {
                        Toggle t = Menu_Multiairport.instance.runways[r].GetComponent<Toggle>();
                        if (t.isOn) s += t.transform.parent.parent.name + t.name + "#";
                    }
                }
                if (!s.Equals(this.runways)) runways = s;
            }
            if (NetworkClient.active)//clients update
            {
                menu.dd_time.value = time;
                Random.InitState(randomseed);
                menu.sld_traffic.value = traffic_dens;
                menu.dd_forecast.value = forecast;
                menu.dd_controller.value = 1-controller;
                char[] separator = { '#' };
                string[] split = runways.Split(separator, System.StringSplitOptions.RemoveEmptyEntries);
                //runways setup update
                if (Menu_Multiairport.instance != null)
                {
                    for (int r = 0; r < Menu_Multiairport.instance.runways.Count; r++)
                    {
                        Toggle t = Menu_Multiairport.instance.runways[r].GetComponent<Toggle>();
                        bool on = false;
                        for(int k = 0; k < split.Length; k++)
                        {
                            if(split[k].Equals(t.transform.parent.parent.name + t.name)) on = true;
                        }
                        if(on != t.isOn) t.isOn = on;
                    }
                }
            }
        }
    }
}
