/*
 * Draws a track minimap: a line renderer traced through the race's minimap points, plus one icon
 * per player, enemy and ghost car, a shared first-place icon and fuel icons. Start picks up any
 * evaluators and baked curve that already exist and subscribes to events for later ones; baking
 * the curve fits the line, sets the scale and finally spawns the fuel icons. On a worker thread,
 * WorkerUpdate turns each evaluator's track percentage into a stored position and rotation and
 * flags the leading non-player car. On the main thread, MainUpdate copies those values onto the
 * icon transforms and follows the parent canvas alpha. Icons are drawn only once m_initialized is
 * set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.ViewModel;
using com.branevia.retroracers.model;
using com.branevia.retroracers.model.item.game.extras;
using com.branevia.retroracers.model.item.game.race;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class MinimapManager : MonoBehaviour, IUpdateable
{
    #region Classes

    /// <summary>
    /// One tracked car. WorkerUpdate writes IsFirstAtRace, LastPostion and LastRotation, and
    /// MainUpdate reads them to move MinimapCar, so transforms are only touched on the main thread.
    /// </summary>
    public class EvaluatorCarPair
    {
        public ICurveEvaluator Evaluator;
        public Transform MinimapCar;
        public bool IsPlayer;
        public int PlayerId;
        public Quaternion LastRotation;
        public Vector3 LastPostion;
        public bool IsFirstAtRace;
        public bool IsGhost;
    }

    #endregion

    #region Inspector

    public int PlayerId;

    public LineRenderer MinimapRenderer;

    /// <summary>
    /// These two multipliers are applied in CalculateScale only when more than one player is
    /// racing.
    /// </summary>
    public float MultiplayerScaleForMyCar = 1.15f;

    public float MultiplayerScaleForOtherCars = 0.8f;

    [Header("Fuel Icon")]
    public float FuelMinDistanceBetween = 0.05f;

    public float FuelScale = 1.2f;
    public float FuelAnimDuration = 0.25f;
    /// <summary>
    /// ShowFuel starts each icon at this multiple of its normal scale and tweens it down to 1x.
    /// </summary>
    public float FuelAnimStartingScale = 2.2f;
    public Ease FuelAnimCurve = Ease.InCubic;

    /// <summary>
    /// Tweens from the latest ShowFuel, kept so HideFuel can pause them.
    /// </summary>
    private readonly IList<Tweener> _fuelTweeners = new List<Tweener>();
    private readonly List<Transform> _fuelList = new List<Transform>();
    private static IList<float> _fuelDistances = null;

    #endregion

    #region Properties

    public PlayerHudViewModel PlayerHudViewModel { get; set; }

    public Transform FirstPlaceMinimapCar
    {
        get { return m_firstPlaceMinimapCar; }
    }

    #endregion

    #region Variables

    private bool m_initialized;

    private bool m_running;

    private bool _fuelIconsInitialized;

    private Transform m_firstPlaceMinimapCar;
    private List<EvaluatorCarPair> m_evaluators;
    private List<Vector3> m_points;

    private int m_scaleId;
    private int m_offsetId;
    private int m_alphaId;

    private Vector3 m_hidingPosition;

    private CanvasGroup _canvasGroup;
    private float _lastAlpha;
    private float _startAlpha;
    private Material _lineMaterial;
    private Transform _carsParent;

    public float _loadedTrackDistance;
    public float _loadedTrackStart;
    public float _loadedLossyScale;

    /// <summary>
    /// Icon scale from CalculateScale that keeps icons a fixed size on screen; CreateFuel
    /// multiplies it by FuelScale.
    /// </summary>
    private Vector3 _minimapCarScale;
    private Vector3 _fuelLocalScale;

    /// <summary>
    /// Shared by every instance, so successive managers are spread over job threads 0 to 3.
    /// </summary>
    private static int _threadIndex;
    /// <summary>
    /// Uniform scale from CalculateScale. RefreshConfigurations reuses it and flips its x sign for
    /// mirror mode.
    /// </summary>
    private float _scaleFactor;

    #endregion

    #region Unity

    /// <summary>
    /// Builds the lists and shader IDs, and the "cars" child that holds every icon so MainUpdate
    /// can hide them all at once. It then registers for main-thread updates and for worker updates
    /// on a job thread.
    /// </summary>
    private void Awake()
    {
        m_evaluators = new List<EvaluatorCarPair>();
        m_points = new List<Vector3>();

        m_scaleId = Shader.PropertyToID("_Scale");
        m_offsetId = Shader.PropertyToID("_Offset");
        m_alphaId = Shader.PropertyToID("_Alpha");

        // Hidden icons are moved to this far-away world position rather than deactivated.
        m_hidingPosition = new Vector3(2000, 200, 200);

        _canvasGroup = GetComponentInParent<CanvasGroup>();

        transform.localPosition = 100 * Vector3.forward;
        _carsParent = new GameObject("cars").transform;
        _carsParent.parent = transform;
        _carsParent.localPosition = Vector3.zero;
        _carsParent.localRotation = Quaternion.identity;
        _carsParent.localScale = Vector3.one;

        UpdateableManager.Register(this,
            EUpdateMode.MainUpdate, default(EUpdateOrder), 0);
        JobsManager.Register(this, (EUpdateOrder) ((byte) 50), _threadIndex++%4);
    }
    
    /// <summary>
    /// A coroutine only so it can stop early in UI testing mode. _lineMaterial and _startAlpha must
    /// be read before OnCurveFinishedBaking runs, because that method writes to the material.
    /// </summary>
    private IEnumerator Start()
    {
        if (StaticData.IsTestingUi)
        {
            yield break;
        }
 
        _lineMaterial = GetComponent<LineRenderer>().material;
        _startAlpha = _lineMaterial.GetFloat(m_alphaId);

        // Evaluators that exist before the subscriptions below are registered here. If one is also
        // raised by an event later, ContainsEvaluator keeps it from being added twice.
        foreach (var playerCar in RRApplication.Instance.Game.PlayerCars)
        {
            OnPlayerEvaluatorInitialized(playerCar.Evaluator, playerCar.PlayerId);
        }

        foreach (var enemyCar in RRApplication.Instance.EnemyCars.EnemyCars)
        {
            OnEnemyEvaluatorInitialized(enemyCar.Evaluator);
        }

        OnGhostEvaluatorInitialized(RRApplication.Instance.ReplayManager.GhostCurve);

        if (RRApplication.Instance.Spline.LastBakedCurve != null)
        {
            OnCurveFinishedBaking(RRApplication.Instance.Spline.LastBakedCurve);
        }

        RRApplication.Instance.Game.OnPlayerEvaluatorInitialized += OnPlayerEvaluatorInitialized;
        RRApplication.Instance.Game.OnEnemyEvaluatorInitialized += OnEnemyEvaluatorInitialized;
        RRApplication.Instance.Game.OnGhostEvaluatorInitialized += OnGhostEvaluatorInitialized;
        RRApplication.Instance.Spline.onCurveFinishedBaking += OnCurveFinishedBaking;

        // Fuel icons are created by OnCurveFinishedBaking, once m_points and _minimapCarScale,
        // which CreateFuel needs for position and scale, are filled.
    }

    /// <summary>
    /// Finds every spline prop whose prefab is named "fuel_coin" and makes one hidden icon per kept
    /// position. Positions are handled in the order the props are found and compared only with the
    /// last kept one. With a minimum of 0.05, positions 0.10, 0.12 and 0.20 give icons at 0.10 and
    /// 0.20, since 0.12 - 0.10 = 0.02 is skipped. The first prop is always kept because the start
    /// is negative infinity.
    /// </summary>
    public void InitFuelIcons()
    {
        var splineMaster = FindObjectOfType<SplineMaster>();
        var allProps = splineMaster.GetComponentsInChildren<SplineProp>();
        var allValidProps = allProps.Where(x => x.Settings != null && x.Settings.PropPrefab != null && x.Settings.PropPrefab.name == "fuel_coin");
        var props = allValidProps.Select(s => s.Settings.SplinePosition);
        var minList = props.ToList();

        float distance = float.NegativeInfinity;
        foreach (var x in minList)
        {
            if (x - distance < FuelMinDistanceBetween)
            {
                continue;
            }

            distance = x;
            CreateFuel(x);
        }

        PlayerHudViewModel.OnFuelLow += HandleOnFuelLow;
    }

    /// <summary>
    /// Needs m_points and _minimapCarScale to be filled, which is why only OnCurveFinishedBaking
    /// calls this, after CalculateScale. All icons get the same scale, so the shared
    /// _fuelLocalScale holds for each of them.
    /// </summary>
    private void CreateFuel(float position)
    {
        var fuelTransform = CreateMinimapCar(RRApplication.Instance.Resources.MinimapPrefabs.GasPrefab);
        fuelTransform.gameObject.SetActive(false);

        fuelTransform.localPosition = GetFuelPosition(position);
        fuelTransform.localScale = _minimapCarScale * FuelScale;
        fuelTransform.rotation = Quaternion.identity;

        _fuelLocalScale = fuelTransform.localScale;
        _fuelList.Add(fuelTransform);
    }

    private void HandleOnFuelLow(bool fuelLow)
    {
        if (fuelLow)
        {
            ShowFuel();
        }
        else
        {
            HideFuel();
        }
    }

    /// <summary>
    /// Shows every fuel icon and gives each a fresh scale-down tween. With the defaults, each icon
    /// pops in at 2.2x and shrinks to normal over 0.25 seconds.
    /// </summary>
    private void ShowFuel()
    {
        _fuelTweeners.Clear();
        foreach (var fuelTransform in _fuelList)
        {
            fuelTransform.gameObject.SetActive(true);
            fuelTransform.localScale = _fuelLocalScale * FuelAnimStartingScale;
            _fuelTweeners.Add(fuelTransform.DOScale(_fuelLocalScale, FuelAnimDuration).SetEase(FuelAnimCurve));
        }
    }

    /// <summary>
    /// Pauses any running tweens first, so a tween cannot keep scaling an icon after its scale is
    /// reset here.
    /// </summary>
    private void HideFuel()
    {
        for (var i = 0; i < _fuelTweeners.Count; i++)
        {
            _fuelTweeners[i].Pause();
        }

        foreach (var fuelTransform in _fuelList)
        {
            fuelTransform.gameObject.SetActive(false);
            fuelTransform.localScale = _fuelLocalScale;
        }
    }

    private void OnEnable()
    {
        Branevia.UI.Base.UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
    }

    private void OnDisable()
    {
        Branevia.UI.Base.UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
    }

    /// <summary>
    /// Leaving any state whose name starts with "OPTIONS" reapplies mirror mode, since that setting
    /// may have changed there.
    /// </summary>
    private void OnAfterViewStateChange(string from, string to, int layer, object context)
    {
        if (from.StartsWith("OPTIONS"))
        {
            RefreshConfigurations();
        }
    }

    /// <summary>
    /// Mirror mode is shown by negating the x scale, which flips the whole minimap horizontally.
    /// Before CalculateScale has run, _scaleFactor is zero.
    /// </summary>
    private void RefreshConfigurations()
    {
        if (UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.MirrorMode))
        {
            transform.localScale = new Vector3(-_scaleFactor, _scaleFactor, _scaleFactor);
        }
        else
        {
            transform.localScale = new Vector3(_scaleFactor, _scaleFactor, _scaleFactor);
        }
    }


    private void OnDestroy()
    {
        if (StaticData.IsTestingUi)
        {
            return;
        }

        JobsManager.Unregister(this);
        UpdateableManager.Unregister(this);
    }

    private void OnEnemyEvaluatorInitialized(ICurveEvaluator curveEvaluator)
    {
        if (curveEvaluator == null)
        {
            return;
        }

        RegisterEvaluator(curveEvaluator, RRApplication.Instance.Resources.MinimapPrefabs.EnemyPrefab, false, false);
    }

    /// <summary>
    /// The icon prefab is chosen from the player's colour; Pink uses PlayerPurplePrefab. A colour
    /// outside these four cases registers no icon.
    /// </summary>
    private void OnPlayerEvaluatorInitialized(ICurveEvaluator curveEvaluator, int playerId)
    {
        if (curveEvaluator == null)
        {
            return;
        }

        var player = InputHandler.Instance.Players[playerId];

        switch (player.User.Color)
        {
            case EPlayerColor.Blue:
                RegisterEvaluator(curveEvaluator, RRApplication.Instance.Resources.MinimapPrefabs.PlayerBluePrefab, true, false, playerId);
                break;
            case EPlayerColor.Red:
                RegisterEvaluator(curveEvaluator, RRApplication.Instance.Resources.MinimapPrefabs.PlayerRedPrefab, true, false, playerId);
                break;
            case EPlayerColor.Green:
                RegisterEvaluator(curveEvaluator, RRApplication.Instance.Resources.MinimapPrefabs.PlayerGreenPrefab, true, false, playerId);
                break;
            case EPlayerColor.Pink:
                RegisterEvaluator(curveEvaluator, RRApplication.Instance.Resources.MinimapPrefabs.PlayerPurplePrefab, true, false, playerId);
                break;
        }
    }

    private void OnGhostEvaluatorInitialized(ICurveEvaluator curveEvaluator)
    {
        if (curveEvaluator == null)
        {
            return;
        }

        //If the user has no network connection don't show the ghost on the minimap
        var playerInput = InputHandler.Instance.Players[PlayerId];
        // The ghost is left off only when the replay is online and this minimap's own player
        // cannot use network features.
        if (StaticData.ReplayMetadata.IsOnline && !playerInput.User.CanUseNetworkFeatures)
        {
            return;
        }

        RegisterEvaluator(curveEvaluator, RRApplication.Instance.Resources.MinimapPrefabs.GhostPrefab, false, true);
    }

    /// <summary>
    /// Fits the line renderer to the race's minimap points inside a 300 by 190 area. Track length
    /// is divided by the spline's x scale so that it is measured in unscaled spline units. The
    /// _Scale value is read from this transform before CalculateScale rescales it. Setting
    /// m_initialized lets both update passes start. CalculateScale must run before InitFuelIcons,
    /// which needs _minimapCarScale, and the flag makes sure fuel icons are built only on the first
    /// bake.
    /// </summary>
    private void OnCurveFinishedBaking(BakedCurve p_curve)
    {
        // A new first-place icon is created each time the curve finishes baking. It starts hidden
        // and is only placed when a car is flagged as leading.
        m_firstPlaceMinimapCar =
            CreateMinimapCar(RRApplication.Instance.Resources.MinimapPrefabs.FirstPlacePrefab);

        m_points = StaticData.Race.MinimapPoints;

        float trackDistance = RRApplication.Instance.Spline.LastBakedCurve.CalculateLinearLength();
        var splineMaster = FindObjectOfType<SplineMaster>();
        var localScale = splineMaster.transform.localScale;
        trackDistance /= localScale.x;

        SetupTrackRenderer(
            MinimapRenderer,
            m_points,
            (float)StaticData.Race.MinimapRotation,
            trackDistance,
            new Vector2(300, 190), RRApplication.Instance.RaceDataManager.Data.FinishLinePercentage,
            true, StaticData.Race.MiniMapHeightMultiplier);

        _lineMaterial.SetFloat(m_offsetId, PercentageUtils.NormalizeRatio(RRApplication.Instance.RaceDataManager.RaceStartingPosition) * trackDistance);

        _lineMaterial.SetFloat(m_scaleId, transform.localScale.x);

        HideMinimapCar(m_firstPlaceMinimapCar);

        m_initialized = true;

        CalculateScale();

        if (!_fuelIconsInitialized)
        {
            _fuelIconsInitialized = true;
            InitFuelIcons();
        }
    }

    /// <summary>
    /// An evaluator already in the list is ignored. Enemies and ghosts get the default playerId of
    /// 0, and the p_isPlayer check keeps them from being treated as this minimap's own car. That
    /// car gets sorting order 8 so it draws above the others.
    /// </summary>
    private void RegisterEvaluator(ICurveEvaluator p_evaluator, GameObject p_minimapModel, bool p_isPlayer, bool p_isGhost, int playerId = 0)
    {
        if (!ContainsEvaluator(p_evaluator))
        {
            EvaluatorCarPair evaluatorCarPair = new EvaluatorCarPair();
            evaluatorCarPair.Evaluator = p_evaluator;
            evaluatorCarPair.MinimapCar = CreateMinimapCar(p_minimapModel);

            if (playerId == PlayerId && p_isPlayer)
            {
                var renderer = evaluatorCarPair.MinimapCar.GetComponent<Renderer>();
                if (renderer != null)
                {
                    renderer.sortingOrder = 8;
                }
            }

            evaluatorCarPair.IsPlayer = p_isPlayer;
            evaluatorCarPair.IsGhost = p_isGhost;
            evaluatorCarPair.PlayerId = playerId;
            m_evaluators.Add(evaluatorCarPair);
        }
    }

    private bool ContainsEvaluator(ICurveEvaluator p_evaluator)
    {
        for (int i = 0; i < m_evaluators.Count; i++)
        {
            if (m_evaluators[i].Evaluator == p_evaluator)
                return true;
        }

        return false;
    }

    #endregion

    #region IUpdateable

    /// <summary>
    /// Runs on the main thread. It stores whether the object is active for WorkerUpdate, then
    /// applies the positions WorkerUpdate computed. The line's alpha is the canvas alpha times the
    /// material's starting alpha. For example, a canvas alpha of 0.5 with a start of 0.8 gives 0.4.
    /// Icons are switched off at a canvas alpha of 0.1 or below. The material and active state are
    /// only touched when alpha changes by more than 0.0001.
    /// </summary>
    public void MainUpdate()
    {
        m_running = gameObject.activeInHierarchy;
        if (!m_running)
        {
            return;
        }

        if (!m_initialized)
        {
            return;
        }


        UpdateAllMinimapPositions();

        var alpha = _canvasGroup.alpha;
        if (Math.Abs(alpha - _lastAlpha) > 0.0001f)
        {
            _lastAlpha = alpha;
            _lineMaterial.SetFloat(m_alphaId, alpha * _startAlpha);

            _carsParent.gameObject.SetActive(alpha > 0.1f);
        }
    }

    public void MainFixedUpdate()
    {
    }

    public void MainLateUpdate()
    {
    }

    /// <summary>
    /// Runs on a job thread and writes only plain fields on each pair. It finds the non-ghost with
    /// the greatest distance travelled. That car is flagged as first only if it is not a player, so
    /// a human leader keeps their own icon. Every flag is cleared first, so only one car is flagged
    /// per pass.
    /// </summary>
    public void WorkerUpdate(float deltaTime)
    {
        if (!m_running)
        {
            return;
        }

        if (!m_initialized)
        {
            return;
        }

        float highestDist = float.MinValue;
        int highestIndex = -1;
        for (int j = 0; j < m_evaluators.Count; j++)
        {
            EvaluatorCarPair evaluatorPair = m_evaluators[j];

            float distance = evaluatorPair.Evaluator.GetCurrentPercent();
            float distanceTraveled = evaluatorPair.Evaluator.GetCurrentDistanceTravelled();
            evaluatorPair.IsFirstAtRace = false;

            //ignore ghosts for first place
            if (distanceTraveled > highestDist && !evaluatorPair.IsGhost)
            {
                highestIndex = j;
                highestDist = distanceTraveled;
            }

            InterpolatePositionAndRotate(evaluatorPair, distance);
        }

        if (highestIndex >= 0 && !m_evaluators[highestIndex].IsPlayer)
        {
            m_evaluators[highestIndex].IsFirstAtRace = true;
        }
    }

    #endregion


    /// <summary>
    /// The first-place icon is hidden first so it disappears when no car is flagged. A flagged
    /// car's own icon is hidden and the shared first-place icon is moved to its spot. Ghosts stay
    /// upright because their world rotation is reset instead of taking LastRotation.
    /// </summary>
    private void UpdateAllMinimapPositions()
    {
        HideMinimapCar(m_firstPlaceMinimapCar);
        for (int i = 0; i < m_evaluators.Count; i++)
        {
            EvaluatorCarPair evaluatorPair = m_evaluators[i];
            Transform currentCar = evaluatorPair.MinimapCar;
            if (evaluatorPair.IsFirstAtRace && !evaluatorPair.IsGhost)
            {
                currentCar = m_firstPlaceMinimapCar;
                HideMinimapCar(evaluatorPair.MinimapCar);
            }

            if (currentCar == null)
            {
                continue;
            }

            currentCar.localPosition = evaluatorPair.LastPostion;
            if (!evaluatorPair.IsGhost)
            {
                currentCar.localRotation = evaluatorPair.LastRotation;
            }
            else
            {
                currentCar.rotation = Quaternion.identity;
            }
        }
    }

    public void HideMinimapCar(Transform p_minimapCar)
    {
        if (p_minimapCar)
        {
            p_minimapCar.position = m_hidingPosition;
        }
    }

    /// <summary>
    /// The new icon is placed on the "UI" layer.
    /// </summary>
    public Transform CreateMinimapCar(GameObject p_prefab)
    {
        var minimapCar = Instantiate(p_prefab, _carsParent);

        minimapCar.layer = LayerMask.NameToLayer("UI");
        return minimapCar.transform;
    }

    /// <summary>
    /// Uses the same segment lookup as InterpolatePositionAndRotate but returns only the position.
    /// It needs at least two points.
    /// </summary>
    public Vector3 GetFuelPosition(float p_ratio)
    {
        int numPoints = m_points.Count;
        float spaceBetweenPoints = 1.0f / (numPoints - 1);
        float invSpaceBetweenPoints = 1.0f / spaceBetweenPoints;

        float inPercentage = PercentageUtils.NormalizeRatio(p_ratio) * (numPoints - 1);
        int indexOfPointBefore = Mathf.FloorToInt(inPercentage);
        int indexOfPointAfter = Mathf.CeilToInt(inPercentage);

        if (indexOfPointAfter >= numPoints)
        {
            indexOfPointAfter = 0;
        }

        Vector3 pointBefore = m_points[indexOfPointBefore];
        Vector3 pointAfter = m_points[indexOfPointAfter];
        return Vector3.Lerp(pointBefore, pointAfter, (p_ratio - indexOfPointBefore * spaceBetweenPoints) * invSpaceBetweenPoints);
    }

    /// <summary>
    /// Treats the points as evenly spaced along the track, then interpolates inside the segment the
    /// ratio falls in. With 11 points, the spacing is 0.1. A ratio of 0.25 gives 2.5, which lies
    /// between points 2 and 3 with t = (0.25 - 0.2) * 10 = 0.5, the midpoint. A ceiling index past
    /// the end wraps to point 0, which closes the loop. It needs at least two points.
    /// </summary>
    public void InterpolatePositionAndRotate(EvaluatorCarPair playerEval, float p_ratio)
    {
        int numPoints = m_points.Count;

        float spaceBetweenPoints = 1.0f / (numPoints - 1);
        float invSpaceBetweenPoints = 1.0f / spaceBetweenPoints;

        float inPercentage = PercentageUtils.NormalizeRatio(p_ratio) * (numPoints - 1);
        int indexOfPointBefore = Mathf.FloorToInt(inPercentage);
        int indexOfPointAfter = Mathf.CeilToInt(inPercentage);

        if (indexOfPointAfter >= numPoints)
        {
            indexOfPointAfter = 0;
        }

        Vector3 pointBefore = m_points[indexOfPointBefore];
        Vector3 pointAfter = m_points[indexOfPointAfter];
        Vector3 point = Vector3.Lerp(pointBefore, pointAfter, (p_ratio - indexOfPointBefore * spaceBetweenPoints) * invSpaceBetweenPoints);

        if (!playerEval.IsGhost)
        {
            // The heading is the angle from +x. Cross(direction, right).z equals -direction.y, so
            // a downward heading turns the angle into 360 - angle. A direction of (0,-1) gives 270
            // and (0,1) gives 90.
            Vector3 direction = (point - pointBefore);
            Vector3 cross = Vector3.Cross(direction, Vector3.right);
            float angle = Vector3.Angle(direction, Vector3.right);
            if (cross.z > 0)
            {
                angle = 360 - angle;
            }

            playerEval.LastRotation = Quaternion.Euler(new Vector3(0, 0, angle));
        }

        playerEval.LastPostion = point;
    }

    /// <summary>
    /// Sizes the minimap from the extent of the points. Width is the distance between the points
    /// with the least and greatest x; height is the distance between the points with the greatest
    /// and least y. For a width of 200 and a height of 100, log10(20000^1.01) is about 4.34.
    /// Because the longest side is over 150, viewScale is 120 and the factor is 120 * 4.34 / 200,
    /// about 2.61. The line width and icon scale are divided by this factor, so both keep the same
    /// size on screen.
    /// </summary>
    private void CalculateScale()
    {
        var firstPoint = Vector3.one * float.PositiveInfinity;
        var lastPoint = Vector3.one * float.NegativeInfinity;

        var lowestYPoint = Vector3.one * float.NegativeInfinity;
        var lowestXPoint = Vector3.one * float.PositiveInfinity;

        for (var i = 0; i < m_points.Count; i++)
        {
            var point = m_points[i];
            if (point.x < firstPoint.x)
            {
                firstPoint = point;
            }

            if (point.x > lastPoint.x)
            {
                lastPoint = point;
            }

            if (point.y > lowestYPoint.y)
            {
                lowestYPoint = point;
            }

            if (point.y < lowestXPoint.y)
            {
                lowestXPoint = point;
            }
        }

        var widthDir = Vector3.Distance(firstPoint, lastPoint);
        var heightDir = Vector3.Distance(lowestYPoint, lowestXPoint);

        var area = widthDir * heightDir;
        var longestDir = Mathf.Max(widthDir, heightDir);
        var log10DirArea = Mathf.Log10(Mathf.Pow(area, 1.01f));

        var viewScale = longestDir > 150 ? 120 : 90;
        _scaleFactor = viewScale * log10DirArea / longestDir;

        var levelScale = RRApplication.Instance.Level.MinimapScale;
        // A level MinimapScale that is effectively zero is ignored, not applied.
        if (Math.Abs(levelScale) > 0.0001f)
        {
            _scaleFactor *= levelScale;
        }

        transform.localScale = new Vector3(_scaleFactor, _scaleFactor, _scaleFactor);
        MinimapRenderer.widthMultiplier = viewScale / _scaleFactor;

        transform.localEulerAngles = new Vector3(0, 0, RRApplication.Instance.Level.MinimapRotation);

        Vector3 dotScale = Vector3.one * (4f / _scaleFactor);
        int numPlayers = StaticData.NumPlayers;
        // Only pairs registered by now are rescaled. In multiplayer, this minimap's own car is
        // enlarged and moved to the last sibling position, while the other players' cars shrink.
        for (int i = 0; i < m_evaluators.Count; i++)
        {
            float scale = 1.0f;
            if (m_evaluators[i].IsPlayer && numPlayers > 1)
            {
                if (PlayerId == m_evaluators[i].PlayerId)
                {
                    scale = MultiplayerScaleForMyCar;
                    m_evaluators[i].MinimapCar.SetAsLastSibling();
                }
                else
                {
                    scale = MultiplayerScaleForOtherCars;
                }
            }

            m_evaluators[i].MinimapCar.localScale = scale * dotScale;
        }

        _minimapCarScale = dotScale;
        FirstPlaceMinimapCar.localScale = dotScale;

        // Run last because mirror mode rewrites the scale set above.
        RefreshConfigurations();
    }

    /// <summary>
    /// This method updates a given line renderer to fill a specified area on the screen
    /// </summary>
    /// <param name="minimapPoints">List of points</param>
    /// <param name="viewScale">Scale value of the view</param>
    public static void SetupTrackRenderer(LineRenderer sourceLineRenderer, List<Vector3> minimapPoints,
        float minimapRotation, float raceLength, Vector2 viewScale, float finishLinePercentage, bool useZAxis, float axisMultiplier, bool useScale=true)
    {
        //Create temporary rotation
        Quaternion rot = Quaternion.Euler(0, 0, minimapRotation);

        //Get the bounds of the points with the given rotation
        Vector3 botLeft, topRight;
        // Bounds are taken after rotation, so the fit matches the rotated shape.
        GetMinimapLimits(minimapPoints, rot, out botLeft, out topRight);

        Vector3 vectorScale = topRight - botLeft;
        Vector3 scale = new Vector3(viewScale.x / vectorScale.x, viewScale.y / vectorScale.y, 0);

        // The smaller ratio keeps the aspect ratio. For example, bounds of 600 by 190 in a 300 by
        // 190 view give ratios of 0.5 and 1, so 0.5 is used.
        var scaleFactor = Mathf.Min(scale.x, scale.y);

        LineRenderer actualLineRenderer = sourceLineRenderer;
        actualLineRenderer.sortingOrder = 17;
        actualLineRenderer.material.SetFloat("_Offset", finishLinePercentage * raceLength / 10);
        actualLineRenderer.positionCount = minimapPoints.Count;
        actualLineRenderer.SetPositions(minimapPoints.ToArray());

        Transform lineRendererTransform = sourceLineRenderer.transform;

        lineRendererTransform.localRotation = rot;
        if (useScale)
        {
            lineRendererTransform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
        }

        // Rewrites each position set above: z is either flattened to 0 or multiplied by
        // axisMultiplier.
        for (int i = 0; i < minimapPoints.Count; i++)
        {
            var point = minimapPoints[i];
            if (!useZAxis)
            {
                point.z = 0;
            }
            else
            {
                point.z = point.z * axisMultiplier;
            }

            actualLineRenderer.SetPosition(i, point);
        }
    }

    /// <summary>
    /// Sets every point's z to the largest z in the list. The LINQ Max call throws on an empty
    /// list.
    /// </summary>
    public static List<Vector3> GetLowestZPoints(List<Vector3> list)
    {
        float lowestZ = list.Max(t => t.z);
        return list.ConvertAll(t => new Vector3(t.x, t.y, lowestZ));
    }

    public static void UpdateMiniMapScale(Race race, RectTransform MiniMapParent, LineRenderer MiniMapShadow)
    {
        MiniMapParent.transform.localScale = new Vector3(race.MiniMapScaleMultiplier, race.MiniMapScaleMultiplier, race.MiniMapScaleMultiplier);
        MiniMapShadow.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Rotates each point and tracks only x and y, so both outputs keep their starting z. An empty
    /// list returns the starting extremes unchanged.
    /// </summary>
    private static void GetMinimapLimits(List<Vector3> points, Quaternion rot, out Vector3 outBotLeft, out Vector3 outTopRight)
    {
        Vector3 topRight = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        Vector3 botLeft = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 value = rot * points[i];

            for (int j = 0; j < 2; j++)
            {
                if (value[j] > topRight[j])
                {
                    topRight[j] = value[j];
                }

                if (value[j] < botLeft[j])
                {
                    botLeft[j] = value[j];
                }
            }
        }

        outBotLeft = botLeft;
        outTopRight = topRight;
    }
}
