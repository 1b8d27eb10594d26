/*
 * Builds the list of scheduled flights as Action_t entries. Each "HH:MM" time becomes a day
 * fraction using the airfield's GMT offset. PushAction keeps only entries starting within a
 * quarter day after the current game time, unless a network client is active. LoadGA parses a
 * comma-separated schedule into PushAction calls, and PushOutAction attaches a departure leg to an
 * arrival. SortTimetable orders entries by time, and SetupICAOpt later fills ICAO type codes for
 * airplanes that carry an entry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

public class Timetable
{
    /// <summary>
    /// One scheduled movement. outgoing links it to the departure leg that follows, and netcrc
    /// holds the key from GenCRC.
    /// </summary>
    public class Action_t
    {
        public bool will_outgoing;
        public string time;
        public string saycallsign;
        public string callsign;
        public string from;
        public string to;
        public string type;
        public string airline;
        public string airline_operator;
        public string icaotype;
        public Airplane.ACTIONS action;
        public float daytime;
        public string plane;
        public bool localtraffic;
        public bool generalaviation;
        public int lowapp;
        public int touchngo;
        public int stopngo;
        public Action_t outgoing;
        public long netcrc;
        public Action_t() { }
    }
    public List<Action_t> actions;

    Game gmd;

    private List<long> allcrcs = new List<long>();

    /// <summary>
    /// Reads Game.instance here, so the game object must exist before a Timetable is built.
    /// </summary>
    public Timetable(float appdensity, float depdensity)
    {
        gmd = Game.instance;
        actions = new List<Action_t>();
    }

    /// <summary>
    /// Local traffic is keyed on airline plus plane, other traffic on plane alone, and the route
    /// adds time and endpoints. The two string hashes are summed and shifted into the upper 32
    /// bits.
    /// </summary>
    public long GenCRC(Action_t a)
    {
        string planekey;
        if (a.localtraffic)
        {
            planekey = a.airline + a.plane;
        }
        else
        {
            planekey = a.plane;
        }
        string routekey = a.time + a.from + a.to;
        return ((long)planekey.GetHashCode() + (long)routekey.GetHashCode()) << 32;
    }

    /// <summary>
    /// localGA is a bit set: bit 1 marks local traffic and bit 2 general aviation. The flight
    /// number is appended only when no bit is set. Returns null when the entry is filtered out, so
    /// callers must check.
    /// </summary>
    public Action_t PushAction(Airplane.ACTIONS action, string time, string airlines, string airline_operator, string flightnum, string airportfrom, string airportto, string callsign, string planetype, int localGA)
    {
        Action_t a = new Action_t();
        a.outgoing = null;
        a.time = time;
        a.daytime = TM.StrTimeToFloatTime(a.time.Trim(), gmd.airfield._gmtoffset);
        a.action = action;
        if ((localGA & 1) > 0)
        {
            a.localtraffic = true;
        }
        else
        {
            a.localtraffic = false;
        }
        if ((localGA & 2) > 0)
        {
            a.generalaviation = true;
        }
        else
        {
            a.generalaviation = false;
        }
        a.plane = airlines;
        if (localGA == 0)
        {
            a.plane += flightnum;
        }
        a.from = airportfrom;
        a.to = airportto;
        a.callsign = callsign;
        a.type = planetype;
        a.airline = airlines;
        a.airline_operator = airline_operator.ToUpper();
        if (localGA > 0)
        {
            Debug.LogWarning("Try GA: _" + (a.time) + "_ - " + gmd.daytime + "_" + (a.daytime) + "_");
        }

        // The window is [daytime, daytime+0.25). Example: at game time 0.5, an entry at 0.6 is
        // kept and one at 0.8 is dropped. Active network clients keep every entry.
        if (
            (((a.daytime >= gmd.daytime)) &&
            ((a.daytime < gmd.daytime + 0.25f)))
            ||
            (NetworkGameManager.instance != null && NetworkClient.active))
        {
            if (localGA > 0)
            {
                Debug.LogWarning("Add GA: " + a.plane);
            }
            a.netcrc = GenCRC(a);
            actions.Add(a);
            return a;
        }
        return null;
    }

    /// <summary>
    /// Sets up fields like PushAction but applies no time window. Active network clients get the
    /// leg as its own list entry. Otherwise it is reachable only through parent.outgoing, so parent
    /// must not be null. Always returns null.
    /// </summary>
    public Action_t PushOutAction(Action_t parent, Airplane.ACTIONS action, string time, string airlines, string airline_oper, string flightnum, string airportfrom, string airportto, string callsign, string planetype, int localGA)
    {
        Action_t a = new Action_t();
        a.outgoing = null;
        a.time = time;
        a.daytime = TM.StrTimeToFloatTime(a.time, gmd.airfield._gmtoffset);
        a.action = action;
        if ((localGA & 1) > 0)
        {
            a.localtraffic = true;
        }
        else
        {
            a.localtraffic = false;
        }
        if ((localGA & 2) > 0)
        {
            a.generalaviation = true;
        }
        else
        {
            a.generalaviation = false;
        }
        a.plane = airlines;
        if (localGA == 0)
        {
            a.plane += flightnum;
        }
        a.from = airportfrom;
        a.to = airportto;
        a.callsign = callsign;
        a.type = planetype;
        a.airline = airlines;
        a.airline_operator = airline_oper.ToUpper();
        a.netcrc = GenCRC(a);
        if (NetworkGameManager.instance != null && NetworkClient.active)
        {
            actions.Add(a);
        }
        else
        {
            parent.outgoing = a;
        }
        a.will_outgoing = true;
        Debug.Log("Restarter airplanes /   parent incoming: " + (parent.plane) + " - " + TM.FloatTimeToStrTime(parent.daytime) + "    outgoing: " + (a.plane) + " - " + TM.FloatTimeToStrTime(a.daytime));
        return null;
    }
    /// <summary>
    /// Bubble sort by daytime that swaps only on strictly greater times, so equal times keep their
    /// load order.
    /// </summary>
    public void SortTimetable()
    {
        for (int i = 1; i < actions.Count; i++)
        {
            for (int j = 0; j < actions.Count - i; j++)
            {
                Action_t a = actions[j];
                Action_t aj = actions[j + 1];
                if (a.daytime > aj.daytime)
                {
                    actions[j] = aj;
                    actions[j + 1] = a;
                }
            }
        }
    }

    /// <summary>
    /// Zeroes the GMT offset first, so the times read here and afterwards get no offset. The
    /// external database is tried before the bundled Resources text asset.
    /// </summary>
    public void LoadGA(string fname)
    {
        gmd.airfield._gmtoffset = 0;
        string icao = Settings.instance.icao;
        string list;

        list = AssetsManager.SearchExternalDatabase(fname);

        if (list == null)
        {
            TextAsset ta = (TextAsset)Resources.Load(fname, typeof(TextAsset));
            list = ta.text;
        }
        char[] newlines = { '\r', '\n' };
        char[] commas = { ',' };
        string[] lines = list.Split(newlines, StringSplitOptions.RemoveEmptyEntries);
        for (int li = 0; li < lines.Length; li++)
        {
            string wline = lines[li].Trim();
            // Blank lines and lines starting with '#' or '/' are skipped.
            if (wline.Length > 0 && wline[0] != '#' && wline[0] != '/')
            {
                // Empty entries are removed, so a line with a blank field has fewer than ten
                // fields and is dropped.
                string[] words = wline.Split(commas, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 10)
                {
                    // Columns: 0 origin, 1 destination, 2 time, 3 plane type, 4 airline, 5 to 7
                    // the stopngo, touchngo and lowapp counts, 8 callsign, 9 spoken callsign.
                    if (icao.Equals(words[0].Trim()) || icao.Equals(words[1].Trim()))
                    {
                        {
                            // Every column except the last loses its spaces, so the spoken
                            // callsign keeps its spacing.
                            for (int j = 0; j < words.Length - 1; j++)
                            {
                                words[j] = words[j].Replace(" ", string.Empty);
                            }
                            Action_t _action = null;
                            // Lines leaving this airfield start at the terminal, and all others
                            // arrive. Equal origin and destination pass 3 (local and GA),
                            // otherwise 2 (GA only). Either way the airline alone becomes the
                            // plane name.
                            if (words[0] == icao)
                            {
                                _action = gmd.timetable.PushAction(Airplane.ACTIONS.ACTION_TERMINALSTART, words[2], words[4],
                                    "GA",
                                    string.Empty,
                                    words[0], words[1], words[8], words[3], (words[0] == words[1]) ? 3 : 2
                                    );
                                if (_action != null)
                                {
                                    if (_action.localtraffic)
                                    {
                                        // Only local traffic reads these counts, and int.Parse
                                        // throws on non-numeric columns.
                                        _action.stopngo = int.Parse(words[5]);
                                        _action.touchngo = int.Parse(words[6]);
                                        _action.lowapp = int.Parse(words[7]);
                                    }
                                }
                            }
                            else
                            {
                                _action = gmd.timetable.PushAction(Airplane.ACTIONS.ACTION_INCOMING, words[2], words[4],
                                    "GA",
                                    string.Empty,
                                    words[0], words[1], words[8], words[3], (words[0] == words[1]) ? 3 : 2
                                    );
                            }
                            if (_action != null)
                            {
                                _action.saycallsign = words[9];
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resolves the type code of each airplane's entry, and of its outgoing leg, to an ICAO code
    /// through dataptypes. "UNKNOWN" is stored when nothing matches, and airplanes without an entry
    /// are skipped.
    /// </summary>
    public void SetupICAOpt()
    {
        int cnt = gmd.airplanes.Count;
        for (int i = 0; i < cnt; i++)
        {
            Airplane plane = gmd.airplanes[i];
            Action_t act = plane._timetable;
            if (act != null)
            {
                DatAPtypes.DatAPtype_t dbtype = gmd.dataptypes.getByCode(act.type);
                if (dbtype != null)
                {
                    act.icaotype = dbtype.icao;
                }
                else
                {
                    act.icaotype = "UNKNOWN";
                }

            }
            if (act != null && act.outgoing != null)
            {
                act = plane._timetable.outgoing;
                if (act != null)
                {
                    DatAPtypes.DatAPtype_t dbtype = gmd.dataptypes.getByCode(act.type);
                    if (dbtype != null)
                    {
                        act.icaotype = dbtype.icao;
                    }
                    else
                    {
                        act.icaotype = "UNKNOWN";
                    }
                }
            }
        }
    }
}
