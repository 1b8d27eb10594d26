// Stand-in for UnityEngine.VR: no headset is present.
namespace UnityEngine.VR
{
    public static class VRSettings
    {
        public static bool enabled { get { return false; } }
    }
}
