/*
 * Keeps a static handle to itself and can point every Canvas under a transform at a given camera.
 */
using UnityEngine;

public class MultiMonitorManager : MonoBehaviour
{
	public static MultiMonitorManager instance;
	public Camera[] cameras;
	void Start()
	{
		instance = this;
	}

	/// <summary>
	/// Walks the whole subtree depth-first, the root included.
	/// </summary>
	private void reSetupSubCanvases(Transform root, Camera cam)
	{
		Canvas canvas = root.GetComponent<Canvas>();
		if (canvas != null)
		{
			canvas.worldCamera = cam;
		}
		int childcount = root.childCount;
		for (int i = 0; i < childcount; i++)
		{
			reSetupSubCanvases(root.GetChild(i), cam);

		}
	}

	public void MoveToScreen(Transform go, int display)
	{
	}

}
