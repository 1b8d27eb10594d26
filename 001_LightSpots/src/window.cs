/*
 * Drives a draggable, resizable window built from scaled transforms (title frame, title
 * background, content and sizer) under a parent that carries the Camera. Each LateUpdate raises
 * the window when one of its UI children is pressed, sets its depth from its sibling order, and
 * works out the view bounds. It then applies drags on the title frame or the sizer through Move,
 * and grows autofullsize windows after a screen size change. Finally ApplyMoves rescales every
 * part from width and height. Input comes from the static Control state, and position and size can
 * be kept in PlayerPrefs through SaveState and LoadState.
 */
using UnityEngine;

public class window : MonoBehaviour {
    /// <summary>
    /// minx and miny are the smallest width and height a resize allows; width and height are the
    /// current content size in local units.
    /// </summary>
    public float minx;
    public float miny;
    public float width;
    public float height;
    
    public Transform title_frame;
    public Transform title_bg;
    public Transform content;
    public Transform sizer;

    //background and right +/- buttons;
    public Transform[] rightbuttons;
    
    /// <summary>
    /// autofullsize windows can't be dragged or resized by hand and skip saving and loading;
    /// instead they grow toward the screen size after each screen size change.
    /// </summary>
    public bool autofullsize;
    
    int display = 0;
    /// <summary>
    /// These start at 0, so the first LateUpdate always sees a size change and starts a growth
    /// burst.
    /// </summary>
    float oldscreenwidth;
    float oldscreenheight;

    /// <summary>
    /// Default scales captured in Start; ApplyMoves scales every part relative to them.
    /// </summary>
    Vector3 defw_frame;
    Vector3 defw_bg;
    Vector3 def_content;

    [HideInInspector] public bool start_move;
    [HideInInspector] public bool start_size;
    Vector2 strpos;
    
    /// <summary>
    /// World bounds of the camera view at depth 50, relative to the camera position; they are
    /// refreshed each LateUpdate and used by Move for clamping.
    /// </summary>
    public Vector3 screenmin;
    public Vector3 screenmax;

    int ui_id;

    void Start()
    {
        defw_bg = title_bg.localScale;
        defw_frame = title_frame.localScale;
        def_content = content.localScale;
        // width and height start as content's default scale, so a fresh window is drawn at its
        // authored size.
        width = def_content.x;
        height = def_content.y;

        ui_id = LayerMask.NameToLayer("UI");
        
        HandleButtons("");
    }

    /// <summary>
    /// Clamps a screen pixel position into 0..Screen.width and 0..Screen.height, so a drag past the
    /// edge stops there.
    /// </summary>
    Vector3 Limit(Vector3 p)
    {
        if(p.x > Screen.width)p.x = Screen.width;
        if(p.y > Screen.height)p.y = Screen.height;
        if(p.x < 0)p.x = 0;
        if(p.y < 0)p.y = 0;
        return p;
    }

    /// <summary>
    /// The window extends right and down from its local position, as the sizer placement in
    /// ApplyMoves shows. It is kept at least 5 right of screenmin.x, at least height-5 above
    /// screenmin.y, at most screenmax.x-width+5, and 5.6 below screenmax.y. Calling it with
    /// Vector3.zero just reapplies these limits.
    /// </summary>
    public void Move(Vector3 offset)
    {
        Vector3 newpos = transform.localPosition;
        newpos += offset;
        
        if(newpos.x < screenmin.x+5) newpos.x = screenmin.x+5;
        if(newpos.y < screenmin.y+(height-5)) newpos.y = screenmin.y+(height-5);
        
        if(newpos.x > screenmax.x-width+5) newpos.x = screenmax.x-width+5;
        if(newpos.y > screenmax.y-(5.6f)) newpos.y = screenmax.y-5.6f;
        
        transform.localPosition = newpos;
    }

    /// <summary>
    /// Stores position and size under key plus _x, _y, _w and _h, and writes PlayerPrefs out at
    /// once.
    /// </summary>
    public void SaveState(string key)
    {
        if(autofullsize) return;
 
        Vector3 p = transform.localPosition;
        PlayerPrefs.SetFloat(key+"_x", p.x);
        PlayerPrefs.SetFloat(key+"_y", p.y);
        PlayerPrefs.SetFloat(key+"_w", width);
        PlayerPrefs.SetFloat(key+"_h", height);
        PlayerPrefs.Save();
    }
    
