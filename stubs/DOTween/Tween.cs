// Stand-in for DOTween's tween types (DG.Tweening: Tween, Tweener, Sequence, TweenerCore, the callbacks, the option
// structs and enums): a tween jumps to its end value when it is made; it is then complete, so each callback
// (OnStart, OnPlay, OnUpdate, OnStepComplete, OnComplete, OnKill) runs as soon as it is set, and Kill/Complete/
// Pause/Play have nothing left to do. An infinitely looping tween never completes, so its OnComplete never runs.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public enum Ease
    {
        Unset = 0, Linear = 1, InSine = 2, OutSine = 3, InOutSine = 4, InQuad = 5, OutQuad = 6, InOutQuad = 7,
        InCubic = 8, OutCubic = 9, InOutCubic = 10, InQuart = 11, OutQuart = 12, InOutQuart = 13, InQuint = 14,
        OutQuint = 15, InOutQuint = 16, InExpo = 17, OutExpo = 18, InOutExpo = 19, InCirc = 20, OutCirc = 21,
        InOutCirc = 22, InElastic = 23, OutElastic = 24, InOutElastic = 25, InBack = 26, OutBack = 27, InOutBack = 28,
        InBounce = 29, OutBounce = 30, InOutBounce = 31, Flash = 32, InFlash = 33, OutFlash = 34, InOutFlash = 35, INTERNAL_Zero = 36, INTERNAL_Custom = 37
    }

    public enum LoopType { Restart = 0, Yoyo = 1, Incremental = 2 }
    public enum UpdateType { Normal = 0, Late = 1, Fixed = 2, Manual = 3 }
    public enum RotateMode { Fast = 0, FastBeyond360 = 1, WorldAxisAdd = 2, LocalAxisAdd = 3 }
    public enum AxisConstraint { None = 0, X = 2, Y = 4, Z = 8, W = 16 }

    public abstract class Tween
    {
        internal readonly List<TweenCallback> started = new List<TweenCallback>();
        internal bool killed;
        internal bool complete;
        internal bool paused;
        internal int loops = 1;
        internal Action applyStart;

        public object id;
        public object target;
        public float timeScale = 1f;
        public bool isBackwards;
        public bool isRelative;
        public TweenCallback onPlay;
        public TweenCallback onPause;
        public TweenCallback onRewind;
        public TweenCallback onUpdate;
        public TweenCallback onStepComplete;
        public TweenCallback onComplete;
        public TweenCallback onKill;

        internal float duration;
        internal float delay;
        internal Ease ease = Ease.OutQuad;
        internal bool autoKill = true;

        // Runs a callback set on a tween that already reached its end (all of them, here).
        internal void RunNow(TweenCallback callback, bool completion)
        {
            if (callback == null || killed && completion && !complete) return;
            if (completion && loops < 0) return;
            try { callback(); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }

        internal void Finish()
        {
            complete = true;
            killed = autoKill || killed;
        }
    }

    public abstract class Tweener : Tween
    {
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<Tween> children = new List<Tween>();

        internal Sequence() { Finish(); }

        internal Sequence Add(Tween t)
        {
            if (t != null) { children.Add(t); duration += t.duration + t.delay; }
            return this;
        }
    }

    namespace Core
    {
        public delegate T DOGetter<out T>();
        public delegate void DOSetter<in T>(T pNewValue);

        public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
        {
            public T2 startValue;
            public T2 endValue;
            public DOGetter<T1> getter;
            public DOSetter<T1> setter;

            internal TweenerCore() { }
        }
    }

    namespace Plugins.Options
    {
        public interface IPlugOptions { void Reset(); }
        public struct FloatOptions : IPlugOptions { public bool snapping; public void Reset() { snapping = false; } }
        public struct NoOptions : IPlugOptions { public void Reset() { } }
        public struct VectorOptions : IPlugOptions { public AxisConstraint axisConstraint; public bool snapping; public void Reset() { axisConstraint = AxisConstraint.None; snapping = false; } }
        public struct ColorOptions : IPlugOptions { public bool alphaOnly; public void Reset() { alphaOnly = false; } }
        public struct RectOptions : IPlugOptions { public bool snapping; public void Reset() { snapping = false; } }
        public struct StringOptions : IPlugOptions { public bool richTextEnabled; public void Reset() { richTextEnabled = false; } }
    }

    // The settings and callbacks, chainable as DOTween's are.
    public static class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t) where T : Tween { return SetAutoKill(t, true); }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { if (t != null) { t.autoKill = autoKillOnCompletion; if (!autoKillOnCompletion && t.complete) t.killed = false; } return t; }
        public static T SetId<T>(this T t, object objectId) where T : Tween { if (t != null) t.id = objectId; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { if (t != null) t.loops = loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { if (t != null) t.loops = loops; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { return SetEase(t, ease); }
        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween { return SetEase(t, ease); }
        public static T SetEase<T>(this T t, UnityEngine.AnimationCurve animCurve) where T : Tween { return SetEase(t, Ease.INTERNAL_Custom); }
        public static T SetRecyclable<T>(this T t) where T : Tween { return t; }
        public static T SetRecyclable<T>(this T t, bool recyclable) where T : Tween { return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { return t; }
        public static T SetUpdate<T>(this T t, UpdateType updateType) where T : Tween { return t; }
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate) where T : Tween { return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null) t.delay = delay; return t; }
        public static T SetSpeedBased<T>(this T t) where T : Tween { return t; }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased) where T : Tween { return t; }

        /// <summary>
        /// The callback is not stored and runs at once, whereas DOTween keeps it and calls it when
        /// the tween first starts playing.
        /// </summary>
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.RunNow(action, false); return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (t != null) { t.onPlay = action; t.RunNow(action, false); } return t; }
        /// <summary>
        /// Stored but never called here, since Pause and TogglePause only flip a flag; DOTween
        /// calls it when the tween is paused.
        /// </summary>
        public static T OnPause<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onPause = action; return t; }
        public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onRewind = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) { t.onUpdate = action; t.RunNow(action, false); } return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) { t.onStepComplete = action; t.RunNow(action, false); } return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) { t.onComplete = action; t.RunNow(action, true); } return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) { t.onKill = action; if (t.killed) t.RunNow(action, false); } return t; }

        // From: the tween goes from the given end value back to where the target was, so the target ends where it was.
        public static T From<T>(this T t) where T : Tweener { if (t != null && t.applyStart != null) t.applyStart(); return t; }
        public static T From<T>(this T t, bool isRelative) where T : Tweener { return From(t); }

        public static Sequence Append(this Sequence s, Tween t) { return s?.Add(t); }
        /// <summary>
        /// Join adds the tween's duration and delay onto the sequence's total just like Append,
        /// whereas DOTween runs a joined tween alongside the previous one, so there the total grows
        /// only when the joined tween is longer.
        /// </summary>
        public static Sequence Join(this Sequence s, Tween t) { return s?.Add(t); }
        /// <summary>
        /// The position is ignored, so Insert simply appends, unlike DOTween, which places the
        /// tween at atPosition.
        /// </summary>
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { return s?.Add(t); }
    }

    // The controls; a finished tween has nothing left to do.
    public static class TweenExtensions
    {
        public static void Complete(this Tween t) { Complete(t, false); }
        /// <summary>
        /// Does nothing and runs no callbacks even when withCallbacks is true, where DOTween would
        /// jump to the end and fire them; here the callbacks already ran when they were set.
        /// </summary>
        public static void Complete(this Tween t, bool withCallbacks) { }
        public static void Flip(this Tween t) { if (t != null) t.isBackwards = !t.isBackwards; }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed) return;
            t.killed = true;
            t.RunNow(t.onKill, false);
        }

        public static T Pause<T>(this T t) where T : Tween { if (t != null) t.paused = true; return t; }
        public static T Play<T>(this T t) where T : Tween { if (t != null) t.paused = false; return t; }
        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1) { }
        public static void Rewind(this Tween t, bool includeDelay = true) { }
        public static void TogglePause(this Tween t) { if (t != null) t.paused = !t.paused; }

        public static float Delay(this Tween t) { return t != null ? t.delay : 0; }
        /// <summary>
        /// includeLoops is ignored, so a looping tween reports one cycle, where DOTween multiplies
        /// by the loop count.
        /// </summary>
        public static float Duration(this Tween t, bool includeLoops = true) { return t != null ? t.duration : 0; }
        public static float Elapsed(this Tween t, bool includeLoops = true) { return t != null && t.complete ? t.duration : 0; }
        public static bool IsActive(this Tween t) { return t != null && !t.killed; }
        public static bool IsComplete(this Tween t) { return t != null && t.complete; }
        public static bool IsInitialized(this Tween t) { return t != null; }
        public static int Loops(this Tween t) { return t != null ? t.loops : 0; }
    }
}
