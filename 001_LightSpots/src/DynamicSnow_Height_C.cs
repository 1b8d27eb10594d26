/*
 * At start, sets the global shader float _LayerStrength to 0.6 if this object sits above height
 * 375.
 */
using UnityEngine;

public class DynamicSnow_Height_C : MonoBehaviour {
	GameObject uniStormSystem;
	public UniStormWeatherSystem_C uniStormSystemScript;
	public float snowAmount;

	void Start(){
		if (this.transform.position.y > 375) {
			Shader.SetGlobalFloat ("_LayerStrength", 0.6f);
		} 
	}

	void Update () {
	}
}
