using UnityEngine;
#if !(UNITY_DASHBOARD_WIDGET || UNITY_WEBPLAYER || UNITY_WP8 || UNITY_METRO || NETFX_CORE)
using Steamworks;
#endif


public class SteamStatsAndAchievements : MonoBehaviour {

	private CGameID m_GameID;

	private bool m_bRequestedStats;
	private bool m_bStatsValid;
	private bool m_bStoreStats;

	private float m_flGameFeetTraveled;
	private float m_ulTickCountGameStart;
	private double m_flGameDurationSeconds;

	public float stat_total_time;
	public float stat_total_score;
	public float stat_penalties;
	public float stat_landings;
	public float stat_takeoffs;

	#if !(UNITY_DASHBOARD_WIDGET || UNITY_WEBPLAYER || UNITY_WP8 || UNITY_METRO || NETFX_CORE)

	protected Callback<UserStatsReceived_t> m_UserStatsReceived;
	protected Callback<UserStatsStored_t> m_UserStatsStored;
	protected Callback<UserAchievementStored_t> m_UserAchievementStored;
	protected Callback<UserAchievementIconFetched_t> m_UserAchievementIconFetched;


	public enum Stats{
		TOTAL_TIME,
		TOTAL_SCORE,
		PENALTIES,
		LANDINGS,
		TAKEOFFS
	}

	private enum Achievement : int {
		award_100_landings,
		award_250_landings,
		award_500_landings,

		award_100_takeoffs,
		award_250_takeoffs,
		award_500_takeoffs,

		award_10_hours,
		award_100_hours,
		award_250_hours
	};

	private Achievement_t[] m_Achievements = new Achievement_t[] {
		new Achievement_t(Achievement.award_100_landings, "100 landings", ""),
		new Achievement_t(Achievement.award_250_landings, "250 landings", ""),
		new Achievement_t(Achievement.award_500_landings, "500 landings", ""),
		new Achievement_t(Achievement.award_100_takeoffs, "100 takeoffs", ""),
		new Achievement_t(Achievement.award_250_takeoffs, "250 takeoffs", ""),
		new Achievement_t(Achievement.award_500_takeoffs, "500 takeoffs", ""),
		new Achievement_t(Achievement.award_10_hours, "First 10 hours", ""),
		new Achievement_t(Achievement.award_100_hours, "First 100 hours", ""),
		new Achievement_t(Achievement.award_250_hours, "First 250 hours", ""),
	};


	// An Achievement class holding the achievement state and its icon
	private class Achievement_t {
		public Achievement m_eAchievementID;
		public string m_strName;
		public string m_strDescription;
		public bool m_bAchieved;
		
		public int m_iconidx;
		public Sprite m_icon;

		/// <summary>
		/// Creates an Achievement
		/// You must also add the Achievement names using the Steamworks.NET Achievement Editor.
		/// </summary>
		public Achievement_t(Achievement achievementID, string name, string desc) {
			m_eAchievementID = achievementID;
			m_strName = name;
			m_strDescription = desc;
			m_bAchieved = false;
			m_icon = null;
		}

		public void RefreshIcon(){
			int img = SteamUserStats.GetAchievementIcon(this.m_eAchievementID.ToString());
			if(img!=0){
				if(m_iconidx != img) {
					m_iconidx = img;
				} else {
					return;
				}
				Debug.Log("Gicon found: "+m_eAchievementID);
				uint width,height;
				if (SteamUtils.GetImageSize(img, out width, out height)) {
					byte[] rgba = new byte[width * height * 4];
					
					Debug.Log("icon found: "+width+"x"+height);
					SteamUtils.GetImageRGBA(img, rgba, (int) (width * height * 4));
					
					// The icon it replaces is released with its texture.
					if (m_icon != null)
						UnityEngine.Object.Destroy(m_icon.texture);
					Texture2D texture = new Texture2D((int)width, (int)height, TextureFormat.ARGB32, false);
					Color32[] pix = new Color32[ width * height];
					for (int i = 0; i < pix.Length; i++) {
						// Steam gives the rows top-down, the texture takes them bottom-up.
						int p = (((int)height - 1 - i / (int)width) * (int)width + i % (int)width) * 4;
						pix[i].r = rgba[p + 0];
						pix[i].g = rgba[p + 1];
						pix[i].b = rgba[p + 2];
						pix[i].a = 255;
					}
					texture.SetPixels32(pix);
					texture.Apply();
					this.m_icon=Sprite.Create(texture, new Rect(0f, 0f, (float)width, (float)height), Vector2.one/2f);
				}
			}
		
		}



	}
	#endif
	float refresh_timer;


	//Mono

