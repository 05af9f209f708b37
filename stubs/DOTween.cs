// Stand-in for DOTween (DG.Tweening), a small working replacement: the tweens these scripts call
// move their values each frame on scaled time (or unscaled with SetUpdate(true)) and complete on
// time; a tween whose target was destroyed stops quietly. Start values are read when a tween
// starts, so a tween inside a sequence starts where the one before it ended.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace DG.Tweening
{
    /// <summary>
    /// Only six eases exist here, while DOTween defines many more.
    /// </summary>
    public enum Ease { Unset, Linear, OutQuad, OutBack, InBack, OutBounce }

    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public abstract class Tween
    {
        internal Object target;
        internal Ease ease = Ease.OutQuad;
        internal bool unscaled, killed;
        internal float elapsed;
        internal TweenCallback onUpdate, onComplete;

        public float duration { get; internal set; }

        internal bool TargetGone => !(target is null) && target == null;

        /// <summary>Moves to the given local time; returns false once complete.</summary>
        internal abstract void Goto(float time);

        internal bool Tick(float delta)
        {
            if (killed || TargetGone) return false;
            elapsed = Math.Min(elapsed + delta, duration);
            Goto(elapsed);
            onUpdate?.Invoke();
            if (elapsed < duration) return true;
            killed = true;
            onComplete?.Invoke();
            return false;
        }
    }

    public class Tweener : Tween
    {
        readonly Func<Action<float>> begin;
        Action<float> apply;

        internal Tweener(Object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
        }

        internal override void Goto(float time)
        {
            if (TargetGone) return;
            apply ??= begin();
            apply(Evaluate(ease, duration <= 0 ? 1f : time / duration));
        }

        static float Evaluate(Ease ease, float t)
        {
            const float back = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutBack: return 1 + (back + 1) * (float)Math.Pow(t - 1, 3) + back * (float)Math.Pow(t - 1, 2);
                case Ease.InBack: return (back + 1) * t * t * t - back * t * t;
                case Ease.OutBounce:
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
                    if (t < 2.5f / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
                    return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
                default: return t * (2 - t);
            }
        }
    }

    public class Sequence : Tween
    {
        readonly List<(float start, Tween tween)> items = new List<(float, Tween)>();
        float lastStart;

        public Sequence Append(Tween tween) => Insert(duration, tween);
        public Sequence Join(Tween tween) => Insert(lastStart, tween);

        /// <summary>
        /// Insert is private here, while DOTween also offers a public Insert at a chosen position.
        /// </summary>
        Sequence Insert(float start, Tween tween)
        {
            DOTween.tweens.Remove(tween);
            lastStart = start;
            items.Add((start, tween));
            duration = Math.Max(duration, start + tween.duration);
            return this;
        }

        /// <summary>
        /// The sequence's own ease is never applied and children run on raw elapsed time, while
        /// DOTween eases a sequence's whole timeline.
        /// </summary>
        internal override void Goto(float time)
        {
            foreach (var (start, tween) in items)
            {
                if (time >= start && !tween.killed) tween.Tick(time - start - tween.elapsed);
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        internal static T Add<T>(T tween) where T : Tween
        {
            tweens.Add(tween);
            return tween;
        }

        internal static Tweener To(Object target, float duration, Func<Action<float>> begin) => Add(new Tweener(target, duration, begin));

        internal static Tweener To(Object target, Func<float> read, Action<float> write, float endValue, float duration)
        {
            return To(target, duration, () =>
            {
                float from = read();
                return t => write(from + (endValue - from) * t);
            });
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            To(null, () => getter(), x => setter(x), endValue, duration);

        public static Sequence Sequence() => Add(new Sequence());

        /// <summary>
        /// Tweens advance only when this is called, while DOTween runs its own update loop.
        /// </summary>
        internal static void Update()
        {
            foreach (var tween in tweens.ToList())
            {
                if (!tween.Tick(tween.unscaled ? Time.unscaledDeltaTime : Time.deltaTime)) tweens.Remove(tween);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }

        public static T SetUpdate<T>(this T tween, bool isIndependentUpdate) where T : Tween
        {
            tween.unscaled = isIndependentUpdate;
            return tween;
        }

        public static T OnUpdate<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onUpdate = action;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener Move(Transform target, Vector3 endValue, float duration, Func<Vector3> read, Action<Vector3> write)
        {
            return DOTween.To(target, duration, () =>
            {
                Vector3 from = read();
                return t => write(Vector3.Lerp(from, endValue, t));
            });
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.To(target, () => target.alpha, a => target.alpha = a, endValue, duration);

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            DOTween.To(target, () => target.color.a, a => target.color.a = a, endValue, duration);

        public static Tweener DOFade(this TMP_Text target, float endValue, float duration) =>
            DOTween.To(target, () => target.color.a, a => target.color.a = a, endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Move(target, endValue, duration, () => target.localScale, v => target.localScale = v);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(Vector3.one * endValue, duration);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            Move(target, endValue, duration, () => target.position, v => target.position = v);

        /// <summary>
        /// snapping is ignored here, while DOTween rounds the values to whole numbers when it is
        /// true.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Move(target, endValue, duration, () => target.anchoredPosition, v => target.anchoredPosition = v);

        /// <summary>
        /// x is read when the tween is created and written again each frame, while DOTween's
        /// DOAnchorPosY leaves x alone.
        /// </summary>
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            target.DOAnchorPos(new Vector2(target.anchoredPosition.x, endValue), duration);

        /// <summary>Random offsets around the start position, shrinking when fadeOut; ends where it began.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            // vibrato, randomness and snapping are ignored and a new random offset is drawn every
            // frame, while in DOTween vibrato sets how much the shake vibrates.
            return DOTween.To(target, duration, () =>
            {
                Vector3 origin = target.localPosition;
                return t =>
                {
                    float size = t >= 1f ? 0f : strength * (fadeOut ? 1f - t : 1f);
                    target.localPosition = origin + new Vector3(Random.Range(-size, size), Random.Range(-size, size), 0);
                };
            }).SetEase(Ease.Linear);
        }
    }
}
