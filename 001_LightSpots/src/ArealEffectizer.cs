/*
 * Adjusts an object's materials to rain and darkness. Start collects the materials that have
 * specular or emission-map properties. Each frame, Update derives a light factor from the sun and
 * ambient color and passes it, with the rain sound volume, to SetValues. SetValues writes specular
 * color, glossiness and emission only when a factor has moved noticeably.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArealEffectizer : MonoBehaviour {
	private float timer;
	private Light sun;
	private Airplane ap;
	private class Matpack {
		public MeshFilter mesh;
		public Material[] mats;
	}
	private int speccolor_id, glossines_id, emission_id, emissionmap_id;
	private List<Matpack> mymats;
	
	public static int globalcnt=0;
	public static int currentidx=0;
	private float prev_lightfactor=-1, prev_rainfactor=-1;
	
	/// <summary>
	/// Caches one material pack per MeshFilter. A filter seen before gets its first stored array
	/// back, and a new filter has the given array stored.
	/// </summary>
	Matpack GetMaterials(MeshFilter filter, Material[] mats) {
		for (int q=0;q<mymats.Count;q++) {
			if (filter==mymats[q].mesh) {
				return mymats[q];
			}
		}
		Matpack pack=new Matpack ();
		pack.mats = mats;
		pack.mesh = filter;
		mymats.Add (pack);
		return pack;
	}
	
	void reSearchMaterials(Transform root) {
		var rend=root.GetComponent<MeshRenderer>();
		var meshfilter=root.GetComponent<MeshFilter>();
		if (rend!=null) {
			// Only renderers whose shared material has an emission map or specular color property
			// are collected.
			if (rend.sharedMaterial.HasProperty(emissionmap_id) || rend.sharedMaterial.HasProperty(speccolor_id)) {
				rend.materials=GetMaterials(meshfilter,rend.materials).mats;
			}
		}
		for (int q=0;q<root.childCount;q++) {
			reSearchMaterials(root.GetChild(q));
		}
	}
	
	void SetValues(float rainfactor, float lightfactor) {
		// An airplane that is neither active nor has its nav lights on gets no emission.
		if (!(ap==null) && !ap._active && !ap._navon) lightfactor=0;
		if (lightfactor<0) lightfactor=0;
		if (rainfactor<0) rainfactor=0;
		if (rainfactor>1) rainfactor=1;
		if (lightfactor>1) lightfactor=1;
		
		// Changes of 0.02 or less are ignored to avoid needless material writes. The initial -1
		// values guarantee that the first call updates, because the clamped factors are never
		// below 0.
		var dolight=Mathf.Abs(prev_lightfactor-lightfactor)>0.02f;
		var dorain=Mathf.Abs(prev_rainfactor-rainfactor)>0.02f;
		if (!(dolight || dorain)) return;
		if (dorain) {
			prev_rainfactor = rainfactor;
		}
		if (dolight) {
			prev_lightfactor = lightfactor;
		}
		
		// Worked example: rain 0.6 gives a specular gray of 0.4 and glossiness 0.79. Rain 1 gives
		// glossiness 0.99, which is capped at 0.98.
		var newspec = Color.white/3*2*rainfactor;
		var neweffect = Color.white*lightfactor*0.6f;
		var newglossiness = rainfactor/2+0.49f;
		if (newglossiness>0.98f) newglossiness=0.98f;
		for (int q=0;q<mymats.Count;q++) {
			var mats=mymats[q].mats;
			for (int w=0;w<mats.Length;w++) {
				if (dorain) {
					if (mats[w].HasProperty(speccolor_id)) {
						mats[w].SetColor(speccolor_id,newspec);
					}
					if (mats[w].HasProperty(glossines_id) && Mathf.Abs(mats[w].GetFloat(glossines_id)-newglossiness)>0.01f) {
						mats[w].SetFloat(glossines_id,newglossiness);
					}
				}
				if (dolight) {
					if (mats[w].HasProperty(emissionmap_id)) {
						// Materials with an emission-map property but no texture are set to black,
						// so they don't glow.
						if (mats[w].GetTexture(emissionmap_id)!=null) mats[w].SetColor(emission_id,neweffect);
						else mats[w].SetColor(emission_id,Color.black);
					}
				}
			}
		}
	}
	
	// Use this for initialization
	void Start () {
		// Counts every instance that has started.
		globalcnt++;
		ap=GetComponent<Airplane>();
		if (ap==null) ap=null;
		sun=UniStormWeatherSystem_C.instance.sun;
		speccolor_id=Shader.PropertyToID("_SpecColor");
		glossines_id=Shader.PropertyToID("_Glossiness");
		emission_id=Shader.PropertyToID("_EmissionColor");
		emissionmap_id=Shader.PropertyToID("_EmissionMap");
		mymats=new List<Matpack>();
		reSearchMaterials(transform);
	}
	
	// Update is called once per frame
	void Update () {
		// Deleted airplanes are left untouched.
		if (!(ap==null) && ap._deleted) return;
		
		var intens = (sun.color*sun.intensity+RenderSettings.ambientLight);
		var lightfactor = (intens.r+intens.g+intens.b)/3.0f;
		// Worked example: an average brightness of 0.4 gives 1 - 0.1 = 0.9. Anything above 0.6
		// gives 0, so emission is either off or between 0.85 and 1.
		if (lightfactor>0.6f) lightfactor=0; else lightfactor=1-lightfactor/4;
		SetValues(UniStormWeatherSystem_C.instance.rainSound_vol,lightfactor);
	}
}
