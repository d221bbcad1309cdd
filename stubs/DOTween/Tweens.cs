// Stand-in for the tween library (DOTween): tweens and sequences that really run, frame by frame.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad }

    public abstract class Tween
    {
        internal object target;
        internal float duration, elapsed;
        internal Ease ease;
        internal int loops = 1, loopsDone;
        internal bool killed;
        internal TweenCallback onComplete;

        /// <summary>Moves the tween on by dt; true once every loop has completed.</summary>
        internal abstract bool Advance(float dt);

        internal virtual void Rewind() => elapsed = 0;

        protected bool Finish()
        {
            loopsDone++;
            if (loops < 0 || loopsDone < loops)
            {
                Rewind();
                return false;
            }
            onComplete?.Invoke();
            return true;
        }
    }

    /// <summary>Goes from the value its target has when it starts to the end value over its duration.</summary>
    public class Tweener : Tween
    {
        readonly Func<Action<float>> begin;
        Action<float> apply;

        internal Tweener(object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
            DOTween.Add(this);
        }

        internal override bool Advance(float dt)
        {
            apply ??= begin();
            elapsed += dt;
            float k = duration > 0 ? Math.Min(elapsed / duration, 1) : 1;
            apply(EaseManager.Evaluate(ease, k));
            return k >= 1 && Finish();
        }
    }

    /// <summary>Plays its appended tweens one after another.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<Tween> parts = new List<Tween>();
        int current;

        internal Sequence() => DOTween.Add(this);

        internal void Add(Tween part)
        {
            DOTween.Remove(part);
            parts.Add(part);
        }

        internal override bool Advance(float dt)
        {
            if (current < parts.Count && parts[current].Advance(dt)) current++;
            return current >= parts.Count && Finish();
        }

        internal override void Rewind()
        {
            current = 0;
            foreach (var part in parts)
            {
                part.elapsed = 0;
                part.loopsDone = 0;
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> running = new List<Tween>();

        internal static void Add(Tween tween)
        {
            TweenRunner.Ensure();
            running.Add(tween);
        }

        internal static void Remove(Tween tween) => running.Remove(tween);

        internal static void Tick(float dt)
        {
            foreach (var tween in running.ToList())
                if (!tween.killed && tween.Advance(dt)) running.Remove(tween);
        }

        public static Sequence Sequence() => new Sequence();

        /// <summary>Kills the tweens whose target is the given object; the game only kills without completing.</summary>
        public static int Kill(object target, bool complete = false)
        {
            var matched = running.Where(t => ReferenceEquals(t.target, target)).ToList();
            foreach (var tween in matched) tween.Kill();
            return matched.Count;
        }

        public static int KillAll()
        {
            var all = running.ToList();
            foreach (var tween in all) tween.Kill();
            return all.Count;
        }
    }

    public static class TweenSettings
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            if (tween != null) tween.ease = ease;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        /// <summary>-1 loops for ever.</summary>
        public static T SetLoops<T>(this T tween, int loops) where T : Tween
        {
            tween.loops = loops;
            return tween;
        }

        public static Sequence Append(this Sequence sequence, Tween tween)
        {
            sequence.Add(tween);
            return sequence;
        }

        public static void Kill(this Tween tween)
        {
            if (tween == null || tween.killed) return;
            tween.killed = true;
            DOTween.Remove(tween);
        }
    }
}
