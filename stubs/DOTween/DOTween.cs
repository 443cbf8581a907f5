// Stand-in for DOTween (DG.Tweening): tweens, sequences and the shortcut methods that the game's
// scripts call. Tweens really move their targets over engine time (DOTween.Tick, once a frame)
// with their eases; nothing else of DOTween is here.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// OutQuad is not named by the scripts but is DOTween's default ease for tweens.
    /// </summary>
    public enum Ease { Linear, OutQuad, InCubic, InQuint, OutBack, OutExpo }

    public enum LoopType { Restart, Yoyo }

    public enum PathType { CatmullRom }

    public enum PathMode { TopDown2D }

    public static class DOTween
    {
        private const float BackOvershoot = 1.70158f;

        private static readonly List<Tween> _tweens = new List<Tween>();

        public static Sequence Sequence() => new Sequence();

        /// <summary>
        /// Engine hook, once a frame: advances every live tween that is not inside a sequence.
        /// Tweens made during the tick start at the next one.
        /// </summary>
        internal static void Tick(float deltaTime)
        {
            foreach (var tween in _tweens.ToArray())
            {
                if (!tween.IsActive || tween.Parent != null) continue;
                // A tween whose target was destroyed is killed.
                if (tween.IsTargetDestroyed) tween.Deactivate();
                else tween.Update(deltaTime);
            }

            _tweens.RemoveAll(t => !t.IsActive || t.Parent != null);
        }

        /// <summary>
        /// Engine hook: drops every tween (engine reset).
        /// </summary>
        internal static void Clear()
        {
            foreach (var tween in _tweens.ToArray()) tween.Deactivate();
            _tweens.Clear();
        }

        internal static void Add(Tween tween) => _tweens.Add(tween);

        /// <summary>
        /// Kills the tweens of target that are not inside a sequence, as DOKill does.
        /// </summary>
        internal static int KillTarget(UnityEngine.Object target, bool complete)
        {
            var count = 0;
            foreach (var tween in _tweens.ToArray())
            {
                if (tween.IsActive && tween.Parent == null && tween is Tweener tweener && ReferenceEquals(tweener.Target, target))
                {
                    tween.DoKill(complete);
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// The eased fraction at t (0..1), with DOTween's formulas.
        /// </summary>
        internal static float Evaluate(Ease ease, float t)
        {
            var u = t - 1;
            switch (ease)
            {
                case Ease.OutQuad: return -t * (t - 2);
                case Ease.InCubic: return t * t * t;
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutBack: return u * u * ((BackOvershoot + 1) * u + BackOvershoot) + 1;
                case Ease.OutExpo: return t >= 1 ? 1 : 1 - (float)Math.Pow(2, -10 * t);
                default: return t;
            }
        }

        internal static void Call(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public abstract class Tween
    {
        internal float Duration;
        internal int Loops = 1;
        internal LoopType LoopType = LoopType.Restart;
        internal Ease Ease;
        internal float Delay;
        internal TweenCallback OnCompleteCallback;
        internal Sequence Parent;
        internal bool IsActive = true;
        internal bool IsPlaying = true;
        internal bool IsComplete;
        internal bool StartupDone;

        private float _elapsedDelay;
        private float _elapsed;
        private int _loop;
        private float _position;

        internal Tween(Ease ease)
        {
            Ease = ease;
            DOTween.Add(this);
        }

        internal float FullDuration => Loops == -1 ? float.PositiveInfinity : Duration * Loops;

        /// <summary>
        /// Loops and delay can no longer change once the tween has started or is in a sequence.
        /// </summary>
        internal bool IsLocked => StartupDone || Parent != null;

        internal virtual bool IsTargetDestroyed => false;

        internal abstract void Startup();

        internal abstract void Apply(int fromLoop, float fromPosition, int loop, float position);

        internal void Update(float deltaTime)
        {
            if (!IsPlaying) return;
            if (_elapsedDelay < Delay)
            {
                _elapsedDelay += deltaTime;
                if (_elapsedDelay < Delay) return;
                deltaTime = _elapsedDelay - Delay;
            }

            Goto(_elapsed + deltaTime);
            // Auto-kill.
            if (IsActive && IsComplete) Deactivate();
        }

        /// <summary>
        /// Moves to elapsed seconds after the delay, over all loops; the start values are taken on
        /// the first move. OnComplete runs when the last loop is reached.
        /// </summary>
        internal void Goto(float elapsed)
        {
            if (!StartupDone)
            {
                StartupDone = true;
                Startup();
            }

            elapsed = Math.Max(0f, Math.Min(elapsed, FullDuration));
            var complete = elapsed >= FullDuration;
            var loop = 0;
            var position = 0f;
            if (complete)
            {
                loop = Loops - 1;
                position = Duration;
            }
            else if (Duration > 0)
            {
                loop = (int)(elapsed / Duration);
                position = Math.Min(elapsed - loop * Duration, Duration);
                if (Loops != -1 && loop >= Loops)
                {
                    loop = Loops - 1;
                    position = Duration;
                }
            }

            var fromLoop = _loop;
            var fromPosition = _position;
            _elapsed = elapsed;
            _loop = loop;
            _position = position;
            Apply(fromLoop, fromPosition, loop, position);

            var wasComplete = IsComplete;
            IsComplete = complete;
            if (complete && !wasComplete && IsActive) DOTween.Call(OnCompleteCallback);
        }

        /// <summary>
        /// The time inside one loop as played: Yoyo plays its odd loops backwards.
        /// </summary>
        internal float Played(int loop, float position) =>
            LoopType == LoopType.Yoyo && loop % 2 == 1 ? Duration - position : position;

        internal void DoKill(bool complete)
        {
            if (complete && Loops != -1) Goto(FullDuration);
            Deactivate();
        }

        internal void DoRewind(bool includeDelay)
        {
            IsPlaying = false;
            if (includeDelay) _elapsedDelay = 0;
            if (_elapsed > 0 || !StartupDone) Goto(0);
        }

        internal virtual void Deactivate()
        {
            IsActive = false;
            IsPlaying = false;
        }
    }

    /// <summary>
    /// A tween of one value of a target, made by the shortcut methods: takeStart reads the start
    /// value, apply sets the value at an eased fraction (0 start, 1 end).
    /// </summary>
    public class Tweener : Tween
    {
        internal readonly UnityEngine.Object Target;

        private readonly Action _takeStart;
        private readonly Action<float> _apply;

        internal Tweener(UnityEngine.Object target, float duration, Action takeStart, Action<float> apply)
            : base(Ease.OutQuad)
        {
            Target = target;
            Duration = duration;
            _takeStart = takeStart;
            _apply = apply;
        }

        internal override bool IsTargetDestroyed => Target == null;

        internal override void Startup()
        {
            if (Target != null) _takeStart();
        }

        internal override void Apply(int fromLoop, float fromPosition, int loop, float position)
        {
            if (Target == null) return;
            _apply(Duration > 0 ? DOTween.Evaluate(Ease, Played(loop, position) / Duration) : 1f);
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Item> _items = new List<Item>();
        private float _lastInsertTime;

        private class Item { public Tween Tween; public float Start; public float End; }

        internal Sequence() : base(Ease.Linear) { }

        /// <summary>
        /// Adds t after everything already in the sequence.
        /// </summary>
        public Sequence Append(Tween t) => Insert(t, Duration);

        /// <summary>
        /// Adds t alongside the last tween added (at its start, after its delay).
        /// </summary>
        public Sequence Join(Tween t) => Insert(t, _lastInsertTime);

        private Sequence Insert(Tween tween, float at)
        {
            if (!IsActive || IsLocked || tween == null || !tween.IsActive || tween.Parent != null || tween == this)
            {
                Debug.LogWarning("DOTween: a tween can't be added to a Sequence that has started, nor be added when killed or already nested");
                return this;
            }

            // A nested tween's delay becomes its place in the sequence.
            at += tween.Delay;
            tween.Delay = 0;
            if (tween.Loops == -1) tween.Loops = 1;
            tween.Parent = this;
            _lastInsertTime = at;
            var item = new Item { Tween = tween, Start = at, End = at + tween.FullDuration };
            _items.Add(item);
            Duration = Math.Max(Duration, item.End);
            return this;
        }

        internal override void Startup() { }

        internal override void Apply(int fromLoop, float fromPosition, int loop, float position)
        {
            if (loop < fromLoop || (loop == fromLoop && position < fromPosition))
            {
                Move(TimelineAt(fromLoop, fromPosition), TimelineAt(loop, position));
                return;
            }

            // Going forward: each loop passed is played to its end, then the next one starts
            // (Restart rewinds the nested tweens first; Yoyo turns around where it is).
            for (; fromLoop < loop; fromLoop++)
            {
                if (!Move(TimelineAt(fromLoop, fromPosition), TimelineAt(fromLoop, Duration))
                    || !Move(TimelineAt(fromLoop, Duration), TimelineAt(fromLoop + 1, 0)))
                {
                    return;
                }

                fromPosition = 0;
            }

            Move(TimelineAt(loop, fromPosition), TimelineAt(loop, position));
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            foreach (var item in _items) item.Tween.Deactivate();
        }

        private float TimelineAt(int loop, float position) =>
            Duration > 0 ? Duration * DOTween.Evaluate(Ease, Played(loop, position) / Duration) : 0;

        /// <summary>
        /// Moves the sequence's timeline from one time to another: every nested tween reached goes
        /// to its own time, in order (reverse order going back). A nested tween takes its start
        /// value when first reached. Returns false if the sequence was killed meanwhile.
        /// </summary>
        private bool Move(float from, float to)
        {
            var forward = to >= from;
            for (var n = 0; n < _items.Count; n++)
            {
                var item = _items[forward ? n : _items.Count - 1 - n];
                var reached = forward ? item.Start <= to && item.End >= from : item.Start <= from && item.End >= to;
                if (!item.Tween.IsActive || !reached) continue;
                if (item.Tween.IsTargetDestroyed)
                {
                    // As DOTween does by default: the failed tween is dropped and the sequence goes
                    // on, unless it was the only tween and there is no callback.
                    if (_items.Count(i => i.Tween.IsActive) == 1 && OnCompleteCallback == null)
                    {
                        Deactivate();
                        return false;
                    }

                    item.Tween.Deactivate();
                    continue;
                }

                item.Tween.Goto(to - item.Start);
                if (!IsActive) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Control methods. They do nothing on a null or killed tween, nor on a tween inside a
    /// sequence (the sequence drives it).
    /// </summary>
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.IsActive || t.Parent != null) return;
            t.DoKill(complete);
        }

        /// <summary>
        /// Back to the start values, paused.
        /// </summary>
        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (t == null || !t.IsActive || t.Parent != null) return;
            t.DoRewind(includeDelay);
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t == null || !t.IsActive || t.Parent != null) return t;
            t.IsPlaying = true;
            return t;
        }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// loops -1 is forever. Ignored once the tween has started or is in a sequence.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || !t.IsActive || t.IsLocked) return t;
            t.Loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            t.LoopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t == null || !t.IsActive) return t;
            t.Ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null || !t.IsActive || t.IsLocked) return t;
            t.Delay = delay;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.IsActive) return t;
            t.OnCompleteCallback = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            var start = Vector3.zero;
            return new Tweener(target, duration, () => start = target.position,
                f => target.position = Vector3.LerpUnclamped(start, endValue, f));
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            var start = 0f;
            return new Tweener(target, duration, () => start = target.position.y, f =>
            {
                var position = target.position;
                target.position = new Vector3(position.x, start + (endValue - start) * f, position.z);
            });
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var start = Vector3.zero;
            return new Tweener(target, duration, () => start = target.localScale,
                f => target.localScale = Vector3.LerpUnclamped(start, endValue, f));
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            var start = Vector2.zero;
            return new Tweener(target, duration, () => start = target.anchoredPosition,
                f => target.anchoredPosition = Vector2.LerpUnclamped(start, endValue, f));
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration) =>
            ToColor(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            ToColor(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            ToAlpha(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOFade(this Material target, float endValue, float duration) =>
            ToAlpha(target, () => target.color, c => target.color = c, endValue, duration);

        /// <summary>
        /// Moves from the current position through the waypoints along a Catmull-Rom curve, each
        /// segment sampled at resolution points, at constant speed along the curve. The mode only
        /// sets the orientation, which is not kept (every rotation is identity).
        /// </summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution)
        {
            Vector3[] points = null;
            return new Tweener(target, duration, () => points = SamplePath(target.position, path, resolution),
                f => target.position = PointAlong(points, f));
        }

        /// <summary>
        /// Kills this target's tweens that are not inside a sequence; returns how many.
        /// </summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.KillTarget(target, complete);

        private static Tweener ToColor(UnityEngine.Object target, Func<Color> get, Action<Color> set, Color endValue, float duration)
        {
            var start = Color.white;
            return new Tweener(target, duration, () => start = get(), f => set(Color.LerpUnclamped(start, endValue, f)));
        }

        private static Tweener ToAlpha(UnityEngine.Object target, Func<Color> get, Action<Color> set, float endValue, float duration)
        {
            var start = 0f;
            return new Tweener(target, duration, () => start = get().a, f =>
            {
                var color = get();
                set(new Color(color.r, color.g, color.b, start + (endValue - start) * f));
            });
        }

        private static Vector3[] SamplePath(Vector3 start, Vector3[] waypoints, int resolution)
        {
            var nodes = new List<Vector3> { start };
            nodes.AddRange(waypoints);
            resolution = Math.Max(1, resolution);
            var points = new List<Vector3> { start };
            for (var i = 0; i < nodes.Count - 1; i++)
            {
                // The ends repeat themselves as outer control points.
                var p0 = nodes[Math.Max(i - 1, 0)];
                var p1 = nodes[i];
                var p2 = nodes[i + 1];
                var p3 = nodes[Math.Min(i + 2, nodes.Count - 1)];
                for (var k = 1; k <= resolution; k++)
                {
                    float s = (float)k / resolution;
                    float s2 = s * s;
                    points.Add((p1 * 2f + (p2 - p0) * s + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * s2
                        + (p3 - p0 + (p1 - p2) * 3f) * (s2 * s)) * 0.5f);
                }
            }

            return points.ToArray();
        }

        private static Vector3 PointAlong(Vector3[] points, float fraction)
        {
            var total = 0f;
            for (var i = 1; i < points.Length; i++) total += (points[i] - points[i - 1]).magnitude;
            var left = Mathf.Clamp01(fraction) * total;
            for (var i = 1; i < points.Length; i++)
            {
                var length = (points[i] - points[i - 1]).magnitude;
                if (length > 0 && left <= length) return Vector3.LerpUnclamped(points[i - 1], points[i], left / length);
                left -= length;
            }

            return points[points.Length - 1];
        }
    }
}
