// Stand-in for the rest of the Unity engine that this project calls: Time, Random, Debug,
// PlayerPrefs (in memory), Resources (blank named placeholders), audio, renderers, particles,
// Animator, 2D colliders, the inspector attributes and SceneManager. Not Unity's code: written
// from the project's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime => EngineLoop.FrameTime;
        public static float time => (float)EngineLoop.time;
        public static int frameCount => EngineLoop.frameCount;
    }

    public static class Random
    {
        static System.Random rng = new System.Random(Environment.TickCount);

        public static void InitState(int seed) => rng = new System.Random(seed);

        /// <summary>An int from min up to but not including max (min when max is not above it).</summary>
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);

        /// <summary>
        /// Unlike Unity's float Range, which can return max, this never returns max, because
        /// NextDouble is always below 1.
        /// </summary>
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
    }

    public static class Debug
    {
        public static void Log(object message) => EngineLoop.Print("log: " + message);
        public static void LogWarning(object message) => EngineLoop.Print("warning: " + message);
        public static void LogError(object message) => EngineLoop.Print("error: " + message);
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static bool HasKey(string key) => key != null && values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static void DeleteAll() => values.Clear();
        /// <summary>
        /// Does nothing, unlike Unity, which writes the values to disk; here they stay in memory
        /// for the run only.
        /// </summary>
        public static void Save() { }
    }

    public class Sprite : Object { }
    public class Material : Object { }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public static class Resources
    {
        static readonly Dictionary<(Type, string), Object> loaded = new Dictionary<(Type, string), Object>();

        /// <summary>There is no art or sound here: each path gives a blank placeholder of that name.</summary>
        public static T Load<T>(string path) where T : Object, new()
        {
            if (!loaded.TryGetValue((typeof(T), path), out var o))
                loaded[(typeof(T), path)] = o = new T { name = path };
            return (T)o;
        }
    }

    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> sources = new List<AudioSource>();
        double startAt = -1, endAt;

        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }
        public bool isScheduled => startAt >= 0;

        public void Play() => PlayDelayed(0);

        public void PlayDelayed(float delay)
        {
            sources.Add(this);
            startAt = EngineLoop.time + delay;
            if (delay <= 0) Begin();
        }

        public void Stop()
        {
            bool was = isPlaying;
            isPlaying = false;
            startAt = -1;
            sources.Remove(this);
            if (was) EngineLoop.Print($"sound stopped: {clip?.name}");
        }

        void Begin()
        {
            startAt = -1;
            isPlaying = true;
            endAt = EngineLoop.time + (clip?.length ?? 0);
            EngineLoop.Print(loop ? $"music: {clip?.name} (loop)" : $"sound: {clip?.name}");
        }

        internal static void Tick()
        {
            foreach (var s in sources.ToList())
            {
                if (!s) { sources.Remove(s); continue; }
                if (s.startAt >= 0 && EngineLoop.time + 1e-6 >= s.startAt) s.Begin();
                else if (s.isPlaying && !s.loop && EngineLoop.time + 1e-6 >= s.endAt)
                {
                    s.isPlaying = false;
                    sources.Remove(s);
                }
            }
        }
    }

    public class Renderer : Behaviour { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            EngineLoop.Print($"particle: {name} at {transform.position}");
        }

        public void Stop() => isPlaying = false;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
            EngineLoop.Print($"animator {this.name}: {name} = {value}");
        }

        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;

        /// <summary>
        /// transitionDuration is ignored and no state changes: the call only prints the state name,
        /// where Unity blends into that state over the given time.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration) =>
            EngineLoop.Print($"animator {name}: {stateName}");
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal Vector3 Center => transform.position + (Vector3)offset;

        internal float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class SpaceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HideInInspector : Attribute { }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Clears the current scene's objects (not those kept across loads) at the end of
        /// the frame, and builds the scene that the host registered for that name.</summary>
        public static void LoadScene(string sceneName) => EngineLoop.LoadScene(sceneName);
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    // Level4's LevelPageManager imports this namespace and uses nothing from it.
    internal static class NamespaceMarker { }
}
