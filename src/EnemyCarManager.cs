/*
 * Spawns and drives the race's opponent cars. InitSplineCars creates one spline controller per
 * planned enemy, and Start prepares the shared collections and hooks game start. Initialize then
 * builds, for each controller, an EnemyCar with model, colour, car data and driver data, plus one
 * view per track wrapped in a multi-view; Activate later switches every car on. Each frame Update
 * advances the cars, hands one car's master view to its nearest player, and at a set interval
 * works out which car each racer follows. Tracks call GetCarsInSight, which keeps a per-track list
 * of visible enemies and tells views when a car appears or vanishes.
 */
using UnityEngine;
using System.Collections.Generic;
using Branevia.Attributes;
using Branevia.DataStructures;
using Branevia.HorizonChase.Data;
using System.Linq;
using Branevia.HorizonChase.Model.Game;
using Branevia.Util;
using com.branevia.retroracers.model.item.player.extras;
using System;
using com.branevia.platform;

public class EnemyCarManager : MonoBehaviour {
    [SerializeField]
    private float m_nextCarCalcInterval = 0.5f;
    [SerializeField]
    private List<EnemyCarSplineController> m_enemyCars;
    [SerializeField]
    private CarData m_enemyData;
    [SerializeField]
    private EnemyDriverData m_driverData;

    [SerializeField]
    private GameObject m_defaultEnemySplineCar;

    /// <summary>
    /// Keeps the scene's existing controllers instead of spawning new ones from the enemy infos.
    /// </summary>
    [SerializeField]
    private bool m_forcePreexistingEnemyCars = false;

    [Space (10)]
    [EnumFlags (EnumFlagAttributeOption.ShowAll, true)]
    public EnemyDebugInfo.DebugAttribute DebugAttributes =
        EnemyDebugInfo.DebugAttribute.CurrentSpeed |
        EnemyDebugInfo.DebugAttribute.MaxSpeed |
        EnemyDebugInfo.DebugAttribute.HoverFactor |
        EnemyDebugInfo.DebugAttribute.DriverState;

    private bool m_isUsingPreexistingCars = false;
    private bool m_active = false;

    /// <summary>
    /// Last recorded visibility of each controller, kept separately per track, so Appeared and
    /// Vanished only fire on a change.
    /// </summary>
    private AutoDictionary<TrackManager, AutoDictionary<EnemyCarSplineController, bool>> m_visibilityMap;
    /// <summary>
    /// Holds only controllers that received a car in Initialize; visibility checks skip the rest.
    /// </summary>
    private Dictionary<EnemyCarSplineController, IEnemyCarTrackView> m_controllerMap;

    private List<EnemyCar> m_cars;
    /// <summary>
    /// Enemies and players together, sorted by spline percent for the car-in-front search.
    /// </summary>
    private List<BaseCar> m_orderedCars;

    private bool m_calculateNextCar;
    float m_nextCarCalcTimer;

    /// <summary>
    /// Round-robin index into m_cars used by UpdateMasterViews.
    /// </summary>
    private int _nextMasterViewToUpdate;

    /// <summary>
    /// Per track, the controllers currently within view distance.
    /// </summary>
    private ListDictionary<TrackManager, EnemyCarSplineController> m_carsInSight;

    public CarData DefaultData {
        get { return m_enemyData; }
    }

    public int EnemyCarCount {
        get { return m_enemyCars.Count; }
    }

    /// <summary>
    /// Returns the internal list itself, so callers see later additions.
    /// </summary>
    public List<EnemyCar> EnemyCars {
        get { return m_cars; }
    }

    public bool IsUsingPreexistingCars {
        get { return m_isUsingPreexistingCars; }
    }

    private AutoDictionary<EnemyCarSplineController, bool> GetVisibilityMap (TrackManager track) {
        return m_visibilityMap.Get (track);
    }

    /// <summary>
    /// Initialize, Update and the sight queries all use these collections, so Initialize relies on
    /// Start having run first.
    /// </summary>
    private void Start () {
        m_carsInSight = new ListDictionary<TrackManager, EnemyCarSplineController> ();
        m_visibilityMap = new AutoDictionary<TrackManager, AutoDictionary<EnemyCarSplineController, bool>> ();
        m_controllerMap = new Dictionary<EnemyCarSplineController, IEnemyCarTrackView> ();
        m_cars = new List<EnemyCar> ();
        m_orderedCars = new List<BaseCar> ();
        RRApplication.Instance.Game.onGameStart += Activate;
        m_calculateNextCar = m_nextCarCalcInterval >= 0f;
        m_nextCarCalcTimer = m_nextCarCalcInterval;
    }

