// Stand-in for UNet's transport under NetworkServer/NetworkClient: one TCP link per peer on this machine, and the
// per-frame pump the player loop calls, so that every message is handled on the main thread.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    // The frame loop's calls: Receive before the scripts run, Update after they ran (state changes go out).
    internal static class NetworkLoop
    {
        // A server or a client is running: the frames follow the clock, which both peers share.
        internal static bool active { get { return NetworkServer.active || NetworkClient.active; } }

        internal static void Receive()
        {
            NetworkServer.ReceiveAll();
            NetworkClient.ReceiveAll();
        }

        internal static void Update()
        {
            NetworkServer.UpdateObjects();
        }

        // A fresh start of the player (tests): no server, no client, no spawned or registered objects.
        internal static void Reset()
        {
            if (NetworkServer.active) NetworkServer.Shutdown();
            if (NetworkManager.singleton != null && NetworkManager.singleton.client != null) NetworkManager.singleton.StopClient();
            NetworkClient.ShutdownAll();
            ClientScene.DestroyAllClientObjects();
            ClientScene.prefabs.Clear();
            NetworkManager.singleton = null;
        }

        // Message types of UNet's own (MsgType) that these scripts make use of.
        internal const short ObjectDestroy = 1;
        internal const short ObjectSpawn = 3;
        internal const short Command = 5;
        internal const short UpdateVars = 8;
        internal const short ObjectSpawnScene = 10;
        internal const short Ready = 35;
    }

    // One TCP link. On the wire each message is its channel byte followed by the UNet frame (ushort body length,
    // short type, body). A background thread reads whole frames into a queue the main thread empties.
    internal sealed class Peer
    {
        readonly TcpClient m_Tcp;
        readonly NetworkStream m_Stream;
        readonly Queue<KeyValuePair<int, byte[]>> m_Inbox = new Queue<KeyValuePair<int, byte[]>>();
        volatile bool m_Lost;

        internal Peer(TcpClient tcp)
        {
            m_Tcp = tcp;
            m_Tcp.NoDelay = true;
            m_Stream = tcp.GetStream();
            Thread reader = new Thread(Read);
            reader.IsBackground = true;
            reader.Name = "UNet peer";
            reader.Start();
        }

        // The other side closed the link or it broke; the queue may still hold what came before.
        internal bool lost { get { return m_Lost; } }

        internal string address
        {
            get
            {
                try { return m_Tcp.Client.RemoteEndPoint.ToString(); }
                catch (Exception) { return "?"; }
            }
        }

        void Read()
        {
            try
            {
                byte[] head = new byte[5];
                while (true)
                {
                    if (!ReadExactly(head, 5)) break;
                    int length = head[1] | (head[2] << 8);
                    byte[] frame = new byte[length + 4];
                    Array.Copy(head, 1, frame, 0, 4);
                    byte[] body = new byte[length];
                    if (!ReadExactly(body, length)) break;
                    Array.Copy(body, 0, frame, 4, length);
                    lock (m_Inbox) m_Inbox.Enqueue(new KeyValuePair<int, byte[]>(head[0], frame));
                }
            }
            catch (Exception)
            {
            }
            m_Lost = true;
        }

        bool ReadExactly(byte[] buffer, int count)
        {
            int done = 0;
            while (done < count)
            {
                int n = m_Stream.Read(buffer, done, count - done);
                if (n <= 0) return false;
                done += n;
            }
            return true;
        }

        internal bool TryReceive(out int channel, out byte[] frame)
        {
            lock (m_Inbox)
            {
                if (m_Inbox.Count > 0)
                {
                    KeyValuePair<int, byte[]> next = m_Inbox.Dequeue();
                    channel = next.Key;
                    frame = next.Value;
                    return true;
                }
            }
            channel = 0;
            frame = null;
            return false;
        }

        internal bool Send(byte[] frame, int channel)
        {
            if (m_Lost) return false;
            byte[] bytes = new byte[frame.Length + 1];
            bytes[0] = (byte)channel;
            Array.Copy(frame, 0, bytes, 1, frame.Length);
            try
            {
                m_Stream.Write(bytes, 0, bytes.Length);
                return true;
            }
            catch (Exception)
            {
                m_Lost = true;
                return false;
            }
        }

        internal void Close()
        {
            m_Lost = true;
            try { m_Tcp.Close(); }
            catch (Exception) { }
        }
    }
}
