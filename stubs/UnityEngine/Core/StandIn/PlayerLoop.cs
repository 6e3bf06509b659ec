// Stand-in for the engine's player loop (engine API): start-up initializers, frames, MonoBehaviour messages, coroutines, Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Plays the engine's part. A frame: input, clock (FrameStep, default 1/60 s), scene loads asked for before, Start of behaviours
    /// enabled since (those enabled later in the frame start next frame; Update and LateUpdate wait for Start), FixedUpdate every
    /// Time.fixedDeltaTime of game time, Update, Invoke and coroutines, animators and animation events, LateUpdate, cameras' OnPreRender/OnPostRender,
    /// WaitForEndOfFrame coroutines, then the objects given to Destroy. An exception in a message is logged and the frame goes on.
    /// </summary>
    public static class PlayerLoop
    {
        internal enum WakeOn { Running, Frame, Seconds, EndOfFrame, Operation, Coroutine }

        sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationPause, OnApplicationQuit, OnPreRender, OnPostRender;
        }

        sealed class Invocation
        {
            public MonoBehaviour owner;
            public MethodInfo method;
            public double at;
            public int pass;
        }

        /// <summary>Unscaled seconds each frame lasts.</summary>
        public static float FrameStep { get; set; } = 1f / 60f;

        /// <summary>Set by Application.Quit; RunFrames and RunUntil stop after the frame.</summary>
        public static bool QuitRequested { get; private set; }

        static bool s_InFrame, s_QuitMessageDue, s_QuitSent;
        static int s_Pass;
        /// <summary>Behaviours between OnEnable and OnDisable, in the order they were enabled.</summary>
        static readonly LinkedList<MonoBehaviour> s_Live = new LinkedList<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Invocation> s_Invocations = new List<Invocation>();
        static readonly List<KeyValuePair<Object, double>> s_Destroys = new List<KeyValuePair<Object, double>>();
        static readonly List<Action> s_NextFrame = new List<Action>();
        static readonly List<Assembly> s_AfterSceneLoad = new List<Assembly>();
        static readonly Dictionary<Type, Messages> s_Messages = new Dictionary<Type, Messages>();

        // ---- start-up ----

        /// <summary>
        /// Runs the assembly's [RuntimeInitializeOnLoadMethod] methods of the phases before the first scene (SubsystemRegistration,
        /// AfterAssembliesLoaded, BeforeSplashScreen, BeforeSceneLoad); the AfterSceneLoad ones run when the next scene has loaded.
        /// </summary>
        public static void RunInitializers(Assembly assembly)
        {
            foreach (var phase in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                                          RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
                RunInitializers(assembly, phase);
            s_AfterSceneLoad.Add(assembly);
        }

        public static void RunInitializers(Assembly assembly, RuntimeInitializeLoadType phase)
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var type in types.Where(t => !t.ContainsGenericParameters))
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (attribute != null && attribute.loadType == phase && method.GetParameters().Length == 0) Call(null, method);
                }
        }

        internal static void RunAfterSceneLoadInitializers()
        {
            var assemblies = s_AfterSceneLoad.ToArray();
            s_AfterSceneLoad.Clear();
            foreach (var assembly in assemblies) RunInitializers(assembly, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        // ---- frames ----

        public static void Frame()
        {
            if (s_InFrame) throw new InvalidOperationException("PlayerLoop.Frame is already running.");
            s_InFrame = true;
            try
            {
                Input.StandInBeginFrame();
                // Each frame advances by exactly FrameStep whatever the wall clock shows, unlike
                // the engine, which measures each frame's real duration.
                Time.Advance(FrameStep);
                var actions = s_NextFrame.ToArray();
                s_NextFrame.Clear();
                foreach (var action in actions) Guard(action);
                SceneManager.ProcessOperations();
                RunStarts();
                while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time)
                {
                    Time.s_FixedTime += Time.fixedDeltaTime;
                    Time.s_InFixedStep = true;
                    try { Each(m => m.FixedUpdate); }
                    finally { Time.s_InFixedStep = false; }
                }
                RunStarts();
                Each(m => m.Update);
                Resume(false);
                Animator.UpdateGraphs();
                Animation.SendEvents();
                Each(m => m.LateUpdate);
                UI.LayoutGroup.LayoutAll();
                Render();
                Resume(true);
                ProcessDestroys();
                if (s_QuitMessageDue) SendApplicationQuit();
            }
            finally { s_InFrame = false; }
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++) Frame();
        }

        /// <summary>Runs frames until the condition holds (checked before each frame), at most maxFrames; answers the condition.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition() && !QuitRequested; i++) Frame();
            return condition();
        }

        /// <summary>Destroys every object (OnDisable/OnDestroy run), forgets scenes, coroutines and pending work, and sets the clock to zero.
        /// Scene builders and the build order stay registered.</summary>
        public static void Reset()
        {
            foreach (var co in s_Coroutines.ToArray()) End(co);
            foreach (var scene in SceneManager.AllScenes())
                foreach (var root in scene.roots.ToArray()) DestroyNow(root.gameObject);
            foreach (var obj in Object.s_Live.Values.ToArray()) DestroyNow(obj);
            foreach (var obj in Object.s_Live.Values.ToArray()) obj.MarkDestroyed();
            s_Live.Clear(); s_PendingStart.Clear(); s_Coroutines.Clear(); s_Invocations.Clear(); s_Destroys.Clear(); s_NextFrame.Clear();
            s_AfterSceneLoad.Clear();
            SceneManager.s_Assets.roots.Clear();
            SceneManager.Init();
            Time.Reset();
            QuitRequested = s_QuitMessageDue = s_QuitSent = false;
        }

        /// <summary>Application.Quit: OnApplicationQuit goes out at the end of the current frame (at once between frames).</summary>
        internal static void RequestQuit()
        {
            QuitRequested = true;
            if (s_InFrame) s_QuitMessageDue = true; else SendApplicationQuit();
        }

        public static void SendApplicationPause(bool paused)
        {
            foreach (var mb in s_Live.ToArray()) if (mb.m_Live) Call(mb, For(mb.GetType()).OnApplicationPause, paused);
        }

        public static void SendApplicationQuit()
        {
            s_QuitMessageDue = false;
            if (s_QuitSent) return;
            s_QuitSent = true;
            foreach (var mb in s_Live.ToArray()) if (mb.m_Live) Call(mb, For(mb.GetType()).OnApplicationQuit);
        }

        /// <summary>For other parts of the stand-in: work to do at the start of the next frame (completing a request, say).</summary>
        internal static void NextFrame(Action action) => s_NextFrame.Add(action);

        static void Guard(Action action)
        {
            try { action(); } catch (Exception e) { Debug.LogException(e); }
        }

        static void Each(Func<Messages, MethodInfo> message)
        {
            foreach (var mb in s_Live.ToArray())
                if (mb.m_Live && mb.m_Started) Call(mb, message(For(mb.GetType())));
        }

        /// <summary>Each enabled camera, lowest depth first, "renders": OnPreRender then OnPostRender of the behaviours on its object.</summary>
        static void Render()
        {
            foreach (var camera in Camera.allCameras.OrderBy(c => c.depth))
            {
                var scripts = camera.GetComponents<MonoBehaviour>();
                foreach (var mb in scripts) if (mb.m_Live) Call(mb, For(mb.GetType()).OnPreRender);
                foreach (var mb in scripts) if (mb.m_Live) Call(mb, For(mb.GetType()).OnPostRender);
            }
        }

        /// <summary>Start (a coroutine when it returns IEnumerator) for behaviours enabled since the last pass, once each.</summary>
        static void RunStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                var batch = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                foreach (var mb in batch)
                {
                    if (mb.m_Started || !mb.m_Live || DestroyDue(mb)) continue;
                    mb.m_Started = true;
                    if (Call(mb, For(mb.GetType()).Start) is IEnumerator routine && mb.m_Live) StartCoroutine(mb, routine, null);
                }
            }
        }

        // ---- messages ----

        static Messages For(Type type)
        {
            if (!s_Messages.TryGetValue(type, out var m))
                s_Messages[type] = m = new Messages
                {
                    Awake = FindMethod(type, "Awake"), OnEnable = FindMethod(type, "OnEnable"), Start = FindMethod(type, "Start"),
                    Update = FindMethod(type, "Update"), LateUpdate = FindMethod(type, "LateUpdate"), FixedUpdate = FindMethod(type, "FixedUpdate"),
                    OnDisable = FindMethod(type, "OnDisable"), OnDestroy = FindMethod(type, "OnDestroy"),
                    OnApplicationPause = FindMethod(type, "OnApplicationPause", typeof(bool)), OnApplicationQuit = FindMethod(type, "OnApplicationQuit"),
                    OnPreRender = FindMethod(type, "OnPreRender"), OnPostRender = FindMethod(type, "OnPostRender"),
                };
            return m;
        }

        /// <summary>An instance method of the script's classes, of any access, the most derived first.</summary>
        internal static MethodInfo FindMethod(Type type, string name, params Type[] parameters)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                var method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                if (method != null && !method.IsGenericMethodDefinition) return method;
            }
            return null;
        }

        static object Call(object target, MethodInfo method, params object[] args)
        {
            if (method == null) return null;
            try { return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        internal static bool SendMessage(MonoBehaviour mb, string methodName)
        {
            var method = FindMethod(mb.GetType(), methodName);
            Call(mb, method);
            return method != null;
        }

        // ---- activation ----

        /// <summary>Awake (once) and OnEnable (when enabled), if the behaviour's object is active in a loaded scene.</summary>
        internal static void Wake(MonoBehaviour mb)
        {
            if (mb.m_Dying || !mb.gameObject.activeInHierarchy) return;
            if (!mb.m_Awoken) { mb.m_Awoken = true; Call(mb, For(mb.GetType()).Awake); }
            if (!mb.m_Enabled || mb.m_Live || mb.m_Dying || !mb.gameObject.activeInHierarchy) return;
            mb.m_Live = true;
            mb.m_Node = s_Live.AddLast(mb);
            if (!mb.m_Started) s_PendingStart.Add(mb);
            Call(mb, For(mb.GetType()).OnEnable);
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_Live) return;
            mb.m_Live = false;
            s_Live.Remove(mb.m_Node);
            mb.m_Node = null;
            Call(mb, For(mb.GetType()).OnDisable);
        }

        internal static void WakeAsset(ScriptableObject so)
        {
            var m = For(so.GetType());
            Call(so, m.Awake);
            Call(so, m.OnEnable);
        }

        /// <summary>After SetActive, a parent change or a scene load: Awake/OnEnable or OnDisable down the tree, as its activity changed.
        /// Deactivation stops the coroutines of its behaviours.</summary>
        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            bool active = go.activeInHierarchy;
            if (active && !wasActive) Activate(go);
            else if (!active && wasActive) Deactivate(go);
        }

        static void Activate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray()) if (c is MonoBehaviour mb) Wake(mb);
            foreach (var child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf && child.gameObject.activeInHierarchy) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray()) if (c is MonoBehaviour mb) { Disable(mb); StopAll(mb); } else if (c is Animator a) a.Deactivated();
            foreach (var child in go.transform.m_Children.ToArray()) Deactivate(child.gameObject);
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if ((object)obj == null || obj.m_Dying) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            s_Destroys.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + Math.Max(delay, 0f)));
        }

        /// <summary>Given to Destroy this frame (itself, its object or a parent): the engine never starts such a behaviour.</summary>
        static bool DestroyDue(MonoBehaviour mb)
        {
            foreach (var d in s_Destroys)
                if (d.Value <= Time.s_Time && (d.Key == mb || d.Key is GameObject go && mb.transform.IsChildOf(go.transform))) return true;
            return false;
        }

        static void ProcessDestroys()
        {
            while (true)
            {
                var due = s_Destroys.Where(d => d.Value <= Time.s_Time).ToArray();
                if (due.Length == 0) return;
                s_Destroys.RemoveAll(d => d.Value <= Time.s_Time);
                foreach (var d in due) DestroyNow(d.Key);
            }
        }

        /// <summary>OnDisable then OnDestroy (for behaviours that had their Awake), then the object compares equal to null.</summary>
        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Dying) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyTree(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    c.m_Dying = true;
                    if (c is MonoBehaviour mb) Farewell(mb);
                    c.m_GameObject.m_Components.Remove(c);
                    c.MarkDestroyed();
                    break;
                case ScriptableObject so:
                    so.m_Dying = true;
                    Call(so, For(so.GetType()).OnDisable);
                    Call(so, For(so.GetType()).OnDestroy);
                    so.MarkDestroyed();
                    break;
                default:
                    obj.MarkDestroyed();
                    break;
            }
        }

        static void Farewell(MonoBehaviour mb)
        {
            Disable(mb);
            StopAll(mb);
            if (mb.m_Awoken) Call(mb, For(mb.GetType()).OnDestroy);
        }

        static void DestroyTree(GameObject root)
        {
            var tree = new List<GameObject>();
            Collect(root.transform, tree);
            foreach (var go in tree) { go.m_Dying = true; foreach (var c in go.m_Components) c.m_Dying = true; }
            foreach (var go in tree) foreach (var c in go.m_Components.ToArray()) if (c is MonoBehaviour mb) { Disable(mb); StopAll(mb); }
            foreach (var go in tree) foreach (var c in go.m_Components.ToArray()) if (c is MonoBehaviour mb && mb.m_Awoken) Call(mb, For(mb.GetType()).OnDestroy);
            var t = root.transform;
            (t.m_Parent != null ? t.m_Parent.m_Children : root.m_Scene.roots).Remove(t);
            t.m_Parent = null;
            foreach (var go in tree) { foreach (var c in go.m_Components) c.MarkDestroyed(); go.MarkDestroyed(); }
        }

        static void Collect(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObject);
            foreach (var child in t.m_Children) Collect(child, into);
        }

        // ---- coroutines and Invoke ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.m_Dying || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = New(owner, routine, name);
            Step(co);
            return co;
        }

        static Coroutine New(MonoBehaviour owner, IEnumerator routine, string name)
        {
            var co = new Coroutine { m_Owner = owner, m_Routine = routine, m_Name = name, m_Pass = s_Pass, m_Frame = Time.s_FrameCount };
            owner.m_Coroutines.Add(co);
            s_Coroutines.Add(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            if (co.m_Running || co.m_Done) return;
            co.m_Running = true;
            try { Run(co); }
            finally { co.m_Running = false; }
        }

        /// <summary>
        /// Runs to the next yield. null (or anything unknown): next frame, after Update. WaitForSeconds: once the game time has passed.
        /// WaitForEndOfFrame: after LateUpdate. AsyncOperation: once done. Coroutine or IEnumerator (CustomYieldInstruction included):
        /// when that one ends, at once if it already has.
        /// </summary>
        static void Run(Coroutine co)
        {
            while (!co.m_Done)
            {
                co.m_Wake = WakeOn.Running;
                bool more;
                try { more = co.m_Routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (co.m_Done) return;
                if (!more) { Finish(co); return; }
                co.m_Pass = s_Pass;
                co.m_Frame = Time.s_FrameCount;
                switch (co.m_Routine.Current)
                {
                    case WaitForSeconds wait:
                        co.m_Wake = WakeOn.Seconds;
                        co.m_At = Time.s_Time + wait.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.m_Wake = WakeOn.EndOfFrame;
                        return;
                    case AsyncOperation operation:
                        if (operation.isDone) continue;
                        co.m_Wake = WakeOn.Operation;
                        co.m_Operation = operation;
                        return;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        WaitFor(co, other);
                        return;
                    case IEnumerator nested:
                        var child = New(co.m_Owner, nested, null);
                        co.m_NestedChild = child;
                        Step(child);
                        if (child.m_Done) { co.m_NestedChild = null; continue; }
                        WaitFor(co, child);
                        return;
                    default:
                        co.m_Wake = WakeOn.Frame;
                        return;
                }
            }
        }

        static void WaitFor(Coroutine co, Coroutine other)
        {
            co.m_Wake = WakeOn.Coroutine;
            co.m_WaitingOn = other;
            (other.m_Waiters ?? (other.m_Waiters = new List<Coroutine>())).Add(co);
        }

        static void End(Coroutine co)
        {
            co.m_Done = true;
            co.m_Owner.m_Coroutines.Remove(co);
        }

        static void Finish(Coroutine co)
        {
            End(co);
            if (co.m_Waiters == null) return;
            foreach (var waiter in co.m_Waiters.ToArray())
                if (!waiter.m_Done && waiter.m_Wake == WakeOn.Coroutine && waiter.m_WaitingOn == co)
                {
                    waiter.m_WaitingOn = waiter.m_NestedChild = null;
                    Step(waiter);
                }
        }

        /// <summary>Stops it and the IEnumerator it runs nested; a coroutine waiting on it goes on next frame.</summary>
        internal static void Stop(Coroutine co)
        {
            if (co.m_Done) return;
            End(co);
            if (co.m_NestedChild != null) Stop(co.m_NestedChild);
            if (co.m_Waiters == null) return;
            foreach (var waiter in co.m_Waiters)
                if (!waiter.m_Done && waiter.m_WaitingOn == co) { waiter.m_WaitingOn = null; waiter.m_Wake = WakeOn.Frame; }
        }

        static void StopAll(MonoBehaviour mb)
        {
            foreach (var co in mb.m_Coroutines.ToArray()) Stop(co);
        }

        internal static void Invoke(MonoBehaviour owner, string methodName, float time)
        {
            var method = FindMethod(owner.GetType(), methodName);
            if (method == null) { Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called."); return; }
            s_Invocations.Add(new Invocation { owner = owner, method = method, at = Time.s_Time + time, pass = s_Pass });
        }

        /// <summary>One pass over what waits: invocations and coroutines due (after Update), or the end-of-frame coroutines.</summary>
        static void Resume(bool endOfFrame)
        {
            int pass = ++s_Pass;
            if (!endOfFrame)
                foreach (var call in s_Invocations.ToArray())
                    if (call.pass < pass && Time.s_Time >= call.at)
                    {
                        s_Invocations.Remove(call);
                        if (!call.owner.m_Dying) Call(call.owner, call.method);
                    }
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.m_Done || co.m_Running || co.m_Pass >= pass) continue;
                bool due;
                switch (co.m_Wake)
                {
                    case WakeOn.EndOfFrame: due = endOfFrame; break;
                    case WakeOn.Frame: due = !endOfFrame && co.m_Frame < Time.s_FrameCount; break;
                    case WakeOn.Seconds: due = !endOfFrame && Time.s_Time >= co.m_At; break;
                    case WakeOn.Operation: due = !endOfFrame && co.m_Operation.isDone; break;
                    default: due = false; break;
                }
                if (due) Step(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }
    }
}
