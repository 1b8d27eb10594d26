/*
 * Builds one road of an airfield as a polyline and finds where it crosses other roads. Load reads
 * attributes and knots from an XML node, and calcPoints expands the knots through Spline into
 * dense points, per-segment lengths and a bounding box. After every road is loaded, SearchContacts
 * or SearchContactsForTaxicar fills crosses by testing segments against other roads' segments.
 * SearchCrosspairs must then run on every road to link each crossing to its mirror record on the
 * other road. Runways also collect the other runways that their extended or actual centrelines
 * cross.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class Road
{
    /// <summary>
    /// One crossing, between segment thisidx of thisroad and segment crossidx of cross, at contact.
    /// pair is the record for the same crossing stored on the other road, set by SearchCrosspairs.
    /// </summary>
    public class Cross_t
    {
        public int thisidx;
        public int crossidx;
        public Road cross;
        public Road thisroad;
        public Vector3 contact;
        public Cross_t pair;
    }
    public class Knots_t
    {
        public Vector3 pos;
        public Vector3 gatedir;
        public GATE_TYPE gatetype;
        public string gateroad;
        public List<Road> gateroads;
    }
    public enum GATE_TYPE
    {
        GT_NONE,
        GT_2WAY,
        GT_FORWARD,
        GT_BACKWARD
    }
    public enum ROAD_DIR
    {
        RD_ALL,
        RD_FORWARD,
        RD_BACKWARD
    }
    public int landcnt;
    private Game gmd;
    /// <summary>
    /// Bounds of points in x and y only, set by calcBoundingBox and read by PreIntersect.
    /// </summary>
    private Vector3 _bbmin;
    private Vector3 _bbmax;
    /// <summary>
    /// Read from XML in feet, and only when Settings.PRO_VERSION is set. getLen converts it with
    /// TM.feetToPx and subtracts it.
    /// </summary>
    public float displaced_treshold;
    private Spline spl;
    public List<Knots_t> knots;
    /// <summary>
    /// knotspos holds the knot positions and is the same list the Spline reads. points is the dense
    /// polyline, and pdist[i] is the distance from points[i] to points[i+1].
    /// </summary>
    public List<Vector3> knotspos;
    public List<Vector3> points;
    public List<float> pdist;
    /// <summary>
    /// Filled only for runways: the first-to-last heading and three further headings 90 degrees
    /// apart, each wrapped below 360.
    /// </summary>
    public float[] runwayheading = new float[4];
    public List<Cross_t> crosses;
    public List<Road> runwaycross;
    public List<Road> runwaycrossclose;
    public string filter;
    public string name;
    public string sayname;
    public int netidx;
    public bool roundflag;
    public bool locked;
    public bool globallock;
    public Airplane glplane;
    /// <summary>
    /// Number of spline points inserted between each pair of neighbouring knots.
    /// </summary>
    private int detail;
    public ROAD_DIR dir;
    private float tangent;
    public float runwayseptimer;
    public Airplane runwaysepplane;
    /// <summary>
    /// DISABLE shares LIGHT's value 0, so a parsed 0 is both; MEDIUM is 1 and NOLIMIT is 2.
    /// </summary>
    public enum TERMLIMITS
    {
        LIGHT,
        DISABLE = LIGHT,
        MEDIUM,
        NOLIMIT
    }
    /// <summary>
    /// Load casts the XML integer straight to this enum, so stored files depend on this order,
    /// running from 0 (RT_TAXIWAY) to 9 (RT_RUNWAY_END).
    /// </summary>
    public enum ROAD_TYPE
    {
        RT_TAXIWAY,
        RT_TERMINAL,
        RT_RUNWAY,
        RT_TAXIWAY_PARKING,
        RT_TAXICAR,
        RT_TRAFFIC,
        RT_AIRWAY_INCOMING,
        RT_AIRWAY_OUTGOING,
        RT_GROUNDALL,
        RT_RUNWAY_END,
    };
    public ROAD_TYPE type;
    public float width;
    public TERMLIMITS termlimit;
    public Road()
    {
        displaced_treshold = 0;
        gmd = Game.instance;
        knots = new List<Knots_t>();
        runwaycross = new List<Road>();
        runwaycrossclose = new List<Road>();
        width = 10;
        detail = 10;
        tangent = 0.5f;
        type = ROAD_TYPE.RT_TAXIWAY;
        roundflag = false;
        glplane = null;
        runwayseptimer = 0;
        runwaysepplane = null;
        dir = ROAD_DIR.RD_ALL;
        locked = false;
        globallock = false;
        filter = null;
        termlimit = TERMLIMITS.NOLIMIT;
    }

    /// <summary>
    /// Extends the line from the last point through points[0] by dist past points[0], with z forced
    /// to 0. Example: first (0,0), last (100,0), dist 50 gives (-50,0). If both ends coincide,
    /// Normalize yields zero and the result is points[0].
    /// </summary>
    public Vector3 getIncomingPos(float dist)
    {
        Vector3 vec = points[0] - points[points.Count - 1];
        vec.z = 0;
        vec.Normalize();
        Vector3 pos = points[0] + vec * dist;
        pos.z = 0;
        return pos;
    }

    /// <summary>
    /// Uses the same direction as getIncomingPos but steps dist past the last point, so the earlier
    /// example gives (150,0). Both are used together to extend a runway past each end.
    /// </summary>
    public Vector3 getInvIncomingPos(float dist)
    {
        Vector3 vec = points[0] - points[points.Count - 1];
        vec.z = 0;
        vec.Normalize();
        Vector3 pos = points[points.Count - 1] - vec * dist;
        pos.z = 0;
        return pos;
    }

    /// <summary>
    /// Returns false at the first active airplane with _alt above 0 for which TM.dxy between the
    /// approach point and its _pos is below radius.
    /// </summary>
    public bool isIncomingClear(float dist, float radius)
    {
        Vector3 pos = getIncomingPos(dist);

        for (int n = gmd.airplanes.Count, i = 0; i < n; i++)
        {
            Airplane a = gmd.airplanes[i];
            if (a._active && a._alt > 0 && TM.dxy(ref pos, ref a._pos) < radius) return false;
        }
        return true;
    }

    /// <summary>
    /// Linear scan by 3D distance. Returns null when crosses is empty, or when no contact is nearer
    /// than 1e8. crosses must already be built.
    /// </summary>
    Cross_t getClosestCross(Vector3 p)
    {
        Cross_t ct = null;
        float nearest = 100000000;

        for (int n = crosses.Count, i = 0; i < n; i++)
        {
            float dist = Vector3.Distance(p, crosses[i].contact);
            if (dist < nearest)
            {
                nearest = dist;
                ct = crosses[i];
            }
        }
        return ct;
    }

    /// <summary>
    /// A null gateroad is stored as an empty string, and every knot gets its own empty gateroads
    /// list.
    /// </summary>
    void AddKnot(float x, float y, float z, GATE_TYPE gatet, string gater)
    {
        Knots_t k = new Knots_t();
        k.pos.x = x;
        k.pos.y = y;
        k.pos.z = z;
        k.gatetype = gatet;
        if (gater != null) k.gateroad = gater; else k.gateroad = string.Empty;
        k.gateroads = new List<Road>();
        knots.Add(k);
    }
    void SelectKnot(float x, float y)
    {

    }
    void SetName(string n)
    {
        name = n;
    }
    void SetType(ROAD_TYPE t)
    {
        type = t;
    }
    void DeleteKnot(int knot)
    {

    }
    void SliceKnot(int knot)
    {

    }
    /// <summary>
    /// Cheap box test run before the per-segment checks. It returns true when r's box lies inside
    /// this box. Otherwise it returns false when the boxes are apart on x or on y, and true when
    /// they overlap.
    /// </summary>
    bool PreIntersect(Road r)
    {
        if (r._bbmin.x >= _bbmin.x && r._bbmax.x <= _bbmax.x &&
            r._bbmin.y >= _bbmin.y && r._bbmax.y <= _bbmax.y)
        {
            return true;
        }

        if (_bbmax.x < r._bbmin.x || _bbmin.x > r._bbmax.x)
        {
            return false;
        }
        if (_bbmax.y < r._bbmin.y || _bbmin.y > r._bbmax.y)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// With no points, the previous bounds are left as they were. z is not tracked.
    /// </summary>
    void calcBoundingBox()
    {
        int n = points.Count;
        if (n <= 0) return;

        _bbmin = points[0];
        _bbmax = points[0];

        for (int i = 1; i < n; i++)
        {
            if (_bbmin.x > points[i].x)
            {
                _bbmin.x = points[i].x;
            }
            if (_bbmin.y > points[i].y)
            {
                _bbmin.y = points[i].y;
            }
            if (_bbmax.x < points[i].x)
            {
                _bbmax.x = points[i].x;
            }
            if (_bbmax.y < points[i].y)
            {
                _bbmax.y = points[i].y;
            }
        }
    }

    /// <summary>
    /// Runs only on taxicar roads and rebuilds crosses against terminal roads only. Each own
    /// segment i (points i to i+1) is tested against every segment l of each terminal road that
    /// passes PreIntersect. Every hit adds its own record, so a road that meets another twice gets
    /// two records.
    /// </summary>
    public void SearchContactsForTaxicar(Airfield airfield)
    {
        if (type != ROAD_TYPE.RT_TAXICAR) return;

        crosses = new List<Cross_t>();
        Vector3 pos;
        // This is the segment count, so a road with a single point adds no crossings.
        int pointsnum = points.Count - 1;
        int roadsnum = airfield.roads.Count;
        for (int i = 0; i < pointsnum; i++)
        {
            for (int j = 0; j < roadsnum; j++)
            {
                Road r = airfield.roads[j];
                if (r.type == ROAD_TYPE.RT_TERMINAL)
                {
                    if (PreIntersect(r))
                    {
                        for (int k = r.points.Count - 1, l = 0; l < k; l++)
                        {
                            if (TM.SegmentIntersect(points[i], points[i + 1], r.points[l], r.points[l + 1], out pos))
                            {
                                Cross_t ct = new Cross_t();
                                ct.thisidx = i;
                                ct.crossidx = l;
                                ct.cross = r;
                                ct.thisroad = this;
                                ct.contact = pos;
                                crosses.Add(ct);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Taxicar, traffic and both airway road types keep their previous crosses. Other types test
    /// their segments against every road except themselves and those four types. Terminal roads
    /// therefore never record taxicar crossings, so taxicar crossings find no pair in
    /// SearchCrosspairs.
    /// </summary>
    public void SearchContacts(Airfield airfield)
    {
        if (type == ROAD_TYPE.RT_TAXICAR) return;
        if (type == ROAD_TYPE.RT_TRAFFIC) return;
        if (type == ROAD_TYPE.RT_AIRWAY_INCOMING) return;
        if (type == ROAD_TYPE.RT_AIRWAY_OUTGOING) return;

        crosses = new List<Cross_t>();
        Vector3 pos;
        int pointsnum = points.Count - 1;
        int roadsnum = airfield.roads.Count;

        for (int i = 0; i < pointsnum; i++)
        {
            for (int j = 0; j < roadsnum; j++)
            {
                Road r = airfield.roads[j];
                if (r.type == ROAD_TYPE.RT_AIRWAY_INCOMING) continue;
                if (r.type == ROAD_TYPE.RT_AIRWAY_OUTGOING) continue;
                if (r.type == ROAD_TYPE.RT_TRAFFIC) continue;
                if (r.type == ROAD_TYPE.RT_TAXICAR) continue;
                if (r == this) continue;
                {
                    if (PreIntersect(r))
                    {
                        for (int k = r.points.Count - 1, l = 0; l < k; l++)
                        {
                            if (TM.SegmentIntersect(points[i], points[i + 1], r.points[l], r.points[l + 1], out pos))
                            {
                                Cross_t ct = new Cross_t();
                                ct.thisidx = i;
                                ct.crossidx = l;
                                ct.cross = r;
                                ct.thisroad = this;
                                ct.contact = pos;
                                crosses.Add(ct);
                            }
                        }
                    }
                }
            }
        }

        // For runways, runwaycross collects other runways whose centrelines, each extended 5 miles
        // past both ends, intersect. The knot headings must differ by more than 5 and less than
        // 175 degrees. Nearly parallel or opposite runways are only logged as a warning.
        if (type == ROAD_TYPE.RT_RUNWAY)
        {
            runwaycross = new List<Road>();
            Vector3 p1 = getInvIncomingPos(TM.feetToPx(TM.milesToFeet(5)));
            Vector3 p2 = getIncomingPos(TM.feetToPx(TM.milesToFeet(5)));

            for (int i = 0; i < roadsnum; i++)
            {
                if (this == airfield.roads[i]) continue;
                if (airfield.roads[i].type != ROAD_TYPE.RT_RUNWAY) continue;
                Vector3 op1 = airfield.roads[i].getInvIncomingPos(TM.feetToPx(TM.milesToFeet(5)));
                Vector3 op2 = airfield.roads[i].getIncomingPos(TM.feetToPx(TM.milesToFeet(5)));

                float rdir1 = TM.CalcDir(knots[0].pos, knots[knots.Count - 1].pos);
                float rdir2 = TM.CalcDir(airfield.roads[i].knots[0].pos, airfield.roads[i].knots[airfield.roads[i].knots.Count - 1].pos);

                if (TM.SegmentIntersect(p1, p2, op1, op2))
                {
                    if (Mathf.Abs(TM.DeltaAngle(rdir1, rdir2)) > 5 && Mathf.Abs(TM.DeltaAngle(rdir1, rdir2)) < 175)
                    {
                        runwaycross.Add(airfield.roads[i]);
                    }
                    else
                    {
                        Debug.LogWarning("RUNWAY CROSS ERROR: " + name + " x " + airfield.roads[i].name);
                    }
                }
            }

            // runwaycrossclose collects other runways whose plain first-to-last segments
            // intersect, and whose heading difference has a magnitude above 1 and below 90
            // degrees. A magnitude of 120 is not added.
            runwaycrossclose = new List<Road>();
            p1 = points[0];
            p2 = points[points.Count - 1];
            float d = TM.CalcDir(p1, p2);
            
            for (int i = 0; i < roadsnum; i++)
            {
                if (this == airfield.roads[i]) continue;
                if (airfield.roads[i].type != ROAD_TYPE.RT_RUNWAY) continue;
                Vector3 op1 = airfield.roads[i].points[0];
                Vector3 op2 = airfield.roads[i].points[airfield.roads[i].points.Count - 1];

                float d2 = TM.CalcDir(op1, op2);
                if (Mathf.Abs(TM.DeltaAngle(d2, d)) > 1 && Mathf.Abs(TM.DeltaAngle(d2, d)) < 90 )
                {
                    if (TM.SegmentIntersect(p1, p2, op1, op2))
                    {
                        runwaycrossclose.Add(airfield.roads[i]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each crossing, scans the other road's crosses for the record whose thisidx equals this
    /// crossidx and whose cross is this road. The first match wins. pair is reset to null first and
    /// stays null when there is no mirror. The other road's crosses must already be built.
    /// </summary>
    public void SearchCrosspairs()
    {
        if (crosses != null)
        {
            for (int n = crosses.Count, i = 0; i < n; i++)
            {
                Cross_t ct = crosses[i];
                ct.pair = null;
                for (int n1 = ct.cross.crosses.Count, i1 = 0; i1 < n1 && ct.pair == null; i1++)
                {
                    if (ct.cross.crosses[i1].thisroad == ct.cross && ct.cross.crosses[i1].thisidx == ct.crossidx && ct.cross.crosses[i1].cross == ct.thisroad)
                    {
                        ct.pair = ct.cross.crosses[i1];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every knot is followed by detail spline points at t = k/(detail+1), except the last knot.
    /// Example: 3 knots with detail 10 give 3 + 2*10 = 23 points.
    /// </summary>
    void calcPoints()
    {
        points = new List<Vector3>();
        knotspos = new List<Vector3>();
        pdist = new List<float>();
        Vector3 pos;

        int knotCount = knots.Count;
        for (int i = 0; i < knotCount; i++)
        {
            knotspos.Add(knots[i].pos);
        }

        // Spline keeps this very list rather than a copy.
        spl = new Spline(ref knotspos);

        float currdetail = 1.0f / (detail + 1);

        for (int i = 0; i < knotCount; i++)
        {
            points.Add(knotspos[i]);
            {
                if (i < knots.Count - 1)
                {
                    for (int j = 0; j < detail; j++)
                    {
                        spl.GetPos(currdetail * (j + 1), out pos, i, tangent);
                        points.Add(pos);
                    }
                }
            }
        }

        for (int i = 0, n = points.Count - 1; i < n; i++)
        {
            pdist.Add(Vector3.Distance(points[i], points[i + 1]));
        }
        // The trailing zero makes pdist the same length as points, so Router can index it by point
        // index.
        pdist.Add(0);

        calcBoundingBox();
    }

    /// <summary>
    /// Sums TM.dxy over consecutive points, then subtracts the converted displaced_treshold.
    /// </summary>
    public float getLen()
    {
        float _len = 0;
        for (int i = 0; i < points.Count - 1; i++)
        {
            _len += TM.dxy(points[i], points[i + 1]);
        }
        return _len - TM.feetToPx(displaced_treshold);
    }

    /// <summary>
    /// The attributes name, filter, type, width, detail, direction, knotsnum, and x, y, z, gatetype
    /// and gateroad on each knot are read without null checks. termlimit applies only to terminal
    /// roads and only when present.
    /// </summary>
    public void Load(XmlNode obj)
    {
        SetName(obj.Attributes["name"].Value);
        filter = obj.Attributes["filter"].Value;
        SetType((ROAD_TYPE)int.Parse(obj.Attributes["type"].Value));
        width = float.Parse(obj.Attributes["width"].Value);
        detail = int.Parse(obj.Attributes["detail"].Value);
        tangent = 0.5f;
        dir = (ROAD_DIR)int.Parse(obj.Attributes["direction"].Value);
        if (type == ROAD_TYPE.RT_TERMINAL && obj.Attributes["termlimit"] != null) termlimit = (TERMLIMITS)int.Parse(obj.Attributes["termlimit"].Value);
        if (TM.s2i(obj, "roundflag") > 0) roundflag = true;
        else roundflag = false;

        // Knots come from the first knotsnum child nodes in order, so the node needs at least that
        // many children.
        int knotCount = int.Parse(obj.Attributes["knotsnum"].Value);

        for (int i = 0; i < knotCount; i++)
        {
            XmlNode knt = obj.ChildNodes[i];
            float kx = float.Parse(knt.Attributes["x"].Value);
            float ky = float.Parse(knt.Attributes["y"].Value);
            float kz = float.Parse(knt.Attributes["z"].Value);
            int kt = int.Parse(knt.Attributes["gatetype"].Value);
            string gtr = knt.Attributes["gateroad"].Value;

            // x and y are scaled by Airfield.detail, while z is left unscaled.
            AddKnot(kx * Airfield.detail, ky * Airfield.detail, kz, (GATE_TYPE)kt, gtr);
        }

        string gates = null;
        if (obj.Attributes["gates"] != null) gates = obj.Attributes["gates"].Value;

        // An optional gates string overrides each knot's gatetype by the character's offset from
        // '0'. "0210" gives GT_NONE, GT_FORWARD, GT_2WAY, GT_NONE. A string shorter than knotsnum
        // is ignored.
        if (gates != null && gates.Length >= knotCount)
        {
            for (int i = 0; i < knotCount; i++)
            {
                knots[i].gatetype = (GATE_TYPE)(gates[i] - '0');
            }
        }

        // With no knots, points, pdist and the bounds remain unset.
        if (knotCount > 0)
        {
            calcPoints();
        }

        // Taxiway names of up to 5 characters are spelled out: digits through
        // TowerSpeak.saynumbers, letters of either case through TowerSpeak.abc. Other characters
        // are skipped, and longer names give "INVALID!".
        if (type == ROAD_TYPE.RT_TAXIWAY)
        {
            sayname = string.Empty;
            if (name.Length > 5)
            {
                sayname = "INVALID!";
            }
            else
            {
                for (int i = 0; i < name.Length; i++)
                {
                    if (name[i] >= '0' && name[i] <= '9')
                    {
                        sayname += TowerSpeak.saynumbers[name[i] - '0'] + " ";
                    }
                    if (name[i] >= 'a' && name[i] <= 'z')
                    {
                        sayname += TowerSpeak.abc[name[i] - 'a'] + " ";
                    }
                    if (name[i] >= 'A' && name[i] <= 'Z')
                    {
                        sayname += TowerSpeak.abc[name[i] - 'A'] + " ";
                    }
                }
            }
        }
        // Strips every space, including spaces inside the looked-up words. This runs before the
        // runway branch below, so runway text keeps its spaces.
        if (sayname != null)
        {
            sayname = sayname.Replace(" ", string.Empty);
        }

        // Runways get landcnt 1 and always RD_ALL, whatever direction the XML gave.
        if (type == ROAD_TYPE.RT_RUNWAY)
        {
            landcnt = 1;
            if (Settings.PRO_VERSION)
            {
                if (obj.Attributes["displaced_treshold"] != null)
                {
                    displaced_treshold = int.Parse(obj.Attributes["displaced_treshold"].Value);
                }
                else
                {
                    displaced_treshold = 0;
                }
                
            }
            else displaced_treshold = 0;
            
            dir = ROAD_DIR.RD_ALL;
            
            sayname = string.Empty;
            if (name.Length > 5)
            {
                sayname = "INVALID!";
            }
            else
            {
                // Digits are spoken and L, R and C become words. "27L" becomes saynumbers[2] + " "
                // + saynumbers[7] + " LEFT ".
                for (int i = 0; i < name.Length; i++)
                {
                    if (name[i] >= '0' && name[i] <= '9')
                    {
                        sayname += TowerSpeak.saynumbers[name[i] - '0'] + " ";
                    }
                    if (name[i] == 'L')
                    {
                        sayname += "LEFT ";
                    }
                    if (name[i] == 'R')
                    {
                        sayname += "RIGHT ";
                    }
                    if (name[i] == 'C')
                    {
                        sayname += "CENTER ";
                    }
                }
            }

            // Needs points, which exist only when knotsnum was above 0.
            float heading = TM.CalcDir(points[0], points[points.Count - 1]);
            runwayheading[0] = heading;
            runwayheading[1] = heading + 90;
            runwayheading[2] = heading + 180;
            runwayheading[3] = heading + 270;
            if (runwayheading[1] >= 360) runwayheading[1] -= 360;
            if (runwayheading[2] >= 360) runwayheading[2] -= 360;
            if (runwayheading[3] >= 360) runwayheading[3] -= 360;
        }
    }
}
