using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Model.Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

// The game's frame machinery on the engine stand-in: UpdateableManager and JobsManager across frames, ComponentFactory,
// and a game coroutine waiting on WaitUntil.
public class FrameTests
{
    /// <summary>Records the calls the managers make.</summary>
    class Recorder : IUpdateable
    {
        public readonly List<string> Calls = new List<string>();
        public float Worked;
        public void MainUpdate() => Calls.Add("U");
        public void MainFixedUpdate() => Calls.Add("F");
        public void MainLateUpdate() => Calls.Add("L");
        public void WorkerUpdate(float deltaTime) { Calls.Add("W"); Worked += deltaTime; }
        public int Count(string call) => Calls.Count(c => c == call);
    }

    static readonly List<string> s_Logged = new List<string>();

    /// <summary>
    /// What a race scene gives the managers: the runtime initializers (JobsManager, EventProxy), a race in progress, the
    /// application's game manager (set as RRApplication.CreateManagers would) and the spline collision manager.
    /// </summary>
    static void InRace()
    {
        Fresh.Start();
        TimeManager.Unpause();
        s_Logged.Clear();
        Application.logMessageReceived -= Log;
        Application.logMessageReceived += Log;
        PlayerLoop.RunInitializers(typeof(JobsManager).Assembly, RuntimeInitializeLoadType.BeforeSceneLoad);
        StaticData.StartGameMode(EGameMode.Campaign);
        StaticData.GameModeData.IsInRace = true;
        var app = new GameObject("RRApplication");
        app.SetActive(false);
        RRApplication.Instance = app.AddComponent<RRApplication>();
        typeof(RRApplication).GetProperty("Game").SetValue(RRApplication.Instance, app.AddComponent<GameManager>());
        new GameObject("~SplineCollisionManager").AddComponent<SplineCollisionManager>();
    }

    static void Log(string message, string stackTrace, LogType type)
    {
        if (type != LogType.Log) s_Logged.Add(type + ": " + message);
    }

    [Fact]
    public void UpdateableManagerCallsMainUpdatesEachFrameUntilUnregistered()
    {
        InRace();
        // The race camera's OnRenderProxy fires the collision job, which applies the manager's pending removals.
        var camera = new GameObject("Camera");
        camera.AddComponent<Camera>();
        camera.AddComponent<OnRenderProxy>();
        var target = new Recorder();
        UpdateableManager.Register(target, EUpdateMode.MainUpdate);
        UpdateableManager.Register(target, EUpdateMode.MainFixedUpdate);
        UpdateableManager.Register(target, EUpdateMode.MainLateUpdate);

        PlayerLoop.RunFrames(60);

        Assert.Equal(60, target.Count("U"));
        Assert.Equal(60, target.Count("L"));
        Assert.InRange(target.Count("F"), 49, 50); // one second at the 0.02 s fixed step
        Assert.Equal(new[] { "U", "L" }, target.Calls.Take(2));

        UpdateableManager.Unregister(target);
        PlayerLoop.Frame(); // still called: removal waits for the frame's render
        int calls = target.Calls.Count;
        PlayerLoop.RunFrames(5);
        Assert.Equal(calls, target.Calls.Count);
        Assert.Empty(s_Logged);
    }

