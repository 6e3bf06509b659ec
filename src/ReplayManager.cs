using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.Replay;
using Branevia.HorizonChase.Replay.Platform;
using Branevia.HorizonChase.Replay.Platform.Local;
using Branevia.HorizonChase.Replay.Serializer;
using Branevia.HorizonChase.LiveTrials;
using UnityEngine;

/// <summary>
/// Records every local player's run during a race and saves the finished ones to the replay
/// platforms, and races the ghost of the leaderboard entry chosen before the race
/// (StaticData.ReplayMetadata) when ghosts are on.
/// </summary>
public class ReplayManager : MonoBehaviour
{
    private static CombinedReplayPlatform _platform;

    private readonly List<IReplaySerializationStrategy> _recordings = new List<IReplaySerializationStrategy>();
    private readonly List<float> _lastSampleTimes = new List<float>();
    private readonly HashSet<TrackManager> _tracksSeeingGhost = new HashSet<TrackManager>();

    private bool _initialized;
    private byte[] _ghostData;
    private ReplayCar _ghost;
    private CurvePosition _ghostCurve;
    private float _raceTime;
    private int _ghostAnimation;
    private int _ghostNitro;

    /// <summary>
    /// All replay platforms of this build, shared by menus and races.
    /// </summary>
    public static CombinedReplayPlatform Platform
    {
        get { return _platform ?? (_platform = ReplayPlatformFactory.GetCombinedPlatform()); }
    }

    /// <summary>
    /// A ghost has been loaded for this race.
    /// </summary>
    public bool PlaybackEnabled { get { return _ghost != null; } }

    /// <summary>
    /// From the start of the race until it ends.
    /// </summary>
    public bool Active { get; private set; }

    /// <summary>
    /// The ghost's curve position; null while no ghost is loaded.
    /// </summary>
    public ICurveEvaluator GhostCurve { get { return _ghostCurve; } }

    /// <summary>
    /// Called while the players are made: asks for the chosen ghost's data, so it can arrive before
    /// the race starts.
    /// </summary>
    public void InitSplineCar()
    {
        if (!StaticData.GhostEnabled || !StaticData.HasReplayData)
        {
            return;
        }

        int seasonId, raceIndex;
        IReplayPlatformUser user = StaticData.ReplayMetadata.PlatformUser;
        // Data may arrive on another thread; the ghost is built in Update.
        OnReplayDataResult onData = data => _ghostData = data;
        bool requested = GetSeasonKey(out seasonId, out raceIndex)
            ? Platform.GetReplayData(seasonId, raceIndex, user, onData)
            : Platform.GetReplayData(StaticData.Race.ItemId, user, onData);

        if (!requested)
        {
            StaticData.HasReplayData = false;
        }
    }

    /// <summary>
    /// Called once the track is baked, before the race starts.
    /// </summary>
    public void Initialize()
    {
        GameManager game = RRApplication.Instance.Game;
        game.onGameStart += Activate;
        game.onGameEnd += () => Active = false;
        game.OnRaceFinished += SaveReplay;
        _initialized = true;
    }

    private void Activate()
    {
        foreach (PlayerCar car in RRApplication.Instance.Game.PlayerCars)
        {
            _recordings.Add(ReplaySerializerFactory.GetSerializer());
            _lastSampleTimes.Add(-1f);
        }

        if (_ghost != null)
        {
            _ghost.IsActive = true;
        }

        _raceTime = 0f;
        Active = true;
    }

    private void Update()
    {
        if (_initialized && _ghostData != null && _ghost == null)
        {
            CreateGhost(_ghostData);
        }

        if (!Active)
        {
            return;
        }

        _raceTime += TimeManager.deltaTime;
        List<PlayerCar> cars = RRApplication.Instance.Game.PlayerCars;
        for (int i = 0; i < cars.Count && i < _recordings.Count; i++)
        {
            if (!cars[i].PlayerGameplayData.HasRaceEnded)
            {
                Record(cars[i]);
            }
        }

        if (_ghost != null)
        {
            PlayGhost(_ghost.ReplayPlayer.GetSample(_raceTime));
        }
    }

    /// <summary>
    /// Samples are timed by the car's own race clock; a frame where it has not moved on adds
    /// nothing.
    /// </summary>
    private void Record(PlayerCar car)
    {
        float time = car.LapTimes.TotalTime;
        if (time <= _lastSampleTimes[car.PlayerId])
        {
            return;
        }

        _lastSampleTimes[car.PlayerId] = time;
        ECarAnimation animation = car.View.AnimController.CurrentAnimation;
        _recordings[car.PlayerId].AddSample(new ReplaySample
        {
            Time = time,
            Distance = car.Evaluator.GetCurrentDistanceTravelled(),
            XOffset = car.LateralOffset,
            // 0 is no animation, so ids are the animation's value plus one.
            AnimationState = new EventTimeStamp(time, ReferenceEquals(animation, null) ? 0 : animation.Value + 1),
            NitroAnimation = new EventTimeStamp(time, car.IsNitroOn ? 1 : 0)
        });
    }

