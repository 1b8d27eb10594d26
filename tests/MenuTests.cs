using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// Issue 9: the menus as the host joins them, played with the console player's lines (GameTests' Boot, Play and
	// Load): settings, statistics and achievements on the Steam stand-in, the level's ESC menu, exit and the menu's
	// small parts, the shop offers and the downloader; then the rules these rest on. The Steam stand-in keeps its
	// stats for the whole process, so the tests that count start with the panel's Reset All.
	[Collection("Game")]
	public class MenuTests : GameTestBase
	{
		const string COMPANY = "LightSpotsMenuTests";

		public MenuTests()
			: base(COMPANY)
		{
			Application.temporaryCachePath = Folder();
		}

		public override void Dispose()
		{
			base.Dispose();
			// what a fresh process starts with
			TowerSteamManager.NOSTEAM = false;
			Screen.SetResolution(1920, 1080, true);
			QualitySettings.SetQualityLevel(3);
		}

		static T Get<T>(string name) where T : Component
		{
			GameObject go = GameObject.Find(name);
			Assert.True(go != null, name);
			return go.GetComponent<T>();
		}

		static bool Shown(string name)
		{
			return GameObject.Find(name) != null;
		}

		// A statistics text line by line, without its colour tags.
		static string[] Lines(string name)
		{
			return Regex.Replace(Get<Text>(name).text, "<[^>]+>", "").Split('\n');
		}

		// Apply (or Reset All, Quit) leaves through scene 1, which applies the screen settings and goes on to the menu.
		static void ThroughScene1ToTheMenu()
		{
			Assert.True(GameTests.RunUntil(() => SceneManager.GetActiveScene().buildIndex == Program.SCENE_SCREEN, 2));
			Assert.True(GameTests.RunUntil(() => SceneManager.GetActiveScene().buildIndex == Program.SCENE_MENU && Shown("panel_airport"), 2));
			Player.Frame();
		}

		// The game ends and starts again from its saved preferences, as a new process would.
		void Restart()
		{
			Player.Reset();
			Screen.SetResolution(1920, 1080, true);
			QualitySettings.SetQualityLevel(3);
			string saved = Path.Combine(Application.persistentDataPath, "prefs");
			Application.persistentDataPath = Folder();
			Directory.CreateDirectory(Application.persistentDataPath);
			File.Copy(saved, Path.Combine(Application.persistentDataPath, "prefs"));
			GameTests.Boot();
		}

		static SteamStatsAndAchievements Stats()
		{
			return TowerSteamManager.instance.m_StatsAndAchievements;
		}

		// Reset All on the statistics panel, and the 2 s the panel waits.
		static void ResetAll()
		{
			GameTests.Play("!click btn_information", "!click btn_reset");
			Player.RunFor(2.5f);
		}

		static readonly string[] ACHIEVEMENTS = { "award_100_landings", "award_250_landings", "award_500_landings",
			"award_100_takeoffs", "award_250_takeoffs", "award_500_takeoffs", "award_10_hours", "award_100_hours", "award_250_hours" };

		static string[] Unlocked()
		{
			return ACHIEVEMENTS.Where(a => { bool on; SteamUserStats.GetAchievement(a, out on); return on; }).ToArray();
		}

		// The red of an achievement icon on the statistics panel: 255 once unlocked (gold), 96 while locked (grey).
		static int IconRed(int idx)
		{
			Image icon = GameObject.Find("iconlist").transform.GetChild(idx).GetComponent<Image>();
			Assert.True(icon.gameObject.activeSelf);
			return icon.sprite.texture.GetPixels32()[0].r;
		}

		// ---- one test per job ----

		[Fact]
		public void SettingsAppliedHoldAfterTheScreenSceneAndARestart()
		{
			GameTests.Boot();
			GameTests.Play("!click btn_settings", "!pick dd_resolution 1600 x 900", "!click chk_fullscreen on",
				"!click btn_gfx", "!pick dd_gfx_bloom Off", "!click chk_dof off", "!click btn_back",
				"!slide sld_master 0.5", "!pick dd_speech_gender Prefer Female", "!pick dd_speech_tone Higher",
				"!pick dd_speech_speed Faster", "!click btn_apply");
			ThroughScene1ToTheMenu();

			Action inForce = () =>
			{
				Settings st = Settings.instance;
				Assert.Equal(new[] { 1600, 900 }, new[] { Screen.width, Screen.height });
				Assert.True(Screen.fullScreen);
				Assert.Equal(3, QualitySettings.GetQualityLevel());
				Assert.Equal(new object[] { 0, false, 3, true }, new object[] { st.dd_gfx_bloom, st.chk_dof, st.dd_gfx_antialias, st.chk_ssao });
				Assert.Equal(new object[] { 0.5f, 1, 3, 3 }, new object[] { st.vol_master, st.spc_gender, st.spc_tone, st.spc_speed });
				// the menu music follows the master volume
				Assert.Equal(0.5f, Get<AudioSource>("MenuMusic").volume);
			};
			inForce();

			Restart();
			inForce();
			GameTests.Play("!click btn_settings");
			Assert.StartsWith("1600 x 900", Get<Dropdown>("dd_resolution").captionText.text);
			Assert.Equal("Custom", Get<Dropdown>("dd_quality").captionText.text);
			Assert.True(Get<Toggle>("chk_fullscreen").isOn);
			Assert.Equal(0.5f, Get<Slider>("sld_master").value);
			Assert.Equal("Faster", Get<Dropdown>("dd_speech_speed").captionText.text);
			GameTests.Play("!click btn_gfx");
			Assert.Equal("Off", Get<Dropdown>("dd_gfx_bloom").captionText.text);
			Assert.False(Get<Toggle>("chk_dof").isOn);
		}

		[Fact]
		public void LandingAndTakeoffShowInTheStatisticsAndUnlockNothing()
		{
			GameTests.Boot();
			ResetAll();
			// what a plane sends on a successful landing and takeoff: the count and its 10 points
			Stats().SendStat(SteamStatsAndAchievements.Stats.LANDINGS, 1);
			Stats().SendStat(SteamStatsAndAchievements.Stats.TOTAL_SCORE, 10);
			Stats().SendStat(SteamStatsAndAchievements.Stats.TAKEOFFS, 1);
			Stats().SendStat(SteamStatsAndAchievements.Stats.TOTAL_SCORE, 10);
			// the stats are stored with Steam at the next 10 s check
			Player.RunFor(10.5f);
			GameTests.Play("!click btn_new_game", "!click btn_information");

			Assert.Equal(new[] { "1", "1", "", "20 pts", "0 pts", "20 pts", "", "0:00", "" }, Lines("rightside"));
			float landings, takeoffs;
			SteamUserStats.GetStat("stat_landings", out landings);
			SteamUserStats.GetStat("stat_takeoffs", out takeoffs);
			Assert.Equal(new[] { 1f, 1f }, new[] { landings, takeoffs });
			Assert.Empty(Unlocked());
			for (int i = 0; i < ACHIEVEMENTS.Length; i++)
				Assert.Equal(96, IconRed(i));
			// an icon's title while the pointer is over it
			GameTests.Play("!hover ach_3");
			Assert.Equal("100 takeoffs", Get<Text>("txt_achname").text);
			GameTests.Play("!hover");
			Player.RunFor(0.2f);
			Assert.False(Shown("tooltip"));
		}

		[Fact]
		public void EscapeOpensTheSessionMenuWhichGoesBackToTheGameOrTheMainMenu()
		{
			GameTests.Boot();
			GameTests.Play("!click tgl_tutorial off", "!click 28 on", "!pick dd_time 09:00", "!click btn_play");
			Game game = GameTests.Load();
			Assert.False(Shown("StatMenu"));

			GameTests.Play("!press Escape");
			Assert.True(Shown("StatMenu"));
			game.stat_takeoff = 1 * Airplane.DEFAULT_AIRCMD_LIMIT;
			game.stat_landing = 2 * Airplane.DEFAULT_AIRCMD_LIMIT;
			game.stat_accident = -50;
			game.score = -20;
			game.stat_gametime = 3725.5f;
			Player.Frame();
			Assert.Equal(new[] { "1", "2", "", "30 pts", "-50 pts", "-20 pts", "", "01:02:05", "" }, Lines("StatMenu/rightside"));

			GameTests.Play("!click btn_resume");
			Assert.False(Shown("StatMenu"));
			float daytime = game.daytime;
			Player.RunFor(1);
			Assert.True(game.daytime > daytime);

			GameTests.Play("!press F12");
			Assert.True(Shown("StatMenu"));
			GameTests.Play("!click btn_quit");
			ThroughScene1ToTheMenu();
			Assert.True(Game.instance == null);
			Assert.Equal(1f, Time.timeScale);
		}

		[Fact]
		public void ExitSideMenuHelpMusicAndLogoDoTheirParts()
		{
			GameTests.Boot();
			GameTests.Play("!click btn_exit");
			Assert.True(Shown("panel_exit") && !Shown("panel_airport"));
			GameTests.Play("!click btn_no");
			Assert.True(Get<Toggle>("btn_new_game").isOn && Shown("panel_airport") && !Shown("panel_exit"));

			GameTests.Play("!click btn_help");
			Assert.Contains("Application.OpenURL: http://www.docs.example/tower-promanual", log.ToString());

			AudioSource music = Get<AudioSource>("MenuMusic");
			Assert.Equal(1f, music.volume);
			GameTests.Play("!click tgl_music off");
			Assert.Equal(0f, music.volume);
			Assert.Equal(0, PlayerPrefs.GetInt("menumusic", 1));

			MenuPromode promode = Get<MenuPromode>("Logo");
			Assert.True(promode.logo_pro.gameObject.activeSelf && !promode.logo_normal.gameObject.activeSelf);
			Assert.Equal(1.6f, promode.blur.GetFloat("_blurSizeXY"));
			Assert.True(Shown("txt_pro") && GameObject.Find("Logo").transform.Find("txt_normal") == null);

			GameTests.Play("!click btn_exit", "!click btn_yes");
			Assert.True(Player.quitRequested);
		}

		[Fact]
		public void ShopOffersStayOffWithSteamAndTheDownloaderCachesWhatItFetches()
		{
			Menu_Airport menu = GameTests.Boot();
			BmtMicro shop = menu.GetComponent<BmtMicro>();
			Assert.False(BmtMicro.ON || shop.enabled);
			Assert.Equal(new[] { "TIST - Saint Thomas" }, menu.dd_airport.options.Select(o => o.text));
			Assert.DoesNotContain("vendor.example", log.ToString());

			string src = Path.Combine(Folder(), "offers.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(src));
			File.WriteAllText(src, "{\"success\": true}");
			// a PNG's signature and header: 16 x 16
			byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 16, 0, 0, 0, 16, 8, 6, 0, 0, 0, 0, 0, 0, 0 };
			string img = Path.Combine(Path.GetDirectoryName(src), "offer.png");
			File.WriteAllBytes(img, png);
			Func<string, string, bool, Downloader.Pipe> fetch = (url, file, force) =>
			{
				Downloader.Pipe p = Downloader.instance.Download(url, file, force);
				// the file is read on another thread: wait in real time, not in batch frames
				System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
				while (!p.ready && clock.Elapsed.TotalSeconds < 10)
					Player.Frame();
				Assert.True(p.ready);
				return p;
			};

			Assert.Equal("{\"success\": true}", fetch(new Uri(src).AbsoluteUri, "ad.txt", true).outputText);
			Assert.Equal(16, fetch(new Uri(img).AbsoluteUri, "img1.png", false).outputSprite.texture.width);
			Assert.Equal(png, File.ReadAllBytes(Path.Combine(Application.temporaryCachePath, "img1.png")));
			File.Delete(src);
			File.Delete(img);
			// gone at the source: the cache answers, unless the download is forced
			Assert.Equal("{\"success\": true}", fetch(new Uri(src).AbsoluteUri, "ad.txt", false).outputText);
			Assert.Equal(16, fetch(new Uri(img).AbsoluteUri, "img1.png", false).outputTexture.width);
			Downloader.Pipe forced = fetch(new Uri(src).AbsoluteUri, "ad.txt", true);
			Assert.NotNull(forced.error);
			Assert.Null(forced.outputText);
		}

		// ---- the rules they rest on ----

		[Fact]
		public void QualityPresetsSetTheirOptionsAndOnlyCustomChoicesAreSaved()
		{
			GameTests.Boot();
			GameTests.Play("!click btn_settings", "!click btn_gfx");
			Menu_Settings menu = Get<Menu_Settings>("panel_settings");
			Settings st = Settings.instance;
			Func<object[]> options = () => new object[] { st.chk_chrome, st.chk_sunshaft, st.chk_dof, st.chk_reflection, st.chk_ssao,
				st.dd_gfx_antialias, st.dd_gfx_bloom, st.dd_gfx_tex, st.dd_gfx_shadow };
			var presets = new Dictionary<string, object[]>
			{
				{ "Low", new object[] { false, false, false, false, false, 0, 0, 1, 1 } },
				{ "Medium", new object[] { false, true, false, false, true, 1, 1, 1, 2 } },
				{ "High", new object[] { true, true, true, true, true, 3, 1, 2, 3 } },
			};
			foreach (var preset in presets)
			{
				GameTests.Play("!pick dd_gfx_quality " + preset.Key);
				Assert.Equal(preset.Key, menu.dd_quality.captionText.text);
				Assert.Equal(preset.Value, options());
				Assert.Equal(preset.Value[5], Get<Dropdown>("dd_gfx_antialias").value);
				Assert.Equal(preset.Value[4], Get<Toggle>("chk_ssao").isOn);
			}

			// a preset is applied without writing the options: the next start takes them from the preset
			GameTests.Play("!click btn_back", "!click btn_apply");
			ThroughScene1ToTheMenu();
			Assert.Equal("High", PlayerPrefs.GetString("quality", ""));
			Assert.Equal(-1, PlayerPrefs.GetInt("dd_gfx_antialias", -1));

			// any change on the graphics panel makes it custom, and custom choices are saved
			GameTests.Play("!click btn_settings", "!click btn_gfx", "!click chk_ssao off");
			Assert.Equal(new[] { 3, 3 }, new[] { Get<Menu_Settings>("panel_settings").dd_quality.value, Get<Dropdown>("dd_gfx_quality").value });
			Assert.Equal(new object[] { true, true, true, true, false, 3, 1, 2, 3 }, options());
			GameTests.Play("!click btn_back", "!click btn_apply");
			ThroughScene1ToTheMenu();
			Assert.Equal("Custom", PlayerPrefs.GetString("quality", ""));
			Assert.Equal(new[] { 0, 3, 1, 2, 3 }, new[] { PlayerPrefs.GetInt("chk_ssao", -1), PlayerPrefs.GetInt("dd_gfx_antialias", -1),
				PlayerPrefs.GetInt("dd_gfx_bloom", -1), PlayerPrefs.GetInt("dd_gfx_tex", -1), PlayerPrefs.GetInt("dd_gfx_shadow", -1) });
		}

		[Fact]
		public void SavedValuesOutsideTheListsShowClampedAndApplyAsShown()
		{
			// a monitor size no resolution has, speech choices past the lists, a quality the game does not have
			PlayerPrefs.SetInt("monitor_0_w", 1000);
			PlayerPrefs.SetInt("monitor_0_h", 700);
			PlayerPrefs.SetInt("speech_gender", 9);
			PlayerPrefs.SetInt("speech_speed", 42);
			PlayerPrefs.SetString("quality", "Ultra");
			QualitySettings.SetQualityLevel(1);
			PlayerPrefs.Save();
			GameTests.Boot();
			Assert.Equal(new[] { 1000, 700 }, new[] { Screen.width, Screen.height });
			Assert.Equal(1, Settings.instance.quality);

			GameTests.Play("!click btn_settings");
			Assert.Equal(0, Get<Dropdown>("dd_resolution").value);
			Assert.StartsWith("1280 x 720", Get<Dropdown>("dd_resolution").captionText.text);
			Assert.Equal("Random", Get<Dropdown>("dd_speech_gender").captionText.text);
			Assert.Equal("Random", Get<Dropdown>("dd_speech_speed").captionText.text);
			Assert.Equal("Medium", Get<Dropdown>("dd_quality").captionText.text);

			GameTests.Play("!click btn_apply");
			ThroughScene1ToTheMenu();
			Assert.Equal(new[] { 1280, 720, 2, 5 }, new[] { PlayerPrefs.GetInt("monitor_0_w", 0), PlayerPrefs.GetInt("monitor_0_h", 0),
				PlayerPrefs.GetInt("speech_gender", 0), PlayerPrefs.GetInt("speech_speed", 0) });
			Assert.Equal("Medium", PlayerPrefs.GetString("quality", ""));
		}

		[Fact]
		public void AchievementsUnlockAtTheirThresholds()
		{
			GameTests.Boot();
			ResetAll();
			Stats().SendStat(SteamStatsAndAchievements.Stats.LANDINGS, 99);
			Stats().SendStat(SteamStatsAndAchievements.Stats.TAKEOFFS, 249);
			Stats().SendStat(SteamStatsAndAchievements.Stats.TOTAL_TIME, 9.5f);
			Player.RunFor(10.5f);
			Assert.Equal(new[] { "award_100_takeoffs" }, Unlocked());

			Stats().SendStat(SteamStatsAndAchievements.Stats.LANDINGS, 1);
			Stats().SendStat(SteamStatsAndAchievements.Stats.TAKEOFFS, 1);
			Stats().SendStat(SteamStatsAndAchievements.Stats.TOTAL_TIME, 0.5f);
			Player.RunFor(10.5f);
			Assert.Equal(new[] { "award_100_landings", "award_100_takeoffs", "award_250_takeoffs", "award_10_hours" }, Unlocked());
			Assert.Contains("Achievement 'award_10_hours' unlocked!", log.ToString());

			GameTests.Play("!click btn_new_game", "!click btn_information");
			Assert.Equal(new[] { 255, 96, 96, 255, 255, 96, 255, 96, 96 }, Enumerable.Range(0, 9).Select(IconRed));
			Assert.Equal("10:00", Lines("rightside")[7]);

			// Reset All locks them again
			GameTests.Play("!click btn_reset");
			Player.RunFor(2.5f);
			Assert.Empty(Unlocked());
			Assert.Equal(96, IconRed(0));
		}

		[Fact]
		public void StatisticsWithoutSteamShowThePlayTimeTheGameSaves()
		{
			GameTests.Boot();
			// the level adds its play time in hours as a float
			PlayerPrefs.SetFloat("stat_total_time", 1.5f);
			PlayerPrefs.SetInt("stat_landings", 3);
			TowerSteamManager.NOSTEAM = true;
			GameTests.Play("!click btn_information");

			Assert.Equal(new[] { "0", "3", "", "30 pts", "0 pts", "0 pts", "", "1:30", "" }, Lines("rightside"));
		}
	}
}
