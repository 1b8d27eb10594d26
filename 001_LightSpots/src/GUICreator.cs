/*
 * On Awake, publishes the component as a static instance and spawns the MultiMonitorGUI prefab at
 * the origin.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUICreator : MonoBehaviour {

	public static GUICreator instance;
	public bool allow_close_pararell = true;
	
	void Awake()
	{
		instance = this;
		Object go = PrefabManager.instance.getPrefab("MultiMonitorGUI");
		Object.Instantiate(go, Vector3.zero, Quaternion.identity);
	}
}
