using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game statistics menu, opened by Game on Escape or F12. It shows this session's figures
/// in the order of the main menu's statistics panel, and goes back to the game or leaves the
/// level.
/// </summary>
public class SessionStat : MonoBehaviour
{
    public static SessionStat instance;

    public Text rightside;
    public ConnLost connlost;

    /// <summary>
    /// The menu object starts active so this runs, then hides until Game shows it.
    /// </summary>
    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public void Resume()
    {
        gameObject.SetActive(false);
    }

    public void Quit()
    {
        connlost.Quit();
    }

    // The game runs on behind the menu, so the figures are refreshed every frame.
    void Update()
    {
        Game gmd = Game.instance;
        string right = string.Empty;

        // Game counts landings and takeoffs in points, DEFAULT_AIRCMD_LIMIT for each.
        right += "<color=#fff>" + gmd.stat_takeoff / Airplane.DEFAULT_AIRCMD_LIMIT + "</color>\n";
        right += "<color=#fff>" + gmd.stat_landing / Airplane.DEFAULT_AIRCMD_LIMIT + "</color>\n";
        right += "\n";

        int total_score = gmd.stat_takeoff + gmd.stat_landing;

        if (total_score > 0)
        {
            right += "<color=#90ff90>" + total_score + " pts</color>\n";
        }
        else
        {
            right += "<color=#fff>0 pts</color>\n";
        }

        if (gmd.stat_accident < 0)
        {
            right += "<color=#ff9090>" + gmd.stat_accident + " pts</color>\n";
        }
        else
        {
            right += "<color=#fff>0 pts</color>\n";
        }

        if (gmd.score < 0)
        {
            right += "<color=#ff9090>" + gmd.score + " pts</color>\n";
        }
        else if (gmd.score > 0)
        {
            right += "<color=#90ff90>" + gmd.score + " pts</color>\n";
        }
        else
        {
            right += "<color=#fff>0 pts</color>\n";
        }

        right += "\n";
        // Play time is game seconds, shown as hh:mm:ss.
        right += "<color=#fff>" + TM.FloatTimeToStrTime(gmd.stat_gametime / 86400f) + "</color>\n";

        rightside.text = right;
    }
}
