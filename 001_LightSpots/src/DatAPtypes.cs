/*
 * Loads a fixed-column aircraft-type table and keeps one record per usable line. The text comes
 * from AssetsManager.SearchExternalDatabase, or from a Resources text asset when that returns
 * null. Each record holds the first four columns as icao, a three-character code, a full name, and
 * a class name mapped onto Airptype.CLASSES. The class is UNKNOWN unless the class text equals one
 * of the five known strings. getByCode searches the records in load order.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class DatAPtypes
{
    private List<DatAPtype_t> data;
    /// <summary>
    /// Indexes must stay aligned with the five comparisons in the constructor; each entry is
    /// compared for exact equality against the trimmed class text.
    /// </summary>
    private string[] classes = { "WIDE BODY JET", "NARROW BODY JET", "REGIONAL JET", "TURBOPROP", "PROP" };

    public DatAPtypes(string fname)
    {
        string txt = AssetsManager.SearchExternalDatabase(fname);
        if (txt == null)
        {
            TextAsset tasset = (TextAsset)Resources.Load(fname, typeof(TextAsset));
            txt = tasset.text;
        }

        data = new List<DatAPtype_t>();
        char[] cnl = new char[] { '\r', '\n' };
        string[] lines = txt.Split(cnl, StringSplitOptions.RemoveEmptyEntries);
        foreach (string l in lines)
        {
            // Lines of 48 characters or fewer are skipped silently; the class field starts at 51
            // and is empty on a shorter line.
            if (l.Length > 48)
            {
                DatAPtype_t a = new DatAPtype_t();
                a.classcode = Airptype.CLASSES.UNKNOWN;
                a.icao = l.Substring(0, 4).Trim();
                a.code = l.Substring(5, 3).Trim();
                // Substring(9, 39) reads up to index 47, so it needs at least 48 characters, which
                // the length guard guarantees.
                a.fullname = l.Substring(9, 39).Trim();
                a.classname = l.Substring(Math.Min(51, l.Length)).Trim();

                if (classes[0] == a.classname) { a.classcode = Airptype.CLASSES.WIDE_BODY_JET; }
                if (classes[1] == a.classname) { a.classcode = Airptype.CLASSES.NARROW_BODY_JET; }
                if (classes[2] == a.classname) { a.classcode = Airptype.CLASSES.REGIONAL_JET; }
                if (classes[3] == a.classname) { a.classcode = Airptype.CLASSES.TURBOPROP; }
                if (classes[4] == a.classname) { a.classcode = Airptype.CLASSES.PROP; }

                Debug.Log("Add APTYPE: " + a.icao + "." + a.code + "." + a.fullname + "." + a.classname + " - decoded classname: " + a.classcode.ToString());
                data.Add(a);
            }
        }
    }

    /// <summary>
    /// Returns the first record whose code matches, so a duplicate code later in the file is never
    /// reached; returns null when no record matches.
    /// </summary>
    public DatAPtype_t getByCode(string code)
    {
        int sz = data.Count;
        for (int i = 0; i < sz; i++)
        {
            if (data[i].code == code)
            {
                return data[i];
            }
        }
        return null;
    }

    public class DatAPtype_t
    {
        public string icao;
        public string code;
        public string fullname;
        public string classname;
        public string planetype;
        public Airptype.CLASSES classcode;
    }
}
