// Stand-in for UnityEngine.Networking.NetworkConnection: one peer of a server or a client.
namespace UnityEngine.Networking
{
    public class NetworkConnection
    {
        public int connectionId;
        public string address;
    }
}
