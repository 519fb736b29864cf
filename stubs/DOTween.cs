// Stand-in for the DOTween tweening library (DG.Tweening): tweens that the engine stand-in advances
// once a frame, with ids, delays, eases and callbacks, and the shortcuts the game uses.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad, InOutBack, OutCirc, OutBack, InBack, OutSine, InSine }

    public enum RotateMode { Fast, FastBeyond360 }

    public class Tween
    {
        internal object id, target;
        internal float duration, delay, elapsed;
        internal bool killed;
        internal Func<Action<float>> begin;
        Action<float> apply;
        Ease ease = Ease.OutQuad;
        TweenCallback onStart, onUpdate, onComplete;

        public Tween SetId(object id) { this.id = id; return this; }
        public Tween SetEase(Ease ease) { this.ease = ease; return this; }
        public Tween SetDelay(float delay) { this.delay = delay; return this; }
        public Tween OnStart(TweenCallback action) { onStart = action; return this; }
        public Tween OnUpdate(TweenCallback action) { onUpdate = action; return this; }
        public Tween OnComplete(TweenCallback action) { onComplete = action; return this; }

        internal void Step(float deltaTime)
        {
            elapsed += deltaTime;
            if (elapsed >= delay)
                Goto(duration <= 0 ? 1 : Math.Min(1, (elapsed - delay) / duration));
        }

        // Start values are taken when the tween starts, after its delay.
        internal void Goto(float t)
        {
            if (apply == null)
            {
                apply = begin();
                onStart?.Invoke();
            }
            apply(t >= 1 ? 1 : Eased(t));
            onUpdate?.Invoke();
            if (t >= 1)
            {
                killed = true;
                onComplete?.Invoke();
            }
        }

        float Eased(float t)
        {
            const double s = 1.70158, s2 = s * 1.525;
            double u = t - 1;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutCirc: return (float)Math.Sqrt(1 - u * u);
                case Ease.OutBack: return (float)(1 + (s + 1) * u * u * u + s * u * u);
                case Ease.InBack: return (float)((s + 1) * t * t * t - s * t * t);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InSine: return (float)(1 - Math.Cos(t * Math.PI / 2));
                case Ease.InOutBack:
                    double d = 2 * t, e = d - 2;
                    return (float)(t < 0.5 ? d * d * ((s2 + 1) * d - s2) / 2 : (e * e * ((s2 + 1) * e + s2) + 2) / 2);
                default: return (float)(1 - u * u);
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        internal static Tween Add(object target, float duration, Func<Action<float>> begin)
        {
            var tween = new Tween { target = target, duration = duration, begin = begin };
            tweens.Add(tween);
            return tween;
        }

        // A tween whose target was destroyed is dropped, as the library's safe mode does.
        internal static void Step(float deltaTime)
        {
            foreach (var tween in tweens.ToList())
            {
                if (tween.target is Component c && c.gameObject.destroyed)
                    tween.killed = true;
                if (!tween.killed)
                    tween.Step(deltaTime);
            }
            tweens.RemoveAll(t => t.killed);
        }

        /// <summary>
        /// Matching nothing gives an empty list in this stub, while DOTween gives null.
        /// </summary>
        public static List<Tween> TweensById(object id) => tweens.Where(t => !t.killed && Equals(t.id, id)).ToList();

        public static void Kill(object id, bool complete = false)
        {
            if (complete)
                Complete(id);
            foreach (var tween in TweensById(id))
                tween.killed = true;
        }

        // Sends the tweens to their end and fires OnComplete; withCallbacks concerns the library's
        // nested sequences, which this stand-in does not have.
        public static void Complete(object id, bool withCallbacks = false)
        {
            foreach (var tween in TweensById(id))
                if (!tween.killed)
                    tween.Goto(1);
        }

        public static Tween To(Func<float> getter, Action<float> setter, float endValue, float duration) =>
            Add(null, duration, () => { float start = getter(); return e => setter(start + (endValue - start) * e); });
    }

    public static class ShortcutExtensions
    {
        static Vector3 Lerp(Vector3 a, Vector3 b, float e) => e == 1 ? b : a + (b - a) * e;

        static float Turn(float degrees) => ((degrees % 360) + 540) % 360 - 180;

        /// <summary>
        /// snapping is ignored in this stub, here and in DOJump and DOLocalMoveY, while in DOTween
        /// it makes the tween snap values to integers.
        /// </summary>
        public static Tween DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.Add(t, duration, () => { var start = t.position; return e => t.position = Lerp(start, endValue, e); });

        // Fast takes the shortest way round each axis; FastBeyond360 goes the whole way.
        public static Tween DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            DOTween.Add(t, duration, () =>
            {
                var start = t.eulerAngles;
                var end = mode == RotateMode.Fast ? start + new Vector3(Turn(endValue.x - start.x), Turn(endValue.y - start.y), Turn(endValue.z - start.z)) : endValue;
                return e => t.eulerAngles = Lerp(start, end, e);
            });

        public static Tween DOJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false) =>
            DOTween.Add(t, duration, () =>
            {
                var start = t.position;
                return e => t.position = Lerp(start, endValue, e) + Vector3.up * (jumpPower * (float)Math.Abs(Math.Sin(Math.PI * numJumps * e)));
            });

        // Random turns of up to strength degrees, fading out when asked, back to the start at the end.
        public static Tween DOShakeRotation(this Transform t, float duration, float strength, int vibrato, float randomness, bool fadeOut) =>
            DOTween.Add(t, duration, () =>
            {
                var start = t.eulerAngles;
                return e =>
                {
                    // vibrato and randomness are ignored in this stub, where each frame picks a
                    // fresh offset; DOTween uses them to set how much and how randomly the shake
                    // vibrates.
                    var shake = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
                    t.eulerAngles = e == 1 ? start : start + shake * (strength * (fadeOut ? 1 - e : 1));
                };
            });

        public static Tween DOScale(this Transform t, float endValue, float duration) =>
            DOTween.Add(t, duration, () => { var start = t.localScale; return e => t.localScale = Lerp(start, Vector3.one * endValue, e); });

        public static Tween DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            DOTween.Add(t, duration, () => { var start = t.localPosition.y; return e => t.localPosition.y = start + (endValue - start) * e; });

        public static Tween DOFade(this Material m, float endValue, float duration) =>
            DOTween.To(() => m.color.a, a => m.color.a = a, endValue, duration);

        public static Tween DOFade(this Image image, float endValue, float duration) =>
            DOTween.To(() => image.color.a, a => image.color.a = a, endValue, duration);

        public static Tween DOAnchorPosX(this RectTransform t, float endValue, float duration) =>
            DOTween.To(() => t.anchoredPosition.x, x => t.anchoredPosition.x = x, endValue, duration);
    }
}
