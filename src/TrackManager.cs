/*
 * Drives a track segment's visible window of the race spline. Each time the window's [start, end]
 * percentages move, it spawns the props and applies the texture changes whose spline positions
 * fall inside the window, using cursors into the race data's prop and texture lists that advance
 * and wrap to 0. SetTrack hands points to the track view and either processes the window at once
 * or leaves it to LateUpdate. The first processed window seeds the cursors by searching, and later
 * windows only advance them. It also turns lane counts into widths and curb bounds, and reports
 * which texture, and so how many lanes, applies at a spline percentage inside the window.
 */
using System.Collections.Generic;
using Branevia.HorizonChase.Data;

using UnityEngine;

[ExecuteInEditMode]
public class TrackManager : MonoBehaviour
{
    #region Constants
    public const float UNIT_TO_OFFSET = 0.108f;
    public const float TRACK_OFFSET_RATIO_TO_REAL_WORLD = 0.998f;
    public const float OFFSET_PER_LANE = 1.527f;
    public const float TRACK_TO_METERS_RATIO = 9.240741f;
    public const float CURB_OFFSET = 0.44f;
    public const float MINIMUM_PROP_OFFSET = 1.6f;
    public const float TRACK_LENGTH_IN_METERS = 250f;           //IF THIS CHANGES, UPDATE THE SAMPLER EDITOR COMPONENTS THAT DEAL WITH SPLINE LENGTH
    public const float INVERSE_TRACK_LENGTH_IN_METERS = 0.004f; //~1/250
    public const float TRACK_LENGTH_IN_CURVE_UNITS = 25f;
    public const float METERS_TO_CURVE_UNITS = 0.1f; //TRACK_LENGTH_IN_CURVE_UNITS/TRACK_LENGTH_IN_METERS
    public const float CURVE_UNITS_TO_METERS = 10f;  //TRACK_LENGTH_IN_METERS/TRACK_LENGTH_IN_CURVE_UNITS
    public const float DRIFT_MIN_SPEED = 300f;
    #endregion Constants

    [SerializeField] private FrictionDebuffData m_baseTerrainFrictionData = null;

    public EnvironmentManager Environment { get; private set; }
    public CameraModeController CameraMode { get; private set; }

    public CurveSampler ReferenceSampler { get; set; }
    public float ThisFrameOffset { get; private set; }
    public bool LerpTrackControlPoints
    {
        get { return m_trackView.LerpTrackControlPoints; }
    }
    public float NodeLerpSpeed
    {
        get { return m_trackView.NodeLerpSpeed; }
    }
    public float ZToStartColliding
    {
        get { return m_propView.ZToStartColliding; }
    }

    public FrictionDebuffData BaseTerrainFrictionData { get { return m_baseTerrainFrictionData; } }

    /// <summary>
    /// -1 marks the value as not yet computed; see PlayerViewDistance.
    /// </summary>
    private float m_playerViewDistance = -1f;
    public float PlayerViewDistance
    {
        get
        {
            // Computed on first read and then kept: 25 curve units divided by the baked curve's
            // linear length, so a curve of length 250 gives 0.1.
            if (m_playerViewDistance == -1f)
            {
                m_playerViewDistance = TRACK_LENGTH_IN_CURVE_UNITS / RRApplication.Instance.Spline.LastBakedCurve.CalculateLinearLength();
            }
            return m_playerViewDistance;
        }
    }


    private TrackView m_trackView;
    private PropView m_propView;
    private TrackNodeOffsetCalculator m_offsetCalculator;

    /// <summary>
    /// Negative means no id has been assigned.
    /// </summary>
    private int _playerId = -1;

    public int PlayerId
    {
        // Until an id is set, the current value of the static NextPlayerId is read on every
        // access.
        get { return _playerId < 0 ? NextPlayerId : _playerId; }
        set { _playerId = value; }
    }

    public static int NextPlayerId = 0;

    public int OffsetFilterLength = 5;

    public float FilteredOffset { get; private set; }

    private PlayerCar _playerCar;

    private float _startPercent;
    private float _endPercent;
    private bool _updateDirectly = true;

    public PlayerCar PlayerCar
    {
        get
        {
            // Once found, the car is cached. A null result is not cached, so the lookup runs again
            // on the next read. It stays null while the application instance is missing or
            // PlayerCars has no entry at PlayerId.
            if (_playerCar != null)
            {
                return _playerCar;
            }
            if (RRApplication.Instance == null)
            {
                return _playerCar;
            }

            if (RRApplication.Instance.Game.PlayerCars.Count > PlayerId)
            {
                _playerCar = RRApplication.Instance.Game.PlayerCars[PlayerId];
            }

            return _playerCar;
        }
    }

