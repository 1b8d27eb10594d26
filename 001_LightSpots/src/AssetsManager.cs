using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
#if !UNITY_WEBPLAYER
using System;
#endif

public class AssetsManager : MonoBehaviour {
	
	public List<Texture2D> plane_textures;
	public List<TextAsset> plane_xmls;
	public List<GameObject> plane_prefabs;


	private class AssetItem {
		public string path;
		public AssetBundle asset;
	}
	private List<AssetItem> loaded_assets;

	public static AssetsManager instance;

	void Awake () {
		Application.stackTraceLogType=StackTraceLogType.None;
		if (instance != null) {
			Destroy (gameObject);
			return;
		}
		DontDestroyOnLoad (gameObject);
		instance = this;

		loaded_assets = new List<AssetItem> ();
	}

	public void UnloadAll() {
		for (int q = 0; q < loaded_assets.Count; q++) {
			loaded_assets [q].asset.Unload (true);
		}
		loaded_assets.Clear ();
	}

	public void LoadAllAirplanePacks(string path) {
		plane_xmls = new List<TextAsset>();
		plane_prefabs = new List<GameObject>();
		plane_textures = new List<Texture2D>();
		#if UNITY_WEBPLAYER
		#else
		try {
		var files=System.IO.Directory.GetFiles(path);
		for (int q=0;q<files.Length;q++) {
			if (!files[q].Contains(".")) {
				Debug.Log("Load all airplane packs from: "+files[q]);
				var asset=LoadAsset(files[q]);
				if (asset==null) continue;
				var prefabs=asset.LoadAllAssets<GameObject>();
				var xmls=asset.LoadAllAssets<TextAsset>();
				for (int w=0;w<xmls.Length;w++) {
					Debug.Log("Airplane xml found: "+xmls[w].name);
					plane_xmls.Add(xmls[w]);
				}
				for (int w=0;w<prefabs.Length;w++) {
					Debug.Log("Airplane prefabs found: "+prefabs[w].name);
					plane_prefabs.Add(prefabs[w]);
				}
			}
		}
		} catch (System.IO.DirectoryNotFoundException e) { Debug.Log("Airplane tex extensions not found.");}
		#endif
	}
	public void LoadAllAirplaneTex(string path) {
		plane_textures = new List<Texture2D>();
		#if UNITY_WEBPLAYER
		#else
		try {
			var files=System.IO.Directory.GetFiles(path);
		for (int q=0;q<files.Length;q++) {
			if (!files[q].Contains(".")) {
				Debug.Log("Load all airplane textures from: "+files[q]);
				var asset=LoadAsset(files[q]);
				if (asset==null) continue;
				var textures=asset.LoadAllAssets<Texture2D>();
				for (int w=0;w<textures.Length;w++) {
					Debug.Log("Airplane tex found: "+textures[w].name);
					plane_textures.Add(textures[w]);
				}
			}
		}
		} catch (System.IO.DirectoryNotFoundException e) { Debug.Log("Airplane tex extensions not found.");}
		#endif
	}

	public string[] GetAllFromPath(string path) {
		Debug.LogWarning("ASM: get all paths from: "+path);
		string[] dirs=new string[0];
		try {
		dirs=Directory.GetDirectories (path);
		} catch (DirectoryNotFoundException e) {
			return dirs;
		}
		if (dirs.Length == 0)
			return dirs;

		var retval = new string[dirs.Length];
		for (int q = 0; q < dirs.Length; q++) {
			retval [q] = dirs [q].Substring (path.Length);
			Debug.LogWarning("ASM: getall found: "+retval[q]);
		}
		return retval;
	}

	public AssetBundle LoadAsset(string path) {
		Debug.LogWarning("ASM: load asset: "+path);
		for (int q = 0; q < loaded_assets.Count; q++) {
			if (loaded_assets [q].path.Equals (path)) {
				Debug.LogWarning("ASM: reuse asset: "+path);
				return loaded_assets [q].asset;
			}
		}
		var newasset=new AssetItem ();
		newasset.path = path;
		if (!File.Exists(path)) {
			return null;
		}
		newasset.asset = AssetBundle.LoadFromFile(path);
		if (newasset.asset != null) {
			loaded_assets.Add (newasset);
		}
		return newasset.asset;
	}

	public static string SearchExternalDatabase(string original) {
		if (original.Contains ("terminal")) {
			original = "terminal";
		} else {
			original = original.Replace("databases/","");
		}
		var icao = "-";
		if (Application.isPlaying) {
			icao = Settings.instance.icao;
		}
		#if UNITY_WEBPLAYER
		#else
		try {
			Debug.Log("Search external data: Extensions/Airfields/"+icao.ToUpper()+"/"+icao.ToLower()+"_"+original+".txt");			
			var content = System.IO.File.ReadAllText ("Extensions/Airfields/"+icao.ToUpper()+"/"+icao.ToLower()+"_"+original+".txt");
			if (content != null && content.Length>0) {
				return content;
			}
		} catch (System.IO.FileNotFoundException e) {
		} catch (DirectoryNotFoundException e) {
		}
		#endif
		return null;
	}
	public static string SearchTextAssetInBundles(string original) {
		var mgr = AssetsManager.instance;
		if (mgr==null) return null;
		for (int q=0;q<mgr.loaded_assets.Count;q++) {
			var item=mgr.loaded_assets[q];
			var names=item.asset.GetAllAssetNames();
			for (int w=0;w<names.Length;w++) {
				Debug.LogWarning("ASM searchtext: "+names[w]);
				if (names[w].Contains(original)) {
					var txt=(item.asset.LoadAsset(names[w]) as TextAsset);
					if (txt!=null) {
						return txt.text;
					}
				}
			}
		}
		return null;
	}
}
