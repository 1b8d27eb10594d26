/*
 * Each frame, colours this text tan when its parent's sibling index exceeds mia.lastvalid + 1
 * (with lastvalid 2, index 4 and up), and white otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class Menu_ItemColorizer : MonoBehaviour {

	public Menu_Airport mia;

	void Update () {
		if (transform.parent.GetSiblingIndex() > mia.lastvalid + 1) {
			GetComponent<Text>().color = new Color(193f/255f, 162f / 255f, 119f / 255f);
		}
		else {
			GetComponent<Text>().color = Color.white;
		}
	}
}