    #region Texture Transition
    public System.Action<SplineTextureInfo, Texture> OnInitializeTexture;     //Used to handle initializations
    public System.Action<SplineTextureInfo, Texture> OnTextureChange;       //used to handle texture transitions

    private float m_currentStartPercent;
    private float m_currentEndPercent;
    private bool m_trackInitialized = false;

    private int m_nextPropIndex;
    private int m_nextTextureIndex;
    private SplineTextureInfo m_lastTextureInfo;
    private List<SplineTextureInfo> m_activeTextureInfos;
    private bool m_shouldCheckForTextureTransitions;
    #endregion // Texture Transition

    private void Awake()
    {
        // Prefers a component found in this object's hierarchy and falls back to the factory's own
        // instance.
        Environment = ComponentFactory<EnvironmentManager>.GetInHierarchy(transform) ?? ComponentFactory<EnvironmentManager>.Get();
        CameraMode = ComponentFactory<CameraModeController>.GetInHierarchy(transform) ?? ComponentFactory<CameraModeController>.Get();
        
        if (m_trackView == null)
            m_trackView = GetComponentInChildren<TrackView>();
        if (m_propView == null)
            m_propView = ComponentFactory<PropView>.Get();

        m_activeTextureInfos = new List<SplineTextureInfo>(2 /*current, next*/);
        // Reads the offset calculator from the track view's object, so a TrackView must exist
        // among the children.
        m_offsetCalculator = m_trackView.gameObject.GetComponent<TrackNodeOffsetCalculator>();
    }

    private void Start()
    {
        // Both handlers only forward to the track view's SetSplineTextureInfo.
        OnInitializeTexture += InitializeTexture;
        OnTextureChange += TextureChange;
        
        // The true argument includes inactive children.
        foreach (EnvironmentController controller in GetComponentsInChildren<EnvironmentController>(true))
            controller.SetReferenceCar(PlayerCar);

        // Start also runs in edit mode because of ExecuteInEditMode, so pools are created only
        // while playing, with a size argument of 30 × StaticData.NumPlayers (60 for two players).
        if(Application.isPlaying)
        for (int i = 0; i < Data.PropData.Count; i++)
        {
            if (Data.PropData[i].Prefab != null)
                Data.PropData[i].Prefab.CreatePool(30* StaticData.NumPlayers);
        }
    }

    /// <summary>
    /// Activates every entry that has a prefab, regardless of the current window; ActivateProp
    /// still applies its own spawn and visibility checks.
    /// </summary>
    public void InitializeProps(IList<PropData> p_propList)
    {

        for (int i = 0; i < p_propList.Count; i++)
        {
            if (p_propList[i].Prefab != null)
                ActivateProp(p_propList[i], this);
        }
    }

    public void ActivateProp(PropData p_prop, TrackManager track)
    {
        if (p_prop.Prefab == null)
            return;

        if (!p_prop.ShouldSpawn(track))
            return;

        PlayerCar player = track.PlayerCar;
        // For props with custom lap visibility, the value tested is the player's CurrentTravelled
        // plus the prop's spline percentage minus the player's, passed through
        // PercentageUtils.NormalizeRatio. If the prop is not visible at that value, nothing
        // spawns.
        if (p_prop.CustomLapVisibility &&
            !p_prop.IsCustomVisible(
                player.CurrentTravelled +
                PercentageUtils.NormalizeRatio(p_prop.SplinePercentage - player.Evaluator.CurrentPercent)))
            return;

        // TrackPercentage must already hold the window-relative position, as
        // DispatchPropActivation sets it. The offset calculator and prop view belong to this
        // manager, while the player comes from the track argument.
        Vector3 pos = m_offsetCalculator.GetPositionByPercent(p_prop.TrackPercentage);
        m_propView.SpawnProp(p_prop, pos, this);
    }

    private void Update()
    {
    }

    /// <summary>
    /// Stores the window for LateUpdate. With updateDirectly the window is processed now and
    /// LateUpdate skips it. Otherwise LateUpdate passes the same stored window every frame until
    /// the next call. Before the first call the field is true, so LateUpdate does nothing.
    /// </summary>
    public void SetTrack(List<Vector3> p_points, float p_startPercent, float p_endPercent, bool updateDirectly = false)
    {
        m_trackView.SetTrack(p_points);
        _startPercent = p_startPercent;
        _endPercent = p_endPercent;
        _updateDirectly = updateDirectly;

        if (updateDirectly)
        {
            HandleTrackPositionChange(_startPercent, _endPercent);
        }
    }

