/*
 * Scales this object to 16 by 9. On screens wider than 16:9 it grows both axes by the aspect ratio
 * divided by 16/9, so 2560×1080 gives about 21.3 by 12.
 */
using UnityEngine;

public class MovieResizer : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}

	void Update() {
		Vector3 scale = Vector3.one;
		scale.x = 16;
		scale.y = 9;
	
		float w = Screen.width;
		float h = Screen.height;

		if (w / h > 16f / 9f) {
			scale.x /= 16f / 9f;
			scale.y /= 16f / 9f;
			scale.x *= w / h;
			scale.y *= w / h;
		}

		transform.localScale = scale;
	}
}
