// Stand-in for the Unity 4 engine: physics (colliders, Rigidbody, WheelCollider, Physics queries, trigger and collision messages).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    // A collider's shape is a box in its object's local space (LocalBox), or a sphere (IsSphere: centre and radius of LocalBox).
    public class Collider : Component {
        public bool enabled = true;
        public bool isTrigger;
        public Bounds bounds {
            get {
                if (IsSphere) return new Bounds(transform.TransformPoint(LocalBox().center), Vector3.one * (2f * WorldRadius()));
                Bounds l = LocalBox(), w = new Bounds(transform.TransformPoint(l.min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    w.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? l.max.x : l.min.x, (i & 2) != 0 ? l.max.y : l.min.y, (i & 4) != 0 ? l.max.z : l.min.z)));
                return w;
            }
        }
        public Rigidbody attachedRigidbody { get { return go.GetComponentInParent<Rigidbody>(); } }

        internal virtual Bounds LocalBox() { return new Bounds(Vector3.zero, Vector3.one); }
        internal virtual bool IsSphere { get { return false; } }
        internal float WorldRadius() {
            Vector3 s = transform.lossyScale;
            return LocalBox().extents.x * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }
        internal bool live { get { return enabled && !destroyed && go != null && go.inScene && go.activeInHierarchy; } }

        internal Vector3 ClosestPoint(Vector3 p) {
            if (IsSphere) {
                Vector3 c = transform.TransformPoint(LocalBox().center), d = p - c;
                return d.magnitude > WorldRadius() ? c + d.normalized * WorldRadius() : p;
            }
            Bounds l = LocalBox();
            Vector3 q = transform.InverseTransformPoint(p), a = l.min, b = l.max;
            return transform.TransformPoint(new Vector3(Mathf.Clamp(q.x, a.x, b.x), Mathf.Clamp(q.y, a.y, b.y), Mathf.Clamp(q.z, a.z, b.z)));
        }

        // Sweeps a sphere of radius r (0: a ray) from o along the unit direction d; a shape around the start is not hit.
        internal bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 normal) {
            t = 0f; normal = Vector3.zero;
            Bounds l = LocalBox();
            if (IsSphere) {
                Vector3 c = transform.TransformPoint(l.center), oc = o - c;
                float R = WorldRadius() + r, b = Vector3.Dot(oc, d), q = oc.sqrMagnitude - R * R, disc = b * b - q;
                if (q <= 0f || b > 0f || disc < 0f) return false;
                t = -b - Mathf.Sqrt(disc);
                normal = (o + d * t - c).normalized;
                return true;
            }
            Vector3 s = transform.lossyScale, lo = transform.InverseTransformPoint(o), ld = transform.InverseTransformPoint(o + d) - lo;
            Vector3 mn = l.min, mx = l.max;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity, sign = 0f;
            int axis = -1;
            for (int i = 0; i < 3; i++) {
                float grow = r > 0f && s[i] != 0f ? r / Math.Abs(s[i]) : 0f;
                float a = mn[i] - grow, b = mx[i] + grow;
                if (Math.Abs(ld[i]) < 1e-9f) {
                    if (lo[i] < a || lo[i] > b) return false;
                    continue;
                }
                float t1 = (a - lo[i]) / ld[i], t2 = (b - lo[i]) / ld[i], face = -1f;
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; face = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = face; }
                tmax = Math.Min(tmax, t2);
            }
            if (axis < 0 || tmin > tmax || tmin < 0f) return false;
            Vector3 n = Vector3.zero;
            n[axis] = sign;
            t = tmin;
            normal = transform.TransformDirection(n).normalized;
            return true;
        }
    }

    public class BoxCollider : Collider {
        public Vector3 center = Vector3.zero, size = Vector3.one;
        internal override Bounds LocalBox() { return new Bounds(center, size); }
    }

    public class SphereCollider : Collider {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        internal override Bounds LocalBox() { return new Bounds(center, Vector3.one * (2f * radius)); }
        internal override bool IsSphere { get { return true; } }
    }

    public class CapsuleCollider : Collider {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        /// <summary>
        /// A capsule is treated as the box around it, so its rounded ends are hit by casts and
        /// contacts at their corners, unlike Unity, which uses the capsule's true rounded shape.
        /// </summary>
        internal override Bounds LocalBox() {
            Vector3 size = Vector3.one * (2f * radius);
            size[direction] = Math.Max(height, 2f * radius);
            return new Bounds(center, size);
        }
    }

    // The mesh's bounds stand for its shape; a unit box when there is no mesh.
    public class MeshCollider : Collider {
        internal override Bounds LocalBox() {
            MeshFilter mf = GetComponent<MeshFilter>();
            Mesh m = mf != null ? mf.sharedMesh : null;
            return m != null && m.bounds.size != Vector3.zero ? m.bounds : base.LocalBox();
        }
    }

    public struct WheelFrictionCurve {
        public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness;
    }

    // A wheel is a sphere that carries its body; it is not hit by queries. On the ground its torques drive the body (Rigidbody.Step).
    public class WheelCollider : Collider {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f, motorTorque, brakeTorque, steerAngle;
        /// <summary>
        /// Both friction curves are stored but never read by this stub, unlike Unity, which uses
        /// them to shape the wheel's tyre grip. Rigidbody.Step instead removes all sideways
        /// velocity whenever any wheel touches ground.
        /// </summary>
        public WheelFrictionCurve forwardFriction = new WheelFrictionCurve { extremumSlip = 1f, extremumValue = 20000f, asymptoteSlip = 2f, asymptoteValue = 10000f, stiffness = 1f };
        public WheelFrictionCurve sidewaysFriction = new WheelFrictionCurve { extremumSlip = 1f, extremumValue = 20000f, asymptoteSlip = 2f, asymptoteValue = 10000f, stiffness = 1f };
        internal float m_Rpm;
        public float rpm { get { return m_Rpm; } }
        internal override Bounds LocalBox() { return new Bounds(center, Vector3.one * (2f * radius)); }
        internal override bool IsSphere { get { return true; } }
        internal Vector3 forward { get { return transform.rotation * (Quaternion.Euler(0f, steerAngle, 0f) * Vector3.forward); } }
    }

    public class Rigidbody : Component {
        Vector3 m_Velocity, m_AngularVelocity;
        public float mass = 1f, drag, angularDrag = 0.05f;
        public bool useGravity = true, isKinematic;
        /// <summary>
        /// centerOfMass and solverIterationCount are stored but never read here, unlike Unity,
        /// where they change how forces turn the body and how accurately contacts are solved.
        /// </summary>
        public Vector3 centerOfMass;
        public int solverIterationCount = 6;
        // Forces since the last step: in newtons, acceleration, impulse, velocity change; and the sleep state.
        Vector3 force, accel, impulse, velChange, restPos;
        Quaternion restRot;
        bool sleeping;
        int stillSteps;

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; if (value != Vector3.zero) Wake(); } }
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; if (value != Vector3.zero) Wake(); } }
        public Vector3 position { get { return transform.position; } }

        void Wake() { sleeping = false; stillSteps = 0; }
        void Add(Vector3 f, ForceMode mode) {
            if (mode == ForceMode.Force) force += f;
            else if (mode == ForceMode.Acceleration) accel += f;
            else if (mode == ForceMode.Impulse) impulse += f;
            else velChange += f;
            Wake();
        }
        public void AddRelativeForce(Vector3 f, ForceMode mode = ForceMode.Force) { Add(transform.rotation * f, mode); }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force) {
            Vector3 p = transform.position;
            float dist = Vector3.Distance(p, explosionPosition);
            if (explosionRadius > 0f && dist > explosionRadius) return;
            Vector3 dir = (p - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
            Add(dir * (explosionForce * (explosionRadius > 0f ? 1f - dist / explosionRadius : 1f)), mode);
        }
        public void Sleep() { sleeping = true; stillSteps = SleepSteps; }
        public bool IsSleeping() { return sleeping; }

        // Sweeps the body's bounds (its colliders' union) along direction; triggers and its own colliders are not hit.
        public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity) {
            // Unity sweeps each collider's real shape and reports the surface normal. This stub
            // sweeps the axis-aligned box around all of the body's colliders, and its hit normal
            // is always the reverse of the sweep direction.
            hitInfo = new RaycastHit();
            List<Collider> own = Physics.BodyColliders(this, false);
            if (own.Count == 0) return false;
            Bounds me = Physics.Union(own);
            Vector3 d = direction.normalized;
            bool found = false;
            foreach (Collider c in Physics.Colliders())
                if (!c.isTrigger && c.attachedRigidbody != this) {
                    Bounds b = c.bounds;
                    b.extents += me.extents;
                    if (b.Contains(me.center) || !b.IntersectRay(new Ray(me.center, d), out float t) || t > distance || (found && t >= hitInfo.distance)) continue;
                    Vector3 at = me.center + d * t;
                    hitInfo = new RaycastHit { collider = c, distance = t, point = c.ClosestPoint(at), normal = -d };
                    found = true;
                }
            return found;
        }

        const int SleepSteps = 20;
        // One fixed step: forces, gravity, wheels and drag change the velocity, which moves the transform; the body rests on
        // the top of a solid collider below it.
        internal void Step(float dt, List<WheelCollider> wheels, List<Collider> solids) {
            Transform tr = transform;
            Vector3 p0 = tr.position;
            bool moved = p0 != restPos || tr.rotation != restRot, pushed = force != Vector3.zero || accel != Vector3.zero || impulse != Vector3.zero || velChange != Vector3.zero
                || wheels.Exists(w => w.motorTorque != 0f);
            if (moved || pushed) Wake();
            if (!isKinematic && !sleeping) {
                List<WheelCollider> grip = wheels.FindAll(w => w.radius > 0f && Physics.Grounded(w, this, solids));
                Vector3 a = force / mass + accel + (useGravity ? Physics.gravity : Vector3.zero);
                foreach (WheelCollider w in grip) a += w.forward * (w.motorTorque / w.radius / mass);
                Vector3 v = m_Velocity + a * dt + impulse / mass + velChange;
                if (grip.Count > 0) v -= tr.right * Vector3.Dot(v, tr.right);
                foreach (WheelCollider w in grip) {
                    if (w.brakeTorque <= 0f) continue;
                    Vector3 f = w.forward;
                    float fs = Vector3.Dot(v, f), dv = Math.Min(Math.Abs(fs), w.brakeTorque / w.radius / mass * dt);
                    v -= f * (Math.Sign(fs) * dv);
                }
                v *= Mathf.Clamp01(1f - drag * dt);
                m_AngularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
                float yaw = 0f;
                int steering = 0;
                foreach (WheelCollider w in grip) {
                    if (w.steerAngle == 0f) continue;
                    float lever = Math.Abs(tr.InverseTransformPoint(w.transform.position).z) * 2f;
                    yaw += Vector3.Dot(v, tr.forward) * (float)Math.Tan(w.steerAngle * Mathf.Deg2Rad) / Math.Max(lever, 1f);
                    steering++;
                }
                Quaternion turn = Quaternion.AngleAxis(steering > 0 ? yaw / steering * dt * Mathf.Rad2Deg : 0f, tr.up);
                v = turn * v;
                Quaternion spin = m_AngularVelocity.sqrMagnitude > 0f ? Quaternion.AngleAxis(m_AngularVelocity.magnitude * dt * Mathf.Rad2Deg, m_AngularVelocity) : Quaternion.identity;
                tr.rotation = turn * spin * tr.rotation;
                tr.position = p0 + v * dt;
                // Solid contact here only lifts the body onto the top of solids beneath it. Unlike
                // Unity's physics engine, it passes through solids met from the side or from
                // below, and no contact ever makes it spin.
                List<Collider> own = Physics.BodyColliders(this, true);
                if (own.Count > 0) {
                    Bounds nb = Physics.Union(own);
                    float prevY = nb.center.y - v.y * dt, top = float.NegativeInfinity;
                    foreach (Collider c in solids) {
                        if (own.Contains(c)) continue;
                        Bounds b = c.bounds;
                        if (nb.min.x < b.max.x && nb.max.x > b.min.x && nb.min.z < b.max.z && nb.max.z > b.min.z && prevY >= b.max.y && nb.min.y < b.max.y)
                            top = Math.Max(top, b.max.y);
                    }
                    if (top > float.NegativeInfinity) {
                        tr.position += Vector3.up * (top - nb.min.y);
                        if (v.y < 0f) v.y = 0f;
                    }
                }
                m_Velocity = v;
            }
            force = accel = impulse = velChange = Vector3.zero;
            foreach (WheelCollider w in wheels) {
                float speed = Vector3.Dot(m_Velocity, w.forward);
                // rpm comes straight from the body's speed along the wheel, so a wheel never slips
                // or locks, unlike Unity, where torque and grip turn the wheel on its own.
                w.m_Rpm = Math.Abs(speed) < 1e-3f || w.radius <= 0f ? 0f : speed / (2f * Mathf.PI * w.radius) * 60f;
            }
            bool still = !moved && (tr.position - p0).sqrMagnitude < 1e-8f && m_Velocity.sqrMagnitude < 1e-4f && m_AngularVelocity.sqrMagnitude < 1e-4f;
            stillSteps = still ? stillSteps + 1 : 0;
            if (stillSteps >= SleepSteps) sleeping = true;
            restPos = tr.position;
            restRot = tr.rotation;
        }
    }

    public struct RaycastHit {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform {
            get {
                if (collider == null) return null;
                Rigidbody r = collider.attachedRigidbody;
                return r != null ? r.transform : collider.transform;
            }
        }
    }

    public struct ContactPoint {
        public Vector3 point, normal;
    }

    public class Collision {
        public Collider collider;
        public ContactPoint[] contacts;
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
    }

    public static class Physics {
        const int DefaultRaycastLayers = ~(1 << 2);
        static readonly Vector3 defaultGravity = new Vector3(0f, -9.81f, 0f);
        public static Vector3 gravity = defaultGravity;
        // Pairs of colliders touching at the last step (ordered by instance id), true for a trigger pair.
        static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() {
            Engine.FixedStep += Step;
            Engine.SceneCleared += () => { touching.Clear(); gravity = defaultGravity; };
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
            return Cast(ray.origin, ray.direction, 0f, distance, layerMask, out hitInfo);
        }
        public static bool Raycast(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
            return Cast(ray.origin, ray.direction, 0f, distance, layerMask, out RaycastHit hit);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
            return Cast(origin, direction, 0f, distance, layerMask, out hitInfo);
        }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) {
            return Cast(start, end - start, 0f, (end - start).magnitude, layerMask, out RaycastHit hit);
        }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers) {
            return Cast(start, end - start, 0f, (end - start).magnitude, layerMask, out hitInfo);
        }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
            return Cast(origin, direction, radius, distance, layerMask, out hitInfo);
        }

        // The nearest collider of the mask's layers along the way (triggers too, as Unity 4 does).
        static bool Cast(Vector3 o, Vector3 dir, float r, float maxDistance, int mask, out RaycastHit hit) {
            hit = new RaycastHit();
            Vector3 d = dir.normalized;
            if (d == Vector3.zero) return false;
            bool found = false;
            foreach (Collider c in Colliders()) {
                if ((mask & (1 << c.gameObject.layer)) == 0 || !c.Cast(o, d, r, out float t, out Vector3 n)) continue;
                if (t > maxDistance || (found && t >= hit.distance)) continue;
                Vector3 at = o + d * t;
                hit = new RaycastHit { collider = c, distance = t, normal = n, point = r > 0f ? c.ClosestPoint(at) : at };
                found = true;
            }
            return found;
        }

        // Every enabled collider of an active scene object, wheels aside.
        internal static List<Collider> Colliders() {
            List<Collider> list = new List<Collider>();
            foreach (GameObject go in Engine.SceneObjects())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is Collider col && col.enabled && !(col is WheelCollider)) list.Add(col);
            return list;
        }

        // The enabled solid colliders carried by a body (wheels too when asked).
        internal static List<Collider> BodyColliders(Rigidbody body, bool withWheels) {
            List<Collider> list = new List<Collider>();
            foreach (Collider c in body.GetComponentsInChildren<Collider>())
                if (c.enabled && !c.isTrigger && (withWheels || !(c is WheelCollider)) && c.attachedRigidbody == body) list.Add(c);
            return list;
        }

        // A wheel grips when a solid collider of something else is under it, within its radius and a suspension's reach.
        internal static bool Grounded(WheelCollider w, Rigidbody body, List<Collider> solids) {
            Vector3 c = w.transform.TransformPoint(w.center), down = -w.transform.up;
            float reach = w.WorldRadius() + 0.3f;
            foreach (Collider s in solids)
                if (s.attachedRigidbody != body && s.Cast(c, down, 0f, out float t, out Vector3 n) && t <= reach) return true;
            return false;
        }

        internal static Bounds Union(List<Collider> list) {
            Bounds b = list[0].bounds;
            for (int i = 1; i < list.Count; i++) b.Encapsulate(list[i].bounds);
            return b;
        }

        static void Step() {
            float dt = Time.fixedDeltaTime;
            List<Collider> all = Colliders(), solids = all.FindAll(c => !c.isTrigger);
            foreach (GameObject go in Engine.SceneObjects()) {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is Rigidbody body && !body.destroyed) {
                        List<WheelCollider> wheels = new List<WheelCollider>();
                        foreach (WheelCollider w in body.GetComponentsInChildren<WheelCollider>())
                            if (w.enabled && w.attachedRigidbody == body) wheels.Add(w);
                        body.Step(dt, wheels, solids);
                    }
            }
            Contacts(all);
        }

        // Sends OnTrigger*/OnCollision* Enter, Stay and Exit for the pairs that start, go on and stop touching.
        static void Contacts(List<Collider> all) {
            Rigidbody[] bodies = all.ConvertAll(c => c.attachedRigidbody).ToArray();
            Bounds[] boxes = all.ConvertAll(c => c.bounds).ToArray();
            Dictionary<(Collider, Collider), bool> now = new Dictionary<(Collider, Collider), bool>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++) {
                    Collider a = all[i], b = all[j];
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if (ra == rb) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (ra == null && rb == null || !trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
                    if (!Touch(a, boxes[i], b, boxes[j])) continue;
                    now[a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a)] = trigger;
                }
            Dictionary<(Collider, Collider), bool> before = touching;
            touching = now;
            foreach (KeyValuePair<(Collider, Collider), bool> p in now)
                Send(p.Key.Item1, p.Key.Item2, p.Value, before.ContainsKey(p.Key) ? "Stay" : "Enter");
            foreach (KeyValuePair<(Collider, Collider), bool> p in before)
                if (!now.ContainsKey(p.Key) && p.Key.Item1.live && p.Key.Item2.live) Send(p.Key.Item1, p.Key.Item2, p.Value, "Exit");
        }

        const float Skin = 1e-3f;
        static bool Touch(Collider a, Bounds ba, Collider b, Bounds bb) {
            if (a.IsSphere) return (b.ClosestPoint(ba.center) - ba.center).magnitude <= ba.extents.x + Skin;
            if (b.IsSphere) return (a.ClosestPoint(bb.center) - bb.center).magnitude <= bb.extents.x + Skin;
            ba.extents += Vector3.one * Skin;
            return ba.Intersects(bb);
        }

        static void Send(Collider a, Collider b, bool trigger, string phase) {
            if (trigger) {
                Deliver(a, "OnTrigger" + phase, b);
                Deliver(b, "OnTrigger" + phase, a);
            } else {
                Deliver(a, "OnCollision" + phase, Hit(a, b));
                Deliver(b, "OnCollision" + phase, Hit(b, a));
            }
        }

        // What self's scripts get about touching other: the middle of the bounds' overlap, the normal pointing at self.
        static Collision Hit(Collider self, Collider other) {
            Bounds s = self.bounds, o = other.bounds;
            Vector3 lo = Vector3.zero, hi = Vector3.zero, n = Vector3.zero;
            float least = float.PositiveInfinity;
            for (int i = 0; i < 3; i++) {
                lo[i] = Math.Max(s.min[i], o.min[i]);
                hi[i] = Math.Min(s.max[i], o.max[i]);
                if (hi[i] - lo[i] < least) { least = hi[i] - lo[i]; n = Vector3.zero; n[i] = s.center[i] >= o.center[i] ? 1f : -1f; }
            }
            // There is only one contact point, at the middle of the two bounding boxes' overlap,
            // with an axis-aligned normal. Unity instead reports contacts on the colliders' actual
            // touching surfaces.
            return new Collision { collider = other, contacts = new[] { new ContactPoint { point = (lo + hi) * 0.5f, normal = n } } };
        }

        // To the scripts of the collider's object and of its body's object when that is another one.
        static void Deliver(Collider c, string message, object arg) {
            if (c.destroyed || c.gameObject == null) return;
            GameObject go = c.gameObject;
            Rigidbody body = c.attachedRigidbody;
            Call(go, message, arg);
            if (body != null && body.gameObject != go) Call(body.gameObject, message, arg);
        }

        static void Call(GameObject go, string message, object arg) {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Engine.Call(mb, message, arg);
        }
    }
}
