/*
 * Marks an airport menu block; SHORTNAME becomes its dropdown option text.
 */
using UnityEngine;

public class Menu_AirportItem : MonoBehaviour
{
	public string SHORTNAME;
	public bool EXPANSION;
}
