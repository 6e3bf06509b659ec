/*
 * Runs one race scene. It creates one player car per local player, each on its own track, and
 * hooks up handlers for laps, fuel, coins and collisions. It places the cars on the starting grid,
 * waits out a delay and a countdown in Update, then activates the cars. It keeps a race-order list
 * of all cars, and overtakes swap entries in that list in place. The setup calls must come in the
 * order InstantiatePlayerCars, InitializePlayerCars, StartGame, because each step reads what the
 * one before it stored: PlayerCars, then each track's ReferenceSampler. Lap and fuel handlers end
 * one player's race. RaceFinishedEndGame or OutOfFuelEndGame then ends the whole game through
 * OnGameEnd.
 */
using Branevia.HorizonChase.Analytics;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Model.Game;
using com.branevia.platform;
using com.branevia.retroracers.model.item.game;
using com.branevia.retroracers.model.item.game.extras;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.player.race;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine;
using Branevia.UI.Base;
using Branevia.Util;

public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Race order, where the list index equals each car's RacePosition and 0 is the leader. It
	/// stays null until SetAllCars runs in StartGame, which is why LateUpdate and GetCarAtPosition
	/// check for null.
	/// </summary>
	private List<BaseCar> m_allCars;

	public System.Action onGameStart;
	public System.Action onGameEnd;
	public System.Action onResultsShown;
	public System.Action<int> onPlayerChangePosition;
	public System.Action OnOvertake;
	public System.Action<PlayerCar> OnOutOfFuel;
	public System.Action<PlayerCar> OnRaceFinished;
	public System.Action<PlayerCar> OnPlayerLoseNoFuel;
	public System.Action OnRetryOrQuit;
	public System.Action<ICurveEvaluator, int> OnPlayerEvaluatorInitialized;
	public System.Action<ICurveEvaluator> OnEnemyEvaluatorInitialized;
	public System.Action<ICurveEvaluator> OnGhostEvaluatorInitialized;
	public event System.Action OnCountdownStart;
	public event System.Action OnBackFromPause;
	public static event Action OnCountDownFinish;

	public bool HasGameStarted { get; private set; }
	public bool HasGameFinished { get; private set; }
	public bool HasResultShown { get; private set; }

	public bool HasNewScoreRecord;
	public bool HasNewTimeRecord;

	public int PrizeEarnedByPosition;
	public int PointsDiff;

	public List<PlayerCar> PlayerCars = new List<PlayerCar>();
	public List<BaseCar> PlayerBaseCars = new List<BaseCar>();

	public PlayerCar PlayerCar => PlayerCars[0];
    public List<BaseCar> AllCars => m_allCars;
	public int TotalLaps { get; set; }
	
	private bool m_startTimers;
	private bool m_startCountdown;
	private float m_timeElapsed;

	public IList<BaseCar> CarListGeneratedId { get; private set; }
	public float HighestSpeedFromPlayers { get; private set; }

	/// <summary>
	/// Needs at least one PlayerData entry, because LINQ Max throws on an empty sequence.
	/// </summary>
	public int MaxCoinsCollected => StaticData.CurrentRaceData.PlayerData.Select(player => player.CollectedCoins).Max();

	/// <summary>
	/// Outside campaign mode this and the two properties below return 0 or null.
	/// </summary>
	public int RemainingFuel => StaticData.GameModeData is CampaignGameModeData data ? data.FinalFuelScore : 0;

	public int EndPlayerPosition => StaticData.GameModeData is CampaignGameModeData data ? data.BestPosition : 0;

	public string LastCarUnlockedId => StaticData.GameModeData is CampaignGameModeData data ? data.LastCarUnlockedId : null;
	private int m_collisions;
	public int Collisions => m_collisions;
	/// <summary>
	/// Static, so it outlives this instance and keeps counting across scene reloads. StartGame uses
	/// it to rotate the grid slots between races.
	/// </summary>
	private static int _raceCountOverall;
	private Coroutine _unpauseRoutine;
	/// <summary>
	/// Starts at 0 and is never reset by this class.
	/// </summary>
	private int _lastGeneratedCarId;
	

	/// <summary>
	/// When the scene was opened with no race selected, the race is looked up by the active scene
	/// name. It is then stored as the current race and recorded as the last played cup, and a
	/// profile entry is added for it if none exists yet.
	/// </summary>
	private void Awake()
    {
		
		if(StaticData.Race == null)
        {
			Debug.LogWarning("[GameManager] StaticData.Race is null");
			var game = GameItemContainer.Instance.GetGameItem(SceneManager.GetActiveScene().name);
			if(game != null)
            {
				StaticData.Race = game as Race;
				UserProfilePersistence.Instance.SetLastPlayedCup(StaticData.Race.CupId);
				
				if (!PlayerItemContainer.Instance.HasPlayerItem(game.ItemId))
					UserProfilePersistence.Instance.AddPlayerRaceToUserProfile(new PlayerRace(StaticData.Race), true);
			}
        }

    }

	private void OnEnable()
	{
		UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
	}

	private void OnDisable()
	{
		UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
	}

	private void OnAfterViewStateChange(string from, string to, int layer, object context)
	{
		// Leaving any view whose name starts with "OPTIONS" re-reads the car settings, so changes
		// made there apply during the race.
		if (from.StartsWith("OPTIONS"))
			RefreshConfigurations();
	}

	private void RefreshConfigurations()
	{
		foreach (PlayerCar car in PlayerCars)
			car.RefreshConfigurations();
	}

	private T GetOrInstantiate<T>(int index, T template) where T : Component
	{
		// Index 0 reuses the scene object itself. Every other index gets a clone under the same
		// parent that keeps the template's world position.
		return index == 0 ? template : Instantiate(template, template.transform.parent, true);
	}

	private void Start()
	{
		// The lap count comes from the game mode data. The flags below reset the two-phase wait
		// that Update runs once StartGame sets m_startTimers.
		TotalLaps = StaticData.GameModeData.NumberOfLaps;

		m_startTimers  = false;
		m_startCountdown = false;
		m_timeElapsed = 0f;
	}

	private void OnDestroy()
	{
		// Only the lap and fuel handlers are removed here; OnGameEnd removes the coin and
		// collision handlers.
		foreach (PlayerCar car in PlayerCars)
		{
			car.OnLapChange -= HandlePlayerLapChange;
			car.CarEngine.OnOutOfFuel -= HandlePlayerOutOfFuel;
		}
	}

	public void RetryOrQuitGame()
	{
		foreach (PlayerCar playerCar in PlayerCars)
			playerCar.IsActive = false;
		
		// Setting HasGameFinished also makes SwitchCarPosition ignore later overtakes.
		HasGameFinished = true;
		OnRetryOrQuit.SafeCall();

	}

	private void HandlePlayerOutOfFuel(BaseCar car)
	{
		// Enemy cars and players whose race already ended are ignored, so a second fuel event for
		// the same player does nothing.
		if (!(car is PlayerCar playerCar))
			return;

		PlayerGameplayData player = StaticData.CurrentRaceData.PlayerData[playerCar.PlayerId];
		if (player.HasRaceEnded)
			return;

		playerCar.PlayerView.TurnIntangible();
		playerCar.LapTimes.StopTimer();
		playerCar.IsActive = false;
		playerCar.EstimatedTotalTime = 1e+09f;

		// OnPlayerLoseNoFuel fires before RaceEnded, so its listeners still see the player's race
		// as running. The game mode is told afterwards.
		OnPlayerLoseNoFuel.SafeCall(playerCar);
		player.RaceEnded();

		StaticData.GameModeData.OnOutOfFuel(playerCar);

		OnOutOfFuel.SafeCall(playerCar);
	}

	public void OutOfFuelEndGame()
	{
		HasGameFinished = true;

		// A race-failed telemetry event goes out only when the profile holds a record for the
		// current race. The upgrade mask is always player 0's.
		if (GetPlayerRace(StaticData.Race, out PlayerRace playerRace))
		{
			var upgradesMask = RRApplication.Instance.Upgrades.GetActiveUpgradesMask(0);
			TelemetryManager.DispatchRaceFailed(playerRace.TimesRaced, upgradesMask, false);
		}

		// The profile is committed before the end-of-game listeners and OnGameEnd run.
		UserProfilePersistence.Instance.CommitProfile();
		onGameEnd.SafeCall();
		OnGameEnd();
	}

	private void HandlePlayerLapChange(BaseCar car, int p_newLap)
	{
		if (!(car is PlayerCar playerCar))
			return;

		PlayerGameplayData player = StaticData.CurrentRaceData.PlayerData[playerCar.PlayerId];
		// Only the lap after the last one counts. For example, with TotalLaps 3, the call for lap
		// 4 finishes the race, while laps 2 and 3 return here.
		if (p_newLap <= TotalLaps || player.HasRaceEnded)
			return;

		// The fuel handler is dropped first, so running dry after crossing the line cannot also
		// end this player's race as a fuel loss.
		playerCar.CarEngine.OnOutOfFuel -= HandlePlayerOutOfFuel;

		playerCar.LapTimes.StopTimer();

		playerCar.IsActive = false;

		playerCar.HandleRaceFinish();

		player.RaceFinished();

		StaticData.GameModeData.OnRaceFinished(playerCar);

		OnRaceFinished.SafeCall(playerCar);
	}

	public void RaceFinishedEndGame()
	{
		HasGameFinished = true;

		// Keeps the leading player after this scene's state is gone.
		StaticData.LastRaceBestPlayer = StaticData.CurrentRaceData.BestPlayer;

		onGameEnd.SafeCall();
		OnGameEnd();
	}

	public void InstantiatePlayerCar(int index = 0)
	{
		// The index picks the track. The player id itself comes from the track.
		InstantiatePlayerCar(RRApplication.Instance.Tracks[index]);
	}
		
		
	public void InstantiatePlayerCar(TrackManager track)
	{
		int playerId = track.PlayerId;
		// Player 0 drives the sampler template itself; every later player gets a clone of it.
		CurveSampler curveSamplerTemplate = ComponentFactory<CurveSampler>.Get(base.transform);
		CurveSampler playerCurveSampler = GetOrInstantiate(playerId, curveSamplerTemplate);

		CurvePosition playerCurvePosition = playerCurveSampler.gameObject.GetComponent<CurvePosition>();

        // Uses a view already placed under the track, else creates one through the factory.
        var carView = track.GetComponentInChildren<PlayerCarTrackView>() ?? ComponentFactory<PlayerCarTrackView>.Get(base.transform,false);


        var playerCar = new PlayerCar(playerCurvePosition, playerId)
            { View = carView };

        playerCar.OnLapChange += HandlePlayerLapChange;

		var environmentControllers = playerCar.PlayerView.MainViewObject.GetComponentsInChildren<EnvironmentController>(true);
		for (int i = 0; i < environmentControllers.Length; i++)
		{
			environmentControllers[i].SetReferenceCar(playerCar);
		}
		
		PlayerCars.Add(playerCar);

		// The track and the sampler reference each other. StartGame later reads ReferenceSampler
		// by track index.
		track.ReferenceSampler = playerCurveSampler;
		playerCurveSampler.Track = track;
		Camera camera = playerCar.PlayerView.MainViewObject.GetComponentInChildren<Camera>();

		// With the single-display setting, player 0's camera gets the layout for one player and
		// every other camera is switched off. Otherwise each camera gets its split-screen rect for
		// NumPlayers.
		if (RRApplication.Instance.Configuration.CheatJustOneDisplay)
		{
			if (playerCar.PlayerId == 0)
				MultiplayerRectCalculator.SetPlayerCameraRect(camera, playerCar.PlayerId, 1);	
			else
				camera.gameObject.SetActive(false);
		}
		else
		{
			MultiplayerRectCalculator.SetPlayerCameraRect(camera, playerCar.PlayerId, StaticData.NumPlayers);
		}
    }

	/// <summary>
	/// Creates, instantiate and initializes all the player cars in the game
	/// According to the number of players.
	/// </summary>
	public void InstantiatePlayerCars()
	{
        int carsAmount = StaticData.NumPlayers;
		for (int i = 0; i < carsAmount; i++)
			InstantiatePlayerCar(i);
		// Runs after all cars exist and needs at least one car, because the MaxSpeed of the
		// FirstOrDefault result is read.
		HighestSpeedFromPlayers = RRApplication.Instance.Game.PlayerCars.OrderByDescending(x => x.MaxSpeed).
			FirstOrDefault().MaxSpeed;
	}


	public void InitializePlayerCars()
	{
		// PlayerData is rebuilt in PlayerCars order. The handlers index it by PlayerId, so this
		// only lines up while each car's list position equals its PlayerId.
		StaticData.CurrentRaceData.PlayerData = new List<PlayerGameplayData>();
		
		foreach (PlayerCar playerCar in PlayerCars)
		{
            var carModel = RRApplication.Instance.CarModelManager.GetPlayerModel(playerCar.PlayerId);
            CarMotorSoundsDataList motorSoundsList = RRApplication.Instance.Resources.MotorSoundsData;
            CarMotorSoundsDataList.MotorSoundData motorSounds =
                motorSoundsList.GetMotorSoundsForMotorType(carModel.MotorType);


            playerCar.SetBaseData(RRApplication.Instance.Resources.BasePlayerData);
            playerCar.SetMotorData(motorSounds.MotorSounds, carModel.MinMotorPitch, carModel.MaxMotorPitch,
                motorSounds.EngineMixerGroup);
            playerCar.SetCarModel(carModel);
            playerCar.InitializeEngine();
            playerCar.InitializeModel(carModel.ModelPrefab);
            // The fuel handler is hooked here, once the engine exists, rather than when the car is
            // created.
            playerCar.CarEngine.OnOutOfFuel += HandlePlayerOutOfFuel;

            Transform cameraGameObject = playerCar.PlayerView.CarTransform.Find("camera_prefab");
            CarBasedCamera.ApplyOffset(cameraGameObject, carModel);

            playerCar.Track.Environment.OverrideShadowMaterials(playerCar.PlayerView.MainViewObject);

            IInputUser playerUser = InputHandler.Instance.Players[playerCar.PlayerId].User;
            StaticData.CurrentRaceData.PlayerData.Add(new PlayerGameplayData(playerUser, playerCar));

            // Puts the car on the layer reserved for its player index.
            playerCar.PlayerView.MainViewObject.SetLayerRecursive(CameraLayers.LayersList[playerCar.PlayerId]);

            // One slot per track index. The other players' slots are filled in the loop, and this
            // player's own slot is filled after it.
            playerCar.TrackCollidables = new CarCollidable[StaticData.NumPlayers];

            // For every other player's track, a proxy of this car is spawned that mirrors it
            // there. With two players, player 0 gets one proxy on track 1, named "Player 1 in
            // Player 2's track".
            for (int i = 0; i < StaticData.NumPlayers; i++)
            {
                TrackManager track = RRApplication.Instance.Tracks[i];
                
                if(track == playerCar.Track)
                    continue;
                
                Transform carOtherCar = GameObject.Instantiate(RRApplication.Instance.Resources.AnotherPlayerCarPrefab);

                carOtherCar.name = $"AnotherPlayerCar: Player {1+playerCar.PlayerId} in Player {1+ i}'s track";
                // Parks the proxy far from the course until it is first updated.
                carOtherCar.transform.position = Vector3.one*1000f;
                var view = carOtherCar.gameObject.GetComponent<AnotherPlayerCarTrackView>()  ?? carOtherCar.gameObject.AddComponent<AnotherPlayerCarTrackView>();
                view.SetTrack(track);
                view.Controller = playerCar;
                view.InitializeModel(carModel.ModelPrefab);
                track.Environment.OverrideShadowMaterials(view.gameObject);
                view.gameObject.SetLayerRecursive(CameraLayers.LayersList[i]);

                playerCar.RemoteViews.Add(view);
                // The proxy is registered both on this car and on the car that owns that track.
                track.PlayerCar.OtherPlayersAnotherPlayer.Add(view);
                playerCar.TrackCollidables[i] = view.ModelCollidable;
            }
            
			// Replaces the view with one that wraps the local view and every proxy. The
			// ModelCollidable read below therefore comes from the combined view.
			playerCar.View = new PlayerCarTrackMultiView(playerCar.PlayerView,playerCar.RemoteViews);

			playerCar.SetBrakeLightOn(true); // Hack to make it revert the lights
			playerCar.TrackCollidables[playerCar.PlayerId] = playerCar.View.ModelCollidable;

			// Called last, once TrackCollidables has every slot filled.
			playerCar.InitializeSplineCollision();
		}
	}

	private void OnPlayerCollided()
	{
		m_collisions++;
	}

	/// <summary>
	/// Kickstart everything from the game,
	/// activates the cars, it's controllers and the motors.
	/// </summary>
	public void StartGame()
	{
		TelemetryManager.Instance.CurrentRaceId = StaticData.Race.ItemId;
		TelemetryManager.Instance.CurrentCarId = RRApplication.Instance.CarModelManager.GetPlayerCarId(0);

        // Builds the race order with the enemies first and the players after them.
        ConfigureCarPositions();
		m_startTimers = true;
		// The grid size passed to the positioner is the enemy count plus one.
		int totalCars = RRApplication.Instance.EnemyCars.EnemyCarCount + 1;


		for (int i = 0; i < PlayerCars.Count; i++)
		{
			PlayerCar playerCar = PlayerCars[i];
			CurveSampler playerCurveSampler = RRApplication.Instance.Tracks[i].ReferenceSampler;

			playerCurveSampler.IsActive = true;

			// Rotates the grid slots each race. With two players, race 0 gives players 0 and 1 the
			// slots 0 and 1, race 1 gives them 1 and 0, and race 2 gives them 0 and 1 again.
			int sortIndex = (i + _raceCountOverall) % PlayerCars.Count;

			// In Live Trials with a shared start, every player takes slot 0 and no lateral offset
			// is forced.
			if (StaticData.SelectedGameMode == EGameMode.LiveTrials && ((LiveTrialsGameModeData) StaticData.GameModeData).PlayersStartTogether)
			{
				sortIndex = 0;
			}
			else
			{
				float lateralOffset = RRApplication.Instance.GridPositioner.GetPlayerLateralOffset(sortIndex,
					PlayerCars.Count);
				playerCar.ForceLateralOffset(lateralOffset);
			}

			float playerSplinePercentage =
				RRApplication.Instance.GridPositioner.GetPlayerSplinePercentage(totalCars, sortIndex);
			playerCar.Evaluator.Initialize(playerSplinePercentage);

			OnPlayerEvaluatorInitialized.SafeCall(playerCar.Evaluator, i);

			// These are subscribed on every StartGame. OnGameEnd removes the coin, golden coin and
			// collision handlers.
			playerCar.OnCoinCollect += HandlePlayerCoinCollect;
			playerCar.OnGoldenCoinCollect += HandlePlayerGoldenCoinCollect;
			playerCar.OnCarCollision += OnPlayerCollided;
			playerCar.OnAllCoinsCollected += HandleCollectAllCoins;
		}

		m_collisions = 0;
		
		_raceCountOverall++;

		UserProfilePersistence.Instance.RegisterRaceStarted();
		StaticData.GameModeData.OnRaceStarted();

		// Positions come from SetAllCars at this point, so the best player is the first player car
		// and the worst is the last.
		List<PlayerCar> bestPlayers = PlayerCars.OrderBy(x => x.RacePosition).ToList();
		StaticData.CurrentRaceData.BestPlayer = bestPlayers[0];
		StaticData.CurrentRaceData.WorstPlayer = bestPlayers[bestPlayers.Count - 1];
		PlayerBaseCars = PlayerCars.ConvertAll(c => (BaseCar)c);
		SplineCollisionManager.Init();
		
		HapticFeedback.Init();
	}

	private bool GetPlayerRace(Race p_race, out PlayerRace p_playerRace)
	{
		if (p_race == null)
		{
			p_playerRace = null;
			return false;
		}

		p_playerRace = PlayerItemContainer.Instance.GetPlayerItem<PlayerRace>(p_race.ItemId);
		return p_playerRace != null;
	}

	private void HandlePlayerGoldenCoinCollect(PlayerCar playerCar)
	{
		// The count is clamped to the race total. Once it is at the total, each further pickup
		// fires the all-collected event again.
		playerCar.PlayerGameplayData.CollectedGoldenCoins++;
		if (playerCar.PlayerGameplayData.CollectedGoldenCoins > StaticData.Race.NumberOfCoins)
			playerCar.PlayerGameplayData.CollectedGoldenCoins = StaticData.Race.NumberOfCoins;

		if (playerCar.PlayerGameplayData.CollectedGoldenCoins == StaticData.Race.NumberOfCoins)
			playerCar.OnAllGoldenCoinsCollected.SafeCall(playerCar);
	}

	private void HandlePlayerCoinCollect(PlayerCar playerCar)
	{
		// With a race total of 10, the 11th pickup makes 11, is clamped back to 10, and fires
		// OnAllCoinsCollected again.
		playerCar.PlayerGameplayData.CollectedCoins++;
		playerCar.PlayerGameplayData.LastCoinCollectedTime = Time.timeSinceLevelLoad;
		playerCar.PlayerGameplayData.GameplayMetrics.TriggerEvent(EGameplayEvent.CoinCollected);
		
		if (playerCar.PlayerGameplayData.CollectedCoins > StaticData.Race.NumberOfCoins)
			playerCar.PlayerGameplayData.CollectedCoins = StaticData.Race.NumberOfCoins;

		if (playerCar.PlayerGameplayData.CollectedCoins > StaticData.Race.NumberOfCoins)
			playerCar.PlayerGameplayData.CollectedCoins = StaticData.Race.NumberOfCoins;

		if (playerCar.PlayerGameplayData.CollectedCoins == StaticData.Race.NumberOfCoins)
			playerCar.OnAllCoinsCollected.SafeCall(playerCar);

		// After the clamp the count never exceeds the total, so the sound plays on every pickup.
		if (playerCar.PlayerGameplayData.CollectedCoins <= StaticData.Race.NumberOfCoins)
			AudioManager.PlaySoundOnController("sfx_ui_getcoin", playerCar.UserId);
	}
	private void HandleCollectAllCoins(PlayerCar playerCar)
	{
		// Time since the level loaded. Each repeat of the all-coins event overwrites it.
		playerCar.PlayerGameplayData.AllCoinsCollectTime = Time.timeSinceLevelLoad;
	}

	private void OnGameEnd()
	{
		// Enemy total times are estimated before the cars' end-of-game callbacks run.
		EstimateEnemyCarsTotalTime();
		foreach(PlayerCar playerCar in PlayerCars)
		{
			playerCar.OnCoinCollect -= HandlePlayerCoinCollect;
			playerCar.OnCarCollision -= OnPlayerCollided;
			playerCar.OnGoldenCoinCollect -= HandlePlayerGoldenCoinCollect;
			playerCar.OnAfterGameEnd.SafeCall(playerCar);
		}

		PlayerItemValidator.Validate(false);
		AudioManager.Instance.SetResultsSnapshot();
		StaticData.GameModeData.OnRaceFinished();
		// The analytics coroutine is started through EventProxy rather than on this component.
		EventProxy.StartCoroutine(SaveAnalyticsData);
	}

	private IEnumerator SaveAnalyticsData()
	{
		// Need to wait for the Telemetry service to receive all race data
		yield return new WaitForSeconds(5f);
		AnalyticsManager.Instance.Provider.RaceEnded();
	}
    
	private void EstimateEnemyCarsTotalTime()
    {
		//Get enemy cars remaining positions
		var enemycars = RRApplication.Instance.EnemyCars.EnemyCars.OrderBy(e => e.RacePosition);
		// Visited from the leader downwards.
		foreach (EnemyCar car in enemycars)
        {
			//Estimate total time
			car.EstimateTotalTime();
		}
    }

	/// <summary>
	/// Public method for retrieving the results-shown event
	/// </summary>
	public void NotifyResultsShown()
	{
		HasResultShown = true;
		// Stops every player car's animations before the results listeners run.
		foreach (PlayerCar playerCar in PlayerCars)
			playerCar.View.AnimController.StopAll();

		onResultsShown.SafeCall();
	}

    private void Update()
    {
        // Once started, each player car updates every frame. Before that, and only after
        // StartGame, two timed phases run: a per-mode wait, then a fixed 3.1 s countdown that ends
        // in Activate.
        if (HasGameStarted)
        {
            for (int i = 0; i < PlayerCars.Count; i++)
            {
                PlayerCar playerCar = PlayerCars[i];
                playerCar.Update();
            }
        }
		else if(m_startTimers)
		{
			if(m_startCountdown)
			{
				m_timeElapsed += TimeManager.deltaTime;

				// Activate sets HasGameStarted, so on the next frame this branch is left for the
				// car updates above.
				if(m_timeElapsed > 3.1f)
					Activate();
			}
			else
			{
				m_timeElapsed += TimeManager.deltaTime;
				float countdownTime;
				switch (StaticData.SelectedGameMode)
				{
					case EGameMode.Tournament:
						countdownTime = RRApplication.Instance.Configuration.TimeBeforeRaceCountdownTournament;
						break;
					case EGameMode.Endurance:
						countdownTime = RRApplication.Instance.Configuration.TimeBeforeRaceCountdownEndurance;
						break;
					default:
						countdownTime = RRApplication.Instance.Configuration.TimeBeforeRaceCountdownCampaign;
						break;
				}
				// Mirror Mode adds 1.5 s. For example, a setting of 2 s becomes 3.5 s, and the
				// cars start about 6.6 s after StartGame.
				if (UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.MirrorMode))
				{
					countdownTime += 1.5f;
				}
				if (m_timeElapsed > countdownTime)
				{
					// The timer is reused for the countdown phase, so it restarts from zero here.
					m_timeElapsed = 0;
					m_startCountdown = true;

					OnCountdownStart.SafeCall();
					OnCountDownFinish?.Invoke();
				}
			}
		}
    }

    private void LateUpdate()
    {
        // Updates enemies and players alike, and only once the race order exists.
        if (AllCars != null)
        {
            foreach (BaseCar car in AllCars)
            {
                car.LateUpdate();
            }
        }
    }

    private IEnumerator ActivateAfterFrames(int p_frames)
	{
		// Each null yield waits one frame.
		for (int i = 0; i < p_frames; i++)
			yield return null;

		Activate();
	}

	private void Activate()
	{
		HasGameStarted = true;
		
		foreach(PlayerCar car in PlayerCars)
			car.IsActive = true;

		onGameStart.SafeCall();
		
		AnalyticsManager.Instance.Provider.RaceStarted();
	}   

	private void ConfigureCarPositions()
	{
		SetAllCars(RRApplication.Instance.EnemyCars.EnemyCars,PlayerCars);
	}

	private IEnumerator RestartAfterSeconds(float p_seconds)
	{
		yield return new WaitForSeconds(p_seconds);
		// Reloads the current scene by its build index.
		SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
	}

	public void SetAllCars(List<EnemyCar> p_enemyCars, List<PlayerCar> p_playerCars)
	{
		m_allCars = new List<BaseCar>();
		int i = 0;
		// Enemies take positions 0 to n-1 and players follow them. For example, with 7 enemies and
		// 2 players, the players are placed 7 and 8.
		for (i = 0; i < p_enemyCars.Count; i++)
		{
			m_allCars.Add(p_enemyCars[i]);
			p_enemyCars[i].RacePosition = i;
		}

		for (int j = 0; j < p_playerCars.Count; j++)
		{
			m_allCars.Add(p_playerCars[j]);
			p_playerCars[j].RacePosition = i + j;
		}
	}

	/// <summary>
	/// Keys must run from 0 to Count-1, otherwise the dictionary indexer throws. With p_resetList
	/// false, the first Count slots are overwritten and later entries are kept. RacePosition is not
	/// updated here.
	/// </summary>
	public void SetOrder(Dictionary<int, BaseCar> p_carOrder, bool p_resetList = true)
	{
		if (p_resetList)
			m_allCars = new List<BaseCar>();

		for(int i = 0; i < p_carOrder.Count; i++)
		{
			if (i < m_allCars.Count)
				m_allCars[i] = p_carOrder[i];
			else
				m_allCars.Add(p_carOrder[i]);
		}
	}
	
	public void SwitchCarPosition(BaseCar p_carThatPassed, BaseCar p_carThatWasPassed)
	{
		if (HasGameFinished)
			return;
		
		// Expects the passing car to sit directly behind the passed one, at index + 1, and swaps
		// the two slots.
		int index = p_carThatWasPassed.RacePosition;
		m_allCars[index] = p_carThatPassed;
		m_allCars[index + 1] = p_carThatWasPassed;

		p_carThatPassed.RacePosition = index;
		p_carThatWasPassed.RacePosition = index + 1;

		if (p_carThatWasPassed is PlayerCar playerThatWasPassed)
		{
			// The callbacks get 1-based places. If the passed car was at index 3, the passer now
			// reports 4th and the passed car 5th.
			onPlayerChangePosition.SafeCall(index + 2);
			playerThatWasPassed.OnPlayerChangePosition.SafeCall(index + 2);

			if(playerThatWasPassed.RacePosition > StaticData.CurrentRaceData.WorstPlayer.RacePosition)
				StaticData.CurrentRaceData.WorstPlayer = playerThatWasPassed;
		}

		if (p_carThatPassed is PlayerCar playerThatPassed)
		{
			onPlayerChangePosition.SafeCall(index + 1);
			OnOvertake.SafeCall();
			playerThatPassed.OnPlayerChangePosition.SafeCall(index + 1);
			playerThatPassed.OnOvertake();

			if (playerThatPassed.RacePosition < StaticData.CurrentRaceData.BestPlayer.RacePosition)
				StaticData.CurrentRaceData.BestPlayer = playerThatPassed;
		}
	}
	
	public BaseCar GetCarAtPosition(int p_index)
	{
		// Returns null when the order is not built yet or the index is past its end.
		if(m_allCars == null || m_allCars.Count <= p_index)
		{
			Debug.Log("[GameManager] Cannot find find car at position " + p_index);
			return null;
		}
		return m_allCars[p_index];
	}

	internal BaseCar GetNextCar(int RacePosition)
	{
		// Sorted by provider, gets the previous index (nextCarProvider) to retrieve the NEXT car.
		int targetIndex = RacePosition - 1;

		if (targetIndex < 0) {
			return null;
		}

		return m_allCars[targetIndex];
	}

	internal bool PauseGame()
	{
		// do not allow pause if the game has finished
		if (RRApplication.Instance.Game.HasGameFinished)
			return false;

		// A pending delayed unpause is stopped so that it cannot resume the game during this new
		// pause.
		if (TimeManager.isPaused && _unpauseRoutine != null)
		{
			StopCoroutine(_unpauseRoutine);
		}

		TimeManager.Pause(true);

		return true;
	}

	internal void UnpauseGame()
	{
		UnpauseGame(2f);
	}

	internal void UnpauseGame(float waitTime)
	{
		// Listeners are told immediately, even though the unpause itself may be delayed.
		OnBackFromPause.SafeCall();

		// Before the race starts there is no delay.
		if (!RRApplication.Instance.Game.HasGameStarted)
		{
			waitTime = 0;
		}

		_unpauseRoutine = StartCoroutine(UnpauseRoutine(waitTime));
	}

	private System.Collections.IEnumerator UnpauseRoutine(float delay)
	{
		// For delays of 0.001 s or less there is no yield, so Unpause runs inside the
		// StartCoroutine call. Longer delays are counted in real time, which Time.timeScale does
		// not affect.
		if (delay > 0.001f)
		{
			yield return new WaitForSecondsRealtime(delay);
		}
		TimeManager.Unpause();
	}

	public int GenerateCarId(BaseCar baseCar)
	{
		if (CarListGeneratedId == null)
		{
			CarListGeneratedId = new List<BaseCar>();
		}

		CarListGeneratedId.Add(baseCar);
		// Returns the value before the increment, so the first call gives 0 and the next gives 1.
		// While only this method adds to the list, an id equals its car's index in
		// CarListGeneratedId.
		int lastCarId = _lastGeneratedCarId++;

		return lastCarId;
	}
}