    /// <summary>
    /// Races without enemies still set m_active, so Update runs with no cars to advance.
    /// </summary>
    public void Initialize () {
        if (RRApplication.Instance.Configuration.NoEnemyCars || StaticData.IsLoadingCredits) {
            m_active = true;
            return;
        }
        var splineList = RRApplication.Instance.RaceDataManager.Data.EnemyInfos;
        if (splineList != null) {
            // Sorting in place decides which info each index i uses below, and so each enemy's
            // grid slot.
            SortEnemyList (splineList);
        }
        StaticData.CurrentRaceData.EnemyData = new List<BaseCarGameplayData> ();
        // Model names marked as one-of-a-kind; later random picks are redrawn while their ItemId
        // is in this list.
        List<string> nonOrigins = new List<string> ();

        // Builds no more enemies than there are controllers and than NumEnemies allows.
        for (int i = 0; i < m_enemyCars.Count && i < StaticData.NumEnemies; i++) {
            var controller = m_enemyCars [i];

            GameObject model;
            string modelId;
            int color = 0;

            // Model priority: the game mode's custom model, then the info's named model, then a
            // random model from CarModelManager.
            GameModeData.CustomEnemyModel customModel = StaticData.GameModeData.GetCustomEnemyCarModel (i);
            if (customModel != null) {
                model = customModel.ModelPrefab;
                modelId = customModel.Name;
            } else {

                if (splineList != null && i < splineList.Count && !string.IsNullOrEmpty (splineList [i].CustomModelName)) {
                    model = CarModelDataList.Instance.GetNamedModel (splineList [i].CustomModelName).ModelPrefab;
                    modelId = model.name;
                    if (splineList [i].OnlyAllowOneOfThisCar) {
                        nonOrigins.Add (splineList [i].CustomModelName);
                    }
                } else if (nonOrigins.Count > 0) {
                    do {
                        var newCarModel = RRApplication.Instance.CarModelManager.GetRandomModel ();
                        if (!nonOrigins.Contains (newCarModel.ItemId)) {
                            model = newCarModel.ModelPrefab;
                            modelId = model.name;
                            break;
                        }
                    } while (true);
                } else {
                    model = RRApplication.Instance.CarModelManager.GetRandomModel ().ModelPrefab;
                    modelId = model.name;
                }
            }

            CurvePosition p_evaluator = controller.GetComponent<CurvePosition> ();
            // Grid positions are 1-based, so enemy i starts at position i + 1.
            p_evaluator.Initialize (RRApplication.Instance.GridPositioner.GetSplinePercentageForPosition (i + 1, 0f));
            RRApplication.Instance.Game.OnEnemyEvaluatorInitialized.SafeCall (p_evaluator);

            // CreateCar and CreateDriver fall back to the base assets when no info exists for
            // index i.
            var enemy = CreateCar (p_evaluator, splineList, i);
            var multiView = new EnemyCarTrackMultiView (CreateCarForTracks ());

            enemy.SplineController = controller;
            enemy.DriverData = CreateDriver (splineList, i);
            enemy.View = multiView;
            enemy.InitializeEngine ();
            enemy.InitializeModel (model);
            multiView.MasterView.CreateDriver (enemy);
            enemy.View.CarTransform.name += (i + 1).ToString ();
            enemy.DebugId = i;

            if (splineList != null && i < splineList.Count) {
                if (customModel == null) {
                    color = splineList [i].CarColorIndex;
                    if (splineList [i].RandomizeColor || RandomizeColorForGoldenGlobe ()) {
                        int colors = CarColorDataList.Instance.GetColorCount (modelId);
                        // With int bounds Random.Range excludes the upper bound, so with 5 colours
                        // this picks 1 to 4 and never colour 0.
                        color = UnityEngine.Random.Range (1, colors);
                        string skinName = CarColorDataList.Instance.GetSkinName (multiView.CarModelId, color);
                        // Steps through the other non-zero colours while the chosen skin is an
                        // unlockable one, so enemies never show an unlockable skin; if every
                        // non-zero colour is unlockable, colour 0 is used.
                        int tries = 1;
                        while (tries < colors - 1 && UnlockableSkinsData.Instance.UnlockableSkins.Find (x => x.SkinId == skinName) != null) {
                            UnityEngine.Debug.Log(multiView.CarName + " " + skinName);
                            // Wraps within 1 to colors - 1: with 5 colours, 4 becomes 1 and 2
                            // becomes 3.
                            color = color % (colors - 1) + 1;
                            skinName = CarColorDataList.Instance.GetSkinName (multiView.CarModelId, color);
                            tries++;
                        }
                        if (UnlockableSkinsData.Instance.UnlockableSkins.Find (x => x.SkinId == skinName) != null) {
                            color = 0;
                        }
                    }
                }

                // A custom game-mode model gets colour 0 here; enemies beyond the info list get no
                // SetColor call at all.
                multiView.SetColor (color);
            }

            // One collidable slot per track view; each view fills the slot at its track's player
            // id.
            enemy.TrackCollidables = new CarCollidable[multiView.Views.Count];
            foreach (var trackView in multiView.Views) {
                trackView.SetDriver (multiView.MasterView.Driver);
                // Each track's copy goes on the camera layer listed for that track's player.
                GameObjectUtils.SetLayerRecursive (trackView.gameObject, CameraLayers.LayersList [trackView.Track.PlayerId]);
                trackView.Controller.TrackCollidables [trackView.Track.PlayerId] = trackView.ModelCollidable;
            }
            enemy.ForceLateralOffset (RRApplication.Instance.GridPositioner.GetLateralOffsetForPosition (i + 1));
            m_controllerMap.Add (controller, multiView);
            m_cars.Add (enemy);
            m_orderedCars.Add (enemy);

            StaticData.CurrentRaceData.EnemyData.Add (new BaseCarGameplayData (modelId, enemy, true));
            enemy.InitializeSplineCollision ();
        }

        // Players join after the enemies so the car-in-front search covers every racer; the sort
        // then orders them all by spline percent.
        m_orderedCars.AddRange (RRApplication.Instance.Game.PlayerCars.Cast<BaseCar> ());
        SortCarsBySplinePosition (m_orderedCars);
        m_active = true;
    }

