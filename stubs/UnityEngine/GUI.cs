// Stand-in for the Unity 4 engine: immediate-mode GUI (GUI, GUIUtility, GUISkin, GUIStyle, GUIContent), TouchScreenKeyboard, and ScreenReport (the texts on screen).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    // Nothing is drawn: GUI calls record their texts for ScreenReport and answer clicks of this frame's mouse/touch.
    public static class GUI {
        static GUISkin skinSet, builtin;
        public static GUISkin skin { get { return skinSet ?? (builtin ?? (builtin = new GUISkin())); } set { skinSet = value; } }
        public static Color color = Color.white, contentColor = Color.white, backgroundColor = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        struct Clip { public Rect rect; public Vector2 offset; }
        static readonly List<Clip> clips = new List<Clip>();
        internal static Vector2 Offset { get { return clips.Count > 0 ? clips[clips.Count - 1].offset : Vector2.zero; } }

        internal static void Reset() {
            skinSet = null; matrix = Matrix4x4.identity; clips.Clear();
            color = contentColor = backgroundColor = Color.white;
        }

        static void Record(string text) { if (!string.IsNullOrEmpty(text)) ScreenReport.frame.Add(text); }

        // GUI space: origin top-left, y down, before GUI.matrix.
        static bool Inside(Rect r, Vector3 screen) {
            Vector3 p = matrix.inverse.MultiplyPoint(new Vector3(screen.x, Screen.height - screen.y, 0f));
            Vector2 q = new Vector2(p.x, p.y);
            if (clips.Count > 0 && !clips[clips.Count - 1].rect.Contains(q)) return false;
            return r.Contains(q - Offset);
        }
        // Pressed and released inside the rect, released this frame.
        static bool Clicked(Rect r) {
            return Input.GetMouseButtonUp(0) && Inside(r, Input.pressPosition) && Inside(r, Input.mousePosition);
        }

        public static void Label(Rect position, string text) { Record(text); }
        public static void Label(Rect position, string text, GUIStyle style) { Record(text); }
        public static void Box(Rect position, string text) { Record(text); }
        // A button's label and where it is on screen (origin bottom-left), so the Player can tap it.
        static void RecordButton(Rect r, string text) {
            Record("[" + text + "]");
            Vector3 p = matrix.MultiplyPoint(new Vector3(r.center.x + Offset.x, r.center.y + Offset.y, 0f));
            if (!string.IsNullOrEmpty(text)) ScreenReport.buttons[text] = new Vector2(p.x, Screen.height - p.y);
        }
        public static bool Button(Rect position, string text) {
            RecordButton(position, text);
            return Clicked(position);
        }
        public static bool Toggle(Rect position, bool value, string text) {
            RecordButton(position, text);
            return Clicked(position) ? !value : value;
        }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }

        /// <summary>
        /// Only the given position is clamped, and no scrollbar, drag or mouse wheel ever moves it.
        /// Unity returns the position as changed by the user's input.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) {
            scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, Mathf.Max(0f, viewRect.width - position.width));
            scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, Mathf.Max(0f, viewRect.height - position.height));
            Vector2 o = Offset;
            clips.Add(new Clip { rect = new Rect(position.x + o.x, position.y + o.y, position.width, position.height),
                offset = o + position.position - scrollPosition - viewRect.position });
            return scrollPosition;
        }
        public static void EndScrollView() { if (clips.Count > 0) clips.RemoveAt(clips.Count - 1); }
    }

    public static class GUIUtility {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) {
            Vector2 p = pivotPoint + GUI.Offset;
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }

    // Plain text metrics: characters fontSize/2 wide, lines fontSize*1.2 high, wrapped at wrapWidth when it is > 0.
    internal static class TextMetrics {
        public static Vector2 Size(string text, float fontSize, float wrapWidth) {
            if (fontSize <= 0f) fontSize = 16f;
            float widest = 0f;
            int lines = 0;
            foreach (string line in (text ?? "").Split('\n')) {
                float w = line.Length * fontSize * 0.5f;
                int n = wrapWidth > 0f && w > wrapWidth ? Mathf.CeilToInt(w / wrapWidth) : 1;
                lines += n;
                widest = Mathf.Max(widest, n > 1 ? wrapWidth : w);
            }
            return new Vector2(widest, lines * fontSize * 1.2f);
        }
    }

    public class RectOffset {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }

    public class GUIContent {
        public string text = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyle {
        public string name = "";
        public int fontSize;
        public TextAnchor alignment;
        public bool wordWrap;
        public float fixedWidth, fixedHeight;
        public RectOffset margin = new RectOffset(4, 4, 4, 4), padding = new RectOffset();
        public GUIStyle() { }
        internal GUIStyle(string name, bool wordWrap, float fixedWidth = 0f) { this.name = name; this.wordWrap = wordWrap; this.fixedWidth = fixedWidth; }
        public float CalcHeight(GUIContent content, float width) {
            return TextMetrics.Size(content.text, fontSize, wordWrap ? width - padding.horizontal : 0f).y + padding.vertical;
        }
    }

    // A skin asset; art is not shipped, so a skin holds Unity's built-in style names and eight blank custom styles.
    public class GUISkin : Object {
        public GUIStyle box = new GUIStyle("box", false), button = new GUIStyle("button", false), toggle = new GUIStyle("toggle", false),
            label = new GUIStyle("label", true), textField = new GUIStyle("textfield", false), textArea = new GUIStyle("textarea", true),
            verticalSlider = new GUIStyle("verticalslider", false, 12f), verticalScrollbar = new GUIStyle("verticalscrollbar", false, 15f);
        public GUIStyle[] customStyles = new GUIStyle[8];
        public GUISkin() { for (int i = 0; i < customStyles.Length; i++) customStyles[i] = new GUIStyle("custom" + i, false); }
        public GUIStyle GetStyle(string styleName) {
            foreach (GUIStyle s in new[] { box, button, toggle, label, textField, textArea, verticalSlider, verticalScrollbar })
                if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            foreach (GUIStyle s in customStyles)
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return new GUIStyle();
        }
    }

    // The on-screen keyboard; the Player types into it through InputFeed.Type. Done, it hides (no longer active), as the device's does.
    public class TouchScreenKeyboard {
        static TouchScreenKeyboard open;
        internal static string typed;
        bool shown;
        public string text = "";
        public bool done { get; private set; }
        public bool wasCanceled { get; private set; }
        public bool active { get { return shown; } set { shown = value; if (!value && open == this) open = null; } }

        /// <summary>
        /// keyboardType, autocorrection, multiline, secure, alert and textPlaceholder are ignored
        /// here, whereas Unity passes them to the device's keyboard.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
            bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "") {
            if (open != null) open.shown = false;
            return open = new TouchScreenKeyboard { text = text ?? "", shown = true };
        }

        internal static void Deliver() {
            if (typed == null || open == null) return;
            open.text = typed;
            open.done = true;
            open.active = false;
            typed = null;
        }
        internal static void Clear() { open = null; typed = null; }
    }

    // The texts on screen in the last finished frame: active text components of the scene, then what GUI calls drew.
    public static class ScreenReport {
        internal static readonly List<string> frame = new List<string>();
        internal static Dictionary<string, Vector2> buttons = new Dictionary<string, Vector2>();
        static List<string> last = new List<string>();
        static Dictionary<string, Vector2> lastButtons = new Dictionary<string, Vector2>();

        // The screen point of a GUI button drawn in the last frame, by its label.
        public static Vector2? ButtonAt(string label) {
            return lastButtons.TryGetValue(label, out Vector2 p) ? p : (Vector2?)null;
        }

        public static List<string> Lines() { return new List<string>(last); }

        static void Snapshot() {
            List<string> lines = new List<string>();
            foreach (GameObject go in Engine.SceneObjects()) {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components) {
                    string text = c is TextMesh tm ? tm.text : c is GUIText gt && gt.enabled ? gt.text : c is SysFontText st && st.enabled ? st.Text : null;
                    if (!string.IsNullOrEmpty(text)) lines.Add(text);
                }
            }
            lines.AddRange(frame);
            last = lines;
            lastButtons = buttons;
            buttons = new Dictionary<string, Vector2>();
        }

        [ModuleInitializer]
        internal static void Init() {
            Engine.BeforeGUI += () => { frame.Clear(); buttons.Clear(); GUI.Reset(); };
            Engine.AfterFrame += Snapshot;
            Engine.SceneCleared += () => { frame.Clear(); last = new List<string>(); GUI.Reset(); TouchScreenKeyboard.Clear(); };
        }
    }
}
