// Stand-in for the Line2D asset: the line renderer component and its points, holding what RenderLine sets.
using System.Collections.Generic;
using UnityEngine;

namespace Line2D
{
    [System.Serializable]
    public class Line2DPoint
    {
        public Vector3 pos;
        public float width;
        public Color color;

        public Line2DPoint(Vector3 pos, float width, Color color)
        {
            this.pos = pos;
            this.width = width;
            this.color = color;
        }
    }

    /// <summary>
    /// Draws nothing headless; the update flags ask for the mesh to be rebuilt from points.
    /// </summary>
    public class Line2DRenderer : MonoBehaviour
    {
        public Color colorTint;
        public bool useWorldSpace;
        public List<Line2DPoint> points = new List<Line2DPoint>();
        public bool updateVerts, updateUvs, updateColors;
    }
}
