/*
 * Constructor takes a point list and a factor but stores neither.
 */
using UnityEngine;
using System.Collections.Generic;

public class Line
{
    public Line(List<Vector3> pts, int factor)
    {
    }

}
