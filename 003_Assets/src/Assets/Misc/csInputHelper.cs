/*
 * Turns gamepad and keyboard input into actions on the buttons listed in csSimpleButton.instances,
 * and tracks a navigation focus among them. Each frame, Update either rebuilds the Interactives
 * list when the button set is marked dirty, or runs UpdateGamePad. UpdateGamePad clicks buttons
 * whose names contain a hint such as "(a)", snaps the axes into -1/0/1 steps stored in the static
 * NavAction and LookAction, and moves NavFocus toward the nearest reachable button in the pushed
 * direction. A button's pressed state is kept in its GameObject name as a "[D]" suffix, so down
 * and up messages pair up across frames. OnGUI draws button glyphs for the XBox mapping and a
 * pulsing box around the focused button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class csInputHelper : csMobileHelper
{
    /// <summary>
    /// Layer of buttons inside scroll views. NavigateMenu and IsCulled handle it apart from other
    /// layers.
    /// </summary>
    private const int LayerScrollItem = 10;
    private const int LayerStaticUI = 8;

    /// <summary>
    /// Set by the first instance to reach Awake. Any later instance disables itself there.
    /// </summary>
    public static csInputHelper theInstance = null;

    public enum Axis
    {
        DPadX,
        DPadY,
        LeftAnalogX,
        LeftAnalogY,
        RightAnalogX,
        RightAnalogY,
        LeftTrigger,
        RightTrigger,
    }

    /// <summary>
    /// After UpdateGamePad runs, each component is -1, 0 or 1. The left stick and the D-pad are
    /// snapped separately, then summed and clamped. Both pushed the same way still give 1, and
    /// opposite pushes cancel to 0.
    /// </summary>
    public static Vector2 NavAction = Vector2.zero;
    public static float vertical
    {
        get
        {
            return NavAction.y;
        }
    }
    public static float horizontal
    {
        get
        {
            return NavAction.x;
        }
    }
    /// <summary>
    /// Right stick, snapped per component by MakeGrid with no further clamping.
    /// </summary>
    public static Vector2 LookAction = Vector2.zero;
    public static float xlook
    {
        get
        {
            return LookAction.x;
        }
    }
    public static float ylook
    {
        get
        {
            return LookAction.y;
        }
    }

    // Controller code. Just like KeyCodes.
    public enum GamePad
    {
        /// <summary>
        /// Values index mapCmd by position, so each entry must sit where its hint string sits
        /// there. IsNavigationButtonAvailable also loops over LEFT through DOWN as a contiguous
        /// range.
        /// </summary>
        BTN_A, BTN_B, BTN_X, BTN_Y, BTN_L1, BTN_R1, BTN_SELECT, BTN_START, // don't move this 8 buttons during enum declaration
        BTN_L3, BTN_R3, BTN_L2, BTN_R2, BTN_LEFT, BTN_RIGHT, BTN_UP, BTN_DOWN, // don't change arrow pad order
        BTN_BACK, BTN_HOME, BTN_MENU, BTN_PLAY, BTN_FF, BTN_RW,
    }

    /// <summary>
    /// Name hints, indexed by (int)GamePad. A button reacts to a pad key when its GameObject name
    /// contains the matching hint. For example, a name containing "(start)" gets OnClick when
    /// BTN_START goes down in AnyKey.
    /// </summary>
    private string[] mapCmd = {
                                  "(a)",
                                  "(b)",
                                  "(x)",
                                  "(y)",
                                  "(L1)",
                                  "(R1)",
                                  "(select)",
                                  "(start)",
                                  "(L3)",
                                  "(R3)",
                                  "(L2)",
                                  "(R2)",
                                  "(left)",
                                  "(right)",
                                  "(up)",
                                  "(down)",
                                  "(back)",
                                  "(home)",
                                  "(menu)",
                                  "(play)",
                                  "(ff)",
                                  "(rw)",
                              };

    /// <summary>
    /// When true, RemapAllTouchButtons and UpdateGamePad give focus to a button whose name contains
    /// "{N}". Nothing in this class assigns it.
    /// </summary>
    private static bool bShowNav = false;

    // Currently mapped type.
    private enum ControllerType
    {
        XBox, PS, DPad
    }
    /// <summary>
    /// Chosen once in Awake. It selects the key table in GetKeyCode and the axis table in GetAxis.
    /// </summary>
    private ControllerType mapping;
    public GUISkin GamePadSkin;        // Customized skin with gamepad button images
    private Color colorFocus = new Color(0.3f, 0.7f, 1.0f, 1.0f);
    private List<GameObject> Interactives = new List<GameObject>();

    [HideInInspector]
    public GameObject NavFocus = null;

    /// <summary>
    /// Last frame's snapped direction, compared each frame to time key repeat.
    /// </summary>
    private Vector2 oNavAction = new Vector2(0.0f, 0.0f);
    /// <summary>
    /// Countdown in seconds until a held direction moves focus again.
    /// </summary>
    float tRepeat = 0.0f;

    /// <summary>
    /// Starts from the DPad mapping. The first non-empty joystick name switches to XBox, or to PS
    /// if the name contains "PS". The loop then returns, so any later controllers do not affect the
    /// mapping.
    /// </summary>
    public override void Awake()
    {
        if (theInstance != null && theInstance != this ||
            csGame.bMasterServerMode)
        {
            enabled = false;
            return;
        }

        mapping = ControllerType.DPad;
        theInstance = this;

        if (texButtons == null)
            texButtons = Resources.LoadAll("imgContollerButtons");

        // Get a list of controllers connected to the machine
        String[] nameList = Input.GetJoystickNames();
        foreach (String name in nameList)
        {
            if (String.IsNullOrEmpty(name))
                continue;	// ignore an empty entry

            mapping = ControllerType.XBox;  // default mapping for XBox
            if (name.Contains("PS"))
                mapping = ControllerType.PS;

            return;
        }
    }

    /// <summary>
    /// A null argument clears focus and reports success. Otherwise focus moves only if the button
    /// passes IsAvailable and is not IsCulled. A false result leaves NavFocus unchanged.
    /// </summary>
    public bool FocusButton(csSimpleButton csWantFocus)
    {
        if (csWantFocus == null)
        {
            NavFocus = null;
            return true;
        }
        if (!IsAvailable(csWantFocus.gameObject))
            return false;
        if (IsCulled(csWantFocus.gameObject))
            return false;
        NavFocus = csWantFocus.gameObject;
        return true;
    }

    /// <summary>
    /// Buttons with no code in the current mapping resolve to KeyCode.None and read as not pressed,
    /// without querying Input.
    /// </summary>
    public bool GetKeyDown(GamePad btn)
    {
        KeyCode code = GetKeyCode(btn);
        return code == KeyCode.None ? false : Input.GetKeyDown(code);
    }

    public bool GetKeyUp(GamePad btn)
    {
        KeyCode code = GetKeyCode(btn);
        return code == KeyCode.None ? false : Input.GetKeyUp(code);
    }

    public bool GetKey(GamePad btn)
    {
        KeyCode code = GetKeyCode(btn);
        return code == KeyCode.None ? false : Input.GetKey(code);
    }

    /// <summary>
    /// Menu and Back are checked first, the same for every mapping. The DPad mapping maps only A
    /// and the F6 to F8 media keys; any other button falls through to KeyCode.None.
    /// </summary>
    private KeyCode GetKeyCode(GamePad btn)
    {
        // Menu button is reserved
        switch (btn)
        {
            case GamePad.BTN_MENU:
                return KeyCode.Menu;
            case GamePad.BTN_BACK:
                return KeyCode.Escape;
        }

        switch (mapping)
        {
            case ControllerType.DPad:   // for nostalgics
                switch (btn)
                {
                    case GamePad.BTN_A: return KeyCode.JoystickButton0;
                    case GamePad.BTN_PLAY: return KeyCode.F7;
                    case GamePad.BTN_FF: return KeyCode.F8;
                    case GamePad.BTN_RW: return KeyCode.F6;
                }
                break;
            case ControllerType.XBox:
                switch (btn)
                {
                    case GamePad.BTN_A: return KeyCode.JoystickButton0;
                    case GamePad.BTN_B: return KeyCode.JoystickButton1;
                    case GamePad.BTN_X: return KeyCode.JoystickButton2;
                    case GamePad.BTN_Y: return KeyCode.JoystickButton3;
                    case GamePad.BTN_L1: return KeyCode.JoystickButton4;
                    case GamePad.BTN_R1: return KeyCode.JoystickButton5;
                    case GamePad.BTN_BACK: return KeyCode.JoystickButton6;
                    case GamePad.BTN_START: return KeyCode.JoystickButton7;
                    case GamePad.BTN_L3: return KeyCode.JoystickButton8;
                    case GamePad.BTN_R3: return KeyCode.JoystickButton9;
                }
                break;
            case ControllerType.PS:
                switch (btn)
                {
                    case GamePad.BTN_A: return KeyCode.JoystickButton0;
                    case GamePad.BTN_B: return KeyCode.JoystickButton1;
                    case GamePad.BTN_X: return KeyCode.JoystickButton2;
                    case GamePad.BTN_Y: return KeyCode.JoystickButton3;
                    case GamePad.BTN_L1: return KeyCode.JoystickButton4;
                    case GamePad.BTN_R1: return KeyCode.JoystickButton5;
                    case GamePad.BTN_L2: return KeyCode.JoystickButton6;
                    case GamePad.BTN_R2: return KeyCode.JoystickButton7;
                    case GamePad.BTN_BACK: return KeyCode.JoystickButton8;
                    case GamePad.BTN_START: return KeyCode.JoystickButton9;
                    case GamePad.BTN_L3: return KeyCode.JoystickButton10;
                    case GamePad.BTN_R3: return KeyCode.JoystickButton11;
                }
                break;
        }

        return KeyCode.None;
    }

    /// <summary>
    /// The left stick always reads the Horizontal and Vertical axes, whatever the mapping. Other
    /// axes read numbered joystick axes that differ by mapping, and for XBox also between Android
    /// and other platforms. Unity's Input.GetAxis throws if a named axis is not defined in the
    /// Input Manager.
    /// </summary>
    private float GetAxis(Axis axis, bool bInvert=false)
    {
        float val = 0.0f;

        switch (axis)
        {
            case Axis.LeftAnalogX: return Input.GetAxis("Horizontal");
            case Axis.LeftAnalogY: return Input.GetAxis("Vertical");
        }

        switch (mapping)
        {
            case ControllerType.DPad:
                switch (axis)
                {
                    case Axis.DPadX: val = Input.GetAxis("joystick 5"); break;
                    case Axis.DPadY: val = -Input.GetAxis("joystick 6"); break;
                }
                break;

            case ControllerType.XBox:
                switch (axis)
                {
                    case Axis.LeftAnalogX: val = Input.GetAxis("Horizontal"); break;
                    case Axis.LeftAnalogY: val = Input.GetAxis("Vertical"); break;
                    case Axis.DPadX: val = (Application.platform == RuntimePlatform.Android ? Input.GetAxis("joystick 5") : Input.GetAxis("joystick 6")); break;
                    case Axis.DPadY: val = (Application.platform == RuntimePlatform.Android ? -Input.GetAxis("joystick 6") : Input.GetAxis("joystick 7")); break;

                    case Axis.RightAnalogX: val = (Application.platform == RuntimePlatform.Android ? Input.GetAxis("joystick 3") : Input.GetAxis("joystick 4")); break;
                    case Axis.RightAnalogY: val = (Application.platform == RuntimePlatform.Android ? Input.GetAxis("joystick 4") : Input.GetAxis("joystick 5")); break;
                    case Axis.LeftTrigger: val = (Application.platform == RuntimePlatform.Android ? Input.GetAxis("joystick 13") : Input.GetAxis("joystick 9")); break;
                    case Axis.RightTrigger: val = (Application.platform == RuntimePlatform.Android ? Input.GetAxis("joystick 12") : Input.GetAxis("joystick 10")); break;
                }
                break;
            case ControllerType.PS:
                switch (axis)
                {
                    case Axis.DPadX: val = Input.GetAxis("joystick 7"); break;
                    case Axis.DPadY: val = Input.GetAxis("joystick 8"); break;
                    case Axis.RightAnalogX: val = Input.GetAxis("joystick 3"); break;
                    case Axis.RightAnalogY: val = Input.GetAxis("joystick 4"); break;
                    // PS triggers rest at -1, so they are rescaled to 0..1. At rest (-1+1)/2 = 0,
                    // and fully pressed (1+1)/2 = 1.
                    case Axis.LeftTrigger: val = (Input.GetAxis("joystick 5") + 1f) / 2f; break;
                    case Axis.RightTrigger: val = (Input.GetAxis("joystick 6") + 1f) / 2f; break;
                }
                break;
        }

        return bInvert ? -val : val;
    }

    /// <summary>
    /// Rebuilds the list from csSimpleButton.instances, skipping destroyed entries, and drops the
    /// current focus.
    /// </summary>
    public void RemapAllTouchButtons()
    {
        Interactives.Clear();
        NavFocus = null;

        if (csGame.bMasterServerMode)   // don't add any ui into navigation list
        {
            enabled = false;
            return;
        }

        // Zeroes axes and key states for a frame, so input held during the rebuild does not fire
        // on the new buttons at once.
        Input.ResetInputAxes();

        foreach (csSimpleButton component in csSimpleButton.instances)
        {
            if (component == null || component.gameObject == null)
                continue;

            this.Interactives.Add(component.gameObject);
            if (bShowNav && component.gameObject.name.Contains("{N}") &&
                IsAvailable(component.gameObject))
                NavFocus = component.gameObject;
        }

        csSimpleButton._bDirty = false;
    }

    /// <summary>
    /// A frame that rebuilds the list skips gamepad handling. The rebuild holds the lock on the
    /// instances list for its whole duration.
    /// </summary>
    void Update()
    {
        if (csSimpleButton._bDirty && !Application.isLoadingLevel)
            lock (csSimpleButton.instances)
            {
                csSimpleButton._bDirty = false;
                RemapAllTouchButtons();
            }
        else
            UpdateGamePad();
    }

    /// <summary>
    /// Each button that goes down sends OnClick to all available buttons carrying its hint. B also
    /// moves focus to the first available button named with "{B}". L2, R2 and the arrows are
    /// handled in UpdateGamePad as press and release.
    /// </summary>
    void AnyKey()
    {
        if (GetKeyDown(GamePad.BTN_A))
            ActionOn(GamePad.BTN_A);
        if (GetKeyDown(GamePad.BTN_B))
        {
            ActionOn(GamePad.BTN_B);
            FindNavButton("{B}");
        }
        if (GetKeyDown(GamePad.BTN_X))
            ActionOn(GamePad.BTN_X);
        if (GetKeyDown(GamePad.BTN_Y))
            ActionOn(GamePad.BTN_Y);
        if (GetKeyDown(GamePad.BTN_R1))
            ActionOn(GamePad.BTN_R1);
        if (GetKeyDown(GamePad.BTN_L1))
            ActionOn(GamePad.BTN_L1);
        if (GetKeyDown(GamePad.BTN_R3))
            ActionOn(GamePad.BTN_R3);
        if (GetKeyDown(GamePad.BTN_L3))
            ActionOn(GamePad.BTN_L3);
        if (GetKeyDown(GamePad.BTN_SELECT))
            ActionOn(GamePad.BTN_SELECT);
        if (GetKeyDown(GamePad.BTN_START))
            ActionOn(GamePad.BTN_START);
    }

    private void UpdateGamePad()
    {
        AnyKey();

        // find navigation button
        if (bShowNav && NavFocus == null)
            FindNavButton("{N}");
        // The focused button is driven by A. In the frame A goes down it gets OnDown and "[D]".
        // The next frame GetKeyDown is false, so it gets OnUp and OnClick even if A is still held.
        if (NavFocus != null && IsAvailable(NavFocus))
            _interact(NavFocus, GetKeyDown(GamePad.BTN_A));

        // Example: stick at 0.5 snaps to 1 and D-pad at 0.2 snaps to 0, giving 1. Stick at 0.5
        // with D-pad at -0.8 gives 1 + -1 = 0.
        NavAction.x = Mathf.Clamp(MakeGrid(GetAxis(Axis.LeftAnalogX, false), 0.3f) + MakeGrid(GetAxis(Axis.DPadX, false), 0.3f), -1f, 1f);
        NavAction.y = Mathf.Clamp(MakeGrid(GetAxis(Axis.LeftAnalogY, false), 0.3f) + MakeGrid(GetAxis(Axis.DPadY, false), 0.3f), -1f, 1f);
        LookAction.x = MakeGrid(GetAxis(Axis.RightAnalogX, false), 0.3f);
        LookAction.y = MakeGrid(GetAxis(Axis.RightAnalogY, false), 0.3f);

        // LT, RT: means up/down vector
        Interaction(GamePad.BTN_L2, MakeGrid(GetAxis(Axis.LeftTrigger, false), 0.3f) == 1f);
        Interaction(GamePad.BTN_R2, MakeGrid(GetAxis(Axis.RightTrigger, false), 0.3f) == 1f);

        // Holding a direction keeps the first matching arrow-hinted button down; releasing it
        // sends up and click. bAction is true only in a frame where such a button changed state.
        bool bAction = Interaction(GamePad.BTN_LEFT, NavAction.x == -1f);
        bAction |= Interaction(GamePad.BTN_RIGHT, NavAction.x == 1f);
        bAction |= Interaction(GamePad.BTN_UP, NavAction.y == 1f);
        bAction |= Interaction(GamePad.BTN_DOWN, NavAction.y == -1f);

        // toggle navigation
        Vector2 iNavAction = new Vector2((int)NavAction.x, (int)NavAction.y);

        // A new direction moves focus at once and then waits 0.5 s. A direction held past that
        // moves again every 0.075 s. Releasing to zero also counts as a change, but NavigateMenu
        // ignores a zero direction.
        tRepeat -= Time.deltaTime;
        if (oNavAction == iNavAction)
        {
            if (tRepeat > 0f)
                return;

            tRepeat = 0.075f;
        }
        else
            tRepeat = 0.5f;

        oNavAction = iNavAction;
        // When an arrow-hinted button took the press, focus is dropped rather than moved.
        if (bAction)
        {
            // it's action for some button;
            NavFocus = null;
            return;
        }
        NavigateMenu(iNavAction);
    }

    /// <summary>
    /// Sends OnClick to every available button whose name contains the hint, not just the first
    /// one.
    /// </summary>
    private void ActionOn(GamePad code)
    {
        string hint = mapCmd[(int)code];

        foreach (GameObject current in this.Interactives)
            if (this.IsAvailable(current) && current.name.Contains(hint))
                current.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Stops at the first matching available button whose state changes. Other buttons with the
    /// same hint are left for later frames. Returns whether any button changed.
    /// </summary>
    private bool Interaction(GamePad code, bool bPushed)
    {
        string hint = mapCmd[(int)code];
        foreach (GameObject current in this.Interactives)
        {
            if (!current)
                continue;
            if (!current.name.Contains(hint))
                continue;
            if (!this.IsAvailable(current))
                continue;

            if (_interact(current, bPushed))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Two-state machine stored in the name. A push on an unmarked button sends OnDown and adds
    /// "[D]". A non-push on a marked button sends OnUp and OnClick and removes the mark. Holding,
    /// or staying released, returns false.
    /// </summary>
    private bool _interact(GameObject go, bool bPushed)
    {
        if (go.name.Contains("[D]"))  // [D]own mark: currently on touch
        {
            if (!bPushed)
            {
                go.SendMessage("OnUp", SendMessageOptions.DontRequireReceiver);
                go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                go.name = go.name.Replace("[D]", string.Empty);
                return true;
            }
        }
        else if (bPushed)
        {
            go.SendMessage("OnDown", SendMessageOptions.DontRequireReceiver);
            go.name += "[D]";
            return true;
        }

        return false;
    }

    /// <summary>
    /// True if any available button carries one of the four arrow hints, found by scanning mapCmd
    /// from BTN_LEFT to BTN_DOWN.
    /// </summary>
    private bool IsNavigationButtonAvailable()
    {
        foreach (GameObject current in this.Interactives)
            for (int i = (int)GamePad.BTN_LEFT; i <= (int)GamePad.BTN_DOWN; i++)
                if (current.name.Contains(mapCmd[i]) && this.IsAvailable(current))
                    return true;

        return false;
    }

    /// <summary>
    /// The result is compared with viewport points in NavigateMenu. Without a csScrollView parent
    /// it falls back to the centre area from 0.15 to 0.85 on each axis.
    /// </summary>
    private Rect findScrollViewport(GameObject go)
    {
        csScrollView scroll = go.GetComponentInParent<csScrollView>();
        return scroll != null ? scroll.clip.scissorRect : new Rect(0.15f, 0.15f, 0.7f, 0.7f);
    }

    /// <summary>
    /// Gives focus to the first available button whose name contains key; a null key matches any
    /// button. A null entry ends the search with focus unchanged.
    /// </summary>
    private void FindNavButton(string key)
    {
        foreach (GameObject go in this.Interactives)
        {
            if (go == null)
            {
                return;
            }
            if (key == null || go.name.Contains(key))
            {
                if (!this.IsAvailable(go))
                {
                    continue;
                }
                this.NavFocus = go;
                return;
            }
        }
    }

    /// <summary>
    /// Picks the nearest candidate lying roughly in the pushed direction. Screen rects from
    /// GetScreenRect grow downward, so y is negated to match stick up = +1.
    /// </summary>
    private void NavigateMenu(Vector2 iNavAction)
    {
        if (iNavAction == Vector2.zero) return;

        GameObject oldFocus = NavFocus;
        GameObject newFocus = null;
        Rect oldRect = new Rect();
        float nearest = float.MaxValue;

        iNavAction.y = -iNavAction.y;
        // With no focus, the direction filter is switched off and oldRect stays at the origin. The
        // button nearest the top-left corner is then chosen.
        if (NavFocus != null)
            oldRect = GetScreenRect(NavFocus);
        else
            iNavAction = Vector2.zero;

        // Buttons on layer 0 are measured centre to centre and must lie within about 41 degrees of
        // the direction (dot above 0.75). Other layers use the edge gap from GetDistanceRect and
        // accept anything in front (dot above 0).
        float minDot = 0.75f;
        foreach (GameObject to in Interactives)
        {
            if (to.name.Contains("(nn)"))   // no navigate
                continue;
            if (!IsAvailable(to))
                continue;
            if (oldFocus == to) continue;	// ignore current focus

            // direction vector for normalization
            Rect toRect = GetScreenRect(to);
            minDot = 0.75f;
            Vector2 direction;
            if (to.layer == 0)
                direction = toRect.center - oldRect.center;
            else
            {
                direction = GetDistanceRect(toRect, oldRect);
                // A zero gap means the rects overlap on both axes, so the centre offset is used to
                // still get a direction.
                if (direction == Vector2.zero)
                    direction = toRect.center - oldRect.center;
                minDot = 0f;
            }

            if (iNavAction != Vector2.zero && Vector2.Dot(direction.normalized, iNavAction.normalized) <= minDot)
                continue;

            float distance = direction.magnitude;
            if (distance < nearest)
            {
                newFocus = to;
                nearest = distance;
            }
        }

        if (newFocus == null)
            return;
        NavFocus = newFocus;
        // When the new scroll item sticks out of the viewport on the side moved toward, clicking
        // the R1 or L1 hinted buttons is expected to scroll the view.
        if (NavFocus.layer == LayerScrollItem)
        {
            Rect scrollRect = findScrollViewport(NavFocus);
			Vector3 min = Camera.main.WorldToViewportPoint(NavFocus.collider.bounds.min);
			Vector3 max = Camera.main.WorldToViewportPoint(NavFocus.collider.bounds.max);
            if (iNavAction.x == 1.0f && !scrollRect.Contains(max))
                ActionOn(GamePad.BTN_R1);
            if (iNavAction.x == -1.0f && !scrollRect.Contains(min))
                ActionOn(GamePad.BTN_L1);
        }
    }

    /// <summary>
    /// Snaps v to -1, 0 or 1 with a dead zone. With margin 0.3: 0.3 gives 0, 0.31 gives 1, -0.9
    /// gives -1.
    /// </summary>
    private float MakeGrid(float v, float margin)
    {
        if (Mathf.Abs(v) <= margin)
            return 0f;

        return v > 0f ? 1 : -1;
    }

    /// <summary>
    /// Per-axis gap between the two rects' edges, with 0 on an axis where they overlap. Example:
    /// widths 100 and 50, with centres 200 apart in x; half-widths add to 75, so the x gap is 125.
    /// At 60 apart the rects overlap, so it gives 0.
    /// </summary>
    private Vector2 GetDistanceRect(Rect rc2, Rect rc1)
    {
        rc2.center -= rc1.center;
        rc1.center = Vector2.zero;

        Vector2 dist = rc2.center;
        dist.x = abssum(dist.x, -(rc1.width / 2f + rc2.width / 2f));
        dist.y = abssum(dist.y, -(rc1.height / 2f + rc2.height / 2f));

        return dist;
    }

    /// <summary>
    /// Reduces |s| by |d| keeping the sign of s, or returns 0 if the sign would flip. With d = -75:
    /// s = 200 gives 125, s = -200 gives -125, s = 60 gives 0.
    /// </summary>
    private float abssum(float s, float d)
    {
        if (s == 0f) return 0f;
        float sum = s > 0 ? s + d : s - d;
        return sum * s < 0 ? 0f : sum;
    }

    /// <summary>
    /// Available means active, with an enabled csSimpleButton that has a camera, and not covered by
    /// another collider along the camera's line of sight within 18 units.
    /// </summary>
    private bool IsAvailable(GameObject button)
    {
        if (button == null || !button.activeSelf || !button.activeInHierarchy)
            return false;

        csSimpleButton csButton = button.GetComponent<csSimpleButton>();
        if (csButton == null || !csButton.enabled || csButton.myCam == null)
            return false;

        Ray ray;
        // Orthographic: the ray starts at the button's x and y at the camera's z, and runs along
        // world +Z.
        if (csButton.myCam.isOrthoGraphic)
            ray = new Ray(new Vector3(button.transform.position.x, button.transform.position.y, 
                csButton.myCam.transform.position.z), Vector3.forward);
        else
        {
            ray = new Ray(csButton.myCam.transform.position, button.transform.position - csButton.myCam.transform.position);
            // Perspective: buttons behind the camera are rejected before raycasting.
            if (Vector3.Dot(ray.direction, csButton.myCam.transform.forward) < 0f)
                return false;
        }

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 18.0f))
            return hit.collider == button.collider;

        return false;
    }

    /// <summary>
    /// Falls back to Camera.main for objects without a csSimpleButton.
    /// </summary>
    private Camera GetCameraFromButton(GameObject go)
    {
        csSimpleButton button = go.GetComponent<csSimpleButton>();
        if (button != null)
            return button.myCam;
        return Camera.main;
    }

    /// <summary>
    /// Prefers the object's own collider, then its rigidbody's collider, and only then asks
    /// csGraphics.
    /// </summary>
    private Bounds GetBound(GameObject button)
    {
        if (button.collider != null)
            return button.collider.bounds;
        if (button.rigidbody != null && button.rigidbody.collider != null)
            return button.rigidbody.collider.bounds;
        return csGraphics.GetBounds(button.transform, true);
    }

    /// <summary>
    /// Uses the object's own collider, otherwise the first collider found on it or its children.
    /// </summary>
    private Collider GetCollider(GameObject button)
    {
        if (button.collider != null)
            return button.collider;
        return button.GetComponentInChildren<Collider>();
    }

    /// <summary>
    /// Not on the scroll layer: culled when neither corner, with y flipped and shifted by half the
    /// projected height, lies in the camera's viewport rect. Then a ray through the bounds centre
    /// decides: on the scroll layer, hitting a "ScrollView"-tagged collider means visible.
    /// Otherwise hitting any collider but the button's own means culled. Hitting nothing means not
    /// culled.
    /// </summary>
    public bool IsCulled(GameObject ui)
    {
        Camera cam = GetCameraFromButton(ui);
        Bounds bound = GetBound(ui);
		Vector3 min, max;

		if (ui.layer != LayerScrollItem)
		{
			min = cam.WorldToViewportPoint(bound.min);
			max = cam.WorldToViewportPoint(bound.max);
			Rect rect = cam.rect;
			float gap = Mathf.Abs(max.y - min.y);
			max.y = 1f - max.y + gap/2f;
			min.y = 1f - min.y + gap/2f;
			if (!rect.Contains(max) && !rect.Contains(min)) return true;
		}

        Vector3 screenPos = cam.WorldToScreenPoint(bound.center);
        Ray ray = cam.ScreenPointToRay(screenPos);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit))
            if (hit.collider.gameObject.transform.tag == "ScrollView" && ui.layer == LayerScrollItem)
                return false;
            else
                return hit.collider != GetCollider(ui);

        return false;
    }

    // GamePad rendering
    public static UnityEngine.Object[] texButtons;

    /// <summary>
    /// Glyphs are drawn only with the XBox mapping. Each button gets the first loaded texture whose
    /// name appears in its GameObject name.
    /// </summary>
    void OnGUI()
    {
        if (csGame.bMasterServerMode) return;

        GUI.skin = GamePadSkin;
        useGUILayout = false;										// don't add virtual layout space
        if (this.Interactives == null) return;
        if (mapping == ControllerType.XBox)
            foreach (GameObject o in this.Interactives)
                if (o == null)
                    continue;
                else if (!o.GetComponent<csSimpleButton>().react)		// script disabled
                    continue;
                else
                    foreach (Texture tex in texButtons)
                        if (o.name.Contains(tex.name) && IsAvailable(o))
                        {   // sign for names
                            DrawName(o, tex);
                            break;
                        }
		if (NavFocus && IsAvailable(NavFocus)) DrawBox(NavFocus, true);
    }

    /// <summary>
    /// Screen position of the collider centre, with y flipped to GUI's top-down direction.
    /// </summary>
    private Vector2 GetScreenPos(GameObject ui)
    {
        Camera camera = ui.GetComponent<csSimpleButton>().myCam;
        Vector3 screenPos = camera.WorldToScreenPoint(ui.collider.bounds.center);
        screenPos.y = camera.pixelHeight - screenPos.y;
        return screenPos;
    }

    /// <summary>
    /// Converts collider bounds to a top-left-origin rect. Example: pixelHeight 600, with min y 100
    /// and max y 150 in screen space. These flip to 500 and 450, so y is 450 and the height is 50.
    /// </summary>
    private Rect GetScreenRect(GameObject ui)
    {
        Camera camera = ui.GetComponent<csSimpleButton>().myCam;
        Vector3 min = camera.WorldToScreenPoint(ui.collider.bounds.min);	// left-bottom
        Vector3 max = camera.WorldToScreenPoint(ui.collider.bounds.max);	// right-top
        min.y = camera.pixelHeight - min.y;
        max.y = camera.pixelHeight - max.y;

        return new Rect(min.x, max.y, max.x - min.x, min.y - max.y);
    }

    /// <summary>
    /// Skips buttons whose centre is behind the camera. The glyph is centred horizontally over the
    /// collider and placed just above its top edge.
    /// </summary>
    private void DrawName(GameObject ui, Texture tex)
    {
        Camera camera = ui.GetComponent<csSimpleButton>().myCam;
        Vector3 anchor = camera.WorldToScreenPoint(ui.collider.bounds.center);
        if (anchor.z < 0)
            return;

        Vector3 topright = camera.WorldToScreenPoint(ui.collider.bounds.max);
        anchor.y = topright.y;
        anchor.y = camera.pixelHeight - anchor.y;

        // have to get virtual GUI space coordination
        anchor = GUI.matrix.inverse.MultiplyPoint(anchor);

        // calc draw rect
        Rect rc = new Rect();
        rc.Set(anchor.x, anchor.y,
            tex.width * 24 / tex.height, 24);		// 24px high, width keeps the texture's aspect
        rc.x -= rc.width / 2f;
        rc.y -= rc.height;

        GUI.color = Color.white;
        GUI.DrawTexture(rc, tex);
    }

    /// <summary>
    /// Starts from a zero-size rect at the projected centre. It grows to enclose all 27 projected
    /// points of the box: corners, edge midpoints, face centres and centre. The centre is then
    /// flipped to GUI y, keeping the size.
    /// </summary>
    private Rect FindProperRect(Camera cam, Bounds bound)
    {
        Vector3 point = bound.center;
        Rect rect = new Rect();

        // initial range calc.
        rect.center = cam.WorldToScreenPoint(bound.center);	// start position
        for (int x = -1; x <= 1; x++)
            for (int y = -1; y <= 1; y++)
                for (int z = -1; z <= 1; z++)
                {
                    point = bound.center;
                    point.x += bound.extents.x * x;
                    point.y += bound.extents.y * y;
                    point.z += bound.extents.z * z;

                    Vector3 p = cam.WorldToScreenPoint(point);	// screen space

                    if (rect.xMax < p.x)
                        rect.xMax = p.x;
                    if (rect.xMin > p.x)
                        rect.xMin = p.x;
                    if (rect.yMax < p.y)
                        rect.yMax = p.y;
                    if (rect.yMin > p.y)
                        rect.yMin = p.y;
                }

        rect.center = new Vector2(rect.center.x, cam.pixelHeight - rect.center.y);
        return rect;
    }

    /// <summary>
    /// Skipped when the bounds minimum is behind the camera. When animated, the inflation pulses
    /// between 16 and 24 pixels with a period of about 0.52 s, from cos(12t). Otherwise it is 10.
    /// The result is clamped to the camera's pixel size.
    /// </summary>
    private void DrawBox(GameObject ui, bool bAnimate)
    {
        Camera camera = ui.GetComponent<csSimpleButton>().myCam;
        Vector3 pos = camera.WorldToScreenPoint(ui.collider.bounds.min);
        if (pos.z < 0) return;

		Rect rect = FindProperRect(camera, ui.collider.bounds);
        float inflate = 10.0f;
        if (bAnimate)
        {
            inflate = Mathf.Cos(Time.time * 12f);
            inflate = 20f * (1 + 0.2f * inflate);
        }

        GUI.color = this.colorFocus;

        // Setting size keeps the rect's corner fixed, so the centre is restored afterwards to grow
        // the box evenly on all sides.
        Vector2 center = rect.center;
        rect.size = rect.size + new Vector2(inflate, inflate);	// size should be raised to robust collision
        rect.center = center;
        if (rect.xMin < 0)
            rect.xMin = 0;
        if (rect.yMin < 0)
            rect.yMin = 0;
        if (rect.xMax > camera.pixelWidth)
            rect.xMax = camera.pixelWidth;
        if (rect.yMax > camera.pixelHeight)
            rect.yMax = camera.pixelHeight;
        GUI.Box(rect, string.Empty);
    }
}
