// Stand-in for UnityEngine.Mesh: holds the vertex, triangle, uv and colour arrays set on it (nothing is drawn).
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        int[] m_triangles = new int[0];
        Vector2[] m_uv = new Vector2[0];
        Color32[] m_colors32 = new Color32[0];

        public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = (Vector3[])value.Clone(); } }
        public int[] triangles { get { return (int[])m_triangles.Clone(); } set { m_triangles = (int[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_uv.Clone(); } set { m_uv = (Vector2[])value.Clone(); } }
        public Color32[] colors32 { get { return (Color32[])m_colors32.Clone(); } set { m_colors32 = (Color32[])value.Clone(); } }

        public void Clear()
        {
            m_vertices = new Vector3[0];
            m_triangles = new int[0];
            m_uv = new Vector2[0];
            m_colors32 = new Color32[0];
        }

        public void MarkDynamic() { }

        // No bounds are kept: nothing reads them.
        public void RecalculateBounds() { }
    }
}
