// Stand-in only (no such class in Unity): the engine's own loop for this stand-in. The host
// registers scene builders, loads scenes and steps frames through it. Each frame, at a fixed
// 1/30 s: Start for new components, Update, coroutines, tweens, 2D trigger physics, audio, then
// end-of-frame destroys and a pending scene load. What a player would see or hear change is
// printed as one line to Out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameTime = 1f / 30f;

        public static TextWriter Out = Console.Out;
        /// <summary>Exceptions the scripts threw; the engine logs them and goes on, as Unity does.</summary>
        public static int ErrorCount;

        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double at)> destroys = new List<(Object, double)>();
        static readonly HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool building;
        static string pendingScene;

        internal static double time;
        internal static int frameCount;
        internal static event Action TweenUpdate;

        public static string SceneName { get; private set; }

        public static void Print(string line) => Out.WriteLine(line);

        public static void RegisterScene(string name, Action build) => builders[name] = build;

        /// <summary>Clears every object, the clock, the saved prefs and the tweens: a fresh start.</summary>
        public static void Reset()
        {
            foreach (var root in roots.ToList()) DestroyNow(root);
            roots.Clear(); behaviours.Clear(); coroutines.Clear(); destroys.Clear(); contacts.Clear();
            time = 0; frameCount = 0; ErrorCount = 0; pendingScene = null; SceneName = null;
            PlayerPrefs.DeleteAll();
            TweenReset?.Invoke();
        }

        internal static event Action TweenReset;

        public static IEnumerable<GameObject> RootObjects => roots.Where(r => !r.destroyed).ToList();
        internal static void AddRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void RemoveRoot(GameObject go) => roots.Remove(go);

        public static void LoadScene(string name) => pendingScene = name;

        static void LoadPendingScene()
        {
            var name = pendingScene;
            pendingScene = null;
            foreach (var root in roots.ToList())
                if (!root.keptAcrossLoads) DestroyNow(root);
            SceneName = name;
            if (!builders.TryGetValue(name, out var build))
            {
                Print($"scene: {name} (not part of this project)");
                return;
            }
            var before = roots.ToList();
            building = true;
            try { build(); }
            finally { building = false; }
            Print($"scene: {name}");
            foreach (var root in roots.Except(before).ToList())
                if (root.activeInHierarchy) Activate(root);
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            frameCount++;
            time += FrameTime;
            foreach (var b in behaviours.ToList())
            {
                if (b.started || !b.isActiveAndEnabled || !(b is MonoBehaviour)) continue;
                b.started = true;
                var result = Send(b, "Start");
                if (result is IEnumerator routine) StartCoroutine((MonoBehaviour)b, routine);
            }
            // Trigger messages (Physics, below) come after Update and coroutines here. In Unity,
            // physics and its trigger callbacks run in the fixed step before Update.
            foreach (var b in behaviours.ToList())
                if (b.started && b.isActiveAndEnabled) Send(b, "Update");
            foreach (var c in coroutines.ToList()) c.Resume();
            coroutines.RemoveAll(c => c.done);
            Guard(() => TweenUpdate?.Invoke());
            Physics();
            AudioSource.Tick();
            foreach (var d in destroys.Where(d => d.at <= time + 1e-6).ToList())
            {
                destroys.Remove(d);
                DestroyNow(d.obj);
            }
            if (pendingScene != null) LoadPendingScene();
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames; i++) Step();
        }

        // ---- life cycle ----

        internal static void Added(Component c)
        {
            if (c is Behaviour b) behaviours.Add(b);
            if (!building && c.gameObject.activeInHierarchy && c is Behaviour nb) Wake(nb);
        }

        static void Wake(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.onEnableCalled && b.gameObject.activeInHierarchy && !b.destroyed)
            {
                b.onEnableCalled = true;
                Send(b, "OnEnable");
            }
        }

        static void Activate(GameObject go)
        {
            foreach (var b in go.GetComponents<Behaviour>())
                if (go.activeInHierarchy) Wake(b);
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeInHierarchy) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (var b in go.GetComponents<Behaviour>())
            {
                if (b.onEnableCalled)
                {
                    b.onEnableCalled = false;
                    Send(b, "OnDisable");
                }
                if (b is MonoBehaviour mb) StopCoroutines(mb);
            }
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (building) return;
            if (nowActive) Activate(go);
            else Deactivate(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.enabled) Wake(b);
            else if (b.onEnableCalled)
            {
                b.onEnableCalled = false;
                Send(b, "OnDisable");
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            destroys.Add((obj, time + t));
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                MarkDestroyed(go);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                else roots.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.onEnableCalled)
                {
                    b.onEnableCalled = false;
                    Send(b, "OnDisable");
                }
                if (c is MonoBehaviour mb) StopCoroutines(mb);
                // OnDestroy is sent even if the component was never awoken. Unity calls OnDestroy
                // only on objects that have been active before.
                Send(c, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                if (c is Behaviour gone) behaviours.Remove(gone);
            }
            else obj.destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (var child in go.transform.children.ToList()) MarkDestroyed(child.gameObject);
            foreach (var c in go.components.ToList())
            {
                // As in DestroyNow, OnDestroy goes to every component here, including ones whose
                // Awake never ran, unlike Unity.
                Send(c, "OnDestroy");
                c.destroyed = true;
                if (c is Behaviour b) behaviours.Remove(b);
                if (c is MonoBehaviour mb) StopCoroutines(mb);
            }
            go.destroyed = true;
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod);
            return methods[(type, name)] = found;
        }

        static object Send(Component c, string name, object arg = null)
        {
            if (!(c is MonoBehaviour)) return null;
            var m = FindMethod(c.GetType(), name);
            if (m == null) return null;
            return Call(c, m, m.GetParameters().Length == 0 ? null : new[] { arg });
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { LogException(e.InnerException); return null; }
        }

        public static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { LogException(e); }
        }

        internal static void LogException(Exception e)
        {
            ErrorCount++;
            Print($"exception: {e.GetType().Name}: {e.Message}{Environment.NewLine}{e.StackTrace}");
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                c.done = true;
                return c;
            }
            coroutines.Add(c);
            c.Resume();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.Where(c => c.owner == (object)owner)) c.done = true;
        }

        // ---- 2D trigger physics ----

        static void Physics()
        {
            // Only CircleCollider2D components take part, and overlap is a centre-distance test
            // against the summed radii. No Rigidbody2D is required here, while Unity sends 2D
            // trigger messages only when at least one of the pair has a Rigidbody2D.
            var live = behaviours.OfType<CircleCollider2D>().Where(c => c.isActiveAndEnabled).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    var a = live[i];
                    var b = live[j];
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject) continue;
                    if (Vector3.Distance(a.Center, b.Center) > a.WorldRadius + b.WorldRadius) continue;
                    now.Add((a, b));
                }
            foreach (var pair in now)
            {
                var message = contacts.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                Trigger(pair, message);
            }
            foreach (var pair in contacts.Where(p => !now.Contains(p)).ToList())
                if (pair.Item1 && pair.Item2) Trigger(pair, "OnTriggerExit2D");
            contacts.Clear();
            contacts.UnionWith(now);
        }

        static void Trigger((Collider2D a, Collider2D b) pair, string message)
        {
            foreach (var mb in pair.a.gameObject.GetComponents<MonoBehaviour>())
                if (pair.b.isActiveAndEnabled) Send(mb, message, pair.b);
            foreach (var mb in pair.b.gameObject.GetComponents<MonoBehaviour>())
                if (pair.a.isActiveAndEnabled) Send(mb, message, pair.a);
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        double resumeAt;
        int resumeFrame;
        Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Resume()
        {
            if (done) return;
            if (!owner || !owner.gameObject.activeInHierarchy) { done = true; return; }
            if (waitFor != null && !waitFor.done) return;
            if (EngineLoop.time + 1e-6 < resumeAt || EngineLoop.frameCount < resumeFrame) return;
            waitFor = null;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { EngineLoop.LogException(e); done = true; return; }
                if (!more) { stack.Pop(); continue; }
                switch (top.Current)
                {
                    case null:
                        resumeFrame = EngineLoop.frameCount + 1;
                        return;
                    case WaitForSeconds w:
                        resumeAt = EngineLoop.time + w.seconds;
                        resumeFrame = EngineLoop.frameCount + 1;
                        return;
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case Coroutine other:
                        waitFor = other;
                        if (!other.done) return;
                        continue;
                    default:
                        resumeFrame = EngineLoop.frameCount + 1;
                        return;
                }
            }
            done = true;
        }
    }
}
