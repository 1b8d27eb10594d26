// Stand-in for UnityEngine.Networking.NetworkServer: listens for clients over TCP, spawns objects to them, sends the
// dirty SyncVar state of its objects at their send intervals, runs the commands clients send, and sends messages.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
    {
        static bool s_Active;
        static uint s_NextNetId = 1;
        static int s_NextConnectionId = 1;
        static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
        static TcpListener s_Listener;
        // Links accepted on the listener's thread, taken over by the main thread.
        static readonly Queue<TcpClient> s_Accepted = new Queue<TcpClient>();

        // False until a server is started.
        public static bool active { get { return s_Active; } }

        // Listens on that address (every address when null or empty); false when the port cannot be had.
        internal static bool Listen(string address, int port)
        {
            IPAddress ip = string.IsNullOrEmpty(address) ? IPAddress.Any : IPAddress.Parse(address);
            TcpListener listener = new TcpListener(ip, port);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                Debug.LogError("Server listen on " + ip + ":" + port + " failed: " + e.Message);
                return false;
            }
            s_Listener = listener;
            s_Active = true;
            Accept(listener);
            return true;
        }

        static void Accept(TcpListener listener)
        {
            try
            {
                listener.BeginAcceptTcpClient(ar =>
                {
                    try
                    {
                        TcpClient tcp = listener.EndAcceptTcpClient(ar);
                        lock (s_Accepted) s_Accepted.Enqueue(tcp);
                    }
                    catch (Exception)
                    {
                        return; // the listener was stopped
                    }
                    Accept(listener);
                }, null);
            }
            catch (Exception)
            {
            }
        }

        // The server stops: the clients are dropped and the spawned objects forget their ids.
        internal static void Shutdown()
        {
            if (s_Listener != null) s_Listener.Stop();
            s_Listener = null;
            lock (s_Accepted)
            {
                foreach (TcpClient tcp in s_Accepted) tcp.Close();
                s_Accepted.Clear();
            }
            foreach (NetworkConnection conn in s_Connections) conn.m_Peer.Close();
            s_Connections.Clear();
            foreach (NetworkIdentity identity in s_Objects.Values)
                if (identity != null) identity.ResetNetwork();
            s_Objects.Clear();
            s_Active = false;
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
            foreach (NetworkConnection conn in s_Connections)
                if (conn.isReady) SendSpawn(conn, identity);
        }

        // The scene's network objects (those with a scene id, asleep until now) wake and are spawned.
        public static bool SpawnObjects()
        {
            if (!s_Active) return false;
            List<NetworkIdentity> found = new List<NetworkIdentity>();
            foreach (GameObject go in GameObject.s_all.ToArray())
            {
                if (go.m_destroyed) continue;
                NetworkIdentity identity = go.GetComponent<NetworkIdentity>();
                if (identity != null && identity.sceneId != 0 && !identity.isServer) found.Add(identity);
            }
            foreach (NetworkIdentity identity in found) identity.gameObject.SetActive(true);
            foreach (NetworkIdentity identity in found) Spawn(identity.gameObject);
            return true;
        }

        // A spawned object was destroyed on the server: the clients destroy theirs.
        internal static void UnSpawn(NetworkIdentity identity)
        {
            if (!s_Objects.Remove(identity.netId)) return;
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(NetworkLoop.ObjectDestroy);
            writer.Write(identity.netId);
            writer.FinishMessage();
            SendToReady(writer.ToArray(), 0);
        }

        // A spawn message with the object's whole state (OnSerialize with initialState).
        static void SendSpawn(NetworkConnection conn, NetworkIdentity identity)
        {
            NetworkWriter writer = new NetworkWriter();
            if (identity.sceneId != 0)
            {
                writer.StartMessage(NetworkLoop.ObjectSpawnScene);
                writer.Write(identity.netId);
                writer.WritePackedUInt32(identity.sceneId);
                writer.Write(identity.transform.position);
                writer.WriteBytesFull(identity.InitialState());
            }
            else
            {
                writer.StartMessage(NetworkLoop.ObjectSpawn);
                writer.Write(identity.netId);
                writer.Write(identity.assetId);
                writer.Write(identity.transform.position);
                writer.WriteBytesFull(identity.InitialState());
                Quaternion rot = identity.transform.rotation;
                writer.Write(rot.x);
                writer.Write(rot.y);
                writer.Write(rot.z);
                writer.Write(rot.w);
            }
            writer.FinishMessage();
            conn.SendFrame(writer.ToArray(), 0);
        }

        static void SendToReady(byte[] frame, int channelId)
        {
            foreach (NetworkConnection conn in s_Connections)
                if (conn.isReady) conn.SendFrame(frame, channelId);
        }

        // Sends the message (length, type, body) to every connected client.
        public static bool SendToAll(short msgType, MessageBase msg)
        {
            bool ok = true;
            foreach (NetworkConnection conn in s_Connections)
                ok &= conn.Send(msgType, msg, 0);
            return ok;
        }

        // Frame start: new clients, what the clients sent, clients that left.
        internal static void ReceiveAll()
        {
            if (!s_Active) return;
            while (true)
            {
                TcpClient tcp;
                lock (s_Accepted)
                {
                    if (s_Accepted.Count == 0) break;
                    tcp = s_Accepted.Dequeue();
                }
                NetworkConnection conn = new NetworkConnection(s_NextConnectionId++, new Peer(tcp));
                s_Connections.Add(conn);
                if (NetworkManager.singleton != null) NetworkManager.singleton.OnServerConnect(conn);
            }
            foreach (NetworkConnection conn in s_Connections.ToArray())
            {
                int channel;
                byte[] frame;
                while (s_Active && conn.m_Peer.TryReceive(out channel, out frame))
                {
                    try
                    {
                        Handle(conn, frame);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                if (s_Active && conn.m_Peer.lost && s_Connections.Remove(conn))
                {
                    conn.m_Peer.Close();
                    if (NetworkManager.singleton != null) NetworkManager.singleton.OnServerDisconnect(conn);
                }
            }
        }

        static void Handle(NetworkConnection conn, byte[] frame)
        {
            NetworkReader reader = new NetworkReader(frame);
            reader.ReadUInt16();
            short msgType = reader.ReadInt16();
            if (msgType == NetworkLoop.Command)
            {
                int cmdHash = (int)reader.ReadPackedUInt32();
                NetworkInstanceId netId = reader.ReadNetworkId();
                NetworkIdentity identity = FindLocalObject(netId);
                if (identity == null)
                    Debug.LogWarning("Instance not found when handling Command message [netId=" + netId + "]");
                else if (!NetworkBehaviour.InvokeCommand(cmdHash, identity, reader))
                    Debug.LogError("Found no receiver for incoming command [" + cmdHash + "] on " + identity.gameObject + ", the server and client should have the same NetworkBehaviour instances [netId=" + netId + "].");
            }
            else if (msgType == NetworkLoop.Ready)
            {
                // A client that (re)loaded its scene is sent every spawned object with its whole state.
                conn.isReady = true;
                foreach (NetworkIdentity identity in new List<NetworkIdentity>(s_Objects.Values))
                    if (identity != null) SendSpawn(conn, identity);
            }
        }

        // Frame end: each object whose behaviours have dirty SyncVars past their send interval sends them, per channel.
        internal static void UpdateObjects()
        {
            if (!s_Active) return;
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(s_Objects.Values))
            {
                if (identity == null) continue;
                for (int channel = 0; channel < NetworkManager.s_NumChannels; channel++)
                {
                    byte[] frame = identity.UpdateVars(channel);
                    if (frame != null) SendToReady(frame, channel);
                }
            }
        }
    }
}
