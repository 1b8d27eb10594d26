// Stand-in for Unity Standard Assets' image effects: the camera effect components the scripts switch and tune.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public enum AAMode
    {
        FXAA3Console,
        SSAA,
        DLAA,
    }

    /// <summary>
    /// Holds only the mode; unlike the Standard Assets effect, it processes no camera image.
    /// </summary>
    public class Antialiasing : MonoBehaviour
    {
        public AAMode mode;
    }

    public class Bloom : MonoBehaviour
    {
        public float bloomIntensity;
    }

    public class DepthOfField : MonoBehaviour
    {
        public float focalLength;
        public float focalSize;
        public float aperture;
        public Transform focalTransform;
        public float maxBlurSize;
        public bool highResolution;
    }

    public class ScreenSpaceAmbientOcclusion : MonoBehaviour
    {
    }

    public class SunShafts : MonoBehaviour
    {
    }

    public class VignetteAndChromaticAberration : MonoBehaviour
    {
    }
}
