// Stand-in for the Unity 4 engine: legacy Animation, Mecanim Animator, their clips, states and animation events (time is kept, nothing moves).
// Clips and states are declared in prefab data: Animation { "clip": CLIP, "clips": [CLIP...] }, CLIP = { "name", "length", "wrapMode",
// "events": [ { "time", "functionName", "stringParameter"... } ] }; Animator { "states": [ { "name", "tag", "length", "loop", "events" } ],
// "defaultState", "transitions": [ { "from" (none or "Any": any state), "to", and conditions that must all hold: "trigger",
// "bool" + "value", "int" + "equals", "float" + "greater"/"less", "exitTime" (normalized) } ] }.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }

    [Serializable]
    public class AnimationEvent {
        public float time, floatParameter;
        public int intParameter;
        public string functionName = "", stringParameter = "";
        public Object objectReferenceParameter;
    }

    [Serializable]
    public class AnimationClip {
        public string name = "";
        public float length = 1f, frameRate = 60f;
        public WrapMode wrapMode;
        public AnimationEvent[] events = new AnimationEvent[0];
        public void AddEvent(AnimationEvent e) {
            List<AnimationEvent> list = new List<AnimationEvent>(events) { e };
            list.Sort((a, b) => a.time.CompareTo(b.time));
            events = list.ToArray();
        }
    }

    public class AnimationState {
        public string name;
        public AnimationClip clip;
        public float time, speed = 1f, weight;
        public bool enabled;
        public WrapMode wrapMode;
        public int layer;
        public AnimationBlendMode blendMode;
        public float length { get { return clip.length; } }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
    }

    public class Animation : Behaviour, IEnumerable {
        public AnimationClip clip;
        public AnimationClip[] clips = new AnimationClip[0];
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        [NonSerialized] List<AnimationState> states;
        [NonSerialized] bool seen;

        List<AnimationState> States() {
            if (states != null) return states;
            states = new List<AnimationState>();
            if (clip != null) AddClip(clip, clip.name);
            foreach (AnimationClip c in clips) if (c != null && Find(c.name) == null) AddClip(c, c.name);
            return states;
        }
        AnimationState Find(string name) { return States().Find(s => s.name == name); }

        public AnimationState this[string name] { get { return Find(name); } }
        public IEnumerator GetEnumerator() { return States().ToArray().GetEnumerator(); }
        public int GetClipCount() { return States().Count; }
        public AnimationClip GetClip(string name) { return Find(name)?.clip; }
        public void AddClip(AnimationClip c, string newName) {
            States().RemoveAll(s => s.name == newName);
            states.Add(new AnimationState { name = newName, clip = c, wrapMode = c.wrapMode != WrapMode.Default ? c.wrapMode : wrapMode });
        }

        public bool isPlaying { get { return States().Exists(s => s.enabled); } }
        public bool IsPlaying(string name) { AnimationState s = Find(name); return s != null && s.enabled; }

        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(PlayMode mode) { return clip != null && Play(clip.name, mode); }
        // Plays from the state's current time (a finished clip was rewound), stopping the others of its layer.
        public bool Play(string name, PlayMode mode = PlayMode.StopSameLayer) {
            seen = true;
            AnimationState st = Find(name);
            if (st == null) { Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!"); return false; }
            foreach (AnimationState s in states)
                if (s != st && (mode == PlayMode.StopAll || s.layer == st.layer)) Stop(s);
            st.enabled = true;
            st.weight = 1f;
            return true;
        }
        /// <summary>
        /// fadeLength is ignored here: the state switches at once with full weight and the others
        /// stop, where Unity fades the weights over fadeLength.
        /// </summary>
        public void CrossFade(string name, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(name, mode); }
        /// <summary>
        /// fadeLength is ignored and the weight jumps to targetWeight at once, unlike Unity, which
        /// blends toward it over fadeLength.
        /// </summary>
        public void Blend(string name, float targetWeight = 1f, float fadeLength = 0.3f) {
            seen = true;
            AnimationState st = Find(name);
            if (st == null) return;
            st.enabled = true;
            st.weight = targetWeight;
        }
        static void Stop(AnimationState s) { s.enabled = false; s.weight = 0f; s.time = 0f; }
        public void Stop() { seen = true; States().ForEach(Stop); }
        public void Stop(string name) { AnimationState s = Find(name); if (s != null) Stop(s); }
        public void Rewind() { States().ForEach(s => s.time = 0f); }
        public void Rewind(string name) { AnimationState s = Find(name); if (s != null) s.time = 0f; }
        /// <summary>
        /// Empty in this stub; Unity's Sample applies the current animation state to the object.
        /// </summary>
        public void Sample() { }

        internal void Tick(float dt) {
            foreach (AnimationState s in States().ToArray()) {
                if (!s.enabled) continue;
                float prev = s.time, len = s.length;
                s.time += dt * s.speed;
                // PingPong counts as Loop here: time keeps growing and events fire once per cycle,
                // whereas Unity plays a PingPong clip backwards on every other pass.
                bool loop = s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong;
                if (!loop && s.wrapMode != WrapMode.ClampForever && (s.speed > 0f ? s.time >= len : s.speed < 0f && s.time <= 0f)) {
                    AnimEvents.Fire(go, s.clip.events, prev, s.speed > 0f ? len : 0f, len, false, true);
                    Stop(s);
                } else AnimEvents.Fire(go, s.clip.events, prev, s.time, len, loop, false);
            }
        }

        internal void CheckActivation() {
            bool active = enabled && go.activeInHierarchy;
            if (active && !seen) { seen = true; if (playAutomatically) Play(); }
            else if (!active) seen = false;
        }
    }

    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo {
        internal string name, tag;
        internal float time, stateLength;
        internal bool looping;
        public int nameHash { get { return Animator.StringToHash("Base Layer." + name); } }
        public int tagHash { get { return Animator.StringToHash(tag ?? ""); } }
        public float normalizedTime { get { return stateLength > 0f ? time / stateLength : 0f; } }
        public float length { get { return stateLength; } }
        public bool loop { get { return looping; } }
        public bool IsName(string n) { return name != null && (n == name || n == "Base Layer." + name); }
        public bool IsTag(string t) { return tag != null && t == tag; }
    }

    public class Animator : Behaviour {
        [Serializable]
        public class State {
            public string name = "", tag = "";
            public float length = 1f;
            public bool loop;
            public AnimationEvent[] events = new AnimationEvent[0];
        }
        [Serializable]
        public class Transition {
            public string from, to, trigger, @bool, @int, @float;
            public bool value = true;
            public int equals;
            public float greater = float.NaN, less = float.NaN, exitTime = float.NaN;
        }
        public State[] states = new State[0];
        public Transition[] transitions = new Transition[0];
        public string defaultState;
        public RuntimeAnimatorController runtimeAnimatorController;
        public bool applyRootMotion;
        public float speed = 1f;
        readonly Dictionary<int, float> values = new Dictionary<int, float>();
        [NonSerialized] State current;
        [NonSerialized] float stateTime;
        [NonSerialized] bool seen;

        // CRC-32 of the name.
        public static int StringToHash(string name) {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name)) {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        /// <summary>
        /// Any parameter name is accepted, and an unset one reads 0, where Unity warns that the
        /// parameter does not exist.
        /// </summary>
        float Get(int id) { return values.TryGetValue(id, out float v) ? v : 0f; }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { values[id] = value ? 1f : 0f; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return Get(id) != 0f; }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { values[id] = value; }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(StringToHash(name), value, dampTime, deltaTime); }
        public void SetFloat(int id, float value, float dampTime, float deltaTime) {
            float cur = Get(id);
            values[id] = dampTime > 0f ? cur + (value - cur) * Mathf.Clamp01(deltaTime / dampTime) : value;
        }
        public float GetFloat(string name) { return Get(StringToHash(name)); }
        public float GetFloat(int id) { return Get(id); }
        /// <summary>
        /// Integers are stored as floats, so values beyond 2^24 come back rounded (16777217 reads
        /// 16777216); Unity keeps them exact.
        /// </summary>
        public void SetInteger(string name, int value) { values[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { values[id] = value; }
        public int GetInteger(string name) { return (int)Get(StringToHash(name)); }
        public int GetInteger(int id) { return (int)Get(id); }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { values[id] = 1f; }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { values.Remove(id); }
        /// <summary>
        /// Does nothing here; Unity uses it to set the IK look-at target.
        /// </summary>
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        /// <summary>
        /// Always 1 in this stub, whatever the controller holds, unlike Unity, which reports the
        /// controller's layer count.
        /// </summary>
        public int layerCount { get { return 1; } }

        State FindState(int hash) {
            foreach (State s in states)
                if (StringToHash(s.name) == hash || StringToHash("Base Layer." + s.name) == hash) return s;
            return null;
        }
        State Current() {
            if (current == null && states.Length > 0) current = FindState(StringToHash(defaultState ?? states[0].name)) ?? states[0];
            return current;
        }

        /// <summary>
        /// layerIndex is ignored, so every index reads the one base state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
            State s = Current();
            return s == null ? new AnimatorStateInfo() : new AnimatorStateInfo { name = s.name, tag = s.tag, time = stateTime, stateLength = s.length, looping = s.loop };
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) {
            State s = FindState(stateNameHash);
            if (s == null) { Debug.LogWarning("Animator.GotoState: State could not be found"); return; }
            current = s;
            // The layer argument is ignored, and the default normalizedTime restarts the state at
            // 0. Unity instead continues a state that is already playing from its current time.
            stateTime = float.IsInfinity(normalizedTime) ? 0f : normalizedTime * s.length;
        }
        /// <summary>
        /// transitionDuration is ignored and the switch is immediate, unlike Unity, which blends
        /// the two states over that time.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(stateName, layer, normalizedTime); }
        public void CrossFade(int stateNameHash, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(stateNameHash, layer, normalizedTime); }

        bool Holds(Transition t) {
            if (t.from != null && t.from != "Any" ? t.from != current.name : t.to == current.name) return false;
            if (t.trigger != null && !GetBool(t.trigger)) return false;
            if (t.@bool != null && GetBool(t.@bool) != t.value) return false;
            if (t.@int != null && GetInteger(t.@int) != t.equals) return false;
            if (t.@float != null && (GetFloat(t.@float) <= t.greater || GetFloat(t.@float) >= t.less)) return false;
            return float.IsNaN(t.exitTime) || (current.length > 0f ? stateTime / current.length : 1f) >= t.exitTime;
        }

        // One update: the current state's time runs (its events fire), then the first transition whose conditions hold is taken.
        internal void Tick(float dt) {
            if (Current() == null) return;
            float prev = stateTime;
            stateTime += dt * speed;
            AnimEvents.Fire(go, current.events, prev, stateTime, current.length, current.loop, false);
            foreach (Transition t in transitions)
                if (Holds(t)) {
                    if (t.trigger != null) ResetTrigger(t.trigger);
                    Play(t.to);
                    break;
                }
        }

        // A deactivated Animator starts again from its default state with its parameters cleared.
        internal void CheckActivation() {
            if (go.activeInHierarchy) { seen = true; return; }
            if (!seen) return;
            seen = false;
            current = null;
            stateTime = 0f;
            values.Clear();
        }
    }

    static class AnimEvents {
        // Fires the events whose time lies in [from, to) (or (to, from] backwards), in every cycle of a looping clip;
        // endInclusive also takes an event at the very end.
        internal static void Fire(GameObject go, AnimationEvent[] events, float from, float to, float length, bool loop, bool endInclusive) {
            if (events == null || events.Length == 0 || from == to) return;
            float lo = Math.Min(from, to), hi = Math.Max(from, to);
            if (!loop || length <= 0f) {
                foreach (AnimationEvent e in events)
                    if (e.time >= lo && (e.time < hi || (endInclusive && e.time == hi))) Send(go, e);
                return;
            }
            int first = (int)Math.Floor(lo / length), last = Math.Min((int)Math.Floor(hi / length), first + 10000);
            for (int k = first; k <= last; k++)
                foreach (AnimationEvent e in events) {
                    float t = e.time + k * length;
                    if (t >= lo && t < hi) Send(go, e);
                }
        }

        // Calls the event's function on every script of the object, with the parameter its one argument asks for.
        static void Send(GameObject go, AnimationEvent e) {
            bool received = false;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour && !c.destroyed && Engine.Call(c, e.functionName, Argument(c.GetType(), e))) received = true;
            if (!received) Debug.LogError("'" + go.name + "' AnimationEvent '" + e.functionName + "' has no receiver! Are you missing a component?");
        }

        static object Argument(Type type, AnimationEvent e) {
            for (Type t = type; t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (m.Name != e.functionName) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != 1) return null;
                    Type p = ps[0].ParameterType;
                    return p == typeof(string) ? e.stringParameter : p == typeof(float) ? e.floatParameter : p == typeof(int) ? e.intParameter
                        : p == typeof(AnimationEvent) ? e : (object)e.objectReferenceParameter;
                }
            return null;
        }

        static void Update() {
            float dt = Time.deltaTime;
            foreach (GameObject g in Engine.SceneObjects())
                foreach (Component c in g.components.ToArray()) {
                    if (c.destroyed) continue;
                    if (c is Animation a) {
                        a.CheckActivation();
                        if (a.enabled && g.activeInHierarchy) a.Tick(dt);
                    } else if (c is Animator m) {
                        m.CheckActivation();
                        if (m.enabled && g.activeInHierarchy) m.Tick(dt);
                    }
                }
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() { Engine.AfterUpdate += Update; }
    }
}
