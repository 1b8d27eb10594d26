/*
 * Queues tutorial popups and shows them one at a time, pausing the game and choosing which of four
 * panels (command window, Adirs, Dbrite, Strip) are visible. AddTut queues a page unless the
 * tutorial is off or the title was already used. Update shows the head of the queue whenever the
 * popup is hidden, and Next hides it, restores time and pause state, and settles panel visibility.
 * Panels shown by earlier pages stay unlocked in the show_ flags.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Tutorial: MonoBehaviour
{
	/// <summary>
	/// Bits 1, 2, 4 and 8 each show one panel, and 15 shows all four. FLAG_SHOW_AVAILABLE instead
	/// shows the panels unlocked so far, and FLAG_WAITALL pages are refused while more than one
	/// page is pending.
	/// </summary>
	public const int FLAG_SHOW_CMD = 1;
	public const int FLAG_SHOW_ADIRS = 2;
	public const int FLAG_SHOW_DBRITE = 4;
	public const int FLAG_SHOW_STRIP = 8;
	public const int FLAG_SHOW_ALL = 15;
	public const int FLAG_WAITALL = 16;

	public const int FLAG_SHOW_AVAILABLE = 32;

	class Tut
	{
		public string title;
		public string text;
		public int flags;
		float offset;
	}

	/// <summary>
	/// Panels unlocked by the pages shown so far; these flags are only ever set to true.
	/// </summary>
	bool show_cmd = false;
	bool show_adirs = false;
	bool show_dbrite = false;
	bool show_strip = false;

	public bool stop_tutorial = false;

	bool prevpause = false;

	List<Tut> tuts = new List<Tut>();

	public GameObject popup;
	public Text txt_title;
	public Text txt_text;
	public Toggle tgl_stoptutor;
	public Text txt_btn;

	public static Tutorial instance;


	public bool t_airplane_init_ground = false;
	public bool t_airplane_init_air = false;
	public bool t_airplane_cleared_to_land = false;

	List<int> used;


	private void Awake()
	{
		instance = this;
		// The tutorial is off when the setting is off or no popup is assigned; then no pages are
		// queued and AddTut refuses every page.
		stop_tutorial = !Settings.instance.tutorial || popup == null;

		used = new List<int>();

		if (stop_tutorial)
		{
			return;
		}

		AddTut("WELCOME TO TOWER!3D", "This quick tutorial will teach you the basics of Tower 3D. You can turn it off anytime by checking the bottom left checkbox. Press NEXT to continue.", 0);
		AddTut("COMMAND PANEL", "This is where you can issue all the commands, see your score and the time, change the camera mode, pause and speed up your game.", FLAG_SHOW_CMD);
	}	

	public bool isWorks()
	{
		if (stop_tutorial)
		{
			return false;
		}

		if (!Settings.instance.tutorial)
		{
			return false;
		}

		return true;
	}

	public void AddTut(string title, string text, int flags = FLAG_SHOW_ALL)
	{
		if (!isWorks())
		{
			return;
		}
		// Duplicates are found by the hash of the raw title, so a page with an already-used title
		// is dropped even after that page has been shown.
		if (used.Contains(title.GetHashCode()))
		{
			return;
		}
		// With 0 or 1 pages pending, a WAITALL page is accepted; with 2 or more it is dropped, not
		// delayed.
		if ((flags & FLAG_WAITALL) > 0 && tuts.Count > 1)
		{
			return;
		}
		used.Add(title.GetHashCode());
		Tut t = new Tut();
		t.title = "TUTORIAL - " + title;
		t.text = text;
		t.flags = flags;
		tuts.Add(t);
	}

	public void Next()
	{		
		// Checking the toggle ends the tutorial, and all four panels are then shown below.
		stop_tutorial = tgl_stoptutor.isOn;
		popup.SetActive(false);		
		Time.timeScale = 1f;

		// Restores the pause button state saved when the popup opened.
		Game.instance.cmdwin.btn_pause.toggled = prevpause;

		// After the last page, the panels return to the unlocked set.
		if (tuts.Count <= 0)
		{
			Game.instance.cmdwin.gameObject.SetActive(show_cmd);
			Adirs.instance.gameObject.SetActive(show_adirs);
			Dbrite.instance.gameObject.SetActive(show_dbrite);
			Strip.instance.gameObject.SetActive(show_strip);
		}

		if (stop_tutorial)
		{
			Game.instance.cmdwin.gameObject.SetActive(true);
			Adirs.instance.gameObject.SetActive(true);
			Dbrite.instance.gameObject.SetActive(true);
			Strip.instance.gameObject.SetActive(true);
		}
	}

	public void Update()
	{
		if (Game.instance.loading)
		{
			return;
		}
		// With faststart and pages pending, all four panels stay hidden on every frame and no
		// popup is shown.
		if (Game.instance.faststart && tuts.Count > 0)
		{
			Game.instance.cmdwin.gameObject.SetActive(false);
			Adirs.instance.gameObject.SetActive(false);
			Dbrite.instance.gameObject.SetActive(false);
			Strip.instance.gameObject.SetActive(false);
			return;
		}
		if (strtime > 2f)
		{
			strtime -= Time.deltaTime;
			return;
		}

		if (tuts.Count > 0 && !popup.activeInHierarchy && !stop_tutorial)
		{
			Tut t = tuts[0];
			tuts.RemoveAt(0);
			txt_title.text = t.title;
			txt_text.text = t.text;

			txt_btn.text = tuts.Count > 0 ? "NEXT" : "CLOSE";

			EventSystem.current.SetSelectedGameObject(txt_btn.gameObject);


			// For example, the COMMAND PANEL page (flag 1) shows only the command window, hides
			// the other three panels and unlocks show_cmd for later pages.
			if ((t.flags & (FLAG_SHOW_AVAILABLE)) > 0)
			{
				Game.instance.cmdwin.gameObject.SetActive(show_cmd);
				Adirs.instance.gameObject.SetActive(show_adirs);
				Dbrite.instance.gameObject.SetActive(show_dbrite);
				Strip.instance.gameObject.SetActive(show_strip);
			} else
			{
				Game.instance.cmdwin.gameObject.SetActive((t.flags & (FLAG_SHOW_CMD)) > 0);
				Adirs.instance.gameObject.SetActive((t.flags & (FLAG_SHOW_ADIRS)) > 0);
				Dbrite.instance.gameObject.SetActive((t.flags & (FLAG_SHOW_DBRITE)) > 0);
				Strip.instance.gameObject.SetActive((t.flags & (FLAG_SHOW_STRIP)) > 0);

				show_cmd |= ((t.flags & (FLAG_SHOW_CMD)) > 0);
				show_adirs |= ((t.flags & (FLAG_SHOW_ADIRS)) > 0);
				show_dbrite |= ((t.flags & (FLAG_SHOW_DBRITE)) > 0);
				show_strip |= ((t.flags & (FLAG_SHOW_STRIP)) > 0);
			}


			// Game time stops while the popup is open. The pause button state is saved first so
			// that Next can put it back.
			Time.timeScale = 0f;

			prevpause = Game.instance.cmdwin.btn_pause.toggled;
			Game.instance.cmdwin.btn_pause.toggled = true;

			popup.SetActive(true);
		}
	}

	float strtime = 1f;

}
