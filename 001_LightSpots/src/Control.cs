/*
 * Gathers mouse and single-touch input each frame into static fields that other scripts read, and
 * finds the object under the pointer. Update clears the per-frame flags, ignores input for about
 * one second after start, polls mouse then touch, and derives press and release edges by comparing
 * touch_on with the previous frame. It then raycasts through each active GUI camera in order and
 * falls back to the render camera. A press on an object tagged "BlockTouch" is swallowed. Start
 * must run first to set the cameras and the UI layer index.
 */
using UnityEngine; 
using UnityEngine.SceneManagement;

[AddComponentMenu("Common/Control")]
public class Control : MonoBehaviour
{
 
  public enum SWIPES
  {
    NOTHING = 0, LEFT_2_RIGHT, RIGHT_2_LEFT, UP_2_DOWN, DOWN_2_UP,
  }
 
 public Camera[] iGUICam;
  public bool iDontUseRendercam;
  [HideInInspector] static public Camera GUICam;
  [HideInInspector] static public Camera RenderCam;
  [HideInInspector] static public bool DontUseRendercam;

  [HideInInspector]	static public GameObject touching;
  [HideInInspector] static public Vector3 touching_pos;
  [HideInInspector]	static public Vector2 touch;
  [HideInInspector]	static public Vector2 touchABS; // offset (0,0) to (width,height)
  [HideInInspector]	static public bool touch_on;
  [HideInInspector]	static public bool touch_press;
  [HideInInspector]	static public bool touch_rel;
  [HideInInspector] static public bool touch_rpress;
  [HideInInspector] static public bool touch_ron;
  [HideInInspector] static public bool back_press; // android back btn
  [HideInInspector]	static public SWIPES swipe; // one touch swipe
  [HideInInspector]	static public int zoom_offset;
  public static int gui_layer;
 
  /// <summary>
  /// Seconds left during which input is ignored; Update counts it down by frame time.
  /// </summary>
  float blockall = 1;

  [HideInInspector]
  public float speed = 1;
  [HideInInspector]
  public float MINSCALE = 1;
  [HideInInspector]
  public float MAXSCALE = 5;

  [HideInInspector]
  public float minPinchSpeed = 5;
  [HideInInspector]
  public float varianceInDistances = 5;

  void Start()
    {
        swipe = SWIPES.NOTHING;
        touch_on = false;
        touch_ron = false;
        touch_press = false;
        touch_rpress = false;
        touch_rel = false;
        // Puts the pointer far off screen until real input arrives.
        touch = new Vector2(-1000, -1000);
        touchABS = new Vector2(-1000, -1000);

        RenderCam =(Camera)GetComponent("Camera");
        GUICam = iGUICam[0];
        DontUseRendercam = iDontUseRendercam;

        gui_layer = LayerMask.NameToLayer("UI");
        Debug.Log("GUI LAYER ID: " + gui_layer);
  }

    /// <summary>
    /// Casts from the current pointer position through cam, up to 100 units. It returns the hit
    /// object and point, or null with a zero contact.
    /// </summary>
    public static GameObject RayCastCam(Camera cam, out Vector3 contact)
    {
        Vector3 pos = new Vector3(touch.x, touch.y, 0);
        Ray ray = cam.ScreenPointToRay(pos);
        RaycastHit hit;
        bool raycasting = false;
        if (DontUseRendercam)
        {
            // Only the UI layer is tested here; for layer 5 the mask is 1 << 5 = 32.
            raycasting = (Physics.Raycast(ray, out hit, 100, 1 << gui_layer));
        }
        else
        {
            raycasting = (Physics.Raycast(ray, out hit, 100));
        }
        if (raycasting)
        {
            contact = hit.point;
            return hit.collider.gameObject;

        }

        contact = Vector3.zero;
        return null;
    }


  /// <summary>
  /// Only ever sets touch_on; Update has already cleared it this frame.
  /// </summary>
  void mouseUpdate()
  {

        if (Input.GetMouseButton(0))
            touch_on = true;
          
        if (Input.GetMouseButton(1))
            touch_ron = true;;

        touch.x = Input.mousePosition.x;
        touch.y = Input.mousePosition.y;

        touchABS.x = Input.mousePosition.x;
        // Flips y so touchABS has its origin at the top-left of the screen.
        touchABS.y = Screen.height - Input.mousePosition.y;

        zoom_offset = 0;
        // Scrolling up gives -1 and scrolling down gives +1; with no scroll the value stays 0.
        if (Input.GetAxis("Mouse ScrollWheel") > 0)
            zoom_offset--;

        if (Input.GetAxis("Mouse ScrollWheel") < 0) 
            zoom_offset++;
  }

  void touchUpdate()
  {


    // Only a single touch is read; with two or more touches the mouse values stay in effect.
    if (Input.touchCount==1)
    {
            touch.x = Input.GetTouch(0).position.x;
            touch.y = Input.GetTouch(0).position.y;

            if (touch.x >= 0 && touch.x < Screen.width && touch.y >= 0 && touch.y < Screen.height)
            {
                touch_on = true;
                touchABS.x = Input.GetTouch(0).position.x;
                touchABS.y = Screen.height-Input.GetTouch(0).position.y;
            }
            else
            {
                // A touch outside the screen leaves touch_on unchanged and moves the pointer far
                // off screen.
                touch.x = -100000;
                touch.y = -100000;
            }
    }
  }

  void touchZoom()
  {
  }

  /// <summary>
  /// Drops any held touch and restarts the one-second input block.
  /// </summary>
  void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
  {
      touch_on = false;
      touch_rel = false;
      touch_press = false;
      touching = null;
      blockall = 1;
  }

  void Update()
    {
        // Captured before the reset so press and release edges can be detected below.
        bool prevOn = touch_on;
        touch_on = false;
        touch_ron = false;
        touch_rel = false;
        touch_press = false;


        back_press = Input.GetKeyDown(KeyCode.Escape);
        touch_rpress = Input.GetMouseButtonDown(1);

        // While blocked, touch_on stays false. A button held through the block therefore yields a
        // press edge once the block ends.
        if (blockall > 0)
        {
            touching = null;
            blockall -= Time.deltaTime;
            return;
        }

        mouseUpdate();
        touchUpdate();

        if (prevOn != touch_on)
        {
            // For example, false then true sets touch_press for exactly one frame.
            if (touch_on) touch_press = true;
            else touch_rel = true;
        }

        {
            touching = null;
            if (iGUICam.Length > 0)
            {
                // Stops at the first camera that hits; GUICam is left pointing at the last camera
                // examined.
                for (int n = 0; n < iGUICam.Length && touching == null; n++)
                {
                    GUICam = iGUICam[n];
                    if (GUICam != null && GUICam.gameObject.activeInHierarchy)
                    {
                        Vector3 ppos = Vector3.zero;
                        ppos.x = touch.x;
                        ppos.y = touch.y;
                        ppos.z = 50;
                        touching = RayCastCam(GUICam, out touching_pos);
                    }
                }
            }

            // The render camera is tried only when it is not excluded by DontUseRendercam.
            if (touching == null && !DontUseRendercam)
                touching = RayCastCam(RenderCam, out touching_pos);
        }


        if (touch_on || touch_rel || touch_press)
        {
            // touch_on is cleared as well. The next frame therefore sees a fresh press while the
            // button is held, so holding over such an object is swallowed every frame.
            if (touching != null && (touch_press) && (touching.tag == "BlockTouch"))
            {
                touch_on = false;
                touch_press = false;
                return;
            }
        }
        else
            swipe = SWIPES.NOTHING;
    }

}
