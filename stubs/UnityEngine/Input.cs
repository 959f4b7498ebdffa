// Stand-in for the Unity 4 engine: Input (touches, mouse, keys, buttons, axes) and InputFeed, through which the Player feeds it.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    public struct Touch {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public TouchPhase phase;
    }

    public static class Input {
        internal static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Touch[] current = new Touch[0];
        internal static Vector3 pointer, pressPosition;
        internal static int resetFrame = -1;

        // Unity's default Input Manager: the keys behind each virtual button.
        static readonly Dictionary<string, KeyCode[]> buttons = new Dictionary<string, KeyCode[]> {
            { "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0, KeyCode.JoystickButton0 } },
            { "Jump", new[] { KeyCode.Space, KeyCode.JoystickButton3 } },
            { "Submit", new[] { KeyCode.Return, KeyCode.JoystickButton0 } },
            { "Cancel", new[] { KeyCode.Escape, KeyCode.JoystickButton1 } },
        };

        static bool Reset(string name) { return resetFrame == Time.frameCount && !name.StartsWith("Mouse"); }
        static bool In(HashSet<string> set, string name) { return set.Contains(name) && !Reset(name); }
        static bool Button(HashSet<string> set, string name) {
            if (In(set, name)) return true;
            if (buttons.TryGetValue(name, out KeyCode[] keys)) foreach (KeyCode k in keys) if (In(set, k.ToString())) return true;
            return false;
        }

        public static Touch[] touches { get { return (Touch[])current.Clone(); } }
        public static int touchCount { get { return current.Length; } }
        public static Touch GetTouch(int index) { return current[index]; }
        public static Vector3 mousePosition { get { return pointer; } }
        public static bool GetMouseButton(int button) { return held.Contains("Mouse" + button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains("Mouse" + button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains("Mouse" + button); }
        public static bool GetKey(KeyCode key) { return In(held, key.ToString()); }
        public static bool GetKeyDown(KeyCode key) { return In(down, key.ToString()); }
        public static bool GetKeyUp(KeyCode key) { return In(up, key.ToString()); }
        public static bool GetButton(string buttonName) { return Button(held, buttonName); }
        public static bool GetButtonDown(string buttonName) { return Button(down, buttonName); }
        public static bool GetButtonUp(string buttonName) { return Button(up, buttonName); }
        public static bool anyKey { get { return held.Count > 0; } }
        public static bool anyKeyDown { get { return down.Count > 0; } }

        // A fed axis value, plus the keys of Unity's default "Horizontal"/"Vertical"; a held axis name counts as 1.
        public static float GetAxis(string axisName) {
            if (Reset(axisName)) return 0f;
            float v = axes.TryGetValue(axisName, out float f) ? f : 0f;
            if (held.Contains(axisName)) v += 1f;
            if (axisName == "Horizontal") v += Keys("RightArrow", "D") - Keys("LeftArrow", "A");
            if (axisName == "Vertical") v += Keys("UpArrow", "W") - Keys("DownArrow", "S");
            return Mathf.Clamp(v, -1f, 1f);
        }
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
        static float Keys(string a, string b) { return held.Contains(a) || held.Contains(b) ? 1f : 0f; }

        public static string[] GetJoystickNames() { return InputFeed.joysticks.ToArray(); }
        // Keys, buttons and axes read as released for the rest of this frame (mouse and touches stay).
        public static void ResetInputAxes() { resetFrame = Time.frameCount; }
    }

    // What the Player (or a test) does with the device: applied at the start of the next frame, so edges last exactly one frame.
    public static class InputFeed {
        class Finger { public int id; public Vector2 from, to, pos; public float seconds, start; }
        static readonly List<Finger> fingers = new List<Finger>(), newFingers = new List<Finger>();
        static readonly List<KeyValuePair<string, int>> keys = new List<KeyValuePair<string, int>>(); // 1 press, 0 release, 2 press for one frame
        static readonly List<string> releaseNext = new List<string>();
        // Names of the connected game controllers (none by default).
        public static readonly List<string> joysticks = new List<string>();

        // A touch that begins at the point next frame and ends the frame after; the mouse button 0 follows it.
        public static void Tap(Vector2 screenPoint) { Touch(screenPoint, screenPoint, 0f); }
        // A touch dragged from one point to another over the given seconds.
        public static void Touch(Vector2 from, Vector2 to, float seconds) {
            lock (keys) newFingers.Add(new Finger { from = from, to = to, seconds = seconds });
        }
        // A key (KeyCode name) or button/axis name: down next frame, up the frame after.
        public static void Key(string name) { lock (keys) keys.Add(new KeyValuePair<string, int>(Name(name), 2)); }
        public static void Hold(string name, bool isDown) { lock (keys) keys.Add(new KeyValuePair<string, int>(Name(name), isDown ? 1 : 0)); }
        // An axis value, held until changed.
        public static void Axis(string name, float value) { lock (keys) Input.axes[name] = value; }
        // Text typed on the on-screen keyboard: the open one (or the next opened) takes it and is done.
        public static void Type(string text) { lock (keys) TouchScreenKeyboard.typed = text; }

        static string Name(string name) {
            return Enum.TryParse(name, true, out KeyCode k) && !int.TryParse(name, out _) ? k.ToString() : name;
        }

        static void Press(string name) { if (Input.held.Add(name)) Input.down.Add(name); }
        static void Release(string name) { if (Input.held.Remove(name)) Input.up.Add(name); }

        static void Apply() {
            lock (keys) {
                Input.down.Clear(); Input.up.Clear();
                foreach (string n in releaseNext) Release(n);
                releaseNext.Clear();
                foreach (KeyValuePair<string, int> k in keys) {
                    if (k.Value == 0) Release(k.Key);
                    else Press(k.Key);
                    if (k.Value == 2) releaseNext.Add(k.Key);
                }
                keys.Clear();
                List<Touch> list = new List<Touch>();
                foreach (Finger f in fingers.ToArray()) {
                    float t = f.seconds <= 0f ? 1f : (Time.realtimeSinceStartup - f.start) / f.seconds;
                    Vector2 p = t >= 1f ? f.to : f.from + (f.to - f.from) * t;
                    TouchPhase phase = t >= 1f ? TouchPhase.Ended : p == f.pos ? TouchPhase.Stationary : TouchPhase.Moved;
                    list.Add(new Touch { fingerId = f.id, position = p, deltaPosition = p - f.pos, phase = phase });
                    f.pos = p;
                    Input.pointer = p;
                    if (phase == TouchPhase.Ended) { fingers.Remove(f); Release("Mouse0"); }
                }
                foreach (Finger f in newFingers) {
                    while (fingers.Exists(o => o.id == f.id)) f.id++;
                    f.start = Time.realtimeSinceStartup;
                    f.pos = f.from;
                    fingers.Add(f);
                    list.Add(new Touch { fingerId = f.id, position = f.from, phase = TouchPhase.Began });
                    Input.pointer = Input.pressPosition = f.from;
                    Press("Mouse0");
                }
                newFingers.Clear();
                Input.current = list.ToArray();
                TouchScreenKeyboard.Deliver();
            }
        }

        static void Clear() {
            lock (keys) {
                fingers.Clear(); newFingers.Clear(); keys.Clear(); releaseNext.Clear();
                Input.held.Clear(); Input.down.Clear(); Input.up.Clear(); Input.axes.Clear();
                Input.current = new Touch[0];
                Input.resetFrame = -1;
            }
        }

        [ModuleInitializer]
        internal static void Init() {
            Engine.BeforeFrame += Apply;
            Engine.SceneCleared += Clear;
        }
    }
}
