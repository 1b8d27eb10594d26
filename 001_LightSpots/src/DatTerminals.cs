/*
 * Reads terminal definitions, trying the external database, then asset bundles, then Resources.
 * Each line with a colon after its first character is stored as a terminal name and a filter
 * string. getByName returns the first terminal whose name matches exactly, or null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class DatTerminals
{
    private List<DatTerminal_t> data;

    public DatTerminals(string fname)
    {
        string txt = AssetsManager.SearchExternalDatabase(fname);
        if (txt == null)
        {
            txt = AssetsManager.SearchTextAssetInBundles(fname);
        }
        
        // If all three sources return null, txt stays null and the Split below throws.
        if (txt == null)
        {
            TextAsset tasset = (TextAsset)Resources.Load(fname, typeof(TextAsset));
            if (tasset != null)
            {
                txt = tasset.text;
            }
        }
        
        data = new List<DatTerminal_t>();
        char[] cnl = new char[] { '\r', '\n' };
        string[] lines = txt.Split(cnl, StringSplitOptions.RemoveEmptyEntries);
        foreach (string l in lines)
        {
            // test at least format : "[]:[]"
            // last ':' separates terminal name from filter string
            int sep = -1;
            // The scan runs to the end of the line, so sep ends on the last colon. Example:
            // "A:B:C" gives terminal "A:B".
            for (int i = 0; i < l.Length; i++)
            {
                if (l[i] == ':')
                {
                    sep = i;
                }
            }
            
            // sep > 0 drops lines with no colon as well as lines whose only colon is the first
            // character, which would give an empty terminal name.
            if (sep > 0)
            {
                DatTerminal_t a = new DatTerminal_t();
                string trm = l.Substring(0, sep);
                // Skips one space after the colon, but the filter still begins at sep, so it
                // keeps the colon when no space follows.
                if (sep < l.Length - 1)
                {
                    if (l[sep + 1] == ' ')
                    {
                        sep++;
                    }
                }
                a.terminal = trm;
                // Traced: "T1:abc" gives filter ":abc", and "T1: abc" moves sep to the space,
                // giving " abc".
                a.filter = l.Substring(sep);
                data.Add(a);
                Debug.LogWarning("Add terminal: " + trm + " - " + a.filter);
            }
        }
    }

    /// <summary>
    /// Exact, case-sensitive match against the text before the colon; the first duplicate wins.
    /// </summary>
    public DatTerminal_t getByName(string terminal)
    {
        int sz = data.Count;
        for (int i = 0; i < sz; i++)
        {
            if(terminal == data[i].terminal)
            {
                return data[i];
            }
        }

        return null;
    }

    public class DatTerminal_t
    {
        public string terminal;
        public string filter;
    }
}
