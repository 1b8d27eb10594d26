// Stand-in for UnityEngine's immediate-mode GUI and gizmos: GUI, GUIStyle, Gizmos (nothing is drawn).
namespace UnityEngine
{
    public class GUI
    {
        public static void Box(Rect position, string text) { }

        public static string TextArea(Rect position, string text) { return text; }
    }

    public class GUIStyle
    {
    }

    public class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }

        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
