using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.Manager;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

// Loading a race, driving it, pause, retry and quit, and the race's engine, track and rivals.
/// <summary>
/// A campaign race as the menus start it (a car chosen, LoadingManager.CacheTrack + LoadCachedTrack), in the race scene the host
/// builds from the track data (host/RaceScene.cs), driven with the keyboard through InControl and the InputHandler.
/// </summary>
public class RaceTests : IDisposable
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
    const string RaceId = "san_francisco_01";

    /// <summary>Behind Steam's launch check (it has asked to quit, so frames run one by one), one keyboard player, the race loaded.</summary>
    static GameManager LoadRace(params string[] cars)
    {
        if (cars.Length == 0) cars = new[] { "cruiser" };
        Fresh.Start();
        typeof(UserProfilePersistence).GetField("m_instance", Any).SetValue(null, null);
        typeof(OnRenderProxy).GetField("_lastFrameDispatched", Any).SetValue(null, -1);
        TimeManager.Unpause();
        InputHandler.ToggleInput(true);
        RaceScene.RegisterAll();
        Steamworks.SteamAPI.Init();
        InputHandler.CreateInstance();
        PlayerLoop.RunInitializers(typeof(RRApplication).Assembly);
        InputHandler.Instance.InitializeForTesting(cars.Length);
        InputHandler.Instance.PreventNewUsers(true);
        InputHandler.Instance.SetSaveDataUser(InputHandler.Instance.Players[0].User);

        StaticData.NumPlayers = cars.Length;
        StaticData.StartGameMode(EGameMode.Campaign);
        for (int i = 0; i < cars.Length; i++)
            StaticData.GameModeData.PlayerCars[i] = cars[i];
        LoadingManager.Instance.CacheTrack(RaceId);
        LoadingManager.Instance.LoadCachedTrack();
        Assert.True(Run(() => RRApplication.Instance != null && RRApplication.Instance.Initialized && !LoadingManager.IsLoadingScene, 300));
        return RRApplication.Instance.Game;
    }

    /// <summary>The keys the tests drive with are let go for whatever runs next.</summary>
    public void Dispose()
    {
        foreach (KeyCode key in new[] { KeyCode.UpArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.RightControl })
            Keys.Release(key);
    }

    static bool Run(Func<bool> until, int maxFrames, Action eachFrame = null)
    {
        for (int i = 0; i < maxFrames && !until(); i++)
        {
            eachFrame?.Invoke();
            PlayerLoop.Frame();
        }
        return until();
    }

    /// <summary>The arrow keys a player taps to keep to the middle of the road, passing the rivals close ahead on their far side.</summary>
    static void Steer(PlayerCar car)
    {
        float target = 0f, length = RRApplication.Instance.Spline.LastBakedCurve.CalculateLinearLength();
        foreach (EnemyCar rival in RRApplication.Instance.EnemyCars.EnemyCars)
            if (Mathf.Repeat(rival.Evaluator.CurrentDistance - car.Evaluator.CurrentDistance, length) < 5f && Mathf.Abs(rival.LateralOffset - car.LateralOffset) < 2.5f)
                target = rival.LateralOffset + (rival.LateralOffset > 0f ? -3f : 3f);
        // Tapped every other frame: a key held down is a full turn, which drifts.
        bool tap = Time.frameCount % 2 == 0;
        Keys.SetKey(KeyCode.RightArrow, tap && car.LateralOffset < target - 0.3f);
        Keys.SetKey(KeyCode.LeftArrow, tap && car.LateralOffset > target + 0.3f);
    }

    /// <summary>The game's own internal entry points that the HUD and pause menu call.</summary>
    static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, Any, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(target, args);

    [Fact]
    public void LoadingARace_BuildsItsWorldFromTheTrackData_AndHoldsTheCarsUntilTheCountdownEnds()
    {
        var game = LoadRace();
        var app = RRApplication.Instance;
        var level = Resources.Load<LevelData>("LevelData/loop_level");

        Assert.Equal(RaceId, SceneManager.GetActiveScene().name);
        Assert.Same(level.GameplayData, app.RaceDataManager.Data);
        // The baked track is the closed loop through the level's nodes.
        float loop = level.SplineNodes.Select((node, i) => Vector3.Distance(node, level.SplineNodes[(i + 1) % level.SplineNodes.Count])).Sum();
        Assert.InRange(app.Spline.LastBakedCurve.CalculateLinearLength(), loop * 0.97f, loop * 1.03f);
        Assert.Equal(2, game.TotalLaps);
        Assert.Equal(2, app.RaceNitroCount);
        // Five rivals ahead of the player, who starts last on the grid.
        Assert.Equal(5, app.EnemyCars.EnemyCars.Count);
        Assert.Equal(5, game.PlayerCar.RacePosition);
        Assert.All(app.EnemyCars.EnemyCars, rival => Assert.True(PercentageUtils.NormalizeRatio(rival.Evaluator.CurrentPercent - game.PlayerCar.Evaluator.CurrentPercent) < 0.5f));

        // Held on the grid: 2 s before the countdown, 3.1 s of countdown.
        float loaded = Time.time;
        Keys.Press(KeyCode.UpArrow);
        Assert.True(Run(() => game.HasGameStarted, 600, () => Assert.Equal(0f, game.PlayerCar.CurrentSpeed)));
        Assert.InRange(Time.time - loaded, 5.1f, 5.2f);
        Run(() => false, 60);
        Assert.True(game.PlayerCar.CurrentSpeedKPH > 20f);
    }

    [Fact]
    public void FourPlayersOnFourDifferentCars_StillRaceRivalsInTheOtherCars()
    {
        var exceptions = new List<string>();
        Application.LogCallback onLog = (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message); };
        Application.logMessageReceived += onLog;
        string[] cars = { "cruiser", "bliss", "infinity", "storm" };
        try { LoadRace(cars); }
        finally { Application.logMessageReceived -= onLog; }

        // The rivals' bag leaves out the players' cars: the grid's rivals drive the catalogue's other rival cars.
        Assert.Empty(exceptions);
        Assert.Equal(cars, StaticData.GameModeData.PlayerCars);
        var rivals = StaticData.CurrentRaceData.EnemyData.Select(rival => rival.RacerName).ToList();
        Assert.NotEmpty(rivals);
        Assert.All(rivals, car => Assert.Contains(car, new[] { "blaze", "comet" }));
    }

    [Fact]
    public void FullThrottle_TheCarReachesItsTopSpeed_TakesCoinsAndFuel_NitroBoostsIt_AndItFinishesAfterTheLaps()
    {
        var game = LoadRace();
        var car = game.PlayerCar;
        Run(() => game.HasGameStarted, 600);
        var laps = new List<int>();
        var lapTimes = new List<float>();
        car.OnLapChange += (racer, lap) => laps.Add(lap);
        car.LapTimes.onLapTime += (time, best) => lapTimes.Add(time);
        float peak = 0f, boost = 0f, nitroTime = 0f, fuel = car.FuelTank.FuelLevelNormalized;
        int refuels = 0;
        var transitions = new List<(int lanes, Texture texture)>();
        RRApplication.Instance.Tracks[0].OnTextureChange += (info, texture) => transitions.Add((info.TrackInfo.NumberOfLanes, texture));

        Keys.Press(KeyCode.UpArrow);
        Assert.True(Run(() => game.HasGameFinished, 3600, () =>
        {
            Steer(car);
            // Halfway through the last lap, one press of the nitro key.
            Keys.SetKey(KeyCode.RightControl, car.CurrentLap == 2 && car.Evaluator.CurrentPercent > 0.5f && car.NitrosUsed == 0);
            if (car.IsNitroOn) nitroTime += Time.deltaTime;
            boost = Mathf.Max(boost, car.CarEngine.BoostEngine.CurrentSpeedKPH);
            if (car.CarEngine.BoostEngine.CurrentSpeed <= 0f && !car.IsNitroOn) peak = Mathf.Max(peak, car.CurrentSpeedKPH);
            if (car.FuelTank.FuelLevelNormalized > fuel) refuels++;
            fuel = car.FuelTank.FuelLevelNormalized;
        }));

        // A downhill adds its own bit to the top speed; the nitro adds its boost for its duration.
        Assert.InRange(peak, car.MaxSpeedKPH * 0.97f, car.MaxSpeedKPH + RRApplication.Instance.Resources.BaseSlopeEngineData.MaxSpeedDownhillKPH);
        Assert.Equal(1, car.NitrosUsed);
        Assert.InRange(nitroTime, car.PropertyManager.GetNitroDuration() - 0.05f, car.PropertyManager.GetNitroDuration() + 0.05f);
        Assert.Equal(car.PropertyManager.NitroData.MaxSpeedBuffInKPH, boost, 1);
        // Lap 2 begins at the line, lap 3 would: the race is over for the player and, with no other player, for everyone. The clock
        // stops at the line; the laps before the last are timed on the way.
        Assert.Equal(new[] { 2, 3 }, laps);
        Assert.Equal(game.TotalLaps - 1, lapTimes.Count);
        Assert.InRange(lapTimes[0], 10f, 30f);
        Assert.InRange(car.LapTimes.TotalTime - lapTimes[0], 10f, 30f);
        Assert.True(car.PlayerGameplayData.HasRaceEnded);
        Assert.Same(car, StaticData.LastRaceBestPlayer);
        // Coins count into the player's race data and the mode's score; fuel cans refill the tank.
        Assert.InRange(car.PlayerGameplayData.CollectedCoins, 1, StaticData.Race.NumberOfCoins);
        Assert.Equal(car.PlayerGameplayData.CollectedCoins, ((CampaignGameModeData)StaticData.GameModeData).BestCoinsCollected);
        Assert.True(car.FuelCount > 0);
        Assert.Equal(car.FuelCount, refuels);
        // Each road surface that comes into view brings the transition into its own lane count.
        Assert.Contains(transitions, t => t.texture != null);
        Assert.All(transitions.Where(t => t.texture != null), t => Assert.EndsWith("_to_" + t.lanes, t.texture.name));
    }

    [Fact]
    public void Rivals_FollowTheSpline_AndRubberBandingSlowsThemOnlyWhileThePlayerTrailsTheExpectedPlace()
    {
        var game = LoadRace();
        var app = RRApplication.Instance;
        var car = game.PlayerCar;
        var rivals = app.EnemyCars.EnemyCars;
        Run(() => game.HasGameStarted, 600);

        // The player waits on the grid: last, where the race expects it at its start, so the rivals race on their own.
        Run(() => false, 900);
        var curve = app.Spline.LastBakedCurve;
        float road = app.Tracks[0].GetCurbBounds().y;
        Assert.All(rivals, rival =>
        {
            Assert.True(rival.Evaluator.TravelledPercentage > 0.3f);
            Assert.True(Vector3.Distance(rival.Evaluator.transform.position, curve.GetPositionAt(rival.Evaluator.CurrentPercent)) < 0.01f);
            Assert.InRange(rival.LateralOffset, -road, road);
            Assert.Equal(0f, rival.CurrentRubberBandBonusKPH);
        });

        // Then it drives, and by 40% of the race it is still last where the race expects it nearer the front: the rivals are slowed.
        Keys.Press(KeyCode.UpArrow);
        Assert.True(Run(() => car.NormalizedPercentTravelled / game.TotalLaps > 0.4f, 1800, () => Steer(car)));
        Assert.Equal(5, car.RacePosition);
        // (A rival's own passing boost may still take it past its top speed for a moment.)
        Assert.All(rivals, rival => Assert.True(rival.CurrentRubberBandBonusKPH < -1f));
    }

    [Fact]
    public void Pause_FreezesTheRaceClock_RetryRestartsTheRace_QuitLeavesForTheMenu()
    {
        var game = LoadRace();
        var car = game.PlayerCar;
        Run(() => game.HasGameStarted, 600);
        Keys.Press(KeyCode.UpArrow);
        Run(() => false, 120);

        Assert.True((bool)Call(game, "PauseGame"));
        float clock = car.LapTimes.TotalTime, travelled = car.Evaluator.TravelledDistance;
        Run(() => false, 120);
        Assert.Equal(clock, car.LapTimes.TotalTime);
        Assert.Equal(travelled, car.Evaluator.TravelledDistance);
        // Resuming waits 2 s of real time.
        Call(game, "UnpauseGame");
        float resumed = Time.realtimeSinceStartup;
        Assert.True(Run(() => !TimeManager.isPaused, 300));
        Assert.InRange(Time.realtimeSinceStartup - resumed, 2f, 2.1f);
        Run(() => false, 30);
        Assert.True(car.LapTimes.TotalTime > clock && car.Evaluator.TravelledDistance > travelled);

        // Retry loads the race again, from the grid, and the race left behind stops without faults.
        var exceptions = new List<string>();
        Application.LogCallback onLog = (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message + stack); };
        Application.logMessageReceived += onLog;
        var first = RRApplication.Instance;
        Call(first, "OnConfirmationClick", ConfirmationType.Retry);
        Assert.True(game.HasGameFinished);
        Assert.True(Run(() => RRApplication.Instance != null && RRApplication.Instance != first && RRApplication.Instance.Initialized && !LoadingManager.IsLoadingScene, 300));
        Application.logMessageReceived -= onLog;
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        Assert.False(RRApplication.Instance.Game.HasGameStarted);
        Assert.Equal(5, RRApplication.Instance.Game.PlayerCar.RacePosition);

        // Quit goes back to the title scene, and nothing of the race keeps updating there.
        StartScenes.Register();
        Call(RRApplication.Instance, "OnConfirmationClick", ConfirmationType.Quit);
        Assert.True(Run(() => RRApplication.Instance == null && SceneManager.GetActiveScene().name == HorizonScene.Title, 300));
        Assert.False(StaticData.IsInRace);
        Assert.Null(UnityEngine.Object.FindObjectOfType<UpdateableManager>());
    }
}
