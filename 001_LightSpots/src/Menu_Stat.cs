/*
 * Shows the player's statistics and achievement icons. OnEnable builds one rich-text string for
 * the right column, reading takeoffs, landings, penalties, score and play time from PlayerPrefs
 * when TowerSteamManager.NOSTEAM is set and from the manager's stats object otherwise, then fills
 * the icon list in child order. Hovering an icon shows its title through a timer that Update
 * counts down, and ResetAllStats clears the values, hides the column and closes the menu two
 * seconds later.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System.Collections;

public class Menu_Stat : MonoBehaviour
{
    /// <summary>
    /// Its children are the achievement icons; child i shows achievement i.
    /// </summary>
    public Transform iconlist;
    public Text rightside;

    public Text txt_achname;

    Image[] images;

    /// <summary>
    /// Seconds the achievement name stays visible; Update shows its parent only while this is above
    /// zero.
    /// </summary>
    float timer_showinfo;

    public void OnPointerEnterAch(int idx)
    {
        // A huge value keeps the name visible for as long as the pointer stays on the icon.
        timer_showinfo = 999999.0f;
        txt_achname.text = TowerSteamManager.instance.m_StatsAndAchievements.GetAchivementTitle(idx);
    }

    public void OnPointerExitAch()
    {
        // The name stays up for 0.1 seconds, and entering another icon within that time keeps it
        // visible.
        timer_showinfo = 0.1f;
    }

    public void ResetAllStats()
    {
        if (TowerSteamManager.NOSTEAM)
        {
            PlayerPrefs.SetInt("stat_takeoffs", 0);
            PlayerPrefs.SetInt("stat_landings", 0);
            PlayerPrefs.SetInt("stat_penalties", 0);
            PlayerPrefs.SetInt("stat_total_score", 0);
            PlayerPrefs.SetInt("stat_total_time", 0);
            PlayerPrefs.Save();
        }
        else
        {
            TowerSteamManager.instance.ResetAll();
        }

        // The column is hidden at once and shown again when the coroutine closes the menu.
        StartCoroutine(coWaitALittle());
        rightside.gameObject.SetActive(false);
    }

    IEnumerator coWaitALittle()
    {
        yield return new WaitForSeconds(2.0f);

        gameObject.SetActive(false);
        rightside.gameObject.SetActive(true);

        yield return 0;
    }

    void OnEnable()
    {
        NetworkMgr.instance.NetworkDisable();
        // The name popup starts hidden with the timer at zero.
        txt_achname.transform.parent.gameObject.SetActive(false);
        timer_showinfo = 0.0f;
        string right = string.Empty;

        if (TowerSteamManager.NOSTEAM)
        {
            right += "<color=#fff>" + PlayerPrefs.GetInt("stat_takeoffs", 0) + "</color>\n";
            right += "<color=#fff>" + PlayerPrefs.GetInt("stat_landings", 0) + "</color>\n";
            right += "\n";
            // Each takeoff and landing counts as Airplane.DEFAULT_AIRCMD_LIMIT points, e.g. 3
            // takeoffs and 2 landings give 5 times that limit; zero or less shows as white 0 pts.
            int total_score = (PlayerPrefs.GetInt("stat_takeoffs", 0) + PlayerPrefs.GetInt("stat_landings", 0)) * Airplane.DEFAULT_AIRCMD_LIMIT;

            if (total_score > 0)
            {
                right += "<color=#90ff90>" + total_score + " pts</color>\n";
            }
            else
            {
                right += "<color=#fff>0 pts</color>\n";
            }

            // Penalties are shown in red only when negative; zero or a positive value prints 0
            // pts.
            if (PlayerPrefs.GetInt("stat_penalties", 0) < 0)
            {
                right += "<color=#ff9090>" + PlayerPrefs.GetInt("stat_penalties", 0) + " pts</color>\n";
            }
            else
            {
                right += "<color=#fff>0 pts</color>\n";
            }

            // Total score is red when negative, green when positive and a white 0 pts when zero.
            if (PlayerPrefs.GetInt("stat_total_score", 0) < 0)
            {
                right += "<color=#ff9090>" + PlayerPrefs.GetInt("stat_total_score", 0) + " pts</color>\n";
            }
            else if (PlayerPrefs.GetInt("stat_total_score", 0) > 0)
            {
                right += "<color=#90ff90>" + PlayerPrefs.GetInt("stat_total_score", 0) + " pts</color>\n";
            }
            else
            {
                right += "<color=#fff>0 pts</color>\n";
            }

            right += "\n";
            // The stored time is in hours, shown as h:mm, e.g. 1.5 hours gives "1:30".
            int total_time = (int)(PlayerPrefs.GetFloat("stat_total_time", 0) * 60);
            int mins = total_time % 60;
            total_time /= 60;
            right += "<color=#fff>" + total_time + ":";

            if (mins < 10) { right += "0"; }

            right += mins + "</color>\n";
        }
        else if (TowerSteamManager.instance != null)
        {
            // Same layout and rules as the branch above, read from the manager's stats object,
            // including the h:mm conversion of total time.
            right += "<color=#fff>" + TowerSteamManager.instance.m_StatsAndAchievements.stat_takeoffs + "</color>\n";
            right += "<color=#fff>" + TowerSteamManager.instance.m_StatsAndAchievements.stat_landings + "</color>\n";
            right += "\n";

            int total_score = (int)((TowerSteamManager.instance.m_StatsAndAchievements.stat_takeoffs + TowerSteamManager.instance.m_StatsAndAchievements.stat_landings)) * Airplane.DEFAULT_AIRCMD_LIMIT;

            if (total_score > 0)
            {
                right += "<color=#90ff90>" + total_score + " pts</color>\n";
            }
            else
            {
                right += "<color=#fff>0 pts</color>\n";
            }

            if (TowerSteamManager.instance.m_StatsAndAchievements.stat_penalties < 0)
            {
                right += "<color=#ff9090>" + TowerSteamManager.instance.m_StatsAndAchievements.stat_penalties + " pts</color>\n";
            }
            else
            {
                right += "<color=#fff>0 pts</color>\n";
            }

            if (TowerSteamManager.instance.m_StatsAndAchievements.stat_total_score < 0)
            {
                right += "<color=#ff9090>" + TowerSteamManager.instance.m_StatsAndAchievements.stat_total_score + " pts</color>\n";
            }
            else if (TowerSteamManager.instance.m_StatsAndAchievements.stat_total_score > 0)
            {
                right += "<color=#90ff90>" + TowerSteamManager.instance.m_StatsAndAchievements.stat_total_score + " pts</color>\n";
            }
            else
            {
                right += "<color=#fff>0 pts</color>\n";
            }

            right += "\n";
            int total_time = (int)(TowerSteamManager.instance.m_StatsAndAchievements.stat_total_time * 60);
            int mins = total_time % 60;
            total_time /= 60;
            right += "<color=#fff>" + total_time + ":";

            if (mins < 10) { right += "0"; }

            right += mins + "</color>\n";
        }
        else
        {
            // Reached only when NOSTEAM is off and no manager instance exists.
            right = "STEAM NOT RUNNING!";
        }

        rightside.text = right;
        // A reset hides the text until its close; closing sooner stops that, so it is shown here.
        rightside.gameObject.SetActive(true);


        int count = iconlist.childCount;
        images = new Image[count];

        // An icon stays hidden when the manager is absent or returns no icon for that index; a
        // null icon leaves the old sprite in place.
        for (int i = 0; i < count; i++)
        {
            images[i] = iconlist.GetChild(i).GetComponent<Image>();

            Sprite icon = null;

            if (TowerSteamManager.instance != null)
            {
                icon = TowerSteamManager.instance.m_StatsAndAchievements.GetAchivementIcon(i);
                if (icon != null)
                {
                    images[i].sprite = icon;
                }
            }

            images[i].gameObject.SetActive(icon != null);
        }
    }

    void Update()
    {
        // Scaled time, so with Time.timeScale at 0 the popup timer does not count down.
        timer_showinfo -= Time.deltaTime;
        txt_achname.transform.parent.gameObject.SetActive(timer_showinfo > 0);
    }
}
