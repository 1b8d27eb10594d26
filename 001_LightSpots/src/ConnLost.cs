/*
 * Each frame, once a loaded game has lost its network connection, pauses the game, sets the pause
 * button and shows the lost-connection popup.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ConnLost : MonoBehaviour
{
	public GameObject pop_connlost;

	/// <summary>
	/// Restores normal time before leaving for scene 1.
	/// </summary>
	public void Quit()
	{
		Time.timeScale = 1f;
		SceneManager.LoadScene(1);
	}
	// Update is called once per frame
	void Update()
	{
		if (NetworkGameManager.instance != null && NetworkConnectionMgr.instance!=null &&
		    Game.instance != null && !Game.instance.loading && !NetworkConnectionMgr.instance.isConnected())
		{
			NetworkGameManager.instance.Networkpause_on = true;
			Game.instance.cmdwin.btn_pause.toggled = true;
			Time.timeScale = 0f;
			pop_connlost.SetActive(true);
		}
	}
}
