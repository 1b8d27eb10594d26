/*
 * Fills and keeps up one flight data strip in the UI for an Airplane. CreateItem caches the
 * plane's text fields (flight, type, random digits, counter number, time, level and emergency) and
 * calls Refresh, which writes them into the column texts. Start caches the colours and, if
 * CreateItem ran first, refreshes again. Update runs every frame: it destroys the strip once its
 * plane is gone and tints the background for selection and ownership. While a Game instance
 * exists, it also updates the cleared checkmark, the pushback and local traffic lines in col4, and
 * the runway history in col5.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Networking;

public class StripItem : MonoBehaviour {
    public Text col1;
    public Text col2;
    public Text col3;
    public InputField col4;
    public Text col5;
    public Text col5_b;
    public GameObject cleared_checkmark;
    /// <summary>
    /// The strip's plane; Update destroys this strip as soon as it reads null.
    /// </summary>
    public Airplane _ap;
    public string _flightnum;   // 1 col
    public string _type;           // 1 col
    public string _rnd;         // 1 col
    public string _arbnum;      // 2 col
    public string _utc;         // 2 col
    public string _flightlev;   // 2 col
    public string _info1;       // 4 col
    public string _info2;       // 4 col
    public string _emergency;   // 4 col
    public string _from; // 3 col1
    public string _to;   // 3 col2
    public string _prevway;
    public bool _dep;
    public int _runwaycnt;

    private Color color_bg;
    private Color color_hi;
    private Image bg;

    /// <summary>
    /// Counts the runway entries written into col5 since the last clear; after six entries, the
    /// next runway change clears the columns and starts over.
    /// </summary>
    int cnt = 0;      // serial count
    /// <summary>
    /// The last runway text appended, so a runway is only appended when it differs from this.
    /// </summary>
    string curr_runway = null;

    /// <summary>
    /// Static, so every strip shares it: each CreateItem call that gets past the Game check takes
    /// the next number (1, 2, 3 and so on).
    /// </summary>
    static int squakcnt = 1;

    /// <summary>
    /// Selects this strip's plane by name in whichever of Game and MMBase has an instance; if both
    /// exist, both are told.
    /// </summary>
    public void Click()
    {
        if (Game.instance != null)
            Game.instance.cmdwin.SetPlane(_ap._name);

        if (MMBase.instance != null)
            MMBase.instance.SelectPlane(_ap._name);
    }

    public StripItem CreateItem(Airplane ap, bool i_dep)
    {
        if (Tutorial.instance != null && Tutorial.instance.isWorks())
        {
            if (i_dep)
            {
                Tutorial.instance.AddTut("DEPARTURE STRIPS", "These are the data strips for the departing traffic. It will show you the runway that you assigned for takeoff.", 8);
            }
            else
            {
                Tutorial.instance.AddTut("ARRIVAL STRIPS", "These are the data strips of your arrival traffic. " +
                    "They show you the selected runway for the plane to land after issuing a landing clearance. You can also change the landing runway by Enter final command.", 8);
            }
        }

        _ap = ap;
        // Without a Game instance only the plane is stored, and the text fields stay unset; Update
        // then stops after colouring the background.
        if (Game.instance == null)
            return this;

        _flightnum = ap._name;
        _type = ap._timetable.type;
        if (ap._type._category == Airptype.CATEGORY.III)
            _type += "/H";

        // Four random digits, each 0 to 7, because the integer overload of Random.Range excludes
        // its upper bound.
        for (int i = 0; i < 4; i++)
            _rnd += "" + UnityEngine.Random.Range(0, 8);
        _arbnum = TM.GetPadNum(squakcnt, 4);
        squakcnt++;

        // daytime is a fraction of a day: 0.6 gives hours=14, minutes=(int)864-840=24, shown as "1424".
        int hours = (int)(ap._timetable.daytime * 24);
        int minutes = (int)(ap._timetable.daytime * 24 * 60) - hours * 60;
        _utc = TM.GetPadNum(hours, 2) + TM.GetPadNum(minutes, 2);

        if (i_dep)
            _flightlev = "";
        else
        {
            // Arrivals show altitude plus airfield._alt, and an altitude of 0 counts as 3000. With
            // airfield._alt 500, this gives "3500", or "2500" for an altitude of 2000.7 after the
            // int cast.
            if (ap._alt == 0)
                _flightlev = "" + (3000 + Game.instance.airfield._alt);
            else
                _flightlev = "" + ((int)(ap._alt + Game.instance.airfield._alt));
        }

        _info1 = "-";
        switch (ap._emergency)
        {
            case Airplane.EMERGENCY.NORADIO: _emergency = "NO COMMUNICATION"; break;
            case Airplane.EMERGENCY.BIRDSTRIKE: _emergency = "BIRDSTRIKE EMERGENCY"; break;
            case Airplane.EMERGENCY.MECHANICAL: _emergency = "MECHANICAL EMERGENCY"; break;
            case Airplane.EMERGENCY.MEDICAL: _emergency = "MEDICAL EMERGENCY"; break;
            default: _emergency = ""; break;
        }
        _info2 = "-";

        // Together with Refresh emptying col5 and col5_b, this restarts the runway history.
        _prevway = "";
        cnt = 0;
        curr_runway = "";

        _dep = i_dep;

        if (cleared_checkmark != null)
            cleared_checkmark.SetActive(false);

        Refresh();

        return this;
    }

    // Use this for initialization
    void Start () {
        // color_hi is yellow with the background's own alpha, so highlighting changes only the
        // colour, not the transparency.
        bg = GetComponent<Image>();
        color_bg = bg.color;
        color_hi = Color.yellow;
        color_hi.a = color_bg.a;

        if (cleared_checkmark != null)
            cleared_checkmark.SetActive(false);

        // Setting col4 to "-" lets the next Refresh fill it with info, emergency and info2; once
        // filled, Refresh leaves it alone, so later edits there are kept.
        col4.text = "-";
        if (_ap != null && Game.instance != null) Refresh();   // CreateItem ran first: its lines back

        curr_runway = "";

        // Outside the PRO version, the col4 input field can't be edited and doesn't catch clicks.
        if(!Settings.PRO_VERSION)
        {
            col4.interactable = false;
            col4.GetComponent<Image>().raycastTarget = false;
        }

    }

    /// <summary>
    /// Rereads name, origin and destination from _ap (which must be set), then writes the cached
    /// fields as newline-separated lines. Emptying col5 and col5_b leaves the runway history blank
    /// until the next runway change.
    /// </summary>
    void Refresh()
    {
        _flightnum = _ap._name;
        _from = _ap._timetable.from;
        _to = _ap._timetable.to;

        col1.text = _flightnum + "\n" + _type + "\n" + _rnd;
        col2.text = _utc + "\n" + _flightlev + "\n" + _arbnum;
        col3.text = _from + "\n" + _to;
        if(col4.text == "-")
        {
            col4.text = _info1 + "\n" + _emergency + "\n" + _info2; // to be changed on update
        }
        col5.text = "";
        col5_b.text = "";
    }
    // Update is called once per frame

    public void Update () {
        if (_ap == null)   // if plane prematurely deleted ... dead object protect
        {
            Destroy(gameObject);
            return;
        }
        // bg stays null until Start has run; calling Start here covers an Update that comes first.
        if (object.Equals(bg, null))
        {
            Start();
        }

        // cap is the plane currently selected in whichever controller exists, and it decides the
        // highlight.
        Airplane cap = null;
        if (Game.instance != null)
            cap = Game.instance.cmdwin.cap;
        else if (MMBase.instance != null)
            cap = MMBase.instance.current_plane;

        // If the controller setting is neither OWNER_BOTH nor this plane's owner, the strip is
        // greyed with Color.white/2, which is (0.5, 0.5, 0.5, 0.5). A selected strip averages that
        // with color_hi, giving about (0.75, 0.71, 0.26) in colour.
        if (Settings.instance.controller != Airplane.OWNER.OWNER_BOTH && Settings.instance.controller != _ap._owner)
        {
            if (cap == _ap)
            {
                bg.color = (color_hi + Color.white/2)/2f;
            }
            else
            {
                bg.color = Color.white/2;
            }
        }
        else
        {
            if(cap == _ap)
            {
                bg.color = color_hi;
            }
            else
            {
                bg.color = color_bg;
            }
        }

        // Everything below needs the Game instance.
        if (Game.instance == null)
            return;

        if (cleared_checkmark != null)
        {
            // The checkmark shows once the plane has LT_LAND or _takeoff set, and it is toggled
            // only when that state changes.
            bool isclr = _ap._landtrick == Airplane.LANDING_TRICKS.LT_LAND || _ap._takeoff;
            if (isclr != cleared_checkmark.activeSelf)
                cleared_checkmark.SetActive(isclr);
        }

        //info to strip
        string rw = "";
        // rw is the target runway name, with "@" and the _atroad name added if set, left-padded to
        // 7 characters; for example, "09@A2" becomes "  09@A2".
        if (_ap._trgrunway != null)
        {
            rw = _ap._trgrunway.name;

            if (_ap._atroad != null)
                rw += "@" + _ap._atroad.name;

            rw = rw.PadLeft(7);

        }

        if (col4.text.Length > 0)
        {
            // The old second line, p[1], is carried over, so the emergency text or whatever was
            // typed there survives the rebuild.
            string[] p = col4.text.Split('\n');


            if (_ap._localtraffic)
            {
                // Only one local traffic count shows, with stop and go first, then touch and go,
                // then low approach; two touch and goes give "2xTOUCH AND GO".
                if (_ap._stopngo > 0)
                {
                    _info2 = "" + _ap._stopngo + "x" + "STOP AND GO ";
                }
                else if (_ap._touchngo > 0)
                {
                    _info2 = "" + _ap._touchngo + "x" + "TOUCH AND GO";
                }
                else if (_ap._lowapp > 0)
                {
                    _info2 = "" + _ap._lowapp + "x" + "LOW APPROACH";
                }
                else
                    _info2 = "-";
            }
            else
                _info2 = "-";



            // The first line reads "pushback" only in the PRO version, for an outgoing plane that
            // either isn't requesting pushback or has _lv below 0; otherwise it reads "-".
            col4.text =
                ((!_ap._requestingpush || _ap._lv < 0) && (Settings.PRO_VERSION && _ap._action == Airplane.ACTIONS.ACTION_OUTGOING) ? "pushback" : "-")
                + "\n" + (p.Length > 1 ? p[1] : "")
                + "\n" + _info2;
        }


        // Rebuilds the columns when _ap.name or the plane's origin no longer matches the cached
        // values.
        if (_ap.name != _flightnum || _ap._timetable.from != _from)
            Refresh();

        if (_ap._trgrunway != null)
        {
            if (!rw.Equals(curr_runway))
            {

                if (cnt >= 6)
                {
                    col5.text = "";
                    col5_b.text = "";
                    cnt = 0;
                }

                // Entries pair up per line: a newline follows the entries at cnt 1, 3 and 5.
                // col5_b gets " ======" for every entry after the first, with a newline after the
                // marks at cnt 2 and 4.
                col5.text = col5.text + rw;
                if (cnt > 0)
                    col5_b.text = col5_b.text + " ======";
                if (cnt % 2 == 1)
                    col5.text = col5.text + "\n";
                if (cnt % 2 == 0 && cnt > 0)
                    col5_b.text = col5_b.text + "\n";
                curr_runway = rw;
                cnt++;

            }
        }
    }
}