    /// <summary>
    /// True only when the player has the title screen makeover unlockable, it is enabled and the
    /// mode is Campaign. In that case every enemy with an info gets a random colour.
    /// </summary>
    private bool RandomizeColorForGoldenGlobe () {
        var gg = PlayerItemContainer.Instance.GetPlayerItem<PlayerExtraUnlockable> (com.branevia.retroracers.model.item.game.extras.ExtraUnlockable.TitleScreenMakeover);
        if (gg == null)
            return false;
        return gg.IsEnabled && StaticData.GameModeData.Mode == EGameMode.Campaign;
    }

    /// <summary>
    /// Skips spawning in the same cases where Initialize builds no enemies.
    /// </summary>
    public void InitSplineCars () {
        if (RRApplication.Instance.Configuration.NoEnemyCars || StaticData.IsLoadingCredits) {
            return;
        }
        var splineList = RRApplication.Instance.RaceDataManager.Data.EnemyInfos;
        // Collects every controller in the scene first, so CreateSplineCars can either keep or
        // destroy them.
        m_enemyCars = new List<EnemyCarSplineController> (FindObjectsOfType<EnemyCarSplineController> ());
        CreateSplineCars (splineList);
    }

    private void CreateSplineCars (List<SplineEnemyInfo> p_infos) {
        if (m_forcePreexistingEnemyCars || p_infos == null || p_infos.Count == 0) {
            m_isUsingPreexistingCars = true;
            return;
        }

        for (int i = 0; i < m_enemyCars.Count; i++) {
            Destroy (m_enemyCars [i].gameObject);
        }

        m_enemyCars.Clear ();
        // One controller per info, minus one for each extra player: 8 infos give 8 cars with 1
        // player and 7 with 2.
        var start = p_infos.Count - StaticData.NumPlayers + 1;
        for (int i = 0; i < start; i++) {
            var obj = Instantiate (m_defaultEnemySplineCar);
            obj.name = m_defaultEnemySplineCar.name + " " + (i + 1);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            m_enemyCars.Add (obj.GetComponent<EnemyCarSplineController> ());
        }
    }

