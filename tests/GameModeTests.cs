using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.UI.Base;
using Branevia.UI.Base.Config;
using com.branevia.retroracers.model.item.game.cup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

/// <summary>Starting the game as a player would, up to a loaded profile, and the engine's part the tests play.</summary>
static class Play
{
    /// <summary>
    /// A new process (Chain.Reset) on an empty save folder, or on the last one's saves: the input hub and its platform (the Steam
    /// launch check asks to quit; the tests go on behind it, so the game's start-up hooks run after it), the default user joins once
    /// the main scenes are up, and the title makes it the save user, which loads its profile.
    /// </summary>
    public static void Launch(bool keepSaves = false)
    {
        string saves = Application.persistentDataPath;
        Chain.Reset();
        Leave();
        if (keepSaves)
        {
            Environment.SetEnvironmentVariable("UNITY_STANDIN_PERSISTENT_DATA_PATH", saves);
        }
        Steamworks.SteamAPI.Init();
        InputHandler.CreateInstance();
        PlayerLoop.RunInitializers(typeof(InputHandler).Assembly);
        StaticData.HasLoadedMainScenes = true;
        PlayerLoop.Frame();
        InputHandler.Instance.SetSaveDataUser(InputHandler.Instance.Players[0].User);
    }

    /// <summary>
    /// Drops what a run leaves in static state and a new process would not have: a load under way, the load listeners of
    /// objects gone, and the frame stamps of the race camera's render jobs and of menu submits (frames count from 0 again after
    /// a reset, so an old stamp would hold them back).
    /// </summary>
    public static void Leave()
    {
        const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Static;
        typeof(LoadingManager).GetProperty("IsLoadingScene").SetValue(null, false);
        typeof(LoadingManager).GetField("s_onLoadStart", Static).SetValue(null, null);
        typeof(LoadingManager).GetField("s_onLoadFinish", Static).SetValue(null, null);
        typeof(Branevia.HorizonChase.Jobs.OnRenderProxy).GetField("_lastFrameDispatched", Static).SetValue(null, -1);
        Array.Clear((int[])typeof(UIStateManager).GetField("_lastFrameSubmit", Static).GetValue(null));
        Array.Clear((int[])typeof(UIStateManager).GetField("_lastFrameCancel", Static).GetValue(null));
    }

