/*
 * Loads a comma- or space-separated flight schedule. On demand it turns the rows touching one
 * airport into queued actions on Game.instance.timetable. LoadTXT fills the row list and sets
 * extension when the text came from the external database. BuildTimetable rewrites every row's
 * times in place from local to GMT "HH:MM". It then pushes incoming actions for rows arriving at
 * the airport and terminal-start actions for rows leaving it. Where possible, a departure is
 * attached to an already queued arrival with the same plane type and airline.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class DatTimetable
{
    /// <summary>
    /// Captured at construction; BuildTimetable reads the airfield, the airport and airline lists,
    /// the current daytime and the timetable through it, so those must be set up before it runs.
    /// </summary>
    private Game gmd;
    /// <summary>
    /// True when the schedule text came from SearchExternalDatabase; BuildTimetable then sets the
    /// airfield GMT offset to zero before converting times.
    /// </summary>
    public bool extension = false;

    private List<DatTimetable_t> data;

    public DatTimetable(string fname)
    {
        gmd = Game.instance;
        LoadTXT(fname);
    }

    private float SEC_TO_DAYTIME(float s)
    {
        return s / 86400.0f;
    }

    /// <summary>
    /// Times are day fractions, so 30 minutes is 30 / 1440 ≈ 0.0208.
    /// </summary>
    private float MIN_TO_DAYTIME(float minutes)
    {
        return minutes / 1440.0f;
    }

    /// <summary>
    /// Formats a day fraction as "HH:MM" from the nearest whole second, dropping the seconds; 0.5
    /// gives "12:00".
    /// </summary>
    private string FloatTimeToWChar(float time)
    {
        // Adding 0.5 rounds to the nearest second. Example: 0.75 gives 64800 s, 1080 min, hour 18,
        // minute 0, so the result is "18:00".
        int timeSecond = (int)(time * 24 * 60 * 60 + 0.5f);
        int timeMinute = (timeSecond / 60) % 60;
        int timeHour = timeSecond / 60 / 60;

        string result = string.Empty;
        if (timeHour < 10)
            result += "0";

        result += timeHour + ":";

        if (timeMinute < 10)
            result += "0";

        result += timeMinute;

        return result;
    }

    /// <summary>
    /// The offset is in hours. Example: 0.25 (06:00) with offset 8 gives 0.25 − 0.3333 = −0.0833,
    /// and adding 1 gives 0.9167 (22:00). A single wrap keeps the result in [0,1) only when
    /// |offset| &lt; 24.
    /// </summary>
    private float ConvLocToGmt(float day, float offset)
    {
        day -= offset / 24.0f;
        if (day >= 1.0f) { day--; }
        if (day < 0.0f) { day++; }
        return day;
    }

    public void BuildTimetable(string ac_icao)
    {
        // This changes the shared airfield state, so later offset-based conversions elsewhere also
        // see zero.
        if (extension) { gmd.airfield._gmtoffset = 0; }
        // If ac_icao is not in the airport list, getByICAO returns null and this line throws.
        string iata = gmd.datairports.getByICAO(ac_icao).iata;
        int sz = data.Count;
        Debug.Log("IATA: " + iata + " - " + sz);
        //convert local times to gmt
        for (int i = 0; i < sz; i++)
        {
            DatTimetable_t dTT = data[i];
            // Strings are parsed with offset 0 and then shifted by the airfield offset. The stored
            // strings are overwritten, so the later passes read GMT times.
            float apptime = ConvLocToGmt(TM.StrTimeToFloatTime(dTT.apptime, 0), gmd.airfield._gmtoffset);
            float deptime = ConvLocToGmt(TM.StrTimeToFloatTime(dTT.deptime, 0), gmd.airfield._gmtoffset);
            dTT.apptime = FloatTimeToWChar(apptime);
            dTT.deptime = FloatTimeToWChar(deptime);
        }
        
        //build incoming send
        for (int i = 0; i < sz; i++)
        {
            DatTimetable_t dTT = data[i];
            float apptimefl = TM.StrTimeToFloatTime(dTT.apptime, gmd.airfield._gmtoffset);
            if (iata == dTT.to)
            {
                // Arrivals already past the current daytime are skipped, unless a network client
                // is active; then every matching row is queued.
                if (gmd.daytime <= apptimefl || UnityEngine.Networking.NetworkClient.active)
                {
                    DatAirports.DatAirport_t sourceair = gmd.datairports.getByIATA(dTT.from);
                    string sourcenf = null;
                    if (sourceair != null) { sourcenf = sourceair.icao; }
                    string targetnf = ac_icao;

                    DatAirlines.DatAirline_t al = gmd.datairlines.getByIATA(dTT.oper);
                    if (sourcenf != null && al != null)
                    {
                        // Uses the airline ICAO, the row's IATA operator, and the looked-up source
                        // ICAO, with this airport as the target.
                        gmd.timetable.PushAction(Airplane.ACTIONS.ACTION_INCOMING, dTT.apptime, al.icao, dTT.oper, dTT.flightnum, sourcenf, targetnf, al.callsign, dTT.planetype, 0);
                    }
                    else
                    {
                        if (al == null) { Debug.LogWarning("Unknow airline operator: " + dTT.oper + "(IATA)   Airline not found!"); }
                        else if (sourcenf == null) { Debug.LogWarning("Unknow airport: " + dTT.from + "(IATA)   ICAO not found!"); }
                        else { Debug.LogError("Unknown error in buildtimetable"); }
                    }
                }
            }
        }
        
        //build outgoing send
        int acttsz = gmd.timetable.actions.Count;
        // acttsz was taken just before this loop, so only actions queued before it, including the
        // incoming ones above, are candidates; departures pushed in this loop are never searched.
        for (int i = 0; i < sz; i++)
        {
            DatTimetable_t dTT = data[i];
            float deptimefl = TM.StrTimeToFloatTime(dTT.deptime, gmd.airfield._gmtoffset);
            if (iata == dTT.from)
            {
                if (gmd.daytime <= deptimefl || UnityEngine.Networking.NetworkClient.active)
                {
                    string sourcenf = ac_icao;
                    DatAirports.DatAirport_t targetair = gmd.datairports.getByIATA(dTT.to);
                    string targetnf = null;
                    if (targetair != null) { targetnf = targetair.icao; }
                                                            
                    DatAirlines.DatAirline_t al = gmd.datairlines.getByIATA(dTT.oper);
                    if (targetnf != null && al != null)
                    {
                        Timetable.Action_t arrival = null;

                        if (!UnityEngine.Networking.NetworkClient.active)
                        {
                            // The loop does not break, so when several arrivals qualify the last
                            // one in the list is used.
                            for (int x = 0; x < acttsz; x++)
                            {
                                Timetable.Action_t act = gmd.timetable.actions[x];
                                if (act.type == dTT.planetype)
                                {
                                    if (act.airline == al.icao)
                                    {
                                        // The arrival must be more than 30 minutes before the
                                        // departure. Example: act.daytime 0.5 (12:00) and deptime
                                        // 0.53 (12:43) differ by 0.03 > 0.0208, so it qualifies.
                                        if (deptimefl - act.daytime > MIN_TO_DAYTIME(30.0f))
                                        {
                                            // Only arrivals that have no outgoing action yet are
                                            // taken.
                                            if (act.outgoing == null)
                                            {
                                                arrival = act;
                                            }
                                        }
                                    }

                                }
                            }
                        }

                        // With no suitable arrival, or as a network client with a
                        // NetworkGameManager present, the departure is queued on its own rather
                        // than linked to an arrival.
                        if (arrival == null || (UnityEngine.Networking.NetworkClient.active && NetworkGameManager.instance != null))
                        {
                            gmd.timetable.PushAction(Airplane.ACTIONS.ACTION_TERMINALSTART, dTT.deptime, al.icao, dTT.oper, dTT.flightnum, sourcenf, targetnf, al.callsign, dTT.planetype, 0);
                        }
                        else
                        {
                            gmd.timetable.PushOutAction(arrival, Airplane.ACTIONS.ACTION_TERMINALSTART, dTT.deptime, al.icao, dTT.oper, dTT.flightnum, sourcenf, targetnf, al.callsign, dTT.planetype, 0);
                        }
                    }
                    else
                    {
                        if (al == null) { Debug.LogWarning("Unknow airline operator: " + dTT.oper + "(IATA)   Airline not found!"); }
                        else if (sourcenf == null) { Debug.LogWarning("Unknow airport: " + sourcenf + "(IATA)   ICAO not found!"); }
                        else if (targetnf == null) { Debug.LogWarning("Unknow targetairport: " + dTT.to + "(IATA)   ICAO not found!"); }
                        else { Debug.LogError("Unknown error in buildtimetable"); }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Can be called again: an existing list is cleared rather than replaced.
    /// </summary>
    private void LoadTXT(string fname)
    {
        string txt = AssetsManager.SearchExternalDatabase(fname);
        if (txt == null)
        {
            TextAsset tasset = (TextAsset)Resources.Load(fname, typeof(TextAsset));
            txt = tasset.text;
            extension = false;
        }
        else { extension = true; }

        if (data == null)
        {
            data = new List<DatTimetable_t>();
        }
        else
        {
            data.Clear();
        }

        char[] cnl = new char[] { '\r', '\n' };
        char[] separators = new char[] { ',', ' ' };
        string[] lines = txt.Split(cnl, StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            // Lines starting with '#' or '/' are comments; line[0] is always present because empty
            // entries were removed by the split.
            if (line[0] != '#' && line[0] != '/')
            {
                string[] cols = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                
                // Exactly nine tokens are required. Because spaces also separate fields, no field
                // may contain a space.
                if (cols.Length == 9)
                {
                    DatTimetable_t row = new DatTimetable_t();
                    row.from = cols[0];
                    row.to = cols[1];
                    row.planetype = cols[2];
                    row.oper = cols[3];
                    row.flightnum = cols[4];

                    row.apptime = cols[5];
                    row.deptime = cols[6];

                    row.flytime = cols[7];
                    row.airline = cols[8];

                    data.Add(row);
                }
                else
                {
                    Debug.LogError("STRING LINE ERROR: " + cols.Length + " - " + line);
                    // The first malformed line ends parsing; rows read before it are kept and the
                    // rest of the file is ignored.
                    i = lines.Length;
                }
            }
        }
    }

    /// <summary>
    /// The time fields hold "HH:MM" text as read, until BuildTimetable replaces them with GMT
    /// strings.
    /// </summary>
    public class DatTimetable_t
    {
        public string deptime;
        public string apptime;
        public string flytime;
        public string planetype;
        public string oper;
        public string flightnum;
        public string airline;
        public string from;
        public string to;
    }
}
