using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

[NetworkSettings(channel = 1, sendInterval = .2f)]
public class NetworkGameManager : NetworkBehaviour
{
    [SyncVar]
    public float daytime;
    [SyncVar]
    public int spd_up;
    [SyncVar]
    public bool lamps_on;
    [SyncVar]
    public bool pause_on;
    [SyncVar]
    public int server_loadingcnt;
    [SyncVar]
    public int airplane_cnt;
    [SyncVar]
    public float wind_dir;
    [SyncVar]
    public float wind_force;
    [SyncVar]
    public int score;
    [SyncVar]
    public int weather;
    [SyncVar]
    public string runways;
    public int client_loadingcnt;

    public static NetworkGameManager instance;
    float refreshtimer;
    public static short MSG_CLIENTSAY = 48;

    private void OnEnable()
    {
        instance = this;
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        Debug.LogWarning("Start Network Game Manager Client!");        
    }
    public override void OnStartServer()
    {
        base.OnStartServer();
        Debug.LogWarning("Start Network Game Manager Server!");
    }

    //from Clients messages
    [Command]
    public void CmdClientLoading(int cld)
    {
        client_loadingcnt = cld;
    }
    [Command]
    public void CmdClientCommand(string cmd)
    {
        Game.instance.cmdwin.HandleCommand(cmd, true);
    }
    [Command]
    public void CmdClientDelete(int idx)
    {
        for (int p = 0; p < Game.instance.airplanes.Count; p++)
        {
            Airplane ap = Game.instance.airplanes[p];
            if (ap._netidx == idx)
            {
                Game.instance.cmdwin.ClientDeleteAirplane(ap);
                break;
            }
        }
    }

    [Command]
    public void CmdClientRunways(string rw)
    {
        Settings.instance.runways.Clear();
        Settings.instance.needrunwaysetup = 2;
        char[] separator = { '#' };
        string[] split = rw.Split(separator, System.StringSplitOptions.RemoveEmptyEntries);
        Settings.instance.runways.AddRange(split);
    }

    public class ClientMsg : MessageBase
    {
        public int msgtype;
        public string txt;
        public string spc;
        public int aphash;
        public int apidx;
        public bool priority;

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)msgtype);
            writer.Write(txt);
            writer.Write(spc);
            writer.WritePackedUInt32((uint)aphash);
            writer.WritePackedUInt32((uint)apidx);
            writer.Write(priority);
        }
        public override void Deserialize(NetworkReader reader)
        {
            msgtype = (int)reader.ReadPackedUInt32();
            txt = reader.ReadString();
            spc = reader.ReadString();
            aphash = (int)reader.ReadPackedUInt32();
            apidx = (int)reader.ReadPackedUInt32();
            priority = reader.ReadBoolean();
        }
    };

    public Airplane SearchPlaneByNetidx(int idx)
    {
        for (int p = Game.instance.airplanes.Count, i = 0; i < p; i++)
        {
            if (Game.instance.airplanes[i]._netidx == idx) return Game.instance.airplanes[i];
        }
        return null;
    }

    public void SendClientMsg(int msgtype, string txt, string spc, int idx, bool priority)
    {
        ClientMsg msg = new ClientMsg();
        msg.msgtype = msgtype;
        msg.txt = txt;
        msg.spc = spc;
        if (idx == 0)
        {
            msg.aphash = 0;
        }
        else
        {
            Airplane ap = SearchPlaneByNetidx(idx);
            if (ap == null)
            {
                msg.aphash = 0;
            }
            else
            {
                msg.aphash = ap.name.GetHashCode();
            }
        }
        msg.apidx = idx;
        msg.priority = priority;
        NetworkServer.SendToAll(MSG_CLIENTSAY, msg);
    }

    void Update()
    {
        if (refreshtimer > 0)
        {
            refreshtimer -= Time.unscaledDeltaTime;
            return;
        }
        if (Game.instance == null || Game.instance.loadingcnt <= 0) return;
        refreshtimer = .09f;

        if(NetworkServer.active)//server update
        {
            daytime = Game.instance.daytime;
            server_loadingcnt = Game.instance.loadingcnt;
            spd_up = Game.instance.cmdwin.dpd_speed.value;
            airplane_cnt = Game.instance.airplanes.Count;
            pause_on = Game.instance.cmdwin.btn_pause.toggled;
            wind_dir = Wind._winddir;
            wind_force = Wind._windforce;
            lamps_on = Game.instance.cmdwin.tgl_lights.isOn;
            score = Game.instance.score;
            weather = UniStormWeatherSystem_C.instance.weatherForecaster;
            //runways setup update
            string s = string.Empty;
            for (int r = 0; r < Settings.instance.runways.Count; r++)
            {
                s += Settings.instance.runways[r] + "#";
            }
            if (!s.Equals(this.runways))
            {
                runways = s;
                Settings.instance.needrunwaysetup = 2;
            }
        }

        if (NetworkClient.active)//clients update
        {
            CmdClientLoading(Game.instance.loadingcnt);//sync client loading process
            client_loadingcnt = Game.instance.loadingcnt;
            Game.instance.daytime = daytime;
            Game.instance.cmdwin.dpd_speed.value = spd_up;
            Game.instance.cmdwin.btn_pause.toggled = pause_on;
            Game.instance.cmdwin.tgl_lights.isOn = lamps_on;
            Game.instance.score = score;
            UniStormWeatherSystem_C.instance.staticWeather = false;
            UniStormWeatherSystem_C.instance.weatherForecaster = weather;
            UniStormWeatherSystem_C.instance.forceWeatherChange = weather;
            UniStormWeatherSystem_C.instance.staticWeather = true;
            Wind._winddir = wind_dir;
            Wind._windforce = wind_force;
            //runways setup update
            string s = string.Empty;
            for (int r = 0; r < Settings.instance.runways.Count; r++)
            {
                s += Settings.instance.runways[r] + "#";
            }
            if (!s.Equals(this.runways))
            {
                Settings.instance.runways.Clear();
                char[] separator = { '#' };
                string[] split = this.runways.Split(separator, System.StringSplitOptions.RemoveEmptyEntries);
                Settings.instance.runways.AddRange(split);
                Settings.instance.needrunwaysetup = 2;
            }
        }
    }
}