    /// <summary>Frames until the condition holds (the quit asked for at launch stops PlayerLoop.RunUntil, not single frames).</summary>
    public static void Until(Func<bool> condition, int maxFrames = 600)
    {
        for (int i = 0; i < maxFrames && !condition(); i++)
        {
            PlayerLoop.Frame();
        }
        Assert.True(condition());
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            PlayerLoop.Frame();
        }
    }

    /// <summary>
    /// The host's scenes behind Steam's launch check (Chain.PassLaunchCheck, then the start-up hooks and the first scene, as the host
    /// runs them) up to the title, where a key claims the save profile; the race scenes are registered first (the car list takes
    /// their car models when it loads).
    /// </summary>
    public static void LaunchToMenu()
    {
        Chain.Reset();
        Leave();
        StartScenes.Register();
        RaceScene.RegisterAll();
        Chain.PassLaunchCheck();
        PlayerLoop.RunInitializers(typeof(InputHandler).Assembly);
        SceneManager.LoadScene(0);
        Until(() => Chain.TopState == "TITLE" && !CustomSplashScreen.PlayingCustomSplash && StaticData.HasLoadedMainScenes && !InputHandler.IsInputBlocked);
        Keys.Press(KeyCode.Return);
        PlayerLoop.Frame();
        Keys.Release(KeyCode.Return);
        Until(() => UserProfilePersistence.Instance.UserProfileReady);
        Frames(10); // the map's cups refresh one a frame once the profile is up (CupSelectorController.UpdateCompletedStatus)
    }

    /// <summary>The host's title scene (its UIStarter's one-time systems) and the UI scene its LoadUIScene loads, once the screens are preloaded.</summary>
    public static void HostTitle()
    {
        StartScenes.Register();
        UIPreLoader.IsDone = false;
        SceneManager.LoadScene(HorizonScene.Title, LoadSceneMode.Additive);
        Until(() => UIPreLoader.IsDone);
    }

    /// <summary>What the player loop logs as exceptions while the run goes on.</summary>
    public static List<string> Exceptions(Action run)
    {
        var exceptions = new List<string>();
        Application.LogCallback onLog = (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message + "\n" + stack); };
        Application.logMessageReceived += onLog;
        try { run(); }
        finally { Application.logMessageReceived -= onLog; }
        return exceptions;
    }

    /// <summary>
    /// The "UI" scene, which scene loads keep: an event system, the button legends, and a root whose UIPreLoader preloads the
    /// screens that build puts under it, as the game's UI scene does.
    /// </summary>
    public static void Ui(Action<Transform> build)
    {
        Scenes.Register(HorizonScene.UI, scene =>
        {
            new GameObject("EventSystem", typeof(EventSystem));
            var root = new GameObject("UIRoot").transform;
            root.gameObject.AddComponent<UIPreLoader>().Root = root;
            // Placed inactive: its PreLoad turns it on once its legend lists exist.
            var legendsObject = new GameObject("Legends");
            legendsObject.SetActive(false);
            var legends = legendsObject.AddComponent<ScreenMappedActionsManager>();
            legends.KeyDisplayForStates = new System.Collections.Generic.List<ScreenMappedActionsManager.StateKeyDisplayMapItem>();
            legends.transform.SetParent(root);
            build(root);
        });
        UIPreLoader.IsDone = false;
        SceneManager.LoadScene(HorizonScene.UI, LoadSceneMode.Additive);
        Until(() => UIPreLoader.IsDone);
    }

    /// <summary>A screen the UIManager shows in the given states of layer 0.</summary>
    public static GameObject View(Transform root, params string[] states)
    {
        var go = new GameObject(states[0]);
        go.transform.SetParent(root, false);
        var configuration = go.AddComponent<ViewConfiguration>();
        configuration.ShowOnStateList.AddRange(states);
        go.AddComponent<HorizonChaseView>();
        return go;
    }

    public static string TopState => UIStateManager.GetTopActiveState();

    /// <summary>Scenes named after the catalogue's races; what they hold is not the point here.</summary>
    public static void RaceScenes()
    {
        foreach (var race in GameItemContainer.Instance.GetRacesList())
        {
            Scenes.Register(race.ItemId, scene => { });
        }
    }

    /// <summary>A new 12-race endurance series on the cruiser, as its car selection starts it.</summary>
    public static EnduranceGameModeData StartEndurance()
    {
        StaticData.StartGameMode(EGameMode.Endurance);
        var endurance = (EnduranceGameModeData)StaticData.GameModeData;
        endurance.Difficulty = UserProfile.EEnduranceMode.Races12;
        endurance.PlayerCars[0] = "cruiser";
        endurance.StartNew();
        return endurance;
    }

    /// <summary>Asks the mode for its next race in the race scenes RaceScene builds and waits for the countdown to start it.</summary>
    public static void Race()
    {
        StaticData.GameModeData.LoadNextRace();
        Until(() => !LoadingManager.IsLoadingScene && RRApplication.Instance != null && RRApplication.Instance.Initialized && RRApplication.Instance.Game.HasGameStarted);
    }

    /// <summary>
    /// The race ends with the player at the given place, as the game ends it once every player is through (driving the laps is the
    /// race's own test); the UI scene's HUD then shows the mode's results screen. Without that HUD (a test without the host's UI
    /// scene) the results are shown as it would show them.
    /// </summary>
    public static void Finish(int position)
    {
        StaticData.CurrentRaceData.PlayerData[0].RaceFinished(position);
        RRApplication.Instance.Game.RaceFinishedEndGame();
        if (HudManager.Instance != null)
        {
            Until(() => UIStateManager.IsStateActive("RESULTS") || UIStateManager.IsStateActive("RESULTS_CAMPAIGN"));
        }
        else if (StaticData.SelectedGameMode == EGameMode.Campaign)
        {
            UIStateManager.ShowResultsCampaign();
        }
        else
        {
            UIStateManager.ShowResults();
        }
    }

    /// <summary>Asks the mode for its next race and waits for the loading screen to finish; answers the race scene.</summary>
    public static string LoadNextRace()
    {
        StaticData.GameModeData.LoadNextRace();
        Until(() => !LoadingManager.IsLoadingScene);
        return SceneManager.GetActiveScene().name;
    }
}

