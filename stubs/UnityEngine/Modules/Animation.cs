// Stand-in for UnityEngine's animation types (engine API): Animator with its parameter table and current states, legacy Animation with timed states, clips.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }
    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class Motion : Object { }

    /// <summary>Its length comes from the curves set on it (there is no clip data).</summary>
    public sealed class AnimationClip : Motion
    {
        public float length { get; private set; }
        public float frameRate { get; set; } = 60f;
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool isLooping { get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; } }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath, m_Name;
        internal float m_NormalizedTime, m_Length, m_Speed;

        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_FullPath || h == m_Name; }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
    }

    /// <summary>
    /// Parameters are kept in a table (triggers as bools). There is no controller graph: the current state of a layer is the one last
    /// Played (none until then); its normalized time advances in Update(deltaTime) over a length of one second, as an empty state's.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        private readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool isInitialized { get { return isActiveAndEnabled; } }

        /// <summary>FNV-1a of the name: the same name always gives the same id.</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? "")) h = (h ^ b) * 16777619;
            return (int)h;
        }

        private T Get<T>(int id) { object v; return m_Params.TryGetValue(id, out v) && v is T ? (T)v : default(T); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public void SetBool(int id, bool value) { m_Params[id] = value; }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public float GetFloat(int id) { return Get<float>(id); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public void SetFloat(int id, float value) { m_Params[id] = value; }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public int GetInteger(int id) { return Get<int>(id); }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public void SetInteger(int id, int value) { m_Params[id] = value; }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetTrigger(int id) { m_Params[id] = true; }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Params[id] = false; }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }

        /// <summary>"Layer.State" or "State" (taken as on the base layer).</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int dot = stateName.LastIndexOf('.');
            Enter(StringToHash(dot >= 0 ? stateName : "Base Layer." + stateName), StringToHash(stateName.Substring(dot + 1)), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { Enter(stateNameHash, stateNameHash, layer, normalizedTime); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateName, layer, normalizedTimeOffset); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateHashName, layer, normalizedTimeOffset); }

        /// <summary>A state already playing keeps its time unless one is given; a new state starts at 0.</summary>
        private void Enter(int fullPath, int name, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            AnimatorStateInfo cur;
            bool same = m_States.TryGetValue(layer, out cur) && (cur.m_Name == name || cur.m_FullPath == fullPath);
            float t = float.IsNegativeInfinity(normalizedTime) ? (same ? cur.m_NormalizedTime : 0f) : normalizedTime;
            m_States[layer] = new AnimatorStateInfo { m_FullPath = fullPath, m_Name = name, m_NormalizedTime = t, m_Length = 1f, m_Speed = 1f };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info;
            return m_States.TryGetValue(layerIndex, out info) ? info : new AnimatorStateInfo { m_Length = 1f, m_Speed = 1f };
        }

        public void Update(float deltaTime)
        {
            foreach (var layer in new List<int>(m_States.Keys))
            {
                var s = m_States[layer];
                s.m_NormalizedTime += deltaTime * speed * s.m_Speed / s.m_Length;
                m_States[layer] = s;
            }
        }
    }

    /// <summary>Base of engine-owned references (AnimationState); compares by reference.</summary>
    public class TrackedReference
    {
        protected TrackedReference() { }
        public static bool operator ==(TrackedReference x, TrackedReference y) { return ReferenceEquals(x, y); }
        public static bool operator !=(TrackedReference x, TrackedReference y) { return !ReferenceEquals(x, y); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public static implicit operator bool(TrackedReference exists) { return !ReferenceEquals(exists, null); }
    }

    /// <summary>
    /// A clip's playback in an Animation. Time runs on the unscaled clock while enabled; a clip that neither loops nor clamps forever
    /// stops (and rewinds) once it runs past its end, so a zero-length placeholder clip plays for the frame it started in.
    /// </summary>
    public sealed class AnimationState : TrackedReference
    {
        private readonly Animation m_Owner;
        private bool m_Enabled;
        private float m_Time, m_Stamp, m_Speed = 1f;

        internal AnimationState(Animation owner, AnimationClip clip, string name) { m_Owner = owner; this.clip = clip; this.name = name; }

        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public float weight { get; set; } = 1f;
        public int layer { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        private static float Now { get { return Time.unscaledTime; } }
        private void Rebase() { m_Time = time; m_Stamp = Now; }

        public float speed { get { return m_Speed; } set { Rebase(); m_Speed = value; } }
        public float time { get { return m_Enabled ? m_Time + (Now - m_Stamp) * m_Speed : m_Time; } set { m_Time = value; m_Stamp = Now; } }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }

        public bool enabled
        {
            get
            {
                if (m_Enabled && Finished()) { m_Enabled = false; m_Time = 0f; }
                return m_Enabled;
            }
            set { bool unused = enabled; Rebase(); m_Enabled = value; }
        }

        private bool Finished()
        {
            WrapMode mode = wrapMode != WrapMode.Default ? wrapMode : clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : m_Owner.wrapMode;
            if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever) return false;
            float t = time;
            return m_Speed > 0f ? t > length : m_Speed < 0f && t < 0f;
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> m_States = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }
        public AnimationCullingType cullingType { get; set; }

        public AnimationState this[string name] { get { return m_States.Find(s => s.name == name); } }
        public bool isPlaying { get { return m_States.Exists(s => s.enabled); } }
        public bool IsPlaying(string name) { var s = this[name]; return s != null && s.enabled; }
        public AnimationClip GetClip(string name) { var s = this[name]; return s != null ? s.clip : null; }

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            m_States.Add(new AnimationState(this, clip, newName));
        }

        public void RemoveClip(string clipName) { m_States.RemoveAll(s => s.name == clipName); }

        /// <summary>Plays the default clip.</summary>
        public bool Play()
        {
            if (clip == null) return false;
            if (this[clip.name] == null) AddClip(clip, clip.name);
            return Play(clip.name);
        }

        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

        /// <summary>Stops the other states of the layer (or all) and plays from the state's current time.</summary>
        public bool Play(string animation, PlayMode mode)
        {
            var state = this[animation];
            if (state == null) return false;
            foreach (var s in m_States)
                if (s != state && (mode == PlayMode.StopAll || s.layer == state.layer)) { s.enabled = false; s.time = 0f; }
            state.enabled = true;
            return true;
        }

        public void CrossFade(string animation) { CrossFade(animation, 0.3f); }
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public void Stop() { foreach (var s in m_States) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { var s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
        public void Rewind() { foreach (var s in m_States) s.time = 0f; }
        public void Rewind(string name) { var s = this[name]; if (s != null) s.time = 0f; }
        public IEnumerator GetEnumerator() { return m_States.ToArray().GetEnumerator(); }
    }
}
