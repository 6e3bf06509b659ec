using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.LiveTrials;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.Model.UI;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.HorizonChase.Replay.Util;
using Branevia.Pattern.Singleton;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>The menu screens of the host's UI scene, from the title behind the launch check, by keys and the game's own calls.</summary>
public class MenuTests : IDisposable
{
    /// <summary>
    /// Every Exception-type log of the test, from construction on; NoExceptions fails on any of
    /// them.
    /// </summary>
    readonly List<string> _exceptions = new List<string>();

    /// <summary>
    /// Subscribes first, so exceptions raised while the scene starts up are caught too.
    /// </summary>
    public MenuTests()
    {
        Application.logMessageReceived += OnLog;
        // The icon loader of a former test: its loop and its textures went with that test's objects.
        LocalWeb.SetStatic(typeof(AvatarDownloader), "_isInitialized", false);
        foreach (string cache in new[] { "_bigAvatarCache", "_smallAvatarCache" })
            ((System.Collections.IDictionary)typeof(AvatarDownloader).GetField(cache, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).Clear();
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        // A test that fails between a press and its release would leave the key down for the next
        // test; releasing them all keeps each test's input clean.
        foreach (var key in new[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.Return, KeyCode.PageDown }) Keys.Release(key);
        // Season, localization and what's-new state go back to unloaded, so the next test's
        // LocalWeb data is read again rather than this test's.
        LocalWeb.SetStatic(typeof(LiveTrialsService), "HasLoadedSeasonData", false);
        LocalWeb.SetStatic(typeof(LocalizationUpdater), "_isLoaded", false);
        LocalWeb.SetStatic(typeof(WhatIsNewUpdater), "_image", null);
        LiveTrialsService.LoadedSeason = null;
        LiveTrialsSeason.Instance = null;
    }

    void OnLog(string message, string stack, LogType type)
    {
        if (type == LogType.Exception) _exceptions.Add(message + "\n" + stack);
    }

    /// <summary>
    /// Distinct keeps an exception logged on every frame to a single line of the failure message.
    /// </summary>
    void NoExceptions() => Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));

    /// <summary>Title, a key for the player count screen, one player (its button's submit): the mode menu.</summary>
    internal static ModeSelectionViewModel ToModeMenu()
    {
        // Chain.ToTitle starts the title, so this can be called at the start of any test.
        Chain.ToTitle();
        Tap(KeyCode.Return);
        Assert.True(Chain.Run(() => Chain.TopState == "PLAYERCOUNT_SELECTION", 30));
        Submit(GameObject.Find("PLAYERCOUNT_SELECTION/Single"));
        Assert.True(Chain.Run(() => Chain.TopState == "MODE_SELECTION", 30));
        // The mode menu is left to settle before its view model is handed back.
        Chain.Frames(30);
        return ModeSelectionViewModel.Instance;
    }

    /// <summary>The mode's button selected, then submitted, as the menu's navigation does.</summary>
    static void StartMode(string button)
    {
        GameObject item = GameObject.Find("MODE_SELECTION/" + button);
        // Select before submit, in the order keyboard navigation gives them, so the button is the
        // current selection when it is submitted.
        ExecuteEvents.Execute(item, new BaseEventData(EventSystem.current), ExecuteEvents.selectHandler);
        Submit(item);
    }

    static void Submit(GameObject target)
    {
        ExecuteEvents.Execute(target, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        // A few frames for the screen change the submit starts.
        Chain.Frames(3);
    }

    /// <summary>A button legend's key pressed once keys are taken (the legends manager runs the screen's action for it).</summary>
    static void Legend(string id)
    {
        // The key comes from the game's key display data for that legend, so the test presses
        // whatever key the legend shows, not a fixed one.
        Walk(Enum.Parse<KeyCode>(SingletonResourceScriptableObject<KeyDisplayConfigData>.Instance.GetKeyDisplayData(id).Button.KeyboardKey.ToString()));
        Chain.Frames(1);
    }

    internal static void Tap(KeyCode key)
    {
        // Held for exactly one frame, so the key-down is seen once; the two frames after the
        // release let its handlers run.
        Keys.Press(key);
        PlayerLoop.Frame();
        Keys.Release(key);
        Chain.Frames(2);
    }

    /// <summary>Keys as a player presses them, each once keys are taken again; a state name waits for that screen and its focus.</summary>
    internal static void Walk(params object[] steps)
    {
        foreach (object step in steps)
        {
            if (step is KeyCode key)
            {
                // A key tapped while input is blocked is not acted on, so each key first waits for
                // input to open.
                Assert.True(Chain.Run(() => !InputHandler.IsInputBlocked, 120));
                Tap(key);
                continue;
            }
            // A state name waits long enough for a scene load, and the message names the state
            // actually on top; the 30 frames after let the screen take its focus.
            Assert.True(Chain.Run(() => Chain.TopState == (string)step, 600), step + " expected, " + Chain.TopState);
            Chain.Frames(30);
        }
    }

    /// <summary>
    /// A missing object or Text component fails with a null reference, not an assertion.
    /// </summary>
    internal static string Text(string path) => GameObject.Find(path).GetComponent<Text>().text;

    /// <summary>The music the player hears once its fade is through: the louder of the two sources playing.</summary>
    static string Music()
    {
        // Long enough for a fade between the two sources to finish.
        Chain.Frames(120);
        var audio = AudioManager.Instance;
        // Null when neither source is playing.
        return new[] { audio.SourceA, audio.SourceB }.Where(source => source.isPlaying).OrderByDescending(source => source.volume).FirstOrDefault()?.clip.name;
    }

    [Fact]
    public void WorldTourOpensTheCampaignPicker_ArrowsMoveOverTheLockedAddOns_AndBackReturns()
    {
        ToModeMenu();
        StartMode("WorldTour");
        Assert.True(Chain.Run(() => Chain.TopState == "CAMPAIGN_SELECTION", 30));
        var picker = CampaignSelectionManager.Instance;
        Assert.True(picker.WorldTour.IsSelected.Value);

        Tap(KeyCode.RightArrow);
        Assert.True(picker.Extra02.IsSelected.Value);
        Assert.True(picker.Extra02.IsLocked.Value);
        Assert.Equal(TextLocalization.Localize("ext2_store_call_to_action_steam"), picker.DLC02LockedText.Value);

        Legend("back");
        Assert.Equal("MODE_SELECTION", Chain.TopState);
        NoExceptions();
    }

    [Fact]
    public void AnOwnedAddOnCampaignOpensItsRaceScreen_AWonRaceReturnsToItWithItsTrophy()
    {
        var summer = new AppId_t(1137940);
        SteamApps.StandInSetDlcOwned(summer, true);
        // Ownership is set back in finally, so a failing test leaves the add-on unowned for the
        // next one.
        try
        {
            ToModeMenu();
            StartMode("WorldTour");
            Assert.True(Chain.Run(() => Chain.TopState == "CAMPAIGN_SELECTION", 30));
            Assert.False(CampaignSelectionManager.Instance.Extra01.IsLocked.Value);
            Tap(KeyCode.RightArrow);
            Tap(KeyCode.RightArrow);
            Tap(KeyCode.Return);

            Assert.True(Chain.Run(() => Chain.TopState == "EXTRA_CAMPAIGN", 30));
            Assert.Equal(EGameMode.ExtraCampaign, StaticData.SelectedGameMode);
            Chain.Frames(30);
            Assert.NotEmpty(Text("EXTRA_CAMPAIGN/RaceName"));
            // The second race, locked until the first is run, refuses Return; the first goes on to its car and is raced.
            Walk(KeyCode.RightArrow, KeyCode.Return);
            Chain.Frames(30);
            Assert.Equal("EXTRA_CAMPAIGN", Chain.TopState);
            Walk(KeyCode.LeftArrow, KeyCode.Return, "CAR_SELECTION", KeyCode.Return, "GAMEPLAY");
            // The race scene takes time to load; the bound is far above the menu waits.
            Assert.True(Chain.Run(() => RRApplication.Instance != null && RRApplication.Instance.Game.HasGameStarted, 900));
            // Won, Return through its results: back on the strip with its trophy, and Escape leaves it.
            Play.Finish(1);
            // Return through the result screens until the load back to the menus starts.
            AfterRaceTests.ReturnUntil(() => LoadingManager.IsLoadingScene);
            Walk("EXTRA_CAMPAIGN");
            Assert.True(UnityEngine.Object.FindObjectOfType<ExtraCampaignViewModel>().HasTrophy.Value);
            Walk(KeyCode.Escape, "CAMPAIGN_SELECTION");
            NoExceptions();
        }
        finally { SteamApps.StandInSetDlcOwned(summer, false); }
    }

    [Fact]
    public void OwnedAddOnRacesAreRacedWithTheCarTheirDataAllows_AndNoOther()
    {
        var owned = new[] { new AppId_t(1137940), new AppId_t(1174880) };
        foreach (var dlc in owned) SteamApps.StandInSetDlcOwned(dlc, true);
        try
        {
            using var web = new LocalWeb();
            // Rookie Series: a city picked on its globe opens car selection for the city's race (CityViewModel.OnToggleRookieModeCity).
            Play.LaunchToMenu();
            Walk("PLAYERCOUNT_SELECTION", KeyCode.Return, "MODE_SELECTION", KeyCode.Return, "CAMPAIGN_SELECTION", KeyCode.RightArrow, KeyCode.Return, "ROOKIE_CAMPAIGN");
            // The race is set and car selection opened by direct calls rather than by keys.
            Branevia.UI.MVVM.SingletonViewModel<ExtraCampaignViewModel>.Instance.SetCurrentRace(3, false);
            UIStateManager.ChangeState("CAR_SELECTION");
            RaceWith("rookie", "valparaiso_01");

            // Summer Vibes: Return on its strip opens car selection for the race selected.
            Play.LaunchToMenu();
            Walk("PLAYERCOUNT_SELECTION", KeyCode.Return, "MODE_SELECTION", KeyCode.Return, "CAMPAIGN_SELECTION", KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.Return, "EXTRA_CAMPAIGN", KeyCode.Return);
            RaceWith("summer", "san_francisco_02");
            NoExceptions();
        }
        finally { foreach (var dlc in owned) SteamApps.StandInSetDlcOwned(dlc, false); }
    }

    /// <summary>The campaign's car is the one offered: the arrows find no other, and Return races the race with it.</summary>
    static void RaceWith(string car, string race)
    {
        Walk("CAR_SELECTION");
        // Right, then left twice: both directions, past the start; the car must be the same after
        // each press.
        foreach (var key in new[] { KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.LeftArrow })
        {
            Walk(key);
            Assert.Equal(car, StaticData.GameModeData.PlayerCars[0]);
        }
        Walk(KeyCode.Return, "GAMEPLAY");
        Assert.True(Chain.Run(() => RRApplication.Instance != null && RRApplication.Instance.Game.HasGameStarted, 900));
        // One tuple, so a failure shows both the scene and the car.
        Assert.Equal((race, car), (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, StaticData.GameModeData.PlayerCars[0]));
    }

    [Fact]
    public void TheOwnedRookieSeriesOpensItsGlobe_ItsDriversLicenseOpensAndCloses()
    {
        var rookie = new AppId_t(1174880);
        SteamApps.StandInSetDlcOwned(rookie, true);
        try
        {
            ToModeMenu();
            StartMode("WorldTour");
            Assert.True(Chain.Run(() => Chain.TopState == "CAMPAIGN_SELECTION", 30));
            Tap(KeyCode.RightArrow);
            Tap(KeyCode.Return);
            Assert.True(Chain.Run(() => Chain.TopState == "ROOKIE_CAMPAIGN", 30));
            Assert.Equal(ExtraCampaign.RookieModeCampaign, ExtraCampaignGameModeData.GetLoadedCampaign());
            Assert.StartsWith("globe_rookie", GlobeReference.GlobeRenderer.mesh.name);

            // Every rookie race run: the globe's second look finds the license earned, and its key shows.
            foreach (var race in UserProfilePersistence.Instance.UserProfile.GetExtraCampaignSaveData(ExtraCampaign.RookieModeCampaign).RaceDataList)
                race.BestPosition = 1;
            Chain.Frames(150);
            Legend("drivers_license_button");
            Assert.True(UIStateManager.IsStateActive("ROOKIE_DRIVERS_LICENSE"));
            Assert.Equal(InputHandler.Instance.Players[0].User.Name, Text("ROOKIE_DRIVERS_LICENSE/Name"));
            Legend("back");
            Assert.False(UIStateManager.IsStateActive("ROOKIE_DRIVERS_LICENSE"));
            // Closed, its key opens it again.
            Legend("drivers_license_button");
            Assert.True(UIStateManager.IsStateActive("ROOKIE_DRIVERS_LICENSE"));
            // The first back closes the license, the second leaves the globe.
            Legend("back");
            Legend("back");
            Assert.Equal("CAMPAIGN_SELECTION", Chain.TopState);
            NoExceptions();
        }
        finally { SteamApps.StandInSetDlcOwned(rookie, false); }
    }

    [Fact]
    public void TournamentDifficultyThenCups_ArrowsChangeTheCupAndItsRaces_BackTwiceReturns()
    {
        ToModeMenu();
        StartMode("Tournament");
        Assert.True(Chain.Run(() => Chain.TopState == "TOURNAMENT_SELECTION", 30));
        Submit(GameObject.Find("TOURNAMENT_SELECTION/Easy"));
        Assert.True(Chain.Run(() => Chain.TopState == "TOURNAMENT", 30));
        // The cast fails if the difficulty's submit did not leave tournament data selected.
        var tournament = (TournamentGameModeData)StaticData.GameModeData;
        Assert.Equal(UserProfile.ETournamentMode.Easy, tournament.Difficulty);
        string firstCup = Text("TOURNAMENT/CupName");
        Assert.Equal(LocalizationManager.GetCompoundCupName(tournament.SelectedCup), firstCup);
        Assert.NotEmpty(Text("TOURNAMENT/Races/Item(Clone)/RaceName"));

        Tap(KeyCode.RightArrow);
        Assert.NotEqual(firstCup, Text("TOURNAMENT/CupName"));

        Legend("back");
        Assert.Equal("TOURNAMENT_SELECTION", Chain.TopState);
        Legend("back");
        Assert.Equal("MODE_SELECTION", Chain.TopState);
        NoExceptions();
    }

    [Fact]
    public void KeysAlone_TheTournamentAndEnduranceRaceCardsShowTheirTrackIcons_WithNoErrorLogged()
    {
        var errors = new List<string>();
        // Only Error logs; exceptions are checked apart by NoExceptions.
        Application.LogCallback onError = (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };
        Chain.ToTitle();
        // Subscribed after the title, so errors logged during launch are not counted.
        Application.logMessageReceived += onError;
        try
        {
            Walk(KeyCode.Return, "PLAYERCOUNT_SELECTION", KeyCode.Return, "MODE_SELECTION");
            Walk(KeyCode.DownArrow, KeyCode.Return, "TOURNAMENT_SELECTION", KeyCode.Return, "TOURNAMENT", KeyCode.RightArrow);
            Func<List<TournamentRaceModelBinding>> cards = () => TournamentRacesViewModel.Instance.RaceDataList.Value;
            // Every card's background set means every track icon arrived.
            Assert.True(Chain.Run(() => cards().Count > 0 && cards().All(card => card.RaceBackground != null), 600));

            // The endurance series' strip, after its length and car.
            Walk(KeyCode.Backspace, "TOURNAMENT_SELECTION", KeyCode.Escape, "MODE_SELECTION", KeyCode.DownArrow, KeyCode.Return, "ENDURANCE_SELECTION");
            Walk(KeyCode.Return, "CAR_SELECTION", KeyCode.Return, "ENDURANCE");
            var series = UnityEngine.Object.FindObjectOfType<EnduranceRacesViewModel>().RaceDataList;
            Assert.True(Chain.Run(() => series.Value.Count > 0 && series.Value.All(card => card.RaceBackground != null), 600));
        }
        finally { Application.logMessageReceived -= onError; }
        // Asserted after the handler is removed, so nothing more can be added.
        Assert.Empty(errors);
        NoExceptions();
    }

    [Fact]
    public void EnduranceLengthsAreListed_TheSeriesStripShowsItsRaces_BackKeepsTheRun_AndItsAbortKeyQuitsIt_ANewRunStartsAfterTheTitle()
    {
        ToModeMenu();
        StartMode("Endurance");
        Assert.True(Chain.Run(() => Chain.TopState == "ENDURANCE_SELECTION", 30));
        var lengths = GameObject.Find("ENDURANCE_SELECTION/Endurances").GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
        Assert.Equal(SingletonResourceScriptableObject<EnduranceConfigData>.Instance.EndurancesData.Select(e => LocalizationManager.GetDifficultyName(e.Difficulty)), lengths);
        // One under the other: down walks them, up comes back.
        var items = GameObject.Find("ENDURANCE_SELECTION/Endurances").GetComponentsInChildren<Button>().Select(b => b.gameObject).ToArray();
        Assert.True(Chain.Run(() => EventSystem.current.currentSelectedGameObject == items[0], 30));
        // Down through the list and back up: for items a, b, c the focus is expected on b, c, b, a
        // in turn.
        foreach (var item in items.Skip(1).Concat(items.Reverse().Skip(1)))
        {
            // The key follows from where the expected item sits relative to the current selection.
            Tap(item.transform.GetSiblingIndex() > EventSystem.current.currentSelectedGameObject.transform.GetSiblingIndex() ? KeyCode.DownArrow : KeyCode.UpArrow);
            Assert.Same(item, EventSystem.current.currentSelectedGameObject);
        }

        // The first length's item, asserted below to be the 12 races endurance.
        Submit(GameObject.Find("ENDURANCE_SELECTION/Endurances/Item(Clone)"));
        var endurance = (EnduranceGameModeData)StaticData.GameModeData;
        Assert.Equal(UserProfile.EEnduranceMode.Races12, endurance.Difficulty);
        // What car selection's next step does (UIStateManager.ShowNext from CAR_SELECTION).
        endurance.StartNew();
        UIStateManager.ChangeState("ENDURANCE");
        Assert.True(Chain.Run(() => UIStateManager.IsStateActive("POPUP_GENERIC"), 120)); // the welcome
        GameObject.Find("POPUP_GENERIC").GetComponent<PopupGenericViewModel>().Confirm();
        Chain.Frames(3);
        var strip = GameObject.Find("ENDURANCE/Series").GetComponentsInChildren<Text>().Select(t => t.text);
        Assert.Equal(endurance.Races.Select(LocalizationManager.GetRaceName), strip);
        // The strip holds one text per race of the run.
        Assert.Equal(12, strip.Count());

        Legend("back");
        Assert.Equal("MODE_SELECTION", Chain.TopState);
        // The run is kept: Endurance opens its series again, whose abort key asks first; Return quits the run for the modes.
        StartMode("Endurance");
        Assert.True(Chain.Run(() => Chain.TopState == "ENDURANCE" && !InputHandler.IsInputBlocked, 120));
        Legend("abort_endurance");
        Assert.True(Chain.Run(() => UIStateManager.IsStateActive("POPUP_GENERIC") && !InputHandler.IsInputBlocked, 120));
        Tap(KeyCode.Return);
        Assert.True(Chain.Run(() => Chain.TopState == "MODE_SELECTION", 60));
        // Quitting from the abort popup throws away the saved run.
        Assert.False(UserProfilePersistence.Instance.GetSavedEnduranceProgress().IsValid);
        // Through the title and in again, the player joins: a new run's car is taken by Return.
        Walk(KeyCode.Escape, "PLAYERCOUNT_SELECTION", KeyCode.Escape, "TITLE", KeyCode.Return, "PLAYERCOUNT_SELECTION", KeyCode.Return, "MODE_SELECTION",
            KeyCode.Return, "ENDURANCE_SELECTION", KeyCode.Return, "CAR_SELECTION", KeyCode.Return, "ENDURANCE");
        NoExceptions();
    }

    [Fact]
    public void EnduranceLengthsOpenAsTheirLockTextsSay_GoldInTheShorterOneOpensTheLonger()
    {
        // The first length has no condition: it is open from the start.
        var conditions = new[] { "", "Win gold in the 12 races endurance", "Win gold in the 36 races endurance" };
        Chain.ToTitle();
        // Each pass opens one more length. With open = 1 the texts expected are "", the 12 races
        // condition and the 36 races condition; with open = 2 they are "", "" and the 36 races
        // condition.
        for (int open = 1; ; open++)
        {
            Walk(KeyCode.Return, "PLAYERCOUNT_SELECTION", KeyCode.Return, "MODE_SELECTION", KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return, "ENDURANCE_SELECTION");
            var lengths = GameObject.Find("ENDURANCE_SELECTION").GetComponent<EnduranceSelectorViewModel>().EndurancesDataList.Value;
            Assert.Equal(conditions.Select((text, i) => i < open ? "" : text), lengths.Select(l => l.IsAvailable ? "" : l.UnlockCondition));
            // Each length as many races as its name says (all: every race of the catalogue).
            Assert.Equal(new[] { 12, 36, GameItemContainer.Instance.Races.Count }, lengths.Select(l => l.RaceCount));
            // Every length open ends the loop, with the menu on the title's next walk still to
            // come.
            if (open == lengths.Count) break;

            // The first locked length takes no press; the one above it opens its car selection.
            var items = GameObject.Find("ENDURANCE_SELECTION/Endurances").GetComponentsInChildren<Button>().Select(b => b.gameObject).ToArray();
            // items[open] is the first locked length.
            Submit(items[open]);
            Assert.Equal("ENDURANCE_SELECTION", Chain.TopState);
            Submit(items[open - 1]);
            Assert.True(Chain.Run(() => Chain.TopState == "CAR_SELECTION", 60));
            Assert.Equal(lengths[open - 1].Difficulty, ((EnduranceGameModeData)StaticData.GameModeData).Difficulty);

            // Gold in it, as its series' end records it; the next launch's profile check opens what that gold unlocks.
            UserProfilePersistence.Instance.SetBestPositionInEndurance(lengths[open - 1].Difficulty, 1);
            UserProfilePersistence.Instance.CommitProfile();
            Chain.Frames(1);
            // keepSaves keeps the gold just committed across the relaunch.
            Chain.ToTitle(keepSaves: true);
        }
        // The 36 races length (down from the first), past its car, draws its series of 36.
        Walk(KeyCode.DownArrow, KeyCode.Return, "CAR_SELECTION", KeyCode.Return, "ENDURANCE");
        Assert.Equal(36, ((EnduranceGameModeData)StaticData.GameModeData).Races.Count);
        // Its first race by Return (past the welcome), won; past its results the series' strip, its cards in a row, sits on the second.
        AfterRaceTests.ReturnUntil(() => LoadingManager.IsLoadingScene);
        Assert.True(Chain.Run(() => !LoadingManager.IsLoadingScene && RRApplication.Instance != null && RRApplication.Instance.Game.HasGameStarted, 900));
        Play.Finish(1);
        AfterRaceTests.ReturnUntil(() => LoadingManager.IsLoadingScene);
        Walk("ENDURANCE");
        Chain.Frames(120);
        var cards = GameObject.Find("ENDURANCE/Series").GetComponentsInChildren<LayoutElement>().Select(card => card.transform.localPosition.x).ToArray();
        // 36 distinct x positions mean the cards sit in a row; the strip's x equal to minus the
        // second card's x means the strip is scrolled so that card sits at its origin.
        Assert.Equal((36, -cards[1]), (cards.Distinct().Count(), GameObject.Find("ENDURANCE/Series").GetComponent<RectTransform>().anchoredPosition.x));
        NoExceptions();
    }

    [Fact]
    public void LiveTrialsUnlockedByTheModesCheat_LoadsTheSeason_ItsLockedRaceRefused_ItsOpenOneRacedReturnsWithItsTrophy()
    {
        using var web = new LocalWeb()
            .Serve("/localigation", LocalWeb.Gzip64("KEY,en\nlt_season_7,Season Seven\nlt_race_1,Golden Gate\n"))
            .Serve("/season_gata/pc", LocalWeb.Gzip64(@"{""SeasonId"": 7, ""SeasonNameKey"": ""lt_season_7"", ""SeasonBannerUrl"": ""https://cdn.livetrials.example/img/b.png"",
 ""RaceList"": [
  {""RaceItemId"": ""san_francisco_01"", ""RaceName"": ""lt_race_1"", ""RaceIconUrl"": ""https://cdn.livetrials.example/img/r.png"", ""RaceModeIconUrl"": ""https://cdn.livetrials.example/img/m.png"",
   ""OnlineLeaderboardId"": 201, ""UnlockCondition"": 0},
  {""RaceItemId"": ""kilauea_02"", ""RaceName"": ""lt_race_2"", ""RaceIconUrl"": ""https://cdn.livetrials.example/img/r.png"", ""RaceModeIconUrl"": ""https://cdn.livetrials.example/img/m.png"",
   ""OnlineLeaderboardId"": 202, ""UnlockCondition"": 1}
 ]}"))
            .Serve("/img/b.png", LocalWeb.Png(64, 20)).Serve("/img/r.png", LocalWeb.Png(8, 8)).Serve("/img/m.png", LocalWeb.Png(8, 8));
        var modes = ToModeMenu();
        // The localization download is started by hand, so the season's names come from the
        // LocalWeb text above.
        Branevia.Util.EventProxy.StartCoroutine(new GameObject().AddComponent<LocalizationUpdater>().Download());
        Assert.True(modes.LiveTrialsLocked.Value);
        // The modes cheat, typed on the mode menu: left, left, right, right.
        foreach (var key in new[] { KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.RightArrow }) Tap(key);
        Assert.False(modes.LiveTrialsLocked.Value);

        // The season the title downloaded: its loading screen passes at once to the season's popup.
        StartMode("LiveTrials");
        // Waits on LocalWeb, since the season, its images and texts come over it.
        Assert.True(LocalWeb.Until(() => UIStateManager.IsStateActive("LIVE_TRIALS_POPUP")));
        Assert.Equal("LIVE_TRIALS", Chain.TopState);
        Assert.Equal("Season Seven", Text("LIVE_TRIALS_POPUP/Title"));
        Legend("confirm");
        Assert.False(UIStateManager.IsStateActive("LIVE_TRIALS_POPUP"));
        Assert.Equal("Golden Gate", Text("LIVE_TRIALS/RaceName"));
        // The second race, locked until the World Tour is beaten, refuses Return.
        Walk(KeyCode.RightArrow, KeyCode.Return);
        Chain.Frames(30);
        Assert.Equal("LIVE_TRIALS", Chain.TopState);
        Assert.NotEqual("Golden Gate", Text("LIVE_TRIALS/RaceName"));
        // The first goes on to its car and is raced and won: Return through its results brings back the season's screen with the
        // race's score and its keys.
        Walk(KeyCode.LeftArrow, KeyCode.Return, "CAR_SELECTION", KeyCode.Return, "GAMEPLAY");
        // The season's race is raced in its own scene; Return through its results leads back to
        // the season's screen.
        Assert.True(Chain.Run(() => RRApplication.Instance.Game.HasGameStarted, 900));
        Play.Finish(1);
        AfterRaceTests.ReturnUntil(() => LoadingManager.IsLoadingScene);
        Walk("LIVE_TRIALS");
        Assert.True(UnityEngine.Object.FindObjectOfType<LiveTrialMainTrackViewModel>().HasTrophy.Value);
        Assert.Equal("Golden Gate", Text("LIVE_TRIALS/RaceName"));
        Walk(KeyCode.Escape, "MODE_SELECTION");
        NoExceptions();
    }

    [Fact]
    public void WhatIsNewPopsUpOverTheModeMenuOnceItsTextAndImageAreIn_AndConfirmClosesIt()
    {
        using var web = new LocalWeb()
            .Serve("/localigation", LocalWeb.Gzip64("KEY,en\nwhat_is_new_title_steam,New tracks\n"))
            .Serve("/what_is_new_steam.jpg", LocalWeb.Png(64, 32));
        Chain.ToTitle();
        // Both downloads started by hand; the popup only shows once its text and image are in.
        Branevia.Util.EventProxy.StartCoroutine(new GameObject().AddComponent<LocalizationUpdater>().Download());
        Branevia.Util.EventProxy.StartCoroutine(new GameObject().AddComponent<WhatIsNewUpdater>().Download());
        Assert.True(LocalWeb.Until(() => WhatIsNewViewModel.IsWhatIsNewReady()));
        Tap(KeyCode.Return);
        Assert.True(Chain.Run(() => Chain.TopState == "PLAYERCOUNT_SELECTION", 30));
        Submit(GameObject.Find("PLAYERCOUNT_SELECTION/Single"));

        // The what's-new popup shows over the mode menu right after the player count.
        Assert.True(Chain.Run(() => UIStateManager.IsStateActive("WHAT_IS_NEW"), 60));
        Assert.Equal("New tracks", Text("WHAT_IS_NEW/Title"));
        Legend("confirm");
        Assert.True(Chain.Run(() => !UIStateManager.IsStateActive("WHAT_IS_NEW"), 10));
        Assert.Equal("MODE_SELECTION", Chain.TopState);
        NoExceptions();
    }

    [Fact]
    public void TheSpecialWhatsNewShowsOverTheModeMenu_AndConfirmClosesIt()
    {
        ToModeMenu();
        SpecialWhatIsNewViewModel.ShowWhatIsNew();
        // The special what's-new opens on the options layer, not as a screen change.
        Assert.Equal("SPECIAL_WHATS_NEW", Branevia.UI.Base.UIManager.Instance.OrderedStates[UILayers.OptionsUnlocksDefeat]);
        Legend("confirm");
        Assert.True(Chain.Run(() => !UIStateManager.IsStateActive("SPECIAL_WHATS_NEW"), 10));
        Assert.Equal("MODE_SELECTION", Chain.TopState);
        NoExceptions();
    }

    [Fact]
    public void AVideoPlaysOnItsScreen_AndCallsBackWhenItEnds()
    {
        ToModeMenu();
        bool ended = false;
        // The callback sets ended, which the wait below looks for.
        VideoPlayerViewModel.Instance.PlayVideo("trailer.mp4", () => ended = true);
        Assert.True(Chain.Run(() => Chain.TopState == "VIDEO_PLAYER", 60));
        Assert.True(Chain.Run(() => ended, 120));
        // A bare file name is played from the streaming assets folder.
        Assert.Equal(System.IO.Path.Combine(Application.streamingAssetsPath, "trailer.mp4"), GameObject.Find("VIDEO_PLAYER/Video").GetComponent<UnityEngine.Video.VideoPlayer>().url);
        NoExceptions();
    }

    [Fact]
    public void OptionsFromTheModeMenu_PageKeysStepThroughTheTabs_APadLowersTheMusic_CreditsAndBackSave()
    {
        ToModeMenu();
        Submit(GameObject.Find("MODE_SELECTION/Options"));
        // Options open on their own layer over the mode menu, which stays on top of the screens.
        Assert.Equal("OPTIONS_GENERAL", Branevia.UI.Base.UIManager.Instance.OrderedStates[UILayers.OptionsUnlocksDefeat]);
        Chain.Frames(2);

        foreach (var tab in new[] { "OPTIONS_CONTROLS", "OPTIONS_GRAPHICS", "OPTIONS_SOUND" })
        {
            Tap(KeyCode.PageDown);
            Assert.Equal(tab, Branevia.UI.Base.UIManager.Instance.OrderedStates[UILayers.OptionsUnlocksDefeat]);
        }
        // The music row's slider focused, a pad's left lowers the music a step.
        var pad = new InControl.InputDevice("Pad", InControl.InputDeviceStyle.XboxOne);
        InControl.InputManager.AttachDevice(pad);
        EventSystem.current.SetSelectedGameObject(GameObject.Find("OPTIONS_SOUND/Items/Item(Clone)/Slider"));
        // The pad's left held for one frame, like a tapped key.
        pad.SetControl(InControl.InputControlType.DPadLeft, 1);
        PlayerLoop.Frame();
        pad.SetControl(InControl.InputControlType.DPadLeft, 0);
        Chain.Frames(2);
        // One step down, compared to 3 decimal places.
        Assert.Equal(0.8f, UnityEngine.Object.FindObjectOfType<SoundOptionsViewModel>().Items.Value[0].CurrentValue, 3);

        Submit(GameObject.Find("OPTIONS/Credits"));
        Assert.True(UIStateManager.IsStateActive("CREDITS_MENU"));
        Assert.Equal("music_credits", Music());
        Legend("back");
        // Back on the tab it was left from: the tabs take the focus again and show their tab.
        Assert.True(UIStateManager.IsStateActive("OPTIONS_SOUND"));
        Assert.Equal("music_menu", Music());
        Legend("back");
        Assert.Null(Branevia.UI.Base.UIManager.Instance.OrderedStates[UILayers.OptionsUnlocksDefeat]);
        Assert.Equal("MODE_SELECTION", Chain.TopState);
        // One frame for the volume to reach the saved profile.
        Chain.Frames(1);
        Assert.Equal(0.8f, UserProfilePersistence.Instance.UserProfile.MusicVolume, 3);
        NoExceptions();
    }

    [Fact]
    public void TheControlsTab_APlayersResetKeyAsksFirst_AndReturnPutsBackItsBindings()
    {
        ToModeMenu();
        Submit(GameObject.Find("MODE_SELECTION/Options"));
        Walk(KeyCode.PageDown);
        Assert.Equal("OPTIONS_CONTROLS", Branevia.UI.Base.UIManager.Instance.OrderedStates[UILayers.OptionsUnlocksDefeat]);
        // Nitro moved off its key, then the player picked: its reset key asks, and Return resets.
        var nitro = InputHandler.Instance.Players[0].User.InputMapping.ActionMap[Branevia.HorizonChase.Input.Model.EInputAction.Nitro];
        // The binding count before clearing, to compare after the reset.
        int defaults = nitro.Bindings.Count;
        nitro.ClearBindings();
        // The player is picked first; the reset key acts on the picked player.
        Submit(GameObject.Find("OPTIONS_CONTROLS/Players/Item(Clone)"));
        Legend("reset_bindings");
        Assert.Equal(TextLocalization.Localize("reset_input_binding_title"), GameObject.Find("POPUP_GENERIC").GetComponent<PopupGenericViewModel>().Title.Value);
        Legend("confirm");
        Assert.Null(Branevia.UI.Base.UIManager.Instance.OrderedStates[UILayers.Popup]);
        // The reset brings back as many bindings as nitro had.
        Assert.Equal(defaults, nitro.Bindings.Count);
        NoExceptions();
    }

    [Fact]
    public void ThePadsDPad_TypesTheEverythingCheatOnTheModeMenu()
    {
        var modes = ToModeMenu();
        // The cars to be unlocked, taken before the cheat.
        var cars = CarModelDataList.Instance.CarModelsExceptIgnoredAndDLC().ConvertAll(car => car.ItemId);
        Assert.True(modes.LiveTrialsLocked.Value);
        var pad = new InControl.InputDevice("Pad", InControl.InputDeviceStyle.XboxOne);
        InControl.InputManager.AttachDevice(pad);
        // The everything cheat on the pad: down, down, up, up, each held one frame.
        foreach (var button in new[] { InControl.InputControlType.DPadDown, InControl.InputControlType.DPadDown, InControl.InputControlType.DPadUp, InControl.InputControlType.DPadUp })
        {
            pad.SetControl(button, 1);
            PlayerLoop.Frame();
            pad.SetControl(button, 0);
            Chain.Frames(2);
        }
        Assert.False(modes.LiveTrialsLocked.Value);
        // Every car but the ignored and add-on ones is now unlocked.
        Assert.True(cars.TrueForAll(UserProfilePersistence.Instance.UserProfile.UnlockedCarModels.Contains));
        NoExceptions();
    }

    [Fact]
    public void KeysAlone_TitleToEachModesScreensAndCarSelection_OptionsSetting_ExitPopup()
    {
        Chain.ToTitle();

        Walk(KeyCode.Return, "PLAYERCOUNT_SELECTION", KeyCode.Return, "MODE_SELECTION");
        Walk(KeyCode.DownArrow, KeyCode.Return, "TOURNAMENT_SELECTION", KeyCode.Return, "TOURNAMENT", KeyCode.Return, "CAR_SELECTION");
        Assert.Equal(UserProfile.ETournamentMode.Easy, ((TournamentGameModeData)StaticData.GameModeData).Difficulty);
        Walk(KeyCode.Escape, "TOURNAMENT", KeyCode.Backspace, "TOURNAMENT_SELECTION", KeyCode.Escape, "MODE_SELECTION");
        Walk(KeyCode.UpArrow, KeyCode.Return, "CAMPAIGN_SELECTION", KeyCode.Escape, "MODE_SELECTION");
        Walk(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return, "ENDURANCE_SELECTION", KeyCode.Return, "CAR_SELECTION");
        Assert.Equal(UserProfile.EEnduranceMode.Races12, ((EnduranceGameModeData)StaticData.GameModeData).Difficulty);
        Walk(KeyCode.Escape, "ENDURANCE_SELECTION", KeyCode.Escape, "MODE_SELECTION");

        // Options, its sound tab, the music lowered a step.
        Walk(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
        Assert.Equal("OPTIONS_GENERAL", Branevia.UI.Base.UIManager.Instance.OrderedStates[UILayers.OptionsUnlocksDefeat]);
        Chain.Frames(30);
        foreach (string tab in new[] { "OPTIONS_CONTROLS", "OPTIONS_GRAPHICS", "OPTIONS_SOUND" })
        {
            Walk(KeyCode.PageDown);
            Assert.Equal(tab, Branevia.UI.Base.UIManager.Instance.OrderedStates[UILayers.OptionsUnlocksDefeat]);
        }
        // Down to the music row's slider, then left lowers it a step.
        Walk(KeyCode.DownArrow, KeyCode.LeftArrow);
        Assert.Equal(0.8f, UnityEngine.Object.FindObjectOfType<SoundOptionsViewModel>().Items.Value[0].CurrentValue, 3);
        Walk(KeyCode.Escape, "MODE_SELECTION");
        Assert.Null(Branevia.UI.Base.UIManager.Instance.OrderedStates[UILayers.OptionsUnlocksDefeat]);
        Assert.Equal(0.8f, UserProfilePersistence.Instance.UserProfile.MusicVolume, 3);

        // Back to the title; Escape there asks whether to leave the game, and Escape answers no.
        Walk(KeyCode.Escape, "PLAYERCOUNT_SELECTION", KeyCode.Backspace, "TITLE", KeyCode.Escape);
        Assert.Equal("POPUP_GENERIC", Branevia.UI.Base.UIManager.Instance.OrderedStates[UILayers.Popup]);
        // Escape on the exit popup answers no, so the game keeps running.
        Walk(KeyCode.Escape);
        Assert.True(Chain.Run(() => Branevia.UI.Base.UIManager.Instance.OrderedStates[UILayers.Popup] == null, 10));
        Assert.Equal("TITLE", Chain.TopState);
        NoExceptions();
    }

    [Fact]
    public void KeysAlone_ATournamentRace_QuitFromItsPauseMenuByItsPopup()
    {
        using var web = new LocalWeb();
        Chain.ToTitle();

        Walk(KeyCode.Return, "PLAYERCOUNT_SELECTION", KeyCode.Return, "MODE_SELECTION", KeyCode.DownArrow, KeyCode.Return, "TOURNAMENT_SELECTION");
        Walk(KeyCode.Return, "TOURNAMENT", KeyCode.Return, "CAR_SELECTION", KeyCode.Return, "GAMEPLAY");
        Assert.True(Chain.Run(() => RRApplication.Instance.Game.HasGameStarted, 900));

        // Paused, down to Options, resumed by the pause key: the next pause opens on Resume again, and Return resumes the race.
        Walk(KeyCode.Escape, KeyCode.DownArrow, KeyCode.Escape);
        Assert.True(Chain.Run(() => !TimeManager.isPaused, 300));
        Walk(KeyCode.Escape, KeyCode.Return);
        Assert.True(Chain.Run(() => !TimeManager.isPaused, 300));
        Assert.Null(Branevia.UI.Base.UIManager.Instance.OrderedStates[UILayers.OptionsUnlocksDefeat]);

        // The pause key: a tournament offers no Retry; down to Options, Return opens them over the paused race, Escape closes them.
        Walk(KeyCode.Escape);
        var hud = UnityEngine.Object.FindObjectOfType<PlayerHudViewModel>();
        // true includes inactive children, so the hidden Retry button is found.
        Assert.False(hud.GetComponentsInChildren<Button>(true).First(button => button.name == "RetryGame").gameObject.activeSelf);
        Walk(KeyCode.DownArrow, KeyCode.Return);
        Assert.Equal("OPTIONS_GENERAL", Branevia.UI.Base.UIManager.Instance.OrderedStates[UILayers.OptionsUnlocksDefeat]);
        Walk(KeyCode.Escape);
        Assert.Null(Branevia.UI.Base.UIManager.Instance.OrderedStates[UILayers.OptionsUnlocksDefeat]);
        // The race stays paused under its pause menu (a resume would hide it and run the race on after 2.5 s).
        Chain.Frames(200);
        Assert.True(TimeManager.isPaused);
        Assert.True(hud.GetComponent<Animator>().GetBool("pause_menu"));

        // Down to Quit, Return: the tournament's quit popup, and Return confirms it.
        Walk(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
        Assert.True(TimeManager.isPaused);
        Assert.Equal("POPUP_GENERIC", Branevia.UI.Base.UIManager.Instance.OrderedStates[UILayers.Popup]);
        Assert.Equal(TextLocalization.Localize("quit_tournament_title"), GameObject.Find("POPUP_GENERIC").GetComponent<PopupGenericViewModel>().Title.Value);
        // Return confirms the quit, which loads the title scene under the UI scene and lands on
        // the tournament screen.
        Walk(KeyCode.Return, "TOURNAMENT");
        Assert.False(TimeManager.isPaused);
        Assert.Equal(Branevia.HorizonChase.Manager.HorizonScene.Title.Name, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // The menu music is back after the race.
        Assert.Equal("music_menu", Music());
        // The UI scene stayed through the loads: the screen's legends are there, and Escape leaves it.
        Walk(KeyCode.Escape, "TOURNAMENT_SELECTION");
        NoExceptions();
    }
}
