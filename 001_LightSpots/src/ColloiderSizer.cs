using UnityEngine;

[ExecuteInEditMode]
public class ColloiderSizer : MonoBehaviour {
	private RectTransform rt;
	private BoxCollider bc;
	// Use this for initialization
	void Start () {
		rt = GetComponent<RectTransform> ();
		bc = GetComponent<BoxCollider>();
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 size = bc.size;
		size.y = rt.sizeDelta.y;
		bc.size = size;
		size=bc.center;
		// Centre moves down by half the height so the collider hangs below the pivot.
		size.y = -rt.sizeDelta.y/2;
		bc.center = size;
	}
}