// Game modes built through StaticData and GameModeDataFactory, the mode menu, tournament and endurance.
public class GameModeTests : IDisposable
{
    public void Dispose() => Play.Leave();

    [Fact]
    public void EachModeBuildsItsDataAndLoadsARaceFromTheCatalogue()
    {
        Play.Launch();
        Play.RaceScenes();
        // What ending an add-on campaign touches in the UI scene: its track strip and the retro camera effect.
        Play.Ui(root =>
        {
            Play.View(root, "EXTRA_CAMPAIGN").AddComponent<ExtraCampaignTracksViewModel>();
            var retro = new GameObject("RetroCamera", typeof(UISetNoiseTile)).AddComponent<CameraPostProcessController>();
            retro.RetroModeCamera = new GameObject("RetroModeCamera");
            retro.RetroModePostProcess = retro.UISetNoiseTileBehaviour = retro.GetComponent<UISetNoiseTile>();
        });
        ExtraCampaignGameModeData.SetCampaignToStart(ExtraCampaign.RookieModeCampaign);
        foreach (EGameMode mode in new[] { EGameMode.LiveTrials, EGameMode.ExtraCampaign, EGameMode.Tournament, EGameMode.Endurance })
        {
            StaticData.StartGameMode(mode);
            Assert.Equal(mode, StaticData.GameModeData.Mode);
        }

        var exceptions = Play.Exceptions(() =>
        {
            // Campaign: the track screen caches the race the player picked.
            StaticData.StartGameMode(EGameMode.Campaign);
            StaticData.GameModeData.PlayerCars[0] = "cruiser";
            LoadingManager.Instance.CacheTrack("los_angeles_01");
            Assert.Equal("los_angeles_01", Play.LoadNextRace());
            Assert.True(StaticData.IsInRace);

            // Tournament: the first race of the chosen cup's series (TournamentConfigData).
            StaticData.StartGameMode(EGameMode.Tournament);
            var tournament = (TournamentGameModeData)StaticData.GameModeData;
            tournament.SelectedCup = tournament.AvailableCups.First(c => c.Cup.ItemId == "02_chile").Cup;
            tournament.Difficulty = UserProfile.ETournamentMode.Easy;
            tournament.PlayerCars[0] = "cruiser";
            Assert.Equal("santiago_01", Play.LoadNextRace());

            // Endurance: a drawn series of the length's race groups, raced in order; as many races as the length screen shows
            // (6 of California's, 6 of Chile's).
            var endurance = Play.StartEndurance();
            Assert.Equal(12, endurance.Races.Count);
            Assert.Equal(12, EnduranceConfigData.Instance.GetEnduranceData(UserProfile.EEnduranceMode.Races12).RaceCount);
            Assert.Equal(endurance.Races[0].ItemId, Play.LoadNextRace());
        });
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
    }

    [Fact]
    public void TheModeMenuStartsUnlockedModesAndKeepsLockedOnesShut()
    {
        Play.Launch();
        Branevia.HorizonChase.Achievements.AchievementManager.CreateInstance();
        ModeSelectionViewModel menu = null;
        Play.Ui(root =>
        {
            menu = Play.View(root, "MODE_SELECTION").AddComponent<ModeSelectionViewModel>();
            Play.View(root, "TOURNAMENT_SELECTION", "LIVE_TRIALS_LOADING");
        });
        UIStateManager.ChangeState("MODE_SELECTION");
        Play.Frames(2);

        // A new profile has the tournament (a start-unlocked trigger), not Live Trials (opening the Chile cup).
        Assert.False(menu.TournamentLocked.Value);
        Assert.True(menu.LiveTrialsLocked.Value);
        menu.SelectLiveTrials();
        menu.StartGameMode();
        Play.Frames(2);
        Assert.Null(StaticData.GameModeData);
        Assert.Equal("MODE_SELECTION", Play.TopState);

        menu.SelectTournament();
        menu.StartGameMode();
        Play.Frames(2);
        Assert.IsType<TournamentGameModeData>(StaticData.GameModeData);
        Assert.Equal("TOURNAMENT_SELECTION", Play.TopState);
    }

