// Stand-in for Unity Standard Assets' cross-platform input: MMServer imports the namespace and uses none of it.
namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
    }
}
