// Stand-in for the Unity 4 engine: the player loop (scene objects, script messages, coroutines, Invoke, Destroy, scene loading).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public static class Engine {
        static readonly List<GameObject> scene = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        class Pending { public MonoBehaviour mb; public string method; public float due, repeat; }
        static readonly List<Pending> invokes = new List<Pending>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static string pendingLevel;
        static AsyncOperation pendingOp;
        static float fixedAccum;

        // Hooks for the other parts of the stand-in (input, physics, animation, GUI), set by their module initializers.
        public static event Action BeforeFrame, FixedStep, AfterUpdate, BeforeGUI, AfterFrame, SceneCleared;

        public static string root = FindRoot();
        public static string platform = "LinuxPlayer";
        public static string[] commandLine = new string[] { "Game" };
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin-data");
        public static List<string> scenes = new List<string>();
        public static string loadedLevelName = "";
        public static int loadedLevel = -1;
        public static bool quitRequested;
        public static TextWriter log = Console.Error;
        public static int errorCount;

        static string FindRoot() {
            for (string d = AppContext.BaseDirectory; d != null; d = Path.GetDirectoryName(d))
                if (Directory.Exists(Path.Combine(d, "stubs", "Scenes")) && Directory.Exists(Path.Combine(d, "003_Assets"))) return d;
            return Directory.GetCurrentDirectory();
        }

        // Starts the game: settings, the first scene, its Awake/OnEnable.
        public static void Start(string platformName, string[] args, string firstScene = null) {
            Reset();
            platform = platformName ?? platform;
            commandLine = new[] { "Game" }.Concat(args ?? new string[0]).ToArray();
            LoadBuildSettings();
            LoadLevelNow(firstScene ?? scenes[0]);
        }

        // Clears every scene object, pending call and timer; the game's own static state stays.
        public static void Reset() {
            foreach (GameObject go in scene.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            scene.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear();
            pendingLevel = null; pendingOp = null; quitRequested = false;
            Time.Reset();
            SceneCleared?.Invoke();
        }

        static void LoadBuildSettings() {
            scenes.Clear();
            string file = Path.Combine(root, "stubs", "Scenes", "scenes.txt");
            if (File.Exists(file))
                foreach (string line in File.ReadAllLines(file)) if (line.Trim().Length > 0 && !line.StartsWith("#")) scenes.Add(line.Trim());
        }

        internal static List<GameObject> SceneObjects() { return new List<GameObject>(scene); }

        internal static void AddToScene(GameObject go) {
            if (go.inScene) return;
            go.inScene = true;
            scene.Add(go);
        }

        internal static void AddTree(GameObject rootGo) {
            List<Component> list = new List<Component>();
            foreach (Transform t in rootGo.transform.AllInTree()) {
                AddToScene(t.gameObject);
                if (t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.components);
            }
            Activate(list);
        }

        internal static void Activate(List<Component> list) {
            foreach (Component c in list) {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed || !mb.gameObject.activeInHierarchy) continue;
                if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake", null); }
                if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable", null);
            }
        }

        internal static void ActivationChanged(GameObject go, bool nowActive) {
            List<Component> list = new List<Component>();
            Collect(go.transform, list);
            if (nowActive) { Activate(list); return; }
            foreach (Component c in list)
                if (c is MonoBehaviour mb && mb.awoken && mb.enabled) {
                    Call(mb, "OnDisable", null);
                    coroutines.RemoveAll(r => r.owner == mb);
                }
        }

        static void Collect(Transform t, List<Component> list) {
            list.AddRange(t.gameObject.components);
            foreach (Transform c in t.children) if (c.gameObject.activeSelf) Collect(c, list);
        }

        internal static void ScheduleDestroy(Object obj, float t) {
            destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj) {
            if (obj.destroyed) return;
            if (obj is GameObject go) {
                bool active = go.activeInHierarchy;
                foreach (Transform t in go.transform.AllInTree().Reverse()) {
                    foreach (Component c in t.gameObject.components.ToArray()) {
                        if (c is MonoBehaviour mb && mb.awoken) {
                            if (active && mb.enabled && t.gameObject.activeInHierarchy) Call(mb, "OnDisable", null);
                            Call(mb, "OnDestroy", null);
                        }
                        c.destroyed = true;
                    }
                    scene.Remove(t.gameObject);
                    t.gameObject.inScene = false;
                }
                foreach (Transform t in go.transform.AllInTree()) t.gameObject.destroyed = true;
                go.transform.SetParentRaw(null);
            } else if (obj is Component c && !(c is Transform)) {
                if (c is MonoBehaviour mb && mb.awoken) {
                    if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable", null);
                    Call(mb, "OnDestroy", null);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            } else obj.destroyed = true;
            coroutines.RemoveAll(r => r.owner == null || r.owner.destroyed);
            invokes.RemoveAll(p => p.mb.destroyed);
        }

        // --- script messages, called by name on any access level, as Unity does ---
        static MethodInfo Method(Type type, string name) {
            lock (methods) {
                if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && m.GetParameters().Length <= 1) { found = m; if (m.GetParameters().Length == 0) break; }
                methods[(type, name)] = found;
                return found;
            }
        }

        // Calls a script message when the script has it; a message that returns IEnumerator runs as a coroutine.
        internal static bool Call(Component c, string name, object arg) {
            MethodInfo m = Method(c.GetType(), name);
            if (m == null) return false;
            if (Invoke(c, m, arg) is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e);
            return true;
        }

        internal static object Invoke(Component c, string name, object arg) {
            MethodInfo m = Method(c.GetType(), name);
            if (m == null) { Debug.LogError("Method " + name + " not found on " + c.GetType().Name); return null; }
            return Invoke(c, m, arg);
        }

        static object Invoke(Component c, MethodInfo m, object arg) {
            ParameterInfo[] ps = m.GetParameters();
            try {
                return m.Invoke(m.IsStatic ? null : c, ps.Length == 0 ? null : new[] { Convert(arg, ps[0].ParameterType) });
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        static object Convert(object arg, Type to) {
            if (arg == null || to.IsInstanceOfType(arg)) return arg;
            try { return System.Convert.ChangeType(arg, to); } catch { return arg; }
        }

        // Calls a message on every live script of the scene.
        public static void Broadcast(string name, object arg = null) {
            foreach (GameObject go in scene.ToArray())
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken) Call(mb, name, arg);
        }

        // --- coroutines and Invoke ---
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method = null) {
            Coroutine co = new Coroutine { owner = owner, method = method };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, object which) {
            foreach (Coroutine co in coroutines.Where(r => r.owner == owner && (which == null || r.method == (which as string) || r.stack.Contains(which as IEnumerator))).ToList()) {
                co.done = true;
                coroutines.Remove(co);
            }
        }

        static void Advance(Coroutine co) {
            while (co.stack.Count > 0) {
                bool more;
                try { more = co.stack.Peek().MoveNext(); } catch (Exception e) { Debug.LogException(e); more = false; co.stack.Clear(); }
                if (!more) { co.stack.TryPop(out _); continue; }
                object w = co.stack.Peek().Current;
                if (w is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitFor = w is WaitForSeconds s ? (object)(Time.time + s.seconds) : w;
                return;
            }
            co.done = true;
            coroutines.Remove(co);
        }

        static void Resume(Func<object, bool> ready) {
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && coroutines.Contains(co) && !co.owner.destroyed && ready(co.waitFor)) Advance(co);
        }

        static bool ReadyInUpdate(object w) {
            if (w == null) return true;
            if (w is float due) return Time.time >= due;
            if (w is Coroutine c) return c.done;
            if (w is AsyncOperation op) return op.isDone;
            if (w is WWW www) return www.isDone;
            return !(w is WaitForFixedUpdate || w is WaitForEndOfFrame);
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat) {
            invokes.Add(new Pending { mb = mb, method = method, due = Time.time + time, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method) {
            invokes.RemoveAll(p => p.mb == mb && (method == null || p.method == method));
        }
        internal static bool IsInvoking(MonoBehaviour mb, string method) {
            return invokes.Any(p => p.mb == mb && (method == null || p.method == method));
        }

        // --- the frame ---
        static IEnumerable<MonoBehaviour> Live() {
            foreach (GameObject go in scene.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c is MonoBehaviour mb && mb.enabled && mb.awoken && !mb.destroyed) yield return mb;
        }

        static void Each(string message) {
            foreach (MonoBehaviour mb in Live())
                if (mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, message, null);
        }

        // Runs one frame of dt seconds of game time.
        public static void Step(float dt) {
            Time.Advance(dt);
            BeforeFrame?.Invoke();
            foreach (MonoBehaviour mb in Live())
                if (!mb.started && !mb.destroyed) { mb.started = true; Call(mb, "Start", null); }
            fixedAccum += dt * Time.timeScale;
            while (fixedAccum >= Time.fixedDeltaTime && Time.timeScale > 0f) {
                fixedAccum -= Time.fixedDeltaTime;
                Each("FixedUpdate");
                FixedStep?.Invoke();
                Resume(w => w is WaitForFixedUpdate);
            }
            Each("Update");
            foreach (Pending p in invokes.ToArray()) {
                if (p.due > Time.time || !invokes.Contains(p)) continue;
                if (p.repeat > 0f) p.due += p.repeat; else invokes.Remove(p);
                if (!p.mb.destroyed) Invoke(p.mb, p.method, null);
            }
            Resume(ReadyInUpdate);
            AfterUpdate?.Invoke();
            Each("LateUpdate");
            BeforeGUI?.Invoke();
            Each("OnGUI");
            Resume(w => w is WaitForEndOfFrame);
            FlushDestroys();
            AfterFrame?.Invoke();
            if (pendingLevel != null) {
                string level = pendingLevel;
                pendingLevel = null;
                LoadLevelNow(level);
                if (pendingOp != null) { pendingOp.done = true; pendingOp = null; }
            }
        }

        static void FlushDestroys() {
            for (int i = destroys.FindIndex(d => d.Value <= Time.time); i >= 0; i = destroys.FindIndex(d => d.Value <= Time.time)) {
                Object o = destroys[i].Key;
                destroys.RemoveAt(i);
                DestroyNow(o);
            }
        }

        // --- scenes ---
        internal static string SceneName(int index) { return index >= 0 && index < scenes.Count ? scenes[index] : null; }

        internal static AsyncOperation RequestLevel(string name) {
            if (scenes.Count == 0) LoadBuildSettings();
            if (name == null || !scenes.Contains(name) || !File.Exists(Path.Combine(root, "stubs", "Scenes", name + ".json"))) {
                Debug.LogError("Level '" + name + "' couldn't be loaded: it is not in the build settings or has no scene setup.");
                return new AsyncOperation { done = true };
            }
            pendingLevel = name;
            return pendingOp = new AsyncOperation();
        }
        internal static bool isLoadingLevel { get { return pendingLevel != null; } }

        public static void LoadLevelNow(string name) {
            if (scenes.Count == 0) LoadBuildSettings();
            foreach (GameObject go in scene.ToArray())
                if (go.transform.parent == null && !go.keepOnLoad && !go.destroyed) DestroyNow(go);
            coroutines.RemoveAll(r => r.owner.destroyed);
            loadedLevelName = name;
            loadedLevel = scenes.IndexOf(name);
            Time.LevelLoaded();
            List<GameObject> roots = Loader.LoadFile(Path.Combine(root, "stubs", "Scenes", name + ".json"), false);
            foreach (GameObject r in roots) AddTree(r);
            FlushDestroys();
            Broadcast("OnLevelWasLoaded", loadedLevel);
        }

        internal static void Quit() {
            Broadcast("OnApplicationQuit");
            quitRequested = true;
        }

        internal static Type FindType(string name) {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
                Type t = a.GetType(name, false) ?? a.GetType("UnityEngine." + name, false);
                if (t != null) return t;
            }
            return null;
        }
    }

    public static class Time {
        public static float time, deltaTime, unscaledTime, realtimeSinceStartup, timeSinceLevelLoad, fixedTime;
        public static float fixedDeltaTime = 0.02f, timeScale = 1f, maximumDeltaTime = 0.3333f;
        public static int frameCount;
        static float levelStart, frameDelta;
        public static float unscaledDeltaTime { get { return frameDelta; } }
        internal static void Reset() {
            time = deltaTime = unscaledTime = realtimeSinceStartup = timeSinceLevelLoad = fixedTime = levelStart = frameDelta = 0f;
            frameCount = 0; timeScale = 1f;
        }
        /// <summary>
        /// deltaTime is never capped at maximumDeltaTime here, while Unity caps it.
        /// realtimeSinceStartup grows by the given dt rather than by the wall clock as in Unity.
        /// fixedTime is set to time on every frame instead of to the start of the latest fixed
        /// step.
        /// </summary>
        internal static void Advance(float dt) {
            frameDelta = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            fixedTime = time;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            timeSinceLevelLoad = time - levelStart;
            frameCount++;
        }
        internal static void LevelLoaded() { levelStart = time; timeSinceLevelLoad = 0f; }
    }

    public static class Application {
        public static RuntimePlatform platform {
            get { return Enum.TryParse(Engine.platform, out RuntimePlatform p) ? p : RuntimePlatform.LinuxPlayer; }
        }
        public static int loadedLevel { get { return Engine.loadedLevel; } }
        public static string loadedLevelName { get { return Engine.loadedLevelName; } }
        public static bool isLoadingLevel { get { return Engine.isLoadingLevel; } }
        /// <summary>
        /// isPlaying and isEditor are fixed values here, whereas in Unity they report whether the
        /// game is playing and whether it runs inside the editor.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static int targetFrameRate = -1;
        public static bool runInBackground;
        // No store's licence service answers here: the check is there and the copy is never confirmed genuine.
        public static bool genuineCheckAvailable { get { return true; } }
        public static bool genuine { get { return false; } }
        public static string persistentDataPath { get { Directory.CreateDirectory(Engine.persistentDataPath); return Engine.persistentDataPath; } }
        public static string dataPath { get { return Engine.root; } }
        public static string version = "1.0";
        public static void LoadLevel(int index) { Engine.RequestLevel(Engine.SceneName(index)); }
        public static void LoadLevel(string name) { Engine.RequestLevel(name); }
        public static AsyncOperation LoadLevelAsync(int index) { return Engine.RequestLevel(Engine.SceneName(index)); }
        public static AsyncOperation LoadLevelAsync(string name) { return Engine.RequestLevel(name); }
        public static void Quit() { Engine.Quit(); }
        /// <summary>
        /// The URL is only logged in this stub, whereas Unity opens it in the system's browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
        // Nothing is rendered: the screenshot is an empty file.
        public static void CaptureScreenshot(string filename) {
            File.WriteAllBytes(Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename), new byte[0]);
        }
    }

    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
    public static class QualitySettings {
        static int level = 3;
        public static int masterTextureLimit, antiAliasing;
        public static AnisotropicFiltering anisotropicFiltering = AnisotropicFiltering.Enable;
        public static int GetQualityLevel() { return level; }
        /// <summary>
        /// applyExpensiveChanges is ignored here, whereas in Unity it decides whether costly
        /// settings such as anti-aliasing are applied along with the level.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { level = index; }
    }

    public static class Debug {
        /// <summary>
        /// isDebugBuild is a settable field fixed at true here, whereas Unity's is a read-only
        /// property that reflects how the player was built.
        /// </summary>
        public static bool isDebugBuild = true;
        static void Write(string kind, object message) {
            lock (Engine.log) Engine.log.WriteLine(kind + message);
        }
        public static void Log(object message) { Write("log: ", message); }
        /// <summary>
        /// The context object is ignored here, whereas Unity uses it to highlight that object in
        /// the editor when the message is selected.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write("warning: ", message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Engine.errorCount++; Write("error: ", message); }
        public static void LogError(object message, Object context) { LogError(message); }
        /// <summary>
        /// Only the exception's type, its message and the first line of its stack trace are
        /// written, whereas Unity logs the whole stack trace.
        /// </summary>
        public static void LogException(Exception e) {
            Engine.errorCount++;
            string[] stack = (e.StackTrace ?? "").Split('\n');
            Write("exception: ", e.GetType().Name + ": " + e.Message + (stack.Length > 0 ? " " + stack[0].Trim() : ""));
        }
        /// <summary>
        /// DrawLine, DrawRay and Break have empty bodies, so nothing is drawn and nothing pauses.
        /// In Unity the lines show in the Scene view and Break pauses the editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) { }
        public static void Break() { }
    }

    public static class PlayerPrefs {
        static Dictionary<string, string> prefs;
        static string File_ { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
        static Dictionary<string, string> Prefs {
            get {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, string>();
                if (File.Exists(File_))
                    foreach (string line in File.ReadAllLines(File_)) {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) prefs[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                return prefs;
            }
        }
        // Forgets the values in memory so that the next read loads the saved file again.
        public static void Reload() { prefs = null; }
        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { Prefs.Remove(key); }
        public static void DeleteAll() { Prefs.Clear(); }
        public static void SetInt(string key, int value) { Prefs[key] = value.ToString(); }
        public static void SetFloat(string key, float value) { Prefs[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        public static void SetString(string key, string value) { Prefs[key] = value ?? ""; }
        public static int GetInt(string key, int defaultValue = 0) {
            return Prefs.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0f) {
            return Prefs.TryGetValue(key, out string v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        }
        public static string GetString(string key, string defaultValue = "") {
            return Prefs.TryGetValue(key, out string v) ? v : defaultValue;
        }
        /// <summary>
        /// Prefs reach the file only through this call, and nothing here saves them on quit,
        /// whereas Unity also writes them to disk when the application quits.
        /// </summary>
        public static void Save() {
            File.WriteAllLines(File_, Prefs.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }
    }
}
