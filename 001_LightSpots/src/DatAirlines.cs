/*
 * Loads airline records from a comma-separated text, taken from the external database if one is
 * found and otherwise from a Resources TextAsset of the same name, and looks them up by IATA code.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DatAirlines
{
	public class DatAirline_t
	{
		public string icao;
		public string iata;
		public string callsign;
		public string name;
		public string country;
	}

	private List<DatAirline_t> data;

	public DatAirlines(string fname)
	{
		data = new List<DatAirline_t>();

		string buf = AssetsManager.SearchExternalDatabase(fname);

		if (buf == null)
		{
			TextAsset tasset = (TextAsset)Resources.Load(fname, typeof(TextAsset));
			buf = tasset.text;
		}

		char[] newline = { '\r', '\n' };
		char[] comma = {','};

		foreach (string l in buf.Split(newline, StringSplitOptions.RemoveEmptyEntries))
		{
			if (l[0] == '#' || l[0] == '/')
				continue;

			string[] spl = l.Split(comma, StringSplitOptions.RemoveEmptyEntries);

			// Empty fields are dropped by the split, so a line with a blank field has fewer than 5
			// parts and is skipped, as are lines starting with '#' or '/'.
			if (spl.Length == 5)
			{
				for (int i = 0; i < 5; i++)
					spl[i] = spl[i].Trim();

				DatAirline_t a = new DatAirline_t();
				a.icao = spl[0];
				a.iata = spl[1];
				a.callsign = spl[2];
				a.name = spl[3];
				a.country = spl[4];

				data.Add(a);
			}
		}
	}

	/// <summary>
	/// Linear search returning the first match, or null.
	/// </summary>
	public DatAirline_t getByIATA(string code)
	{
		int n = data.Count;
		for (int i = 0; i < n; i++)
			if (data[i].iata == code)
				return data[i];

		return null;
	}
}
