/*
 * Exit quits the application; No switches the new-game toggle back on.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class Menu_Exit : MonoBehaviour
{
	public Toggle btn_newgame;
	public void Exit() {
		Application.Quit();
	}
	public void No() {
		btn_newgame.isOn = true;
	}
}
