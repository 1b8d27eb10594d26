using UnityEngine;

public class RandomWeather : MonoBehaviour {

	GameObject uniStormSystem;
	// Use this for initialization
	void Awake () {
		// GameObject.Find searches active objects by name and returns null if none matches.
		uniStormSystem = GameObject.Find ("UniStormSystemEditor");

	}
	
	// Update is called once per frame
	void Update () {
	

	}
}
