// Stand-in for UnityEngine.Networking.NetworkCRC: the network scripts and their channels, as registered by them.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkCRC
    {
        internal static readonly Dictionary<string, int> scripts = new Dictionary<string, int>();

        public static void RegisterBehaviour(string name, int channel)
        {
            scripts[name] = channel;
        }
    }
}
