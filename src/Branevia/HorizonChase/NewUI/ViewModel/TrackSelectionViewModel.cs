/*
 * Drives one track card on the track selection screen. It shows a race's minimap and its shadow
 * line, the best-result and trophy bindings, bonus-upgrade and special-city panels, and a
 * scrollable list of ghost replay buttons the player can pick before car selection. The owning
 * TrackSelectionManager calls Initialize once, then UpdateValues for each race and SetNavigation
 * with the sibling cards, while Show and Hide add and remove input and platform event handlers.
 * Ghost buttons come from a pool built up front: ShowGhostsRoutine fetches replay metadata
 * asynchronously, caches it and enables the first five, reaching the last shown button enables
 * five more from the cache, and deselecting trims the list back to five. Update polls scroll input
 * each frame while visible, the static _selectedTrackButton marks which card across all instances
 * owns the arrows, and HandlePressed writes the chosen race and ghost into StaticData before
 * opening car selection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Platform.Pc;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.HorizonChase.Replay;
using Branevia.HorizonChase.Replay.Platform;
using Branevia.Messaging;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using Branevia.Util;
using com.branevia.platform;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.game.race.ui;
using com.branevia.retroracers.model.item.game.upgrade;
using com.branevia.retroracers.model.item.player.race;
using com.branevia.retroracers.model.item.player.upgrade;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    /// <summary>
    /// Needs an Animator because Initialize caches it for trigger resets and the lock-state
    /// coroutines wait on Animator.isInitialized before writing bindings.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    [Injects(typeof(TrackSelectionModelBinding))]
    public class TrackSelectionViewModel : SingletonViewModel<TrackSelectionViewModel>, ISelectHandler
    {
        /// <summary>
        /// Injected into this component in Initialize; its properties and signals feed the view's
        /// texts, bars, trophy, arrows and animator triggers.
        /// </summary>
        public TrackSelectionModelBinding Binding;

        /// <summary>
        /// Race currently shown; assigned in UpdateValues and read by the ghost unlock check, the
        /// pivot adjust, the metadata request and HandlePressed.
        /// </summary>
        public Race CurrentRace;

        [Header("MiniMap")]
        public Camera MiniMapCamera;
        /// <summary>
        /// Shows the render texture passed to Initialize, which MiniMapCamera renders into.
        /// </summary>
        public RawImage RenderTarget;
        /// <summary>
        /// Scaled per race by MinimapManager.UpdateMiniMapScale in UpdateValues.
        /// </summary>
        public RectTransform MiniMapParent;

        [Header("MiniMap White")]
        public LineRenderer MiniMap;
        /// <summary>
        /// Passed to SetupTrackRenderer when the white line is built or rebuilt.
        /// </summary>
        public bool UseZAxisInMiniMap;
        /// <summary>
        /// Local position of the white line captured in Initialize; pivot adjustments are offsets
        /// from it and the reset tweens back to it.
        /// </summary>
        private Vector3 _miniMapOriginalPosition;

        [Header("MiniMap Shadow")]
        public LineRenderer MiniMapShadow;
        public bool UseZAxisInMiniMapShadow;

        [Header("Ghost")]
        public ScrollRect GhostRect;
        /// <summary>
        /// Parent of the pooled ghost buttons cloned from GhostTemplate.
        /// </summary>
        public Transform GhostContainer;
        public Button GhostTemplate;
        /// <summary>
        /// Pool of ghost buttons; only entries 0 to _enabledGhostsCount - 1 are shown, and entry i
        /// displays _ghostMetadataList[i].
        /// </summary>
        public List<Button> GhostCreatedList;
        /// <summary>
        /// Index of the focused ghost in the pool; HandlePressed uses it to pick the metadata sent
        /// to the race.
        /// </summary>
        private int _currentSelectedGhost;
        /// <summary>
        /// Number of leading pool entries currently shown; EnableGhost increments it and
        /// UnloadGhosts decrements it.
        /// </summary>
        private int _enabledGhostsCount;

        [Header("Bonus")]
        public Transform CarsParent;
        public List<GameObject> BonusCars;

        private Animator _animator;
        private TrackSelectionManager _manager;
        /// <summary>
        /// Metadata for the ghosts being shown, index-aligned with GhostCreatedList.
        /// </summary>
        private readonly List<ReplayMetadata> _ghostMetadataList = new List<ReplayMetadata>();

        [SerializeField]
        private GameObject hasToReceiveCarUI;

        [SerializeField]
        private GameObject hasReceivedCarUI;
        
        public bool IsBlocked { get { return _isBlocked; } }
        /// <summary>
        /// Set by SetBlockedTrack and SetUnlockedTrack; a blocked card never reports an unlocked
        /// ghost and ignores presses after the selected trigger.
        /// </summary>
        private bool _isBlocked;
        /// <summary>
        /// True from SetHighlightAnimation until SetNormalAnimation or Hide; ghost selection and
        /// scroll input are ignored while false.
        /// </summary>
        public bool IsSelected { get; private set; }
        /// <summary>
        /// Update polls scroll input only while this is true, between Show and Hide.
        /// </summary>
        private bool _isVisible;
        /// <summary>
        /// Passed to the replay platform's metadata request.
        /// </summary>
        private const int _ghostCount = 50;
        /// <summary>
        /// Card width captured in Initialize; Show restores it after Hide collapses the width to
        /// -20.
        /// </summary>
        private float _width;
        /// <summary>
        /// Position of this card among its siblings, stored in StaticData.LastSelectedRaceIndex on
        /// press.
        /// </summary>
        private int _index;
        /// <summary>
        /// Handle to the running ghost coroutine so RefreshGhosts and Hide can stop it before
        /// starting another.
        /// </summary>
        private Coroutine _showGhostsRoutine;
        public float ScaleAdjust = 0.77f;
        public float GhostExpandedOffset = 600;
        /// <summary>
        /// Seconds scroll input must be held after the first step before repeating starts;
        /// ScrollRepeatInterval is the gap between later steps.
        /// </summary>
        public float ScrollRepeatDelay = 0.6f;
        public float ScrollRepeatInterval = 0.1f;
        /// <summary>
        /// Countdown to the next scroll step; _lastScrollInput is last frame's value, used to spot
        /// a new press or a reversal.
        /// </summary>
        private float _currentScrollTimer;
        private float _lastScrollInput;
        public UnityEngine.UI.Text UnlockConditionText;

        /// <summary>
        /// Its EnvironmentAnimation selects the conditions shown by SetWeather.
        /// </summary>
        public RaceUIData UIData;

        /// <summary>
        /// GhostOn mirrors the ghost toggle, GhostLocked is raised by UpdateValues until a load
        /// finishes, and LoadingGhostData is true while metadata is being fetched.
        /// </summary>
        public PropertyBinding<bool> GhostOn;
        public PropertyBinding<bool> GhostLocked;
        public PropertyBinding<bool> LoadingGhostData;
        public PropertyBinding<string> GhostPanelLegend;

        /// <summary>
        /// Set in Show when more than one player is present.
        /// </summary>
        public PropertyBinding<bool> ShowMultiplayerUpgrade;
        /// <summary>
        /// Both set by RefreshOnlineStatus; UpdateScrolling also treats either banner as a reason
        /// to allow expanding a single ghost.
        /// </summary>
        public PropertyBinding<bool> IsOffline;
        public PropertyBinding<bool> IsOnlineButNotSignedIn;
        public PropertyBinding<string> SignInText;

        /// <summary>
        /// HasSuperTrophy comes from the pro score in SetBestPositionBindings, the
        /// installed-upgrade values from UpdateBonusData, and IsSpecialBinding from the city in
        /// UpdateValues.
        /// </summary>
        public PropertyBinding<bool> HasSuperTrophy;
        public PropertyBinding<bool> HasInstalledUpgrade;
        public PropertyBinding<string> InstalledUpgradeName;
        public PropertyBinding<Texture2D> InstalledUpgradeIcon;
        public PropertyBinding<bool> IsSpecialBinding;

        // Cache
        private List<ReplayMetadata> _replayMetaCache;

        /// <summary>
        /// Ghosts enabled right after a fresh fetch, and the count UnloadGhosts trims back to.
        /// </summary>
        private const int _initialGhostCount = 5;
        private const int _batchGhostCount = 5;

        /// <summary>
        /// Arguments of the last SetNavigation call, kept so RefreshNavigation can apply them
        /// again.
        /// </summary>
        private int _cachedIndex;
        private List<TrackSelectionViewModel> _cachedOthers;
        /// <summary>
        /// Whether the ghost list has been expanded by scrolling down; while false with index 0
        /// focused, the list is scrolled to its top.
        /// </summary>
        private bool _ghostExpanded = false;
        /// <summary>
        /// Row offsets used in FocusGhostToggle's scroll position and in ShowArrowsIfNeeded's
        /// bottom-arrow check.
        /// </summary>
        private const int _ghostScrollOffsetTop = 4;
        private const int _ghostScrollOffsetBottom = 5;

        private bool _canUseNetworkFeatures { get { return InputHandler.Instance.Platform.CanUseNetworkFeatures; } }

        // Animator management for performance optimization
        private readonly List<Animator> _allAnimators = new List<Animator>();
        /// <summary>
        /// Animators turned off by ToggleAnimators, kept so exactly those can be turned back on.
        /// </summary>
        private readonly List<Animator> _disabledAnimators = new List<Animator>();

        /// <summary>
        /// Turns held scroll input into one step per repeat tick: the first frame of a press steps
        /// at once, then after ScrollRepeatDelay, then every ScrollRepeatInterval. Holding a
        /// positive value of 1 yields -1 on the press frame, again 0.6 s later and then every 0.1 s
        /// by default. Returns 0 when there are no focused menu actions, the card is not selected
        /// or ghosts are off globally.
        /// </summary>
        private int GetScrollIncrement()
        {
            var menuInputActions = InputHandler.Instance.FocusedMenuInputActions;
            if (menuInputActions == null || !IsSelected || !StaticData.GhostEnabled)
                return 0;

            var input = menuInputActions.GetScrollValue(true);
            bool shouldScroll = false;

            if (Mathf.Abs(input) > 0.01f)
            {
                // A fresh press or a reversal zeroes the timer so the first step fires on this
                // frame instead of waiting out the old countdown.
                if (Mathf.Abs(_lastScrollInput) < 0.01f || Mathf.Sign(input) != Mathf.Sign(_lastScrollInput))
                {
                    _currentScrollTimer = 0;
                }

                _currentScrollTimer -= Time.unscaledDeltaTime;
                if (_currentScrollTimer < 0)
                {
                    shouldScroll = true;
                    // The press frame still sees last frame's near-zero input, so the longer delay
                    // is armed; later frames arm the shorter interval.
                    _currentScrollTimer = Mathf.Abs(_lastScrollInput) < 0.01f ? ScrollRepeatDelay : ScrollRepeatInterval;
                }
            }

            // Stored even when the input is zero, so releasing and pressing again counts as a
            // fresh press.
            _lastScrollInput = input;

            // The sign is inverted: positive input gives -1, toward earlier ghosts, and negative
            // input gives +1, toward later ones.
            return shouldScroll ? (int)-Mathf.Sign(input) : 0;
        }

        /// <summary>
        /// Disabling runs only when nothing is recorded yet, so hiding twice does not record the
        /// same animators twice; enabling turns on the recorded ones and clears the record. The
        /// first RectMask2D found in the children follows the same flag.
        /// </summary>
        private void ToggleAnimators(bool enabled)
        {
            if (!enabled && _disabledAnimators.Count == 0)
            {
                // Disable animators (hiding)
                for (int i = 0; i < _allAnimators.Count; ++i)
                {
                    var animator = _allAnimators[i];
                    animator.enabled = false;
                    _disabledAnimators.Add(animator);
                }
            }
            else if (enabled)
            {
                // Enable animators (showing)
                for (int i = 0; i < _disabledAnimators.Count; ++i)
                {
                    var animator = _disabledAnimators[i];
                    animator.enabled = true;
                }
                _disabledAnimators.Clear();
            }

            var mask = GetComponentInChildren<RectMask2D>();
            if (mask != null)
            {
                mask.enabled = enabled;
            }
        }

        /// <summary>
        /// Makes the card visible again and undoes what Hide changed. Each Show adds three event
        /// handlers that Hide removes, so the two calls need to alternate to avoid duplicate
        /// handlers.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
            
            var size = GetComponent<RectTransform>().sizeDelta;
            size.x = _width;
            GetComponent<RectTransform>().sizeDelta = size;
            // Zeroing z undoes the large backwards offset applied by Hide.
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
            
            ShowMultiplayerUpgrade.Value = StaticData.NumPlayers > 1;

            RefreshOnlineStatus ();
            InputHandler.Instance.OnPlayerListChanged += OnPlayerListChanged;
            InputHandler.Instance.Platform.OnOnlineStatusChanged += OnOnlineStatusChanged;
            InputHandler.Instance.Platform.OnNetworkAvailabilityStatusChanged += OnNetworkAvailabilityStatusChanged;

            bool hasUnlockedGhost = HasUnlockedGhost();
            // The legend depends on the global ghost flag and on whether this track's ghosts are
            // still locked.
            GhostPanelLegend.Value = LocalizationManager.GetGhostStatusText(StaticData.GhostEnabled, !hasUnlockedGhost);

            DisableAllArrows();

            _isVisible = true;
        }

        private void HideGetOnlineMessage()
        {
            IsOnlineButNotSignedIn.Value = false;
            IsOffline.Value = false;
        }

        /// <summary>
        /// Collapses the card to a negative width and pushes it far back on z before deactivating
        /// it. It also removes navigation from the shown ghost buttons and stops any ghost load.
        /// </summary>
        public void Hide()
        {
            // The field is static, so hiding any card clears the selected card for every instance.
            _selectedTrackButton = null;
            
            var size = GetComponent<RectTransform>().sizeDelta;
            size.x = -20;
            GetComponent<RectTransform>().sizeDelta = size;
            transform.localPosition += Vector3.back * 999999;
            
            InputHandler.Instance.OnPlayerListChanged -= OnPlayerListChanged;
            InputHandler.Instance.Platform.OnOnlineStatusChanged -= OnOnlineStatusChanged;
            InputHandler.Instance.Platform.OnNetworkAvailabilityStatusChanged -= OnNetworkAvailabilityStatusChanged;

            var b = GetComponent<Button>();
            var nav = b.navigation;
            nav.mode = Navigation.Mode.None;

            for (int i = 0; i < _enabledGhostsCount; i++)
            {
                var nav2 = GhostCreatedList[i].navigation;
                nav2.mode = Navigation.Mode.None;
                GhostCreatedList[i].navigation = nav2;
            }

            if (_showGhostsRoutine != null)
                StopCoroutine(_showGhostsRoutine);
            
            _isVisible = false;

            // Cleared here because a stopped load coroutine never reaches its own reset of this
            // flag.
            LoadingGhostData.Value = false;
            IsSelected = false;
            gameObject.SetActive(false);
        }

        void OnPlayerListChanged()
        {
            RefreshOnlineStatus();
            RefreshGhosts();
        }

        void OnOnlineStatusChanged()
        {
            RefreshOnlineStatus();
            RefreshGhosts();
        }

        /// <summary>
        /// Besides reloading ghosts, the manager is asked to refresh its ghost keys for the new
        /// network state.
        /// </summary>
        void OnNetworkAvailabilityStatusChanged()
        {
            RefreshGhosts();
            _manager.RefreshGhostKeys();
        }

        /// <summary>
        /// Sets the two online-banner flags; the cast throws InvalidCastException when the platform
        /// is not a PcInputPlatform. When the platform is offline it returns early and both flags
        /// keep their previous values. The sign-in banner appears only when network features are
        /// usable and no player is logged in.
        /// </summary>
        void RefreshOnlineStatus()
        {
            var platform = (PcInputPlatform)InputHandler.Instance.Platform;
            if (!platform.IsOnline)
                return;
            
            var players = InputHandler.Instance.Players;
            var hasSignedIn = false;

            foreach (var p in players)
            {
                if (p.User.IsLoggedInToNetwork)
                {
                    hasSignedIn = true;
                    break;
                }
            }

            if (_canUseNetworkFeatures && !hasSignedIn)
            {
                IsOnlineButNotSignedIn.Value = true;
                IsOffline.Value = false;
            }
            else
            {
                IsOnlineButNotSignedIn.Value = false;
                IsOffline.Value = !InputHandler.Instance.Platform.IsOnline;
            }
        }

        /// <summary>
        /// One-time setup, required before any other call since most methods read _manager,
        /// _animator or Binding. It also fills the ghost pool and starts with ghosts switched off.
        /// </summary>
        public void Initialize(RenderTexture renderTexture, TrackSelectionManager manager, int index)
        {
            _index = index;
            _width = GetComponent<RectTransform>().sizeDelta.x;
            _animator = GetComponent<Animator>();
            _manager = manager;

            // Inject the ModelBindings into this, to enable binding into the view.
            this.InjectObject(Binding);
            Binding.InitializeBindings();
            
            MiniMapCamera.targetTexture = renderTexture;
            RenderTarget.texture = renderTexture;

            // Builds 56 ghost buttons up front; UpdateValues and the load routines only show, hide
            // and rebind them.
            for (int i = 0; i < 50 + 6; i++)
            {
                var obj = Instantiate(GhostTemplate, GhostContainer);
                obj.name = obj.name + " " + i;
                // Keeps each clone's sibling order equal to its list index, so pool position
                // matches on-screen order.
                obj.transform.SetSiblingIndex(i);
                GhostCreatedList.Add(obj);
            }

            GhostTemplate.gameObject.SetActive(false);
            _miniMapOriginalPosition = MiniMap.transform.localPosition;
            // From now on the manager's ghost toggle reaches this card through SetGhostEnabled.
            _manager.OnGhostEnabled += SetGhostEnabled;
            SetGhostEnabled(false);
        }

        /// <summary>
        /// A track's ghosts unlock only once the player has finished it within the manager's
        /// position threshold. With MinPositionToUnlockGhost 3, a best of 2 unlocks and a best of 4
        /// does not. A best of 0, no record, a blocked card or a profile that is not ready all give
        /// false.
        /// </summary>
        public bool HasUnlockedGhost()
        {
            if (_isBlocked)
                return false;
            
            if (!UserProfilePersistence.Instance.UserProfileReady)
                return false;

            var playerRace = PlayerItemContainer.Instance.GetPlayerItem<PlayerRace>(CurrentRace.ItemId);
            return playerRace != null && playerRace.BestPosition > 0 && !(playerRace.BestPosition > _manager.MinPositionToUnlockGhost);
        }

        /// <summary>
        /// Restarts the full ghost load, stopping one already in progress so two never fill the
        /// pool at once.
        /// </summary>
        public void RefreshGhosts()
        {
            if (_showGhostsRoutine != null)
                StopCoroutine(_showGhostsRoutine);

            _showGhostsRoutine = StartCoroutine(ShowGhostsRoutine());
        }

        /// <summary>
        /// Full reload: collapses and hides the whole pool, then, if unlocked, fetches the
        /// metadata, caches it and enables up to five ghosts one per frame before unlocking the
        /// panel and focusing the first. With 12 results five are shown; with 3 results all three
        /// are shown.
        /// </summary>
        private IEnumerator ShowGhostsRoutine()
        {
            _ghostExpanded = false;
            SelectGhostAndFocus(0);

            for (var i = 0; i < GhostCreatedList.Count; i++)
            {
                var ghostToggle = GhostCreatedList[i].GetComponent<GhostSelectionButton>();
                ghostToggle.Hide();
            }
            _manager.RefreshNavigation();

            if (!HasUnlockedGhost())
            {
                // Stops with GhostLocked left as it was, which is true when started from
                // UpdateValues.
                yield break;
            }
            
            LoadingGhostData.Value = true;
            // Waits one frame so the loading state reaches the view before the request starts.
            yield return null;

            List<ReplayMetadata> resultsList = new List<ReplayMetadata>();
            bool resultsDone = false;

            // The platform fills resultsList; the callback ignores its argument and only raises
            // resultsDone.
            ReplayManager.Platform.GetMetadata(StaticData.GhostFilter,
                CurrentRace.ItemId,
                1,
                _ghostCount,
                (_) => { resultsDone = true; },
                resultsList);

            // The coroutine stays here until the callback runs or RefreshGhosts or Hide stops it.
            yield return new WaitUntil(() => resultsDone);

            // Kept so later batches can be shown without another request.
            _replayMetaCache = resultsList;

            _ghostMetadataList.Clear();
            _ghostMetadataList.AddRange(resultsList);

            _enabledGhostsCount = 0;
            // Capped by the pool size and then by the initial count of five.
            var countToShow = Mathf.Min(_ghostMetadataList.Count, GhostCreatedList.Count);
            countToShow = Mathf.Min(countToShow, _initialGhostCount);
            for (int i = 0; i < countToShow; i++)
            {
                // Each EnableGhost yields once, so ghosts appear one per frame.
                yield return StartCoroutine(EnableGhost(i));
            }

            GhostLocked.Value = false;
            LoadingGhostData.Value = false;
            _manager.RefreshNavigation();

            SelectGhostAndFocus(0);
            _showGhostsRoutine = null;
        }

        /// <summary>
        /// Shows the next five cached ghosts after the ones already enabled, up to the cache size.
        /// It starts when focus reaches the last shown ghost, so with 5 shown and 12 cached it
        /// enables 5 to 9, then 10 and 11 the next time.
        /// </summary>
        private IEnumerator LoadGhostInBatches()
        {
            _manager.RefreshNavigation();
            if (!HasUnlockedGhost())
            {
                yield break;
            }
            
            LoadingGhostData.Value = true;
            // One frame with the loading flag raised before it is lowered again.
            yield return null;

            LoadingGhostData.Value = false;

            _ghostMetadataList.Clear();
            _ghostMetadataList.AddRange(_replayMetaCache);

            var countToShow = 0;
            if (_enabledGhostsCount == 0)
            {
                countToShow = 5;
            }
            else
            {
                countToShow = 5;
            }

            var ghostCount = _enabledGhostsCount;
            var length = Mathf.Min(ghostCount + countToShow, _ghostMetadataList.Count);
            for (int i = ghostCount; i < length; i++)
            {
                yield return StartCoroutine(EnableGhost(i));
            }

            GhostLocked.Value = false;
            _showGhostsRoutine = null;
        }

        /// <summary>
        /// Runs when focus leaves this card and hides every ghost past the first five. It does
        /// nothing while locked or when the cache holds two or fewer entries. With 10 shown and 12
        /// listed, the bound is min(10, 11) = 10, so entries 5 to 9 are hidden and the count drops
        /// to 5.
        /// </summary>
        private IEnumerator UnloadGhosts()
        {
            if (!HasUnlockedGhost())
            {
                yield break;
            }
            
            yield return null;

            if (_replayMetaCache == null || _replayMetaCache.Count <= 2)
            {
                yield break;
            }
            
            var length = Mathf.Min(_enabledGhostsCount, _ghostMetadataList.Count - 1);
            // The bound is computed once, so the decrement inside the loop does not shorten it.
            for (int i = _initialGhostCount; i < length; i++)
            {
                var ghostToggle = GhostCreatedList[i].GetComponent<GhostSelectionButton>();
                ghostToggle.Hide();
                _enabledGhostsCount--;
            }

            GhostLocked.Value = false;
            _showGhostsRoutine = null;
        }

        /// <summary>
        /// Shows pool entry i, binds its metadata and leaderboard position, and makes a click focus
        /// it. Needs i to be valid in both the pool and _ghostMetadataList.
        /// </summary>
        private IEnumerator EnableGhost(int i)
        {
            var ghostToggle = GhostCreatedList[i].GetComponent<GhostSelectionButton>();
            ghostToggle.Show();

            ReplayMetadata meta = _ghostMetadataList[i];
            ghostToggle.SetData(meta, meta.PositionAtLeaderboard);
            var index = i;
            ghostToggle.SetAction(() => { FocusGhostToggle(index); });
            _enabledGhostsCount++;
            yield return null;
        }
        
        /// <summary>
        /// Rebinds the card to a new race. CurrentRace is set before the pivot adjust, which reads
        /// it, and the lines are built before MinimapManager scales them.
        /// </summary>
        public void UpdateValues(Race raceData)
        {
            IsSpecialBinding.Value = GameItemContainer.Instance.GetGameItem<City>(raceData.CityId).IsSpecial;
            
            CurrentRace = raceData;
            Binding.SetBindings(raceData);

            BuildMiniMap(raceData);
            BuildShadow(raceData);

            MinimapManager.UpdateMiniMapScale(raceData, MiniMapParent, MiniMapShadow);
            ApplyMiniMapPivotAdjust();
            
            UpdateBonusData(raceData);
            UpdateSpecialCityData(raceData);
            
            // Counters reset before RefreshGhosts so the new race's list starts empty.
            _enabledGhostsCount = 0;
            _currentSelectedGhost = 0;
            
            this.SetBestPositionBindings(raceData);

            GhostLocked.Value = true;
            RefreshGhosts();
        }

        /// <summary>
        /// For special cities only, shows one of two panels depending on whether the player's car
        /// item named "gaucho_player" is unlocked. If no such car is found, the not-yet-received
        /// panel is shown.
        /// </summary>
        void UpdateSpecialCityData(Race raceData)
        {
            var city = GameItemContainer.Instance.GetGameItem<City>(raceData.CityId);
            if (!city.IsSpecial)
            {
                return;
            }

            // Leaves the panels unchanged when either one is not assigned.
            if (hasToReceiveCarUI == null || hasReceivedCarUI == null) return;

            var specialCity = GameItemContainer.Instance.GetGameItem<City>(raceData.CityId);
            var unlockCarsList = PlayerItemContainer.Instance.GetPlayerItemsByType<PlayerCarModel>().ToList();

            var hasUnlockCar = false;

            foreach (var peCar in unlockCarsList)
            {
                if(peCar.ItemName == "gaucho_player")
                {
                    hasUnlockCar = UserProfilePersistence.Instance.HasCarUnlocked(peCar);
                    break;
                }
            }
                
            hasToReceiveCarUI.SetActive(!hasUnlockCar);
            hasReceivedCarUI.SetActive(hasUnlockCar);
        }

        /// <summary>
        /// For bonus cities, shows the upgrade the player unlocked in the city's cup, with its name
        /// and icon. Non-bonus cities return without touching the upgrade bindings.
        /// </summary>
        private void UpdateBonusData(Race raceData)
        {
            City city = GameItemContainer.Instance.GetGameItem<City>(raceData.CityId);
            if (!city.IsBonus)
            {
                return;
            }
            
            PlayerUpgrade playerUpgrade = PlayerItemContainer.Instance.GetUpgradeUnlockedInCup(city.CupId);
            if (playerUpgrade == null)
            {
                HasInstalledUpgrade.Value = false;
                return;
            }

            HasInstalledUpgrade.Value = true;

            Upgrade gameUpgrade = GameItemContainer.Instance.GetGameItem<Upgrade>(playerUpgrade.BaseGameItemId);
            InstalledUpgradeName.Value = LocalizationManager.GetUpgradeName(gameUpgrade);

            // The icon name is the text after the first underscore: "upgrade_nitro" loads
            // "Upgrades/nitro". With no underscore IndexOf gives -1, so Substring(0) keeps the
            // whole name.
            int lastPrefixIndex = gameUpgrade.ItemName.IndexOf('_');
            string imageName = "Upgrades/" + gameUpgrade.ItemName.Substring(lastPrefixIndex + 1);
            StartCoroutine(LoadUpgradeImageRoutine(imageName));
        }

        /// <summary>
        /// Clears the icon first so the previous race's icon is not shown while the new one loads,
        /// then assigns it once the loader yields.
        /// </summary>
        private IEnumerator LoadUpgradeImageRoutine(string imageName)
        {
            InstalledUpgradeIcon.Value = null;

            var imageData = ImageLoader.LoadImage(imageName, ImageLoader.ELoadingMode.Resources);
            yield return imageData;

            InstalledUpgradeIcon.Value = imageData.Texture;
        }

        /// <summary>
        /// Fills the best-result area for a race. No record, or a best position of 0 or above the
        /// racer count, shows the never-played placeholders. Otherwise the position, ordinal suffix
        /// and best time are shown, and one of three bars is chosen: first, second to fifth, or
        /// sixth and worse. Trophies go to positions 1 to 3, and a first place with a pro score on
        /// a non-bonus city uses the fourth entry of the manager's lists, so both need at least
        /// four entries.
        /// </summary>
        public void SetBestPositionBindings(Race race)
        {
            PlayerRace playerRace = UserProfilePersistence.Instance.GetPlayerRace(race.ItemId);
            if (playerRace == null)
            {
                HasSuperTrophy.Value = false;
                Binding.ShowTrophy.Value = false;
                SetBestToNeverPlayed();
                return;
            }
            
            HasSuperTrophy.Value = playerRace.HasProScore;

            Binding.ShowTrophy.Value = false;
            if (playerRace.BestPosition == 0 || playerRace.BestPosition > StaticData.NumRacers)
            {
                SetBestToNeverPlayed();
                return;
            }
            
            Binding.BestPositionBinding.Value = playerRace.BestPosition.ToString();
            Binding.PositionSufixBinding.Value = LocalizationManager.GetOrdinalSuffix(playerRace.BestPosition);

            double time = playerRace.BestTime;
            if (double.IsNaN(time))
            {
                // A NaN best time is shown as 500 seconds, which formats as 08'20''00.
                time = 500;
            }
            
            time = Mathf.Clamp((float) time, 0, 9999999);
            var timeSpan = System.TimeSpan.FromSeconds(time);
            // Minutes, seconds and hundredths: 83.456 s gives 01'23''45.
            Binding.BestTime.Value = string.Format("{0:00}'{1:00}''{2:00}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds / 10);

            Binding.BestBarFirst.Value = false;
            Binding.BestBarSecondFifth.Value = false;
            Binding.BestBarSixToNone.Value = false;
                
            if (playerRace.BestPosition == 1)
            {
                Binding.BestBarFirst.Value = true;
                
                Binding.ShowTrophy.Value = true;

                var city = GameItemContainer.Instance.GetGameItem<City>(race.CityId);

                if (playerRace.HasProScore && !city.IsBonus)
                {
                    Binding.ShowTrophy.Value = true;
                    Binding.TrophyColor.Value = _manager.TrophyColorList[3];
                    Binding.TrophySprite.Value = _manager.TrophySpriteList[3];
                }
                else
                {
                    Binding.TrophySprite.Value = _manager.TrophySpriteList[0];
                    Binding.TrophyColor.Value = _manager.TrophyColorList[0];
                }
            }
            else if (playerRace.BestPosition > 1 && playerRace.BestPosition < 6)
            {
                Binding.BestBarSecondFifth.Value = true;

                if (playerRace.BestPosition < 4)
                {
                    Binding.ShowTrophy.Value = true;
                    Binding.TrophyColor.Value = _manager.TrophyColorList[playerRace.BestPosition - 1];
                    // Position 2 or 3 indexes entry 1 or 2 of the manager's trophy lists.
                    Binding.TrophySprite.Value = _manager.TrophySpriteList[playerRace.BestPosition - 1];
                }
            }
            else if (playerRace.BestPosition > 5)
            {
                Binding.BestBarSixToNone.Value = true;
            }
        }

        /// <summary>
        /// Placeholder texts, with the sixth-and-worse bar as the display for a track with no
        /// result.
        /// </summary>
        private void SetBestToNeverPlayed()
        {
            Binding.BestPositionBinding.Value = "-";
            Binding.PositionSufixBinding.Value = "";
            Binding.BestTime.Value = "--' --'' --";
            
            Binding.BestBarFirst.Value = false;
            Binding.BestBarSecondFifth.Value = false;
            Binding.BestBarSixToNone.Value = true;
        }

        /// <summary>
        /// Maps the environment animation to race conditions; the time-of-day sprite is always set,
        /// and the weather icon is hidden when the weather is None.
        /// </summary>
        public void SetWeather()
        {
            RaceConditions raceConditions = _manager.ConditionsMapping.GetCondition(UIData.EnvironmentAnimation);
            Binding.TimeOfDayBinding.Value = _manager.GetTimeOfDaySprite(raceConditions.TimeOfDay);
            if (raceConditions.Weather == EWeather.None)
            {
                Binding.ShowWheaterCondition.Value = false;
                return;
            }
            
            Binding.ShowWheaterCondition.Value = true;
            Binding.WheaterBinding.Value = _manager.GetWeatherSprite(raceConditions.Weather);
        }
        
        /// <summary>
        /// Applies the ghost toggle from the manager or a select event. Turning on with ghosts
        /// loaded focuses the first ghost if this card is selected. Any other case collapses the
        /// list, scrolls it to the top and moves EventSystem selection from one of this card's
        /// ghost buttons back to the card.
        /// </summary>
        void SetGhostEnabled(bool value)
        {
            GhostOn.Value = value;

            if (value && _ghostMetadataList.Count > 0)
            {
                // If we're currently on this item, select the ghost button
                if (IsSelected)
                {
                    SelectGhostAndFocus(0);
                }
            }
            else
            {
                _ghostExpanded = false;
                FocusGhostToggle(0);

                // Deselect any ghost buttons.
                if (EventSystem.current.currentSelectedGameObject != null)
                {
                    var button = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
                    if (GhostCreatedList.Contains(button))
                        EventSystem.current.SetSelectedGameObject(gameObject);
                }
            }

            GhostPanelLegend.Value = LocalizationManager.GetGhostStatusText(value, !HasUnlockedGhost());
        }

        /// <summary>
        /// Applies the last SetNavigation arguments again; does nothing before the first call.
        /// </summary>
        private void RefreshNavigation()
        {
            if(_cachedOthers == null)
                return;
            
            SetNavigation(_cachedIndex, _cachedOthers);
        }

        /// <summary>
        /// Sets explicit navigation for a row of up to three cards: index 0 links right, 1 links
        /// both ways and 2 links left, so index 1 needs at least one sibling and index 2 at least
        /// two. Every ghost button gets the same left and right targets and no up or down links, so
        /// vertical movement among ghosts comes from UpdateScrolling. Any other index logs a
        /// message and leaves the links empty.
        /// </summary>
        public void SetNavigation(int index, List<TrackSelectionViewModel> others)
        {
            _cachedIndex = index;
            _cachedOthers = others;

            var button = GetComponent<Button>();
            var nav = button.navigation;
            nav.mode = Navigation.Mode.Explicit;

            Selectable left = null, right = null;

            switch (index)
            {
                case 0:
                    if (others.Count > 1)
                        right = others[1].GetComponent<Selectable>();
                    nav.selectOnRight = right;
                    break;
                case 1:
                    left = others[0].GetComponent<Selectable>();
                    if (others.Count > 2)
                        right = others[2].GetComponent<Selectable>();
                    nav.selectOnRight = right;
                    nav.selectOnLeft = left;
                    break;
                case 2:
                    left = others[1].GetComponent<Selectable>();
                    nav.selectOnLeft = left;
                    break;
                default:
                    Debug.Log("[Track Selection View Model] Something wrong with Navigation set");
                    break;
            }

            for (int i = 0; i < GhostCreatedList.Count; i++)
            {
                var b = GhostCreatedList[i];
                var n = b.navigation;
                n.mode = Navigation.Mode.Explicit;
                n.selectOnRight = right;
                n.selectOnLeft = left;
                Selectable up = null;
                Selectable bot = null;
                n.selectOnUp = up;
                n.selectOnDown = bot;
                GhostCreatedList[i].navigation = n;
            }
            
            if (_enabledGhostsCount > 0)
            {
                for (int i = 0; i < _enabledGhostsCount; i++)
                {
                    var n2 = GhostCreatedList[i].navigation;
                    n2.mode = Navigation.Mode.Explicit;
                    n2.selectOnRight = right;
                    n2.selectOnLeft = left;
                    Selectable up = null;
                    Selectable bot = null;
                    n2.selectOnUp = up;
                    n2.selectOnDown = bot;
                    GhostCreatedList[i].navigation = n2;
                }
            }

            button.navigation = nav;
        }

        /// <summary>
        /// Scrolls the list at once but moves EventSystem selection one frame later, and only while
        /// the card is selected.
        /// </summary>
        private void SelectGhostAndFocus(int ghostIndex)
        {
            FocusGhostToggle(ghostIndex);

            if (IsSelected)
            {
                EventProxy.InvokeNextFrame(() => 
                {
                    SetSelectedGhostIndex(ghostIndex);
                });
            }
        }

        /// <summary>
        /// IsSelected is checked again because it can change during the frame's delay. Selection
        /// moves only when ghosts are shown, and focusing the last shown ghost starts loading the
        /// next batch.
        /// </summary>
        private void SetSelectedGhostIndex(int ghostIndex)
        {
            if(!IsSelected)
                return;

            if (_enabledGhostsCount > 0)
                EventSystem.current.SetSelectedGameObject(GhostCreatedList[ghostIndex].gameObject);

            if (ghostIndex == _enabledGhostsCount - 1)
            {
                StartCoroutine(LoadGhostInBatches());
            }
        }

        /// <summary>
        /// Moves focus through the ghost list from scroll input. Scrolling down while collapsed
        /// expands and jumps to ghost 1, or ghost 0 when only one is shown with an online banner
        /// up. Scrolling up from ghost 0 while expanded collapses. Otherwise focus moves by the
        /// increment clamped to the shown range: with 5 shown and focus on 4, +1 stays on 4 and
        /// nothing happens.
        /// </summary>
        private void UpdateScrolling()
        {
            if (!_manager.GhostEnabledFromTrack || _enabledGhostsCount == 0)
                return;

            int increment = GetScrollIncrement();
            bool hasMultipleGhosts = _enabledGhostsCount > 1 || (_enabledGhostsCount > 0 && (IsOffline.Value || IsOnlineButNotSignedIn.Value));

            if (increment > 0 && !_ghostExpanded && hasMultipleGhosts)
            {
                _ghostExpanded = true;
                SelectGhostAndFocus(_enabledGhostsCount > 1 ? 1 : 0);
            }
            else if (increment < 0 && _ghostExpanded && _currentSelectedGhost == 0)
            {
                _ghostExpanded = false;
                SelectGhostAndFocus(0);
            }
            else
            {
                int newIndex = Mathf.Clamp(_currentSelectedGhost + increment, 0, _enabledGhostsCount - 1);
                if (newIndex != _currentSelectedGhost)
                    SelectGhostAndFocus(newIndex);
            }
        }

        void Update()
        {
            if (!_isVisible)
                return;

            UpdateScrolling();
        }

        /// <summary>
        /// Records the focused index and tweens the ScrollRect over 0.2 s, where 1 is the top.
        /// Collapsed at index 0 it goes to the top; otherwise it goes to 1 - clamp01((index + 4) /
        /// (count - 1)), so with 10 shown index 2 targets 1 - 6/9 ≈ 0.33 and index 5 reaches the
        /// bottom. With one ghost the float division by zero gives infinity, which clamps to 1 and
        /// targets the bottom. The arrows are updated when the tween ends.
        /// </summary>
        public void FocusGhostToggle(int index)
        {
            _currentSelectedGhost = index;
            if (index == 0 && !_ghostExpanded)
            {
                DOTween.To(() => GhostRect.verticalNormalizedPosition,
                    x => GhostRect.verticalNormalizedPosition = x, 1, 0.2f).OnComplete(ShowArrowsIfNeeded);
            }
            else
            {
                var lerpCoef = Mathf.Clamp01((float) (index + _ghostScrollOffsetTop) / (_enabledGhostsCount + _ghostScrollOffsetTop - _ghostScrollOffsetBottom));
                DOTween
                    .To(() => GhostRect.verticalNormalizedPosition,
                        x => GhostRect.verticalNormalizedPosition = x, 1 - lerpCoef, 0.2f).OnComplete(ShowArrowsIfNeeded);
            }
        }

        /// <summary>
        /// Arrows appear only on the card held in the static selection, and only when more than one
        /// ghost is listed; otherwise both are hidden. The bottom arrow hides when expanded with
        /// focus in the last five entries: with 12 ghosts, index 7 or later. The top arrow hides
        /// when collapsed at 0, shows past 0, and otherwise keeps its state.
        /// </summary>
        void ShowArrowsIfNeeded()
        {
            if (_selectedTrackButton == this && _ghostMetadataList.Count > 1)
            {
                if (_ghostExpanded && _currentSelectedGhost >= _ghostMetadataList.Count - _ghostScrollOffsetBottom)
                {
                    Binding.ArrowBotBinding.Value = false;
                }
                else
                {
                    Binding.ArrowBotBinding.Value = true;
                }
                if (!_ghostExpanded && _currentSelectedGhost == 0)
                {
                    Binding.ArrowTopBinding.Value = false;
                }
                if (_currentSelectedGhost > 0)
                {
                    Binding.ArrowTopBinding.Value = true;
                }
            }
            else
            {
                Binding.ArrowBotBinding.Value = false;
                Binding.ArrowTopBinding.Value = false;
            }
        }

        /// <summary>
        /// After 0.1 s, selects this card in the EventSystem and applies the global ghost flag.
        /// </summary>
        public void SetAsSelectedDelayed()
        {
            EventProxy.InvokeLater(0.1f, InternalSetAsSelectedDelayed, false);
        }

        private void InternalSetAsSelectedDelayed()
        {
            EventSystem.current.SetSelectedGameObject (this.gameObject);
            SetGhostEnabled (StaticData.GhostEnabled);
        }

        /// <summary>
        /// Clears pending triggers named like a Selectable's default animation triggers, so a stale
        /// one does not fire after the next dispatch.
        /// </summary>
        void ResetAllTriggers()
        {
            _animator.ResetTrigger("Normal");
            _animator.ResetTrigger("Highlighted");
            _animator.ResetTrigger("Pressed");
            _animator.ResetTrigger("Disabled");
            _animator.ResetTrigger("Selected");
        }

        /// <summary>
        /// Draws the race's minimap points into the white line with the race's rotation, distance,
        /// finish-line percentage and height multiplier.
        /// </summary>
        private void BuildMiniMap(Race raceData)
        {
            MinimapManager.
                SetupTrackRenderer(MiniMap, 
                raceData.MinimapPoints, 
                (float)raceData.MinimapRotation, 
                raceData.RaceDistance, new Vector2(300, 190), 
                (float)raceData.FinishLinePercentage, UseZAxisInMiniMap, 
                raceData.MiniMapHeightMultiplier, true);
        }

        /// <summary>
        /// Draws the shadow from the lowest-z points of the same minimap data, with the same
        /// parameters as the white line.
        /// </summary>
        private void BuildShadow(Race raceData)
        {
            MinimapManager.
                SetupTrackRenderer(MiniMapShadow,
                MinimapManager.GetLowestZPoints(raceData.MinimapPoints),
                (float)raceData.MinimapRotation, 
                raceData.RaceDistance, new Vector2(300, 190),
                (float)raceData.FinishLinePercentage, UseZAxisInMiniMap, 
                raceData.MiniMapHeightMultiplier, true);
        }
        
        /// <summary>
        /// Moves both lines to the original position plus the race's pivot adjust. Running tweens
        /// are killed first so two tweens never drive the same transform.
        /// </summary>
        public void ApplyMiniMapPivotAdjust()
        {
            var localPosition = _miniMapOriginalPosition;
            localPosition.x += CurrentRace.XPivotAdjust;
            localPosition.y += CurrentRace.YPivotAdjust;

            if (_miniMapPositionTween != null)
            {
                _miniMapPositionTween.Kill();
            }

            if (_shadowPositionTween != null)
            {
                _shadowPositionTween.Kill();
            }
            _miniMapPositionTween = MiniMap.transform.DOLocalMove(localPosition, 0.2f);
            _shadowPositionTween = MiniMapShadow.transform.DOLocalMove(localPosition, 0.2f);
        }
        
        /// <summary>
        /// Tweens both lines back to the original position, killing running tweens first.
        /// </summary>
        public void ResetMiniMapPivotAdjust()
        {
            if (_miniMapPositionTween != null)
            {
                _miniMapPositionTween.Kill();
            }
            if (_shadowPositionTween != null)
            {
                _shadowPositionTween.Kill();
            }
            _miniMapPositionTween = MiniMap.transform.DOLocalMove(_miniMapOriginalPosition, 0.2f);
            _shadowPositionTween = MiniMapShadow.transform.DOLocalMove(_miniMapOriginalPosition, 0.2f);
        }
        
        /// <summary>
        /// Rebuilds only the white line, picking up a changed UseZAxisInMiniMap.
        /// </summary>
        public void UpdateTrackZAxis()
        {
            BuildMiniMap(CurrentRace);
        }
        
        public void DisableAllArrows()
        {
            Binding.ArrowTopBinding.Value = false;
            Binding.ArrowBotBinding.Value = false;
        }

        /// <summary>
        /// Handles to the running position tweens, kept so they can be killed before a new one
        /// starts.
        /// </summary>
        Tween _miniMapPositionTween; 
        Tween _shadowPositionTween; 

        /// <summary>
        /// Shared by all cards: the card that last handled a select. HandleSelect sets it and Hide
        /// clears it.
        /// </summary>
        static TrackSelectionViewModel _selectedTrackButton;

        /// <summary>
        /// Sets the lock bool on the binding only once the Animator reports it is initialized.
        /// </summary>
        private void SetBlockedTrigger()
        {
            EventProxy.StartCoroutine(WaitAnimatorToSetBool(Binding.IsLocked, true));
        }

        /// <summary>
        /// Also returns the minimap to its unadjusted position.
        /// </summary>
        private void SetUnlockedTrigger()
        {
            EventProxy.StartCoroutine(WaitAnimatorToSetBool(Binding.IsLocked, false));
            ResetMiniMapPivotAdjust();
        }

        /// <summary>
        /// Returns the card to its idle look: arrows off, lock state applied again when blocked,
        /// Button enabled, minimap reset, and selection and expansion cleared.
        /// </summary>
        public void SetNormalAnimation()
        {
            ResetAllTriggers();
            DisableAllArrows();

            if (_isBlocked)
            {
                SetBlockedTrigger();
            }

            GetComponent<Button>().enabled = true;
            Binding.SetNormalTrigger.Dispatch();

            ResetMiniMapPivotAdjust();
            IsSelected = false;
            _ghostExpanded = false;
        }

        /// <summary>
        /// Highlights the card and marks it selected, with the list collapsed.
        /// </summary>
        public void SetHighlightAnimation()
        {
            ResetAllTriggers();
            Binding.SetHighlighted.Dispatch();
            ShowArrowsIfNeeded();
            
            IsSelected = true;
            _ghostExpanded = false;
        }

        public void SetBlockedTrack()
        {
            _isBlocked = true;
            SetBlockedTrigger();
        }

        public void SetUnlockedTrack()
        {
            _isBlocked = false;
            SetUnlockedTrigger();
        }

        /// <summary>
        /// Waits until the Animator reports it is initialized, then dispatches the signal.
        /// </summary>
        private IEnumerator WaitAnimatorToDispatch(Signal signal)
        {
            while (!GetComponent<Animator>().isInitialized)
            {
                yield return null;
            }

            signal.Dispatch();
        }

        /// <summary>
        /// Waits the same way, then writes the bool binding.
        /// </summary>
        private IEnumerator WaitAnimatorToSetBool(TrackSelectionModelBinding.BindingProp<bool> prop, bool val)
        {
            while (!GetComponent<Animator>().isInitialized)
            {
                yield return null;
            }

            prop.Value = val;
        }

        #region Game Events

        /// <summary>
        /// Sets the arrows from the list's scroll position. Near the bottom (below 0.01) the bottom
        /// arrow hides; near the top (above 0.99) the top arrow hides. With more than one ghost
        /// shown, positions below 0.9 show the top arrow and above 0.1 show the bottom one: at 0.5
        /// both show, and at 0.95 only the bottom one does.
        /// </summary>
        public void HandleScroll()
        {
            if(System.Math.Abs(GhostRect.verticalNormalizedPosition) < 0.01f)
            {
                Binding.ArrowBotBinding.Value = false;
            }

            if(GhostRect.verticalNormalizedPosition > 0.99f)
            {
                Binding.ArrowTopBinding.Value = false;
            }

            if (_enabledGhostsCount > 1)
            {
                if (GhostRect.verticalNormalizedPosition < 0.9f)
                {
                    Binding.ArrowTopBinding.Value = true;
                }

                if (GhostRect.verticalNormalizedPosition > 0.1f)
                {
                    Binding.ArrowBotBinding.Value = true;
                }
            }
        }

        public void HandleMouseOver()
        {
            SelectionHelper.Select(gameObject);
        }
        
        /// <summary>
        /// Makes this the selected card: the previous one unloads its extra ghosts, even when it is
        /// this card. The manager then deselects the others, and the track's ghost availability is
        /// passed to the manager before the legend is updated.
        /// </summary>
        public void HandleSelect()
        {
            if(_selectedTrackButton != null)
                _selectedTrackButton.Deselect();
            
            _selectedTrackButton = this;
            ApplyMiniMapPivotAdjust();
            
            _manager.DeselectAllBut(this);

            SetHighlightAnimation();
            _manager.ToggleGhostFromTrack(HasUnlockedGhost());

            GhostPanelLegend.Value = LocalizationManager.GetGhostStatusText(_manager.GhostEnabledFromTrack, !HasUnlockedGhost());
        }   

        public void Deselect ()
        {
            StartCoroutine(UnloadGhosts());
        }
        
        public void HandleDeselect()
        {
        }

        public void HandleDisabled()
        {
            ResetAllTriggers();
            Binding.SetDisabledTrigger.Dispatch();
        }

        /// <summary>
        /// Tweens the list to the top over 0.3 s and focuses index 0, without changing the expanded
        /// state.
        /// </summary>
        public void ResetGhostSlider()
        {
            DOTween.To(() => GhostRect.verticalNormalizedPosition,
                x => GhostRect.verticalNormalizedPosition = x, 1, 0.3f);

            _currentSelectedGhost = 0;
        }

        /// <summary>
        /// Lists each race in CompetitionUnlocks.UnlockedRaceIds as "Race (Cup &gt; City N)" in a
        /// popup. N is the number after the last underscore of the race id, so an id ending in "_3"
        /// adds " 3". int.Parse throws FormatException when that suffix is not numeric.
        /// </summary>
        void ShowTrackLockedPopup()
        {
            StringBuilder stb = new StringBuilder();

            foreach (string item in CompetitionUnlocks.UnlockedRaceIds)
            {
                Race race = GameItemContainer.Instance.GetGameItem<Race>(item);
                City city = GameItemContainer.Instance.GetGameItem<City>(race.CityId);
                Cup cup = GameItemContainer.Instance.GetGameItem<Cup>(city.CupId);

                string cupName = LocalizationManager.GetCupName(cup);
                string cityName = LocalizationManager.GetCityName(city);
                string raceName = LocalizationManager.GetRaceName(race);

                stb.AppendFormat("{2} ({0} > {1}", cupName, cityName, raceName);

                int lastPrefixIndex = race.ItemId.LastIndexOf("_", System.StringComparison.Ordinal);
                if (lastPrefixIndex > 0)
                {                
                    int raceMidOrEnd = int.Parse (race.ItemId.Substring (lastPrefixIndex + 1));
                    stb.AppendFormat(" {0}", raceMidOrEnd);
                }
                stb.AppendLine(")");
            }

            UIStateManager.ShowGenericPopup(EPopupType.TrackNotAvailable, stb);
        }

        /// <summary>
        /// Acts only when the top UI layer is 0. The selected trigger fires even for blocked
        /// tracks, which then return, as they do during an unlock event. The focused ghost's
        /// metadata is passed on only when ghosts are on globally and for this track and at least
        /// one is listed. The race index is stored and the track cached before car selection opens.
        /// </summary>
        public void HandlePressed()
        {
            if (UIStateManager.GetTopActiveLayer() != 0)
            {
                return;
            }

            ResetAllTriggers();
            Binding.SetSelectedTrigger.Dispatch();

            if (_isBlocked)
            {
                return;
            }

            if (CampaignProgressController.IsPlayingUnlockEvent)
            {
                return;
            }
            
            if (StaticData.GhostEnabled && _manager.GhostEnabledFromTrack && _ghostMetadataList.Count > 0)
            {
                StaticData.ReplayMetadata = _ghostMetadataList[_currentSelectedGhost];
                StaticData.HasReplayData = true;
            }
            else
            {
                StaticData.HasReplayData = false;
            }

            StaticData.LastSelectedRaceIndex = _index;

            LoadingManager.Instance.CacheTrack(CurrentRace.ItemId);

            UIStateManager.ShowCarSelection();
        }

        #endregion Game Events

        #region Gizmos

        /// <summary>
        /// Draws the white line's axes and its parent's position and axes in the editor scene view.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawRay(MiniMap.transform.position, MiniMap.transform.right);

            Gizmos.color = Color.green;
            Gizmos.DrawRay(MiniMap.transform.position, MiniMap.transform.up);

            Gizmos.color = Color.magenta;
            Gizmos.DrawSphere(MiniMap.transform.parent.position, 0.05f);
            Gizmos.DrawRay(MiniMap.transform.parent.position, MiniMap.transform.parent.up);
            Gizmos.DrawRay(MiniMap.transform.parent.position, -MiniMap.transform.parent.up);
            Gizmos.DrawRay(MiniMap.transform.parent.position, MiniMap.transform.parent.right);
            Gizmos.DrawRay(MiniMap.transform.parent.position, -MiniMap.transform.parent.right);
        }

        #endregion Gizmos

        /// <summary>
        /// Applies the global ghost flag each time the EventSystem selects this card.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            SetGhostEnabled(StaticData.GhostEnabled);
        }
    }
}
