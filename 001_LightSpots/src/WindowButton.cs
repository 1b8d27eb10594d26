/*
 * Colors a sprite button from Control's shared touch state and sends HandleButtons with the
 * button's name to target_obj on a press. It ignores input while the parent window or canvas
 * window is being moved or resized. Toggle buttons flip toggled on each press, and hovering over a
 * toggled button blends the hover and toggle colors.
 */
using UnityEngine;

public class WindowButton : MonoBehaviour {
    public bool disabled = false;
    public bool toggle = false;
    public bool toggled = false;//pressed
    public GameObject target_obj;
    public Color clr_normal = Color.white;

    public Color clr_hover = Color.white;
    public Color clr_toggle = Color.white;
    public Color clr_push = Color.white;
    public Color clr_disabled = Color.white*0.5f;

    private SpriteRenderer spr;
    window win;
    CanvasWindow cwin;

	// Use this for initialization
	void Start () {
        
        spr = GetComponent<SpriteRenderer>();
        // Either parent component may be absent; a missing one does not block input.
        win = transform.parent.GetComponent<window>();
        cwin = transform.parent.GetComponent<CanvasWindow>();
    }

	// Update is called once per frame
	void Update () {
        if (disabled)
        {
            spr.color = clr_disabled;
            return;
        }
			
        if (Control.touching == gameObject)
        {
            if (win == null || (!win.start_move && !win.start_size))
            {
                if (cwin == null || (!cwin.start_move && !cwin.start_size))
                {
                    if (Control.touch_on)
                    {
                        spr.color = clr_push;
                        if (Control.touch_press)
                        {
                            if (toggle)
                            {
                                toggled = !toggled;
                            }
                            // touch_press lasts a single frame, so the message is sent once per
                            // press.
                            target_obj.SendMessage("HandleButtons", name);
                        }
                    }
                    else
                    {
                        if (toggle && toggled)
                            spr.color = (clr_hover + clr_toggle) / 2;
                        else
                            spr.color = clr_hover;
                    }
                    return;
                }
            }
        }
        // Used when the pointer is elsewhere or a parent window is moving or resizing.
        if (toggled)
            spr.color = clr_toggle;
        else
            spr.color = clr_normal;
    }
}