    [Fact]
    public void JobsManagerRunsWorkerAndTransformJobsOnceAdded()
    {
        InRace();
        var worker = new Recorder();
        UpdateableManager.Register(worker, EUpdateMode.MainUpdate);
        JobsManager.Register(worker, EUpdateOrder.Minimap, 1);
        // Shared update orders (below 15) run once for all players: another player id is put back to 0, with a warning.
        var shared = new Recorder();
        JobsManager.Register(shared, EUpdateOrder.CurvePosition, 2);
        // Props whose colliders come on register their transforms for the collidable transform job.
        var props = new[] { 1, 2, 3 }.Select(i =>
        {
            var p = new GameObject("cone" + i, typeof(BoxCollider)).AddComponent<PropCollidable>();
            p.transform.position = new Vector3(i, 0, 10 * i);
            p.SetCollider(true);
            return p;
        }).ToArray();
        Assert.True(props[0].GetComponent<BoxCollider>().enabled);

        PlayerLoop.RunFrames(10);

        // Registrations are applied at the end of the first frame, so jobs run from the second.
        Assert.Equal(9, worker.Count("W"));
        Assert.Equal(10, worker.Count("U"));
        Assert.Equal(9 / 60f, worker.Worked, 4);
        Assert.Equal(9, shared.Count("W"));
        Assert.Contains(s_Logged, m => m.Contains("Invalid player Id for CurvePosition"));
        foreach (var p in props) Assert.Equal(p.transform.position, p._transformAccess.position);

        // The first prop switched off leaves the job: the last one takes its slot and each job index still pairs a prop with
        // its own transform. The worker leaves on Unregister, at the end of the frame.
        props[0].SetCollider(false);
        JobsManager.Unregister(worker);
        PlayerLoop.Frame();
        Assert.False(props[0].GetComponent<BoxCollider>().enabled);
        int worked = worker.Count("W");
        PlayerLoop.RunFrames(3);
        Assert.Equal(worked, worker.Count("W"));
        foreach (var p in props.Skip(1)) Assert.Equal(p.transform.position, p._transformAccess.position);
    }

    [Fact]
    public void ComponentFactoryFindsTheSceneComponentOrCreatesOneUnderTheParent()
    {
        Fresh.Start();
        var parent = new GameObject("Track").transform;

        Assert.Null(ComponentFactory<SplineMaster>.Get());
        SplineMaster made = ComponentFactory<SplineMaster>.Get(parent);
        Assert.Equal("SplineMaster", made.name);
        Assert.Same(parent, made.transform.parent);
        Assert.Same(made, ComponentFactory<SplineMaster>.Get(null, true));
        Assert.Same(made, ComponentFactory<SplineMaster>.GetInHierarchy(parent));
        // An inactive one is not found, so another is made.
        made.gameObject.SetActive(false);
        Assert.NotSame(made, ComponentFactory<SplineMaster>.Get(parent));
    }

    [Fact]
    public void SplashWaitsUntilMainScenesAndPreloadAreDoneThenUnloadsItself()
    {
        Fresh.Start();
        StaticData.HasLoadedMainScenes = false;
        UIPreLoader.IsDone = false;
        CustomSplashScreen splash = null;
        Scenes.Register(HorizonScene.Title, scene => new GameObject("TitleRoot"));
        Scenes.Register(HorizonScene.Splash, scene =>
        {
            var go = new GameObject("Splash", typeof(Animator));
            splash = go.AddComponent<CustomSplashScreen>();
            splash.SplashAnimator = go.GetComponent<Animator>();
            splash.UICamera = new GameObject("UICamera");
        });
        SceneManager.LoadScene(HorizonScene.Splash);
        PlayerLoop.Frame();
        Assert.True(CustomSplashScreen.PlayingCustomSplash);

        PlayerLoop.RunFrames(5 * 60);
        Assert.True(splash.SplashAnimator.GetBool("splash_on"));
        Assert.Equal("title", SceneManager.GetActiveScene().name);
        Assert.True(CustomSplashScreen.PlayingCustomSplash); // still waiting

        StaticData.HasLoadedMainScenes = true;
        PlayerLoop.RunFrames(60);
        Assert.True(CustomSplashScreen.PlayingCustomSplash); // main scenes alone are not enough
        UIPreLoader.IsDone = true;
        Assert.True(PlayerLoop.RunUntil(() => !CustomSplashScreen.PlayingCustomSplash, 3 * 60));
        Assert.False(splash.SplashAnimator.GetBool("splash_on"));
        Assert.False(splash.UICamera.activeSelf);
        Assert.True(PlayerLoop.RunUntil(() => !SceneManager.GetSceneByName("splash").isLoaded, 2 * 60));
        Assert.True(SceneManager.GetSceneByName("title").isLoaded);
    }
}
