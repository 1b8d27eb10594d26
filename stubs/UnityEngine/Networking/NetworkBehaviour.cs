// Stand-in for UnityEngine.Networking.NetworkBehaviour: SyncVar dirty bits, the serialisation hooks and commands by hash.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        // Command hash -> the class that declares it and its invoker (filled by the hand-woven static constructors).
        static readonly Dictionary<int, KeyValuePair<Type, CmdDelegate>> s_CmdHandlers = new Dictionary<int, KeyValuePair<Type, CmdDelegate>>();

        [NonSerialized] uint m_SyncVarDirtyBits;
        [NonSerialized] float m_LastSendTime;
        [NonSerialized] NetworkIdentity m_MyView;

        NetworkIdentity myView
        {
            get
            {
                if (m_MyView == null) m_MyView = GetComponent<NetworkIdentity>();
                return m_MyView;
            }
        }

        public bool isServer { get { return myView.isServer; } }

        protected uint syncVarDirtyBits { get { return m_SyncVarDirtyBits; } }

        // A SyncVar changes only through its Network<field> property: a new value marks its bit dirty.
        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (EqualityComparer<T>.Default.Equals(value, fieldValue)) return;
            m_SyncVarDirtyBits |= dirtyBit;
            fieldValue = value;
        }

        // After the dirty fields have been sent; the send interval counts from now (game time, as UNet has it).
        public void ClearAllDirtyBits()
        {
            m_LastSendTime = Time.time;
            m_SyncVarDirtyBits = 0;
        }

        // The channel to send on when some SyncVar is dirty and the send interval has passed, else -1.
        internal int GetDirtyChannel()
        {
            if (Time.time - m_LastSendTime > GetNetworkSendInterval() && m_SyncVarDirtyBits != 0)
                return GetNetworkChannel();
            return -1;
        }

        // initialState: every field, no mask. Otherwise the dirty mask then the dirty fields; false when nothing was dirty.
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            if (!initialState) writer.WritePackedUInt32(0);
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (!initialState) reader.ReadPackedUInt32();
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual int GetNetworkChannel()
        {
            return 0;
        }

        public virtual float GetNetworkSendInterval()
        {
            return 0.1f;
        }

        // writer holds a whole command frame: short length placeholder, short 5, packed hash, netId, arguments.
        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
        {
            writer.FinishMessage();
            if (!NetworkClient.SendToServer(writer.ToArray(), channelId))
                Debug.LogError("Send command attempted with no client running [" + cmdName + "].");
        }

        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            s_CmdHandlers[cmdHash] = new KeyValuePair<Type, CmdDelegate>(invokeClass, func);
        }

        // Server side of a command frame: runs the registered invoker on the behaviour of the declaring class.
        internal static bool InvokeCommand(int cmdHash, NetworkIdentity target, NetworkReader reader)
        {
            KeyValuePair<Type, CmdDelegate> handler;
            if (!s_CmdHandlers.TryGetValue(cmdHash, out handler)) return false;
            foreach (NetworkBehaviour behaviour in target.GetComponents<NetworkBehaviour>())
            {
                if (handler.Key.IsInstanceOfType(behaviour))
                {
                    handler.Value(behaviour, reader);
                    return true;
                }
            }
            return false;
        }
    }
}
