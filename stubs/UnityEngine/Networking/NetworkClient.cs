// Stand-in for UnityEngine.Networking.NetworkClient: connects to a server over TCP, hands its messages to ClientScene
// (spawns, state, destroys) and to the handlers registered for custom message types, and sends commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    // A received message as a handler gets it: a reader at the start of its body.
    public class NetworkMessage
    {
        internal NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }
    }

    public class NetworkClient
    {
        // UNet tries to connect for a while before it gives up (the menu drops a join after 5 s).
        const double k_ConnectSeconds = 10;

        static bool s_Active;
        static NetworkClient s_Client;

        string m_ServerIp;
        int m_ServerPort;
        NetworkConnection m_Connection;
        readonly Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();

        // Set by the connecting thread, taken over by the main thread.
        readonly object m_Lock = new object();
        TcpClient m_Trying;
        Peer m_Connected;
        bool m_Failed;
        bool m_Stopped;

        // False until a client is started; true from then on, also while it is still connecting.
        public static bool active { get { return s_Active; } }

        public NetworkConnection connection { get { return m_Connection; } }

        public bool isConnected { get { return m_Connection != null; } }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            m_Handlers[msgType] = handler;
        }

        internal void Connect(string serverIp, int serverPort)
        {
            m_ServerIp = serverIp;
            m_ServerPort = serverPort;
            s_Client = this;
            s_Active = true;
            Thread connector = new Thread(TryConnect);
            connector.IsBackground = true;
            connector.Name = "UNet connect";
            connector.Start();
        }

        // Until the server answers or the time is up; a refused or unknown address is tried again.
        void TryConnect()
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (true)
            {
                TcpClient tcp = new TcpClient();
                lock (m_Lock)
                {
                    if (m_Stopped) return;
                    m_Trying = tcp;
                }
                try
                {
                    tcp.Connect(m_ServerIp, m_ServerPort);
                    Peer peer = new Peer(tcp);
                    lock (m_Lock)
                    {
                        if (m_Stopped) peer.Close();
                        else m_Connected = peer;
                    }
                    return;
                }
                catch (Exception)
                {
                    tcp.Close();
                }
                if (clock.Elapsed.TotalSeconds > k_ConnectSeconds)
                {
                    lock (m_Lock) m_Failed = true;
                    return;
                }
                Thread.Sleep(250);
            }
        }

        internal void Shutdown()
        {
            lock (m_Lock)
            {
                m_Stopped = true;
                if (m_Trying != null) m_Trying.Close();
                if (m_Connected != null) m_Connected.Close();
            }
            if (m_Connection != null) m_Connection.m_Peer.Close();
            m_Connection = null;
            if (s_Client == this) s_Client = null;
            s_Active = s_Client != null;
        }

        internal static void ShutdownAll()
        {
            if (s_Client != null) s_Client.Shutdown();
        }

        // Frame start: the connection made or given up, the server's messages, the connection lost.
        internal static void ReceiveAll()
        {
            if (s_Client != null) s_Client.Pump();
        }

        void Pump()
        {
            NetworkManager manager = NetworkManager.singleton;
            if (m_Connection == null)
            {
                Peer peer;
                bool failed;
                lock (m_Lock)
                {
                    peer = m_Connected;
                    m_Connected = null;
                    failed = m_Failed;
                    m_Failed = false;
                }
                if (peer != null)
                {
                    m_Connection = new NetworkConnection(0, peer);
                    if (manager != null) manager.OnClientConnect(m_Connection);
                }
                else if (failed)
                {
                    Debug.LogError("Could not connect to " + m_ServerIp + ":" + m_ServerPort);
                    if (manager != null) manager.OnClientDisconnect(null);
                }
                if (m_Connection == null) return;
            }
            NetworkConnection conn = m_Connection;
            int channel;
            byte[] frame;
            while (s_Client == this && m_Connection == conn && conn.m_Peer.TryReceive(out channel, out frame))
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
            if (s_Client == this && m_Connection == conn && conn.m_Peer.lost)
            {
                conn.m_Peer.Close();
                m_Connection = null;
                if (manager != null) manager.OnClientDisconnect(conn);
            }
        }

        void Handle(NetworkConnection conn, byte[] frame)
        {
            NetworkReader reader = new NetworkReader(frame);
            reader.ReadUInt16();
            short msgType = reader.ReadInt16();
            switch (msgType)
            {
                case NetworkLoop.ObjectSpawn: ClientScene.OnObjectSpawn(reader); return;
                case NetworkLoop.ObjectSpawnScene: ClientScene.OnObjectSpawnScene(reader); return;
                case NetworkLoop.ObjectDestroy: ClientScene.OnObjectDestroy(reader); return;
                case NetworkLoop.UpdateVars: ClientScene.OnUpdateVars(reader); return;
            }
            NetworkMessageDelegate handler;
            if (m_Handlers.TryGetValue(msgType, out handler))
                handler(new NetworkMessage { reader = reader });
            else
                Debug.LogError("Unknown message ID " + msgType + " connId:" + conn.connectionId);
        }

        // Sends a finished frame to the server; false when this client has no connection.
        internal static bool SendToServer(byte[] bytes, int channelId)
        {
            return s_Client != null && s_Client.m_Connection != null && s_Client.m_Connection.SendFrame(bytes, channelId);
        }
    }
}
