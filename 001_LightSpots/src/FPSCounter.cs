using UnityEngine;

/// <summary>
/// Shows frames counted over roughly each second of unscaled frame time.
/// </summary>
public class FPSCounter : MonoBehaviour {
	private int fpscnt;
	private float timer;
	private int fps;
	// Use this for initialization
	void Start () {
			fpscnt = 0; timer = 0;
			fps = 0;
	}
	
	// Update is called once per frame
	void Update () {
			timer+=Time.deltaTime;
			fpscnt++;
			if (timer > 1f) {
						// Subtracting one second rather than zeroing keeps the leftover time, so
						// the window doesn't drift.
						timer--;
						fps = fpscnt;
						fpscnt = 0;
				}
	}
    void OnGUI() {
                GUI.Box(new Rect(10, 60, 100, 25), "FPS: " + fps);
        }
}
