using UnityEngine;

public class ScreenSetupScene : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Frees assets left over from the scene that was loaded before this one.
		Resources.UnloadUnusedAssets ();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
