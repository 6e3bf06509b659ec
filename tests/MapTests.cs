using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.Replay;
using Branevia.HorizonChase.Replay.Platform;
using Branevia.HorizonChase.Replay.Platform.Local;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.HorizonChase.PlanetMap;
using Branevia.UI.Base.Config;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.game.upgrade;
using com.branevia.retroracers.model.item.player;
using com.branevia.retroracers.model.item.player.race;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The exceptions the player loop logs while a test runs (a logged exception is a defect even when the run goes on).</summary>
sealed class Logged : IDisposable
{
    readonly List<string> _exceptions = new List<string>();
    readonly List<string> _errors = new List<string>();

    public Logged() => Application.logMessageReceived += OnLog;

    void OnLog(string message, string stack, LogType type)
    {
        if (type == LogType.Exception) _exceptions.Add(message + "\n" + stack);
        // Past the updaters' own, of content the game's servers give, which are not rebuilt here.
        if (type == LogType.Error && !message.StartsWith("[LocalizationUpdater]") && !message.StartsWith("[WhatIsNewUpdater]")) _errors.Add(message);
    }

    /// <summary>Forgets what came before (the last test's objects going with a fresh start).</summary>
    public void Clear()
    {
        _exceptions.Clear();
        _errors.Clear();
    }

    public void AssertNoException() => Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions));

    public void AssertNoError() => Assert.True(_errors.Count == 0, string.Join("\n", _errors));

    public void Dispose() => Application.logMessageReceived -= OnLog;
}

/// <summary>The map, car-selection and ending scenes of the host, reached behind the launch check by the game's own calls.</summary>
public class MapTests : IDisposable
{
    readonly Logged _logged = new Logged();
    readonly LocalWeb _web = new LocalWeb(); // the game's servers the UI scene's content updater asks

    public void Dispose()
    {
        _logged.Dispose();
        _web.Dispose();
        Play.Leave();
    }

    /// <summary>Behind the launch check on the title, the profile claimed as the title does (before any key gives the player a device).</summary>
    internal static void ToTitle()
    {
        Chain.ToTitle();
        InputHandler.Instance.SetSaveDataUser(InputHandler.Instance.Players[0].User);
        // The main scenes up and the globe awake with the profile (as a player's first look takes).
        Play.Until(() => StaticData.HasLoadedMainScenes && UserProfilePersistence.Instance.UserProfileReady && GlobeState.Instance != null && GlobeState.Instance.Alive);
        Play.Frames(30);
    }

    /// <summary>A plain screen for a state the host's UI scene doesn't show yet (another part's screen).</summary>
    static void Screen(string state)
    {
        Transform root = GameObject.Find("UIRoot").transform;
        if (!root.GetComponentsInChildren<ViewConfiguration>(true).Any(view => view.ShowOnStateList.Contains(state)))
            StartScenes.View(root, UILayers.Base, state);
    }

    [Fact]
    public void AWorldTourRaceIsPickedOnTheMapWithKeys_AndLoaded()
    {
        ToTitle();
        _logged.Clear();
        UserProfilePersistence.Instance.SetFavoriteSpeedUnity(SpeedConverterUtils.SpeedUnity.KilometersPerHour);
        ToWorldTour();
        Play.Frames(30);
        Assert.Equal("01_california", StaticData.LastSelectedCup.ItemId);

        // The legend's select zooms into the cup, whose first city is selected; Return opens its tracks.
        Key(KeyCode.Return);
        Play.Until(() => Play.TopState == "CAMPAIGN_CUP");
        Play.Frames(30);
        // Escape leaves the cup for the globe; Return zooms in again.
        Key(KeyCode.Escape);
        Play.Until(() => Play.TopState == "CAMPAIGN");
        Play.Frames(30);
        Key(KeyCode.Return);
        Play.Until(() => Play.TopState == "CAMPAIGN_CUP");
        Play.Frames(30);
        Key(KeyCode.Return);
        Assert.Equal("01_san_francisco", StaticData.SelectedCity);
        Assert.True(GlobeState.Instance.HasCitySelected);

        // The city's tracks, the first selected (the second locked until the first is raced): Return picks it, then the car.
        Play.Until(() => Play.TopState == "TRACK_SELECTION");
        Play.Frames(30);
        Assert.Equal(new[] { "san_francisco_01", "san_francisco_02" }, TrackSelectionManager.Instance.ActiveTemplates.Select(card => card.CurrentRace.ItemId));
        Assert.True(TrackSelectionManager.Instance.ActiveTemplates[1].IsBlocked);
        Key(KeyCode.Return);
        Assert.Equal("CAR_SELECTION", Play.TopState);
        Play.Frames(30);
        // The Return that picked the track has not readied the car: the car is chosen here, by its own Return.
        Assert.False(UnityEngine.Object.FindObjectOfType<CarSelectionViewModel>().ReadyBinding.Value);
        Key(KeyCode.Return);
        Play.Until(() => SceneManager.GetActiveScene().name == "san_francisco_01" && !LoadingManager.IsLoadingScene && RRApplication.Instance.Game.HasGameStarted);
        // The HUD names the unit the options set, km/h too (the unit it starts from).
        Play.Frames(5);
        Assert.Equal("km/h", UnityEngine.Object.FindObjectOfType<PlayerHudViewModel>().SpeedUnits.Value);
        _logged.AssertNoException();
    }

