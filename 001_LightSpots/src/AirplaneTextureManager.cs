/*
 * Builds a lookup of airplane livery textures keyed by aircraft type and airline. Awake loads
 * extension textures from the texture packs folder and built-in ones from Resources, and
 * getTexture returns the first texture that matches.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AirplaneTextureManager : MonoBehaviour {
	private class ApTex {
		public string type;
		public string airline;
		public Texture2D tex;
	}
	private List<ApTex> texs = new List<ApTex>();
	public static AirplaneTextureManager instance;

	void Awake () {
		instance=this;
		var preloads = Resources.LoadAll("airplanes/textures");
		// This call rebuilds AssetsManager.plane_textures, so it must run before that list is read
		// below. AssetsManager.instance must already exist when this Awake runs.
		AssetsManager.instance.LoadAllAirplaneTex("Extensions/Airplanes/Texturepacks");
		var exttexs = AssetsManager.instance.plane_textures;
		for (int q=0;q<exttexs.Count;q++) {
			var apTex = new ApTex();
			var name = exttexs[q].name;
			apTex.tex = exttexs[q];
			// A name like "b738_ryr" gives type B738 and airline RY; names without '_' or with
			// fewer than two letters after it are passed over.
			if (name.Split('_').Length < 2 || name.Split('_')[1].Length < 2) continue;
			apTex.type = name.Split('_')[0].ToUpper();
			apTex.airline = name.Split('_')[1].Substring(0,2).ToUpper();
			// Inserting at the front puts extension textures ahead of the built-in ones. That
			// gives them priority in getTexture's first-match search.
			texs.Insert(0,apTex);
			Debug.LogWarning("Insert extension airplane tex: "+name);
		}
		for (int q=0;q<preloads.Length;q++) {
			var apTex = new ApTex();
			var name = preloads[q].name;
			apTex.tex = (Texture2D)preloads[q];
			if (name.Split('_').Length < 2 || name.Split('_')[1].Length < 2) continue;
			apTex.type = name.Split('_')[0].ToUpper();
			apTex.airline = name.Split('_')[1].Substring(0,2).ToUpper();
			texs.Add(apTex);
			Debug.Log("Insert standard airplane tex: "+name);
		}
	}
	
	/// <summary>
	/// Scans the list in order and compares both keys exactly and case-sensitively. Callers must
	/// pass an uppercase type and an uppercase two-letter airline code; it returns null when
	/// nothing matches.
	/// </summary>
	public Texture2D getTexture (string type, string airline) {
		for (int q=0;q<texs.Count; q++) {
			if (texs [q].type.Equals(type) && texs [q].airline.Equals(airline))
				return texs [q].tex;
		}
		return null;
	}
}
