using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The game's network manager: the multiplayer menu hosts (a dedicated server) or joins by address
/// through it, it keeps the status text the menu shows, and it ends the session when a level is left.
/// </summary>
public class NetworkMgr : NetworkManager
{
	public static NetworkMgr instance;
	public string txt_status;

	void Awake()
	{
		// A second copy from a later scene load destroys itself, so the first one stays the only one.
		if (instance != null)
		{
			Destroy(gameObject);
		}
		else
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			txt_status = "Not connected";
		}
	}

	public void NetworkEnable()
	{
		txt_status = "Not connected";
	}

	public void NetworkDisable()
	{
		if (NetworkServer.active)
			StopServer();
		if (NetworkClient.active)
			StopClient();
		txt_status = "Not connected";
	}

	// The menu times out while the status says "Connecting".
	public void StartClient(string ip)
	{
		networkAddress = ip;
		base.StartClient();
		txt_status = "Connecting to " + ip + "...";
	}

	// The level is left: the session ends and the connection manager kept across scenes for it goes.
	public void DestroyAll()
	{
		NetworkDisable();
		if (NetworkConnectionMgr.instance != null)
			Destroy(NetworkConnectionMgr.instance.gameObject);
	}

	public override void OnStartServer()
	{
		txt_status = "Waiting for a player...";
	}

	public override void OnServerConnect(NetworkConnection conn)
	{
		txt_status = "Player connected";
	}

	public override void OnServerDisconnect(NetworkConnection conn)
	{
		txt_status = "Player disconnected";
	}

	public override void OnClientConnect(NetworkConnection conn)
	{
		txt_status = "Connected to " + networkAddress;
	}

	public override void OnClientDisconnect(NetworkConnection conn)
	{
		txt_status = "Disconnected";
	}
}
