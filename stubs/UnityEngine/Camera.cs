// Stand-in for the Unity 4 engine: Screen, Camera (real projection), GUILayer and the GUI elements GUIText and GUITexture.
using System.Collections.Generic;

namespace UnityEngine {
    public static class Screen {
        static int w = 800, h = 480;
        public static int width { get { return w; } }
        public static int height { get { return h; } }
        /// <summary>
        /// The fullscreen flag is ignored here; Unity also switches the display mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { w = width; h = height; }
    }

    public class RenderTexture : Texture { }

    public class Camera : Behaviour {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f, depth;
        public bool orthographic;
        public int cullingMask = -1;
        public Rect rect = new Rect(0, 0, 1, 1);
        public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0.02f);
        public RenderTexture targetTexture;

        public bool isOrthoGraphic { get { return orthographic; } set { orthographic = value; } }

        // The first enabled camera tagged "MainCamera".
        public static Camera main {
            get {
                foreach (Camera c in allCameras) if (c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
        // Every enabled camera on an active object.
        public static Camera[] allCameras {
            get {
                List<Camera> list = new List<Camera>();
                foreach (GameObject go in Engine.SceneObjects())
                    if (go.activeInHierarchy)
                        foreach (Component c in go.components)
                            if (c is Camera cam && cam.enabled && !cam.destroyed) list.Add(cam);
                return list.ToArray();
            }
        }

        public Rect pixelRect {
            get {
                float W = targetTexture != null ? targetTexture.width : Screen.width, H = targetTexture != null ? targetTexture.height : Screen.height;
                float x0 = Mathf.Clamp01(rect.xMin), y0 = Mathf.Clamp01(rect.yMin), x1 = Mathf.Clamp01(rect.xMax), y1 = Mathf.Clamp01(rect.yMax);
                return new Rect(x0 * W, y0 * H, (x1 - x0) * W, (y1 - y0) * H);
            }
        }
        public float pixelWidth { get { return pixelRect.width; } }
        public float pixelHeight { get { return pixelRect.height; } }
        public float aspect { get { Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; } }

        // Half the size of the view at distance z in front of the camera.
        Vector2 Half(float z) {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            return new Vector2(h * aspect, h);
        }

        // Viewport: (0,0) bottom-left to (1,1) top-right; z is the distance along the view direction.
        public Vector3 WorldToViewportPoint(Vector3 position) {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 h = Half(v.z);
            return new Vector3(0.5f + 0.5f * v.x / h.x, 0.5f + 0.5f * v.y / h.y, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position) {
            Vector2 h = Half(position.z);
            Vector3 v = new Vector3((position.x - 0.5f) * 2f * h.x, (position.y - 0.5f) * 2f * h.y, position.z);
            return transform.position + transform.rotation * v;
        }
        public Vector3 ScreenToViewportPoint(Vector3 position) {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 v = WorldToViewportPoint(position);
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
        // From the near plane through the screen point (screen origin bottom-left).
        public Ray ScreenPointToRay(Vector3 position) {
            Vector3 v = ScreenToViewportPoint(position);
            Vector3 origin = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
    }

    public class GUIElement : Behaviour {
        internal virtual Rect ScreenRect() { return new Rect(); }
        /// <summary>
        /// The camera argument is ignored here; Unity uses it to place the element's screen
        /// rectangle.
        /// </summary>
        public bool HitTest(Vector3 screenPosition, Camera camera = null) { return ScreenRect().Contains(screenPosition); }
    }

    // Position x,y is in viewport units; scale x,y is a share of the screen; pixelInset adds pixels.
    public class GUITexture : GUIElement {
        public Texture texture;
        public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Rect pixelInset;
        internal override Rect ScreenRect() {
            Vector3 p = transform.position, s = transform.localScale;
            float W = Screen.width, H = Screen.height;
            return new Rect(p.x * W - s.x * W * 0.5f + pixelInset.x, p.y * H - s.y * H * 0.5f + pixelInset.y,
                s.x * W + pixelInset.width, s.y * H + pixelInset.height);
        }
    }

    public class GUIText : GUIElement {
        public string text = "";
        public TextAnchor anchor;
        public int fontSize;
        public Color color = Color.white;
        public Vector2 pixelOffset;
        internal override Rect ScreenRect() {
            Vector2 size = TextMetrics.Size(text, fontSize, 0f);
            int col = (int)anchor % 3, row = (int)anchor / 3;
            float x = transform.position.x * Screen.width + pixelOffset.x, y = transform.position.y * Screen.height + pixelOffset.y;
            return new Rect(x - col * 0.5f * size.x, y - (2 - row) * 0.5f * size.y, size.x, size.y);
        }
    }

    public class GUILayer : Behaviour {
        // The topmost enabled GUIElement seen by this camera under the screen point, or null.
        public GUIElement HitTest(Vector3 screenPosition) {
            Camera cam = GetComponent<Camera>();
            GUIElement best = null;
            foreach (GameObject go in Engine.SceneObjects())
                if (go.activeInHierarchy && (cam == null || (cam.cullingMask & (1 << go.layer)) != 0))
                    foreach (Component c in go.components)
                        if (c is GUIElement e && e.enabled && e.HitTest(screenPosition) && (best == null || e.transform.position.z > best.transform.position.z)) best = e;
            return best;
        }
    }
}
