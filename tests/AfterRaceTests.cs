using System.Linq;
using System.Reflection;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ViewModel;
using com.branevia.retroracers.model.item.game.cup;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

// A race from the host's UI scene, behind the launch check: its loading and track card, the pause menu's retry
// and quit, and what follows the last race of a series.
public class AfterRaceTests : System.IDisposable
{
    /// <summary>The servers the UI scene's downloads ask, as every test points them at this machine.</summary>
    readonly LocalWeb _web = new LocalWeb();

    public void Dispose()
    {
        _web.Dispose();
        foreach (KeyCode key in new[] { KeyCode.UpArrow, KeyCode.Escape, KeyCode.R, KeyCode.Return }) Keys.Release(key);
        Play.Leave();
    }

    static void Press(KeyCode key)
    {
        Keys.Press(key);
        PlayerLoop.Frame();
        Keys.Release(key);
    }

    /// <summary>A new profile's first visit to the World Tour's map; its endurance reveal confirmed by Return.</summary>
    static void FirstWorldTourVisit()
    {
        StaticData.SelectGameMode(EGameMode.Campaign);
        StaticData.StartSelectedGameMode();
        UIStateManager.ChangeState("CAMPAIGN");
        Play.Until(() => Play.TopState == "UNLOCK_POPUP_SPECIAL");
        Play.Frames(240);
        Press(KeyCode.Return);
        Play.Until(() => Play.TopState == "CAMPAIGN", 60);
    }

    /// <summary>A World Tour race picked as the track screen picks it: the car, the race's cup and the track.</summary>
    internal static void LoadWorldTourRace(string raceId)
    {
        StaticData.StartGameMode(EGameMode.Campaign);
        StaticData.GameModeData.PlayerCars[0] = "cruiser";
        StaticData.LastSelectedCup = GameItemContainer.Instance.GetGameItem<Cup>(GameItemContainer.Instance.GetGameItem<com.branevia.retroracers.model.item.game.race.Race>(raceId).CupId);
        LoadingManager.Instance.CacheTrack(raceId);
        LoadingManager.Instance.LoadCachedTrack();
    }

