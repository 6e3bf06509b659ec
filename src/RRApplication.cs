/*
 * Boots a race scene as a singleton. Awake creates the managers and instantiates one track, light
 * and camera set per player. It also subscribes InitializeAfterBake to the spline manager's bake
 * event. Once the curve is baked, InitializeAfterBake initializes cars, enemies and the replay
 * car, counts nitro, starts the game and fires the completion callbacks once. CreateManagers runs
 * before InstantiatePlayers, whose steps read Game, EnemyCars and ReplayManager. Retry and Quit
 * confirmations end the current game and then either reload the cached track or return to the
 * menu.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.Util;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.Replay;
using Branevia.HorizonChase.LiveTrials;
using Branevia.HorizonChase.Model.Game;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class RRApplication : MonoBehaviour
{
    #region Private Members
    TrackManager _editorTrack = null;

    [SerializeField]
    int _numPlayers = 0;

    [SerializeField]
    bool _loadUiScene = false;

    #endregion

    public GridPositioningCalulator GridPositioner { get; private set; }       // Handles the track grid system
    public GlobalConfiguration Configuration { get; private set; }
    public CarModelManager CarModelManager { get; private set; }
    public EnemyCarManager EnemyCars { get; private set; }
    public ReplayManager ReplayManager { get; private set; }
    public ResourceMapper Resources { get; private set; }

    /// <summary>
    /// Prefers the existing UpgradeManager singleton and only goes through ComponentFactory when
    /// none is set.
    /// </summary>
    public UpgradeManager Upgrades
    {
        get { return UpgradeManager.Instance ?? ComponentFactory<UpgradeManager>.Get(); }
    }

    public SplineManager Spline { get; private set; }
    public ObjectPool PropPool { get; private set; }
    public AudioManager Audio { get; private set; }
    public LevelManager Level { get; private set; }
    public GameManager Game { get; private set; }
    public RaceDataManager RaceDataManager { get; private set; }

    public TrackManager EditorTrack
    {
        get
        {
            if (Application.isPlaying)
                Debug.LogWarning("RRApplication.EditorTrack should not be used in runtime!");
            // Created on first access and cached; at runtime it still works but logs a warning.
            return _editorTrack ?? (_editorTrack = ComponentFactory<TrackManager>.Get());
        }
    }

    public bool Initialized { get; private set; }

    public bool IsTestMode { get; private set; }

    public Action onInitializationComplete;
    public Action OnBeforeInitialization;
    public Action OnPlayersInstantiated;

	public int RaceNitroCount;

	void Awake()
	{
        // A second RRApplication removes only its own component and stops, leaving the first one
        // as Instance.
        if (Instance != null)
        {
            Destroy(this);
            return;
        }

        // We start the game mode in Editor for testing purposes

        Instance = this;

        // With no game mode set (scene opened directly, or the menu's background race), a campaign
        // race is started with at least one player, the first driving StaticData.CarId, and test
        // mode is flagged, so the bake callback starts the workers itself.
        if (StaticData.GameModeData == null && Application.isPlaying)
        {
            StaticData.StartGameMode(EGameMode.Campaign);
            StaticData.GameModeData.IsInRace = true;

            if (_numPlayers < 1)
                _numPlayers = 1;

            StaticData.CurrentRaceData = new Branevia.HorizonChase.Model.Game.CurrentRaceData();
            StaticData.NumPlayers = _numPlayers;
            StaticData.GameModeData.PlayerCars[0] = StaticData.CarId;
            IsTestMode = true;
        }

        CreateManagers();

        // Configuring references

        if (Application.isPlaying)
        {
            InstantiatePlayers();
        }

        // Fixed physics step of 0.03 s, about 33 steps per second.
        Time.fixedDeltaTime = 0.03f;

        if (DateTime.UtcNow > new DateTime(2015, 10, 28, 0, 0, 0))
        {
            onInitializationComplete += ActivateEasterEgg;
        }

        if (_loadUiScene && Application.isPlaying)
        {
            // The UI scene is loaded additively, only when it isn't already present, so the race
            // scene stays loaded underneath.
            if (!SceneManager.GetSceneByName("UI").IsValid())
            {
                SceneManager.LoadScene("UI", LoadSceneMode.Additive);
            }
        }
	}

    private void ActivateEasterEgg()
    {
    }

    void OnDestroy()
    {
        // Clears the static reference only if it still points here, so destroying a rejected
        // duplicate doesn't drop the live instance.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void Update()
    {
        // Reclaims Instance on the next frame whenever it has been cleared.
        if (Instance == null)
            Instance = this;
    }

    void InstantiatePlayers()
    {
        CameraLayers.Initialize();
        if (Application.isPlaying)
        {
            TrackManager instance = ComponentFactory<TrackManager>.Get(transform);

            for (int i = 0; i < StaticData.NumPlayers; i++)
            {
                // Set before the clone is created, so components that initialize during
                // Instantiate can read the player id.
                TrackManager.NextPlayerId = i;
                // Player 0 reuses the first track, and the others clone it under the same parent,
                // keeping world position. Each track is then moved 500 units down per index, e.g.
                // player 2 sits 1000 units below player 0.
                TrackManager trackInstance = i == 0 ? instance : Instantiate(instance, instance.transform.parent.transform, true);
                trackInstance.transform.position += i * 500 * Vector3.down;
                trackInstance.PlayerId = i;
                Tracks.Add(trackInstance);

                GameObjectStateObserver[] observersInChildren =
                    trackInstance.GetComponentsInChildren<GameObjectStateObserver>(true);
                foreach (GameObjectStateObserver observer in observersInChildren)
                    observer.OffsetIndexForPlayer(i);

                GameObjectStateDispatcher[] dispatchersInChildren =
                    trackInstance.GetComponentsInChildren<GameObjectStateDispatcher>(true);
                foreach (GameObjectStateDispatcher dispatcher in dispatchersInChildren)
                    dispatcher.OffsetIndexForPlayer(i);

                int layer = CameraLayers.LayersList[i];
                // Each track gets its own camera layer. The sun light and camera masks below
                // include only that layer plus the default and transparent layers, so a player's
                // camera and light skip other players' tracks.
                Tracks[i].gameObject.SetLayerRecursive(layer);

                Light sunLight = trackInstance.GetComponentInChildren<EnvironmentManager>().GetComponentInChildren<Light>();
                sunLight.cullingMask = CameraLayers.MaskList[i] | CameraLayers.DefaultAndTransparentMask;

                Camera cameraComponent = trackInstance.GetComponentInChildren<CameraMovementController>().GetComponent<Camera>();
                cameraComponent.cullingMask = CameraLayers.MaskList[i] | CameraLayers.DefaultAndTransparentMask;
            }

            // Upgrades and mode overrides are applied before player cars are created; enemy and
            // replay spline cars are set up after them.
            Upgrades.Initialize();

            if (LiveTrialsSeason.Instance != null)
                LiveTrialsSeason.Instance.OverrideBeforePlayersInstantiated();

            if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
                ExtraCampaignGameModeData.GetInstance().Data.Configuration.OverrideBeforePlayersInstantiated();

            Game.InstantiatePlayerCars();

            EnemyCars.InitSplineCars();
            ReplayManager.InitSplineCar();

            OnPlayersInstantiated.SafeCall();
        }
        else
        {
            // Outside play mode a single car is placed on the editor track.
            StaticData.NumPlayers = 1;
            Game.InstantiatePlayerCar(EditorTrack);
        }
    }

    void CreateManagers()
    {
        // Creating all instances of managers in the right order according to their dependecies.
        Audio = AudioManager.Instance ?? ComponentFactory<AudioManager>.Get(transform);
        Game = ComponentFactory<GameManager>.Get(transform);
        PropPool = ComponentFactory<ObjectPool>.Get(transform);
        EnemyCars = ComponentFactory<EnemyCarManager>.Get(transform);
        ReplayManager = ComponentFactory<ReplayManager>.Get(transform);
        Spline = ComponentFactory<SplineManager>.Get(transform);
        Configuration = ComponentFactory<GlobalConfiguration>.Get(transform);
        RaceDataManager = ComponentFactory<RaceDataManager>.Get();
        CarModelManager = ComponentFactory<CarModelManager>.Get(transform);
        Level = ComponentFactory<LevelManager>.Get();
        Resources = ComponentFactory<ResourceMapper>.Get(transform);
        GridPositioner = new GridPositioningCalulator();

        // SplineManager's bake coroutine waits several frames before raising this event, so
        // subscribing after the Get call still catches the first bake.
        Spline.onCurveFinishedBaking += InitializeAfterBake;
    }

    internal void InitializeAfterBake(BakedCurve p_curve)
    {
        if (!Application.isPlaying)
            return;

        // Workers are started here only in test mode, the path where Awake set up a campaign race
        // itself.
        if (IsTestMode)
        {
            Branevia.HorizonChase.Manager.UpdateableManager.StartWorkers();
        }

        if (LiveTrialsSeason.Instance != null)
            LiveTrialsSeason.Instance.OverrideBeforeInitialization();

        OnBeforeInitialization.SafeCall();

        GridPositioner.Initialize();

        Game.InitializePlayerCars();

        EnemyCars.Initialize();

        ReplayManager.Initialize();

        CalculateNitroCount();

        Game.StartGame();

        if (LiveTrialsSeason.Instance != null)
            LiveTrialsSeason.Instance.OverrideAfterInitialization();

        // Callbacks fire once and the delegate is then dropped, so a later bake doesn't rerun
        // them; Initialized is set only after every step above.
        onInitializationComplete.SafeCall();
        onInitializationComplete = null;

        Initialized = true;
    }

    void CalculateNitroCount()
    {
        RaceNitroCount = 0;
        // Sums Amount over every SplineProp in the scene whose prefab is named nitro_coin,
        // ignoring case, and skips props without settings, prefab or name; e.g. amounts 5, 5 and
        // 10 give 20.
        SplineProp[] allProps = FindObjectsOfType<SplineProp>();
        foreach (SplineProp current in allProps)
        {
            if (current.Settings == null || current.Settings.PropPrefab == null
                || string.IsNullOrEmpty(current.Settings.PropPrefab.name))
            {
                continue;
            }
            if (current.Settings.PropPrefab.name.Equals("nitro_coin", StringComparison.OrdinalIgnoreCase))
            {
                RaceNitroCount += current.Settings.Amount;
            }
        }
    }

    internal void OnConfirmationClick(ConfirmationType p_type)
    {
        switch (p_type)
        {
            // Retry ends the game and clears Live Trials and Extra Campaign overrides, then
            // reloads the cached track.
            case ConfirmationType.Retry:
                Game.RetryOrQuitGame();

                if (LiveTrialsSeason.Instance != null)
                    LiveTrialsSeason.Instance.ResetAllOverrides();

                if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
                    ExtraCampaignGameModeData.GetInstance().SelectedCampaign.Data.Configuration.ResetAllOverrides();

                LoadingManager.Instance.LoadCachedTrack();
                break;
            // Quit notifies the game mode before ending the game and returning to the menu.
            case ConfirmationType.Quit:
                StaticData.GameModeData.OnQuitRace();
                Game.RetryOrQuitGame();
                UIStateManager.BackToMenu();
                break;
        }
    }

    /// <summary>
    /// Filled by InstantiatePlayers with the index equal to the player id; not serialized, so it
    /// starts empty on each load.
    /// </summary>
    [NonSerialized]
    public List<TrackManager> Tracks = new List<TrackManager>();
    public static RRApplication Instance;
}
