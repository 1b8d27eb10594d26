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
	/// Walks the whole hierarchy below root and points every Canvas at the given camera.
	/// </summary>
	private void reSetupSubCanvases(Transform root, Camera cam)
	{
		Canvas c = root.GetComponent<Canvas>();
		if (c != null)
		{
			c.worldCamera = cam;
		}
		int childcount = root.childCount;
		for (int i = 0; i < childcount; i++)
		{
			Transform newroot = root.GetChild(i);
			reSetupSubCanvases(newroot, cam);

		}
	}

	public void MoveToScreen(Transform go, int display)
	{
	}

}