    /// <summary>A profile that has seen the reveals of what it starts with (each waits on its unlock popup).</summary>
    static void SeenReveals()
    {
        var profile = UserProfilePersistence.Instance.UserProfile;
        foreach (var item in profile.Cups.Cast<PlayerItem>().Concat(profile.TournamentCups).Concat(profile.Endurances))
        {
            item.SetUnlockAnimationAsSeen();
            item.SetUnlockNotificationAsSeen();
        }
    }

    /// <summary>Such a profile on the World Tour's globe as CampaignSelectionManager starts it: the globe turns to the cup last played.</summary>
    static void ToWorldTour()
    {
        SeenReveals();
        StaticData.SelectGameMode(EGameMode.Campaign);
        StaticData.StartSelectedGameMode();
        UIStateManager.ChangeState("CAMPAIGN");
    }

    [Fact]
    public void ACarWonIsRevealedOverTheMap_AndReturnTakesTheRevealAway()
    {
        ToTitle();
        _logged.Clear();
        PlayerItemValidator.GiveCar("bliss");
        ToWorldTour();
        Play.Until(() => Play.TopState == "UNLOCK_CAR", 900);
        Play.Until(() => !InputHandler.IsInputBlocked);
        Key(KeyCode.Return);
        Play.Until(() => !UIStateManager.IsStateActive("UNLOCK_CAR"), 120);
        Assert.True(UserProfilePersistence.Instance.GetPlayerCar("bliss").HasSeenUnlockAnimation());
        _logged.AssertNoException();
    }

    [Fact]
    public void ArrowsMoveTheCupsAndCitiesOfBothGlobes_AndARookieRaceIsPickedAndRaced()
    {
        var rookie = new Steamworks.AppId_t(1174880);
        Steamworks.SteamApps.StandInSetDlcOwned(rookie, true);
        try
        {
            foreach (string globe in new[] { "CAMPAIGN", "ROOKIE_CAMPAIGN" })
            {
                // From the mode menu's World Tour to the picker, then the World Tour or (right) the rookie season.
                ToCampaignPicker();
                if (globe == "ROOKIE_CAMPAIGN")
                    Key(KeyCode.RightArrow);
                // A profile that has seen the reveals of what it holds, its cars too.
                var profile = UserProfilePersistence.Instance.UserProfile;
                foreach (var item in profile.Cups.Cast<PlayerItem>().Concat(profile.TournamentCups).Concat(profile.Endurances).Concat(profile.Cars))
                {
                    item.SetUnlockAnimationAsSeen();
                    item.SetUnlockNotificationAsSeen();
                }
                Key(KeyCode.Return);
                Play.Until(() => Play.TopState == globe);
                Play.Frames(60);
                // The arrows walk the twelve cups (UnlockRule's) to the last and back to the first.
                var walked = new List<string> { Cup() };
                foreach (var key in Enumerable.Repeat(KeyCode.RightArrow, 11).Concat(Enumerable.Repeat(KeyCode.LeftArrow, 11)))
                {
                    Key(key);
                    walked.Add(Cup());
                }
                Assert.Equal(Twelve.Concat(Twelve.Reverse().Skip(1)), walked);

                // Into the first cup: the arrows move between its cities (the rookie season's its own).
                Key(KeyCode.Return);
                Play.Until(() => Play.TopState == globe + "_CUP");
                Play.Frames(30);
                string[] cities = globe == "CAMPAIGN" ? new[] { "01_san_francisco", "02_sequoia_national_park" } : new[] { "rookie_san_francisco", "rookie_los_angeles" };
                Assert.Equal(cities[0], City());
                Key(KeyCode.RightArrow);
                Assert.Equal(cities[1], City());
                Key(KeyCode.LeftArrow);
                Assert.Equal(cities[0], City());
                _logged.AssertNoException();
            }
            // A rookie city holds one race: Return on it picks the race and goes on to the car.
            Key(KeyCode.Return);
            Play.Until(() => Play.TopState == "CAR_SELECTION");
            Assert.Equal("san_francisco_01", ExtraCampaignGameModeData.GetInstance().SelectedLiveTrialRace.RaceItemId);

            // With the season's first 23 races run, the last cup's second city races the season's race 1 + 2 * (12 - 1): kilauea_01.
            var season = ExtraCampaign.RookieModeCampaign.Data.Configuration.RaceList;
            var saved = UserProfilePersistence.Instance.UserProfile.GetExtraCampaignSaveData(ExtraCampaign.RookieModeCampaign);
            foreach (var race in season.Take(23))
                saved.GetRaceData(race.RaceItemId).BestPosition = 1;
            UserProfilePersistence.Instance.CommitProfile();
            Play.Frames(1);
            Chain.ToTitle(keepSaves: true);
            MenuTests.Walk(KeyCode.Return, "PLAYERCOUNT_SELECTION", KeyCode.Return, "MODE_SELECTION", KeyCode.Return, "CAMPAIGN_SELECTION", KeyCode.RightArrow);
            var rookieData = UserProfilePersistence.Instance.UserProfile.RookieModeUserData;
            foreach (var item in rookieData.Cups.Cast<PlayerItem>().Concat(rookieData.Cities))
                item.SetUnlockAnimationAsSeen();
            MenuTests.Walk(KeyCode.Return, "ROOKIE_CAMPAIGN");
            for (int i = 0; i < 11; i++)
                Key(KeyCode.RightArrow);
            Assert.Equal("12_hawaii", Cup());
            MenuTests.Walk(KeyCode.Return, "ROOKIE_CAMPAIGN_CUP", KeyCode.RightArrow);
            Assert.Equal("rookie_kilauea_01", City());
            MenuTests.Walk(KeyCode.Return, "CAR_SELECTION");
            Assert.Equal(("kilauea_01", "kilauea_01"), (season[23].RaceItemId, ExtraCampaignGameModeData.GetInstance().SelectedLiveTrialRace.RaceItemId));
            // Return there races it.
            Key(KeyCode.Return);
            Play.Until(() => SceneManager.GetActiveScene().name == "kilauea_01" && !LoadingManager.IsLoadingScene && RRApplication.Instance.Game.HasGameStarted, 900);
            _logged.AssertNoException();
        }
        finally { Steamworks.SteamApps.StandInSetDlcOwned(rookie, false); }
    }

