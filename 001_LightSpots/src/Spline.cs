/*
 * Interpolates between knots with cubic Hermite curves whose tangents come from the neighbouring
 * knots. Road.calcPoints calls GetPos once per inserted point.
 */
using System.Collections.Generic;
using UnityEngine;

public class Spline
{
    private List<Vector3> knots;
    public Spline(ref List<Vector3> knotlist)
    {
        knots = knotlist;
    }

    /// <summary>
    /// s runs from 0 (knot kn) to 1 (knot kn+1), and kn+1 must exist. A missing neighbour at either
    /// end is replaced by the end knot. z is copied from knot kn.
    /// </summary>
    public void GetPos(float s, out Vector3 _out, int kn, float tangent)
    {
        _out.z = knots[kn].z;
        float ax = knots[kn].x;
        float ay = knots[kn].y;
        float bx = knots[kn + 1].x;
        float by = knots[kn + 1].y;
        float cx, cy;
        float dx, dy;
        if (kn + 2 >= knots.Count)
        {
            cx = knots[kn + 1].x;
            cy = knots[kn + 1].y;
        }
        else
        {
            cx = knots[kn + 2].x;
            cy = knots[kn + 2].y;
        }
        if (kn == 0)
        {
            dx = knots[kn].x;
            dy = knots[kn].y;
        }
        else
        {
            dx = knots[kn - 1].x;
            dy = knots[kn - 1].y;
        }
        float h00 = 2 * s * s * s - 3 * s * s + 1;
        float h01 = -2 * s * s * s + 3 * s * s;
        float h10 = s * s * s - 2 * s * s + s;
        float h11 = s * s * s - s * s;
        float mx1 = (bx - dx) * 0.5f;
        float mx2 = (cx - ax) * 0.5f;
        float my1 = (by - dy) * 0.5f;
        float my2 = (cy - ay) * 0.5f;
        _out.x = h00 * ax + h01 * bx + h10 * mx1 + h11 * mx2;
        _out.y = h00 * ay + h01 * by + h10 * my1 + h11 * my2;
    }
}
