// Stand-in for DOTween (DG.Tweening), the tweening package: the shortcuts the scripts call on
// canvas groups, images and transforms, DOVirtual's colour tween and delayed call, eases, Kill and
// Complete. As in DOTween, the first tween made creates a hidden "[DOTween]" object, kept across
// scene loads, whose component advances every live tween each frame. A tween whose target has
// been destroyed is dropped without a word, as DOTween's safe mode does.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    public enum Ease
    {
        InQuart, OutQuart, OutQuad
    }

    /// <summary>
    /// A tween runs for its duration from when it is made, on scaled time unless made to ignore
    /// the time scale; the first frame counted is the one after it was made. At the end it sets
    /// the exact end value, runs onComplete once and is gone.
    /// </summary>
    public abstract class Tween
    {
        // Float sums of frame times fall a hair short of a round duration; this much is let go.
        const double Tolerance = 1e-5;

        public TweenCallback onComplete;

        internal Ease ease = Ease.OutQuad;

        readonly Object target;
        readonly double duration;
        readonly bool ignoreTimeScale;
        readonly float madeAt = Time.unscaledTime;
        double elapsed;
        bool done;

        /// <summary>target is null for a tween that belongs to no Unity object.</summary>
        internal Tween(Object target, float duration, bool ignoreTimeScale)
        {
            this.target = target;
            this.duration = duration;
            this.ignoreTimeScale = ignoreTimeScale;
            TweenManager.Add(this);
        }

        internal bool IsDone => done;

        /// <summary>Made during the frame now running, after its time was counted: it waits.</summary>
        internal bool MadeThisFrame => madeAt >= Time.unscaledTime;

        bool TargetGone => !ReferenceEquals(target, null) && target == null;

        /// <summary>Stops where it is; onComplete is not run.</summary>
        public void Kill()
        {
            if (done)
                return;
            done = true;
            TweenManager.Remove(this);
        }

        /// <summary>Jumps to the end value and runs onComplete; nothing when already done.</summary>
        public void Complete()
        {
            if (done)
                return;
            if (TargetGone)
            {
                Kill();
                return;
            }
            Finish();
        }

        internal void Advance(double scaledDelta, double unscaledDelta)
        {
            if (done)
                return;
            if (TargetGone)
            {
                Kill();
                return;
            }
            elapsed += ignoreTimeScale ? unscaledDelta : scaledDelta;
            if (elapsed >= duration - Tolerance)
                Finish();
            else
                Goto(Evaluate(ease, (float)(elapsed / duration)));
        }

        void Finish()
        {
            done = true;
            TweenManager.Remove(this);
            GotoEnd();
            onComplete?.Invoke();
        }

        /// <summary>Sets the value for an eased progress short of the end.</summary>
        internal abstract void Goto(float easedProgress);

        /// <summary>Sets the exact end value and runs what the tween itself does at the end.</summary>
        internal abstract void GotoEnd();

        static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InQuart:
                    return t * t * t * t;
                case Ease.OutQuart:
                {
                    float u = 1f - t;
                    return 1f - u * u * u * u;
                }
                default:
                {
                    float u = 1f - t;
                    return 1f - u * u;
                }
            }
        }
    }

    /// <summary>A tween that drives a value from a start to an end.</summary>
    public class Tweener : Tween
    {
        readonly Action<float> set;
        readonly Action setEnd;

        internal Tweener(Object target, float duration, Action<float> set, Action setEnd)
            : base(target, duration, false)
        {
            this.set = set;
            this.setEnd = setEnd;
        }

        internal override void Goto(float easedProgress) => set(easedProgress);

        internal override void GotoEnd() => setEnd();
    }

    /// <summary>Waits for its delay, then calls back (before onComplete).</summary>
    sealed class DelayedCallTween : Tween
    {
        readonly TweenCallback callback;

        internal DelayedCallTween(float delay, TweenCallback callback, bool ignoreTimeScale)
            : base(null, delay, ignoreTimeScale)
        {
            this.callback = callback;
        }

        internal override void Goto(float easedProgress)
        {
        }

        internal override void GotoEnd() => callback?.Invoke();
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }
    }

    /// <summary>Start values are read when the tween is made.</summary>
    public static class ShortcutExtensions
    {
        static readonly System.Random random = new System.Random();

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float start = target.alpha;
            return new Tweener(target, duration,
                t => target.alpha = start + (endValue - start) * t,
                () => target.alpha = endValue);
        }

        /// <summary>Only the alpha changes; the colour's other channels are left as they are.</summary>
        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            float start = target.color.a;
            return new Tweener(target, duration,
                t => SetAlpha(target, start + (endValue - start) * t),
                () => SetAlpha(target, endValue));
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            Color start = target.color;
            return new Tweener(target, duration,
                t => target.color = Color.LerpUnclamped(start, endValue, t),
                () => target.color = endValue);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.position;
            return new Tweener(target, duration,
                t => target.position = Vector3.LerpUnclamped(start, endValue, t),
                () => target.position = endValue);
        }

        /// <summary>Scales uniformly: every axis of localScale goes to endValue.</summary>
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            Vector3 start = target.localScale;
            Vector3 end = new Vector3(endValue, endValue, endValue);
            return new Tweener(target, duration,
                t => target.localScale = Vector3.LerpUnclamped(start, end, t),
                () => target.localScale = end);
        }

        /// <summary>
        /// Each frame the transform is put at a random offset in the screen plane (x, y) from
        /// where it started, no farther than strength, and the reach dies down to nothing as the
        /// eased progress goes to the end; it ends back on the start position.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1)
        {
            Vector3 start = target.position;
            return new Tweener(target, duration,
                t =>
                {
                    double angle = random.NextDouble() * 2.0 * Math.PI;
                    float reach = strength * (1f - t) * (float)Math.Sqrt(random.NextDouble());
                    target.position = start + new Vector3((float)Math.Cos(angle) * reach, (float)Math.Sin(angle) * reach, 0f);
                },
                () => target.position = start);
        }

        static void SetAlpha(Image target, float alpha)
        {
            Color c = target.color;
            target.color = new Color(c.r, c.g, c.b, alpha);
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls back each frame with the eased colour, and with exactly to at the end.</summary>
        public static Tweener Color(Color from, Color to, float duration, TweenCallback<Color> onVirtualUpdate)
        {
            return new Tweener(null, duration,
                t => onVirtualUpdate(UnityEngine.Color.LerpUnclamped(from, to, t)),
                () => onVirtualUpdate(to));
        }

        /// <summary>By default the delay is counted in unscaled time, so a time scale of 0 does not hold it.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            return new DelayedCallTween(delay, callback, ignoreTimeScale);
        }
    }

    /// <summary>Keeps the live tweens and the hidden object whose component advances them.</summary>
    static class TweenManager
    {
        static readonly List<Tween> live = new List<Tween>();
        static DOTweenComponent component;

        internal static void Add(Tween tween)
        {
            // A destroyed object is Unity null, so a new one is made in its place.
            if (component == null)
            {
                var go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                component = go.AddComponent<DOTweenComponent>();
            }
            live.Add(tween);
        }

        internal static void Remove(Tween tween) => live.Remove(tween);

        /// <summary>
        /// Tweens made in this frame, before or while this runs, wait for the next. One tween's
        /// failing callback is logged and the others go on.
        /// </summary>
        internal static void Advance(double scaledDelta, double unscaledDelta)
        {
            foreach (var tween in live.ToArray())
            {
                if (tween.IsDone || tween.MadeThisFrame)
                    continue;
                try
                {
                    tween.Advance(scaledDelta, unscaledDelta);
                }
                catch (Exception e)
                {
                    Debug.LogError($"DOTween: a tween's callback failed: {e}");
                }
            }
        }
    }

    /// <summary>
    /// The component on "[DOTween]". Unscaled time passed is worked out from Time.unscaledTime
    /// between its frames.
    /// </summary>
    sealed class DOTweenComponent : MonoBehaviour
    {
        float lastUnscaledTime = Time.unscaledTime;

        void Update()
        {
            double unscaledDelta = (double)Time.unscaledTime - lastUnscaledTime;
            lastUnscaledTime = Time.unscaledTime;
            TweenManager.Advance(Time.deltaTime, unscaledDelta);
        }
    }
}
