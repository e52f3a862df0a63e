// Stand-in for DOTween (DG.Tweening): moves and scales a transform over engine time, with loops,
// an ease and a callback at the end. A tween whose object is destroyed dies.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public enum LoopType
    {
        Restart,
        Yoyo
    }

    /// <summary>
    /// OutQuad is DOTween's default ease; OutBack overshoots a little before settling.
    /// </summary>
    public enum Ease
    {
        OutQuad,
        OutBack
    }

    public delegate void TweenCallback();

    public class Tween
    {
        private readonly Transform target;
        private readonly Vector3 from;
        private readonly Vector3 to;
        private readonly float duration;
        private readonly Action<Vector3> apply;
        private float elapsed;
        private int loops = 1;
        private LoopType loopType;
        private Ease ease;
        private TweenCallback onComplete;

        internal Tween(Transform target, Vector3 from, Vector3 to, float duration, Action<Vector3> apply)
        {
            this.target = target;
            this.from = from;
            this.to = to;
            this.duration = duration;
            this.apply = apply;
            Engine.tweens.Add(this);
        }

        public Tween SetLoops(int loops, LoopType loopType)
        {
            // A loops count of -1, which in DOTween means endless looping, is stored as is here.
            // Step then computes a negative end time, duration times -1, so the tween jumps to its
            // end value and calls OnComplete on its first step.
            this.loops = loops;
            this.loopType = loopType;
            return this;
        }

        public Tween SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        public Tween OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        internal void Step(float seconds)
        {
            if (!target)
            {
                Engine.tweens.Remove(this);
                return;
            }
            elapsed = Math.Min(elapsed + seconds, duration * loops);
            int loop = Math.Min((int)(elapsed / duration), loops - 1);
            float f = elapsed / duration - loop;
            // A yoyo's odd loops play backwards.
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
            {
                f = 1 - f;
            }
            apply(from + (to - from) * Evaluate(f));
            if (elapsed >= duration * loops)
            {
                Engine.tweens.Remove(this);
                onComplete?.Invoke();
            }
        }

        private float Evaluate(float f)
        {
            if (ease == Ease.OutBack)
            {
                const float s = 1.70158f;
                float x = f - 1;
                return x * x * ((s + 1) * x + s) + 1;
            }
            return f * (2 - f);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tween(target, target.position, endValue, duration, v => target.position = v);
        }

        public static Tween DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tween(target, target.localScale, endValue, duration, v => target.localScale = v);
        }
    }
}
