/*
 * Describes a light-spot element read from an XML node: either a single point or, in spline mode,
 * a curve through knots sampled into evenly spaced points. Load sets defaults, parses the
 * attributes and, for type 0, builds the spline and its point list through AddKnot, Spline and
 * calcPoints. Render advances the blink timers by the given sync and computes a brightness per
 * point from the blink mode. It returns one LightSpotsPoint per light, with the position passed
 * through TM.get3Dpos and the colour packed into bytes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class Gobject
{
    string image;

    /// <summary>
    /// Per-point blink timers for spline mode; the length of 1024 caps how many spline points
    /// Render emits.
    /// </summary>
    float[] blinkmt = new float[1024];

    List<Vector3> knots;
    /// <summary>
    /// Sampled spline positions, filled only by calcPoints.
    /// </summary>
    public List<Vector3> points;

    Vector3 pos;

    int type;
    /// <summary>
    /// Blink shape: 0 steady, 1 half sine, 2 rising ramp, 3 falling ramp, 4 two short flashes per
    /// cycle.
    /// </summary>
    public int blink = 0;

    bool splinemode;
    /// <summary>
    /// Phase step between spline points: point i starts at -i*timeoff, so later points light later.
    /// Example: timeoff 0.1 starts point 3 at -0.3.
    /// </summary>
    float timeoff = 0;

    /// <summary>
    /// Timers climb to blinktime and then drop by blinktime+delaytime. Each cycle therefore spends
    /// delaytime below zero, which is dark in modes 1 to 3, and blinktime at or above zero.
    /// </summary>
    float blinktime;
    float delaytime;


    /// <summary>
    /// Target spacing between sampled points; calcPoints divides it by idetail and floors the
    /// result at 0.25.
    /// </summary>
    int spldist;

    /// <summary>
    /// Timer for the single-point case; spline points use blinkmt instead.
    /// </summary>
    float blinktimer = 0;

    float size;

    Spline spl;

    Color color;

    public Gobject()
    {
    }

    /// <summary>
    /// Appends a 2D knot with z 0 and resets every point timer to its staggered start.
    /// </summary>
    void AddKnot(float x, float y)
    {
        Vector3 k;

        k.x = x;
        k.y = y;
        k.z = 0;
        knots.Add(k);

        for (int i = 0; i < blinkmt.Length; i++) {
            blinkmt[i] = -i * timeoff;
        }
    }

    void SetType(int t)
    {
        type = t;
    }
    /// <summary>
    /// Walks each segment between neighbouring knots in Distance*5 substeps of 1/(dist+1) and keeps
    /// a sample each time the travelled distance uses up the remaining spacing. Example: knots 2
    /// apart give dist 10 and samples at t = 0, 1/11 … 9/11, so t never reaches 1 within a segment.
    /// The first sample is always kept because left starts at 0.
    /// </summary>
    void calcPoints(float idetail)
    {
        float dist = 0.25f;
        points = new List<Vector3>();
        float spacing = (float)spldist / idetail;
        if (spacing < 0.25) {
            spacing = 0.25f;
        }
        float left = 0;
        int knotCount = knots.Count;
        if (knotCount > 0) {
            Vector3 lastPos = knots[0];
            for (int i = 0; i < knotCount; i++) {
                if (i < knots.Count - 1) {
                    dist = Vector3.Distance(knots[i], knots[i + 1]) * 5;
                    float lerpPreStep = 1f / (dist + 1);
                    for (int j = 0; j < dist; j++) {
                        Vector3 point;
                        spl.GetPos(lerpPreStep * j, out point, i, 0.5f);

                        // The distance counter carries across segments, so spacing stays even at
                        // knot boundaries.
                        left -= Vector3.Distance(lastPos, point);

                        if (left <= 0) {
                            left += spacing;
                            points.Add(point);
                        }
                        lastPos = point;
                    }
                }
            }
        }
    }

    /// <summary>
    /// sync is the time step added to the timers on this call. Spline mode yields one
    /// LightSpotsPoint per sampled point; otherwise a single one is returned for the fixed
    /// position.
    /// </summary>
    public System.Collections.Generic.List<LightSpots.LightSpotsPoint> Render(float sync)
    {
        System.Collections.Generic.List<LightSpots.LightSpotsPoint> render = new System.Collections.Generic.List<LightSpots.LightSpotsPoint>();

        if (splinemode) {
            int k = 0;
            int pointCount = points.Count;
            // Being a do-while, the loop emits one light at pos with the single timer even when
            // there are no points.
            do {
                LightSpots.LightSpotsPoint np = new LightSpots.LightSpotsPoint();
                if (splinemode && pointCount > 0) {
                    blinkmt[k] += sync;
                    // Wrap example: with blinktime 1 and delaytime 1, a timer of 1.02 becomes
                    // -0.98, so the light stays dark for about a second.
                    if (blinkmt[k] >= blinktime) {
                        blinkmt[k] -= (blinktime + delaytime);
                    }
                    blinktimer = blinkmt[k];
                    np.pos = points[k];
                } else {
                    blinktimer += sync;
                    if (blinktimer >= blinktime) {
                        blinktimer -= (blinktime + delaytime);
                    }
                    np.pos = pos;
                }


                float blinkval = 1;
                switch (blink) {
                    case 0:
                        blinkval = 1;
                        break;
                    case 1:
                        if (blinktimer >= 0) {
                            blinkval = Mathf.Sin(blinktimer / blinktime * Mathf.PI);
                        } else {
                            blinkval = 0;
                        }
                        break;
                    case 2:
                        if (blinktimer >= 0) {
                            blinkval = blinktimer / blinktime;
                        } else {
                            blinkval = 0;
                        }
                        break;
                    case 3:
                        if (blinktimer >= 0) {
                            blinkval = 1 - (blinktimer / blinktime);
                        } else {
                            blinkval = 0;
                        }

                        break;
                    case 4:
                        if ((blinktimer >= 0) && (blinktimer <= delaytime)) {
                            blinkval = 1;
                        } else {
                            blinkval = 0;
                        }
                        // Second flash of mode 4. It appears only when blinktime exceeds
                        // 3*delaytime, because the timer wraps at blinktime. Example: blinktime 5
                        // and delaytime 0.5 light 0–0.5 and 1.5–2.0.
                        if ((blinktimer >= delaytime * 3) && (blinktimer <= delaytime * 4)) {
                            blinkval = 1;
                        }
                        break;
                }

                k++;

                np.pos = TM.get3Dpos(np.pos);
                // Spline points are pinned to height 0.1 after the transform; single points keep
                // the transformed height.
                np.pos.y = 0.1f;
                // Brightness goes into alpha, and the 0–1 colour channels are scaled to bytes.
                np.color.a = (byte)(blinkval * 255);
                np.color.r = (byte)(color.r * 255);
                np.color.g = (byte)(color.g * 255);
                np.color.b = (byte)(color.b * 255);
                np.size = size;

                render.Add(np);
            } while (k < pointCount && k < blinkmt.Length && splinemode);
        }

        if (!splinemode) {
            int k = 0;
            int pointCount = points.Count;


            LightSpots.LightSpotsPoint np = new LightSpots.LightSpotsPoint();
            if (splinemode && pointCount > 0) {
                blinkmt[k] += sync;
                if (blinkmt[k] >= blinktime) {
                    blinkmt[k] -= (blinktime + delaytime);
                }
                blinktimer = blinkmt[k];
                np.pos = points[k];
            } else {
                blinktimer += sync;
                if (blinktimer >= blinktime) {
                    blinktimer -= (blinktime + delaytime);
                }
                np.pos = pos;
            }


            // Starts at 0 here, so a blink value outside 0–4 gives a dark single light, while the
            // spline branch starts at 1 and stays lit.
            float blinkval = 0;
            switch (blink) {
                case 0:
                    blinkval = 1;
                    break;
                case 1:
                    if (blinktimer >= 0) {
                        blinkval = Mathf.Sin(blinktimer / blinktime * Mathf.PI);
                    } else {
                        blinkval = 0;
                    }
                    break;
                case 2:
                    if (blinktimer >= 0) {
                        blinkval = blinktimer / blinktime;
                    } else {
                        blinkval = 0;
                    }
                    break;
                case 3:
                    if (blinktimer >= 0) {
                        blinkval = 1 - (blinktimer / blinktime);
                    } else {
                        blinkval = 0;
                    }

                    break;
                case 4:
                    if ((blinktimer >= 0) && (blinktimer <= delaytime)) {
                        blinkval = 1;
                    } else {
                        blinkval = 0;
                    }
                    if ((blinktimer >= delaytime * 3) && (blinktimer <= delaytime * 4)) {
                        blinkval = 1;
                    }
                    break;
            }

            k++;
            np.pos = TM.get3Dpos(np.pos);
            np.size = size;
            np.color.a = (byte)(blinkval * 255);
            np.color.r = (byte)(color.r * 255);
            np.color.g = (byte)(color.g * 255);
            np.color.b = (byte)(color.b * 255);
            render.Add(np);
        }
        return render;
    }

    /// <summary>
    /// Scalar fields and timers are reset before parsing. Only type 0 reads the blink, spline and
    /// knot attributes; other types stay steady, non-spline lights of size 1 at the parsed
    /// position.
    /// </summary>
    public void Load(XmlNode node, float idetail)
    {
        size = 1;
        type = 0;
        timeoff = 0;
        blink = 0;
        splinemode = false;
        blinktimer = 0;
        spldist = 50;

        for (int i = 0; i < blinkmt.Length; i++) {
            blinkmt[i] = -i * timeoff;
        }

        blinktime = 1;
        delaytime = 1;

        pos = Vector3.zero;
        type = int.Parse(node.Attributes["type"].Value);
        // Invariant culture makes '.' the decimal separator whatever the system locale.
        pos.x = float.Parse(node.Attributes["posx"].Value, System.Globalization.CultureInfo.InvariantCulture);
        pos.y = float.Parse(node.Attributes["posy"].Value, System.Globalization.CultureInfo.InvariantCulture);
        if (this.type == 0) // spotlight
        {
            size = 0.375f;
            blinktime = float.Parse(node.Attributes["blinktime"].Value, System.Globalization.CultureInfo.InvariantCulture);
            delaytime = float.Parse(node.Attributes["delaytime"].Value, System.Globalization.CultureInfo.InvariantCulture);
            timeoff = float.Parse(node.Attributes["timeoffset"].Value, System.Globalization.CultureInfo.InvariantCulture);

            for (int i = 0; i < blinkmt.Length; i++) {
                blinkmt[i] = -i * timeoff;
            }
            blink = int.Parse(node.Attributes["blink"].Value);
            spldist = int.Parse(node.Attributes["spldist"].Value);
            splinemode = int.Parse(node.Attributes["splinemode"].Value) > 0;
            image = node.Attributes["tex"].Value;
            // The default tint is two parts white to one part yellow. A texture name containing
            // blue, red, green or yellow overrides it, and any other name doubles the size to
            // 0.75.
            color = (Color.white * 2 + Color.yellow) / 3;
            color.a = 1;
            if (image.Contains("blue")) {
                color = Color.blue;
            } else if (image.Contains("red")) {
                color = Color.red;
            } else if (image.Contains("green")) {
                color = Color.green;
            } else if (image.Contains("yellow")) {
                color = Color.yellow;
            } else {
                size *= 2;
            }
            int knotCount = int.Parse(node.Attributes["knotsnum"].Value);
            string ks = node.InnerText;
            knots = new List<Vector3>();
            char[] delim = { ' ', '\n', '\t', ',' };
            // Knot text is split on spaces, newlines, tabs and commas with empty entries dropped,
            // then read as x,y pairs. knotsnum pairs are consumed, and each coordinate is
            // multiplied by idetail.
            var coords = ks.Split(delim, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < knotCount; i++) {
                float x = (float.Parse(coords[i * 2], System.Globalization.CultureInfo.InvariantCulture)) * idetail;
                float y = (float.Parse(coords[i * 2 + 1], System.Globalization.CultureInfo.InvariantCulture)) * idetail;
                AddKnot(x, y);
            }
            spl = new Spline(ref knots);
            // Called with 1, so the spacing equals spldist in the same units as the idetail-scaled
            // knots.
            calcPoints(1f);
        }
    }
}