    public void UpdateOffset()
    {
        if (m_trackView == null)
        {
            return;
        }

        if (PlayerCar == null)
        {
            return;
        }

        // Passes the player's evaluator distances to the track view; the call is skipped while no
        // track view or player car is available.
        m_trackView.UpdateOffset(PlayerCar.Evaluator.TravelledDistance, PlayerCar.Evaluator.LastFrameDistance);
    }

    private void LateUpdate()
    {

        if (!_updateDirectly)
        {
            HandleTrackPositionChange(_startPercent, _endPercent);
        }
    }

    internal float GetPropModuleDistanceFromTrack()
    {

        // Props sit beyond the lanes, the curb and a minimum gap: with 2 lanes this is 2 × 1.527 +
        // 0.44 + 1.6 = 5.094.
        return m_trackView.GetNumberOfLanesForProp() * OFFSET_PER_LANE + CURB_OFFSET + MINIMUM_PROP_OFFSET;
    }

    public int GetNumberOfLanes()
    {
        return m_trackView.GetNumberOfLanes();
    }

    public float GetTrackOffsetRatioToRealWorld()
    {
        return m_trackView.GetTrackOffsetRatioToRealWorld();
    }

    public TrackNode GetPathNode(int p_index)
    {
        return m_trackView.GetPathNode(p_index);
    }

    public TrackNode GetLastPathNode()
    {
        return m_trackView.GetLastPathNode();
    }

    public int GetPathNodeCount()
    {
        return m_trackView.GetPathNodeCount();
    }

    public TrackNode GetReferenceNode()
    {
        return m_trackView.ReferenceNode;
    }

    public TrackNodeOffsetCalculator GetOffsetCalculator()
    {
        return m_offsetCalculator;
    }

    #region Texture Transition
    private void InitializeTexture(SplineTextureInfo p_textureInfo, Texture p_transitionTexture)
    {
        m_trackView.SetSplineTextureInfo(p_textureInfo, p_transitionTexture);
    }

    private void TextureChange(SplineTextureInfo p_textureInfo, Texture p_transitionTexture)
    {
        m_trackView.SetSplineTextureInfo(p_textureInfo, p_transitionTexture);
    }

    internal void SetTransitionOffsetPercentage(float p_percentage)
    {
        m_trackView.SetTransitionOffsetPercentage(p_percentage);
    }

    /// <summary>
    /// x is the lane width on one side (lanes × OFFSET_PER_LANE) and y adds the curb, so 3 lanes
    /// give (4.581, 5.021). x is half of GetTrackWidth for the same lane count.
    /// </summary>
    public Vector2 GetCurbBounds()
    {
        int numberOfLanes = m_trackView.GetCurrentNumberOfLanes();
        float offsettedTrackWidth = numberOfLanes * OFFSET_PER_LANE;
        float curbWidth = offsettedTrackWidth + CURB_OFFSET;

        return new Vector2(offsettedTrackWidth, curbWidth);
    }

    /// <summary>
    /// Same as GetCurbBounds, but with the lane count at the given spline percentage.
    /// </summary>
    public Vector2 GetCurbBoundsAtPercentage(float p_percentage)
    {
        int numberOfLanes = GetNumberOfLanesForPercentage(p_percentage);
        float offsettedTrackWidth = numberOfLanes * OFFSET_PER_LANE;
        float curbWidth = offsettedTrackWidth + CURB_OFFSET;

        return new Vector2(offsettedTrackWidth, curbWidth);
    }

    public float GetTrackWidth()
    {
        int numberOfLanes = m_trackView.GetCurrentNumberOfLanes();
        // With 2 lanes the width is 2 × 1.527 × 2 = 6.108.
        return numberOfLanes * OFFSET_PER_LANE * 2f;
    }

    public float GetTrackWidthForPercentage(float p_percentage)
    {
        int numberOfLanes = GetNumberOfLanesForPercentage(p_percentage);
        return numberOfLanes * OFFSET_PER_LANE * 2f;
    }

    public int GetNumberOfLanesForPercentage(float p_percentage)
    {
        SplineTextureInfo result;
        // Uses the active texture info covering the percentage when it lies in the current window;
        // otherwise it falls back to the track view's current lane count.
        return GetTextureInfoForPercentage(p_percentage, out result) ? result.TrackInfo.NumberOfLanes : m_trackView.GetCurrentNumberOfLanes();
    }

    internal GameObject GetDirtParticle(Vector3 p_v3, float p_lateralOffset)
    {
        return m_trackView.GetDirtParticle(p_v3, p_lateralOffset);
    }

