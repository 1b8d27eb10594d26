/*
 * Loads an airfield layout from XML into lists of roads (taxiways, runways, terminal stands,
 * incoming and outgoing airway lines) and map objects, then answers the routing questions the game
 * asks about it. The level-name constructor runs the full setup: it fetches the XML from asset
 * bundles or Resources, lets XMLLoad fill the lists, then derives the terminal center, builds the
 * gate list and numbers the roads. Runways and airways are paired by distances between their
 * endpoints. Terminals are handed out by matching the plane's name against each terminal's filter
 * and size limit. The terminals' locked and globallock flags are state shared across all planes
 * asking for a stand.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class Airfield
{
    /// <summary>
    /// Geographic reference point for convGeo2Vec; it is filled from the airport table only while
    /// the application is playing and otherwise stays 0.
    /// </summary>
    private float _centerlat;

    private float _centerlon;

    private Game gmd;

    public bool _lampon;

    /// <summary>
    /// Static, so the value parsed by the most recent XMLLoad applies to every Airfield instance
    /// and is what Gobject.Load receives.
    /// </summary>
    public static float detail;

    private float imgrot;

    /// <summary>
    /// Every loaded road except RT_TRAFFIC ones, so terminals and runways appear here as well as in
    /// their own lists.
    /// </summary>
    public List<Road> roads;

    public List<Road> runways;

    public List<Road> terminals;

    private List<Road> trafficroads;

    /// <summary>
    /// Taxiway knots with a gate type other than GT_NONE, filled by CreateGates.
    /// </summary>
    public List<Road.Knots_t> gates;

    public List<Gobject> objects;

    private int _w;

    private int _h;

    public int _alt;

    public int _gmtoffset;

    /// <summary>
    /// Terminal table read from the level's "_terminal" resource; XMLLoad maps each terminal's
    /// filter through it.
    /// </summary>
    private DatTerminals dat_terminals;

    private string code;

    /// <summary>
    /// Average of the last point of every terminal road.
    /// </summary>
    public Vector3 terminalcenter;

    public string callsign;

    /// <summary>
    /// Runways the settings allow; XMLLoad appends to this list and does not clear it.
    /// </summary>
    public List<Road> allowed_runways;

    public string xmlairfield;

    /// <summary>
    /// Parses the given XML text and nothing more: no geo center, terminal center, gates or road
    /// numbering are set up, and trash is only there to give this overload its own signature.
    /// </summary>
    public Airfield(string txt, bool trash)
    {
        XMLLoad(txt);
    }

    /// <summary>
    /// Full load of a level by name. The steps depend on their order, since terminals and roads
    /// only exist after XMLLoad.
    /// </summary>
    public Airfield(string lvlname)
    {
        if (Application.isPlaying)
        {
            gmd = Game.instance;
            gmd.datairports.GetAbsGeo(lvlname.ToUpper(), out _centerlon, out _centerlat);
        }
        allowed_runways = new List<Road>();
        string path = "airfields/" + lvlname;
        // Created before XMLLoad because XMLLoad looks up terminal filters in this table.
        dat_terminals = new DatTerminals("airfields/" + lvlname + "_terminal");
        Debug.Log("Load airfield: " + path);
        string xml = null;
        if (xml == null)
        {
            // Asset bundles are searched first; Resources is the fallback when no bundle holds the
            // text.
            xml = AssetsManager.SearchTextAssetInBundles(path);
        }
        if (xml == null)
        {
            TextAsset textAsset = (TextAsset)Resources.Load(path, typeof(TextAsset));
            xml = textAsset.text;
        }
        XMLLoad(xml);
        // Example: two terminals ending at (0,0,0) and (100,50,0) give a center of (50,25,0). With
        // no terminals the zero vector is divided by zero, which gives NaN components.
        terminalcenter = Vector3.zero;
        for (int i = 0; i < terminals.Count; i++)
        {
            terminalcenter += terminals[i].points[terminals[i].points.Count - 1];
        }
        terminalcenter /= terminals.Count;
        gates = new List<Road.Knots_t>();
        CreateGates();
        // Road numbering starts at 1, so netidx is the road's position in roads plus one.
        for (int j = 0; j < roads.Count; j++)
        {
            roads[j].netidx = j + 1;
        }
    }

    /// <summary>
    /// Finds contacts and crossings between roads. The airfield passed to the searches comes from
    /// the editor when not playing, from the game when gmd is set, and otherwise from MMBase.
    /// </summary>
    public void CreateCrosses()
    {
        Airfield airfield;
        if (!Application.isPlaying)
        {
            airfield = AirfieldEditor.instance.airfield;
        }
        else if (gmd != null)
        {
            airfield = gmd.airfield;
        }
        else
        {
            airfield = MMBase.instance.af;
        }
        // Three separate passes: each one runs over every road before the next pass starts.
        for (int i = 0; i < roads.Count; i++)
        {
            roads[i].SearchContacts(airfield);
        }
        for (int j = 0; j < roads.Count; j++)
        {
            roads[j].SearchCrosspairs();
        }
        for (int k = 0; k < roads.Count; k++)
        {
            roads[k].SearchContactsForTaxicar(airfield);
        }
    }

    /// <summary>
    /// Sets the gate's facing from the segment leading into knot idx, from the previous point to
    /// the knot, or from the first segment when idx is 0. Forward gates face against that segment,
    /// backward gates along it, and any other type gets a zero direction.
    /// </summary>
    private void AddGate(Road r, int idx)
    {
        Vector3 dir;
        if (idx != 0)
        {
            dir = r.knots[idx].pos - r.points[idx - 1];
        }
        else
        {
            dir = r.points[1] - r.points[0];
        }
        dir = Vector3.Normalize(dir);
        if (r.knots[idx].gatetype == Road.GATE_TYPE.GT_FORWARD)
        {
            r.knots[idx].gatedir = -dir;
        }
        else if (r.knots[idx].gatetype == Road.GATE_TYPE.GT_BACKWARD)
        {
            r.knots[idx].gatedir = dir;
        }
        else
        {
            r.knots[idx].gatedir = Vector3.zero;
        }
        // gateroad holds comma-separated road names; each piece is compared exactly as split, and
        // names that match no road are skipped.
        if (r.knots[idx].gateroad != null)
        {
            string[] names = r.knots[idx].gateroad.Split(new char[]
            {
            ','
            });
            for (int i = 0; i < names.Length; i++)
            {
                Road road = GetRoad(names[i]);
                if (road != null)
                {
                    r.knots[idx].gateroads.Add(road);
                }
            }
        }
        Debug.LogWarning("**** Add gate: " + r.name + "_" + r.knots[idx].gateroad);
        gates.Add(r.knots[idx]);
    }

    /// <summary>
    /// Walks roads in list order and knots in road order, so gates are listed in that same order.
    /// </summary>
    private void CreateGates()
    {
        for (int i = 0; i < roads.Count; i++)
        {
            Road road = roads[i];
            if (road.type == Road.ROAD_TYPE.RT_TAXIWAY)
            {
                for (int j = 0; j < road.knots.Count; j++)
                {
                    if (road.knots[j].gatetype != Road.GATE_TYPE.GT_NONE)
                    {
                        AddGate(road, j);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the nearest point, other than a road's last point, whose bearing from C lies under
    /// 90 degrees from dir, as measured by TM.DeltaAngle of dir and TM.CalcDir. RT_GROUNDALL
    /// matches taxiways and runways. _out stays null and idx stays -1 when no point qualifies; C is
    /// read, not changed.
    /// </summary>
    public void GetRoadFromPoint(ref Vector3 C, out Road _out, out int idx, Road.ROAD_TYPE type, float dir)
    {
        float nearest = 100000f;
        int count = roads.Count;
        idx = -1;
        _out = null;
        for (int i = 0; i < count; i++)
        {
            Road road = roads[i];
            int pointCount = road.points.Count;
            if (road.type == type || (type == Road.ROAD_TYPE.RT_GROUNDALL && (road.type == Road.ROAD_TYPE.RT_TAXIWAY || road.type == Road.ROAD_TYPE.RT_RUNWAY)))
            {
                for (int j = 0; j < pointCount - 1; j++)
                {
                    Vector3 point = road.points[j];
                    float delta = TM.DeltaAngle(dir, TM.CalcDir(C, point));
                    if (delta < 90f)
                    {
                        float dist = Vector3.Distance(C, point);
                        if (dist < nearest)
                        {
                            nearest = dist;
                            _out = roads[i];
                            idx = j;
                        }
                    }
                }
            }
        }
        // Terminals are searched only when the first pass found nothing within 70 units. Example:
        // the nearest taxiway point at 120 and a terminal point at 40 yields the terminal; a
        // taxiway point at 60 means terminals are never checked. With a concrete type, the same
        // roads are scanned again, and only strictly nearer points replace the result.
        if (nearest > 70f)
        {
            for (int k = 0; k < count; k++)
            {
                Road road = roads[k];
                int pointCount = road.points.Count;
                if (road.type == type || (type == Road.ROAD_TYPE.RT_GROUNDALL && road.type == Road.ROAD_TYPE.RT_TERMINAL))
                {
                    for (int l = 0; l < pointCount - 1; l++)
                    {
                        Vector3 point = road.points[l];
                        float delta = TM.DeltaAngle(dir, TM.CalcDir(C, point));
                        if (delta < 90f)
                        {
                            float dist = Vector3.Distance(C, point);
                            if (dist < nearest)
                            {
                                nearest = dist;
                                _out = roads[k];
                                idx = l;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks one incoming airway at random among those whose runway, found by GetRunwayFromIncoming
    /// with length len, is named in Settings.instance.runways. The first pass counts them; a runway
    /// name listed twice in the settings counts twice. lastRunway keeps only the last runway seen,
    /// for the warning.
    /// </summary>
    public Road GetIncoming(string from, float len)
    {
        int candidates = 0;
        string lastRunway = string.Empty;
        int count = roads.Count;
        for (int i = 0; i < count; i++)
        {
            if (roads[i].type == Road.ROAD_TYPE.RT_AIRWAY_INCOMING)
            {
                Road runway = GetRunwayFromIncoming(roads[i], len);
                if (runway != null)
                {
                    int runwayCount = Settings.instance.runways.Count;
                    lastRunway = " " + runway.name + ",";
                    for (int j = 0; j < runwayCount; j++)
                    {
                        if (runway.name == Settings.instance.runways[j])
                        {
                            candidates++;
                        }
                    }
                }
            }
        }
        if (candidates == 0)
        {
            Debug.LogWarning("no usable runway   allowed: " + lastRunway + "   requested length: " + len);
            return null;
        }
        // Random.Range with ints excludes the upper bound, so the pick is 0 to candidates-1. The
        // second pass walks the same order and counts down. Example: with 3 candidates and pick 1,
        // the first match is skipped and the second is returned.
        candidates = UnityEngine.Random.Range(0, candidates);
        for (int k = 0; k < count; k++)
        {
            if (roads[k].type == Road.ROAD_TYPE.RT_AIRWAY_INCOMING)
            {
                Road runway = GetRunwayFromIncoming(roads[k], len);
                if (runway != null)
                {
                    int runwayCount = Settings.instance.runways.Count;
                    for (int l = 0; l < runwayCount; l++)
                    {
                        if (runway.name == Settings.instance.runways[l])
                        {
                            if (candidates <= 0)
                            {
                                return roads[k];
                            }
                            candidates--;
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Uniform random choice among all outgoing airways. With none, Random.Range(0, 0) returns 0,
    /// the second loop matches nothing, and null is returned.
    /// </summary>
    public Road GetOutgoing(string from)
    {
        int candidates = 0;
        int count = roads.Count;
        for (int i = 0; i < count; i++)
        {
            if (roads[i].type == Road.ROAD_TYPE.RT_AIRWAY_OUTGOING)
            {
                candidates++;
            }
        }
        candidates = UnityEngine.Random.Range(0, candidates);
        for (int j = 0; j < count; j++)
        {
            if (roads[j].type == Road.ROAD_TYPE.RT_AIRWAY_OUTGOING)
            {
                if (candidates <= 0)
                {
                    return roads[j];
                }
                candidates--;
            }
        }
        return null;
    }

    /// <summary>
    /// The first runway in road order whose last point lies within 10000 feet of the departure
    /// line's first point, measured with TM.d2xy after TM.feetToPx. It logs an error and returns
    /// null when none is close enough.
    /// </summary>
    public Road GetRunwayFromOutgoing(Road deproad)
    {
        int count = roads.Count;
        Vector3 v = deproad.points[0];
        for (int i = 0; i < count; i++)
        {
            Road road = roads[i];
            if (road.type == Road.ROAD_TYPE.RT_RUNWAY)
            {
                Vector3 v2 = road.points[road.points.Count - 1];
                if (TM.d2xy(ref v, ref v2) < TM.feetToPx(10000f))
                {
                    return road;
                }
            }
        }
        Debug.LogError("Internal map error, no runway for departure line!");
        return null;
    }

    /// <summary>
    /// The first runway strictly longer than landlen whose first point lies within 2500 feet of the
    /// approach's last point. It returns null without logging, and GetIncoming relies on that null
    /// to mean an unusable approach.
    /// </summary>
    public Road GetRunwayFromIncoming(Road approad, float landlen)
    {
        int count = roads.Count;
        Vector3 v = approad.points[approad.points.Count - 1];
        for (int i = 0; i < count; i++)
        {
            Road road = roads[i];
            if (road.type == Road.ROAD_TYPE.RT_RUNWAY && road.getLen() > landlen)
            {
                Vector3 v2 = road.points[0];
                if (TM.d2xy(ref v, ref v2) < TM.feetToPx(2500f))
                {
                    return road;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The reverse of GetRunwayFromIncoming, with a wider 10000-foot radius: the first incoming
    /// airway ending near the runway's start.
    /// </summary>
    public Road GetIncomingFromRunway(Road runway)
    {
        int count = roads.Count;
        Vector3 v = runway.points[0];
        for (int i = 0; i < count; i++)
        {
            Road road = roads[i];
            if (road.type == Road.ROAD_TYPE.RT_AIRWAY_INCOMING)
            {
                Vector3 v2 = road.points[road.points.Count - 1];
                if (TM.d2xy(ref v, ref v2) < TM.feetToPx(10000f))
                {
                    return road;
                }
            }
        }
        Debug.LogError("Internal map error, no approach for runway!");
        return null;
    }

    /// <summary>
    /// The first outgoing airway that starts within 10000 feet of the runway's last point.
    /// </summary>
    public Road GetOutgoingFromRunway(Road runway)
    {
        int count = roads.Count;
        Vector3 v = runway.points[runway.points.Count - 1];
        for (int i = 0; i < count; i++)
        {
            Road road = roads[i];
            if (road.type == Road.ROAD_TYPE.RT_AIRWAY_OUTGOING)
            {
                Vector3 v2 = road.points[0];
                if (TM.d2xy(ref v, ref v2) < TM.feetToPx(10000f))
                {
                    return road;
                }
            }
        }
        Debug.LogError("Internal map error, no approach for runway!");
        return null;
    }

    /// <summary>
    /// Exact, case-sensitive name comparison; the first road with that name wins, and null is
    /// returned when none has it.
    /// </summary>
    public Road GetRoad(string n)
    {
        for (int i = 0; i < roads.Count; i++)
        {
            if (roads[i].name.Equals(n))
            {
                return roads[i];
            }
        }
        return null;
    }

    public Road GetByNetidx(int idx)
    {
        return roads[idx];
    }

    public Road GetRoad(string n, Road.ROAD_TYPE type)
    {
        for (int i = 0; i < roads.Count; i++)
        {
            if (roads[i].name.Equals(n) && roads[i].type == type)
            {
                return roads[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns 0 for no match, 1 for a terminal whose filter names this plane, and 2 for an open
    /// terminal whose filter is shorter than 2 characters. General aviation and local traffic
    /// planes only ever get 1, for a terminal filtered as "GA".
    /// </summary>
    private int TestTerminal(Road terminal, Airplane ap, Airptype.CATEGORY maxcat = Airptype.CATEGORY.III)
    {
        if (ap._timetable.generalaviation || ap._timetable.localtraffic)
        {
            if (terminal.filter.Equals("GA"))
            {
                return 1;
            }
            return 0;
        }
        else
        {
            // An open terminal returns 2 before any size limit is checked.
            if (terminal.filter.Length < 2)
            {
                return 2;
            }
            if (maxcat == Airptype.CATEGORY.II && terminal.termlimit != Road.TERMLIMITS.MEDIUM)
            {
                return 0;
            }
            if (maxcat == Airptype.CATEGORY.I && terminal.termlimit != Road.TERMLIMITS.DISABLE)
            {
                return 0;
            }
            // Any limited terminal rejects category III planes, and a DISABLE terminal also
            // rejects category II planes.
            if (terminal.termlimit != Road.TERMLIMITS.NOLIMIT)
            {
                if (ap._type._category == Airptype.CATEGORY.III)
                {
                    return 0;
                }
                if (ap._type._category == Airptype.CATEGORY.II && terminal.termlimit == Road.TERMLIMITS.DISABLE)
                {
                    return 0;
                }
            }
            // A plane already holding a global terminal with a filter longer than 2 characters
            // only matches terminals with that same filter.
            if (ap._globalterminal != null && ap._globalterminal.filter.Length > 2)
            {
                if (ap._globalterminal.filter == terminal.filter)
                {
                    return 1;
                }
                return 0;
            }
            else
            {
                string name = ap._name;
                if (terminal.filter != null && terminal.filter.Length > 1)
                {
                    // Slides the first up to three characters of the plane's name along the
                    // filter. Example: name "BAW123" against filter "AFR,BAW" finds "BAW" at
                    // offset 4 and returns 1. An empty name gives a zero-length prefix, which
                    // matches at once.
                    int offset = 0;
                    string filter = terminal.filter;
                    int prefixLen = name.Length;
                    if (prefixLen > 3)
                    {
                        prefixLen = 3;
                    }
                    for (int i = 0; i < terminal.filter.Length - (prefixLen - 1); i++)
                    {
                        int hits = 0;
                        for (int j = 0; j < prefixLen; j++)
                        {
                            if (filter[j + offset] == name[j])
                            {
                                hits++;
                            }
                        }
                        if (hits == prefixLen)
                        {
                            return 1;
                        }
                        offset++;
                    }
                    return 0;
                }
                return 2;
            }
        }
    }

    /// <summary>
    /// Chooses a free stand for plane p. While loading, a plane that also has an incoming action in
    /// the timetable gets no terminal at all.
    /// </summary>
    public Road GetFreeTerminal(Airplane p)
    {
        int candidates = 0;
        if (p && gmd.loading)
        {
            for (int i = 0; i < gmd.timetable.actions.Count; i++)
            {
                if (p._name == gmd.timetable.actions[i].plane && gmd.timetable.actions[i].action == Airplane.ACTIONS.ACTION_INCOMING)
                {
                    return null;
                }
            }
        }
        // When any terminal, locked or not, names this plane, the plane is limited to such named
        // terminals. Otherwise it goes to open terminals only.
        bool anyMatch = false;
        int count = terminals.Count;
        for (int j = 0; j < count && !anyMatch; j++)
        {
            if (TestTerminal(terminals[j], p, Airptype.CATEGORY.III) == 1)
            {
                anyMatch = true;
            }
        }
        if (anyMatch)
        {
            for (int k = 0; k < count; k++)
            {
                if (!terminals[k].locked && TestTerminal(terminals[k], p, Airptype.CATEGORY.III) == 1)
                {
                    candidates++;
                }
            }
            if (candidates > 0)
            {
                // While loading, the pick is random among the unlocked matches; otherwise the
                // first match is taken.
                if (gmd.loading)
                {
                    candidates = UnityEngine.Random.Range(0, candidates);
                }
                else
                {
                    candidates = 0;
                }
                int savedPick = candidates;
                if (p._type._category == Airptype.CATEGORY.I)
                {
                    for (int l = 0; l < terminals.Count; l++)
                    {
                        if (!terminals[l].locked && TestTerminal(terminals[l], p, Airptype.CATEGORY.I) == 1)
                        {
                            if (candidates == 0)
                            {
                                return terminals[l];
                            }
                            candidates--;
                        }
                    }
                }
                if (p._type._category == Airptype.CATEGORY.II)
                {
                    for (int m = 0; m < terminals.Count; m++)
                    {
                        if (!terminals[m].locked && TestTerminal(terminals[m], p, Airptype.CATEGORY.II) == 1)
                        {
                            if (candidates == 0)
                            {
                                return terminals[m];
                            }
                            candidates--;
                        }
                    }
                }
                candidates = savedPick;
                for (int n = 0; n < terminals.Count; n++)
                {
                    if (!terminals[n].locked && TestTerminal(terminals[n], p, Airptype.CATEGORY.III) == 1)
                    {
                        if (candidates == 0)
                        {
                            return terminals[n];
                        }
                        candidates--;
                    }
                }
            }
            else
            {
                Debug.LogWarning("Airplane dropped, no declared terminal: " + p._name);
            }
        }
        else
        {
            candidates = 0;
            for (int i = 0; i < count; i++)
            {
                if (!terminals[i].locked && TestTerminal(terminals[i], p, Airptype.CATEGORY.III) == 2)
                {
                    candidates++;
                }
            }
            if (candidates > 0)
            {
                if (gmd.loading)
                {
                    candidates = UnityEngine.Random.Range(0, candidates);
                }
                else
                {
                    candidates = 0;
                }
                for (int j = 0; j < count; j++)
                {
                    if (!terminals[j].locked && TestTerminal(terminals[j], p, Airptype.CATEGORY.III) == 2)
                    {
                        if (candidates == 0)
                        {
                            return terminals[j];
                        }
                        candidates--;
                    }
                }
            }
            else
            {
                Debug.LogWarning("Airplane dropped, no international terminal: " + p._name);
            }
        }
        return null;
    }

    /// <summary>
    /// Reserves a terminal for p across the game by setting globallock and glplane and linking it
    /// back in p._globalterminal. It returns true at once if p already holds one. Only forward
    /// terminals are considered.
    /// </summary>
    public bool GetFreeGlobalTerminal(Airplane p)
    {
        bool matchTaken = false;
        int count = terminals.Count;
        for (int i = 0; i < count; i++)
        {
            if (terminals[i].globallock && terminals[i].glplane == p)
            {
                return true;
            }
        }
        for (int j = 0; j < count; j++)
        {
            if (terminals[j].dir == Road.ROAD_DIR.RD_FORWARD && TestTerminal(terminals[j], p, Airptype.CATEGORY.III) == 1)
            {
                if (!terminals[j].globallock)
                {
                    terminals[j].globallock = true;
                    terminals[j].glplane = p;
                    p._globalterminal = terminals[j];
                    return true;
                }
                matchTaken = true;
            }
        }
        // Open terminals are tried only when no named terminal matched at all. If named ones
        // matched but all are taken, the result is false.
        if (!matchTaken)
        {
            for (int k = 0; k < count; k++)
            {
                if (terminals[k].dir == Road.ROAD_DIR.RD_FORWARD && !terminals[k].globallock && TestTerminal(terminals[k], p) == 2)
                {
                    terminals[k].globallock = true;
                    terminals[k].glplane = p;
                    p._globalterminal = terminals[k];
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Rebuilds the list only while playing and only when needrunwaysetup is positive. A settings
    /// name that matches no road adds null.
    /// </summary>
    public void UpdateAllowedRunways()
    {
        if (Application.isPlaying && Settings.instance.needrunwaysetup > 0)
        {
            allowed_runways.Clear();
            Debug.Log("Clear allowed runways");
            for (int i = 0; i < Settings.instance.runways.Count; i++)
            {
                Debug.Log("Add allowed runway: " + Settings.instance.runways[i]);
                allowed_runways.Add(GetRoad(Settings.instance.runways[i]));
            }
        }
    }

    /// <summary>
    /// Treats the document's last child as the airfield element. roads, terminals, runways and
    /// objects are recreated, while allowed_runways is only appended to.
    /// </summary>
    public void XMLLoad(string txt)
    {
        xmlairfield = txt;
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(txt);
        XmlNode lastChild = xmlDocument.LastChild;
        roads = new List<Road>();
        terminals = new List<Road>();
        runways = new List<Road>();
        XmlNode airfieldnode = lastChild;
        // detail is parsed before the children, because each object load below reads it.
        detail = float.Parse(lastChild.Attributes["detail"].Value);
        _alt = TM.s2i(airfieldnode, "alt");
        _gmtoffset = TM.s2i(airfieldnode, "gmt");
        if (lastChild.Attributes["callsign"] != null)
        {
            callsign = lastChild.Attributes["callsign"].Value;
        }
        // The code is the upper-cased name cut to 4 characters, so "eddf_x" becomes "EDDF".
        code = airfieldnode.Attributes["name"].Value.ToUpper();
        if (code.Length > 4)
        {
            code = code.Substring(0, 4);
        }
        objects = new List<Gobject>();
        foreach (XmlNode childNode in lastChild.ChildNodes)
        {
            string localName = childNode.LocalName;
            if (localName == "road")
            {
                Road road = new Road();
                road.Load(childNode);
                if (road.type == Road.ROAD_TYPE.RT_TERMINAL)
                {
                    // Filters are mapped through the terminal table only when a Game instance
                    // exists; a name missing from the table logs an error and keeps the filter as
                    // loaded.
                    if (Game.instance != null)
                    {
                        DatTerminals.DatTerminal_t datTerminal = dat_terminals.getByName(road.filter);
                        if (datTerminal != null)
                        {
                            road.filter = datTerminal.filter.Trim();
                        }
                        else
                        {
                            Debug.LogError("Terminal filter error, invalid terminal: " + road.name);
                        }
                    }
                    terminals.Add(road);
                }
                // RT_TRAFFIC roads are left out of every list here.
                if (road.type != Road.ROAD_TYPE.RT_TRAFFIC)
                {
                    roads.Add(road);
                }
                if (road.type == Road.ROAD_TYPE.RT_RUNWAY)
                {
                    runways.Add(road);
                    if (Application.isPlaying && Game.instance != null)
                    {
                        // A runway named twice in the settings is added twice.
                        for (int i = 0; i < Settings.instance.runways.Count; i++)
                        {
                            if (Settings.instance.runways[i].Equals(road.name))
                            {
                                allowed_runways.Add(road);
                            }
                        }
                    }
                }
            }
            // Child elements other than road and object are ignored.
            if (localName == "object")
            {
                Gobject gobject = new Gobject();
                gobject.Load(childNode, Airfield.detail);
                objects.Add(gobject);
            }
        }
    }

    /// <summary>
    /// Haversine great-circle distance from the center, in feet, since the radius is the Earth's
    /// radius in feet. Degrees are converted to radians by dividing by 180 and multiplying by pi.
    /// </summary>
    private float GetDistanceFromCenter(float lon, float lat)
    {
        float earthRadius = 20902231f;
        float dLat = (lat - _centerlat) / 180f * Mathf.PI;
        float dLon = (lon - _centerlon) / 180f * Mathf.PI;
        float hav = Mathf.Sin(dLat / 2f) * Mathf.Sin(dLat / 2f) + Mathf.Cos(lat / 180f * Mathf.PI) * Mathf.Cos(_centerlat / 180f * Mathf.PI) * Mathf.Sin(dLon / 2f) * Mathf.Sin(dLon / 2f);
        float angle = 2f * Mathf.Atan2(Mathf.Sqrt(hav), Mathf.Sqrt(1f - hav));
        return earthRadius * angle;
    }

    /// <summary>
    /// x is the east-west distance measured along the center latitude, negative west of the center.
    /// y is negative north of the center and positive south, so a point 1000 feet north gives y =
    /// -1000. Both are in feet, as returned by GetDistanceFromCenter.
    /// </summary>
    public Vector3 convGeo2Vec(float lon, float lat)
    {
        Vector3 pos = Vector3.zero;
        pos.x = GetDistanceFromCenter(lon, _centerlat);
        if (lon < _centerlon)
        {
            pos.x = -pos.x;
        }
        pos.y = -GetDistanceFromCenter(_centerlon, lat);
        if (lat < _centerlat)
        {
            pos.y = -pos.y;
        }
        return pos;
    }

    /// <summary>
    /// Two roads are the same strip when their endpoint distances summed come to under 50 feet, in
    /// either the same orientation or reversed, so both directions of one runway match.
    /// </summary>
    public bool isSameRunway(Road a, Road b)
    {
        Vector3 aStart = a.points[0];
        Vector3 aEnd = a.points[a.points.Count - 1];
        Vector3 bStart = b.points[0];
        Vector3 bEnd = b.points[b.points.Count - 1];
        float same = Vector3.Distance(aStart, bStart) + Vector3.Distance(aEnd, bEnd);
        float reversed = Vector3.Distance(aStart, bEnd) + Vector3.Distance(aEnd, bStart);
        return same < TM.feetToPx(50f) || reversed < TM.feetToPx(50f);
    }
}