    public void LoadState(string key, float defx, float defy)
    {
        if(autofullsize) return;
    
        Vector3 p = transform.localPosition;
        float oldwidth = width;

        // Missing keys fall back to defx and defy for position, and to the current width and
        // height for size.
        p.x = PlayerPrefs.GetFloat(key+"_x", defx);
        p.y = PlayerPrefs.GetFloat(key+"_y", defy);

        width = PlayerPrefs.GetFloat(key+"_w", width);
        height = PlayerPrefs.GetFloat(key+"_h", height);

        transform.localPosition = p;

        // Right-side buttons shift by the width change so they stay at the right edge; a saved
        // width of 14 over a current 10 moves each one 4 units right.
        float delta = width - oldwidth;

        for(int i = 0; i < rightbuttons.Length; i++)
        {
            Vector3 btnpos = rightbuttons[i].transform.localPosition;
            btnpos.x += delta;
            rightbuttons[i].transform.localPosition = btnpos;    
        }
        // Clamps the loaded position into the current view.
        Move(Vector3.zero);
    }

    void MoveFrontMyWindow()
    {

        // A press on a UI-layer child of this window moves it to sibling index childCount-2, which
        // LateUpdate turns into a nearer z.
        if(Control.touch_press && Control.touching!=null)
        {
             if(Control.touching.layer == ui_id && Control.touching.transform.parent==transform)
             {
                //move to front
                transform.SetSiblingIndex(transform.parent.childCount-2);
             }
        }
    }

    void HandleButtons(string btn)
    {
    }

