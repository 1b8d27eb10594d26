// Stand-in for UNet's script attributes (UnityEngine.Networking): [SyncVar], [Command], [NetworkSettings].
using System;

namespace UnityEngine.Networking
{
    // Marks a field the server replicates; the hand-woven Network<field> property and OnSerialize do the work.
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    // Marks a method a client asks the server to run; the hand-woven CallCmd<name> sends it.
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
    }

    // Channel and send interval of a NetworkBehaviour; the hand-woven GetNetworkChannel/GetNetworkSendInterval return them.
    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkSettingsAttribute : Attribute
    {
        public int channel = 0;
        public float sendInterval = 0.1f;
    }
}
