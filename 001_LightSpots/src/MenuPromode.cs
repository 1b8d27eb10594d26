/*
 * In Awake, picks the menu look from Settings.PRO_VERSION. The pro branch gives both blur
 * materials darker tints and a blur size of 1.6, the other branch uses tint 0.82 and size 7.2, and
 * one of the two logos is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuPromode : MonoBehaviour
{
	public Material blur;
	public Material spriteblur;

	public Image logo_normal, logo_pro;

	void Awake () {
		if (Settings.PRO_VERSION) {
			blur.SetColor("_TintColor", new Color(0.6627451f, 0.6627451f, 0.6627451f, 1.0f));
			blur.SetFloat("_blurSizeXY", 1.6f);
			
			spriteblur.SetColor("_TintColor", new Color(0.39607844f, 0.39607844f, 0.39607844f, 1.0f));
			spriteblur.SetFloat("_blurSizeXY", 1.6f);
			
			logo_normal.gameObject.SetActive(false);
			logo_pro.gameObject.SetActive(true);
		} else {
			blur.SetColor("_TintColor", new Color(0.82f, 0.82f, 0.82f, 1.0f));
			blur.SetFloat("_blurSizeXY", 7.2f);
			
			spriteblur.SetColor("_TintColor", new Color(0.82f, 0.82f, 0.82f, 1.0f));
			spriteblur.SetFloat("_blurSizeXY", 7.2f);
			
			logo_normal.gameObject.SetActive(true);
			logo_pro.gameObject.SetActive(false);
		}
	}
}
