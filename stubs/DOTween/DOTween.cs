// Replacement for the DOTween tween library (namespace DG.Tweening), written from this project's
// calls, not from the library's source. Tweens run on the engine stand-in's frames: each one
// interpolates from the value at its start (after its delay) to the end value with the named ease
// over its duration, honours relative ends, loops (restart, yoyo, -1 for endless) and sequences,
// can be killed, and calls OnComplete once at its real end. Shakes move about the start point and
// return to it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, OutCubic, OutQuart, InBack, OutBack, InBounce, OutBounce }

    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool relative, killed, begun;
        internal TweenCallback onComplete;
        float waited, elapsed;
        int lastLoop;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * Math.Max(loops, 1);

        internal abstract void Begin();
        internal abstract void Apply(float k);

        internal void Advance(float dt)
        {
            if (killed) return;
            if (waited < delay)
            {
                waited += dt;
                if (waited < delay - 1e-6f) return;
                dt = waited - delay;
            }
            elapsed += dt;
            Render(elapsed);
            if (elapsed >= FullDuration - 1e-6f) Finish();
        }

        internal void Finish()
        {
            killed = true;
            if (onComplete != null) EngineLoop.Guard(() => onComplete());
        }

        /// <summary>Shows the tween at time t of its whole run (loops included).</summary>
        internal void Render(float t)
        {
            if (!begun) { begun = true; Begin(); }
            if (duration <= 0) { Apply(1); return; }
            if (t >= FullDuration) t = FullDuration;
            int loop = Math.Min((int)(t / duration), loops < 0 ? int.MaxValue : Math.Max(loops, 1) - 1);
            if (loop != lastLoop && loopType == LoopType.Restart) Rewind();
            lastLoop = loop;
            float local = (t - loop * duration) / duration;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) local = 1 - local;
            Apply(Eases.Evaluate(ease, Mathf.Clamp01(local)));
        }

        internal virtual void Rewind() { }
    }

    public class Tweener : Tween
    {
        readonly Func<Tweener, Action<float>> start;
        Action<float> apply;

        internal Tweener(object target, float duration, Func<Tweener, Action<float>> start)
        {
            this.target = target;
            this.duration = duration;
            this.start = start;
        }

        internal bool isRelative => relative;
        internal override void Begin() => apply = start(this);
        internal override void Apply(float k) => apply(k);
    }

    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t)
        {
            TweenManager.Remove(t);
            items.Add((duration + t.delay, t));
            duration += t.delay + t.FullDuration;
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        internal override void Begin() { }

        internal override void Apply(float k)
        {
            float t = k * duration;
            foreach (var (at, tween) in items)
                if (t >= at) tween.Render(Math.Min(t - at, tween.FullDuration));
        }

        internal override void Rewind()
        {
            for (int i = items.Count - 1; i >= 0; i--)
                if (items[i].tween.begun) items[i].tween.Render(0);
        }
    }

    static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        /// <summary>
        /// A fixed seed, renewed on TweenReset, makes every shake repeat exactly from run to run,
        /// unlike DOTween, whose shakes are random.
        /// </summary>
        internal static System.Random shakeRandom = new System.Random(0);

        static TweenManager()
        {
            EngineLoop.TweenUpdate += Update;
            EngineLoop.TweenReset += () => { tweens.Clear(); shakeRandom = new System.Random(0); };
        }

        internal static T Add<T>(T t) where T : Tween
        {
            tweens.Add(t);
            return t;
        }

        internal static void Remove(Tween t) => tweens.Remove(t);

        internal static IEnumerable<Tween> ByTarget(object target) => tweens.Where(t => t.target == target).ToList();

        static void Update()
        {
            foreach (var t in tweens.ToList())
            {
                if (t.target is UnityEngine.Object o && !o) t.killed = true;
                else t.Advance(Time.deltaTime);
            }
            tweens.RemoveAll(t => t.killed);
        }
    }

    static class Eases
    {
        const float c1 = 1.70158f, c3 = c1 + 1;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InSine: return 1 - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1) / 2;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1 - (1 - t) * (1 - t);
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - (float)Math.Pow(-2 * t + 2, 2) / 2;
                case Ease.OutCubic: return 1 - (float)Math.Pow(1 - t, 3);
                case Ease.OutQuart: return 1 - (float)Math.Pow(1 - t, 4);
                case Ease.InBack: return c3 * t * t * t - c1 * t * t;
                case Ease.OutBack: return 1 + c3 * (float)Math.Pow(t - 1, 3) + c1 * (float)Math.Pow(t - 1, 2);
                case Ease.InBounce: return 1 - OutBounce(1 - t);
                case Ease.OutBounce: return OutBounce(t);
                default: return t;
            }
        }

        static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1 / d) return n * t * t;
            if (t < 2 / d) return n * (t -= 1.5f / d) * t + 0.75f;
            if (t < 2.5 / d) return n * (t -= 2.25f / d) * t + 0.9375f;
            return n * (t -= 2.625f / d) * t + 0.984375f;
        }
    }

    public static class DOTween
    {
        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            TweenManager.Add(new Tweener(null, duration, tw =>
            {
                var s = getter();
                return k => setter(Color.LerpUnclamped(s, endValue, k));
            }));

        public static Sequence Sequence() => TweenManager.Add(new Sequence());
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.relative = isRelative; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T Play<T>(this T t) where T : Tween => t;

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        /// <summary>Kills the tween (a null tween is fine); with complete, it first jumps to its end.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed) return;
            if (complete && !float.IsInfinity(t.FullDuration))
            {
                t.Render(t.FullDuration);
                t.Finish();
            }
            t.killed = true;
            TweenManager.Remove(t);
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener Make(object target, float duration, Func<Tweener, Action<float>> start) =>
            TweenManager.Add(new Tweener(target, duration, start));

        static float Lerp(float a, float b, float k) => a + (b - a) * k;

        /// <summary>A tween of one float read and written through get and set.</summary>
        static Tweener Float(object target, float duration, float endValue, Func<float> get, Action<float> set) =>
            Make(target, duration, tw =>
            {
                var s = get();
                var e = tw.isRelative ? s + endValue : endValue;
                return k => set(Lerp(s, e, k));
            });

        /// <summary>A tween of one vector read and written through get and set.</summary>
        static Tweener Vector(object target, float duration, Vector3 endValue, Func<Vector3> get, Action<Vector3> set) =>
            Make(target, duration, tw =>
            {
                var s = get();
                var e = tw.isRelative ? s + endValue : endValue;
                return k => set(Vector3.LerpUnclamped(s, e, k));
            });

        /// <summary>
        /// snapping is ignored here and in the other shortcuts below, unlike DOTween, which rounds
        /// the values to whole numbers when it is true.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(t, duration, endValue, () => t.position, v => t.position = v);

        public static Tweener DOMoveX(this Transform t, float endValue, float duration, bool snapping = false) =>
            Float(t, duration, endValue, () => t.position.x, x => { var p = t.position; p.x = x; t.position = p; });

        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            Float(t, duration, endValue, () => t.position.y, y => { var p = t.position; p.y = y; t.position = p; });

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(t, duration, endValue, () => t.localPosition, v => t.localPosition = v);

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false) =>
            Float(t, duration, endValue, () => t.localPosition.x, x => { var p = t.localPosition; p.x = x; t.localPosition = p; });

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            Float(t, duration, endValue, () => t.localPosition.y, y => { var p = t.localPosition; p.y = y; t.localPosition = p; });

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            Vector(t, duration, endValue, () => t.localScale, v => t.localScale = v);

        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            t.DOScale(Vector3.one * endValue, duration);

        /// <summary>A turn about z, the shorter way round unless relative.</summary>
        static Tweener Angle(Transform t, float duration, float endValue, Func<float> get, Action<float> set) =>
            Make(t, duration, tw =>
            {
                var s = get();
                var e = tw.isRelative ? s + endValue : s + Mathf.DeltaAngle(s, endValue);
                return k => set(Lerp(s, e, k));
            });

        /// <summary>
        /// Only z is tweened and x and y are set to 0, here and in DOLocalRotate, unlike DOTween,
        /// which rotates on all three axes.
        /// </summary>
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration) =>
            Angle(t, duration, endValue.z, () => t.eulerAngles.z, z => t.eulerAngles = new Vector3(0, 0, z));

        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration) =>
            Angle(t, duration, endValue.z, () => t.localEulerAngles.z, z => t.localEulerAngles = new Vector3(0, 0, z));

        /// <summary>
        /// Returns a single Tweener in this stub, while DOTween's DOJump returns a Sequence.
        /// </summary>
        public static Tweener DOJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false) =>
            Make(t, duration, tw =>
            {
                var s = t.position;
                var e = tw.isRelative ? s + endValue : endValue;
                return k => t.position = Vector3.LerpUnclamped(s, e, k) +
                    new Vector3(0, jumpPower * Math.Abs(Mathf.Sin(Mathf.PI * numJumps * k)), 0);
            }).SetEase(Ease.Linear);

        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1, int vibrato = 10,
            float randomness = 90, bool snapping = false, bool fadeOut = true) =>
            t.DOShakePosition(duration, new Vector3(strength, strength, 0), vibrato, randomness, snapping, fadeOut);

        /// <summary>
        /// vibrato and randomness are ignored here: each frame takes a new random offset within
        /// strength on x and y. DOTween instead uses vibrato for how many shakes there are and
        /// randomness for how far their direction may vary.
        /// </summary>
        public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato = 10,
            float randomness = 90, bool snapping = false, bool fadeOut = true) =>
            Make(t, duration, tw =>
            {
                var s = t.localPosition;
                return k =>
                {
                    if (k >= 1) { t.localPosition = s; return; }
                    var r = TweenManager.shakeRandom;
                    float f = fadeOut ? 1 - k : 1;
                    t.localPosition = s + new Vector3(strength.x * f * (float)(r.NextDouble() * 2 - 1),
                        strength.y * f * (float)(r.NextDouble() * 2 - 1), 0);
                };
            }).SetEase(Ease.Linear);

        public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration, bool snapping = false) =>
            Float(t, duration, endValue, () => t.anchoredPosition.x, x => { var p = t.anchoredPosition; p.x = x; t.anchoredPosition = p; });

        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration, bool snapping = false) =>
            Float(t, duration, endValue, () => t.anchoredPosition.y, y => { var p = t.anchoredPosition; p.y = y; t.anchoredPosition = p; });

        public static Tweener DOFade(this Graphic g, float endValue, float duration) =>
            Float(g, duration, endValue, () => g.color.a, a => { var c = g.color; c.a = a; g.color = c; });

        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration) =>
            Float(r, duration, endValue, () => r.color.a, a => { var c = r.color; c.a = a; r.color = c; });

        public static Tweener DOColor(this Graphic g, Color endValue, float duration) =>
            Make(g, duration, tw =>
            {
                var s = g.color;
                return k => g.color = Color.LerpUnclamped(s, endValue, k);
            });

        /// <summary>Kills every tween made through a shortcut on this target.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            var found = TweenManager.ByTarget(target).ToList();
            foreach (var t in found) t.Kill(complete);
            return found.Count;
        }
    }
}
