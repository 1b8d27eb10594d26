// Stand-in for UnityEngine.Networking.NetworkIdentity: the network id of a GameObject, the side it is spawned on, and
// what it is spawned from on a client (a scene object by its scene id, or a registered prefab by name).
using System;

namespace UnityEngine.Networking
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        // Set in the scene for its network objects (the editor numbers them); 0 for prefabs.
        [SerializeField] uint m_SceneId;
        [NonSerialized] NetworkInstanceId m_NetId;
        [NonSerialized] bool m_IsServer;
        [NonSerialized] bool m_IsClient;
        [NonSerialized] string m_AssetId;

        public NetworkInstanceId netId { get { return m_NetId; } }

        internal uint sceneId { get { return m_SceneId; } }

        // The prefab a copy was made from: its name without "(Clone)", as the client registered it.
        internal string assetId { get { return m_AssetId ?? name; } }

        public void ForceSceneId(int newSceneId)
        {
            m_SceneId = (uint)newSceneId;
        }

        // True on the server once the object is spawned there.
        internal bool isServer { get { return m_IsServer && NetworkServer.active; } }

        // True on a client once the server's spawn of it arrived.
        internal bool isClient { get { return m_IsClient; } }

        void Awake()
        {
            m_AssetId = name.Replace("(Clone)", string.Empty);
        }

        // A spawned object that goes is unspawned: on the server the clients destroy theirs too.
        void OnDestroy()
        {
            if (m_IsServer && NetworkServer.active) NetworkServer.UnSpawn(this);
            if (m_IsClient) ClientScene.Forget(this);
        }

        NetworkBehaviour[] behaviours { get { return GetComponents<NetworkBehaviour>(); } }

        // NetworkServer.Spawn: the object gets its id and its behaviours start on the server.
        internal void OnStartServer(NetworkInstanceId netId)
        {
            m_NetId = netId;
            m_IsServer = true;
            foreach (NetworkBehaviour behaviour in behaviours)
                behaviour.OnStartServer();
        }

        // The client's copy got its state from the spawn message and takes the server's id.
        internal void OnStartClient(NetworkInstanceId netId)
        {
            m_NetId = netId;
            m_IsClient = true;
            foreach (NetworkBehaviour behaviour in behaviours)
                behaviour.OnStartClient();
        }

        internal void ResetNetwork()
        {
            m_NetId = new NetworkInstanceId(0);
            m_IsServer = false;
            m_IsClient = false;
        }

        // Every behaviour's whole state, in component order.
        internal byte[] InitialState()
        {
            NetworkWriter writer = new NetworkWriter();
            foreach (NetworkBehaviour behaviour in behaviours)
                behaviour.OnSerialize(writer, true);
            return writer.ToArray();
        }

        internal void ApplyState(NetworkReader reader, bool initialState)
        {
            foreach (NetworkBehaviour behaviour in behaviours)
                behaviour.OnDeserialize(reader, initialState);
        }

        // An UpdateVars frame for the channel when a behaviour on it is dirty and past its send interval, else null.
        // Every behaviour writes its part (the others their dirty mask), so the client reads them in order.
        internal byte[] UpdateVars(int channelId)
        {
            NetworkBehaviour[] list = behaviours;
            bool due = false;
            foreach (NetworkBehaviour behaviour in list)
                if (behaviour.GetDirtyChannel() == channelId) due = true;
            if (!due) return null;
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(NetworkLoop.UpdateVars);
            writer.Write(m_NetId);
            bool wrote = false;
            foreach (NetworkBehaviour behaviour in list)
            {
                if (behaviour.GetDirtyChannel() != channelId)
                {
                    behaviour.OnSerialize(writer, false);
                    continue;
                }
                if (behaviour.OnSerialize(writer, false))
                {
                    behaviour.ClearAllDirtyBits();
                    wrote = true;
                }
            }
            if (!wrote) return null;
            writer.FinishMessage();
            return writer.ToArray();
        }
    }
}
