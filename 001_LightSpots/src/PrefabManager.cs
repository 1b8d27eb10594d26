using UnityEngine;

/// <summary>
/// Hands out the level's prefabs by name and holds the speech button sounds, played through the
/// AudioSource on the same object.
/// </summary>
public class PrefabManager : MonoBehaviour {

	public static PrefabManager instance;
	public GameObject[] prefabs;
	public AudioClip sfx_recon, sfx_recoff;

	void Awake () {
		instance=this;
	}

	public GameObject getPrefab (string name) {
		for (int q=0;q<prefabs.Length;q++) {
			if (prefabs[q].name.Equals(name))
				return prefabs[q];
		}
		Debug.LogWarning("Prefab not found: "+name);
		return null;
	}
}
