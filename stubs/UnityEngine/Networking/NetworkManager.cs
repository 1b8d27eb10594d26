// Stand-in for UnityEngine.Networking.NetworkManager: starts and stops a server or a client, and tells a subclass about connections.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    // The quality of service of a channel; over the stand-in's TCP link every channel is reliable and in order.
    public enum QosType
    {
        ReliableSequenced = 5
    }

    public class NetworkManager : MonoBehaviour
    {
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        // The server listens on serverBindAddress only when serverBindToIP, else on every address.
        public bool serverBindToIP;
        public string serverBindAddress = "";
        // With customConfig the channels are those listed; without it UNet's default two.
        public bool customConfig;
        public List<QosType> channels = new List<QosType>();

        public NetworkClient client;

        // The manager that started the server or client: the transport tells it about connections.
        internal static NetworkManager singleton;

        // Channels of the running server or client: a send on another channel is refused.
        internal static int s_NumChannels = 2;

        int ChannelCount { get { return customConfig ? channels.Count : 2; } }

        public bool StartServer()
        {
            singleton = this;
            s_NumChannels = ChannelCount;
            if (!NetworkServer.Listen(serverBindToIP ? serverBindAddress : null, networkPort))
            {
                Debug.LogError("StartServer listen failed.");
                return false;
            }
            OnStartServer();
            return true;
        }

        // The client connects in the background (it keeps trying for a while, as UNet does); OnClientConnect tells.
        public NetworkClient StartClient()
        {
            singleton = this;
            s_NumChannels = ChannelCount;
            client = new NetworkClient();
            client.Connect(networkAddress, networkPort);
            return client;
        }

        public void StopServer()
        {
            NetworkServer.Shutdown();
        }

        // The client's spawned objects go: scene objects back to sleep, the others destroyed.
        public void StopClient()
        {
            if (client != null) client.Shutdown();
            client = null;
            ClientScene.DestroyAllClientObjects();
        }

        public virtual void OnStartServer()
        {
        }

        // Called by the peer transport when a client joins or leaves this server.
        public virtual void OnServerConnect(NetworkConnection conn)
        {
        }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
        }

        // Called by the peer transport when this client has connected to the server or lost it. By default a
        // connected client says it is ready, and a client that lost the server stops.
        public virtual void OnClientConnect(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            StopClient();
        }
    }
}