    /// <summary>
    /// Serializes a finished run against its finish time, keeps it as the player's local best when
    /// it beats the cached one, and hands it to every platform. Only modes with leaderboards save.
    /// </summary>
    private void SaveReplay(PlayerCar car)
    {
        EGameMode mode = StaticData.SelectedGameMode;
        if (car.PlayerId >= _recordings.Count || (mode != EGameMode.Campaign && mode != EGameMode.LiveTrials && mode != EGameMode.ExtraCampaign))
        {
            return;
        }

        Record(car);
        var user = car.PlayerGameplayData.User;
        var metadata = new ReplayMetadata(user) { CarId = RRApplication.Instance.CarModelManager.GetPlayerModel(car.PlayerId).ItemId };
        byte[] data = _recordings[car.PlayerId].Serialize(metadata.TotalTime);
        var trackData = new LocalReplayTrackData { TrackId = StaticData.Race.ItemId, CarId = metadata.CarId, Time = metadata.TotalTime, ReplayData = data };

        int seasonId, raceIndex;
        if (GetSeasonKey(out seasonId, out raceIndex))
        {
            trackData.LiveTrialsSeasonId = seasonId;
            trackData.LiveTrialsTrackId = raceIndex;
            // The local cache sizes a season by the live trials season's race list.
            if (LiveTrialsSeason.Instance != null)
            {
                LocalReplayCache.UpdateCachedData(user, seasonId, raceIndex, trackData);
            }
            Platform.SaveReplay(seasonId, raceIndex, metadata, data);
        }
        else
        {
            LocalReplayCache.UpdateCachedData(user, StaticData.Race.ItemId, trackData);
            Platform.SaveReplay(StaticData.Race.ItemId, metadata, data);
        }
    }

    /// <summary>
    /// Live trials and extra campaigns key their leaderboards by season and race index, the world
    /// tour by race id.
    /// </summary>
    private static bool GetSeasonKey(out int seasonId, out int raceIndex)
    {
        var liveTrials = StaticData.GameModeData as LiveTrialsGameModeData;
        var extraCampaign = StaticData.GameModeData as ExtraCampaignGameModeData;
        seasonId = liveTrials != null ? liveTrials.CurrentSeasonIndex : extraCampaign != null ? extraCampaign.Data.Configuration.SeasonId : -1;
        raceIndex = liveTrials != null ? liveTrials.CurrentRaceIndex : extraCampaign != null ? extraCampaign.CurrentRaceIndex : -1;
        return seasonId >= 0;
    }

    /// <summary>
    /// One ghost car with a view on every player's track, driven by the replay instead of an
    /// engine. Unreadable data leaves the race without a ghost.
    /// </summary>
    private void CreateGhost(byte[] data)
    {
        _ghostData = null;
        ReplayMetadata metadata = StaticData.ReplayMetadata;
        var player = ScriptableObject.CreateInstance<ReplayPlayer>();
        if (!player.Load(data, metadata.TotalTime))
        {
            StaticData.HasReplayData = false;
            return;
        }

        // The results list tells the raced ghost apart through this copy.
        StaticData.ReplayMetadata = new ReplayMetadata
        {
            IsCurrentGhost = true, PositionAtLeaderboard = metadata.PositionAtLeaderboard, TotalTime = metadata.TotalTime, UserName = metadata.UserName,
            CarId = metadata.CarId, IsOnline = metadata.IsOnline, LocalUser = metadata.LocalUser, PlatformUser = metadata.PlatformUser
        };

        _ghostCurve = new GameObject("GhostCar").AddComponent<CurvePosition>();
        _ghostCurve.transform.SetParent(transform, false);
        _ghost = new ReplayCar(_ghostCurve) { ReplayPlayer = player, IsActive = Active };

        var views = new List<GhostCarTrackView>();
        foreach (TrackManager track in RRApplication.Instance.Tracks)
        {
            Transform instance = Instantiate(RRApplication.Instance.Resources.GhostCarPrefab);
            var view = instance.GetComponent<GhostCarTrackView>() ?? instance.gameObject.AddComponent<GhostCarTrackView>();
            view.SetTrack(track);
            view.GhostController = _ghost;
            views.Add(view);
        }

        _ghost.View = new GhostCarTrackMultiView(views);
        _ghost.InitializeModel(CarModelDataList.Instance.GetCarModelById(metadata.CarId).ModelPrefab);
        _ghostCurve.Initialize(0f);
        // Waits on the grid where the run started.
        PlayGhost(player.GetSample(0f));
        RRApplication.Instance.Game.OnGhostEvaluatorInitialized.SafeCall(_ghostCurve);
    }

    private void PlayGhost(ReplaySample sample)
    {
        _ghostCurve.ForceDistanceTraveled(sample.Distance);
        _ghost.ForceLateralOffset(sample.XOffset);

        if (sample.NitroAnimation.EventId != _ghostNitro)
        {
            _ghostNitro = sample.NitroAnimation.EventId;
            _ghost.View.SetNitroOn(_ghostNitro != 0);
        }

        if (sample.AnimationState.EventId != _ghostAnimation)
        {
            _ghostAnimation = sample.AnimationState.EventId;
            if (_ghostAnimation > 0)
            {
                _ghost.View.AnimController.Play(ECarAnimation.GetValues()[_ghostAnimation - 1]);
            }
        }

        _ghost.Update();
    }

    /// <summary>
    /// Called per player track while the ghost races: shows or hides the ghost on that track as it
    /// comes into or leaves the view distance, and places it while seen.
    /// </summary>
    public void GetCarsInSight(float positionPercent, float viewDistance, TrackManager track)
    {
        var view = (GhostCarTrackMultiView)_ghost.View;
        float ghostPercent = _ghostCurve.CurrentPercent;
        bool inSight = EnemyCarManager.IsPointInSight(ghostPercent, positionPercent, viewDistance);

        if (inSight != _tracksSeeingGhost.Contains(track))
        {
            if (inSight)
            {
                _tracksSeeingGhost.Add(track);
                view.Appeared(track);
            }
            else
            {
                _tracksSeeingGhost.Remove(track);
                view.Vanished(track);
            }
        }

        if (inSight)
        {
            view.SetPositionInfo(track, positionPercent, viewDistance, ghostPercent);
        }
    }
}
