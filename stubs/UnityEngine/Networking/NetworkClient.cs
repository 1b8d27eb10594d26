// Stand-in for UnityEngine.Networking.NetworkClient: the client state the scripts read.
namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        static bool s_Active;
        static NetworkClient s_Client;

        string m_ServerIp;
        int m_ServerPort;
        NetworkConnection m_Connection;

        // False until a client is started; true from then on, also while it is still connecting.
        public static bool active { get { return s_Active; } }

        // The peer transport (the connection to the server) is not part of this stand-in yet: the client stays connecting.
        internal void Connect(string serverIp, int serverPort)
        {
            m_ServerIp = serverIp;
            m_ServerPort = serverPort;
            s_Client = this;
            s_Active = true;
        }

        internal void Shutdown()
        {
            m_Connection = null;
            if (s_Client == this) s_Client = null;
            s_Active = s_Client != null;
        }

        // Sends a finished frame to the server; false when this client has no connection.
        internal static bool SendToServer(byte[] bytes, int channelId)
        {
            return s_Client != null && s_Client.m_Connection != null;
        }
    }
}
