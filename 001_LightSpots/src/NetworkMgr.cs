using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's network manager: the multiplayer menu hosts (a dedicated server) or joins by address
/// through it, it keeps the status text the menu shows, and it ends the session when a level is left.
/// The network objects are the scenes' own (NetworkMenu and NetworkConnectionMgr in the menu,
/// NetworkGameManager in a level), asleep until the server spawns them; the client's wake when the
/// server's reach it. The planes are spawned by Game. The port is the inspector's networkPort.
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
			// Hosting is for a second game on this machine: the server listens on the loopback address.
			serverBindToIP = true;
			serverBindAddress = "127.0.0.1";
			// Channel 0: planes and commands; 1: NetworkConnectionMgr and NetworkGameManager; 2: NetworkMenu.
			customConfig = true;
			channels.Clear();
			channels.Add(QosType.ReliableSequenced);
			channels.Add(QosType.ReliableSequenced);
			channels.Add(QosType.ReliableSequenced);
			SceneManager.sceneLoaded += OnSceneLoaded;
		}
	}

	void OnDestroy()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}

	// Each side loads the level itself: the server spawns the new scene's network objects, and a
	// client asks the server again for what it spawned, now that the scene holds them.
	void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (NetworkServer.active)
			NetworkServer.SpawnObjects();
		if (client != null && client.isConnected)
			ClientScene.Ready(client.connection);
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
		// The menu's network objects go back to sleep, so the next host or join spawns them anew
		// (their OnEnable starts the keep-alive again).
		if (NetworkConnectionMgr.instance != null)
			NetworkConnectionMgr.instance.gameObject.SetActive(false);
		if (NetworkMenu.instance != null)
			NetworkMenu.instance.gameObject.SetActive(false);
		txt_status = "Not connected";
	}

	// The menu times out while the status says "Connecting".
	public void StartClient(string ip)
	{
		networkAddress = ip;
		NetworkClient nc = base.StartClient();
		nc.RegisterHandler(NetworkGameManager.MSG_CLIENTSAY, OnClientSay);
		txt_status = "Connecting to " + ip + "...";
	}

	// Message 48 from the server: what is said about this side's planes, and system messages meant
	// for this side. They are shown and spoken here as the server's own messages are there.
	void OnClientSay(NetworkMessage netMsg)
	{
		NetworkGameManager.ClientMsg msg = netMsg.ReadMessage<NetworkGameManager.ClientMsg>();
		if (Game.instance == null || NetworkGameManager.instance == null)
			return;
		Airplane ap = msg.apidx == 0 ? null : NetworkGameManager.instance.SearchPlaneByNetidx(msg.apidx);
		Game.instance.cmdwin.SendMsg(msg.txt, (CommandWin.MSG_TYPE)msg.msgtype, msg.spc, ap, msg.priority);
	}

	// The level is left: the session ends and the connection manager kept across scenes for it goes.
	public void DestroyAll()
	{
		NetworkDisable();
		if (NetworkConnectionMgr.instance != null)
			Destroy(NetworkConnectionMgr.instance.gameObject);
	}

	// The menu's network objects are spawned with the server.
	public override void OnStartServer()
	{
		NetworkServer.SpawnObjects();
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
		ClientScene.Ready(conn);
	}

	// The server went away: the client stops (its network objects go), so the menu and ConnLost see it at once.
	public override void OnClientDisconnect(NetworkConnection conn)
	{
		txt_status = "Disconnected";
		StopClient();
	}
}
