// Stand-in for UnityEngine.Networking.NetworkInstanceId: the id a server gives each spawned network object.
namespace UnityEngine.Networking
{
    public struct NetworkInstanceId
    {
        readonly uint m_Value;

        public NetworkInstanceId(uint value)
        {
            m_Value = value;
        }

        public uint Value { get { return m_Value; } }

        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) { return a.m_Value == b.m_Value; }

        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) { return a.m_Value != b.m_Value; }

        public override bool Equals(object obj) { return obj is NetworkInstanceId && ((NetworkInstanceId)obj).m_Value == m_Value; }

        public override int GetHashCode() { return (int)m_Value; }

        public override string ToString() { return m_Value.ToString(); }
    }
}
