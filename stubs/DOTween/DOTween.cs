// Stand-in for DOTween (DG.Tweening), the tween library the game's UI and camera animate with.
// Only what the scripts call: the Transform shortcuts DOMove, DOScale, DOLocalMoveY, DOPunchScale
// and DOKill, and on a tween SetEase, SetLoops, SetDelay and OnComplete. Tweens are driven by a
// hidden runner on the engine's frame loop; each takes its start value when it starts (after its
// delay) and reaches its target after its duration.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        OutQuad,
        Linear,
        InOutSine,
        InCubic,
        OutQuart,
        InOutQuart,
        OutBack
    }

    /// <summary>
    /// Only Yoyo is defined here, while DOTween also has Restart and Incremental.
    /// </summary>
    public enum LoopType
    {
        Yoyo
    }

    public sealed class Tweener
    {
        internal readonly Transform target;
        private readonly Func<Vector3> getter;
        private readonly Action<Vector3> setter;
        private readonly Func<Vector3, float, Vector3> evaluate;
        private readonly float duration;
        private Ease ease = Ease.OutQuad;
        private int loops = 1;
        private float delay;
        private Action onComplete;
        private float elapsed;
        private bool started;
        private Vector3 from;
        internal bool done;

        internal Tweener(Transform target, Func<Vector3> getter, Action<Vector3> setter, float duration,
            Func<Vector3, float, Vector3> evaluate)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.duration = duration;
            this.evaluate = evaluate;
            if (duration <= 0)
            {
                // A tween of no length sets its value at once; its callback runs on the next frame.
                setter(evaluate(getter(), 1));
            }
            TweenRunner.Add(this);
        }

        public Tweener SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        // Yoyo, the one loop type: every second loop runs back.
        public Tweener SetLoops(int loops, LoopType loopType)
        {
            // The loop type is not stored, so every looped tween runs as Yoyo. A count of -1,
            // which DOTween loops forever, makes duration * loops negative here, so the first step
            // after the delay jumps the tween to its end value and completes it.
            this.loops = loops;
            return this;
        }

        public Tweener SetDelay(float delay)
        {
            this.delay = delay;
            return this;
        }

        public Tweener OnComplete(Action action)
        {
            onComplete = action;
            return this;
        }

        internal void Step(float deltaTime)
        {
            if (duration <= 0)
            {
                Finish();
                return;
            }
            elapsed += deltaTime;
            if (elapsed < delay)
            {
                return;
            }
            if (!started)
            {
                from = getter();
                started = true;
            }
            float time = elapsed - delay;
            if (time >= duration * loops)
            {
                bool backAtStart = loops % 2 == 0;
                setter(evaluate(from, Ease01(backAtStart ? 0 : 1)));
                Finish();
                return;
            }
            int loop = (int)(time / duration);
            float t = (time - loop * duration) / duration;
            if (loop % 2 == 1)
            {
                t = 1 - t;
            }
            setter(evaluate(from, Ease01(t)));
        }

        private void Finish()
        {
            done = true;
            onComplete?.Invoke();
        }

        private float Ease01(float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InOutSine:
                    return -(MathF.Cos(MathF.PI * t) - 1) / 2;
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutQuart:
                    return 1 - MathF.Pow(1 - t, 4);
                case Ease.InOutQuart:
                    return t < 0.5f ? 8 * t * t * t * t : 1 - MathF.Pow(-2 * t + 2, 4) / 2;
                case Ease.OutBack:
                    const float c1 = 1.70158f;
                    return 1 + (c1 + 1) * MathF.Pow(t - 1, 3) + c1 * MathF.Pow(t - 1, 2);
                default:
                    // OutQuad, the ease of a tween that is given none.
                    return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, () => target.position, v => target.position = v, duration,
                (from, t) => from + (endValue - from) * t);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, () => target.localPosition, v => target.localPosition = v, duration,
                (from, t) => new Vector3(from.x, from.y + (endValue - from.y) * t, from.z));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, () => target.localScale, v => target.localScale = v, duration,
                (from, t) => from + (endValue - from) * t);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            // Swings around the start scale, vibrato half-waves that fade out; swings back are
            // scaled by elasticity; it ends where it began.
            return new Tweener(target, () => target.localScale, v => target.localScale = v, duration,
                (from, t) =>
                {
                    float swing = MathF.Sin(MathF.PI * vibrato * t) * (1 - t);
                    if (swing < 0)
                    {
                        swing *= elasticity;
                    }
                    return from + punch * swing;
                });
        }

        public static int DOKill(this Transform target)
        {
            return TweenRunner.Kill(target);
        }
    }

    internal sealed class TweenRunner : MonoBehaviour
    {
        private static TweenRunner instance;
        private readonly List<Tweener> tweens = new List<Tweener>();

        private static TweenRunner Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("[DOTween]");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    instance = go.AddComponent<TweenRunner>();
                }
                return instance;
            }
        }

        internal static void Add(Tweener tween)
        {
            Instance.tweens.Add(tween);
        }

        internal static int Kill(Transform target)
        {
            if (instance == null)
            {
                return 0;
            }
            int killed = 0;
            foreach (var tween in instance.tweens)
            {
                if (!tween.done && tween.target == target)
                {
                    tween.done = true;
                    killed++;
                }
            }
            instance.tweens.RemoveAll(t => t.done);
            return killed;
        }

        private void Update()
        {
            float deltaTime = Time.deltaTime;
            foreach (var tween in tweens.ToArray())
            {
                if (tween.done)
                {
                    continue;
                }
                if (tween.target == null)
                {
                    tween.done = true;
                    continue;
                }
                tween.Step(deltaTime);
            }
            tweens.RemoveAll(t => t.done);
        }
    }
}
