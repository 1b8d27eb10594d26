// Stand-in for UnityEngine.Networking.NetworkManager: starts and stops a server or a client, and tells a subclass about connections.
namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public string networkAddress = "localhost";
        public int networkPort = 7777;

        NetworkClient m_Client;

        public bool StartServer()
        {
            NetworkServer.Listen(networkPort);
            OnStartServer();
            return true;
        }

        public NetworkClient StartClient()
        {
            m_Client = new NetworkClient();
            m_Client.Connect(networkAddress, networkPort);
            return m_Client;
        }

        public void StopServer()
        {
            NetworkServer.Shutdown();
        }

        public void StopClient()
        {
            if (m_Client != null) m_Client.Shutdown();
            m_Client = null;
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

        // Called by the peer transport when this client has connected to the server or lost it.
        public virtual void OnClientConnect(NetworkConnection conn)
        {
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
        }
    }
}
