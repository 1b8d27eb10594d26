/*
 * Shares the multiplayer lobby setup from the host to the clients. Every 0.1 s the server reads
 * the airport, time, forecast, controller and traffic density from the Menu_Multiairport controls,
 * plus which runway toggles are on. It stores these in synchronized fields, and clients write the
 * fields back into the same controls. Changes go out on channel 2 at most every 0.5 s with one
 * dirty bit per field. A changed level_code runs through OnChangeLevel, which selects the matching
 * airport entry.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

[NetworkSettings(channel = 2, sendInterval = .5f)]
public class NetworkMenu : NetworkBehaviour
{
    Menu_Multiairport menu;
    /// <summary>
    /// OnChangeLevel runs only from the update path of OnDeserialize. The initial state assigns the
    /// field directly.
    /// </summary>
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
    /// <summary>
    /// Both sides seed Unity's Random with this value on every refresh.
    /// </summary>
    [SyncVar]
    public int randomseed;
    /// <summary>
    /// Each key is the toggle's grandparent name followed by its own name and a '#'.
    /// </summary>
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

    /// <summary>
    /// Finds the dropdown option whose text equals lc and selects it. If no option matches, it sets
    /// the value to -1.
    /// </summary>
    void OnChangeLevel(string lc)
    {
        level_code = lc;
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
        // DateTime.Ticks is a long, so the cast keeps only the low 32 bits and the result can be
        // negative. On a client, the server's value replaces it when the state arrives.
        Networkrandomseed = (int)System.DateTime.Now.Ticks;
    }

    /// <summary>
    /// The timer is decremented before the check on every frame, so the body runs once the timer
    /// drops to 0 or below, about every 0.1 s. Nothing is done while no menu instance exists.
    /// </summary>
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
                Networklevel_code = menu.dd_airport.options[menu.dd_airport.value].text;
                Networktime = menu.dd_time.value;
                Networkforecast = menu.dd_forecast.value;
                Networkcontroller = menu.dd_controller.value;
                Networktraffic_dens = menu.sld_traffic.value;
                // Reseeding with the same seed on every refresh, on both sides, restarts Unity's
                // Random sequence from the same point each time.
                Random.InitState(randomseed);
                //runways setup update
                string s = string.Empty;
                if (Menu_Multiairport.instance != null)
                {
                    for (int r = 0; r < Menu_Multiairport.instance.runways.Count; r++)
                    {
                        Toggle t = Menu_Multiairport.instance.runways[r].GetComponent<Toggle>();
                        // A toggle "A" whose grandparent is "X" gives the key "XA#".
                        if (t.isOn) s += t.transform.parent.parent.name + t.name + "#";
                    }
                }
                if (!s.Equals(this.runways)) Networkrunways = s;
            }
            if (NetworkClient.active)//clients update
            {
                menu.dd_time.value = time;
                Random.InitState(randomseed);
                menu.sld_traffic.value = traffic_dens;
                menu.dd_forecast.value = forecast;
                // Inverts the server's controller value: 0 becomes 1 and 1 becomes 0.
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
                            // A toggle is on if any received key equals its grandparent name plus
                            // its own name. isOn is written only when the toggle's state must
                            // change.
                            if(split[k].Equals(t.transform.parent.parent.name + t.name)) on = true;
                        }
                        if(on != t.isOn) t.isOn = on;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Bits 1 to 64 pair each field with its test in OnSerialize and OnDeserialize.
    /// </summary>
    public string Networklevel_code
    {
        get { return level_code; }
        set { SetSyncVar(value, ref level_code, 1u); }
    }
    public float Networktraffic_dens
    {
        get { return traffic_dens; }
        set { SetSyncVar(value, ref traffic_dens, 2u); }
    }
    public int Networkforecast
    {
        get { return forecast; }
        set { SetSyncVar(value, ref forecast, 4u); }
    }
    public int Networktime
    {
        get { return time; }
        set { SetSyncVar(value, ref time, 8u); }
    }
    public int Networkcontroller
    {
        get { return controller; }
        set { SetSyncVar(value, ref controller, 16u); }
    }
    public int Networkrandomseed
    {
        get { return randomseed; }
        set { SetSyncVar(value, ref randomseed, 32u); }
    }
    public string Networkrunways
    {
        get { return runways; }
        set { SetSyncVar(value, ref runways, 64u); }
    }
    public override int GetNetworkChannel()
    {
        return 2;
    }
    public override float GetNetworkSendInterval()
    {
        return 0.5f;
    }
    /// <summary>
    /// Same scheme as the game manager. For example, if only time and runways changed, the mask is
    /// 72, followed by time and then runways.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        if (forceAll)
        {
            writer.Write(level_code);
            writer.Write(traffic_dens);
            writer.WritePackedUInt32((uint)forecast);
            writer.WritePackedUInt32((uint)time);
            writer.WritePackedUInt32((uint)controller);
            writer.WritePackedUInt32((uint)randomseed);
            writer.Write(runways);
            return true;
        }
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        if ((base.syncVarDirtyBits & 1u) != 0u) writer.Write(level_code);
        if ((base.syncVarDirtyBits & 2u) != 0u) writer.Write(traffic_dens);
        if ((base.syncVarDirtyBits & 4u) != 0u) writer.WritePackedUInt32((uint)forecast);
        if ((base.syncVarDirtyBits & 8u) != 0u) writer.WritePackedUInt32((uint)time);
        if ((base.syncVarDirtyBits & 16u) != 0u) writer.WritePackedUInt32((uint)controller);
        if ((base.syncVarDirtyBits & 32u) != 0u) writer.WritePackedUInt32((uint)randomseed);
        if ((base.syncVarDirtyBits & 64u) != 0u) writer.Write(runways);
        return base.syncVarDirtyBits != 0u;
    }
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            level_code = reader.ReadString();
            traffic_dens = reader.ReadSingle();
            forecast = (int)reader.ReadPackedUInt32();
            time = (int)reader.ReadPackedUInt32();
            controller = (int)reader.ReadPackedUInt32();
            randomseed = (int)reader.ReadPackedUInt32();
            runways = reader.ReadString();
            return;
        }
        int dirtybits = (int)reader.ReadPackedUInt32();
        if ((dirtybits & 1) != 0) OnChangeLevel(reader.ReadString());
        if ((dirtybits & 2) != 0) traffic_dens = reader.ReadSingle();
        if ((dirtybits & 4) != 0) forecast = (int)reader.ReadPackedUInt32();
        if ((dirtybits & 8) != 0) time = (int)reader.ReadPackedUInt32();
        if ((dirtybits & 16) != 0) controller = (int)reader.ReadPackedUInt32();
        if ((dirtybits & 32) != 0) randomseed = (int)reader.ReadPackedUInt32();
        if ((dirtybits & 64) != 0) runways = reader.ReadString();
    }
}
