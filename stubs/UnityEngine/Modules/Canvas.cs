// Stand-in for UnityEngine.Canvas (nothing is drawn).
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public float planeDistance { get; set; } = 100f;
        public Camera worldCamera { get; set; }
    }
}
