/*
 * Keeps a static instance set in Awake and fetches the vehicle prefabs from PrefabManager by key
 * there, so PrefabManager.instance must exist before this Awake runs.
 */
using UnityEngine;

public class LiveAirportManager : MonoBehaviour {

	public GameObject prefab_tanker, prefab_package, prefab_bus, prefab_food, prefab_cargo;
	public static LiveAirportManager instance;

	void Awake() {
		instance = this;
		prefab_tanker = PrefabManager.instance.getPrefab("fuel_truck");
		prefab_package = PrefabManager.instance.getPrefab("baggage_tract");
		prefab_bus = PrefabManager.instance.getPrefab("bus");
		prefab_food = PrefabManager.instance.getPrefab("catering_truck");
		prefab_cargo = PrefabManager.instance.getPrefab("fuel_truck");
	}
	
	void Start () {
	
	}
	
	void Update () {
	
	}
}
