// Stand-in for UnityEngine's animation types (engine API): Animator with its parameter table, current states and a controller's state graph,
// legacy Animation with timed states, clips with their events; the controller asset the host builds is UnityEngine.StandIn.AnimatorController.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }
    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class Motion : Object { }

    /// <summary>Its length comes from the curves set on it (there is no clip data; of the curves, only objects' m_IsActive animates here).</summary>
    public sealed class AnimationClip : Motion
    {
        private readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
        private readonly List<KeyValuePair<string, AnimationCurve>> m_Active = new List<KeyValuePair<string, AnimationCurve>>();

        public float length { get; private set; }
        public float frameRate { get; set; } = 60f;
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool isLooping { get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; } }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            if (curve != null && curve.length > 0) length = Mathf.Max(length, curve[curve.length - 1].time);
            if (curve != null && type == typeof(GameObject) && propertyName == "m_IsActive") m_Active.Add(new KeyValuePair<string, AnimationCurve>(relativePath, curve));
        }

        /// <summary>The objects at the curves' paths under the animated object are shown or hidden by their m_IsActive at the time (clip seconds).</summary>
        internal void Sample(GameObject target, float time)
        {
            foreach (var curve in m_Active)
            {
                Transform animated = curve.Key == "" ? target.transform : target.transform.Find(curve.Key);
                if (animated != null) animated.gameObject.SetActive(curve.Value.Evaluate(time) != 0f);
            }
        }

        public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); m_Events.Sort((a, b) => a.time.CompareTo(b.time)); }

        /// <summary>Sends the events whose time lies in (from, to] (clip seconds; a looping clip repeats them every length) to the object.</summary>
        internal void SendEvents(GameObject target, float from, float to, bool loop)
        {
            if (m_Events.Count == 0 || to <= from || target == null) return;
            int first = loop && length > 0f ? Mathf.FloorToInt(from / length) : 0, last = loop && length > 0f ? Mathf.FloorToInt(to / length) : 0;
            for (int k = first; k <= last; k++)
                foreach (var evt in m_Events.ToArray())
                {
                    float t = k * length + evt.time;
                    if (t > from && t <= to) evt.Send(target, this);
                }
        }
    }

    /// <summary>A named call a clip makes at its time, to the behaviours of the animated object (private methods too, as SendMessage).</summary>
    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }

        /// <summary>Each behaviour of the object with a method of that name taking nothing.</summary>
        internal void Send(GameObject target, AnimationClip clip)
        {
            bool received = false;
            foreach (var mb in target.GetComponents<MonoBehaviour>())
            {
                MethodInfo method = PlayerLoop.FindMethod(mb.GetType(), functionName);
                if (method == null) continue;
                received = true;
                try { method.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null); }
                catch (Exception e) { Debug.LogException(e); }
            }
            if (!received) Debug.LogError("'" + target.name + "' AnimationEvent '" + functionName + "' on animation '" + clip.name + "' has no receiver! Are you missing a component?");
        }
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
    /// Parameters are kept in a table (triggers as bools). Without a controller graph the current state of a layer is the one last
    /// Played (none until then); its normalized time advances in Update(deltaTime) over a length of one second, as an empty state's.
    /// With a StandIn.AnimatorController (base layer only), the player loop updates it each frame after the coroutines: the default
    /// state is entered when it first runs (again after the object was deactivated, which also forgets the parameters), a Play or a
    /// transition whose parameter is set (a trigger is used up) goes to its state, a transition without one at the end of the state;
    /// the states' behaviours get OnStateExit/OnStateEnter/OnStateUpdate, the clip's events are sent as its time passes them and
    /// its m_IsActive curves show or hide their objects.
    /// </summary>
    public class Animator : Behaviour
    {
        private static readonly List<Animator> s_Graphs = new List<Animator>();
        private readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        private readonly HashSet<int> m_Triggers = new HashSet<int>();
        private readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();
        private RuntimeAnimatorController m_Controller;
        private AnimatorController.State m_Current, m_Pending;
        private float m_PendingTime;
        private bool m_Restart = true;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; m_Current = null; m_Restart = true; if (value is AnimatorController && !s_Graphs.Contains(this)) s_Graphs.Add(this); }
        }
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
        public void SetTrigger(int id) { m_Params[id] = true; m_Triggers.Add(id); }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Params[id] = false; m_Triggers.Remove(id); }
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
            var graph = m_Controller as AnimatorController;
            if (graph != null)
            {
                m_Pending = graph.Find(fullPath, name);
                m_PendingTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
                if (m_Pending == null) Debug.LogWarning("Animator.GotoState: State could not be found");
                return;
            }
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
            var graph = m_Controller as AnimatorController;
            if (graph != null) { Step(graph, deltaTime); return; }
            foreach (var layer in new List<int>(m_States.Keys))
            {
                var s = m_States[layer];
                s.m_NormalizedTime += deltaTime * speed * s.m_Speed / s.m_Length;
                m_States[layer] = s;
            }
        }

        /// <summary>The player loop, after the coroutines: the animators with a graph on active objects, by the frame's game time.</summary>
        internal static void UpdateGraphs()
        {
            s_Graphs.RemoveAll(a => a == null);
            foreach (var animator in s_Graphs.ToArray())
                if (animator != null && animator.isActiveAndEnabled)
                    try { animator.Update(Time.deltaTime); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Its object was deactivated: the graph starts again from the default state, with its parameters forgotten.</summary>
        internal void Deactivated()
        {
            if (!(m_Controller is AnimatorController)) return;
            m_Params.Clear(); m_Triggers.Clear(); m_Pending = null; m_Restart = true;
        }

        private void Step(AnimatorController graph, float deltaTime)
        {
            if (m_Restart) { m_Restart = false; m_Current = null; if (m_Pending == null) { m_Pending = graph.DefaultState; m_PendingTime = 0f; } }
            if (m_Pending != null) { var to = m_Pending; m_Pending = null; Switch(to, m_PendingTime); return; }
            if (m_Current == null) return;
            var info = m_States[0];
            float from = info.m_NormalizedTime * info.m_Length;
            info.m_Speed = m_Current.speedParameter != null && m_Params.ContainsKey(StringToHash(m_Current.speedParameter)) ? GetFloat(m_Current.speedParameter) : 1f;
            info.m_NormalizedTime += deltaTime * speed * info.m_Speed / info.m_Length;
            m_States[0] = info;
            if (m_Current.motion != null) { m_Current.motion.Sample(gameObject, info.m_NormalizedTime * info.m_Length); m_Current.motion.SendEvents(gameObject, from, info.m_NormalizedTime * info.m_Length, m_Current.motion.isLooping); }
            foreach (var behaviour in m_Current.behaviours.ToArray()) behaviour.OnStateUpdate(this, info, 0);
            foreach (var transition in m_Current.transitions)
            {
                bool unset = transition.Key != null && transition.Key.StartsWith("!");
                int id = transition.Key != null ? StringToHash(unset ? transition.Key.Substring(1) : transition.Key) : 0;
                if (transition.Key != null ? GetBool(id) == unset : info.m_NormalizedTime < 1f) continue;
                if (m_Triggers.Remove(id)) m_Params[id] = false;
                Switch(graph.Find(StringToHash("Base Layer." + transition.Value), StringToHash(transition.Value)), 0f);
                return;
            }
        }

        /// <summary>OnStateExit of the state left, then the new state starts (its events at 0 go out) and OnStateEnter of its behaviours.</summary>
        private void Switch(AnimatorController.State to, float normalizedTime)
        {
            if (m_Current != null) foreach (var behaviour in m_Current.behaviours.ToArray()) behaviour.OnStateExit(this, m_States[0], 0);
            m_Current = to;
            var info = new AnimatorStateInfo { m_FullPath = StringToHash("Base Layer." + to.name), m_Name = StringToHash(to.name), m_NormalizedTime = normalizedTime, m_Length = to.length, m_Speed = 1f };
            m_States[0] = info;
            if (to.motion != null) { to.motion.Sample(gameObject, normalizedTime * to.length); to.motion.SendEvents(gameObject, -1e-6f, normalizedTime * to.length, false); }
            foreach (var behaviour in to.behaviours.ToArray()) behaviour.OnStateEnter(this, info, 0);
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
        private float m_Time, m_Stamp, m_Speed = 1f, m_EventTime = -1e-6f;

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
        public float time { get { return m_Enabled ? m_Time + (Now - m_Stamp) * m_Speed : m_Time; } set { m_Time = value; m_Stamp = Now; m_EventTime = value - 1e-6f; } }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }

        public bool enabled
        {
            get
            {
                if (m_Enabled && Finished()) { SendEvents(); m_Enabled = false; m_Time = 0f; m_EventTime = -1e-6f; }
                return m_Enabled;
            }
            set { bool unused = enabled; Rebase(); m_Enabled = value; }
        }

        private WrapMode Mode { get { return wrapMode != WrapMode.Default ? wrapMode : clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : m_Owner.wrapMode; } }
        private bool Loops { get { return Mode == WrapMode.Loop || Mode == WrapMode.PingPong; } }

        private bool Finished()
        {
            if (Loops || Mode == WrapMode.ClampForever) return false;
            float t = time;
            return m_Speed > 0f ? t > length : m_Speed < 0f && t < 0f;
        }

        /// <summary>While it plays forward, the clip's events that its time passed since the last call (up to its end when it stops there).</summary>
        internal void SendEvents()
        {
            if (!m_Enabled || clip == null) return;
            float t = Loops ? time : Mathf.Min(time, length);
            clip.SendEvents(m_Owner.gameObject, m_EventTime, t, Loops);
            m_EventTime = Mathf.Max(m_EventTime, t);
        }
    }

    /// <summary>Legacy animation; the player loop sends the events of the clips it plays on active objects after the coroutines.</summary>
    public sealed class Animation : Behaviour, IEnumerable
    {
        private static readonly List<Animation> s_Playing = new List<Animation>();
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
            if (!s_Playing.Contains(this)) s_Playing.Add(this);
            return true;
        }

        internal static void SendEvents()
        {
            s_Playing.RemoveAll(a => a == null);
            foreach (var animation in s_Playing.ToArray())
                if (animation != null && animation.isActiveAndEnabled)
                    foreach (var state in animation.m_States.ToArray())
                        try { state.SendEvents(); } catch (Exception e) { Debug.LogException(e); }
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

namespace UnityEngine.StandIn
{
    /// <summary>
    /// What an animator controller asset holds, built by whoever plays the engine's part (the editor builds it in the engine): the
    /// states of the base layer, the first added the default one, each with its length (its clip's, when it has one), the states
    /// that follow it and its behaviours.
    /// </summary>
    public sealed class AnimatorController : RuntimeAnimatorController
    {
        private readonly List<State> m_States = new List<State>();

        public sealed class State
        {
            internal readonly string name;
            private readonly float m_Length;
            internal readonly List<KeyValuePair<string, string>> transitions = new List<KeyValuePair<string, string>>();
            internal readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();

            internal State(string name, float length) { this.name = name; m_Length = length; }

            /// <summary>Its clip: the state's length, and the events sent to the animated object as its time passes them.</summary>
            public AnimationClip motion { get; set; }
            /// <summary>A float parameter that multiplies the state's speed once it is set.</summary>
            public string speedParameter { get; set; }
            internal float length { get { return motion != null && motion.length > 0f ? motion.length : m_Length; } }

            /// <summary>Goes on to the state named when the parameter (a trigger or a bool) is set (when "!name" is unset), or without one at the end of this state.</summary>
            public State Then(string state, string parameter = null) { transitions.Add(new KeyValuePair<string, string>(parameter, state)); return this; }

            public State With(StateMachineBehaviour behaviour) { behaviours.Add(behaviour); return this; }
        }

        /// <summary>A state lasting the given seconds unless a clip gives its length.</summary>
        public State AddState(string name, float length = 1f)
        {
            var state = new State(name, length);
            m_States.Add(state);
            return state;
        }

        internal State DefaultState { get { return m_States.Count > 0 ? m_States[0] : null; } }

        internal State Find(int fullPath, int name)
        {
            return m_States.Find(s => Animator.StringToHash("Base Layer." + s.name) == fullPath || Animator.StringToHash(s.name) == name);
        }
    }
}