    void ApplyMoves()
    {
        Vector3 scale = defw_frame;
        // The title frame scales in proportion: with a default content width of 10, a default
        // frame width of 10.5 and a width of 20, the frame becomes 21.
        scale.x = (width/def_content.x)*defw_frame.x;
        title_frame.localScale = scale;
        
        float framewidth = scale.x;
        
        scale = defw_bg;
        // The title background keeps its default width difference from the frame.
        scale.x = framewidth - (defw_frame.x - defw_bg.x);
        title_bg.localScale = scale;
        
        scale = def_content;
        scale.x = width;
        scale.y = height;
        content.localScale = scale;
        
        scale.z = content.transform.localPosition.z;
        
        // Shifts content by half its growth so its left and top edges stay put; a width of 20 over
        // a default of 10 moves it 5 right.
        scale.x = (scale.x - def_content.x)/2;
        scale.y = -(scale.y - def_content.y)/2;
        content.localPosition = scale;
        
        Vector3 p = sizer.localPosition;
        // The sizer sits at the bottom-right corner, 5.25 units in from the width and height.
        p.x = width - 5 - 0.25f;
        p.y = 5 - height + 0.25f;
        sizer.localPosition = p;
        
        //set bg image
        
        //get scales
        float ratio_x = content.localScale.x;
        float ratio_y = content.localScale.y;
        
        Vector2 texscale;
        Vector2 texoffset;
        
        // Crops the texture to the content's aspect ratio and centres it: content of 20 by 10
        // gives scale (1, 0.5) and offset (0, 0.25).
        if(ratio_x > ratio_y)
        {
            texscale.x = 1;
            texscale.y = ratio_y/ratio_x;
            texoffset.x = 0;
            texoffset.y = (1-texscale.y)/2;
        }
        else
        {
            texscale.x = ratio_x/ratio_y;
            texscale.y = 1;
            texoffset.x = (1-texscale.x)/2;
            texoffset.y = 0;
        }
        
        if(content.GetComponent<Renderer>())
        {
            content.GetComponent<Renderer>().material.mainTextureScale = texscale;
            content.GetComponent<Renderer>().material.mainTextureOffset = texoffset;
        }


    }
    int refreshmore = 0;
    void LateUpdate()
    {
        // The parent must carry a Camera; the steps below run in a fixed order each frame, and
        // ApplyMoves comes last.
        Camera cam = transform.parent.GetComponent<Camera>();
        MoveFrontMyWindow();

        //sorting order
        Vector3 pos = transform.localPosition;
        // Later siblings get smaller z: index 0 gives 90, index 2 gives 60.
        pos.z = 90 - transform.GetSiblingIndex() * 15;
        transform.localPosition = pos;
        
        screenmin = cam.ScreenToWorldPoint(new Vector3(0, 0, 50)) - cam.transform.position;
        screenmax = cam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 50)) - cam.transform.position;
        
        //dragging title bar
        if(!autofullsize)
            if(Control.touch_press && Control.touching == title_frame.gameObject)
            {
                // A press on the title frame starts a drag and remembers the clamped touch point.
                start_move = true;
                strpos = Limit(Control.touch);
            }
        // While the touch stays down, the window moves by the world distance between the last and
        // current touch point. strpos is updated every frame, so the steps add up to the full
        // drag, and releasing the touch clears start_move.
        if(Control.touch_on && start_move)
        {
            Vector3 strp = strpos;
            Vector3 nowp = Limit(Control.touch);
        
            strp = cam.ScreenToWorldPoint(strp) - cam.transform.position;
            nowp = cam.ScreenToWorldPoint(nowp) - cam.transform.position;
            
            Vector3 offset = nowp - strp;
            Move(offset);
            
            
            strpos = Limit(Control.touch);
        }
        else start_move = false;
        
        //resize with sizer
        if(!autofullsize)
        if(Control.touch_press && Control.touching == sizer.gameObject)
        {
            // A press on the sizer starts a resize from the clamped touch point.
            start_size = true;
            strpos = Limit(Control.touch);
        }
        if(Control.touch_on && start_size)
        {
            //vector before
            Vector3 strp = strpos;
            Vector3 nowp = Limit(Control.touch);
            
            // This local ends up holding the width change.
            float oldwidth = 0;
        
            strp = cam.ScreenToWorldPoint(strp);
            nowp = cam.ScreenToWorldPoint(nowp);
        
            //screen limits
            Vector3 worldmax = cam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 10));
            worldmax.y -= 0.64f; // bottom line
            Vector3 worldmin = cam.ScreenToWorldPoint(new Vector3(0, 0, 10));
            // screenRes is the visible world size at depth 10, less 0.64 at the top; width and
            // height never exceed it.
            Vector3 screenRes = worldmax - worldmin;
            
            Vector3 resize = nowp - strp;
            
            oldwidth = width;
            
            // Dragging right widens the window and dragging down makes it taller, because screen y
            // grows upward; minx and miny apply before the screen cap.
            width += resize.x;
            if(width < minx) width = minx;
            
            height += -resize.y;
            if(height < miny) height = miny;
            
            if(screenRes.x < width) width = screenRes.x;
            if(screenRes.y < height) height = screenRes.y;
            
            strpos = Limit(Control.touch);
            
            oldwidth = width - oldwidth;
            // Right-side buttons move by the width change so they follow the right edge.
            for(int i = 0; i < rightbuttons.Length; i++)
            {
                Vector3 btnpos = rightbuttons[i].transform.localPosition;
                btnpos.x += oldwidth;
                rightbuttons[i].transform.localPosition = btnpos;    
            }
            Move(Vector3.zero);
        }
        else start_size = false;
        
        // A screen size change sets refreshmore to 10, which gives 10 frames of growth to
        // autofullsize windows.
        if(Screen.width != oldscreenwidth || Screen.height != oldscreenheight)
        {
            oldscreenwidth = Screen.width;
            oldscreenheight = Screen.height;
            refreshmore = 10;
        }
        
        if(autofullsize)
        if(refreshmore > 0)
        {
            refreshmore--;
            // Each such frame runs 10 steps, each moving the window by (2, 2) and growing width
            // and height by 2 within the screen cap. That allows up to 200 units of growth over
            // the burst, while Move keeps the window inside the view.
            for(int i = 0; i < 10; i++)
            {
                Vector3 add = new Vector3(2, 2, 0);
                Move(add);
            
                add.y = -2;
                float oldwidth = width;
            
                width += add.x;
                if(width < minx) width = minx;

                height += -add.y;
                if(height < miny) height = miny;
            
                Vector3 worldmax = cam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 10));
                worldmax.y -= 0.64f; // bottom line
                Vector3 worldmin = cam.ScreenToWorldPoint(new Vector3(0, 0, 10));
                Vector3 screenRes = worldmax - worldmin;
            
                if(screenRes.x < width) width = screenRes.x;
                if(screenRes.y < height) height = screenRes.y;
            
                oldwidth = width - oldwidth;
                for(int j = 0; j < rightbuttons.Length; j++)
                {
                    Vector3 btnpos = rightbuttons[j].transform.localPosition;
                    btnpos.x += oldwidth;
                    rightbuttons[j].transform.localPosition = btnpos;    
                }
                Move(Vector3.zero);
                Move(Vector3.zero);
            }
        }
        
        // Runs every frame, so the part scales always match width and height, including values set
        // by LoadState.
        ApplyMoves();
    }
}
