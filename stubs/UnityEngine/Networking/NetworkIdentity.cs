// Stand-in for UnityEngine.Networking.NetworkIdentity: the network id of a GameObject and the side it is spawned on.
namespace UnityEngine.Networking
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        NetworkInstanceId m_NetId;
        bool m_IsServer;

        public NetworkInstanceId netId { get { return m_NetId; } }

        // True on the server once the object is spawned there.
        internal bool isServer { get { return m_IsServer && NetworkServer.active; } }

        // NetworkServer.Spawn: the object gets its id and its behaviours start on the server.
        internal void OnStartServer(NetworkInstanceId netId)
        {
            m_NetId = netId;
            m_IsServer = true;
            foreach (NetworkBehaviour behaviour in GetComponents<NetworkBehaviour>())
                behaviour.OnStartServer();
        }
    }
}
