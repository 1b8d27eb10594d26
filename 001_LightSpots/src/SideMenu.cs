/*
 * Shows each menu panel only while its matching toggle is on, checked every frame. Start selects
 * the new-game toggle and resets Time.timeScale to 1, and OpenHelp opens Settings.HELP_URL.
 */
using UnityEngine;
using UnityEngine.UI;

public class SideMenu : MonoBehaviour {

	public Toggle btn_new_game,btn_multi_game,btn_settings,btn_information,btn_exit;
	public GameObject panel_airport,panel_multiairport,panel_settings,panel_information,panel_exit;

	// Use this for initialization
	void Start () {
		btn_new_game.isOn = true;
		Time.timeScale = 1f;
	}

	// Update is called once per frame
	void Update () {
		this.panel_airport.SetActive (btn_new_game.isOn);
		this.panel_multiairport.SetActive (btn_multi_game.isOn);
		this.panel_settings.SetActive (btn_settings.isOn);
		this.panel_information.SetActive (btn_information.isOn);
		this.panel_exit.SetActive (btn_exit.isOn);
	}

	public void OpenHelp() {
		Application.OpenURL (Settings.HELP_URL);
	}

}
