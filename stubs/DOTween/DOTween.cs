// Stand-in for DOTween: tweens that the frame loop advances (on unscaled time with SetUpdate(true)),
// eases, OnComplete, and Kill, which does not complete unless asked to.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, OutBack = 27 }
    public enum UpdateType { Normal, Late, Fixed, Manual }

    public abstract class Tween
    {
        internal Ease ease = Ease.OutQuad; internal bool independent, active = true;
        internal float duration, elapsed; internal TweenCallback onComplete;
        public bool IsActive() => active;
        /// <summary>Stops the tween; with complete it first jumps to the end and runs OnComplete.</summary>
        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) { elapsed = duration; Apply(1); active = false; onComplete?.Invoke(); }
            active = false; DOTween.tweens.Remove(this);
        }
        public void Complete() => Kill(true);
        internal abstract void Apply(float eased);
        internal void Advance()
        {
            if (!active) return;
            elapsed += independent ? Time.unscaledDeltaTime : Time.deltaTime;
            float t = duration <= 0 ? 1 : Mathf.Clamp01(elapsed / duration);
            Apply(DOTween.Evaluate(ease, t));
            if (t >= 1 && active) { active = false; DOTween.tweens.Remove(this); onComplete?.Invoke(); }
        }
    }
    public abstract class Tweener : Tween { }
    sealed class FloatTweener : Tweener
    {
        readonly DOGetter<float> getter; readonly DOSetter<float> setter; readonly float end; float start; bool started;
        public FloatTweener(DOGetter<float> getter, DOSetter<float> setter, float end, float duration) { this.getter = getter; this.setter = setter; this.end = end; this.duration = duration; }
        internal override void Apply(float eased)
        {
            // The start value is read when the tween first runs, as DOTween does.
            if (!started) { start = getter(); started = true; }
            setter(start + (end - start) * eased);
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            if (!hooked) { hooked = true; EngineLoop.AfterUpdate += Update; }
            var tween = new FloatTweener(getter, setter, endValue, duration); tweens.Add(tween); return tween;
        }
        public static int KillAll(bool complete = false) { var all = tweens.ToArray(); foreach (var t in all) t.Kill(complete); return all.Length; }
        static void Update() { foreach (var t in tweens.ToArray()) { try { t.Advance(); } catch (Exception error) { t.active = false; tweens.Remove(t); Debug.LogException(error); } } }
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - Mathf.Cos(t * Mathf.PI / 2);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1) / 2;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - Mathf.Pow(-2 * t + 2, 2) / 2;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - Mathf.Pow(1 - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - Mathf.Pow(-2 * t + 2, 3) / 2;
                case Ease.OutBack: { const float c1 = 1.70158f, c3 = c1 + 1; return 1 + c3 * Mathf.Pow(t - 1, 3) + c1 * Mathf.Pow(t - 1, 2); }
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.independent = isIndependentUpdate; return t; }
        /// <summary>
        /// updateType is ignored in this stub, so Late, Fixed and Manual tweens still advance after
        /// each frame's update; in DOTween a Manual tween advances only through
        /// DOTween.ManualUpdate.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate) where T : Tween { t.independent = isIndependentUpdate; return t; }
        /// <summary>
        /// The recyclable flag is ignored in this stub; DOTween uses it to decide whether a killed
        /// tween is pooled for reuse.
        /// </summary>
        public static T SetRecyclable<T>(this T t, bool recyclable) where T : Tween => t;
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }
}
