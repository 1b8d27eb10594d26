using UnityEngine;

/// <summary>
/// Singleton that allows one CameraAction at a time and enforces a pause between shots.
/// </summary>
public class CameraDirector : MonoBehaviour {
	public static CameraDirector instance;
	public CameraAction current;
	[Range(0,100)]
	public float DelayBetweenActions;
	public float timer;
	// Use this for initialization
	void Awake () {
			instance = this;
			timer = DelayBetweenActions;
	}
	
	// Update is called once per frame
	void Update () {
		// Counts in game time, matching CameraAction's shot timer.
		if (timer >= 0)
			timer -= Time.deltaTime*Game.instance.speedup;
	}
	/// <summary>
	/// Called when a shot ends; starts the cooldown before any other shot can begin.
	/// </summary>
	public void ResetCamera() {
				current = null;
				timer = DelayBetweenActions;
	}
}