    /// <summary>
    /// Without a base asset the car uses EnemyCar's own defaults. With an info for index i it gets
    /// a tuned copy, otherwise the shared base asset.
    /// </summary>
    private EnemyCar CreateCar (CurvePosition p_evaluator, List<SplineEnemyInfo> p_infos, int i) {
        EnemyCar enemy = null;
        if (m_enemyData == null) {
            enemy = new EnemyCar (p_evaluator);
        } else {
            CarData enemyData = null;
            if (p_infos != null && p_infos.Count > 0 && i < p_infos.Count) {
                enemyData = BuildCarData (m_enemyData, p_infos [i]);
                enemy = new EnemyCar (p_evaluator, enemyData);
            } else {
                enemyData = m_enemyData;
                enemy = new EnemyCar (p_evaluator, m_enemyData);
            }
            enemy.SetBaseData (enemyData);
        }
        return enemy;
    }

    /// <summary>
    /// Always returns a new instance, so changing one enemy's driver data leaves the others and the
    /// asset alone.
    /// </summary>
    private EnemyDriverData CreateDriver (List<SplineEnemyInfo> p_infos, int i) {
        EnemyDriverData enemy = null;
        if (p_infos != null && p_infos.Count >= 0 && i < p_infos.Count) {
            enemy = BuildDriverData (m_driverData, p_infos [i]);
        } else {
            enemy = Instantiate (m_driverData);
        }
        return enemy;
    }

    private void Activate () {
        for (int i = 0; i < m_cars.Count; i++) {
            m_cars [i].IsActive = true;
        }
        // Removes itself from onGameStart, so it runs once per subscription.
        RRApplication.Instance.Game.onGameStart -= Activate;
    }

    private void Update () {
        if (m_active) {
            if (m_calculateNextCar) {
                m_nextCarCalcTimer -= TimeManager.deltaTime;
                if (m_nextCarCalcTimer <= 0f) {
                    m_nextCarCalcTimer = m_nextCarCalcInterval;
                    CalculateClosestCars ();
                }
            }
            for (int i = 0; i < m_cars.Count; i++) {
                m_cars [i].Update ();
            }

            UpdateMasterViews ();
        }
    }

    /// <summary>
    /// Re-evaluates one enemy per frame in round-robin order, so with 6 enemies each is checked
    /// every 6th frame. The master view goes to the player whose view is closest by squared
    /// distance. The car's view list is read by player index, matching the order of the player
    /// list.
    /// </summary>
    private void UpdateMasterViews () {
        if (m_cars.Count == 0) {
            return;
        }

        var updateCarsCount = 1;
        for (int i = 0; i < updateCarsCount; ++i) {
            var car = m_cars [_nextMasterViewToUpdate].EnemyView as EnemyCarTrackMultiView;
            if (car != null) {
                var players = RRApplication.Instance.Game.PlayerCars;
                int index = 0;

                float minSqr = float.PositiveInfinity;
                for (int player = 0; player < players.Count; player++) {
                    var play = players [player];
                    var sqr = (car.Views [player].LastFramePosition - play.View.LastFramePosition).sqrMagnitude;
                    if (sqr < minSqr) {
                        minSqr = sqr;
                        index = player;
                    }
                }

                car.SetMasterView (index);
            }

            // Modulo wraps the index back to 0 after the last car.
            _nextMasterViewToUpdate = (_nextMasterViewToUpdate + 1) % m_cars.Count;
        }
    }

    /// <summary>
    /// Returns the manager's own per-track list, which the refresh updates in place.
    /// </summary>
    public List<EnemyCarSplineController> GetCarsInSight (float p_percent, float p_viewDistance, TrackManager track) {
        RefreshCarsInSight (p_percent, p_viewDistance, track);
        return m_carsInSight.Get (track);
    }

    /// <summary>
    /// Appeared and Vanished fire only when a car's visibility differs from what the map last
    /// recorded for this track, so each transition is reported once.
    /// </summary>
    private void RefreshCarsInSight (float p_percent, float p_viewDistance, TrackManager track) {
        var map = GetVisibilityMap (track);
        for (int i = 0; i < m_enemyCars.Count; i++) {
            if (!m_controllerMap.ContainsKey (m_enemyCars [i])) {
                continue;
            }
            var isInSight = IsCarInSight (m_enemyCars [i], p_percent, p_viewDistance);
            if (map.Get (m_enemyCars [i]) != isInSight) {
                map [m_enemyCars [i]] = isInSight;
                if (m_carsInSight.Get (track).Contains (m_enemyCars [i])) {
                    if (!isInSight) {
                        m_carsInSight.Get (track).Remove (m_enemyCars [i]);
                        m_controllerMap [m_enemyCars [i]].Vanished (track);
                    }
                } else {
                    if (isInSight) {
                        m_carsInSight.Get (track).Add (m_enemyCars [i]);
                        m_controllerMap [m_enemyCars [i]].Appeared (track);
                    }
                }
            }
        }
        // Pushes position info for every car still in sight, not only for those that changed.
        UpdateTrackCarPositions (p_percent, p_viewDistance, track);
    }

