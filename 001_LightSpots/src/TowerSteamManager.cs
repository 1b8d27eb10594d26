/*
 * Keeps a global instance and the stats component, and turns the Steam components off when NOSTEAM
 * is set. Any frame spent in build scene 0 is sent on to scene 1, and ResetAll wipes stats and
 * achievements before requesting them again.
 */
using UnityEngine;
using UnityEngine.UI;
using Steamworks;
using UnityEngine.SceneManagement;



public class TowerSteamManager : MonoBehaviour
{

	public static bool NOSTEAM = false;

	static public TowerSteamManager instance;

	[HideInInspector]
	public  SteamStatsAndAchievements m_StatsAndAchievements;

	void Awake()
	{
		instance = this;		
		m_StatsAndAchievements = GetComponent<SteamStatsAndAchievements>();
		if (NOSTEAM)
		{
			GetComponent<SteamManager>().enabled = false;
			m_StatsAndAchievements.enabled = false;
		}
	}

	void Update()
	{
		if (SceneManager.GetActiveScene().buildIndex == 0)
		{
			SceneManager.LoadScene(1);
		}
	}

	public void ResetAll()
	{
		SteamUserStats.ResetAllStats(true);
		SteamUserStats.RequestCurrentStats();
	}
}
