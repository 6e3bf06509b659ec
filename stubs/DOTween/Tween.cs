// Stand-in for DOTween's Tween, Tweener and Sequence (DOTween library API): tweens that interpolate each frame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal float duration, delay, fullPosition, position;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease;
        internal bool isRelative, isSpeedBased, started, isComplete, playing = true, active = true, autoKill = true;
        internal TweenCallback onComplete, onUpdate;
        internal object target;
        internal Sequence parent;
        internal float sequencedPosition;

        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

        internal virtual void Startup() { }
        internal abstract void Apply(float loopPosition);

        internal void Update(float deltaTime)
        {
            if (!playing) return;
            if (delay > 0)
            {
                delay -= deltaTime;
                if (delay > 0) return;
                deltaTime = -delay;
                delay = 0;
            }
            Goto(fullPosition + deltaTime);
        }

        // Moves to a time counted from the start of the first loop (delay excluded), applying the
        // value, then firing OnUpdate and, on reaching the end, OnComplete.
        internal void Goto(float time)
        {
            if (target is UnityEngine.Object o && o == null) { DoKill(); return; }
            if (!started)
            {
                started = true;
                try { Startup(); }
                catch (Exception e) when (DOTween.useSafeMode) { SafeKill(e); return; }
            }
            bool done = time >= FullDuration;
            fullPosition = done ? FullDuration : Math.Max(0, time);
            int loop = done ? loops - 1 : duration > 0 ? (int)(fullPosition / duration) : 0;
            position = done ? duration : fullPosition - loop * duration;
            try { Apply(loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - position : position); }
            catch (Exception e) when (DOTween.useSafeMode) { SafeKill(e); return; }
            Call(onUpdate);
            bool wasComplete = isComplete;
            isComplete = done;
            if (!done || wasComplete) return;
            if (parent == null) playing = false;
            Call(onComplete);
            if (autoKill && parent == null) DoKill();
        }

        internal void DoKill()
        {
            active = playing = false;
            if (parent == null) DOTween.Remove(this);
            if (this is Sequence s) foreach (var c in s.children) c.active = c.playing = false;
        }

        void SafeKill(Exception e)
        {
            if (DOTween.logBehaviour != LogBehaviour.ErrorsOnly) Debug.LogWarning("DOTween: target or field is missing/null, tween killed. " + e);
            DoKill();
        }

        internal static void Call(TweenCallback callback)
        {
            if (callback == null) return;
            if (!DOTween.useSafeMode) { callback(); return; }
            try { callback(); }
            catch (Exception e) { Debug.LogWarning("DOTween: an error inside a tween callback was taken care of. " + e); }
        }

        /// <summary>
        /// Only Linear, InCubic and OutExpo get their own curve here, and every other ease (Unset
        /// included) falls back to OutQuad, whereas DOTween computes each ease type with its own
        /// curve.
        /// </summary>
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutExpo: return t >= 1 ? 1 : 1 - (float)Math.Pow(2, -10 * t);
                default: return -t * (t - 2); // OutQuad, also for Unset
            }
        }
    }

    public class Tweener : Tween
    {
        internal Tweener() { ease = Ease.OutQuad; }
        internal override void Apply(float loopPosition) { }
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> _getter;
        readonly DOSetter<T> _setter;
        readonly Func<T, T, float, T> _lerp;
        readonly Func<T, T, T> _add;
        readonly Func<T, T, float> _distance;
        T _start, _end;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, float> distance, object target = null)
        {
            _getter = getter; _setter = setter; _end = endValue; this.duration = duration;
            _lerp = lerp; _add = add; _distance = distance; this.target = target;
        }

        // Start values are read when the tween starts (after its delay), as DOTween does.
        internal override void Startup()
        {
            _start = _getter();
            if (isRelative && _add != null) _end = _add(_start, _end);
            if (isSpeedBased && _distance != null && duration > 0) duration = _distance(_start, _end) / duration;
        }

        internal override void Apply(float loopPosition)
        {
            _setter(_lerp(_start, _end, duration > 0 ? Evaluate(ease, loopPosition / duration) : 1));
        }
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<Tween> children = new List<Tween>();
        internal float lastInsertTime;
        float _lastPosition;

        internal Sequence() { ease = Ease.Linear; }

        internal Sequence Insert(float atPosition, Tween t)
        {
            DOTween.Remove(t);
            t.parent = this;
            atPosition += t.delay;
            t.delay = 0;
            t.autoKill = false;
            t.isSpeedBased = false;
            if (t.loops < 0) t.loops = 1;
            lastInsertTime = t.sequencedPosition = atPosition;
            duration = Math.Max(duration, atPosition + t.FullDuration);
            children.Add(t);
            return this;
        }

        // Children that have not been reached yet stay untouched, so they read their start values
        // when the sequence gets to them; moving backwards visits them in reverse order.
        internal override void Apply(float loopPosition)
        {
            float p = duration > 0 ? Evaluate(ease, loopPosition / duration) * duration : 0;
            bool backwards = p < _lastPosition;
            _lastPosition = p;
            for (int k = 0; k < children.Count; k++)
            {
                var c = children[backwards ? children.Count - 1 - k : k];
                if (c.active && (c.started || p >= c.sequencedPosition))
                    c.Goto(Math.Min(Math.Max(p - c.sequencedPosition, 0), c.FullDuration));
            }
        }
    }
}
