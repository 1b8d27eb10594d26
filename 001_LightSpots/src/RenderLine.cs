/*
 * Feeds the points list to a Line2DRenderer as a local-space line, where a point with negative z
 * ends a segment. Awake empties points and builds once. Callers fill points and call
 * SetupLineRenderer again to redraw. The base Renderer is disabled while there are no points.
 */
using UnityEngine;
using System.Collections.Generic;

public class RenderLine : MonoBehaviour {

	public Material mat;
	public List<Vector3> points;

    public Color color = Color.white;

    public float z = 5;
    public string camtag;
    public float width = 5;
    void Awake () {
        points.Clear();
        SetupLineRenderer();
    }

    public void SetupLineRenderer()
    {
        Line2D.Line2DRenderer render = GetComponent<Line2D.Line2DRenderer>();

        // Hides the renderer when the list is empty.
        GetComponent<Renderer>().enabled = points.Count>0;
        GetComponent<MeshRenderer>().material.color = color;
        if (render != null)
        {
            render.enabled = true;
            render.colorTint = color;
            render.useWorldSpace = false;
            render.points.Clear();
            
            bool broken = false;
            for (int n =0;n<points.Count;n++)
            {
                Vector3 p = points[n];
                

                // A zero-width copy is inserted before the point that follows a break.
                if (broken)
                {
                    render.points.Add(new Line2D.Line2DPoint(p,0, Color.white));
                    broken = false;
                }

                render.points.Add(new Line2D.Line2DPoint(p, width, Color.white));

                // For points A, B (z<0) and C, the output is A, B, B(0), C(0), C. The span from B
                // to C has zero width, which splits the line.
                if (p.z < 0 )
                {
                    broken = true;
                    render.points.Add(new Line2D.Line2DPoint(p,0, Color.white));
                }

            }
            render.updateVerts = render.updateUvs = render.updateColors = true;
        }
    }
}
