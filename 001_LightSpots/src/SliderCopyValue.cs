using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the command slider's value as three digits, e.g. 90 gives "090", which is the text
/// CommandWin copies into the command.
/// </summary>
public class SliderCopyValue : MonoBehaviour {

	public Text txt;
	Slider slider;

	void Awake () {
		slider=GetComponent<Slider>();
	}

	void Update () {
		txt.text=TM.GetPadNum((int)slider.value,3);
	}
}
