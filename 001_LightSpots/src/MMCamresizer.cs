using UnityEngine;

public class MMCamresizer : MonoBehaviour {

	Camera cam;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		float scale = 1080f / Screen.height;

		transform.localScale = Vector3.one * scale;
	}
}
