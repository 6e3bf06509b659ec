using System.Linq;
using System.Reflection;
using Branevia.HorizonChase.LiveTrials;
using Branevia.HorizonChase.Replay.Util;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using UnityEngine;
using Xunit;

// Live Trials: the season comes from the CDN (base64 + gzip JSON) and its races' rules go into the race.
public class LiveTrialsTests : System.IDisposable
{
    const string Season = @"{""SeasonId"": 7, ""SeasonNameKey"": ""lt_season_7"", ""SeasonBannerUrl"": ""https://cdn.livetrials.example/img/banner.png"", ""PrizeSkin"": ""lt_skin_7"",
 ""RaceList"": [
  {""RaceItemId"": ""san_francisco_01"", ""RaceName"": ""lt_race_1"", ""RaceIconUrl"": ""https://cdn.livetrials.example/img/r1.png"", ""RaceModeIconUrl"": ""https://cdn.livetrials.example/img/m.png"",
   ""OnlineLeaderboardId"": 201, ""UnlockCondition"": 0, ""RetroMode"": true},
  {""RaceItemId"": ""kilauea_02"", ""RaceName"": ""lt_race_2"", ""RaceIconUrl"": ""https://cdn.livetrials.example/img/r2.png"", ""RaceModeIconUrl"": ""https://cdn.livetrials.example/img/m.png"",
   ""OnlineLeaderboardId"": 202, ""UnlockCondition"": 1, ""EditNumberOfLaps"": true, ""NumberOfLaps"": 5, ""EditFuelAmount"": true, ""FuelAmount"": 12,
   ""BalanceOverride"": {""BalanceOverride"": {},
     ""SplineBanding"": {""RubberBanding"": {""BuffFactorByPosition"": 0.07, ""MaxSpeedFactor"": 1.3}},
     ""SplineEnemies"": [{""PropName"": ""enemies_a"", ""EnemyInfos"": [{""Speed"": 0.95, ""GroupName"": ""a1""}, {""Speed"": 0.85, ""GroupName"": ""a2""}]},
                        {""PropName"": ""enemies_b"", ""EnemyInfos"": [{""Speed"": 1.05, ""GroupName"": ""b1""}]}]}}
 ]}";

    static LocalWeb Cdn(bool season = true)
    {
        var web = new LocalWeb();
        if (season) web.Serve("/season_gata/pc", LocalWeb.Gzip64(Season));
        return web
            .Serve("/localigation", LocalWeb.Gzip64("KEY,en\nlt_season_7,Season Seven\n"))
            .Serve("/img/banner.png", LocalWeb.Png(640, 200))
            .Serve("/img/r1.png", LocalWeb.Png(64, 64)).Serve("/img/r2.png", LocalWeb.Png(64, 64)).Serve("/img/m.png", LocalWeb.Png(32, 32));
    }

    /// <summary>The service's static state as a new process has it (before and after each test).</summary>
    static void ResetService()
    {
        LocalWeb.SetStatic(typeof(LiveTrialsService), "HasLoadedSeasonData", false);
        LocalWeb.SetStatic(typeof(LocalizationUpdater), "_isLoaded", false);
        // The icon loader of a former session: its loop and its textures went with that session's objects.
        LocalWeb.SetStatic(typeof(AvatarDownloader), "_isInitialized", false);
        foreach (string cache in new[] { "_bigAvatarCache", "_smallAvatarCache" })
            ((System.Collections.IDictionary)typeof(AvatarDownloader).GetField(cache, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        LiveTrialsService.LoadedSeason = null;
        LiveTrialsSeason.Instance = null;
    }

    public LiveTrialsTests() => ResetService();

    public void Dispose() => ResetService();

    [Fact]
    public void DownloadedSeasonUnlocksItsOpenRacesAndPutsItsRulesIntoTheRace()
    {
        using var web = Cdn();
        RaceScene.RegisterAll(); // first: the car list takes its models from the prefabs when it loads
        Play.Launch();
        RetroCamera();

        LiveTrialsSeason.Initialize();
        Play.Frames(20);
        // Season texts name localization keys: nothing is asked for before localization is in.
        Assert.DoesNotContain(web.Requests, r => r.Path.StartsWith("/season"));
        Branevia.Util.EventProxy.StartCoroutine(new GameObject().AddComponent<LocalizationUpdater>().Download());
        Assert.True(LocalWeb.Until(() => LiveTrialsService.HasLoadedSeasonData));

        var season = LiveTrialsService.LoadedSeason;
        Assert.Same(season, LiveTrialsSeason.Instance);
        Assert.Equal("Season Seven", TextLocalization.Localize(season.SeasonNameKey));
        Assert.Equal(640, season.SeasonBanner.width);
        Assert.Equal(new[] { "san_francisco_01", "kilauea_02" }, season.RaceList.Select(r => r.RaceItemId));
        Assert.All(season.RaceList, r => Assert.Equal(64, r.RaceSprite.width));
        Assert.Null(season.RaceList[0].BalanceOverride);
        // Only the race whose unlock rule holds (start unlocked) is open; the second needs the World Tour beaten.
        Assert.True(UserProfilePersistence.Instance.HasLiveTrialsRaceUnlocked("san_francisco_01"));
        Assert.False(UserProfilePersistence.Instance.HasLiveTrialsRaceUnlocked("kilauea_02"));

        LoadRace(1);
        Assert.True(LocalWeb.Until(() => !LoadingManager.IsLoadingScene && RRApplication.Instance != null && RRApplication.Instance.Initialized));
        Assert.Equal("kilauea_02", StaticData.Race.ItemId);
        RaceData race = RRApplication.Instance.RaceDataManager.Data;
        Assert.Equal(5, race.NumberOfLaps);
        Assert.Equal(12, RRApplication.Instance.Game.PlayerCars[0].FuelTank.FuelLevel);

        // The race's balance override, started before the cars are made: its rubber banding and its two enemy groups, once per race.
        LiveTrialsSeason.Instance.StartBalanceOverride();
        Play.Frames(1);
        race = RRApplication.Instance.RaceDataManager.Data;
        Assert.Equal((0.07f, 1.3f), (race.RubberBanding.BuffFactorByPosition, race.RubberBanding.MaxSpeedFactor));
        Assert.Equal(new[] { 0.85f, 0.95f, 1.05f }, race.EnemyInfos.Select(e => e.Speed).OrderBy(v => v));
        Assert.Equal(3, RRApplication.Instance.EnemyCars.EnemyCars.Count);
        Assert.Single(Object.FindObjectsOfType<BalanceOverride>(), b => b != season.RaceList[1].BalanceOverride);
    }

    [Fact]
    public void LoadingScreenLoadsTheDownloadedSeasonNotAnExtraCampaigns()
    {
        using var web = Cdn();
        var exceptions = Play.Exceptions(() =>
        {
            // The title, a key, one player: the mode menu, while the UI scene downloads the texts and then the season.
            Chain.ToTitle();
            Tap(KeyCode.Return);
            Assert.True(Chain.Run(() => Chain.TopState == "PLAYERCOUNT_SELECTION", 30));
            Tap(KeyCode.Return);
            Assert.True(Chain.Run(() => Chain.TopState == "MODE_SELECTION", 30));
            Assert.True(LocalWeb.Until(() => LiveTrialsService.HasLoadedSeasonData));
            var season = LiveTrialsService.LoadedSeason;

            // The modes cheat opens Live Trials; down to its button, and on.
            foreach (var key in new[] { KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return }) Tap(key);
            Assert.True(Chain.Run(() => Chain.TopState == "LIVE_TRIALS_LOADING", 30));
            Assert.True(Chain.Run(() => Chain.TopState == "LIVE_TRIALS"));
            Assert.Same(season, LiveTrialsService.LoadedSeason);
            Assert.Same(season, LiveTrialsSeason.Instance);
            Assert.NotSame(ExtraCampaign.RookieModeCampaign.Data.Configuration, LiveTrialsSeason.Instance);
        });
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions.Distinct()));
    }

    [Fact]
    public void APadChordHidesLiveTrials_F9WritesAPicture_ACarRevealFindsTheCarsLights_AndARetroLiveTrialsRaceSwitchesTheRaceCamerasEffect()
    {
        using var web = Cdn();
        var warnings = new System.Collections.Generic.List<string>();
        Application.LogCallback onWarning = (message, stack, type) => { if (type == LogType.Warning) warnings.Add(message); };
        var exceptions = Play.Exceptions(() =>
        {
            Play.LaunchToMenu();
            Application.logMessageReceived += onWarning;
            // One player: on the mode menu a pad's bumpers and triggers held together hide Live Trials.
            Tap(KeyCode.Return);
            Play.Until(() => Chain.TopState == "MODE_SELECTION");
            var liveTrials = GameObject.Find("MODE_SELECTION/LiveTrials");
            Assert.True(liveTrials.activeSelf);
            var pad = new InControl.InputDevice("Pad", InControl.InputDeviceStyle.XboxOne);
            InControl.InputManager.AttachDevice(pad);
            var chord = new[] { InControl.InputControlType.LeftBumper, InControl.InputControlType.RightBumper, InControl.InputControlType.LeftTrigger, InControl.InputControlType.RightTrigger };
            foreach (var control in chord) pad.SetControl(control, 1f);
            Play.Frames(2);
            foreach (var control in chord) pad.SetControl(control, 0f);
            Play.Frames(2);
            Assert.False(liveTrials.activeSelf);

            // F9: a picture of the screen, named after the ones already there.
            var before = System.IO.Directory.GetFiles(".", "screenshot*.png");
            Tap(KeyCode.F9);
            var pictures = System.IO.Directory.GetFiles(".", "screenshot*.png").Except(before).ToArray();
            foreach (var picture in pictures) System.IO.File.Delete(picture);
            Assert.Single(pictures);

            // A car won is revealed over the map with its front lights off.
            foreach (var item in UserProfilePersistence.Instance.UserProfile.Cars) item.SetUnlockAnimationAsSeen();
            PlayerItemValidator.GiveCar("bliss");
            StaticData.SelectGameMode(EGameMode.Campaign);
            StaticData.StartSelectedGameMode();
            Branevia.HorizonChase.NewUI.UIStateManager.ChangeState("CAMPAIGN");
            Play.Until(() => Branevia.HorizonChase.NewUI.UIStateManager.IsStateActive("UNLOCK_CAR"), 900);
            Play.Frames(30);
            Application.logMessageReceived -= onWarning;
            // Off on the copy shown, not on the model, whose later copies (races too) keep them.
            var shown = Branevia.HorizonChase.NewUI.ViewModel.RewardsNewCarViewModel.Instance.CarModelParent.transform.GetChild(0);
            Assert.False(shown.Find("root/sub_root/lights").GetComponent<MeshRenderer>().enabled);
            Assert.True(CarModelDataList.Instance.GetNamedModel("bliss").ModelPrefab.transform.Find("root/sub_root/lights").GetComponent<MeshRenderer>().enabled);
            // Closed by its legend's key, Return, once input is taken.
            MenuTests.Walk(KeyCode.Return);
            Play.Until(() => !Branevia.HorizonChase.NewUI.UIStateManager.IsStateActive("UNLOCK_CAR"), 60);

            // The season's first race is retro: loaded, its camera shows the effect.
            Assert.True(LocalWeb.Until(() => LiveTrialsService.HasLoadedSeasonData));
            LoadRace(0);
            Play.Until(() => !LoadingManager.IsLoadingScene && RRApplication.Instance != null && RRApplication.Instance.Game.HasGameStarted, 900);
        });
        Application.logMessageReceived -= onWarning;
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions.Distinct()));
        Assert.DoesNotContain(warnings, w => w.Contains("FrontLight"));
        Assert.Equal("san_francisco_01", StaticData.Race.ItemId);
        var race = Object.FindObjectsOfType<CameraPostProcessController>().Single();
        Assert.True(race.RetroModePostProcess.enabled);
        Assert.True(race.RetroModeCamera.activeSelf);
    }

    /// <summary>The season's race at the index, with the cruiser, loaded as the mode loads its next race.</summary>
    static void LoadRace(int index)
    {
        StaticData.StartGameMode(EGameMode.LiveTrials);
        var mode = (LiveTrialsGameModeData)StaticData.GameModeData;
        Play.Frames(1);
        mode.CurrentRaceIndex = index;
        mode.PlayerCars[0] = "cruiser";
        mode.LoadNextRace();
    }

    static void Tap(KeyCode key)
    {
        UnityEngine.StandIn.Keys.Press(key);
        Chain.Frames(1);
        UnityEngine.StandIn.Keys.Release(key);
        Chain.Frames(2);
    }

    /// <summary>The UI camera's retro effect (scene-placed in the game), which live trial races switch.</summary>
    internal static void RetroCamera()
    {
        var retro = new GameObject("RetroCamera", typeof(UISetNoiseTile)).AddComponent<CameraPostProcessController>();
        retro.RetroModeCamera = new GameObject("RetroModeCamera");
        retro.RetroModePostProcess = retro.UISetNoiseTileBehaviour = retro.GetComponent<UISetNoiseTile>();
    }

    [Fact]
    public void SeasonDownloadRetriesWhileTheServerIsUnreachableOrAnswersNotFound()
    {
        using var web = Cdn(season: false);
        string cdn = System.Environment.GetEnvironmentVariable("UNITY_STANDIN_WEB_BASE");
        Play.Launch();
        Branevia.Util.EventProxy.StartCoroutine(new GameObject().AddComponent<LocalizationUpdater>().Download());
        Assert.True(LocalWeb.Until(LocalizationUpdater.IsLocalizationLoaded));

        System.Environment.SetEnvironmentVariable("UNITY_STANDIN_WEB_BASE", "http://127.0.0.1:9"); // nothing listens there
        LiveTrialsSeason.Initialize();
        Assert.True(LocalWeb.Until(() => LiveTrialsService.IsTryingToConnect));
        Play.Frames(120);
        Assert.Null(LiveTrialsService.LoadedSeason);

        System.Environment.SetEnvironmentVariable("UNITY_STANDIN_WEB_BASE", cdn);
        // Reached, the server has no season yet (not found): it is asked again, nothing loaded, until it has one.
        Assert.True(LocalWeb.Until(() => web.Asked("/season_gata/pc").Length >= 2));
        Assert.Null(LiveTrialsService.LoadedSeason);
        web.Serve("/season_gata/pc", LocalWeb.Gzip64(Season));
        Assert.True(LocalWeb.Until(() => LiveTrialsService.HasLoadedSeasonData));
        Assert.False(LiveTrialsService.IsTryingToConnect);
        Assert.Equal(7, LiveTrialsService.LoadedSeason.SeasonId);
    }
}
