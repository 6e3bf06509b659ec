// Stand-in for DOTween's settings, control and shortcut extension methods (DOTween library API).
using System;
using UnityEngine;

namespace DG.Tweening
{
    // Like DOTween, every method ignores a null or killed tween.
    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// Unlike DOTween, which ignores SetLoops, SetDelay, SetRelative and SetSpeedBased once a
        /// tween has started, this stub applies them to any active tween.
        /// </summary>
        static T Set<T>(T t, Action<T> change) where T : Tween
        {
            if (t != null && t.active) change(t);
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween { return Set(t, x => x.ease = ease); }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { return Set(t, x => x.delay = delay); }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            return Set(t, x => { x.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops; x.loopType = loopType; });
        }
        public static T SetRelative<T>(this T t) where T : Tween { return Set(t, x => x.isRelative = true); }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased) where T : Tween { return Set(t, x => x.isSpeedBased = isSpeedBased); }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { return Set(t, x => x.onComplete = action); }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { return Set(t, x => x.onUpdate = action); }

        public static Sequence Append(this Sequence s, Tween t) { return Set(s, x => x.Insert(x.duration, t)); }
        public static Sequence Join(this Sequence s, Tween t) { return Set(s, x => x.Insert(x.lastInsertTime, t)); }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { return Set(s, x => x.Insert(atPosition, t)); }
    }

    public static class TweenExtensions
    {
        public static void Complete(this Tween t) { Complete(t, false); }

        // withCallbacks only concerns sequence-internal callbacks, which this stand-in has none of.
        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (t == null || !t.active || t.loops < 0 || t.isComplete) return;
            t.delay = 0;
            t.Goto(t.FullDuration);
            t.playing = false;
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete) Complete(t);
            t.DoKill();
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.active) t.playing = false;
            return t;
        }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            return t == null || !t.active ? 0 : includeLoops ? t.FullDuration : t.duration;
        }

        public static float ElapsedPercentage(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return 0;
            float total = includeLoops ? t.FullDuration : t.duration;
            return total <= 0 ? (t.isComplete ? 1 : 0) : (includeLoops ? t.fullPosition : t.position) / total;
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener Vector(Transform target, DG.Tweening.Core.DOGetter<Vector3> getter, DG.Tweening.Core.DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return DOTween.Add(new ValueTweener<Vector3>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, Vector3.Distance, target));
        }

        static Tweener Axis(Transform target, DG.Tweening.Core.DOGetter<float> getter, DG.Tweening.Core.DOSetter<float> setter, float endValue, float duration)
        {
            return DOTween.Add(new ValueTweener<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => Math.Abs(b - a), target));
        }

        static float Wrap(float angle) { return ((angle % 360) + 540) % 360 - 180; }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.position, x => target.position = x, endValue, duration);
        }
        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.position.x, x => { var p = target.position; p.x = x; target.position = p; }, endValue, duration);
        }
        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.position.y, y => { var p = target.position; p.y = y; target.position = p; }, endValue, duration);
        }
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localPosition, x => target.localPosition = x, endValue, duration);
        }
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localScale, x => target.localScale = x, endValue, duration);
        }
        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localScale.y, y => { var s = target.localScale; s.y = y; target.localScale = s; }, endValue, duration);
        }

        // RotateMode.Fast: each Euler angle takes the shortest way to its end value.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return DOTween.Add(new ValueTweener<Vector3>(() => target.eulerAngles, x => target.rotation = Quaternion.Euler(x), endValue, duration,
                (a, b, t) => a + new Vector3(Wrap(b.x - a.x), Wrap(b.y - a.y), Wrap(b.z - a.z)) * t, (a, b) => a + b, Vector3.Distance, target));
        }
        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return DOTween.Add(new ValueTweener<Quaternion>(() => target.localRotation, x => target.localRotation = x, endValue, duration,
                Quaternion.Slerp, null, Quaternion.Angle, target));
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Add(new ValueTweener<Vector2>(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration,
                (a, b, t) => a + (b - a) * t, (a, b) => a + b, Vector2.Distance, target));
        }
    }
}