    private void UpdateTrackCarPositions (float p_percent, float p_viewDistance, TrackManager track) {
        var list = m_carsInSight.Get (track);
        for (int i = 0; i < list.Count; i++) {
            var car = list [i];
            m_controllerMap [car].SetPositionInfo (track, p_percent, p_viewDistance, car.GetCarPercent ());
        }
    }

    /// <summary>
    /// Makes one view per track, parked at (1000, 1000, 1000) until it is positioned. The prefab's
    /// EnemyCarTrackView is reused, or added if absent.
    /// </summary>
    private List<EnemyCarTrackView> CreateCarForTracks () {
        var list = new List<EnemyCarTrackView> ();
        foreach (var track in RRApplication.Instance.Tracks) {
            var instance = Instantiate (RRApplication.Instance.Resources.EnemyCarPrefab);
            instance.name = "EnemyCar";
            instance.transform.position = Vector3.one * 1000f;
            var trackView = instance.gameObject.GetComponent<EnemyCarTrackView> () ?? instance.gameObject.AddComponent<EnemyCarTrackView> ();
            trackView.Track = track;
            list.Add (trackView);
        }
        return list;
    }
    
    public bool IsCarInSight (EnemyCarSplineController p_car, float p_percent, float p_viewDistance) {
        return IsPointInSight (p_car.GetCarPercent (), p_percent, p_viewDistance);
    }

    /// <summary>
    /// Uses a strict comparison, so a car exactly at p_viewDistance counts as out of sight.
    /// </summary>
    public static bool IsPointInSight (float pointPercent, float p_percent, float p_viewDistance) {
        return CurvePosition.LoopDistance (p_percent, pointPercent) < p_viewDistance;
    }

    /// <summary>
    /// A null target never counts; otherwise the lateral gap must be narrower than the target's
    /// view width.
    /// </summary>
    internal bool IsCarOnMyLane (EnemyCar m_car, BaseCar targetCar) {
        if(targetCar == null) { return false; }
        var latDistance = Mathf.Abs(m_car.LateralOffset - targetCar.LateralOffset);
        return latDistance < targetCar.View.Width;
    }

    /// <summary>
    /// Creates a copy of the base car data with the speed, acceleration and group values of the given enemy info.
    /// </summary>
    /// <param name="p_baseCarData"></param>
    /// <param name="p_info"></param>
    private static CarData BuildCarData (CarData p_baseCarData, SplineEnemyInfo p_info) {
        // Works on a copy so the shared base asset keeps its values.
        var instance = Instantiate (p_baseCarData);

        instance.MaxSpeedInKPH = RubberBandingManager.GetEnemyMaxSpeedKPH (p_info.Speed);
        // Acceleration time is scaled by the multiplier for the current player count.
        instance.ZeroToMaxSpeedInSeconds = p_info.Acceleration * GetAccelFactor ();
        instance.GroupName = p_info.GroupName;
        instance.GroupColor = p_info.GroupColor;
        instance.CarId = p_info.CarId;

        return instance;
    }

    private static EnemyDriverData BuildDriverData (EnemyDriverData p_baseDriverData, SplineEnemyInfo p_info) {
        var instance = Instantiate (p_baseDriverData);

        // Hovering and blocking are turned on whenever their factor is non-zero, negative values
        // included.
        instance.HoverOverTrack = !(p_info.HoverFactor == 0f);
        instance.TryToBlockPlayer = !(p_info.ObstructPassage == 0f);
        instance.AvoidCollisionWhenPassing = p_info.AvoidFrontalCollision;
        instance.FactorWhenHovering = p_info.HoverFactor;
        instance.FactorWhenBlocking = p_info.ObstructPassage;
        instance.NumberOfLaneBlocks = p_info.NumberOfLaneOccupations;
        instance.NumberOfNitros = p_info.NumberOfNitros;

        instance.ActivateTrackBalance = p_info.ActivateTrackBalance;
        instance.TrackBalanceBuffFactor = p_info.TrackBalanceBuffFactor;
        instance.TrackBalanceDistance = p_info.TrackBalanceDistance;

        instance.ActivateLapBalance = p_info.ActivateLapBalance;
        instance.BalancedLapCount = p_info.BalancedLapCount;
        instance.LapBalanceBuffFactor = p_info.LapBalanceBuffFactor;

        return instance;
    }

