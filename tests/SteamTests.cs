using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Branevia.HorizonChase.Achievements;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Platform.Pc;
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.HorizonChase.Platform.Steam;
using Branevia.HorizonChase.Replay;
using Branevia.HorizonChase.Replay.Platform;
using Branevia.HorizonChase.Replay.Platform.Local;
using com.branevia.retroracers.model.item.game.cup;
using Steamworks;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>Launches for the online tests (a new process has no replays cached and no replay platforms yet); Steam's callbacks run each frame.</summary>
static class Online
{
    static void ForgetReplays()
    {
        ((IDictionary)typeof(LocalReplayCache).GetField("_cachedUserData", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        typeof(ReplayManager).GetField("_platform", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>No achievements' manager, as in a new process: the title's UIStarter makes one listening to this run's loads and screens.</summary>
    public static void ForgetAchievements()
    {
        typeof(AchievementManager).GetProperty("Instance").SetValue(null, null);
        typeof(AchievementManager).GetField("_assignOnce", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }

    /// <summary>Play.Launch (the launch check refused), on a new or the last save folder.</summary>
    public static PcInputUser Launch(bool keepSaves = false)
    {
        ForgetReplays();
        Play.Launch(keepSaves);
        return (PcInputUser)InputHandler.Instance.Players[0].User;
    }

    /// <summary>Behind Steam's launch check (Chain.PassLaunchCheck): the default user logged in with their Steam details and profile;
    /// the race scenes registered first (the car list takes its models when it loads).</summary>
    public static PcInputUser LaunchThroughSteam()
    {
        Chain.Reset();
        ForgetReplays();
        RaceScene.RegisterAll();
        var platform = Chain.PassLaunchCheck();
        // After the refused check's quit message, which would have ended the process (the jobs manager let go its arrays).
        PlayerLoop.RunInitializers(typeof(InputHandler).Assembly);
        platform.LoginDefaultUser();
        var user = (PcInputUser)platform.DefaultUser;
        InputHandler.Instance.SetSaveDataUser(user);
        Frames(() => user.SteamId != 0 && UserProfilePersistence.Instance.UserProfileReady);
        return user;
    }

    /// <summary>A campaign race as the menus start it (car chosen, track cached and loaded) in the host's race scene.</summary>
    public static GameManager LoadRace(string raceId, string car = "cruiser")
    {
        typeof(OnRenderProxy).GetField("_lastFrameDispatched", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
        TimeManager.Unpause();
        StaticData.StartGameMode(EGameMode.Campaign);
        StaticData.GameModeData.PlayerCars[0] = car;
        LoadingManager.Instance.CacheTrack(raceId);
        LoadingManager.Instance.LoadCachedTrack();
        Frames(() => RRApplication.Instance != null && RRApplication.Instance.Initialized && !LoadingManager.IsLoadingScene);
        return RRApplication.Instance.Game;
    }

    /// <summary>Full throttle to the finish line.</summary>
    public static void Finish(GameManager game)
    {
        Keys.Press(KeyCode.UpArrow);
        try { Frames(() => game.HasGameFinished, 3600); }
        finally { Keys.Release(KeyCode.UpArrow); }
    }

    /// <summary>Frames until done, with Steam's callbacks run each frame as PlatformManagerSteam's routine would (the launch
    /// check asked to quit, so frames are run one by one).</summary>
    public static void Frames(Func<bool> done, int max = 600)
    {
        for (int i = 0; i < max && !done(); i++) Frame();
        Assert.True(done());
    }

    public static void Frame()
    {
        if (PlatformManagerSteam.Instance != null && PlatformManagerSteam.Instance.IsInitialized()) PlatformManagerSteam.Instance.RunCallbacks();
        PlayerLoop.Frame();
    }
}

// The Steam launch check, leaderboards, DLC ownership, achievements and stats through the game's code.
public class SteamTests
{
    [Fact]
    public void RefusedLaunchQuitsAndTheOnlineFeaturesAnswerUnavailable()
    {
        Chain.Reset();
        var errors = new List<string>();
        Application.LogCallback onLog = (message, trace, type) => { if (type == LogType.Error) errors.Add(message); };
        Application.logMessageReceived += onLog;
        try { Assert.False(new PlatformManagerSteam().Initialize()); }
        finally { Application.logMessageReceived -= onLog; }
        Assert.True(PlayerLoop.QuitRequested);
        Assert.Equal(new[] { "[Steamworks.NET] Application should be reinitialized!" }, errors);

        // Built on the refused manager, leaderboards and ghosts answer "nothing" at once instead of calling Steam.
        bool? answered = null;
        new LeaderboardProviderSteam(PlatformManagerSteam.Instance).RequestLeaderboardEntriesGlobal("san_francisco_01", 1, 5, (ok, entries) => answered = ok);
        Assert.False(answered);
        List<ReplayMetadata> listed = null;
        new SteamReplayPlatform().GetMetadata(EOnlineUserFilter.Global, new SteamReplayPlatform().GetKeyForWorldTour("san_francisco_01"), 1, 5, result => listed = result);
        Assert.Empty(listed);
    }

    [Fact]
    public void DlcCampaignIsNotPurchasedUntilSteamSaysItIsOwned()
    {
        Online.LaunchThroughSteam();
        var extras = new GameObject("ExtraContentManager").AddComponent<ExtraContentManager>();
        PlayerLoop.Frame();
        Assert.False(extras.HasPurchasedContent(ExtraContentManager.ContentId.Ext01SummerVibes));
        Assert.Null(UserProfilePersistence.Instance.GetPlayerCar("summer"));

        var summer = new AppId_t(1137940);
        SteamApps.StandInSetDlcOwned(summer, true);
        try
        {
            extras.RefreshPurchasesSync();
            Assert.True(extras.HasPurchasedContent(ExtraContentManager.ContentId.Ext01SummerVibes));
            Assert.False(extras.HasPurchasedContent(ExtraContentManager.ContentId.Ext02RookieSeries));
            Assert.NotNull(UserProfilePersistence.Instance.GetPlayerCar("summer"));
        }
        finally { SteamApps.StandInSetDlcOwned(summer, false); }
    }

    [Fact]
    public void FinishingARaceUnlocksItsAchievementAndTheResultsWriteTheCupStats()
    {
        using var logged = new Logged();
        Online.LaunchThroughSteam();
        // The title, whose UIStarter makes the achievements' manager (a new process has none yet), and the UI scene, whose results and
        // reward screens it listens to.
        Online.ForgetAchievements();
        Play.HostTitle();
        Play.Frames(10); // a player's way to a race takes longer than the map's cups take to refresh, one a frame
        var cup = GameItemContainer.Instance.GetGameItem<Cup>("01_california");
        StaticData.LastSelectedCup = cup;

        Online.Finish(Online.LoadRace("san_francisco_01"));
        // The unlock's flush stores the achievements on Steam 3 s later, before the HUD's results screen comes up.
        string stored = Path.Combine(Application.persistentDataPath, "steam_store.json");
        Online.Frames(() => File.Exists(stored) && File.ReadAllText(stored).Contains("FirstRaceWorldTour"));
        // The player moves on from the results; the cup stats it sets go to Steam with its next store (the next unlock's flush).
        Online.Frames(() => Play.TopState == "RESULTS_CAMPAIGN");
        for (int i = 0; i < 120; i++) Online.Frame(); // the board's names come up first
        UIStateManager.ShowNext();
        Online.Frames(() => Play.TopState == "REWARDS_SCORE");
        SteamUserStats.StoreStats();

        var steam = JsonDocument.Parse(File.ReadAllText(stored)).RootElement;
        // The cruiser passes 370 km/h on the way, and it is the player's first world tour race.
        Assert.Equal(new[] { "FirstRaceWorldTour", "GetReallyFast" }, steam.GetProperty("Achievements").EnumerateArray().Select(a => a.GetString()).OrderBy(a => a));
        Assert.Equal(GameCompletionUtils.GetCupCompletionPercentage(cup) * 100, steam.GetProperty("FloatStats").GetProperty("cup_california").GetSingle());
        Assert.Equal(GameCompletionUtils.GetGlobalNumberOfGold(), steam.GetProperty("IntStats").GetProperty("gold_races_count").GetInt32());

        // A race of another cup (Cape Town, South Africa's) writes that cup's completion too, a share of 100 (its bonus city counts).
        StaticData.LastSelectedCup = GameItemContainer.Instance.GetGameItem<Cup>("04_south_africa");
        Online.Finish(Online.LoadRace("cape_town_01"));
        Online.Frames(() => Play.TopState == "RESULTS_CAMPAIGN");
        for (int i = 0; i < 120; i++) Online.Frame();
        UIStateManager.ShowNext();
        Online.Frames(() => Play.TopState == "REWARDS_SCORE");
        SteamUserStats.StoreStats();
        float southAfrica = JsonDocument.Parse(File.ReadAllText(stored)).RootElement.GetProperty("FloatStats").GetProperty("cup_south_africa").GetSingle();
        Assert.InRange(southAfrica, 0f, 100f);
        logged.AssertNoException();
    }
}
