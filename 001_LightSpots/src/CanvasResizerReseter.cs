using UnityEngine;

/// <summary>
/// Hides the canvas for the frame the screen size changes and shows it again the next frame.
/// </summary>
public class CanvasResizerReseter : MonoBehaviour {
	private int prevW;
	private int prevH;
	// Use this for initialization
	void Start () {
			// Width starts at 0 so the first Update always counts as a resize and hides the canvas
			// for one frame.
			prevW = 0;
			prevH = Screen.height;
	}
	
	// Update is called once per frame
	void Update () {
			if(Screen.width!=prevW || Screen.height!=prevH)
			{
					prevW = Screen.width;
					prevH = Screen.height;
     				GetComponent<Canvas>().enabled = false;
			}
			else if(!GetComponent<Canvas>().enabled) GetComponent<Canvas>().enabled = true;
	}
}