    [Fact]
    public void AnAddedCupsCityShowsItsHeaderBasesAndTrophy_AndItsSecondRaceIsPickedAndRaced()
    {
        ToCampaignPicker();
        // The catalogue's 109 races (one gold each for the all-gold achievement): an ordinary city holds 2 or 3, a bonus city one.
        Assert.Equal(Branevia.HorizonChase.Achievements.AchievementManager._totalNumberOfRaces, GameItemContainer.Instance.Races.Count);
        Assert.All(GameItemContainer.Instance.GetItemsOfType<City>(), city => Assert.Contains(city.RacesIds.Count, city.IsBonus ? new[] { 1 } : new[] { 2, 3 }));
        // Tokens for South Africa (a win and its fuel), then Cape Town's first race won, which opens its second.
        var profile = UserProfilePersistence.Instance;
        profile.GetPlayerRace("san_francisco_01").BestPosition = 1;
        profile.GetPlayerRace("san_francisco_01").FuelRemaining = 250;
        PlayerItemValidator.Validate();
        profile.GetPlayerRace("cape_town_01").BestPosition = 1;
        PlayerItemValidator.Validate();
        var saved = profile.UserProfile;
        foreach (var item in saved.Cups.Cast<PlayerItem>().Concat(saved.TournamentCups).Concat(saved.Endurances).Concat(saved.Cars).Concat(saved.Cities).Concat(saved.Races))
        {
            item.SetUnlockAnimationAsSeen();
            item.SetUnlockNotificationAsSeen();
        }
        Key(KeyCode.Return);
        // The live trials' opening (Chile's cup brings it) is shown over the globe first: Return confirms it.
        Play.Until(() => Play.TopState == "UNLOCK_POPUP_SPECIAL", 900);
        AfterRaceTests.ReturnUntil(() => Play.TopState == "CAMPAIGN");
        Play.Until(() => !InputHandler.IsInputBlocked);
        Play.Frames(60);
        for (int i = 0; i < 3; i++)
            Key(KeyCode.RightArrow);
        Assert.Equal("04_south_africa", Cup());

        // Its first city: the header, the three bases (the first passed) and the first race's trophy.
        Key(KeyCode.Return);
        Play.Until(() => Play.TopState == "CAMPAIGN_CUP");
        Play.Frames(30);
        Assert.Equal("18_cape_town", City());
        var city = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<CityViewModel>();
        Assert.Equal((true, true, true, true), (city.NormalHeaderBinding.Value, city.BaseIncomplete3.Value, city.Passed1Base3.Value, city.FirstTrophy.Value));
        // The final city, locked still, shows its priced layout under the final city's header alone.
        var final = CityPlacementManager.FinalCityViewModel;
        Assert.Equal(("06_kilauea", true, true, false), (final.CityId, final.LockedCity.Value, final.BonusHeaderBinding.Value, final.NormalHeaderBinding.Value));

        // Its tracks, the second open: the right arrow and Return pick it, Return on the car races it.
        Key(KeyCode.Return);
        Play.Until(() => Play.TopState == "TRACK_SELECTION");
        Play.Frames(30);
        Assert.Equal(new[] { "cape_town_01", "cape_town_02", "cape_town_03" }, TrackSelectionManager.Instance.ActiveTemplates.Select(card => card.CurrentRace.ItemId));
        Key(KeyCode.RightArrow);
        Key(KeyCode.Return);
        Play.Until(() => Play.TopState == "CAR_SELECTION");
        Play.Frames(30);
        Key(KeyCode.Return);
        Play.Until(() => SceneManager.GetActiveScene().name == "cape_town_02" && !LoadingManager.IsLoadingScene && RRApplication.Instance.Game.HasGameStarted, 900);
        Play.Finish(1);
        Assert.Equal(1, profile.GetPlayerRace("cape_town_02").BestPosition);
        _logged.AssertNoException();
    }

