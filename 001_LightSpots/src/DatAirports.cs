/*
 * Parses a fixed-column airport list into records holding an IATA code, a name, latitude and
 * longitude magnitudes with hemisphere letters, and an ICAO code. The text comes from the external
 * database first, then from Resources. getByIATA and getByICAO scan linearly and return the first
 * match or null. The GetAbsGeo overloads turn a record's hemisphere letters into signed
 * coordinates; the public overload resolves an ICAO code first.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class DatAirports
{
    private List<DatAirport_t> data;

    public DatAirports(string fname)
    {
        string txt = AssetsManager.SearchExternalDatabase(fname);
        if (txt == null)
        {
            TextAsset tasset = (TextAsset)Resources.Load(fname, typeof(TextAsset));
            txt = tasset.text;
        }

        data = new List<DatAirport_t>();
        char[] cnl = new char[] { '\r', '\n' };
        char[] spt = new char[] { ' ', '\t' };
        string[] lines = txt.Split(cnl, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < lines.Length; i++)
        {
            DatAirport_t a = new DatAirport_t();
            string l = lines[i];
            // Fixed columns: the IATA code is at 2–4 and the name at 6–51. A line shorter than 52
            // characters makes the name Substring throw.
            a.iata = l.Substring(2, 3);
            a.name = l.Substring(6, 46).Trim();
            // The token area starts at 47, inside the name columns, so the whitespace split
            // expects exactly this order: latitude, its letter, longitude, its letter, ICAO.
            // Example: tokens "12.5 S 30.25 E XXXX" give geolat 12.5, 'S', geolon 30.25, 'E', icao
            // "XXXX".
            string rest = l.Substring(47);
            string[] entries = rest.Split(spt, StringSplitOptions.RemoveEmptyEntries);
            // InvariantCulture makes '.' the decimal separator whatever the device locale is;
            // fewer than five tokens makes the indexing below throw.
            a.geolat = float.Parse(entries[0], System.Globalization.CultureInfo.InvariantCulture);
            a.geolon = float.Parse(entries[2], System.Globalization.CultureInfo.InvariantCulture);
            a.geolat_dir = entries[1][0];
            a.geolon_dir = entries[3][0];
            a.icao = entries[4];
            data.Add(a);
        }
    }

    /// <summary>
    /// An id outside 0..Count-1 yields zero coordinates and a null record instead of throwing.
    /// </summary>
    private DatAirport_t GetAbsGeo(int id, out float lon, out float lat)
    {
        if (id < 0 || id >= data.Count)
        {
            lon = lat = 0.0f;
            return null;
        }

        GetAbsGeo(data[id], out lon, out lat);
        return data[id];
    }

    /// <summary>
    /// An unknown ICAO code gives lat = lon = 0 and null, so callers must check the return value to
    /// tell this apart from a real airport at 0,0.
    /// </summary>
    public DatAirport_t GetAbsGeo(string icao, out float lon, out float lat)
    {
        DatAirport_t a = getByICAO(icao);
        if (a == null)
        {
            lat = lon = 0.0f;
            return null;
        }

        GetAbsGeo(a, out lon, out lat);
        return a;
    }

    /// <summary>
    /// Only 'S' and 'W' negate the value; any other letter leaves it positive. Example: geolat 12.5
    /// with 'S' gives lat -12.5.
    /// </summary>
    private void GetAbsGeo(DatAirport_t dp, out float lon, out float lat)
    {
        if (dp.geolat_dir == 'S')
        {
            lat = -dp.geolat;
        }
        else
        {
            lat = dp.geolat;
        }

        if (dp.geolon_dir == 'W')
        {
            lon = -dp.geolon;
        }
        else
        {
            lon = dp.geolon;
        }
    }

    public DatAirport_t getByIATA(string code)
    {
        int sz = data.Count;
        for (int i = 0; i < sz; i++)
        {
            if (data[i].iata == code)
            {
                return data[i];
            }
        }
        return null;
    }

    public DatAirport_t getByICAO(string code)
    {
        int sz = data.Count;
        for (int i = 0; i < sz; i++)
        {
            if (data[i].icao == code)
            {
                return data[i];
            }
        }
        return null;
    }

    public class DatAirport_t
    {
        public string iata;
        public string icao;
        public string name;
        public float geolat;
        public char geolat_dir; //S or N
        public float geolon;
        public char geolon_dir; //W or E
    }
}