    [Fact]
    public void TheCampaignPickerStartsTheWorldTourAndOpensOnlyBoughtAddOns()
    {
        Play.Launch();
        CampaignSelectionManager picker = null;
        Play.Ui(root =>
        {
            new GameObject("ExtraContent").AddComponent<ExtraContentManager>();
            var screen = Play.View(root, "CAMPAIGN_SELECTION");
            screen.AddComponent<RectTransform>();
            picker = screen.AddComponent<CampaignSelectionManager>();
            picker.WorldTour = new GameObject("WorldTour").AddComponent<CampaignItemViewModel>();
            picker.Extra01 = new GameObject("SummerVibes").AddComponent<CampaignItemViewModel>();
            JsonUtility.FromJsonOverwrite("{\"campaign\": 1}", picker.Extra01);
            picker.Extra02 = new GameObject("RookieSeries").AddComponent<CampaignItemViewModel>();
            JsonUtility.FromJsonOverwrite("{\"campaign\": 2}", picker.Extra02);
            picker.ComingSoon = new GameObject("ComingSoon").AddComponent<CampaignItemViewModel>();
            Play.View(root, "CAMPAIGN");
        });
        UIStateManager.ChangeState("CAMPAIGN_SELECTION");
        Play.Frames(2);

        // No add-on is owned: pressing one starts nothing (it would open its store page).
        Assert.True(picker.Extra01.IsLocked.Value);
        Assert.True(picker.Extra02.IsLocked.Value);
        picker.Extra02.OnPress();
        Assert.Null(StaticData.GameModeData);
        // Buying Summer Vibes opens it and brings its car.
        var summerVibes = new Steamworks.AppId_t(1137940);
        Steamworks.SteamApps.StandInSetDlcOwned(summerVibes, true);
        try
        {
            picker.CheckPurchases();
            Assert.False(picker.Extra01.IsLocked.Value);
            Assert.NotNull(UserProfilePersistence.Instance.GetPlayerCar("summer"));
        }
        finally
        {
            Steamworks.SteamApps.StandInSetDlcOwned(summerVibes, false);
        }

        picker.WorldTour.OnPress();
        Play.Until(() => Play.TopState == "CAMPAIGN");
        Assert.IsType<CampaignGameModeData>(StaticData.GameModeData);
    }

