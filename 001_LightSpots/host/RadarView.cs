using UnityEngine;

/// <summary>
/// Placeholder for a radar window's camera and render texture. In the editor's scene each radar
/// draws its "office" (map, tags, cursor, route) with its own camera into a texture shown on the
/// window's content quad, cropped to the centred square part (window.ApplyMoves sets the crop).
/// Here the office hangs under the content and is scaled so that it shows where that camera would
/// show it: office units map to content units as Dbrite/Adirs.DecodeTouch read them back
/// (the content's -0.5..0.5 times <see cref="units"/>, the shorter side cropped). So a tag sits on
/// screen where a click on the content selects it.
/// </summary>
public class RadarView : MonoBehaviour
{
	public Transform content;
	/// <summary>Office units across the content's longer side: 100 for ADIRS, 2000 for DBRITE.</summary>
	public float units = 100f;

	void LateUpdate()
	{
		Vector3 s = content.localScale;
		float m = Mathf.Max(s.x, s.y);
		transform.localScale = new Vector3(m / (units * s.x), m / (units * s.y), 1f / units);
	}
}