    /// <summary>
    /// Maps a z in meters to a spline percentage. 125 m is half the 250 m length, so it returns 0.5
    /// × PlayerViewDistance, which is 0.05 when PlayerViewDistance is 0.1.
    /// </summary>
    public float CalculateSplinePercentageFromTrackZ(float p_z)
    {
        float ratio = p_z / TRACK_LENGTH_IN_METERS;
        return ratio * PlayerViewDistance;
    }

    /// <summary>
    /// Read from the application on every access, not cached.
    /// </summary>
    private RaceData Data { get { return RRApplication.Instance.RaceDataManager.Data; } }

    public void HandleTrackPositionChange(float p_startPercent, float p_endPercent)
    {
        // Does nothing until the reference sampler's evaluator is initialized, so ReferenceSampler
        // must be assigned before the first call.
        if (!ReferenceSampler.Evaluator.IsInitialized)
            return;

        // A window whose end matches the last processed end is skipped, so repeated LateUpdate
        // calls with an unchanged window do no work. An end of 0 is never skipped this way.
        if (p_endPercent != 0 && p_endPercent == m_currentEndPercent)
            return;

        // The window is stored before processing because GetTextureInfoForPercentage and the
        // initialization checks read it.
        m_currentStartPercent = p_startPercent;
        m_currentEndPercent = p_endPercent;

        if (!m_trackInitialized)
            HandleTrackInitialization(p_startPercent, p_endPercent);
        else
            HandleTrackUpdate(p_startPercent, p_endPercent);
    }

    private void HandleTrackInitialization(float p_startPercent, float p_endPercent)
    {
        // Seeds the prop cursor with the in-window prop nearest the start. The second difference
        // handles wrap, so start 0.95 and a prop at 0.02 give min(0.93, 0.07) = 0.07. If no prop
        // is in the window, the cursor keeps its current value.
        float closestDifference = Mathf.Infinity;
        for (int i = 0; i < Data.PropData.Count; i++)
        {
            float propPosition = Data.PropData[i].SplinePercentage;
            float absoluteDifference = Mathf.Min(Mathf.Abs(propPosition - p_startPercent), Mathf.Abs(propPosition - p_startPercent + 1f));

            if (absoluteDifference < closestDifference && PercentageUtils.IsInBetween(propPosition, p_startPercent, p_endPercent))
            {
                closestDifference = absoluteDifference;
                m_nextPropIndex = i;
            }
        }

        // Spawns props from the seeded cursor before the texture state is set up.
        HandleTrackUpdate(p_startPercent, p_endPercent);

        int startInfoIndex = 0;
        // Entry 0 is read before the count check, so at least one texture info is required.
        int startInfoLanes = Data.TextureInfos[startInfoIndex].TrackInfo.NumberOfLanes;
        // With a single texture info, transitions are switched off and the texture is initialized
        // with a same-lane transition texture.
        if (Data.TextureInfos.Count <= 1)
        {
            m_shouldCheckForTextureTransitions = false;
            SplineTextureInfo textureInfo = Data.TextureInfos[startInfoIndex];
            OnInitializeTexture.SafeCall(textureInfo, Data.GetTransitionTexture(startInfoLanes, startInfoLanes));
            m_activeTextureInfos.Add(textureInfo);
        }
        else
        {
            startInfoIndex = RRApplication.Instance.RaceDataManager.GetStartTextureInfoIndex(p_startPercent, p_endPercent);
            startInfoLanes = Data.TextureInfos[startInfoIndex].TrackInfo.NumberOfLanes;

            OnInitializeTexture.SafeCall(Data.TextureInfos[startInfoIndex], Data.GetTransitionTexture(startInfoLanes, startInfoLanes));

            m_lastTextureInfo = Data.TextureInfos[startInfoIndex];
            m_activeTextureInfos.Add(m_lastTextureInfo);

            // The texture cursor becomes the entry after the starting one, wrapping to 0 after the
            // last.
            m_nextTextureIndex = GetNextIndex(Data.TextureInfos, startInfoIndex);

            float nextTextureTrackPosition = Data.TextureInfos[m_nextTextureIndex].SplinePosition;

            // If the next texture already starts in the first window, it is applied at once and
            // the transition offset is 1 minus its relative position, so a texture 30% into the
            // window gives 0.7. Only this one following texture is checked here.
            if (PercentageUtils.IsInBetween(nextTextureTrackPosition, m_currentStartPercent, m_currentEndPercent))
            {
                Texture transitionTexture = Data.GetTransitionTexture(Data.TextureInfos[startInfoIndex].TrackInfo.NumberOfLanes, Data.TextureInfos[m_nextTextureIndex].TrackInfo.NumberOfLanes);
                OnTextureChange.SafeCall(Data.TextureInfos[m_nextTextureIndex], transitionTexture);

                float percent = 1f - PercentageUtils.GetRelativePercentage(nextTextureTrackPosition, p_startPercent, p_endPercent);
                SetTransitionOffsetPercentage(percent);

                m_lastTextureInfo = Data.TextureInfos[m_nextTextureIndex];
                m_nextTextureIndex = GetNextIndex(Data.TextureInfos, m_nextTextureIndex);
                m_activeTextureInfos.Add(m_lastTextureInfo);
            }

            m_shouldCheckForTextureTransitions = true;
        }

        m_trackInitialized = true;
    }