    [Fact]
    public void TournamentRivalsLeaveOutThePlayersCarAndComeOncePerRoundFromTheBag()
    {
        Play.Launch();
        Play.RaceScenes();
        StaticData.StartGameMode(EGameMode.Tournament);
        var tournament = (TournamentGameModeData)StaticData.GameModeData;
        tournament.SelectedCup = GameItemContainer.Instance.GetGameItem<Cup>("01_california");
        tournament.Difficulty = UserProfile.ETournamentMode.Easy;
        tournament.PlayerCars[0] = "bliss";
        var exceptions = Play.Exceptions(() => Play.LoadNextRace());
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));

        // The cup's fixed rivals are bliss and infinity; bliss is the player's, so that slot and the rest of the grid draw from
        // the enemy cars other than the player's, each once per round.
        var grid = Enumerable.Range(0, StaticData.NumEnemies).Select(i => tournament.GetCustomEnemyCarModel(i).Name).ToList();
        Assert.Equal("infinity", grid[1]);
        var drawn = grid.Take(1).Concat(grid.Skip(2)).ToList();
        var pool = new[] { "blaze", "comet", "cruiser", "infinity", "storm" };
        for (int round = 0; round < drawn.Count / pool.Length; round++)
        {
            Assert.Equal(pool, drawn.Skip(pool.Length * round).Take(pool.Length).OrderBy(n => n));
        }
        Assert.Equal(StaticData.NumEnemies + 1, tournament.RacerData.Count);
        Assert.Equal("bliss", tournament.RacerData.Single(r => r.IsPlayer).CarId);
    }

    [Fact]
    public void AnEnduranceRunIsSavedAndResumedOnTheNextLaunch()
    {
        Play.Launch();
        var endurance = Play.StartEndurance();
        var races = endurance.Races.Select(r => r.ItemId).ToList();
        Play.Frames(1);

        Play.Launch(keepSaves: true);
        Play.Ui(root => Play.View(root, "ENDURANCE", "ENDURANCE_SELECTION"));
        StaticData.StartGameMode(EGameMode.Endurance);
        UIStateManager.StartEnduranceFlow();
        Assert.Equal("ENDURANCE", Play.TopState);
        endurance = (EnduranceGameModeData)StaticData.GameModeData;
        Assert.Equal(races, endurance.Races.Select(r => r.ItemId));
        Assert.Equal("cruiser", endurance.PlayerCars[0]);

        // Quitting the run drops the save: the next start asks for a new length.
        endurance.AbortEndurance();
        Play.Frames(1);
        Play.Launch(keepSaves: true);
        StaticData.StartGameMode(EGameMode.Endurance);
        Assert.False(((EnduranceGameModeData)StaticData.GameModeData).LoadSavedEndurance());
    }

    [Fact]
    public void TournamentPointsFollowTheFinishingPlaceAndTheSeriesGoesOn()
    {
        using var web = new LocalWeb();
        Play.LaunchToMenu();
        StaticData.StartGameMode(EGameMode.Tournament);
        var tournament = (TournamentGameModeData)StaticData.GameModeData;
        tournament.SelectedCup = GameItemContainer.Instance.GetGameItem<Cup>("01_california");
        tournament.Difficulty = UserProfile.ETournamentMode.Easy;
        tournament.PlayerCars[0] = "cruiser";
        Play.Race();
        Play.Finish(2);

        // The standings give every car on the track a place, the player the 2nd; after the results the place's points
        // (TournamentConfigData: 20, 17, 15, ...) go to the table and the cup's next race loads.
        var standings = StaticData.CurrentRaceData.CalculateRaceStandings();
        Assert.Equal(Enumerable.Range(1, StaticData.CurrentRaceData.EnemyData.Count + 1), standings.Select(r => r.EndingPosition));
        Assert.IsType<PlayerGameplayData>(standings[1]);
        UIStateManager.ShowNext();
        Play.Until(() => SceneManager.GetActiveScene().name == "sequoia_national_park_01" && !LoadingManager.IsLoadingScene);
        Assert.Equal(17, tournament.RacerData.Single(r => r.IsPlayer).CurrentScore);
        // Each race's start and end reach the analytics server as the JSON its content type names.
        Play.Until(() => web.Requests.Count(r => r.Path == "/Prod/log") >= 2);
        Assert.All(web.Requests.Where(r => r.Path == "/Prod/log"), r => LitJson.JsonMapper.ToObject(r.Body));
    }

    [Fact]
    public void AnEnduranceFinishBelowTheQualifyingPlaceDisqualifiesAndTheRaceIsRunAgain()
    {
        using var web = new LocalWeb();
        Play.LaunchToMenu();
        var endurance = Play.StartEndurance();
        var first = endurance.NextRace;

        // 6th is below MinPositionToQualify (5): after the results the run goes back to its menu with the same race next, and
        // the menu's start runs that race again.
        var exceptions = Play.Exceptions(() =>
        {
            Play.Race();
            Play.Finish(6);
            Assert.True(endurance.WasDisqualified);
            UIStateManager.ShowNext();
            // The title brings the UI scene back, whose start picks the series' menu.
            Play.Until(() => SceneManager.GetActiveScene().name == HorizonScene.Title.Name && UIStateManager.CurrentStack().Contains("ENDURANCE"));
            Assert.Same(first, endurance.NextRace);
            Play.Frames(20); // the map that came back refreshes its twelve cups first, one a frame
            Play.Race();
        });
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        Assert.Equal(first.ItemId, SceneManager.GetActiveScene().name);
        Assert.Same(first, endurance.NextRace);
    }
}
