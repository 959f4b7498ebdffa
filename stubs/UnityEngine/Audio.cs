// Stand-in for the Unity 4 engine: AudioSource and AudioListener (nothing is heard; the playing state follows the clock).
using System;

namespace UnityEngine {
    public class AudioSource : Behaviour {
        public AudioClip clip;
        public bool loop, mute, playOnAwake = true;
        public float volume = 1f, minDistance = 1f, maxDistance = 500f;
        float pitchValue = 1f;
        // Position in the clip at clock time 'at'; the clock is unscaled game time, as sound ignores timeScale.
        [NonSerialized] bool playing, paused, seen;
        [NonSerialized] float pos, at, oneShotEnd, startAt;

        static float Now { get { return Time.unscaledTime; } }
        float Length { get { return clip != null ? clip.length : 0f; } }
        float Position { get { return paused || Now < startAt ? pos : pos + (Now - Math.Max(at, startAt)) * Math.Abs(pitchValue); } }
        bool Active { get { return enabled && go != null && go.activeInHierarchy; } }

        public float pitch {
            get { return pitchValue; }
            set { pos = Position; at = Now; pitchValue = value; }
        }
        public bool isPlaying {
            get { return (playing && !paused && Length > 0f && (loop || Position < Length)) || Now < oneShotEnd; }
        }
        public float time {
            get { return Length <= 0f ? 0f : loop ? Position % Length : Math.Min(Position, Length); }
            set { pos = value; at = Now; }
        }

        public void Play() { Play(0UL); }
        // delay is in samples at 44.1 kHz.
        public void Play(ulong delay) {
            seen = true;
            if (!Active) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (!paused) pos = 0f;
            at = Now;
            startAt = Now + delay / 44100f;
            playing = clip != null;
            paused = false;
        }
        public void Stop() { seen = true; playing = paused = false; pos = 0f; oneShotEnd = 0f; }
        public void Pause() { seen = true; if (!playing || paused) return; pos = Position; paused = true; }
        /// <summary>
        /// volumeScale is ignored; only isPlaying is kept true until the shot would end, its length
        /// divided by pitch (a 2 s clip at pitch 2 ends after 1 s).
        /// </summary>
        public void PlayOneShot(AudioClip shot, float volumeScale = 1f) {
            if (shot == null || !Active) return;
            oneShotEnd = Math.Max(oneShotEnd, Now + shot.length / Math.Max(Math.Abs(pitchValue), 1e-3f));
        }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) {
            if (clip == null) return;
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource s = go.AddComponent<AudioSource>();
            s.clip = clip;
            s.volume = volume;
            s.Play();
            Object.Destroy(go, clip.length);
        }

        // playOnAwake: a source starts when it is first seen active; a deactivated source stops.
        internal static void CheckActivation() {
            foreach (GameObject g in Engine.SceneObjects())
                foreach (Component c in g.components.ToArray()) {
                    if (!(c is AudioSource s)) continue;
                    bool active = s.Active;
                    if (active && !s.seen) { s.seen = true; if (s.playOnAwake) s.Play(); }
                    else if (!active && s.seen) { s.Stop(); s.seen = false; }
                }
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() { Engine.BeforeFrame += CheckActivation; }
    }

    public class AudioListener : Behaviour { }
}
