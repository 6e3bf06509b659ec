// Stand-in for DOTween's DOTween class, enums, delegates and update component (DOTween library API).
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum Ease { Unset = 0, Linear = 1, OutQuad = 6, InCubic = 8, OutExpo = 18 }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast }
    public enum LogBehaviour { Default, ErrorsOnly }

    public static class DOTween
    {
        internal static bool useSafeMode = true;
        internal static LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly;
        static readonly List<Tween> _tweens = new List<Tween>();
        static DOTweenComponent _component;

        /// <summary>
        /// recycleAllByDefault is ignored and nothing is returned, unlike DOTween, whose Init
        /// applies it and returns an object for setting capacity.
        /// </summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            if (useSafeMode.HasValue) DOTween.useSafeMode = useSafeMode.Value;
            if (logBehaviour.HasValue) DOTween.logBehaviour = logBehaviour.Value;
            EnsureComponent();
        }

        public static Sequence Sequence() { return Add(new Sequence()); }
        public static Tweener To(Core.DOGetter<float> getter, Core.DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new ValueTweener<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => System.Math.Abs(b - a)));
        }
        public static Tweener To(Core.DOGetter<int> getter, Core.DOSetter<int> setter, int endValue, float duration)
        {
            return Add(new ValueTweener<int>(getter, setter, endValue, duration, (a, b, t) => (int)System.Math.Round(a + (b - a) * (double)t), (a, b) => a + b, (a, b) => System.Math.Abs(b - a)));
        }
        public static Tweener To(Core.DOGetter<Vector2> getter, Core.DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Add(new ValueTweener<Vector2>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, Vector2.Distance));
        }
        public static Tweener To(Core.DOGetter<Vector3> getter, Core.DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add(new ValueTweener<Vector3>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, Vector3.Distance));
        }

        internal static T Add<T>(T t) where T : Tween
        {
            EnsureComponent();
            _tweens.Add(t);
            return t;
        }
        internal static void Remove(Tween t) { _tweens.Remove(t); }

        static void EnsureComponent()
        {
            if (_component != null) return;
            var go = new GameObject("[DOTween]");
            Object.DontDestroyOnLoad(go);
            _component = go.AddComponent<DOTweenComponent>();
        }

        internal static void Clear(DOTweenComponent component)
        {
            if (component != _component) return;
            foreach (var t in _tweens) t.active = t.playing = false;
            _tweens.Clear();
        }

        // Advances every playing tween that is not nested in a sequence; killed tweens drop out.
        internal static void Step(float deltaTime)
        {
            foreach (var t in _tweens.ToArray())
                if (t.active && t.parent == null) t.Update(deltaTime);
            _tweens.RemoveAll(t => !t.active);
        }
    }

    internal class DOTweenComponent : MonoBehaviour
    {
        void Update() { DOTween.Step(Time.deltaTime); }
        // Tweens stop with the object that runs them (the engine was reset or the game quit).
        void OnDestroy() { DOTween.Clear(this); }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}