	void OnEnable() {
		if (TowerSteamManager.NOSTEAM) {
			this.enabled = false;
			return;
		}

		if (!SteamManager.Initialized) {
			return;
		}

		AppId_t id = SteamUtils.GetAppID();
		m_GameID = new CGameID(id);

		#if !(UNITY_DASHBOARD_WIDGET || UNITY_WEBPLAYER || UNITY_WP8 || UNITY_METRO || NETFX_CORE)

		m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
		m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
		m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
		m_UserAchievementIconFetched = Callback<UserAchievementIconFetched_t>.Create(OnAchievementIconFetched);

		m_bRequestedStats = false;
		m_bStatsValid = false;
		#endif
	}
			#if !(UNITY_DASHBOARD_WIDGET || UNITY_WEBPLAYER || UNITY_WP8 || UNITY_METRO || NETFX_CORE)

	public Sprite GetAchivementIcon(int idx){
		if(m_Achievements.Length>idx&&idx>=0) {
			return this.m_Achievements[idx].m_icon;
		}
		return null;
	}
	public string GetAchivementTitle(int idx){
		if(m_Achievements.Length>idx&&idx>=0) {
			return SteamUserStats.GetAchievementDisplayAttribute(this.m_Achievements[idx].m_eAchievementID.ToString(),"name");
		}
		return null;
	}
	
	void Update() {
		if (!SteamManager.Initialized) {
			return;
		}
		
		if (!m_bRequestedStats) {
			// Is Steam Loaded? if no, can't get stats, done

			if (!SteamManager.Initialized) {
				m_bRequestedStats = true;
				return;
			}
			
			// If yes, request our stats
			bool bSuccess = SteamUserStats.RequestCurrentStats();
			
			// This function should only return false if we weren't logged in, and we already checked that.
			// But handle it being false again anyway, just ask again later.
			m_bRequestedStats = bSuccess;
		}
		
		if (!m_bStatsValid)
			return;

		refresh_timer -= Time.unscaledDeltaTime;
		if( refresh_timer > 0f ){
			return;
		}
		refresh_timer=10f; 

		//Check achievements
		foreach (Achievement_t ach in m_Achievements) {

			if (ach.m_bAchieved) {
				continue;
			}

			switch(ach.m_eAchievementID)
			{
			case Achievement.award_100_landings:
				if( stat_landings >= 100f ){
					UnlockAchievement(ach);
					SteamUserStats.GetAchievementIcon( ach.m_eAchievementID.ToString() );
				}
				break;
			case Achievement.award_250_landings:
				if( stat_landings >= 250f ){
					UnlockAchievement(ach);
					SteamUserStats.GetAchievementIcon( ach.m_eAchievementID.ToString() );
				}
				break;
			case Achievement.award_500_landings:
				if( stat_landings >= 500f ){
					UnlockAchievement(ach);
					SteamUserStats.GetAchievementIcon( ach.m_eAchievementID.ToString() );
				}
				break;
			case Achievement.award_100_takeoffs:
				if( stat_takeoffs >= 100f ){
					UnlockAchievement(ach);
					SteamUserStats.GetAchievementIcon( ach.m_eAchievementID.ToString() );
				}
				break;
			case Achievement.award_250_takeoffs:
				if( stat_takeoffs >= 250f ){
					UnlockAchievement(ach);
					SteamUserStats.GetAchievementIcon( ach.m_eAchievementID.ToString() );
				}
				break;
			case Achievement.award_500_takeoffs:
				if( stat_takeoffs >= 500f ){
					UnlockAchievement(ach);
					SteamUserStats.GetAchievementIcon( ach.m_eAchievementID.ToString() );
				}
				break;
			case Achievement.award_10_hours:
				if( stat_total_time >= 10f ){
					UnlockAchievement(ach);
					SteamUserStats.GetAchievementIcon( ach.m_eAchievementID.ToString() );
				}
				break;
			case Achievement.award_100_hours:
				if( stat_total_time >= 100f ){
					UnlockAchievement(ach);
					SteamUserStats.GetAchievementIcon( ach.m_eAchievementID.ToString() );
				}
				break;
			case Achievement.award_250_hours:
				if( stat_total_time >= 250f ){
					UnlockAchievement(ach);
					SteamUserStats.GetAchievementIcon( ach.m_eAchievementID.ToString() );
				}
				break;
			}
			ach.RefreshIcon();
			
		}
		if (m_bStoreStats) {
			SteamUserStats.SetStat("stat_total_time", stat_total_time);
			SteamUserStats.SetStat("stat_takeoffs", stat_takeoffs);
			SteamUserStats.SetStat("stat_landings", stat_landings);
			SteamUserStats.SetStat("stat_penalties", stat_penalties);
			SteamUserStats.SetStat("stat_total_score", stat_total_score);

			bool bSuccess = SteamUserStats.StoreStats();
			m_bStoreStats = !bSuccess;
		}

	}
	public void SendStat(Stats type, float val){
		if (!m_bStatsValid) {
			return;
		}
		switch(type){
		case Stats.TOTAL_TIME: stat_total_time+=val;
			break;
		case Stats.TOTAL_SCORE: stat_total_score+=val;
			break;
		case Stats.PENALTIES:  stat_penalties+=val;
			break;
		case Stats.LANDINGS:  stat_landings+=val;
			break;
		case Stats.TAKEOFFS:   stat_takeoffs+=val;
			break;
		}
		m_bStoreStats=true;
	}
	
