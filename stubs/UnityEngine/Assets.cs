// Stand-in for the Unity 4 engine: assets (textures, sounds, materials, meshes, text) as blank placeholders, and Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
    public class Texture : Object {
        public int width = 64, height = 64;
    }
    public class Texture2D : Texture {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// Empty body: nothing is read, whereas Unity copies pixels from the screen into the
        /// texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        /// <summary>
        /// Always gives Color.clear here, whatever is at x, y; Unity gives the stored pixel, and
        /// SetPixel below stores nothing.
        /// </summary>
        public Color GetPixel(int x, int y) { return Color.clear; }
        public void SetPixel(int x, int y, Color color) { }
        /// <summary>
        /// Both encoders give an empty array here; Unity gives the encoded image bytes.
        /// </summary>
        public byte[] EncodeToPNG() { return new byte[0]; }
        public byte[] EncodeToJPG(int quality = 75) { return new byte[0]; }
        /// <summary>
        /// Gives true for any non-empty array without decoding it and leaves width and height
        /// unchanged; Unity decodes PNG or JPG data, resizes the texture, and gives false on data
        /// it cannot read.
        /// </summary>
        public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
    }
    public class AudioClip : Object {
        /// <summary>
        /// Every clip lasts a fixed 1 second here, unlike Unity, where length comes from the audio
        /// data.
        /// </summary>
        public float length = 1f;
    }
    public class TextAsset : Object {
        internal string content = "";
        public string text { get { return content; } }
        public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(content); } }
    }
    public class Shader : Object {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }
    public class Material : Object {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader;
        public Material() { }
        public Material(Material source) { if (source != null) { shader = source.shader; foreach (var p in source.props) props[p.Key] = p.Value; name = source.name; } }
        public Material(Shader shader) { this.shader = shader; }
        T Get<T>(string key, T dflt) { return props.TryGetValue(key, out object v) ? (T)v : dflt; }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return Get("_MainTex_ST_Offset", Vector2.zero); } set { props["_MainTex_ST_Offset"] = value; } }
        public Vector2 mainTextureScale { get { return Get("_MainTex_ST_Scale", Vector2.one); } set { props["_MainTex_ST_Scale"] = value; } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string name, Color value) { props[name] = value; }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public void SetFloat(string name, float value) { props[name] = value; }
        /// <summary>
        /// Stored under "#" plus the id, so GetFloat by name never sees it; in Unity an id from
        /// Shader.PropertyToID names the same property.
        /// </summary>
        public void SetFloat(int id, float value) { props["#" + id] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetTexture(string name, Texture value) { props[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        /// <summary>
        /// Always true here, unlike Unity, which gives false for a property the shader does not
        /// declare.
        /// </summary>
        public bool HasProperty(string name) { return true; }
    }
    public class Mesh : Object {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public Color[] colors = new Color[0];
        public Bounds bounds;
        public void RecalculateNormals() { }
        public void RecalculateBounds() {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        /// <summary>
        /// Normals and colors keep their old arrays here; Unity's Clear drops all vertex data.
        /// </summary>
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; }
    }
    public class Font : Object { }

    public static class Resources {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static List<string> roots;

        // Every "Resources" folder under the game's assets, as Unity merges them.
        static List<string> Roots {
            get {
                if (roots == null) {
                    string assets = Path.Combine(Engine.root, "003_Assets", "src");
                    roots = Directory.Exists(assets)
                        ? Directory.GetDirectories(assets, "Resources", SearchOption.AllDirectories).OrderBy(d => d).ToList()
                        : new List<string>();
                }
                return roots;
            }
        }

        static string FindFile(string path, string ext) {
            foreach (string r in Roots) {
                string f = Path.Combine(r, path + ext);
                if (File.Exists(f)) return f;
            }
            return null;
        }

        public static Object Load(string path) { return Load(path, null); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type) {
            string key = path + "|" + type;
            lock (cache) {
                if (cache.TryGetValue(key, out Object found) && found) return found;
                Object o = LoadUncached(path, type);
                if (o != null) cache[key] = o;
                return o;
            }
        }

        static Object LoadUncached(string path, Type type) {
            string json = FindFile(path, ".json");
            if (json != null && (type == null || type == typeof(GameObject) || type == typeof(Object))) {
                GameObject go = Loader.LoadFile(json, true)[0];
                go.name = Path.GetFileName(path);
                return go;
            }
            string txt = FindFile(path, ".txt");
            if (txt != null && (type == null || type == typeof(TextAsset)))
                return new TextAsset { name = Path.GetFileName(path), content = File.ReadAllText(txt) };
            if (type == null && (json != null || txt != null)) return null;
            // A missing path still gives a blank asset here, unlike Unity, whose Load gives null.
            return Placeholder(path, type);
        }

        // Art and sound are not shipped: a blank asset of the kind the path names stands in for each.
        internal static Object Placeholder(string path, Type type) {
            if (type == null || type == typeof(Object))
                type = path.StartsWith("Sound/") ? typeof(AudioClip)
                    : path.Contains("Material") || path.StartsWith("imgSkins/") ? typeof(Material) : typeof(Texture2D);
            if (type == typeof(Texture)) type = typeof(Texture2D);
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) return null;
            Object o = (Object)Activator.CreateInstance(type);
            o.name = Path.GetFileName(path);
            return o;
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, null); }
        public static Object[] LoadAll(string path, Type type) {
            List<Object> list = new List<Object>();
            foreach (string r in Roots) {
                string dir = Path.Combine(r, path);
                if (!Directory.Exists(dir)) continue;
                foreach (string f in Directory.GetFiles(dir).OrderBy(f => f)) {
                    Object o = Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)).Replace('\\', '/'), type);
                    if (o != null) list.Add(o);
                }
            }
            return list.ToArray();
        }
        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).OfType<T>().ToArray(); }
        public static Object[] FindObjectsOfTypeAll(Type type) {
            List<Object> list = new List<Object>(Object.FindObjectsOfType(type));
            lock (cache) list.AddRange(cache.Values.Where(type.IsInstanceOfType));
            Array typed = Array.CreateInstance(type, list.Count);
            for (int i = 0; i < list.Count; i++) typed.SetValue(list[i], i);
            return (Object[])typed;
        }
        /// <summary>
        /// Nothing is unloaded here: cached assets stay, and the operation is already done.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { done = true }; }
    }

    public class WWW : IDisposable {
        readonly string address;
        public WWW(string url) { address = url; }
        // No network is reached from here: only file: addresses load.
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public string url { get { return address; } }
        public string error { get { return address.StartsWith("file:") && File.Exists(new Uri(address).LocalPath) ? null : "Could not resolve host"; } }
        public string text { get { return error == null ? File.ReadAllText(new Uri(address).LocalPath) : ""; } }
        public byte[] bytes { get { return error == null ? File.ReadAllBytes(new Uri(address).LocalPath) : new byte[0]; } }
        /// <summary>
        /// A blank Texture2D named after the address, not the decoded download that Unity gives.
        /// </summary>
        public Texture2D texture { get { return new Texture2D { name = address }; } }
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }
        public void Dispose() { }
    }
}
