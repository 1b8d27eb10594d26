using UnityEngine;

/// <summary>
/// Holds the lamp objects of one plane model, grouped by light type.
/// </summary>
public class AirplaneContainer : MonoBehaviour {
	public GameObject[] _lamps_nav;				// Position lights
	public GameObject[] _lamps_beacon;			// Collision lights
	public GameObject[] _lamps_land;			// Landing lights
	public GameObject[] _lamps_taxi;			// Taxi lights
	public GameObject[] _lamps_navstrob;		// NAV-STROBE lights
}