	//-----------------------------------------------------------------------------
	// Purpose: Unlock this achievement
	//-----------------------------------------------------------------------------
	private void UnlockAchievement(Achievement_t achievement) {
		achievement.m_bAchieved = true;

		// mark it down
		SteamUserStats.SetAchievement(achievement.m_eAchievementID.ToString());

		// Store stats end of frame
		m_bStoreStats = true;
	}


	#endif

	//-----------------------------------------------------------------------------
	// Purpose: We have stats data from Steam. It is authoritative, so update
	//			our data with those results now.
	//-----------------------------------------------------------------------------
	private void OnUserStatsReceived(UserStatsReceived_t pCallback) {
		if (!SteamManager.Initialized)
			return;
		
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID == pCallback.m_nGameID) {
			if (EResult.k_EResultOK == pCallback.m_eResult) {
				Debug.Log("Received stats and achievements from Steam\n");

				m_bStatsValid = true;

				// load achievements
				foreach (Achievement_t ach in m_Achievements) {
					bool ret = SteamUserStats.GetAchievement(ach.m_eAchievementID.ToString(), out ach.m_bAchieved);
					if (ret) {
						ach.m_strName = SteamUserStats.GetAchievementDisplayAttribute(ach.m_eAchievementID.ToString(), "name");
						ach.m_strDescription = SteamUserStats.GetAchievementDisplayAttribute(ach.m_eAchievementID.ToString(), "desc");
						ach.RefreshIcon();
					}
					else {
						Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + ach.m_eAchievementID + "\nIs it registered in the Steam Partner site?");
					}
				}
				SteamUserStats.GetStat("stat_total_time", out stat_total_time);
				SteamUserStats.GetStat("stat_takeoffs", out stat_takeoffs);
				SteamUserStats.GetStat("stat_landings", out stat_landings);
				SteamUserStats.GetStat("stat_penalties", out stat_penalties);
				SteamUserStats.GetStat("stat_total_score", out stat_total_score);


			} else {
				Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
			}
		}
	}
	#if !(UNITY_DASHBOARD_WIDGET || UNITY_WEBPLAYER || UNITY_WP8 || UNITY_METRO || NETFX_CORE)

	//-----------------------------------------------------------------------------
	// Purpose: Our stats data was stored!
	//-----------------------------------------------------------------------------
	private void OnUserStatsStored(UserStatsStored_t pCallback) {
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID == pCallback.m_nGameID) {
			if (EResult.k_EResultOK == pCallback.m_eResult) {
				return;
			}
			else if (EResult.k_EResultInvalidParam == pCallback.m_eResult) {
				// One or more stats we set broke a constraint. They've been reverted,
				// and we should re-iterate the values now to keep in sync.
				Debug.Log("StoreStats - some failed to validate");
				// fake up a callback here so that we re-load the values.
				UserStatsReceived_t callback = new UserStatsReceived_t();
				callback.m_eResult = EResult.k_EResultOK;
				callback.m_nGameID = (ulong)m_GameID;
				OnUserStatsReceived(callback);
			}
			else {
				Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
			}
		}
	}

	//-----------------------------------------------------------------------------
	// Purpose: An achievement was stored
	//-----------------------------------------------------------------------------
	private void OnAchievementStored(UserAchievementStored_t pCallback) {
		// We may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID == pCallback.m_nGameID) {
			if (0 == pCallback.m_nMaxProgress) {
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
			}
			else {
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
			}
		}
	}



	private Achievement_t getByID(string id){
		for (int i = 0; i < m_Achievements.Length; i++) {
			if (m_Achievements[i].m_eAchievementID.ToString()==id) {
				return m_Achievements[i];
			}
			
		}
		return null;
	}

	

	private void OnAchievementIconFetched(UserAchievementIconFetched_t pCallback){
		
		getByID(pCallback.m_rgchAchievementName).RefreshIcon();
		
	}	

	#endif


public void Render() {
	return;
}

}
