using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Platform.Pc;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.Platform.Steam;
using Branevia.UI.Base;
using Branevia.UI.Base.Config;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The start chain as the host runs it, from a fresh process state; and the state behind Steam's launch check.</summary>
static class Chain
{
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    /// <summary>Fresh engine and game state: what a new process starts with.</summary>
    public static void Reset()
    {
        Fresh.Start();
        SteamAPI.Shutdown();
        PlatformManagerSteam.SteamApiReady = false;
        UIPreLoader.IsDone = false;
        CustomSplashScreen.PlayingCustomSplash = false;
        StaticData.HasLoadedMainScenes = false;
        InputHandler.ToggleInput(true);
        typeof(UIStarter).GetField("_hasStarted", Private).SetValue(null, false);
        typeof(UIStarter).GetField("_firstTimeInitializationDone", Private).SetValue(null, false);
        typeof(UserProfilePersistence).GetField("m_instance", Private).SetValue(null, null);
        for (int layer = 0; layer < UIManager.LayerCount; layer++) UIManager.Instance.DisableLayer(layer);
        UIStateManager.ClearStack();
    }

    /// <summary>
    /// A fresh start as the host makes it: the start and race scenes registered, the initializers run and "splash" asked for; a restart keeps
    /// the last run's saves.
    /// </summary>
    public static void Start(bool keepSaves = false)
    {
        string saves = Application.persistentDataPath;
        Reset();
        if (keepSaves) Environment.SetEnvironmentVariable("UNITY_STANDIN_PERSISTENT_DATA_PATH", saves);
        StartScenes.Register();
        RaceScene.RegisterAll();
        PlayerLoop.RunInitializers(typeof(InputHandler).Assembly);
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Steam's launch check refuses on this machine (the run ends there); a test of what lies behind it goes on as the game would
    /// had it passed: the rest of PlatformManagerSteam.Initialize (SteamAPI.Init) and of the PcInputPlatform constructor (the
    /// user's Steam ID, then the local users).
    /// </summary>
    public static PcInputPlatform PassLaunchCheck()
    {
        InputHandler.CreateInstance();
        var platform = (PcInputPlatform)InputHandler.Instance.Platform;
        typeof(PlatformManagerSteam).GetField("_isInitialized", Private).SetValue(PlatformManagerSteam.Instance, SteamAPI.Init());
        PlatformManagerSteam.SteamApiReady = true;
        typeof(PcInputPlatform).GetField("_connectedToSteam", Private).SetValue(platform, true);
        typeof(PcInputPlatform).GetField("_steamId", Private).SetValue(null, SteamUser.GetSteamID().m_SteamID);
        platform.LoadUsers();
        return platform;
    }

    /// <summary>The start chain up to the launch check, then behind it on to the title screen, ready for a key.</summary>
    public static TitleViewModel ToTitle(bool keepSaves = false)
    {
        Start(keepSaves);
        PlayerLoop.RunUntil(() => PlayerLoop.QuitRequested, 600);
        PassLaunchCheck();
        // The check's quit freed the jobs manager's arrays (its OnApplicationQuit); a run whose check passed keeps a live one.
        UnityEngine.Object.DestroyImmediate(Branevia.HorizonChase.Jobs.JobsManager.Instance.gameObject);
        typeof(Branevia.HorizonChase.Jobs.JobsManager).GetMethod("CreateInstance", Private).Invoke(null, null);
        Run(() => GameObject.Find("UIRoot") != null, 2); // the UI scene the title asked for loads in the frame after the check
        var title = GameObject.Find("UIRoot").GetComponentInChildren<TitleViewModel>(true);
        Assert.True(Run(() => TopState == "TITLE" && title.AllScenesLoaded.Value && !CustomSplashScreen.PlayingCustomSplash));
        return title;
    }

    /// <summary>Frames until the condition holds, at most max; goes on after a quit request (tests behind the launch check).</summary>
    public static bool Run(Func<bool> until, int max = 600)
    {
        for (int i = 0; i < max && !until(); i++) PlayerLoop.Frame();
        return until();
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) PlayerLoop.Frame();
    }

    public static string TopState => UIManager.Instance.OrderedStates[0];

    /// <summary>A screen for the state, unless the host's UI scene already has one (null then).</summary>
    public static GameObject Screen(Transform parent, int layer, string state)
    {
        bool shown = GameObject.Find("UIRoot").GetComponentsInChildren<ViewConfiguration>(true).Any(view => view.ShowOnStateList.Contains(state));
        return shown ? null : StartScenes.View(parent, layer, state);
    }
}

public class BootTests
{
    [Fact]
    public void StartChain_LoadsSplashTitleAndUI_ThenTheLaunchCheckRefuses()
    {
        Chain.Start();
        var errors = new List<string>();
        Application.LogCallback onLog = (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };
        Application.logMessageReceived += onLog;
        try { PlayerLoop.RunUntil(() => PlayerLoop.QuitRequested, 600); }
        finally { Application.logMessageReceived -= onLog; }

        Assert.True(PlayerLoop.QuitRequested);
        Assert.Contains("[Steamworks.NET] Application should be reinitialized!", errors);
        foreach (var scene in new[] { "splash", "title" }) Assert.True(SceneManager.GetSceneByName(scene).isLoaded, scene);
        // The title's UIStarter reached the check as it woke; the UI scene its LoadUIScene asked for would load in the next frame.
        Assert.True(SceneManager.GetSceneByName("UI").IsValid());
        Assert.Equal("title", SceneManager.GetActiveScene().name);
        Assert.IsType<PcInputPlatform>(InputHandler.Instance.Platform);
        Assert.False(PlatformManagerSteam.Instance.IsInitialized());
    }

    [Fact]
    public void TitleScreen_KeyPressClaimsTheSaveProfile_AndShowsPlayerCount()
    {
        var title = Chain.ToTitle();
        Assert.False(UserProfilePersistence.Instance.UserProfileReady);

        Keys.Press(KeyCode.Return);
        PlayerLoop.Frame();
        Keys.Release(KeyCode.Return);

        Assert.True(Chain.Run(() => Chain.TopState == "PLAYERCOUNT_SELECTION", 30));
        Assert.Same(InputHandler.Instance.Platform.DefaultUser, InputHandler.Instance.CurrentSaveDataUser);
        Assert.True(UserProfilePersistence.Instance.UserProfileReady);
        Assert.False(title.isActiveAndEnabled);
    }

    [Fact]
    public void SteamIdentity_ReachesTheGameThroughPcInputPlatform()
    {
        Chain.Reset();
        var platform = Chain.PassLaunchCheck();
        platform.LoginDefaultUser();
        // The user's details (name, picture) are handed over once both the name and the avatar arrive, each after its own random delay.
        Assert.True(Chain.Run(() => platform.DefaultUser.Picture != null, 120));

        Assert.Equal(SteamUser.GetSteamID().m_SteamID.ToString(), platform.GetMainPlayerUniqueId());
        Assert.Equal(SteamFriends.GetPersonaName(), platform.GetMainPlayerName());
        Assert.Equal(SteamFriends.GetPersonaName(), platform.DefaultUser.Name);
    }
}
