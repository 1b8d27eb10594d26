// Stand-in for UnityEngine.Networking.NetworkServer: the server state the scripts read, spawning and messages to clients.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
    {
        static bool s_Active;
        static uint s_NextNetId = 1;
        static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        // False until a server is started.
        public static bool active { get { return s_Active; } }

        // The peer transport (listening for clients) is not part of this stand-in yet.
        internal static void Listen(int port)
        {
            s_Active = true;
        }

        internal static void Shutdown()
        {
            s_Active = false;
            s_Objects.Clear();
        }

        internal static NetworkIdentity FindLocalObject(NetworkInstanceId netId)
        {
            NetworkIdentity identity;
            s_Objects.TryGetValue(netId, out identity);
            return identity;
        }

        // Gives the object its network id and starts it on the server; the clients create it from its registered prefab.
        public static void Spawn(GameObject obj)
        {
            if (!s_Active)
            {
                Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
                return;
            }
            NetworkInstanceId netId = new NetworkInstanceId(s_NextNetId++);
            s_Objects[netId] = identity;
            identity.OnStartServer(netId);
        }

        // Frames the message (length, type, body) for every connected client; with no peer transport there are none.
        public static bool SendToAll(short msgType, MessageBase msg)
        {
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(msgType);
            msg.Serialize(writer);
            writer.FinishMessage();
            return true;
        }
    }
}
