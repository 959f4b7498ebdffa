// Stand-in for the Unity 4 engine: renderers, meshes, lines, projectors, particles, lights and text meshes (nothing is drawn; values are kept).
namespace UnityEngine {
    public class Renderer : Component {
        public bool enabled = true;
        Material[] mats = new Material[1];
        [System.NonSerialized] bool instanced;

        /// <summary>
        /// isVisible here is true whenever the renderer is enabled and its GameObject is active in
        /// the hierarchy, unlike Unity, where it is true only while some camera actually renders
        /// it.
        /// </summary>
        public Material sharedMaterial { get { return mats.Length > 0 ? mats[0] : null; } set { SetShared(0, value); } }
        public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = (Material[])value.Clone(); instanced = false; } }
        // The first read makes this renderer's own copy of its materials, as Unity does.
        public Material material {
            get { Instance(); return mats.Length > 0 ? mats[0] : null; }
            set { SetShared(0, value); instanced = true; }
        }
        public Material[] materials { get { Instance(); return (Material[])mats.Clone(); } set { mats = (Material[])value.Clone(); instanced = true; } }
        public bool isVisible { get { return enabled && go != null && go.activeInHierarchy; } }

        void SetShared(int i, Material m) {
            if (mats.Length == 0) mats = new Material[1];
            mats[i] = m;
        }
        void Instance() {
            if (instanced) return;
            instanced = true;
            if (mats.Length == 0) mats = new Material[1];
            for (int i = 0; i < mats.Length; i++) {
                Material m = new Material(mats[i]);
                m.name = (mats[i] != null ? mats[i].name : "Default-Diffuse") + " (Instance)";
                mats[i] = m;
            }
        }

        // World box of the mesh (a unit cube without one) under this transform.
        public Bounds bounds {
            get {
                MeshFilter mf = GetComponent<MeshFilter>();
                Mesh mesh = mf != null ? mf.sharedMesh : null;
                Bounds local = mesh != null && mesh.bounds.size != Vector3.zero ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
                Transform t = transform;
                Bounds b = new Bounds(t.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(local.center + Vector3.Scale(local.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class MeshFilter : Component {
        public Mesh sharedMesh;
        public Mesh mesh {
            // Reading mesh here returns the shared mesh itself and only makes an empty one when
            // none is set, unlike Unity, which gives this filter its own copy of the shared mesh.
            get { if (sharedMesh == null) sharedMesh = new Mesh { name = go.name }; return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public class LineRenderer : Renderer {
        public bool useWorldSpace = true;
        internal Vector3[] positions = new Vector3[2];
        internal float startWidth = 1f, endWidth = 1f;
        internal Color startColor = Color.white, endColor = Color.white;
        public void SetVertexCount(int count) { System.Array.Resize(ref positions, count); }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    /// <summary>
    /// Projector has no members in this stub, unlike Unity, where it carries a material, a field of
    /// view and clip planes.
    /// </summary>
    public class Projector : Behaviour { }

    public class ParticleSystem : Component {
        public float emissionRate = 10f, startLifetime = 5f;
        public Color startColor = Color.white;
    }

    public class ParticleEmitter : Component {
        public float minEnergy = 3f, maxEnergy = 3f;
    }

    public class Light : Behaviour {
        public float intensity = 1f, range = 10f;
        public Color color = Color.white;
    }

    public class TextMesh : Component {
        public string text = "";
        public Color color = Color.white;
        public float characterSize = 1f;
        public int fontSize;
        public Font font;
        public TextAnchor anchor;
        public TextAlignment alignment;
    }
}
