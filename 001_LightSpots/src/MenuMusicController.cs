/*
 * Plays menu music at the master volume while the music toggle is on. The toggle is loaded from
 * the "menumusic" preference, which defaults to on, and it is saved only when it changes, which
 * prev tracks.
 */
using UnityEngine;

public class MenuMusicController : MonoBehaviour {

	AudioSource mus;
	bool prev;
	public UnityEngine.UI.Toggle tgl_mus;

	// Use this for initialization
	void Start () {
		AudioListener.volume = 1;
		mus = GetComponent<AudioSource> ();
		tgl_mus.isOn = PlayerPrefs.GetInt ("menumusic", 1) == 1;
		prev = tgl_mus.isOn;
	}
	
	// Update is called once per frame
	void Update () {
		mus.volume = Settings.instance.vol_master * (tgl_mus.isOn ? 1 : 0);
		if(prev != tgl_mus.isOn) {
			prev = tgl_mus.isOn;
			PlayerPrefs.SetInt ("menumusic", (prev ? 1 : 0));
			PlayerPrefs.Save ();
		}
	}
}
