// Stand-in for UnityEngine.Networking.NetworkConnection: one peer of a server or a client.
namespace UnityEngine.Networking
{
    public class NetworkConnection
    {
        public int connectionId;
        public string address;

        // A server's client gets spawned objects and their state once it said it is ready (ClientScene.Ready).
        internal bool isReady;

        internal Peer m_Peer;

        internal NetworkConnection(int connectionId, Peer peer)
        {
            this.connectionId = connectionId;
            m_Peer = peer;
            address = peer.address;
        }

        // A finished frame on a channel the manager configured.
        internal bool SendFrame(byte[] frame, int channelId)
        {
            if (channelId < 0 || channelId >= NetworkManager.s_NumChannels)
            {
                Debug.LogError("Send: invalid channelId " + channelId + " (" + NetworkManager.s_NumChannels + " channels configured)");
                return false;
            }
            return m_Peer.Send(frame, channelId);
        }

        internal bool Send(short msgType, MessageBase msg, int channelId)
        {
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(msgType);
            msg.Serialize(writer);
            writer.FinishMessage();
            return SendFrame(writer.ToArray(), channelId);
        }

        public override string ToString()
        {
            return "connectionId: " + connectionId + " address: " + address;
        }
    }
}