    private void HandleTrackUpdate(float p_startPercent, float p_endPercent)
    {
        // PropData must hold at least one entry, as the cursor is read without a check. Every prop
        // from the cursor onward is spawned while it lies in the window, and the cursor wraps to 0
        // past the last entry.
        PropData prop = Data.PropData[m_nextPropIndex];

        while (PercentageUtils.IsInBetween(prop.SplinePercentage, p_startPercent, p_endPercent))
        {
            DispatchPropActivation(prop, p_startPercent, p_endPercent);

            if (++m_nextPropIndex >= Data.PropData.Count)
                m_nextPropIndex = 0;

            prop = Data.PropData[m_nextPropIndex];
        }

        if (!m_shouldCheckForTextureTransitions)
            return;

        // At most one texture transition is handled per call: the one at the cursor, if its start
        // lies in the window.
        SplineTextureInfo texture = Data.TextureInfos[m_nextTextureIndex];

        if (PercentageUtils.IsInBetween(texture.SplinePosition, p_startPercent, p_endPercent))
        {
            // The transition texture is looked up as (previous lanes, new lanes), as at
            // initialization.
            Texture transitionTexture = Data.GetTransitionTexture(m_lastTextureInfo.TrackInfo.NumberOfLanes, texture.TrackInfo.NumberOfLanes);

            // TrackPosition gets the texture's start relative to the window before the handlers
            // receive it.
            texture.TrackPosition = PercentageUtils.GetRelativePercentage(texture.SplinePosition, p_startPercent, p_endPercent);

            OnTextureChange.SafeCall(texture, transitionTexture);
            m_lastTextureInfo = texture;
            m_nextTextureIndex = GetNextIndex(Data.TextureInfos, m_nextTextureIndex);
            m_activeTextureInfos.Add(m_lastTextureInfo);
        }

        // Once the second active texture starts at or before the window start, the first one no
        // longer covers any of the window and is dropped, at most one entry per call.
        if (m_activeTextureInfos.Count > 1)
        {
            if (m_activeTextureInfos[1].SplinePosition <= p_startPercent)
                m_activeTextureInfos.RemoveAt(0);
        }
    }

    public bool GetTextureInfoForPercentage(float p_splinePercentage, out SplineTextureInfo result)
    {
        // Outside the current window, or before any texture is active, it returns false with a new
        // default info.
        if (m_activeTextureInfos.Count == 0 || !PercentageUtils.IsInBetween(p_splinePercentage, m_currentStartPercent, m_currentEndPercent))
        {
            result = new SplineTextureInfo();
            return false;
        }

        // Takes the last active info whose start is at or before the percentage, starting from the
        // first entry: with A at 0.2 and B at 0.5, 0.6 gives B and 0.4 gives A.
        result = m_activeTextureInfos[0];

        for (int i = 1; i < m_activeTextureInfos.Count; i++)
        {
            SplineTextureInfo textureInfo = m_activeTextureInfos[i];
            if (p_splinePercentage >= textureInfo.SplinePosition)
            {
                result = textureInfo;
            }
        }
        return true;
    }

    private void DispatchPropActivation(PropData p_prop, float p_startPercent, float p_endPercent)
    {
        // TrackPercentage is set first because ActivateProp positions the prop from it.
        p_prop.TrackPercentage = PercentageUtils.GetRelativePercentage(p_prop.SplinePercentage, p_startPercent, p_endPercent);

        ActivateProp(p_prop, this);
    }

    private int GetNextIndex(System.Collections.IList p_list, int p_currentIndex)
    {
        // Wraps to 0 after the last index: with 3 entries, index 2 gives 0.
        return p_currentIndex == p_list.Count - 1 ? 0 : p_currentIndex + 1;
    }
    #endregion // Texture Transition
}
