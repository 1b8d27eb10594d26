/*
 * Keeps the running game's state the same on the host and its clients. Every 0.09 s of unscaled
 * time, once the game has begun loading, the server copies day time, speed, pause, lights, wind,
 * score, weather and the runway list from the Game, Settings, Wind and weather singletons into
 * synchronized fields. Clients copy those fields back into the same singletons. Clients reach the
 * server through four commands: loading progress, a console command, deleting an airplane by
 * network index, and replacing the runway list. Changed fields go out on channel 1 at most every
 * 0.2 s, one dirty bit per field, and SendClientMsg broadcasts text notices as ClientMsg.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Channel and interval here must agree with the GetNetworkChannel and GetNetworkSendInterval
/// overrides below.
/// </summary>
[NetworkSettings(channel = 1, sendInterval = .2f)]
public class NetworkGameManager : NetworkBehaviour
{
    /// <summary>
    /// Synchronized fields change on the network only when the server writes them through the
    /// matching Network* property, which sets that field's dirty bit. A plain assignment changes
    /// only the local copy.
    /// </summary>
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
    /// <summary>
    /// Runway names each end in '#'. For example, the list ["A","B"] becomes "A#B#", and Split with
    /// RemoveEmptyEntries turns it back into the list.
    /// </summary>
    [SyncVar]
    public string runways;
    /// <summary>
    /// Not synchronized. On the server it holds whatever count the last CmdClientLoading brought,
    /// and every client shares this one object, so the last sender wins. On a client it is set
    /// locally in Update.
    /// </summary>
    public int client_loadingcnt;

    /// <summary>
    /// Set in OnEnable, so it points to the most recently enabled manager.
    /// </summary>
    public static NetworkGameManager instance;
    /// <summary>
    /// Counts down in unscaled seconds, so a zero Time.timeScale does not stop the refresh loop.
    /// </summary>
    float refreshtimer;
    /// <summary>
    /// Message id that SendClientMsg passes to NetworkServer.SendToAll. A receiver needs a handler
    /// registered under the same id.
    /// </summary>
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
        // Runs on the server. It only stores the value; nothing here acts on it.
        client_loadingcnt = cld;
    }
    /// <summary>
    /// Hands the client's raw command text to the server's command window. Any command a client
    /// sends therefore changes the server's game, and the server's next refresh pushes the result
    /// back to everyone.
    /// </summary>
    [Command]
    public void CmdClientCommand(string cmd)
    {
        Game.instance.cmdwin.HandleCommand(cmd, true);
    }
    /// <summary>
    /// Scans for the first airplane whose _netidx matches and passes it to ClientDeleteAirplane. No
    /// match does nothing, and the break means only one airplane is ever deleted per call.
    /// </summary>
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

    /// <summary>
    /// Replaces the server's runway list and sets needrunwaysetup to 2. On the next server refresh
    /// the joined list no longer equals the synced string, so it is published. For example, rw
    /// "A#B#" becomes ["A","B"], which rebuilds to "A#B#".
    /// </summary>
    [Command]
    public void CmdClientRunways(string rw)
    {
        Settings.instance.runways.Clear();
        Settings.instance.needrunwaysetup = 2;
        char[] separator = { '#' };
        Settings.instance.runways.AddRange(rw.Split(separator, System.StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// Serialize and Deserialize must keep the same field order. The ints travel as packed uints,
    /// and the casts turn a negative value, such as a name hash, back into the same int.
    /// </summary>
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

    /// <summary>
    /// Linear scan that returns the first airplane with a matching _netidx, or null. The count is
    /// read once before the loop starts.
    /// </summary>
    public Airplane SearchPlaneByNetidx(int idx)
    {
        for (int p = Game.instance.airplanes.Count, i = 0; i < p; i++)
        {
            if (Game.instance.airplanes[i]._netidx == idx) return Game.instance.airplanes[i];
        }
        return null;
    }

    /// <summary>
    /// aphash is 0 in two cases: when idx is 0, and when no airplane has that index. Otherwise it
    /// is the hash of the matched airplane's name. apidx always carries idx unchanged.
    /// </summary>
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

    /// <summary>
    /// A positive timer only counts down and returns, so the body runs when the timer reaches 0 or
    /// less. It then re-arms to 0.09 s, about 11 refreshes a second. The loading check returns
    /// before re-arming, so until loading starts it is tested every frame.
    /// </summary>
    void Update()
    {
        if (refreshtimer > 0)
        {
            refreshtimer -= Time.unscaledDeltaTime;
            return;
        }
        if (Game.instance == null || Game.instance.loadingcnt <= 0) return;
        refreshtimer = .09f;

        // SetSyncVar marks a field dirty only when its value changes, so copying every field on
        // each tick sends only what changed.
        if(NetworkServer.active)//server update
        {
            Networkdaytime = Game.instance.daytime;
            Networkserver_loadingcnt = Game.instance.loadingcnt;
            Networkspd_up = Game.instance.cmdwin.dpd_speed.value;
            Networkairplane_cnt = Game.instance.airplanes.Count;
            Networkpause_on = Game.instance.cmdwin.btn_pause.toggled;
            Networkwind_dir = Wind._winddir;
            Networkwind_force = Wind._windforce;
            Networklamps_on = Game.instance.cmdwin.tgl_lights.isOn;
            Networkscore = Game.instance.score;
            Networkweather = UniStormWeatherSystem_C.instance.weatherForecaster;
            //runways setup update
            string s = string.Empty;
            for (int r = 0; r < Settings.instance.runways.Count; r++)
            {
                s += Settings.instance.runways[r] + "#";
            }
            // On a change the server publishes the string and also flags its own runway setup to
            // rebuild.
            if (!s.Equals(this.runways))
            {
                Networkrunways = s;
                Settings.instance.needrunwaysetup = 2;
            }
        }

        // On a host, NetworkServer.active and NetworkClient.active are both true. The server block
        // fills the fields first, and this block then writes the same values straight back.
        if (NetworkClient.active)//clients update
        {
            // Sent on every refresh, even when the count has not changed.
            CallCmdClientLoading(Game.instance.loadingcnt);//sync client loading process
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
            // The client rebuilds its list only when the joined local list differs from the synced
            // string. For example, local "A#" against synced "A#B#" gives ["A","B"] and flags the
            // runway setup.
            if (!s.Equals(this.runways))
            {
                Settings.instance.runways.Clear();
                char[] separator = { '#' };
                Settings.instance.runways.AddRange(this.runways.Split(separator, System.StringSplitOptions.RemoveEmptyEntries));
                Settings.instance.needrunwaysetup = 2;
            }
        }
    }

    /// <summary>
    /// Each property owns one dirty bit: 1, 2, 4 and so on up to 1024. OnSerialize and
    /// OnDeserialize test the same bits in the same order. A new field needs the next bit, 2048,
    /// and matching entries in all three places.
    /// </summary>
    public float Networkdaytime
    {
        get { return daytime; }
        set { SetSyncVar(value, ref daytime, 1u); }
    }
    public int Networkspd_up
    {
        get { return spd_up; }
        set { SetSyncVar(value, ref spd_up, 2u); }
    }
    public bool Networklamps_on
    {
        get { return lamps_on; }
        set { SetSyncVar(value, ref lamps_on, 4u); }
    }
    public bool Networkpause_on
    {
        get { return pause_on; }
        set { SetSyncVar(value, ref pause_on, 8u); }
    }
    public int Networkserver_loadingcnt
    {
        get { return server_loadingcnt; }
        set { SetSyncVar(value, ref server_loadingcnt, 16u); }
    }
    public int Networkairplane_cnt
    {
        get { return airplane_cnt; }
        set { SetSyncVar(value, ref airplane_cnt, 32u); }
    }
    public float Networkwind_dir
    {
        get { return wind_dir; }
        set { SetSyncVar(value, ref wind_dir, 64u); }
    }
    public float Networkwind_force
    {
        get { return wind_force; }
        set { SetSyncVar(value, ref wind_force, 128u); }
    }
    public int Networkscore
    {
        get { return score; }
        set { SetSyncVar(value, ref score, 256u); }
    }
    public int Networkweather
    {
        get { return weather; }
        set { SetSyncVar(value, ref weather, 512u); }
    }
    public string Networkrunways
    {
        get { return runways; }
        set { SetSyncVar(value, ref runways, 1024u); }
    }
    /// <summary>
    /// Command ids are written by the CallCmd methods and registered in the static constructor.
    /// Sender and receiver must use the same constant.
    /// </summary>
    const int kCmdCmdClientLoading = 574352910;
    /// <summary>
    /// Server-side handler. It refuses to run unless the server is active, then reads the argument
    /// the way CallCmdClientLoading wrote it.
    /// </summary>
    protected static void InvokeCmdCmdClientLoading(NetworkBehaviour target, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("Command CmdClientLoading called on client.");
            return;
        }
        ((NetworkGameManager)target).CmdClientLoading((int)reader.ReadPackedUInt32());
    }
    const int kCmdCmdClientCommand = 1188097053;
    protected static void InvokeCmdCmdClientCommand(NetworkBehaviour target, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("Command CmdClientCommand called on client.");
            return;
        }
        ((NetworkGameManager)target).CmdClientCommand(reader.ReadString());
    }
    const int kCmdCmdClientDelete = -1189243239;
    protected static void InvokeCmdCmdClientDelete(NetworkBehaviour target, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("Command CmdClientDelete called on client.");
            return;
        }
        ((NetworkGameManager)target).CmdClientDelete((int)reader.ReadPackedUInt32());
    }
    const int kCmdCmdClientRunways = 1788747073;
    protected static void InvokeCmdCmdClientRunways(NetworkBehaviour target, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("Command CmdClientRunways called on client.");
            return;
        }
        ((NetworkGameManager)target).CmdClientRunways(reader.ReadString());
    }
    /// <summary>
    /// When the client is not active it logs an error and returns. A host runs the command directly
    /// with no network traffic. A remote client writes a header, the command id, this object's
    /// netId and the argument, then sends on channel 0.
    /// </summary>
    public void CallCmdClientLoading(int cld)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("Command function CmdClientLoading called on server.");
            return;
        }
        if (base.isServer)
        {
            CmdClientLoading(cld);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)((ushort)5));
        networkWriter.WritePackedUInt32((uint)kCmdCmdClientLoading);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)cld);
        SendCommandInternal(networkWriter, 0, "CmdClientLoading");
    }
    public void CallCmdClientCommand(string cmd)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("Command function CmdClientCommand called on server.");
            return;
        }
        if (base.isServer)
        {
            CmdClientCommand(cmd);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)((ushort)5));
        networkWriter.WritePackedUInt32((uint)kCmdCmdClientCommand);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(cmd);
        SendCommandInternal(networkWriter, 0, "CmdClientCommand");
    }
    public void CallCmdClientDelete(int idx)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("Command function CmdClientDelete called on server.");
            return;
        }
        if (base.isServer)
        {
            CmdClientDelete(idx);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)((ushort)5));
        // The id is negative, so the cast to uint must be unchecked.
        networkWriter.WritePackedUInt32(unchecked((uint)kCmdCmdClientDelete));
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)idx);
        SendCommandInternal(networkWriter, 0, "CmdClientDelete");
    }
    public void CallCmdClientRunways(string rw)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("Command function CmdClientRunways called on server.");
            return;
        }
        if (base.isServer)
        {
            CmdClientRunways(rw);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)((ushort)5));
        networkWriter.WritePackedUInt32((uint)kCmdCmdClientRunways);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(rw);
        SendCommandInternal(networkWriter, 0, "CmdClientRunways");
    }
    /// <summary>
    /// Registers the four handlers before any instance exists, so incoming commands can be sent to
    /// them.
    /// </summary>
    static NetworkGameManager()
    {
        RegisterCommandDelegate(typeof(NetworkGameManager), kCmdCmdClientLoading, new CmdDelegate(InvokeCmdCmdClientLoading));
        RegisterCommandDelegate(typeof(NetworkGameManager), kCmdCmdClientCommand, new CmdDelegate(InvokeCmdCmdClientCommand));
        RegisterCommandDelegate(typeof(NetworkGameManager), kCmdCmdClientDelete, new CmdDelegate(InvokeCmdCmdClientDelete));
        RegisterCommandDelegate(typeof(NetworkGameManager), kCmdCmdClientRunways, new CmdDelegate(InvokeCmdCmdClientRunways));
        NetworkCRC.RegisterBehaviour("NetworkGameManager", 1);
    }
    public override int GetNetworkChannel()
    {
        return 1;
    }
    public override float GetNetworkSendInterval()
    {
        return 0.2f;
    }
    /// <summary>
    /// forceAll writes every field with no mask. Otherwise it writes the dirty mask and then only
    /// the flagged fields, in bit order. For example, if only score and weather changed, the mask
    /// is 768 and it is followed by score and then weather. It returns whether anything changed.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        if (forceAll)
        {
            writer.Write(daytime);
            writer.WritePackedUInt32((uint)spd_up);
            writer.Write(lamps_on);
            writer.Write(pause_on);
            writer.WritePackedUInt32((uint)server_loadingcnt);
            writer.WritePackedUInt32((uint)airplane_cnt);
            writer.Write(wind_dir);
            writer.Write(wind_force);
            writer.WritePackedUInt32((uint)score);
            writer.WritePackedUInt32((uint)weather);
            writer.Write(runways);
            return true;
        }
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        if ((base.syncVarDirtyBits & 1u) != 0u) writer.Write(daytime);
        if ((base.syncVarDirtyBits & 2u) != 0u) writer.WritePackedUInt32((uint)spd_up);
        if ((base.syncVarDirtyBits & 4u) != 0u) writer.Write(lamps_on);
        if ((base.syncVarDirtyBits & 8u) != 0u) writer.Write(pause_on);
        if ((base.syncVarDirtyBits & 16u) != 0u) writer.WritePackedUInt32((uint)server_loadingcnt);
        if ((base.syncVarDirtyBits & 32u) != 0u) writer.WritePackedUInt32((uint)airplane_cnt);
        if ((base.syncVarDirtyBits & 64u) != 0u) writer.Write(wind_dir);
        if ((base.syncVarDirtyBits & 128u) != 0u) writer.Write(wind_force);
        if ((base.syncVarDirtyBits & 256u) != 0u) writer.WritePackedUInt32((uint)score);
        if ((base.syncVarDirtyBits & 512u) != 0u) writer.WritePackedUInt32((uint)weather);
        if ((base.syncVarDirtyBits & 1024u) != 0u) writer.Write(runways);
        return base.syncVarDirtyBits != 0u;
    }
    /// <summary>
    /// Mirror of OnSerialize. The initial state reads every field with no mask, and later updates
    /// read the mask first. Fields are assigned directly, so nothing else runs when a value
    /// arrives.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            daytime = reader.ReadSingle();
            spd_up = (int)reader.ReadPackedUInt32();
            lamps_on = reader.ReadBoolean();
            pause_on = reader.ReadBoolean();
            server_loadingcnt = (int)reader.ReadPackedUInt32();
            airplane_cnt = (int)reader.ReadPackedUInt32();
            wind_dir = reader.ReadSingle();
            wind_force = reader.ReadSingle();
            score = (int)reader.ReadPackedUInt32();
            weather = (int)reader.ReadPackedUInt32();
            runways = reader.ReadString();
            return;
        }
        int dirtybits = (int)reader.ReadPackedUInt32();
        if ((dirtybits & 1) != 0) daytime = reader.ReadSingle();
        if ((dirtybits & 2) != 0) spd_up = (int)reader.ReadPackedUInt32();
        if ((dirtybits & 4) != 0) lamps_on = reader.ReadBoolean();
        if ((dirtybits & 8) != 0) pause_on = reader.ReadBoolean();
        if ((dirtybits & 16) != 0) server_loadingcnt = (int)reader.ReadPackedUInt32();
        if ((dirtybits & 32) != 0) airplane_cnt = (int)reader.ReadPackedUInt32();
        if ((dirtybits & 64) != 0) wind_dir = reader.ReadSingle();
        if ((dirtybits & 128) != 0) wind_force = reader.ReadSingle();
        if ((dirtybits & 256) != 0) score = (int)reader.ReadPackedUInt32();
        if ((dirtybits & 512) != 0) weather = (int)reader.ReadPackedUInt32();
        if ((dirtybits & 1024) != 0) runways = reader.ReadString();
    }
}
