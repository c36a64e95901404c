// Stand-in for DOTween's entry points (DG.Tweening.DOTween: To, Punch, Sequence, the global controls) and the
// shortcut extensions callers use (DOMove*, DORotate, DOScale, DOPunchScale, DOComplete, DOKill on transforms;
// DOFade/DOColor/DOFillAmount on UI and materials; DOAnchorPos/DOSizeDelta on RectTransforms): each tween sets the
// end value at once (see Tween.cs).
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum LogBehaviour { Default = 0, Verbose = 1, ErrorsOnly = 2 }

    public class DOTween
    {
        public static bool useSafeMode = true;
        public static float timeScale = 1f;
        public static LogBehaviour logBehaviour;
        public static bool defaultAutoKill = true;
        public static Ease defaultEaseType = Ease.OutQuad;

        // Made at its end: the setter gets the end value now; From() puts the start value back.
        internal static TweenerCore<T, T, TOptions> Make<T, TOptions>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration) where TOptions : struct
        {
            TweenerCore<T, T, TOptions> t = new TweenerCore<T, T, TOptions> { getter = getter, setter = setter, endValue = endValue, duration = duration };
            t.autoKill = defaultAutoKill;
            t.ease = defaultEaseType;
            if (getter != null) t.startValue = getter();
            T start = t.startValue;
            t.applyStart = () => { if (setter != null) setter(start); };
            if (setter != null) setter(endValue);
            t.Finish();
            return t;
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) { return Make<float, FloatOptions>(getter, setter, endValue, duration); }
        public static TweenerCore<double, double, NoOptions> To(DOGetter<double> getter, DOSetter<double> setter, double endValue, float duration) { return Make<double, NoOptions>(getter, setter, endValue, duration); }
        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) { return Make<int, NoOptions>(getter, setter, endValue, duration); }
        public static TweenerCore<uint, uint, NoOptions> To(DOGetter<uint> getter, DOSetter<uint> setter, uint endValue, float duration) { return Make<uint, NoOptions>(getter, setter, endValue, duration); }
        public static TweenerCore<long, long, NoOptions> To(DOGetter<long> getter, DOSetter<long> setter, long endValue, float duration) { return Make<long, NoOptions>(getter, setter, endValue, duration); }
        public static TweenerCore<string, string, StringOptions> To(DOGetter<string> getter, DOSetter<string> setter, string endValue, float duration) { return Make<string, StringOptions>(getter, setter, endValue, duration); }
        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) { return Make<Vector2, VectorOptions>(getter, setter, endValue, duration); }
        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) { return Make<Vector3, VectorOptions>(getter, setter, endValue, duration); }
        public static TweenerCore<Vector4, Vector4, VectorOptions> To(DOGetter<Vector4> getter, DOSetter<Vector4> setter, Vector4 endValue, float duration) { return Make<Vector4, VectorOptions>(getter, setter, endValue, duration); }
        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) { return Make<Color, ColorOptions>(getter, setter, endValue, duration); }
        public static TweenerCore<Rect, Rect, RectOptions> To(DOGetter<Rect> getter, DOSetter<Rect> setter, Rect endValue, float duration) { return Make<Rect, RectOptions>(getter, setter, endValue, duration); }

        public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            Color end = getter != null ? getter() : Color.white;
            end.a = endValue;
            return Make<Color, ColorOptions>(getter, setter, end, duration);
        }

        // A punch or shake ends where it started.
        public static TweenerCore<Vector3, Vector3, VectorOptions> Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 direction, float duration, int vibrato = 10, float elasticity = 1f)
        {
            // The direction, vibrato and elasticity arguments are ignored, so the value never
            // moves at all. DOTween instead oscillates the value along the direction before it
            // settles back at the start.
            return Make<Vector3, VectorOptions>(getter, setter, getter != null ? getter() : Vector3.zero, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, float strength = 3f, int vibrato = 10, float randomness = 90f, bool ignoreZAxis = true, bool fadeOut = true)
        {
            // Strength, vibrato and randomness are ignored, so the value stays put, unlike
            // DOTween, which shakes it randomly around its start.
            return Make<Vector3, VectorOptions>(getter, setter, getter != null ? getter() : Vector3.zero, duration);
        }

        public static Sequence Sequence() { return new Sequence(); }

        /// <summary>
        /// The arguments are dropped, so useSafeMode and logBehaviour keep their current values,
        /// while DOTween's Init applies whichever settings are passed.
        /// </summary>
        public static DOTween Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) { return new DOTween(); }
        public static int Clear(bool destroy = false) { return 0; }
        public static int Validate() { return 0; }

        // Every tween is finished when made, so the global controls find none running.
        public static int Complete(object targetOrId, bool withCallbacks = false) { return 0; }
        public static int Kill(object targetOrId, bool complete = false) { return 0; }
        public static int KillAll(bool complete = false) { return 0; }
        public static int Pause(object targetOrId) { return 0; }
        public static int Play(object targetOrId) { return 0; }
        public static int Restart(object targetOrId, bool includeDelay = true, float changeDelayTo = -1) { return 0; }
        public static int Rewind(object targetOrId, bool includeDelay = true) { return 0; }
        public static int TogglePause(object targetOrId) { return 0; }
    }

    public static class ShortcutExtensions
    {
        private static T On<T>(T t, object target) where T : Tween { t.target = target; return t; }

        // ---- Transform ----
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) { return On(DOTween.To(() => target.position, x => target.position = x, endValue, duration), target); }
        /// <summary>
        /// Snapping is ignored here, as in the other shortcuts. In DOTween it rounds each
        /// intermediate value to whole numbers, which cannot show when the end value is set at
        /// once.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) { return On(DOTween.To(() => target.position, x => target.position = x, new Vector3(endValue, target.position.y, target.position.z), duration), target); }
        /// <summary>
        /// The rotate mode is ignored and the end angles are applied through Quaternion.Euler, so
        /// every mode behaves like Fast, unlike DOTween, where WorldAxisAdd and LocalAxisAdd add
        /// the angles to the current rotation.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) { return On(DOTween.To(() => target.eulerAngles, x => target.rotation = Quaternion.Euler(x), endValue, duration), target); }
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) { return On(DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration), target); }
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) { return DOScale(target, new Vector3(endValue, endValue, endValue), duration); }
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) { return On(DOTween.Punch(() => target.localScale, x => target.localScale = x, punch, duration, vibrato, elasticity), target); }

        // ---- controls by target ----
        public static int DOComplete(this Component target, bool withCallbacks = false) { return DOTween.Complete(target, withCallbacks); }
        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
        public static int DOComplete(this Material target, bool withCallbacks = false) { return DOTween.Complete(target, withCallbacks); }
        public static int DOKill(this Material target, bool complete = false) { return DOTween.Kill(target, complete); }

        // ---- Material, renderers ----
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, float duration) { return On(DOTween.To(() => target.color, x => target.color = x, endValue, duration), target); }
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, string property, float duration) { return On(DOTween.To(() => target.GetColor(property), x => target.SetColor(property, x), endValue, duration), target); }
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Material target, float endValue, float duration) { return On(DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration), target); }
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration) { return On(DOTween.To(() => target.color, x => target.color = x, endValue, duration), target); }
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration) { return On(DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration), target); }

        // ---- UI ----
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration) { return On(DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration), target); }
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration) { return On(DOTween.To(() => target.color, x => target.color = x, endValue, duration), target); }
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration) { return On(DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration), target); }
        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration) { return On(DOTween.To(() => target.fillAmount, x => target.fillAmount = x, endValue, duration), target); }
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) { return On(DOTween.To(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration), target); }
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) { return On(DOTween.To(() => target.sizeDelta, x => target.sizeDelta = x, endValue, duration), target); }
    }

}
