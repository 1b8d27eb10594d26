/*
 * Keeps a heartbeat between server and client and carries a start flag. The server sets
 * serverconnect to about 4 every 0.1 s while the client lowers its own copy, so the value stays
 * positive only while updates keep arriving. In the other direction, the client sends
 * CmdClientConnected each tick, which resets the server's clientconnected to 3 while the server
 * counts it down. CmdClientReady forwards wanaready, and isConnected and isReady read these
 * counters for whichever role is active.
 */
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings(channel = 1, sendInterval = 0.2f)]
public class NetworkConnectionMgr : NetworkBehaviour {
	/// <summary>
	/// Set in OnEnable to the most recently enabled instance.
	/// </summary>
	public static NetworkConnectionMgr instance;

	[SyncVar] public float serverconnect;
	[SyncVar] public bool start;
	public bool startgame;

	public float clientconnected;
	public float clientready;
	public bool wanaready;

	void OnEnable ()
	{
		instance=this;
		// Both counters start at 5, so the link reads as connected before the first heartbeat.
		clientconnected = 5;
		Networkserverconnect = 5;
		}
	public bool isConnected() {
		// On a host the server branch answers, because NetworkServer.active is checked first.
		if(NetworkServer.active) return clientconnected>0;
		if(NetworkClient.active) return serverconnect>0;
		return false;
		}

	public bool isReady() {
		if(NetworkServer.active) return clientready>0;
		// On a client, readiness uses the same test as the connection.
		if(NetworkClient.active) return serverconnect>0;
		return false;
		}


	float refreshtimer;
	[Command]
	private void CmdClientConnected() { clientconnected = 3; }
	[Command]
	private void CmdClientReady(bool ready) { clientready = ready?1:0; }

	void Awake() {
		// The object survives scene loads, so the heartbeat and the start flag persist across
		// them.
		DontDestroyOnLoad(gameObject);
		}

	/// <summary>
	/// A tiny growing offset is added to every serverconnect value, so each value differs from the
	/// last and SetSyncVar keeps marking it dirty.
	/// </summary>
	float stp=0;
	/// <summary>
	/// Runs every 0.1 s of unscaled time, so pausing or scaling time does not stop the heartbeat.
	/// With Game.instance present, counters drop 0.1 per tick, so clientconnected falls from 3 to 0
	/// in about 3 s; without it the drop is 0.05, about 6 s.
	/// </summary>
	void Update() {
		startgame=start;
		if(refreshtimer<=0) {
			refreshtimer = 0.1f;

			if(NetworkServer.active) {
				Networkserverconnect = 4+stp;
				stp += 0.00001f;

				if(Game.instance==null) clientconnected-=0.05f; else clientconnected-=0.1f;
			}

			if(NetworkClient.active) {
				CallCmdClientConnected();
				CallCmdClientReady(wanaready);
				if(Game.instance==null) Networkserverconnect=serverconnect-0.05f; else Networkserverconnect=serverconnect-0.1f;
			}
		} else refreshtimer-=Time.unscaledDeltaTime;
	}

	private void UNetVersion ()
	{
	}

	public float Networkserverconnect {
		get {
			return serverconnect;
		}
		set {
			SetSyncVar(value, ref serverconnect, 1u);
		}
	}
	public bool Networkstart {
		get {
			return start;
		}
		set {
			SetSyncVar(value, ref start, 2u);
		}
	}

	const int kCmdCmdClientConnected = 663936434;
	protected static void InvokeCmdCmdClientConnected(NetworkBehaviour target, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			UnityEngine.Debug.LogError("Command CmdClientConnected called on client.");
			return;
		}
		((NetworkConnectionMgr)target).CmdClientConnected();
	}
	const int kCmdCmdClientReady = -1376223028;
	protected static void InvokeCmdCmdClientReady(NetworkBehaviour target, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			UnityEngine.Debug.LogError("Command CmdClientReady called on client.");
			return;
		}
		((NetworkConnectionMgr)target).CmdClientReady(reader.ReadBoolean());
	}

	/// <summary>
	/// On a host the command runs directly. A remote client builds the message from two header
	/// shorts, the command id registered in the static constructor, this object's netId, and then
	/// the arguments in the order the Invoke handler reads them.
	/// </summary>
	public void CallCmdClientConnected()
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError("Command function CmdClientConnected called on server.");
			return;
		}
		if (base.isServer)
		{
			CmdClientConnected();
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)((ushort)5));
		networkWriter.WritePackedUInt32((uint)kCmdCmdClientConnected);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		SendCommandInternal(networkWriter, 0, "CmdClientConnected");
	}
	public void CallCmdClientReady(bool ready)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError("Command function CmdClientReady called on server.");
			return;
		}
		if (base.isServer)
		{
			CmdClientReady(ready);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)((ushort)5));
		networkWriter.WritePackedUInt32(unchecked((uint)kCmdCmdClientReady));
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(ready);
		SendCommandInternal(networkWriter, 0, "CmdClientReady");
	}
	/// <summary>
	/// Registers each handler under the same id the Call methods write, so each pair of ids must
	/// stay equal.
	/// </summary>
	static NetworkConnectionMgr()
	{
		RegisterCommandDelegate(typeof(NetworkConnectionMgr), kCmdCmdClientConnected, new CmdDelegate(InvokeCmdCmdClientConnected));
		RegisterCommandDelegate(typeof(NetworkConnectionMgr), kCmdCmdClientReady, new CmdDelegate(InvokeCmdCmdClientReady));
		NetworkCRC.RegisterBehaviour("NetworkConnectionMgr", 1);
	}

	/// <summary>
	/// Channel and send interval repeat the values in the NetworkSettings attribute.
	/// </summary>
	public override int GetNetworkChannel ()
	{
		return 1;
	}
	public override float GetNetworkSendInterval() {
		return 0.2f;
	}

	/// <summary>
	/// Bit 1u is serverconnect and 2u is start; OnDeserialize reads them in this same order, under
	/// a mask written only for dirty updates.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		if (forceAll)
		{
			writer.Write(serverconnect);
			writer.Write(start);
			return true;
		}
		bool written = false;
		if ((base.syncVarDirtyBits & 1u) != 0u)
		{
			if (!written)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
			}
			writer.Write(serverconnect);
		}
		if ((base.syncVarDirtyBits & 2u) != 0u)
		{
			if (!written)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				written = true;
			}
			writer.Write(start);
		}
		if (!written)
		{
			writer.WritePackedUInt32(base.syncVarDirtyBits);
		}
		return written;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		if (initialState)
		{
			serverconnect = reader.ReadSingle();
			start = reader.ReadBoolean();
			return;
		}
		int dirtybits = (int)reader.ReadPackedUInt32();
		if ((dirtybits & 1) != 0)
		{
			serverconnect = reader.ReadSingle();
		}
		if ((dirtybits & 2) != 0)
		{
			start = reader.ReadBoolean();
		}
	}
}
