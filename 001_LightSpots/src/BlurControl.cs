using UnityEngine;

public class BlurControl : MonoBehaviour {
    private float value = 0.0f;
 
    // Use this for initialization
    void Start () {
        value = 0;
        // Pushes the starting value into the shader so the material matches the label shown from
        // the first frame.
        GetComponent<Renderer>().material.SetFloat("_blurSizeXY", value);
    }
 
    // Update is called once per frame
    void Update () {
    }

    void OnGUI()
    {
        GUI.TextArea(new Rect(10, 10, 200, 50), "Press the 'Up' and 'Down' arrows \nto interact with the blur plane\nCurrent value: " + value);
    }
}