    static readonly string[] Twelve = { "01_california", "02_chile", "03_brazil", "04_south_africa", "05_greece", "06_iceland",
        "07_united_arab_emirates", "08_india", "09_australia", "10_china", "11_japan", "12_hawaii" };
    static string Cup() => GlobeState.Instance.CupController.CupDataList[GlobeState.Instance.CupController.CurrentCupIndex].View.CupItem.ItemId;
    static string City() => UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform.parent.name;

    static void Key(KeyCode key)
    {
        UnityEngine.StandIn.Keys.Press(key);
        Play.Frames(1);
        UnityEngine.StandIn.Keys.Release(key);
        Play.Frames(1);
    }

    /// <summary>
    /// From the title, signed in to Steam (where the run's ghost goes, as the title's key signs the default user in), a run of
    /// the track driven to the finish: the replay manager keeps the run (locally and on the replay platforms).
    /// </summary>
    void ARunKeptAsAGhost()
    {
        // A new process holds no replay platform nor cached runs yet.
        ((System.Collections.IDictionary)typeof(LocalReplayCache).GetField("_cachedUserData", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        typeof(ReplayManager).GetField("_platform", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        ToTitle();
        _logged.Clear();
        var platform = (Branevia.HorizonChase.Input.Platform.Pc.PcInputPlatform)InputHandler.Instance.Platform;
        platform.LoginDefaultUser();
        Online.Frames(() => ((Branevia.HorizonChase.Input.Platform.Pc.PcInputUser)platform.DefaultUser).SteamId != 0);
        Online.Finish(Online.LoadRace("san_francisco_01"));
        for (int i = 0; i < 10; i++) Online.Frame(); // Steam answers the upload's calls
    }

    [Fact]
    public void ASecondRunOfATrackRacesTheFirstRunsGhost()
    {
        ARunKeptAsAGhost();

        // The run picked as the track screen picks a ghost, then the same track again.
        List<ReplayMetadata> ghosts = null;
        ReplayManager.Platform.GetMetadata(EOnlineUserFilter.Global, "san_francisco_01", 1, 5, result => ghosts = result);
        Online.Frames(() => ghosts != null);
        StaticData.GhostEnabled = true;
        StaticData.ReplayMetadata = ghosts[0];
        StaticData.HasReplayData = true;
        Online.LoadRace("san_francisco_01");
        Online.Frames(() => RRApplication.Instance.ReplayManager.GhostCurve != null);
        Play.Frames(60);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<GhostCarTrackView>());
        _logged.AssertNoException();
    }

    [Fact]
    public void AGhostListedOnTheTrackCard_IsRacedByReturnOnItsRow()
    {
        // A run of the track (its ghost kept), and back to the menu.
        ARunKeptAsAGhost();
        com.branevia.platform.PlayerItemContainer.Instance.GetPlayerItem<com.branevia.retroracers.model.item.player.race.PlayerRace>("san_francisco_01").BestPosition = 1;
        UIStateManager.BackToMenu();
        Online.Frames(() => SceneManager.GetActiveScene().name == HorizonScene.Title.Name && !LoadingManager.IsLoadingScene, 1200);

        // The city's tracks: the ghost key lists the track's ghosts and focuses the first, whose Return goes on to the car.
        ToWorldTour();
        // What the run unlocked is revealed over the globe first: Return confirms each.
        Online.Frames(() =>
        {
            UnityEngine.StandIn.Keys.SetKey(KeyCode.Return, Time.frameCount % 20 == 0 && UIStateManager.GetTopActiveLayer() > 0);
            return Play.TopState == "CAMPAIGN" && UIStateManager.GetTopActiveLayer() == 0 && !BaseProgressController<CampaignProgressController>.IsPlayingUnlockEvent;
        }, 2400);
        UnityEngine.StandIn.Keys.Release(KeyCode.Return);
        Play.Frames(30);
        Key(KeyCode.Return);
        Online.Frames(() => Play.TopState == "CAMPAIGN_CUP");
        Play.Frames(30);
        Key(KeyCode.Return);
        Online.Frames(() => Play.TopState == "TRACK_SELECTION");
        Play.Frames(30);
        Key(KeyCode.DownArrow);
        Online.Frames(() => UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject?.GetComponent<Branevia.HorizonChase.NewUI.Utilities.GhostSelectionButton>() != null, 300);
        Key(KeyCode.Return);
        Online.Frames(() => Play.TopState == "CAR_SELECTION", 60);
        Assert.True(StaticData.HasReplayData);
        _logged.AssertNoException();
    }

    [Fact]
    public void AnEnduranceRaceOffersItsPrizeUpgradesFromTheRacesUpgradeManager()
    {
        ToTitle();
        _logged.Clear();
        var endurance = Play.StartEndurance();
        Play.Race();

        // What a won prize race's upgrade picker lists (RewardsNewUpgradeEnduranceViewModel): nothing installed yet, the first three.
        Assert.Equal(new[] { "upgrade_max_speed", "upgrade_acceleration", "upgrade_nitro_uses" },
            endurance.GetAvailableUpgrades(InputHandler.Instance.Players[0].User).Select(upgrade => upgrade.ItemId));
        _logged.AssertNoException();
    }

    /// <summary>A first race of the mode driven to its results: the ending scenes show what the series left.</summary>
    static void RaceOnce(EGameMode mode)
    {
        StaticData.StartGameMode(mode);
        StaticData.GameModeData.PlayerCars[0] = "cruiser";
        if (StaticData.GameModeData is TournamentGameModeData tournament)
        {
            tournament.SelectedCup = GameItemContainer.Instance.GetGameItem<Cup>("01_california");
            tournament.Difficulty = UserProfile.ETournamentMode.Easy;
        }
        if (StaticData.GameModeData is EnduranceGameModeData endurance)
        {
            endurance.Difficulty = UserProfile.EEnduranceMode.Races12;
            endurance.StartNew();
        }
        if (mode == EGameMode.Campaign)
            LoadingManager.Instance.CacheTrack("san_francisco_01");
        Play.Race();
        Play.Finish(1);
        Play.Frames(5 * 60); // the race's telemetry goes out after 5 s, as the results are read
        // Back on the title (the race's scenes unloaded, the UI kept), as after a series' last results.
        LoadingManager.Instance.LoadHorizonScene(HorizonScene.Title);
        Play.Until(() => !LoadingManager.IsLoadingScene && StaticData.HasLoadedMainScenes);
        Play.Frames(30);
    }

    [Fact]
    public void TheWorldToursLastRaceRun_ItsEndingShowsWithNoLoadingScreen_AndReturnsToHawaiisCupUnderTheMirrorModePopup()
    {
        ToTitle();
        _logged.Clear();
        // Every cup open as the unlock-all cheat opens them, Hawaii's cities too; Kilauea III run to fourth place, its results and
        // score passed by Return.
        SeenReveals();
        PlayerItemValidator.GiveAllCups(true);
        PlayerItemValidator.ValidateCities(GameItemContainer.Instance.GetGameItem<Cup>("12_hawaii"), 0, true);
        AfterRaceTests.LoadWorldTourRace("kilauea_03");
        Play.Until(() => !LoadingManager.IsLoadingScene && RRApplication.Instance != null && RRApplication.Instance.Game.HasGameStarted, 900);
        ((PlayerGameplayData)StaticData.CurrentRaceData.PlayerData[0]).PlayerCar.RacePosition = 3; // fourth, as the score screen reads it
        Play.Finish(4);
        AfterRaceTests.ReturnUntil(() => SceneManager.GetActiveScene().name == HorizonScene.CampaignEnding.Name);
        // The cutscene shows with no loading screen over it once its scene has loaded, and its credits end on the completion screen.
        Play.Until(() => !LoadingManager.IsLoadingScene, 300);
        Play.Frames(2);
        Assert.False(UIStateManager.IsStateActive("LOADING"));
        Play.Until(() => Play.TopState == "CAMPAIGN_COMPLETE", 4000);
        Play.Until(() => !InputHandler.IsInputBlocked);
        Key(KeyCode.Return);
        // Back on the globe, the tour goes on in Hawaii's cup under the mirror mode's popup; Return closes it, Return opens a city's tracks.
        Play.Until(() => Play.TopState == "UNLOCK_POPUP_SPECIAL" && UIStateManager.IsStateActive("CAMPAIGN_CUP"), 1800);
        Assert.Equal("12_hawaii", Cup());
        AfterRaceTests.ReturnUntil(() => UIStateManager.GetTopActiveLayer() == 0);
        Play.Until(() => Play.TopState == "CAMPAIGN_CUP" && !InputHandler.IsInputBlocked && !CampaignProgressController.IsPlayingUnlockEvent, 300);
        Play.Frames(60);
        Key(KeyCode.Return);
        Play.Until(() => Play.TopState == "TRACK_SELECTION", 60);
        _logged.AssertNoException();
        _logged.AssertNoError();
    }

    [Fact]
    public void EachModesEndingSceneLoadsWithItsManager()
    {
        ToTitle();
        _logged.Clear();
        Screen("RESULTS");
        RaceOnce(EGameMode.Campaign);
        UIStateManager.GoToCampaignEnding();
        Play.Until(() => !LoadingManager.IsLoadingScene);
        Assert.Equal(HorizonScene.CampaignEnding.Name, SceneManager.GetActiveScene().name);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<CampaignEndingManager>());

        // The tournament's last results load its podium (TournamentGameModeData.cs:214), whose results lead on to the cutscene.
        RaceOnce(EGameMode.Tournament);
        LoadingManager.Instance.CacheTrack("los_angeles_01"); // the cup's last race, which its defeat (or podium) names the cup by
        LoadingManager.Instance.LoadHorizonScene(HorizonScene.TournamentPodium);
        Play.Until(() => !LoadingManager.IsLoadingScene);
        Assert.Equal(HorizonScene.TournamentPodium.Name, SceneManager.GetActiveScene().name);
        StaticData.GameModeData.OnAfterResultsShown();
        Play.Frames(2);

        RaceOnce(EGameMode.Endurance);
        UIStateManager.GoToEndurancePodium();
        Play.Until(() => !LoadingManager.IsLoadingScene);
        Assert.Equal(HorizonScene.EndurancePodium.Name, SceneManager.GetActiveScene().name);
        Assert.Same(UnityEngine.Object.FindObjectOfType<MultiRaceEndingManager>(), MultiRaceEndingManager.Instance);
        _logged.AssertNoException();
    }

    [Fact]
    public void TheRookieSeasonsTwentyFourthRace_BringsTheLicence_AndOnceItIsClosedTheRookieGlobeMovesAndOpensACupByKeys()
    {
        var rookie = new Steamworks.AppId_t(1174880);
        Steamworks.SteamApps.StandInSetDlcOwned(rookie, true);
        try
        {
            // From the mode menu's World Tour to the picker, right to the rookie season, its globe.
            ToCampaignPicker();
            Key(KeyCode.RightArrow);
            SeenReveals();
            Key(KeyCode.Return);
            var season = (RookieExtraCampaignData)ExtraCampaign.RookieModeCampaign.Data;
            var catalogue = GameItemContainer.Instance.GetCupsList();
            string Cup() => catalogue[GlobeState.Instance.CupController.CurrentCupIndex].ItemId; // the map scene loads again after each race
            string City() => UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject?.transform.parent.name;
            // Each race of the season in its order: its cup and city by arrows and Return, Return on the car, won; the results
            // passed by Return, back on the rookie globe, which has taken the loading screen's place once the load ends (its unlock
            // popups confirmed by Return).
            for (int race = 0; race < 24; race++)
            {
                string cup = season.CampaignCups[race / 2].ItemId, city = season.CampaignCups[race / 2].CityIds[race % 2];
                Settle();
                if (Play.TopState == "ROOKIE_CAMPAIGN_CUP" && Cup() != cup)
                {
                    Key(KeyCode.Escape);
                    Play.Until(() => Play.TopState == "ROOKIE_CAMPAIGN");
                    Play.Frames(30);
                }
                if (Play.TopState == "ROOKIE_CAMPAIGN")
                {
                    for (int i = 0; i < 12 && Cup() != cup; i++)
                        Key(KeyCode.RightArrow);
                    Key(KeyCode.Return);
                    Play.Until(() => Play.TopState == "ROOKIE_CAMPAIGN_CUP");
                    Play.Frames(30);
                }
                for (int i = 0; i < 2 && City() != city; i++)
                    Key(KeyCode.RightArrow);
                Assert.Equal(city, City());
                Key(KeyCode.Return);
                Play.Until(() => Play.TopState == "CAR_SELECTION");
                Play.Frames(30);
                Key(KeyCode.Return);
                Play.Until(() => !LoadingManager.IsLoadingScene && RRApplication.Instance != null && RRApplication.Instance.Game.HasGameStarted, 900);
                Assert.Equal(season.CampaignCities.Find(c => c.ItemId == city).RacesIds[0], SceneManager.GetActiveScene().name);
                Play.Finish(1);
                AfterRaceTests.ReturnUntil(() => LoadingManager.IsLoadingScene);
                Play.Until(() => !LoadingManager.IsLoadingScene && SceneManager.GetActiveScene().name == HorizonScene.Title.Name, 1200);
                Assert.StartsWith("ROOKIE_CAMPAIGN", Branevia.UI.Base.UIManager.Instance.OrderedStates[0]);
            }
            // The 24th race won, the licence is shown over the globe; its back key (Escape) closes it and ends its event.
            Play.Until(() => UIStateManager.IsStateActive("ROOKIE_DRIVERS_LICENSE_RECEIVE"), 1200);
            Play.Until(() => !InputHandler.IsInputBlocked);
            Key(KeyCode.Escape);
            Assert.False(UIStateManager.IsStateActive("ROOKIE_DRIVERS_LICENSE_RECEIVE"));
            Play.Until(() => !RookieProgressController.GetInstance().PlayingEvent, 300);
            Play.Frames(30);
            // The rookie globe answers its keys: the arrows move between the cups, Return opens one, its first city in focus.
            Assert.Equal("ROOKIE_CAMPAIGN", Play.TopState);
            Key(KeyCode.LeftArrow);
            Assert.Equal("11_japan", Cup());
            Key(KeyCode.Return);
            Play.Until(() => Play.TopState == "ROOKIE_CAMPAIGN_CUP");
            Play.Frames(30);
            Assert.Equal("rookie_tokyo_01", City());
            // Back on the globe, the licence's key opens it.
            Key(KeyCode.Escape);
            Play.Until(() => Play.TopState == "ROOKIE_CAMPAIGN");
            Play.Frames(30);
            Key(Enum.Parse<KeyCode>(Branevia.Pattern.Singleton.SingletonResourceScriptableObject<Branevia.HorizonChase.Model.UI.KeyDisplayConfigData>.Instance.GetKeyDisplayData("drivers_license_button").Button.KeyboardKey.ToString()));
            Assert.True(UIStateManager.IsStateActive("ROOKIE_DRIVERS_LICENSE"));
            _logged.AssertNoException();
        }
        finally { Steamworks.SteamApps.StandInSetDlcOwned(rookie, false); }
    }

    [Fact]
    public void ABonusCitysUnlockPlayedInItsCup_ThenBackOnTheGlobe_NoErrorIsLogged_AndTheArrowsMoveTheCups()
    {
        ToTitle();
        _logged.Clear();
        // California's cities open, Death Valley's unlock unseen: Return zooms into the cup, where it plays (its popup and the bonus
        // tutorial closed by Return) and ends on Death Valley; Escape goes back to the globe, whose arrows move the cups.
        PlayerItemValidator.ValidateCities(GameItemContainer.Instance.GetGameItem<Cup>("01_california"), 0, true);
        ToWorldTour();
        Play.Frames(30);
        Key(KeyCode.Return);
        Play.Until(() => CampaignProgressController.IsPlayingUnlockEvent, 300);
        Settle("CAMPAIGN");
        Assert.Equal("04_death_valley", City());
        Key(KeyCode.Escape);
        Play.Until(() => Play.TopState == "CAMPAIGN");
        Play.Frames(30);
        Key(KeyCode.RightArrow);
        Assert.Equal("02_chile", Cup());
        _logged.AssertNoException();
        _logged.AssertNoError();
    }

    [Fact]
    public void ACupWon_ItsCongratulationShowsOverTheGlobe_AndReturnClosesIt()
    {
        ToTitle();
        _logged.Clear();
        // California's races won (its bonus city's aside) as their results record them, each opening what its tokens reach.
        var profile = UserProfilePersistence.Instance;
        for (int pass = 0; pass < 3; pass++)
            foreach (var race in GameItemContainer.Instance.GetRacesList().Where(r => r.CupId == "01_california" && r.CityId != "04_death_valley"))
                if (profile.GetPlayerRace(race.ItemId) is var won && won != null)
                {
                    won.BestPosition = 1;
                    PlayerItemValidator.Validate();
                }
        profile.CommitProfile();
        Play.Frames(1);
        // The next launch's globe shows the cup's congratulation, which takes its Return.
        NextLaunchsGlobeUntil("CUP_COMPLETED");
        Key(KeyCode.Return);
        Play.Until(() => Play.TopState != "CUP_COMPLETED" && UserProfilePersistence.Instance.GetPlayerCup("01_california").HasSeenCongratulations(), 120);
        _logged.AssertNoException();
    }

    [Fact]
    public void ABonusCitysUpgradeLeftInTheRace_IsChosenOverTheGlobeByKeys_AndTheFifthOffersTheCampaignUpgradesNotInstalled()
    {
        ToTitle();
        _logged.Clear();
        // Death Valley, then (three bonus cities more won, their upgrades chosen) Atacama: its cup's cities open, won by keys and
        // the game closed on the race's offer of the upgrade.
        foreach (var bonus in new[] { new { Race = "death_valley", Won = new string[0], Offered = new[] { "upgrade_max_speed", "upgrade_acceleration", "upgrade_nitro_uses" } },
            new { Race = "atacama_01", Won = new[] { "amazon_01", "mauna_kea_01", "pretoria_01" }, Offered = new[] { "upgrade_steering", "upgrade_nitro_max_speed", "upgrade_max_speed_with_nitro" } } })
        {
            PlayerItemValidator.ValidateCities(GameItemContainer.Instance.GetGameItem<Cup>(GameItemContainer.Instance.GetGameItem<Race>(bonus.Race).CupId), 0, true);
            foreach (string won in bonus.Won)
                UserProfilePersistence.Instance.AddPlayerRaceToUserProfile(new PlayerRace(GameItemContainer.Instance.GetGameItem<Race>(won)) { BestPosition = 1 });
            foreach (string upgrade in new[] { "upgrade_acceleration", "upgrade_nitro_uses", "upgrade_max_fuel" }.Take(bonus.Won.Length))
                StaticData.GameModeData.InstallUpgrade(GameItemContainer.Instance.GetGameItem<Upgrade>(upgrade));
            AfterRaceTests.LoadWorldTourRace(bonus.Race);
            Play.Until(() => !LoadingManager.IsLoadingScene && RRApplication.Instance != null && RRApplication.Instance.Game.HasGameStarted, 900);
            Play.Finish(1);
            AfterRaceTests.ReturnUntil(() => Play.TopState == "REWARDS_NEW_UPGRADE");

            // The next launch's globe offers it past its reveals (Return): Return lists the upgrades not installed in the catalogue's
            // order, Return chooses the first, again installs it, and the globe takes its arrows again.
            NextLaunchsGlobeUntil("UNLOCK_NEW_UPGRADE");
            Key(KeyCode.Return);
            Play.Until(() => Play.TopState == "UNLOCK_SELECT_UPGRADE", 60);
            Play.Frames(30);
            Assert.Equal(bonus.Offered, GameObject.Find("UIRoot").GetComponentInChildren<RewardsSelectUpgradeViewModel>().Upgrades.Value.Select(upgrade => upgrade.Upgrade.ItemId));
            Key(KeyCode.Return);
            Key(KeyCode.Return);
            Assert.Contains(UserProfilePersistence.Instance.UserProfile.Upgrades, upgrade => upgrade.BaseGameItemId == bonus.Offered[0]);
            Settle("CAMPAIGN");
            Key(KeyCode.RightArrow);
            Assert.Equal("02_chile", Cup());
        }
        _logged.AssertNoException();
    }

    [Fact]
    public void ABonusCitysUpgradePickedInTheRace_ArrowsMoveBetweenTheOffers_TheCancelKeyTakesAChoiceBack_AndTheThirdIsInstalled()
    {
        ToTitle();
        _logged.Clear();
        // Death Valley won: past its results Return shows its upgrade, and Return lists the three offered.
        PlayerItemValidator.ValidateCities(GameItemContainer.Instance.GetGameItem<Cup>("01_california"), 0, true);
        AfterRaceTests.LoadWorldTourRace("death_valley");
        Play.Until(() => !LoadingManager.IsLoadingScene && RRApplication.Instance != null && RRApplication.Instance.Game.HasGameStarted, 900);
        Play.Finish(1);
        AfterRaceTests.ReturnUntil(() => Play.TopState == "REWARDS_NEW_UPGRADE");
        Play.Until(() => !InputHandler.IsInputBlocked);
        Key(KeyCode.Return);
        Play.Until(() => Play.TopState == "REWARDS_SELECT_UPGRADE", 60);
        Play.Frames(30);
        // Right and Return choose the second; the others take no focus then; the cancel key (Escape) takes the choice back.
        Key(KeyCode.RightArrow);
        Key(KeyCode.Return);
        var chosen = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        Key(KeyCode.RightArrow);
        Assert.Same(chosen, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
        Key(KeyCode.Escape);
        // Right to the third, Return chooses and again installs it; the bonus city's race leaves for the map.
        Key(KeyCode.RightArrow);
        Key(KeyCode.Return);
        Key(KeyCode.Return);
        Assert.Equal(new[] { "upgrade_nitro_uses" }, UserProfilePersistence.Instance.UserProfile.Upgrades.Select(upgrade => upgrade.BaseGameItemId));
        Play.Until(() => SceneManager.GetActiveScene().name == HorizonScene.Title.Name && !LoadingManager.IsLoadingScene, 1200);
        _logged.AssertNoException();
    }

    /// <summary>The next launch, by keys, on the World Tour's globe, the reveals before the given popup confirmed by Return; the popup takes keys.</summary>
    static void NextLaunchsGlobeUntil(string popup)
    {
        Chain.ToTitle(keepSaves: true);
        MenuTests.Walk(KeyCode.Return, "PLAYERCOUNT_SELECTION", KeyCode.Return, "MODE_SELECTION", KeyCode.Return, "CAMPAIGN_SELECTION", KeyCode.Return);
        Play.Until(() =>
        {
            UnityEngine.StandIn.Keys.SetKey(KeyCode.Return, Time.frameCount % 20 == 0 && Play.TopState != popup && UIStateManager.GetTopActiveLayer() > 0);
            return Play.TopState == popup;
        }, 2400);
        UnityEngine.StandIn.Keys.Release(KeyCode.Return);
        Play.Until(() => !InputHandler.IsInputBlocked);
    }

    /// <summary>From the title, by keys, to the mode menu's World Tour and on to the campaign picker.</summary>
    void ToCampaignPicker()
    {
        MenuTests.ToModeMenu();
        Play.Until(() => StaticData.HasLoadedMainScenes && GlobeState.Instance != null && GlobeState.Instance.Alive);
        _logged.Clear();
        Key(KeyCode.Return);
        Play.Until(() => Play.TopState == "CAMPAIGN_SELECTION");
        Play.Frames(30);
    }

    /// <summary>The rookie globe (or the given one) settled: its unlock popups confirmed by Return, no event playing, the keys taken.</summary>
    static void Settle(string globe = "ROOKIE_CAMPAIGN")
    {
        Play.Until(() =>
        {
            UnityEngine.StandIn.Keys.SetKey(KeyCode.Return, Time.frameCount % 20 == 0 && UIStateManager.GetTopActiveLayer() > 0);
            return (Play.TopState == globe || Play.TopState == globe + "_CUP") && UIStateManager.GetTopActiveLayer() == 0
                && !RookieProgressController.GetInstance().PlayingEvent && !CampaignProgressController.IsPlayingUnlockEvent && !InputHandler.IsInputBlocked;
        }, 2400);
        UnityEngine.StandIn.Keys.Release(KeyCode.Return);
        Play.Frames(60);
    }
}
