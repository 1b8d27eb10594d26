/*
 * Copies the inspector value into AdirsAirfield's static label spacing at Start, after
 * AdirsAirfield.Awake has reset it.
 */
using UnityEngine;

public class AdirsSetup : MonoBehaviour
{
	public float RoadNameDistance;

	void Start()
	{
		AdirsAirfield.roadnamedistance=RoadNameDistance;
	}
}
