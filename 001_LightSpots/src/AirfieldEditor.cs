/*
 * Holds edit-mode settings for one airfield (name, reload and display flags, label background)
 * plus a static instance, global scale and five colored GUI styles.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AirfieldEditor : MonoBehaviour {
	public static AirfieldEditor instance;

	public string airfield_name;
	public bool reload;
	public bool show_airfield, show_labels;
	public Airfield airfield;
	public Texture2D text_bg;
	public static float GLOBAL_SCALE;
	public static GUIStyle mystyle_red;
	public static GUIStyle mystyle_green;
	public static GUIStyle mystyle_yellow;
	public static GUIStyle mystyle_blue;
	public static GUIStyle mystyle_purple;
}