    [Fact]
    public void ARaceLoad_ShowsTheTrackCard_ThenTheRaceWithoutTheLoadingScreen()
    {
        Play.LaunchToMenu();
        var exceptions = Play.Exceptions(() =>
        {
            LoadWorldTourRace("san_francisco_01");
            Play.Until(() => Play.TopState == "TRACK_NAME");
            Assert.False(LoadingManager.IsLoadingScene);
            Play.Until(() => Play.TopState == "GAMEPLAY" && RRApplication.Instance.Game.HasGameStarted);
        });
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        Assert.False(UIStateManager.IsStateActive("LOADING"));
        Assert.Equal("san_francisco_01", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void RetriedFromPause_TheRaceRestartsItsCountdown_AndQuitFromPause_ReturnsToTheModesMenuUnpaused()
    {
        Play.LaunchToMenu();
        var exceptions = Play.Exceptions(() =>
        {
            // The pause key, then the pause menu's quick restart key.
            LoadWorldTourRace("san_francisco_01");
            Play.Until(() => Play.TopState == "GAMEPLAY" && RRApplication.Instance.Game.HasGameStarted);
            var first = RRApplication.Instance;
            Press(KeyCode.Escape);
            Play.Until(() => TimeManager.isPaused, 30);
            Press(KeyCode.R);
            Play.Until(() => RRApplication.Instance != null && RRApplication.Instance != first && Play.TopState == "GAMEPLAY");
            Assert.False(TimeManager.isPaused);
            Assert.False(RRApplication.Instance.Game.HasGameStarted);
            Play.Until(() => RRApplication.Instance.Game.HasGameStarted);

            // A tournament race left from the pause menu, as its quit popup confirms.
            StaticData.StartGameMode(EGameMode.Tournament);
            var tournament = (TournamentGameModeData)StaticData.GameModeData;
            tournament.SelectedCup = GameItemContainer.Instance.GetGameItem<Cup>("01_california");
            tournament.Difficulty = UserProfile.ETournamentMode.Easy;
            tournament.PlayerCars[0] = "cruiser";
            Play.Race();
            Play.Until(() => Play.TopState == "GAMEPLAY");
            Press(KeyCode.Escape);
            Play.Until(() => TimeManager.isPaused, 30);
            typeof(RRApplication).GetMethod("OnConfirmationClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(RRApplication.Instance, new object[] { ConfirmationType.Quit });
            Play.Until(() => SceneManager.GetActiveScene().name == HorizonScene.Title.Name && UIStateManager.CurrentStack().Contains("TOURNAMENT"));
        });
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        Assert.False(TimeManager.isPaused);
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(Object.FindObjectOfType<UpdateableManager>());
    }

    [Fact]
    public void AWorldTourRaceFinishedAndConfirmed_ReturnsToTheMapWithTheTourContinued()
    {
        Play.LaunchToMenu();
        var exceptions = Play.Exceptions(() =>
        {
            // A new profile's first visit to the map, as CampaignSelectionManager starts the World Tour, reveals the endurance
            // it starts with; Return confirms it once its first three seconds are past.
            FirstWorldTourVisit();
            LoadWorldTourRace("san_francisco_01");
            Play.Until(() => Play.TopState == "GAMEPLAY" && RRApplication.Instance.Game.HasGameStarted);
            Play.Finish(1);
            // The results board's next, then on the score screen any key past its tutorial and Return once it may leave.
            Play.Frames(120);
            ResultsBoardViewModel.Instance.NextScreen();
            Play.Until(() => Play.TopState == "REWARDS_SCORE");
            Play.Until(() =>
            {
                Keys.SetKey(KeyCode.Return, Time.frameCount % 20 == 0);
                return LoadingManager.IsLoadingScene;
            }, 1200);
            Keys.Release(KeyCode.Return);
            Play.Until(() => SceneManager.GetActiveScene().name == HorizonScene.Title.Name && !LoadingManager.IsLoadingScene && Play.TopState != "LOADING", 1200);
            // Back on the map the tour goes on inside the cup, the city raced in focus; Return opens its tracks.
            Play.Until(() => Play.TopState == "CAMPAIGN_CUP" && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject?.GetComponent<CityViewModel>()?.CityId == "01_san_francisco", 600);
            Play.Frames(120);
            Press(KeyCode.Return);
            Play.Until(() => Play.TopState == "TRACK_SELECTION", 60);
            Play.Frames(30);
        });
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        Assert.Equal(StaticData.ETargetAfterRace.Next, StaticData.ETargetScreenAfterRace);
        Assert.IsType<CampaignGameModeData>(StaticData.GameModeData);
        // San Francisco's tracks, the second now open.
        Assert.Equal(new[] { "san_francisco_01", "san_francisco_02" }, TrackSelectionManager.Instance.ActiveTemplates.Select(card => card.CurrentRace.ItemId));
        Assert.False(TrackSelectionManager.Instance.ActiveTemplates[1].IsBlocked);
    }

    [Fact]
    public void AfterARaceOutOfTheQualifyingPlaces_TheDisqualifiedOverlayOverTheSeries_LeavesForTheModesByReturn_TheRunKeptWithTheLostRaceNext()
    {
        Chain.ToTitle();
        EnduranceGameModeData endurance = null;
        com.branevia.retroracers.model.item.game.race.Race lost = null;
        var exceptions = Play.Exceptions(() =>
        {
            // The 12 races series, its car, and Return on its screen (past its welcome popup) runs its first race, finished out of
            // the qualifying places; past its results, back on the series' screen, the overlay shows over it and Return leaves.
            MenuTests.Walk(KeyCode.Return, "PLAYERCOUNT_SELECTION", KeyCode.Return, "MODE_SELECTION", KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return, "ENDURANCE_SELECTION");
            MenuTests.Walk(KeyCode.Return, "CAR_SELECTION", KeyCode.Return, "ENDURANCE");
            lost = ((EnduranceGameModeData)StaticData.GameModeData).NextRace;
            ReturnUntil(() => LoadingManager.IsLoadingScene);
            Play.Until(() => !LoadingManager.IsLoadingScene && RRApplication.Instance != null && RRApplication.Instance.Game.HasGameStarted, 900);
            Play.Finish(6);
            PassResults();
            Play.Until(() => Play.TopState == "ENDURANCE_DISQUALIFIED");
            Play.Until(() => !InputHandler.IsInputBlocked);
            Press(KeyCode.Return);
            Play.Until(() => Play.TopState == "MODE_SELECTION", 60);
            // The run is kept, through the title and in again (the player joins again): the series, its lost race next, raced
            // again and won, and the run goes on.
            MenuTests.Walk("MODE_SELECTION", KeyCode.Escape, "PLAYERCOUNT_SELECTION", KeyCode.Escape, "TITLE", KeyCode.Return, "PLAYERCOUNT_SELECTION",
                KeyCode.Return, "MODE_SELECTION", KeyCode.Return, "ENDURANCE");
            endurance = (EnduranceGameModeData)StaticData.GameModeData;
            Assert.Same(lost, endurance.NextRace);
            ReturnUntil(() => LoadingManager.IsLoadingScene);
            Play.Until(() => !LoadingManager.IsLoadingScene && RRApplication.Instance != null && RRApplication.Instance.Game.HasGameStarted, 900);
            Assert.Equal(lost.ItemId, SceneManager.GetActiveScene().name);
            Play.Finish(1);
            PassResults();
            MenuTests.Walk("ENDURANCE");
        });
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        Assert.False(UIStateManager.IsStateActive("ENDURANCE_DISQUALIFIED"));
        Assert.Same(endurance.Races[1], endurance.NextRace);
        Assert.Equal(new[] { 1 }, endurance.BestPositions);
    }

    [Fact]
    public void ATournamentsLastRace_ReachesItsPodium_ItsCutsceneSkippedAndThePodiumLeftByReturn()
    {
        Play.LaunchToMenu();
        StaticData.StartGameMode(EGameMode.Tournament);
        var tournament = (TournamentGameModeData)StaticData.GameModeData;
        tournament.SelectedCup = GameItemContainer.Instance.GetGameItem<Cup>("01_california");
        tournament.Difficulty = UserProfile.ETournamentMode.Easy;
        tournament.PlayerCars[0] = "cruiser";
        var exceptions = Play.Exceptions(() =>
        {
            // Each race won; after each results screen the next race of the cup loads, after the last the podium's scene.
            Play.Race();
            while (tournament.HasNextRace)
            {
                Play.Finish(1);
                UIStateManager.ShowNext();
                Play.Until(() => LoadingManager.IsLoadingScene);
                Play.Until(() => !LoadingManager.IsLoadingScene && RRApplication.Instance != null && RRApplication.Instance.Game.HasGameStarted, 900);
            }
            Play.Finish(1);
            UIStateManager.ShowNext();
            // The podium's scene shows the cup's final standings, then the podium.
            Play.Until(() => SceneManager.GetActiveScene().name == HorizonScene.TournamentPodium.Name && !LoadingManager.IsLoadingScene && Play.TopState == "RESULTS");
            Play.Frames(120);
            ResultsBoardViewModel.Instance.NextScreen();
            // Return on the cutscene offers its skip, and a second skips the cars' drive to the podium's end; Return on the
            // podium leaves for the menu.
            Play.Until(() => Play.TopState == "ENDING_CUTSCENE");
            Press(KeyCode.Return);
            Play.Frames(2);
            Press(KeyCode.Return);
            Play.Frames(2);
            Assert.True(Object.FindObjectOfType<MultiRaceEndingManager>().GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("End"));
            Play.Until(() => Play.TopState == "TOURNAMENT_PODIUM");
            Assert.Null(RRApplication.Instance);
            Play.Until(() => !InputHandler.IsInputBlocked);
            Press(KeyCode.Return);
            Play.Until(() => SceneManager.GetActiveScene().name == HorizonScene.Title.Name && !LoadingManager.IsLoadingScene, 1200);
        });
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
    }

    [Fact]
    public void AThreePlayerRaceFinished_ItsScoreScreenShowsARowPerPlayer()
    {
        Play.LaunchToMenu();
        var platform = (Branevia.HorizonChase.Input.Platform.Pc.PcInputPlatform)InputHandler.Instance.Platform;
        // Two players more, each on a pad of their own.
        var pads = new[] { new InControl.InputDevice("Pad 2", InControl.InputDeviceStyle.XboxOne), new InControl.InputDevice("Pad 3", InControl.InputDeviceStyle.XboxOne) };
        foreach (var pad in pads)
            InControl.InputManager.AttachDevice(pad);
        foreach (var pad in pads)
            platform.LogInUser(platform.CreateNewUser(), pad);
        var exceptions = Play.Exceptions(() =>
        {
            StaticData.StartGameMode(EGameMode.Campaign);
            for (int i = 0; i < 3; i++) StaticData.GameModeData.PlayerCars[i] = new[] { "cruiser", "bliss", "infinity" }[i];
            StaticData.LastSelectedCup = GameItemContainer.Instance.GetGameItem<Cup>("01_california");
            LoadingManager.Instance.CacheTrack("san_francisco_01");
            LoadingManager.Instance.LoadCachedTrack();
            Play.Until(() => Play.TopState == "GAMEPLAY" && RRApplication.Instance.Game.HasGameStarted);
            Play.Finish(1);
            // The results board's next (Return), on to the players' scores.
            Play.Frames(120);
            Press(KeyCode.Return);
            Play.Until(() => Play.TopState == "REWARDS_SCORE_MULTIPLAYER");
            Play.Frames(60);
        });
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        var rows = GameObject.Find("REWARDS_SCORE_MULTIPLAYER/players").GetComponentsInChildren<RewardsMultiplayerViewModel>();
        Assert.Equal(new[] { "Player", "PLAYER 2", "PLAYER 3" }, rows.Select(row => row.PlayerName.Value));
        // Side by side, by the width the screen gives three rows.
        Assert.True(rows[0].transform.localPosition.x < rows[1].transform.localPosition.x && rows[1].transform.localPosition.x < rows[2].transform.localPosition.x);
    }

    /// <summary>Return pressed every 20 frames until the condition holds, as a player presses on until the screen moves on.</summary>
    internal static void ReturnUntil(System.Func<bool> condition)
    {
        Play.Until(() =>
        {
            Keys.SetKey(KeyCode.Return, Time.frameCount % 20 == 0);
            return condition();
        }, 1200);
        Keys.Release(KeyCode.Return);
    }

    /// <summary>The results of a finished race passed by keys: Return through the board's phases until it leaves.</summary>
    static void PassResults()
    {
        Play.Until(() => Play.TopState == "RESULTS");
        ReturnUntil(() => Play.TopState != "RESULTS" || LoadingManager.IsLoadingScene);
    }

    [Fact]
    public void AnEndurancePrize_IsPickedByKeys_AndTheSeriesWonReachesItsPodium_LeftByReturnForTheLengths()
    {
        Play.LaunchToMenu();
        var endurance = Play.StartEndurance();
        var exceptions = Play.Exceptions(() =>
        {
            // Each race won. Back on the series' screen after each race, Return (past its welcome popup the first time) runs the next.
            Play.Race();
            for (int race = 0; race < endurance.Races.Count; race++)
            {
                if (race > 0)
                {
                    MenuTests.Walk("ENDURANCE");
                    ReturnUntil(() => LoadingManager.IsLoadingScene);
                    Play.Until(() => !LoadingManager.IsLoadingScene && RRApplication.Instance != null && RRApplication.Instance.Game.HasGameStarted, 900);
                }
                Play.Finish(1);
                PassResults();
                // The third race holds the series' prize: its results lead to the upgrade picker over the race's scenes; Return
                // takes the upgrade shown first.
                if (race == 2)
                {
                    Play.Until(() => Play.TopState == "CAR_SELECTION");
                    ReturnUntil(() => LoadingManager.IsLoadingScene);
                    Assert.Equal(new[] { "upgrade_max_speed" }, endurance.GetPlayerCarUpgrades(InputHandler.Instance.Players[0].User));
                }
            }
            // The last one's results load the podium's scene, whose standings and cutscene Return passes; Return on the podium goes
            // back to the lengths.
            ReturnUntil(() => SceneManager.GetActiveScene().name == HorizonScene.EndurancePodium.Name && Play.TopState == "ENDURANCE_PODIUM");
            Play.Until(() => !InputHandler.IsInputBlocked);
            Press(KeyCode.Return);
            MenuTests.Walk("ENDURANCE_SELECTION");
        });
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        Assert.Equal(1, UserProfilePersistence.Instance.GetBestPositionInEndurance(UserProfile.EEnduranceMode.Races12));
    }

    /// <summary>
    /// From the tournament's screen: the catalogue's cup of that index picked by Right, its car, then each race: its card (read by
    /// onCard), the win, and its results passed at once, before its analytics' five seconds are out; then the cup's standings, its
    /// podium confirmed (Return) and the tournament's screen again.
    /// </summary>
    static void WinTournamentCup(int cup, System.Action onCard = null, int place = 1)
    {
        string cupId = GameItemContainer.Instance.GetCupsList()[cup].ItemId;
        for (int i = 0; i < 12 && ((TournamentGameModeData)StaticData.GameModeData).SelectedCup.ItemId != cupId; i++) MenuTests.Walk("TOURNAMENT", KeyCode.RightArrow);
        MenuTests.Walk(KeyCode.Return, "CAR_SELECTION", KeyCode.Return);
        var tournament = (TournamentGameModeData)StaticData.GameModeData;
        int races = TournamentConfigData.Instance.GetCupData(tournament.SelectedCup.ItemId, tournament.Difficulty).Races.Count;
        for (int race = 0; race < races; race++)
        {
            Play.Until(() => Play.TopState == "TRACK_NAME_TOURNAMENT", 900);
            onCard?.Invoke();
            Play.Until(() => RRApplication.Instance.Game.HasGameStarted, 900);
            Play.Finish(place);
            PassResults();
        }
        string end = place <= 3 ? "TOURNAMENT_PODIUM" : "TOURNAMENT_DEFEAT";
        ReturnUntil(() => Play.TopState == end);
        MenuTests.Walk(end, KeyCode.Return);
        Play.Until(() => SceneManager.GetActiveScene().name == HorizonScene.Title.Name && Play.TopState == "TOURNAMENT", 900);
    }

    [Fact]
    public void ACaliforniaEasyGold_ByKeys_CardsReadTheirRace_EachRaceEndedIsSent_AndChileEasyOpens()
    {
        Play.LaunchToMenu();
        int raceEnded = 0;
        Application.LogCallback onLog = (message, stack, type) => { if (message == "[Analytics] Race Ended") raceEnded++; };
        Application.logMessageReceived += onLog;
        var cards = new System.Collections.Generic.List<string>();
        var exceptions = Play.Exceptions(() =>
        {
            MenuTests.Walk("PLAYERCOUNT_SELECTION", KeyCode.Return, "MODE_SELECTION", KeyCode.DownArrow, KeyCode.Return, "TOURNAMENT_SELECTION");
            MenuTests.Walk(KeyCode.Return, "TOURNAMENT");
            var card = GameObject.Find("UIRoot").GetComponentInChildren<TrackNameViewModel>(true);
            WinTournamentCup(0, () => cards.Add(card.RaceCurrentNumber.Value + "/" + card.RaceTotal.Value));
            // Back on the tournament's screen: Chile, the next cup, opens its car selection.
            MenuTests.Walk("TOURNAMENT", KeyCode.RightArrow, KeyCode.Return, "CAR_SELECTION");
            Assert.Equal("02_chile", ((TournamentGameModeData)StaticData.GameModeData).SelectedCup.ItemId);
        });
        Application.logMessageReceived -= onLog;
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        Assert.Equal(new[] { "1/3", "2/3", "3/3" }, cards);
        Assert.Equal(3, raceEnded);
    }

    [Fact]
    public void ATournamentLost_ItsDefeatScreenLeavesForTheTournamentsScreenByReturn()
    {
        Play.LaunchToMenu();
        var exceptions = Play.Exceptions(() =>
        {
            MenuTests.Walk("PLAYERCOUNT_SELECTION", KeyCode.Return, "MODE_SELECTION", KeyCode.DownArrow, KeyCode.Return, "TOURNAMENT_SELECTION");
            MenuTests.Walk(KeyCode.Return, "TOURNAMENT");
            WinTournamentCup(0, place: 6);
        });
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        Assert.False(UserProfilePersistence.Instance.HasCupUnlockedForTournament("02_chile", UserProfile.ETournamentMode.Easy));
    }

    [Fact]
    public void GoldInEveryAmateurCup_ByKeys_OpensProfessional_WhoseCupsOpenOneAfterAnother_AndEarnsTheAmateurAllGold()
    {
        Online.ForgetAchievements();
        Play.LaunchToMenu();
        var profile = UserProfilePersistence.Instance;
        var exceptions = Play.Exceptions(() =>
        {
            MenuTests.Walk("PLAYERCOUNT_SELECTION", KeyCode.Return, "MODE_SELECTION", KeyCode.DownArrow, KeyCode.Return, "TOURNAMENT_SELECTION");
            MenuTests.Walk(KeyCode.Return, "TOURNAMENT");
            // The four Amateur cups in turn, each opened by the gold before it.
            for (int cup = 0; cup < 4; cup++)
            {
                Assert.False(profile.IsTournamentUnlocked(UserProfile.ETournamentMode.Medium));
                WinTournamentCup(cup);
            }
            // Back to the levels: Professional (down, Return) is open, with its first cup only.
            MenuTests.Walk(KeyCode.Backspace, "TOURNAMENT_SELECTION", KeyCode.DownArrow, KeyCode.Return, "TOURNAMENT");
            Assert.Equal(UserProfile.ETournamentMode.Medium, ((TournamentGameModeData)StaticData.GameModeData).Difficulty);
            var firstThree = Enumerable.Range(0, 3).Select(i => GameItemContainer.Instance.GetCupsList()[i].ItemId);
            Assert.Equal(new[] { true, false, false }, firstThree.Select(cup => profile.HasCupUnlockedForTournament(cup, UserProfile.ETournamentMode.Medium)));
            // The podium in California opens Chile, and Chile's opens Brazil.
            WinTournamentCup(0);
            Assert.Equal(new[] { true, true, false }, firstThree.Select(cup => profile.HasCupUnlockedForTournament(cup, UserProfile.ETournamentMode.Medium)));
            WinTournamentCup(1);
            Assert.Equal(new[] { true, true, true }, firstThree.Select(cup => profile.HasCupUnlockedForTournament(cup, UserProfile.ETournamentMode.Medium)));
        });
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        Assert.False(profile.IsTournamentUnlocked(UserProfile.ETournamentMode.Hard));
        // The Amateur all-gold achievement, stored on Steam.
        string stored = System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "steam_store.json"));
        Assert.Contains("FinishAllTournamentsGoldEasy", stored);
    }

    [Fact]
    public void TheLevelsScreenTellsWhatOpensMaster_AndALevelEnteredOpensOnItsFirstOpenCup_ItsUnlockTextOnlyOnALockedCup()
    {
        Play.LaunchToMenu();
        // Gold in every Amateur cup, as the podiums record it: Professional opens.
        var profile = UserProfilePersistence.Instance;
        for (int cup = 0; cup < 4; cup++)
            profile.UpdateBestPositionInTournament(GameItemContainer.Instance.GetCupsList()[cup].ItemId, UserProfile.ETournamentMode.Easy, 1);
        PlayerItemValidator.Validate();
        foreach (var cup in profile.UserProfile.TournamentCups)
            cup.SetUnlockAnimationAsSeen();
        var exceptions = Play.Exceptions(() =>
        {
            MenuTests.Walk("PLAYERCOUNT_SELECTION", KeyCode.Return, "MODE_SELECTION", KeyCode.DownArrow, KeyCode.Return, "TOURNAMENT_SELECTION");
            MenuTests.Walk(KeyCode.DownArrow, KeyCode.DownArrow);
            Assert.Equal("Win gold in every Professional tournament", MenuTests.Text("TOURNAMENT_SELECTION/Description"));
            // Professional's seventh cup (left twice from the first) is locked and tells what opens it.
            MenuTests.Walk(KeyCode.UpArrow, KeyCode.Return, "TOURNAMENT", KeyCode.LeftArrow, KeyCode.LeftArrow);
            Assert.Equal("Win Iceland Cup first", MenuTests.Text("TOURNAMENT/UnlockCondition"));
            // Amateur, from the levels, opens on California, open: no unlock text; its races numbered.
            MenuTests.Walk(KeyCode.Backspace, "TOURNAMENT_SELECTION", KeyCode.UpArrow, KeyCode.Return, "TOURNAMENT");
        });
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        Assert.Equal("California Cup", MenuTests.Text("TOURNAMENT/CupName"));
        Assert.Null(GameObject.Find("TOURNAMENT/UnlockCondition"));
        Assert.Equal(new[] { "San Francisco I", "Sequoia National Park I", "Los Angeles I" }, TournamentRacesViewModel.Instance.RaceDataList.Value.Select(race => race.RaceName));
    }

    [Fact]
    public void AfterMOnTheScoreScreen_AndAfterARaceFinishedSixth_TheTrackScreenShowsItsCards_AndReturnStartsARace()
    {
        Play.LaunchToMenu();
        var exceptions = Play.Exceptions(() =>
        {
            // The World Tour's first visit (its endurance reveal confirmed by Return), then San Francisco's first race twice.
            FirstWorldTourVisit();
            foreach (int place in new[] { 1, 6 })
            {
                LoadWorldTourRace("san_francisco_01");
                Play.Until(() => Play.TopState == "GAMEPLAY" && RRApplication.Instance.Game.HasGameStarted, 900);
                Play.Finish(place);
                // Past the results (Return), then M (go to map) on the score screen, won and lost.
                Play.Until(() => Play.TopState == "RESULTS_CAMPAIGN");
                ReturnUntil(() => Play.TopState == "REWARDS_SCORE");
                Play.Until(() =>
                {
                    Keys.SetKey(KeyCode.M, Time.frameCount % 20 == 0);
                    return LoadingManager.IsLoadingScene;
                }, 1200);
                Keys.Release(KeyCode.M);
                // Back on the map the city's track screen, its two cards shown after the screen settles.
                Play.Until(() => SceneManager.GetActiveScene().name == HorizonScene.Title.Name && !LoadingManager.IsLoadingScene && Play.TopState == "TRACK_SELECTION", 1200);
                Play.Frames(120);
                Assert.Equal(2, TrackSelectionManager.Instance.ActiveTemplates.Count(card => card.GetComponent<RectTransform>().sizeDelta.x > 0));
            }
            // Return picks the track, Return on the car races it.
            Press(KeyCode.Return);
            Play.Until(() => Play.TopState == "CAR_SELECTION", 60);
            Play.Frames(30);
            Press(KeyCode.Return);
            Play.Until(() => LoadingManager.IsLoadingScene, 60);
            Play.Until(() => !LoadingManager.IsLoadingScene && RRApplication.Instance != null && RRApplication.Instance.Game.HasGameStarted, 900);
        });
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
    }
}