    /// <summary>
    /// One player, and any count outside 2 to 4, uses the single-player multiplier.
    /// </summary>
    private static float GetAccelFactor () {
        switch (StaticData.NumPlayers) {
            case 1:
            default:
                return RRApplication.Instance.Configuration.AccelerationMultiplier1P;
            case 2:
                return RRApplication.Instance.Configuration.AccelerationMultiplier2P;
            case 3:
                return RRApplication.Instance.Configuration.AccelerationMultiplier3P;
            case 4:
                return RRApplication.Instance.Configuration.AccelerationMultiplier4P;
        }
    }

    /// <summary>
    /// Sorts the racers in a race beforehand, in order to decide the order of car creation.
    /// </summary>
    /// <param name="p_list"></param>
    private void SortEnemyList (List<SplineEnemyInfo> p_list) {

        // Sorts in descending order: the info expected furthest along after 7 seconds comes first,
        // so it gets index 0 and grid position 1.
        int delay = 7;
        p_list.Sort ((p_info1, p_info2) => {
            float pos1 = CalculateEnemyPositionAfterSeconds (p_info1, delay);
            return (CalculateEnemyPositionAfterSeconds (p_info2, delay)).CompareTo (pos1);
        });
    }

    private void SortCarsBySplinePosition (List<BaseCar> p_list) {
        p_list.Sort ((p_car1, p_car2) => {

            return p_car1.Evaluator.CurrentPercent.CompareTo (p_car2.Evaluator.CurrentPercent);
        });
    }

    /// <summary>
    /// Sums x0 * i for i = 1 to p_seconds, which equals x0 * s(s+1)/2; with 7 seconds that is 28 *
    /// x0, so speed 200 and acceleration 4 give 50 * 28 = 1400. Because every info shares the
    /// factor, sorting by this is sorting by speed divided by acceleration. A zero acceleration
    /// makes the float division give infinity or NaN rather than throw.
    /// </summary>
    private float CalculateEnemyPositionAfterSeconds (SplineEnemyInfo p_info, int p_seconds) {
        if (p_seconds < 1) {
            throw new ArgumentOutOfRangeException ("p_seconds", "Cannot be zero or negative.");
        }
        // x = distance = speed * time = (spd/acc) * t
        float x0 = p_info.Speed / p_info.Acceleration;
        float posEnemy = 0;
        for (int i = 1; i <= p_seconds; i++) {
            posEnemy += x0 * i;
        }
        return posEnemy;
    }

    /// <summary>
    /// A car in sight follows the next car in the ordered list. A car out of sight looks up to
    /// three places ahead and takes the nearest car that is in sight, stopping at the first one
    /// that is not. Example: offsets 1 and 2 in sight at squared distances 9 and 4, with offset 3
    /// out of sight, give offset 2.
    /// </summary>
    private void CalculateClosestCars () {
        SortCarsBySplinePosition (m_orderedCars);

        for (int i = 0; i < m_orderedCars.Count; i++) {
            int closestIndex = 1;
            float smallestDistance = float.MaxValue;
            var curCar = m_orderedCars [i];

            if(curCar == null) { continue; }

            if (curCar.IsInSight) {
                curCar.CarInFront = ListUtils.GetNext (i, m_orderedCars);
            } else {
                for (int j = 1; j <= 3; j++) {
                    var otherCar = ListUtils.GetRelativePosition (i, j, m_orderedCars);
                    if (otherCar.IsInSight) {
                        var distance = (otherCar.View.LastFramePosition - curCar.View.LastFramePosition).sqrMagnitude;
                        if (distance < smallestDistance) {
                            smallestDistance = distance;
                            closestIndex = j;
                        }
                    } else { 
                        // No in-sight car has been found before this one, so the out-of-sight car
                        // at offset j becomes the target.
                        if(smallestDistance >= float.MaxValue) {
                            closestIndex = j;
                            break;
                        }
                        break; 
                    }
                }
                curCar.CarInFront = ListUtils.GetRelativePosition (i, closestIndex, m_orderedCars);
            }

        }
    }
}
