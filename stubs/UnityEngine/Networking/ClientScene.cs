// Stand-in for UnityEngine.Networking.ClientScene: the client's spawned objects (scene objects woken by their scene id,
// copies of registered prefabs), their state from the server, and the ready message that asks the server for them.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class ClientScene
    {
        // Registered prefabs by name; a spawned clone is matched by its name without "(Clone)".
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        public static void RegisterPrefab(GameObject prefab)
        {
            if (prefab.GetComponent<NetworkIdentity>() == null)
            {
                Debug.LogError("Could not register '" + prefab.name + "' since it contains no NetworkIdentity component");
                return;
            }
            prefabs[prefab.name] = prefab;
        }

        // Tells the server this client has its scene: the server sends every object it spawned, with its whole state.
        // Said again after a scene load, the objects of the new scene come.
        public static bool Ready(NetworkConnection conn)
        {
            if (conn == null)
            {
                Debug.LogError("Ready() called with invalid connection object: conn=null");
                return false;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(NetworkLoop.Ready);
            writer.FinishMessage();
            return conn.SendFrame(writer.ToArray(), 0);
        }

        internal static NetworkIdentity FindLocalObject(NetworkInstanceId netId)
        {
            NetworkIdentity identity;
            if (s_Objects.TryGetValue(netId, out identity) && identity == null)
            {
                s_Objects.Remove(netId);
                identity = null;
            }
            return identity;
        }

        // A scene object: the sleeping object of this scene with that scene id wakes, takes the state and the id.
        internal static void OnObjectSpawnScene(NetworkReader reader)
        {
            NetworkInstanceId netId = reader.ReadNetworkId();
            uint sceneId = reader.ReadPackedUInt32();
            Vector3 position = reader.ReadVector3();
            NetworkReader payload = new NetworkReader(reader.ReadBytesAndSize());
            NetworkIdentity identity = FindLocalObject(netId);
            if (identity != null)
            {
                identity.ApplyState(payload, true);
                return;
            }
            foreach (GameObject go in GameObject.s_all.ToArray())
            {
                if (go.m_destroyed) continue;
                NetworkIdentity candidate = go.GetComponent<NetworkIdentity>();
                if (candidate != null && candidate.sceneId == sceneId && !candidate.isClient)
                {
                    identity = candidate;
                    break;
                }
            }
            if (identity == null)
            {
                // The server's scene is not (or no longer) the one loaded here; a Ready after the next load brings it.
                Debug.LogWarning("Spawn scene object not found for " + sceneId);
                return;
            }
            Spawned(identity, netId, position, payload);
        }

        // A prefab copy: made from the prefab registered under that name.
        internal static void OnObjectSpawn(NetworkReader reader)
        {
            NetworkInstanceId netId = reader.ReadNetworkId();
            string assetId = reader.ReadString();
            Vector3 position = reader.ReadVector3();
            NetworkReader payload = new NetworkReader(reader.ReadBytesAndSize());
            Quaternion rotation = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            NetworkIdentity identity = FindLocalObject(netId);
            if (identity != null)
            {
                identity.ApplyState(payload, true);
                return;
            }
            GameObject prefab;
            if (!prefabs.TryGetValue(assetId, out prefab) || prefab == null)
            {
                Debug.LogError("Failed to spawn server object, did you forget to add it to the NetworkManager? assetId=" + assetId + " netId=" + netId);
                return;
            }
            GameObject go = (GameObject)Object.Instantiate(prefab, position, rotation);
            Spawned(go.GetComponent<NetworkIdentity>(), netId, position, payload);
        }

        static void Spawned(NetworkIdentity identity, NetworkInstanceId netId, Vector3 position, NetworkReader payload)
        {
            if (!identity.gameObject.activeSelf) identity.gameObject.SetActive(true);
            identity.transform.position = position;
            identity.ApplyState(payload, true);
            s_Objects[netId] = identity;
            identity.OnStartClient(netId);
        }

        internal static void OnObjectDestroy(NetworkReader reader)
        {
            NetworkIdentity identity = FindLocalObject(reader.ReadNetworkId());
            if (identity != null) Unspawn(identity);
        }

        internal static void OnUpdateVars(NetworkReader reader)
        {
            NetworkIdentity identity = FindLocalObject(reader.ReadNetworkId());
            if (identity != null) identity.ApplyState(reader, false);
        }

        // A scene object goes back to sleep (it can be spawned again), a prefab copy is destroyed.
        static void Unspawn(NetworkIdentity identity)
        {
            s_Objects.Remove(identity.netId);
            bool sceneObject = identity.sceneId != 0;
            identity.ResetNetwork();
            if (sceneObject) identity.gameObject.SetActive(false);
            else Object.Destroy(identity.gameObject);
        }

        // The client's copy was destroyed here (its scene went).
        internal static void Forget(NetworkIdentity identity)
        {
            NetworkIdentity known;
            if (s_Objects.TryGetValue(identity.netId, out known) && ReferenceEquals(known, identity))
                s_Objects.Remove(identity.netId);
        }

        // The client stops: every object it was sent goes.
        internal static void DestroyAllClientObjects()
        {
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(s_Objects.Values))
                if (identity != null) Unspawn(identity);
            s_Objects.Clear();
        }
    }
}
