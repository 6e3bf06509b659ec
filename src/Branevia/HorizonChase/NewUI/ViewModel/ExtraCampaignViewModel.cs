/*
 * Drives the race-selection screen of an extra campaign. It fills data bindings with the chosen
 * race's city, name, mode, trophy, coins, difficulty, laps, distance, weather and time-of-day
 * icons, draws the track minimap and its shadow, and lists online replay ghosts that can race
 * alongside the player. PreLoad clones a pool of ghost buttons and gathers the difficulty
 * bindings. OnEnable subscribes to network and layer events and loads the current race through
 * SetCurrentRace, and OnDisable removes those subscriptions. Each race change or ghost filter
 * change restarts a coroutine that fetches replay metadata and fills the button pool, while Update
 * turns player input into filter switches and ghost selection that PlayRace hands to StaticData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.HorizonChase.Replay;
using Branevia.HorizonChase.Replay.Platform;
using Branevia.Messaging;
using Branevia.HorizonChase.LiveTrials;
using Branevia.UI.MVVM;
using Branevia.Util;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.game.race.ui;
using DG.Tweening;
using JetBrains.Annotations;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Branevia.HorizonChase.Replay.Util;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    /// <summary>
    /// Public fields are scene-assigned bindings and components; the private fields hold the
    /// selection state shared by the ghost list, scrolling and PlayRace.
    /// </summary>
    public class ExtraCampaignViewModel : SingletonViewModel<ExtraCampaignViewModel>
    {
        public PropertyBinding<string> RaceCity;
        public PropertyBinding<string> RaceName;
        public PropertyBinding<string> RaceModeName;
        public PropertyBinding<Texture2D> LiveTrialModeSprite;
        public PropertyBinding<string> RaceDistance;
        public PropertyBinding<string> RaceLaps;
        public PropertyBinding<bool> HasTrophy;
        public PropertyBinding<string> CoinScore;
        public PropertyBinding<string> TotalScore;
        public PropertyBinding<bool> IsOnline;
        public PropertyBinding<bool> NetworkError;
        public PropertyBinding<bool> IsOnlineRestricted;
        public PropertyBinding<string> RaceUnlockCondition;
        /// <summary>
        /// Holds Difficulty1 to Difficulty5 in order, built in PreLoad; SetCurrentRace sets exactly
        /// one of them true, at the race's difficulty minus one.
        /// </summary>
        public PropertyBinding<bool>[] DifficultyList;



        public PropertyBinding<bool> Difficulty1;
        public PropertyBinding<bool> Difficulty2;
        public PropertyBinding<bool> Difficulty3;
        public PropertyBinding<bool> Difficulty4;
        public PropertyBinding<bool> Difficulty5;
        public PropertyBinding<float> ProgressFillBar;
        public PropertyBinding<List<string>> RaceDescription;
        public PropertyBinding<bool> RaceIsLocked;
        public PropertyBinding<Signal> RaceChanged;
        public PropertyBinding<InputButton> ShowFriendsButtonBinding;
        public PropertyBinding<InputButton> ShowGlobalButtonBinding;
        public PropertyBinding<bool> GhostEnabled;
        public PropertyBinding<string> GhostBlockedUser;
        public PropertyBinding<bool> GhostLoading;
        public PropertyBinding<bool> FriendsOn;
        public PropertyBinding<bool> GlobalOn;

        public PropertyBinding<bool> ShowWeather;
        public PropertyBinding<Sprite> WeatherIcon;
        public PropertyBinding<Sprite> TimeOfDayIcon;

        [Header("Minimap")]
        public RectTransform MiniMapParent;
        public LineRenderer MiniMap;
        /// <summary>
        /// Passed only to the main minimap; the shadow is always built with this off.
        /// </summary>
        public bool UseZAxisInMiniMap;
        public LineRenderer MiniMapShadow;

        [Header("Ghost")]
        public InputButton ShowFriendsButton;
        public InputButton ShowGlobalButton;
        public InputButton ShowFriendsButtonSecondary;
        public InputButton ShowGlobalButtonSecondary;
        public ScrollRect GhostRect;
        public GhostSelectionButton GhostTemplate;
        /// <summary>
        /// Pool of cloned ghost buttons filled in PreLoad; entry i shows _ghostMetadataList[i], so
        /// one index addresses both lists.
        /// </summary>
        public List<GhostSelectionButton> GhostCreatedList;
        /// <summary>
        /// Marker placed between entries where leaderboard positions skip; it is shown at most once
        /// per load.
        /// </summary>
        public GameObject Ellipsis;

        /// <summary>
        /// Unscaled seconds before a held scroll repeats, then the gap between repeats; see
        /// GetScrollIncrement.
        /// </summary>
        public float ScrollRepeatDelay = 0.6f;
        public float ScrollRepeatInterval = 0.1f;

        /// <summary>
        /// Base local position for the minimap and its shadow; pivot offsets are added to this
        /// value, not to the current position, so repeated adjustments do not accumulate.
        /// </summary>
        private Vector3 _miniMapOriginalPosition;
        /// <summary>
        /// Ghost replays from the latest completed fetch, in the order returned; PlayRace picks
        /// from it by _currentSelectedGhost.
        /// </summary>
        private readonly List<ReplayMetadata> _ghostMetadataList = new List<ReplayMetadata>();
        private LiveTrialsRace _currentRace;

        public RectTransform PrizeFillBar;
        public RectTransform PrizeFillBarTop;
        private float _progressFillLastValue;
        private int _progressLastScore;
        public PropertyBinding<bool> HasPrize;
        [SerializeField] private Texture2D[] _difficultyImages;

        private Race _currentRaceItem;
        private Tween _miniMapPositionTween;
        private Tween _shadowPositionTween;
        /// <summary>
        /// Index of the highlighted ghost, used for both the button pool and _ghostMetadataList.
        /// </summary>
        private int _currentSelectedGhost;
        /// <summary>
        /// Number of buttons filled so far in the current load; it bounds scrolling and the
        /// scroll-position formula in FocusGhostToggle.
        /// </summary>
        private int _enabledGhostsCount;
        /// <summary>
        /// Number of ghosts requested per fetch; the button pool is created six larger.
        /// </summary>
        private const int _ghostCount = 50;
        /// <summary>
        /// Running ghost-loading coroutine, kept so a new load can stop the old one; set to null
        /// when a load completes.
        /// </summary>
        private Coroutine _showGhostsRoutine;
        private ExtraCampaignGameModeData _gameModeData;
        private OnlineRestrictionLabel _onlineRestrictionLabel;

        /// <summary>
        /// Countdown in unscaled seconds until the next allowed scroll step.
        /// </summary>
        private float _currentScrollTimer;
        /// <summary>
        /// Raw scroll value from the previous frame, used to detect a fresh press or a change of
        /// direction.
        /// </summary>
        private float _lastScrollInput;
        /// <summary>
        /// Scroll position captured in Update and written back in LateUpdate.
        /// </summary>
        private float _normalizedVertical;

        /// <summary>
        /// Reads the mode data from StaticData on first use; the as-cast leaves it null if the
        /// current mode data is another type, and a later read tries again.
        /// </summary>
        private ExtraCampaignGameModeData GameModeData
        {
            get
            {
                if (_gameModeData == null)
                {
                    _gameModeData = StaticData.GameModeData as ExtraCampaignGameModeData;
                }

                return _gameModeData;
            }
            set
            {
                _gameModeData = value;
            }
        }

        public Texture2D CopperTrophy;
        public Texture2D SilverTrophy;
        public Texture2D GoldTrophy;
        public Texture2D SuperTrophy;
        public PropertyBinding<Texture2D> TrophyImage;

        public ExtraCampaignViewModel() : base()
        {
        }

        public void Start()
        {
            // Captured before any pivot adjustment, since ApplyMiniMapPivotAdjust offsets from
            // this value.
            _miniMapOriginalPosition = MiniMap.transform.localPosition;
            // May be null when no such label is a child; Update checks for that before reading it.
            _onlineRestrictionLabel = GetComponentInChildren<OnlineRestrictionLabel>();
        }

        public override void PreLoad()
        {
            base.PreLoad();

            // Creates _ghostCount + 6 clones, 56 buttons, as siblings of the template; sibling
            // index i keeps them in creation order.
            for (int i = 0; i < _ghostCount + 6; i++)
            {
                GhostSelectionButton newButton = Instantiate(GhostTemplate, GhostTemplate.transform.parent);
                newButton.name += " " + i;
                newButton.transform.SetSiblingIndex(i);
                GhostCreatedList.Add(newButton);
            }

            // SetCurrentRace indexes this array, so it has to exist before a race is shown.
            DifficultyList = new PropertyBinding<bool>[]
            {
                Difficulty1,
                Difficulty2,
                Difficulty3,
                Difficulty4,
                Difficulty5,
            };

            // The template itself stays hidden, so only clones appear in the list.
            GhostTemplate.gameObject.SetActive(false);
        }

        public void OnEnable()
        {
            // Each handler added here is removed in OnDisable; the pairs have to stay matched.
            InputHandler.Instance.OnPlayerListChanged += RefreshNetworkError;
            InputHandler.Instance.Platform.OnOnlineStatusChanged += RefreshNetworkError;
            InputHandler.Instance.Platform.OnNetworkAvailabilityStatusChanged += RefreshNetworkError;

            ShowFriendsButtonBinding.Value = ShowFriendsButton;
            ShowGlobalButtonBinding.Value = ShowGlobalButton;

            // Hard cast: mode data of another type throws here instead of becoming null.
            GameModeData = (ExtraCampaignGameModeData) StaticData.GameModeData;

            if (GameModeData != null)
            {
                // force bypasses the same-index early return, so every race binding is filled each
                // time the screen is enabled.
                SetCurrentRace(GameModeData.CurrentRaceIndex, true);
            }

            if (UserProfilePersistence.Instance.UserProfile.GhostEnabled)
            {
                EnableGhost();
            }
            else
            {
                DisableGhost();
            }

            // Restores the saved filter before RefreshGhosts reads it.
            StaticData.GhostFilter = UserProfilePersistence.Instance.UserProfile.GhostFilter;

            // SetCurrentRace above already started a load; this call stops it and starts again
            // with the restored filter.
            RefreshGhosts();

            UIStateManager.OnAfterDisableLayer += UiStateManagerOnAfterDisableLayer;

            var hasPrize = GameModeData.Data.Configuration.HasPrize();
            HasPrize.Value = hasPrize;
            
            StartCoroutine(AttemptToGiveSkinPrize());
        }

        /// <summary>
        /// When an overlay layer closes, the key prompts are refreshed once no layer is on top; the
        /// int argument is not used.
        /// </summary>
        private void UiStateManagerOnAfterDisableLayer(int obj)
        {
            RefreshGhostKeys();
            RefreshPrizeKey();
        }

        /// <summary>
        /// Awards prize skins from saved results: waits until no overlay is on top plus 0.3 s, then
        /// walks the campaign's races. The first race with a prize skin not yet owned and a best
        /// position of 1 gets that skin, and the unlock screen opens.
        /// </summary>
        private IEnumerator AttemptToGiveSkinPrize()
        {
            yield return new WaitUntil(() => UIStateManager.GetTopActiveLayer() == 0);

            yield return new WaitForSeconds(0.3f);
            var superTrophyRacesCount = 0;
            foreach (var race in ExtraCampaignGameModeData.GetInstance().RaceList)
            {
                var raceData = UserProfilePersistence.Instance.UserProfile.GetExtraCampaignSaveData(ExtraCampaignGameModeData.GetInstance().SelectedCampaign).GetRaceData(race.RaceItemId);
                var raceItem = GameItemContainer.Instance.GetGameItem<Race>(race.RaceItemId);


                // Counted here as a super trophy when the race was won and all coins were
                // collected, e.g. 30 of 30 coins counts and 29 of 30 does not.
                if (raceData.BestPosition == 1 && raceData.CoinsCollected >= raceItem.NumberOfCoins)
                {
                    Debug.Log("Has Super Trophy in: " + race.RaceName);
                    superTrophyRacesCount++;
                }

                if (!string.IsNullOrEmpty(race.PrizeSkin))
                {
                    var alreadyUnlocked = UserProfilePersistence.Instance.UserProfile.CloudData.UnlockedSkins.Find(x => x.SkinId == race.PrizeSkin);
                    // Skins already in the cloud data are skipped, so a skin is added only once.
                    if (alreadyUnlocked != null)
                        continue;

                    if (raceData.BestPosition == 1)
                    {
                        //give skin!
                        
                        var utcNow = DateTime.UtcNow;
                        System.DateTime epochTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                        // Unlock time in seconds since the Unix epoch, truncated to whole seconds
                        // by the long cast below.
                        var actualtime = (utcNow.ToUniversalTime() - epochTime).TotalSeconds;
 
		                var unlockedSkin = new UnlockableSkin(race.PrizeSkin, (long) actualtime);
		                UserProfilePersistence.Instance.UserProfile.CloudData.UnlockedSkins.Add(unlockedSkin);
		                Debug.Log("[LiveTrialsMainTrackViewModel] Awarding Prize: "+unlockedSkin.SkinId);
		                // Committed locally, then saved to cloud, before the unlock screen is
		                // opened.
		                UserProfilePersistence.Instance.CommitProfile();

		                BraneviaCloudData.SaveToCloud();
		                
		                SingletonViewModel<RewardsNewSkinViewModel>.Instance.SetupNextCarAndSkin(true, "summer",unlockedSkin.SkinId);
                        UIStateManager.ChangeState("UNLOCK_SKIN");
                        
                        // At most one per-race skin is awarded per run; the break also ends the
                        // super-trophy count for this run.
                        break;
                    }
                    
                }
            }
            
            // Requires a super trophy on every race in the list; with an empty list the count of 0
            // already matches.
            if (superTrophyRacesCount >= ExtraCampaignGameModeData.GetInstance().RaceList.Count)
            {
                var alreadyUnlocked = UserProfilePersistence.Instance.UserProfile.CloudData.UnlockedSkins.Find(x => x.SkinId == "summer_c2");
                if (alreadyUnlocked == null)
                {
                    var utcNow = DateTime.UtcNow;
                    System.DateTime epochTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                    var actualtime = (utcNow.ToUniversalTime() - epochTime).TotalSeconds;
 
                    var unlockedSkin = new UnlockableSkin("summer_c2", (long) actualtime);
                    UserProfilePersistence.Instance.UserProfile.CloudData.UnlockedSkins.Add(unlockedSkin);
                    Debug.Log("[LiveTrialsMainTrackViewModel] Awarding Prize: "+unlockedSkin.SkinId);
                    UserProfilePersistence.Instance.CommitProfile();

                    BraneviaCloudData.SaveToCloud();
		                
                    SingletonViewModel<RewardsNewSkinViewModel>.Instance.SetupNextCarAndSkin(true, "summer",unlockedSkin.SkinId);
                    UIStateManager.ChangeState("UNLOCK_SKIN");
                }
            }
        }

        private void GivePrize()
        {
            
        }

        public void OnDisable()
        {
            InputHandler.Instance.OnPlayerListChanged -= RefreshNetworkError;
            InputHandler.Instance.Platform.OnOnlineStatusChanged -= RefreshNetworkError;
            InputHandler.Instance.Platform.OnNetworkAvailabilityStatusChanged -= RefreshNetworkError;
            UIStateManager.OnAfterDisableLayer -= UiStateManagerOnAfterDisableLayer;
        }

        /// <summary>
        /// Restarts the ghost load for the current race and filter; the rookie campaign skips it
        /// entirely and leaves the list as it was.
        /// </summary>
        private void RefreshGhosts()
        {
            if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign && ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign)
            {
                return;
            }

            // Stopping the running load keeps two loads from filling the same buttons at once.
            if(_showGhostsRoutine != null)
                StopCoroutine(_showGhostsRoutine);

            // Filter toggles are updated only when network features are usable; otherwise they
            // keep their last values.
            IsOnline.Value = InputHandler.Instance.Platform.CanUseNetworkFeatures;
            if (IsOnline.Value)
            {
                FriendsOn.Value = StaticData.GhostFilter == EOnlineUserFilter.Friends;
                GlobalOn.Value = StaticData.GhostFilter == EOnlineUserFilter.Global;
            }

            _showGhostsRoutine = StartCoroutine(ShowGhostsRoutine());
        }

        /// <summary>
        /// Selects index and scrolls it into view: the first five entries keep the list at the top,
        /// and later ones map linearly, e.g. with 50 ghosts index 25 gives (25 - 5) / 40 = 0.5. The
        /// list tweens to 1 - pos over 0.2 s, because a ScrollRect's normalized position of 1 is
        /// the top.
        /// </summary>
        void FocusGhostToggle(int index)
        {
            _currentSelectedGhost = index;
            float pos = Mathf.Clamp01((index - 5) / (_enabledGhostsCount - 10f));

            DOTween.To(() => GhostRect.verticalNormalizedPosition, x => GhostRect.verticalNormalizedPosition = x,
                1 - pos, 0.2f);
        }

        /// <summary>
        /// Reports an error only when network features are allowed but the platform reports being
        /// offline.
        /// </summary>
        private void RefreshNetworkError()
        {
            NetworkError.Value = InputHandler.Instance.Platform.CanUseNetworkFeatures &&
                                 !InputHandler.Instance.Platform.IsOnline;
        }

        /// <summary>
        /// The highlight is forced on the next frame rather than immediately.
        /// </summary>
        private void SelectGhostAndFocus(int ghostIndex)
        {
            FocusGhostToggle(ghostIndex);
            SelectionHelper.Select(GhostCreatedList[ghostIndex].gameObject);
            EventProxy.InvokeNextFrame(GhostCreatedList[ghostIndex].ForceHighlight);
        }

        /// <summary>
        /// Loads ghosts: resets the selection, hides all buttons, marks loading, waits one frame,
        /// then requests replay metadata and waits for its callback. The results fill the buttons
        /// in order, an ellipsis marks the first gap in leaderboard positions, and loading clears
        /// once every shown entry is placed.
        /// </summary>
        private IEnumerator ShowGhostsRoutine()
        {
            SelectGhostAndFocus(0);

            for (var i = 0; i < GhostCreatedList.Count; i++)
            {
                GhostSelectionButton t = GhostCreatedList[i].GetComponent<GhostSelectionButton>();
                t.Hide();
            }
            Ellipsis.SetActive(false);

            GhostLoading.Value = true;

            yield return null;

            var resultsList = new List<ReplayMetadata>();
            var resultsDone = false;
            // Passes the filter, season, race index, 1 and _ghostCount; the callback only flags
            // completion, and the entries arrive in resultsList.
            ReplayManager.Platform.GetMetadata(StaticData.GhostFilter, GameModeData.Data.Configuration.SeasonId, GameModeData.CurrentRaceIndex,
                1, _ghostCount,
                res => resultsDone = true,
                resultsList);

            // If the callback never fires, the routine waits here until the next RefreshGhosts
            // stops it.
            yield return new WaitUntil(() => resultsDone);

            RefreshNetworkError();

            // Replaced only after the fetch returns, so PlayRace still sees the previous list
            // while a load is pending.
            _ghostMetadataList.Clear();
            _ghostMetadataList.AddRange(resultsList);

            _enabledGhostsCount = 0;

            // Results beyond the pool size are not shown.
            int countToShow = Mathf.Min(_ghostMetadataList.Count, GhostCreatedList.Count);
            int lastPosition = -1;
            int entryIndex = 0;

            for (var i = 0; i < countToShow; i++)
            {
                var ghostToggle = GhostCreatedList[i];
                ghostToggle.Show();
                ghostToggle.gameObject.SetActive(true);

                ReplayMetadata metadata = _ghostMetadataList[i];
                ghostToggle.SetData(metadata, metadata.PositionAtLeaderboard);

                int index = i;
                // Copy of i, so each button's action captures its own index.
                ghostToggle.SetAction(() => FocusGhostToggle(index));
                
                // The ellipsis goes before the first entry whose position is more than one past
                // the previous entry, e.g. positions 1, 2, 3, 48 put it between 3 and 48;
                // lastPosition > 0 keeps it from appearing before the first entry.
                if(!Ellipsis.activeSelf)
                    if(lastPosition > 0 && lastPosition < metadata.PositionAtLeaderboard - 1)
                    {
                        Ellipsis.SetActive(true);
                        Ellipsis.transform.SetSiblingIndex(entryIndex++);
                    }
                
                lastPosition = metadata.PositionAtLeaderboard;
                
                // entryIndex, not i, sets the order, so an inserted ellipsis shifts later entries
                // down by one.
                ghostToggle.transform.SetSiblingIndex(entryIndex++);

                // After the first 13 entries, one entry is placed per frame to spread the work.
                if (i > 12)
                {
                    yield return null;
                }

                // Counted after placement, so scrolling during a load reaches only entries already
                // shown.
                _enabledGhostsCount++;
            }

            GhostLoading.Value = false;
            // Selection returns to the first ghost once all entries are placed.
            SelectGhostAndFocus(0);
            _showGhostsRoutine = null;
        }

        /// <summary>
        /// Fills every race binding for the race at index in the configuration's race list and
        /// stores index as the current race. A call with the current index returns early unless
        /// force is set. The race item and city are found by id, and the ghost list is reloaded at
        /// the end.
        /// </summary>
        public void SetCurrentRace(int index, bool force = false)
        {
            GameModeData = (ExtraCampaignGameModeData)StaticData.GameModeData;
            if (GameModeData.CurrentRaceIndex == index && !force)
            {
                return;
            }

            GameModeData.CurrentRaceIndex = index;
            _currentRace = GameModeData.Data.Configuration.RaceList[index];
            _currentRaceItem = GameItemContainer.Instance.GetRacesList()
                .Find(t => string.Equals(t.ItemId, _currentRace.RaceItemId));
            City city = GameItemContainer.Instance.GetCitiesList()
                .Find(t => string.Equals(t.ItemId, _currentRaceItem.CityId));

            RaceCity.Value = LocalizationManager.GetCityName(city);
            RaceName.Value = TextLocalization.Localize(_currentRace.RaceName);
            RaceModeName.Value = TextLocalization.Localize(_currentRace.RaceModeName);
            RaceIsLocked.Value = !ExtraCampaignSaveData.IsRaceUnlocked(_currentRace.RaceItemId);

            ExtraCampaignSaveData.ExtraCampaignRaceSaveData raceData = UserProfilePersistence.Instance.UserProfile.GetExtraCampaignSaveData(ExtraCampaignGameModeData.GetInstance().SelectedCampaign).GetRaceData(_currentRace.RaceItemId);
            // Best positions 1 to 3 earn a trophy; a stored super trophy takes priority over the
            // position image.
            HasTrophy.Value = raceData.BestPosition <= 3;
            // Rich-text markup: collected coins in white, then a slash and the race's coin total
            // in grey.
            CoinScore.Value =
                "<color=#ffffff>" + raceData.CoinsCollected + "</color>" +
                "<color=#a1aab3>" + "/" + _currentRaceItem.NumberOfCoins +
                "</color>";

            if (HasTrophy.Value && raceData.HasSuperTrophy)
            {
                TrophyImage.Value = SuperTrophy;
            }
            else if (HasTrophy.Value)
            {
                switch (raceData.BestPosition)
                {
                    case 1:
                        TrophyImage.Value = GoldTrophy;
                        break;

                    case 2:
                        TrophyImage.Value = SilverTrophy;
                        break;

                    case 3:
                        TrophyImage.Value = CopperTrophy;
                        break;
                        
                    // Reached for positions at or below 3 other than 1 to 3, such as 0; the
                    // previous image stays.
                    default:
                        Debug.Log("Not expected trophy");
                        break;
                }
            }

            for (int i = 0; i < DifficultyList.Length; i++)
            {
                DifficultyList[i].Value = false;
            }

            // Difficulty is 1-based and has to be 1 to 5 to index the five bindings.
            DifficultyList[_currentRace.Difficulty - 1].Value = true;

            // The campaign race may override the track's default lap count.
            int numberOfLaps = _currentRace.EditNumberOfLaps ? _currentRace.NumberOfLaps : _currentRaceItem.NumberOfLaps;

            if (RaceIsLocked.Value)
            {
                // The condition text comes from GameModeData.SelectedLiveTrialRace, not from
                // _currentRace.
                RaceUnlockCondition.Value = LocalizationManager.GetLiveTrialsRaceUnlockConditions(GameModeData.SelectedLiveTrialRace.UnlockCondition);
            }

            // The singular key is used for one lap or fewer.
            string lapsKey = numberOfLaps > 1 ? "laps" : "lap";
            RaceLaps.Value = numberOfLaps + " " + TextLocalization.Localize(lapsKey);

            // e.g. a RaceDistance of 8000 gives 8, shown as kilometres, or 8 / 1.6 = 5 miles.
            float finalDistance = _currentRaceItem.RaceDistance / 1000;
            string distanceUnit;

            if (UserProfilePersistence.Instance.UserProfile.FavoriteSpeedUnity.Equals(SpeedConverterUtils.SpeedUnity.KilometersPerHour))
            {
                distanceUnit = TextLocalization.Localize("kilometers_abbreviation");
            }
            else
            {
                finalDistance /= 1.60f;
                distanceUnit = TextLocalization.Localize("miles_abbreviation");
            }

            // Signal created on first use and dispatched on every race change.
            if (RaceChanged.Value == null)
            {
                RaceChanged.Value = new Signal();
            }

            RaceChanged.Value.Dispatch();

            if (RaceDescription.Value == null)
            {
                RaceDescription.Value = new List<string>();
            }

            // The same list instance is refilled, so listeners are notified explicitly below
            // rather than through a new Value.
            RaceDescription.Value.Clear();
            RaceDescription.Value.AddRange(_currentRace.RaceDescriptions.Select(TextLocalization.Localize));
            RaceDescription.ForceBindingNotification();


            RaceDistance.Value = TrackSelectionModelBinding.GetLocalizedLength(finalDistance) + " " + distanceUnit;

            BuildMiniMap(_currentRaceItem);
            BuildShadow(_currentRaceItem);
            MinimapManager.UpdateMiniMapScale(
                _currentRaceItem,
                MiniMapParent,
                MiniMapShadow
            );
            ApplyMiniMapPivotAdjust(_currentRaceItem);

            // Cleared first so the previous race's mode icon is not shown while the new one
            // downloads.
            LiveTrialModeSprite.Value = null;
            AvatarDownloader.LoadAvatar(_currentRace.RaceModeIconUrl, 0, OnRaceModeImageLoaded, false);

            // Icons
            AnimationClip environmentClip = _currentRace.Environment;
            RaceUIData uiData;
            // When the race has no environment clip, falls back to the one in the track UI data
            // keyed by the race item id plus "_ui".
            if (environmentClip==null && TrackSelectionManager.Instance.UIDataDict.TryGetValue(_currentRace.RaceItemId+"_ui",out uiData))
            {
                environmentClip = uiData.EnvironmentAnimation;
            }

            RaceConditions condition = TrackSelectionManager.Instance.ConditionsMapping.GetCondition(environmentClip);
            TimeOfDayIcon.Value = TrackSelectionManager.Instance.GetTimeOfDaySprite(condition.TimeOfDay);
            ShowWeather.Value = condition.Weather != EWeather.None;
            WeatherIcon.Value = TrackSelectionManager.Instance.GetWeatherSprite(condition.Weather);

            // Ghosts are fetched per race index, so the list is loaded again.
            RefreshGhosts();
        }

        /// <summary>
        /// Returns -1, 0 or +1 ghost steps for this frame with key-repeat timing: a fresh press
        /// steps at once, then waits ScrollRepeatDelay and steps every ScrollRepeatInterval. e.g.
        /// holding a positive scroll steps -1 on the first frame, again after 0.6 s, then every 0.1
        /// s; a direction change steps at once and then uses the shorter interval. Positive scroll
        /// moves toward index 0.
        /// </summary>
        private int GetScrollIncrement()
        {
            MenuInputActions actions = InputHandler.Instance.FocusedMenuInputActions;

            // No steps without focused menu actions or while ghosts are disabled.
            if (actions == null || !StaticData.GhostEnabled)
            {
                return 0;
            }

            float scrollValue = actions.GetScrollValue(true);

            bool shouldUpdate = false;
            if (Mathf.Abs(scrollValue) > 0.01f)
            {
                // Check if new input or direction change
                if (Mathf.Abs(_lastScrollInput) < 0.01f || Mathf.Sign(scrollValue) != Mathf.Sign(_lastScrollInput))
                {
                    _currentScrollTimer = 0;
                }

                _currentScrollTimer -= Time.unscaledDeltaTime;
                if (_currentScrollTimer < 0)
                {
                    shouldUpdate = true;
                    // _lastScrollInput still holds the previous frame here, so the long delay
                    // follows only a press from rest.
                    _currentScrollTimer = Mathf.Abs(_lastScrollInput) < 0.01f ? ScrollRepeatDelay : ScrollRepeatInterval;
                }
            }

            _lastScrollInput = scrollValue;

            return shouldUpdate ? -(int) Mathf.Sign(scrollValue) : 0;
        }

        /// <summary>
        /// Each frame rebuilds the minimap and shadow for the current race, lets a player switch
        /// the ghost filter, applies scroll steps and keeps the online-restriction flag in step
        /// with the label.
        /// </summary>
        private void Update()
        {
            if (_currentRaceItem != null)
            {
                BuildMiniMap(_currentRaceItem);
                BuildShadow(_currentRaceItem);
                MinimapManager.UpdateMiniMapScale(
                    _currentRaceItem,
                    MiniMapParent,
                    MiniMapShadow
                );
                ApplyMiniMapPivotAdjust(_currentRaceItem);
            }
            
            // Filter buttons are read only while online.
            if(IsOnline.Value)
            for (int i = 0; i < InputHandler.Instance.Players.Count; i++)
            {
                PlayerInputHandler item = InputHandler.Instance.Players[i];

                // The primary button works only when friends are not already shown; the secondary
                // button triggers either way.
                if ((!FriendsOn.Value && item.MenuActions.WasPressed(ShowFriendsButton, true, false, item.CurrentDevice)) || item.MenuActions.WasPressed(ShowFriendsButtonSecondary, true, false, item.CurrentDevice))
                {
                    item.TriedToUseNetworkFeatures = true;

                    if (item.User.CanUseNetworkFeatures)
                    {
                        ShowFriends();
                        // Stops after the first player who switches the filter this frame.
                        break;
                    }

                    // A player without network rights skips the global check, and the next player
                    // is tried.
                    continue;
                }

                if ((!GlobalOn.Value && item.MenuActions.WasPressed(ShowGlobalButton, true, false, item.CurrentDevice)) || item.MenuActions.WasPressed(ShowGlobalButtonSecondary, true, false, item.CurrentDevice))
                {
                    item.TriedToUseNetworkFeatures = true;

                    if (item.User.CanUseNetworkFeatures)
                    {
                        ShowGlobal();
                        break;
                    }
                }
            }

            UpdateScrolling();

            //HACK for normalized position to work with both scroll and inputs
            _normalizedVertical = GhostRect.verticalNormalizedPosition;

            // Written only when it differs from the label's state.
            if (_onlineRestrictionLabel != null && IsOnlineRestricted.Value != _onlineRestrictionLabel.IsActive)
            {
                IsOnlineRestricted.Value = _onlineRestrictionLabel.IsActive;
            }
        }

        /// <summary>
        /// Moves the selection by the scroll step, clamped to the shown ghosts. With no ghosts
        /// shown and no step, Clamp(0, 0, -1) gives -1, which the &lt; 0 check rejects.
        /// </summary>
        private void UpdateScrolling()
        {
            int ghostIndexIncrement = GetScrollIncrement();

            int desiredGhost = Mathf.Clamp(
                _currentSelectedGhost + ghostIndexIncrement,
                0,
                _enabledGhostsCount - 1);

            if (desiredGhost == _currentSelectedGhost || desiredGhost < 0)
            {
                return;
            }

            SelectGhostAndFocus(desiredGhost);
        }

        /// <summary>
        /// Writes back the position captured in Update, so changes made to the scroll position
        /// later in the same frame are undone.
        /// </summary>
        private void LateUpdate()
        {
            GhostRect.verticalNormalizedPosition = _normalizedVertical;
        }

        /// <summary>
        /// Draws the track into a 600 by 280 area, with the Z-axis option from the inspector.
        /// </summary>
        private void BuildMiniMap(Race raceData)
        {
            MinimapManager.SetupTrackRenderer(
                MiniMap,
                raceData.MinimapPoints,
                (float)raceData.MinimapRotation,
                raceData.RaceDistance,
                new Vector2(600, 280),
                (float)raceData.FinishLinePercentage,
                UseZAxisInMiniMap,
                raceData.MiniMapHeightMultiplier,
                false);
        }

        /// <summary>
        /// Same drawing as BuildMiniMap on the shadow renderer, always without the Z axis.
        /// </summary>
        private void BuildShadow(Race raceData)
        {
            MinimapManager.SetupTrackRenderer(
                MiniMapShadow,
                raceData.MinimapPoints,
                (float)raceData.MinimapRotation,
                raceData.RaceDistance,
                new Vector2(600, 280),
                (float)raceData.FinishLinePercentage,
                false,
                raceData.MiniMapHeightMultiplier,
                false);
        }

        /// <summary>
        /// Moves the minimap and shadow together to the original position plus the race's pivot
        /// offsets over 0.2 s; earlier tweens are killed first so only the latest target animates.
        /// </summary>
        public void ApplyMiniMapPivotAdjust(Race raceData)
        {
            // Adjusted Minimap's position
            var pos = _miniMapOriginalPosition;
            pos.x += raceData.XPivotAdjust;
            pos.y += raceData.YPivotAdjust;

            if (_miniMapPositionTween != null)
            {
                _miniMapPositionTween.Kill();
            }

            if (_shadowPositionTween != null)
            {
                _shadowPositionTween.Kill();
            }

            _miniMapPositionTween = MiniMap.transform.DOLocalMove(pos, 0.2f);
            _shadowPositionTween = MiniMapShadow.transform.DOLocalMove(pos, 0.2f);
        }

        private void OnRaceModeImageLoaded(Texture2D texture)
        {
            LiveTrialModeSprite.Value = texture;
        }

        /// <summary>
        /// Hands the highlighted ghost to the race through StaticData when ghosts are on and at
        /// least one is loaded; otherwise the race starts without replay data. Then moves to the
        /// next UI state.
        /// </summary>
        public void PlayRace()
        {
            if (StaticData.GhostEnabled && _ghostMetadataList.Count > 0)
            {
                StaticData.ReplayMetadata = _ghostMetadataList[_currentSelectedGhost];
                StaticData.HasReplayData = true;
            }
            else
            {
                StaticData.HasReplayData = false;
            }

            UIStateManager.ShowNext();
        }

        /// <summary>
        /// Selecting the current filter does nothing; a change blocks input for 0.2 s, saves the
        /// filter, updates key prompts and reloads ghosts.
        /// </summary>
        public void SetGhostFilter(EOnlineUserFilter filter)
        {
            if (StaticData.GhostFilter == filter)
            {
                return;
            }

            DisableInputStateBased.Instance.BlockDelayed(0.2f);
            StaticData.GhostFilter = filter;
            UserProfilePersistence.Instance.SetGhostFilter(StaticData.GhostFilter);

            RefreshGhostKeys();

            RefreshGhosts();
        }

        /// <summary>
        /// Turns ghosts on in StaticData, the binding and the saved profile, and re-highlights the
        /// current ghost; the screen is marked network-restricted only while ghosts are on.
        /// </summary>
        public void EnableGhost()
        {
            StaticData.GhostEnabled = GhostEnabled.Value = true;
            UserProfilePersistence.Instance.SetGhostEnabled(true);
            RefreshGhostKeys();

            SelectGhostAndFocus(_currentSelectedGhost);
            InputHandler.Instance.IsNetworkRestrictedScreen = true;
        }

        public void DisableGhost()
        {
            StaticData.GhostEnabled = GhostEnabled.Value = false;
            UserProfilePersistence.Instance.SetGhostEnabled(false);
            RefreshGhostKeys();
            InputHandler.Instance.IsNetworkRestrictedScreen = false;
        }

        public void ShowFriends()
        {
            SetGhostFilter(EOnlineUserFilter.Friends);
        }

        public void ShowGlobal()
        {
            SetGhostFilter(EOnlineUserFilter.Global);
        }

        /// <summary>
        /// Prompts update in a coroutine that waits until no overlay layer is on top.
        /// </summary>
        public void RefreshGhostKeys()
        {
            StartCoroutine(RefreshGhostKeysDelayed());
        }
        
        private void RefreshPrizeKey()
        {
            StartCoroutine(RefreshPrizeKeyDelayed());
        }

        /// <summary>
        /// Shows the prize command only when the configuration has a prize, once no overlay is on
        /// top.
        /// </summary>
        private IEnumerator RefreshPrizeKeyDelayed()
        {
            yield return new WaitUntil(() => UIStateManager.GetTopActiveLayer() == 0);

            var showPrizeButton = GameModeData.Data.Configuration.HasPrize();
            ScreenMappedActionsManager.ToggleCommand("show_prize_button", showPrizeButton);


        }

        /// <summary>
        /// Exactly one of the two commands is shown: the one that switches to the other state.
        /// </summary>
        private IEnumerator RefreshGhostKeysDelayed()
        {
            yield return new WaitUntil(() => UIStateManager.GetTopActiveLayer() == 0);

            if (!StaticData.GhostEnabled)
            {
                ScreenMappedActionsManager.ToggleCommand("enable_ghost", true);
                ScreenMappedActionsManager.ToggleCommand("disable_ghost", false);
            }
            else
            {
                ScreenMappedActionsManager.ToggleCommand("enable_ghost", false);
                ScreenMappedActionsManager.ToggleCommand("disable_ghost", true);
            }
        }

        /// <summary>
        /// Drops the last three characters, e.g. "car_01" becomes "car"; strings shorter than three
        /// characters throw.
        /// </summary>
        private static string GetCarFromSkinName(string skin)
        {
            return skin.Substring(0, skin.Length - 3);
        }

        /// <summary>
        /// Opens the unlock screen for the campaign prize: an unlocked prize skin is shown with its
        /// car, otherwise an unlocked prize car, otherwise the screen opens with no reward. Nothing
        /// happens when the configuration has no prize.
        /// </summary>
        [UsedImplicitly]
        public void ShowPrizes()
        {
            if (!GameModeData.Data.Configuration.HasPrize())
                return;
            
            if (GameModeData.Data.Configuration.HasPrizeSkin() && GameModeData.Data.Configuration.HasUnlockedSkin())
            {
                var car = GetCarFromSkinName(GameModeData.Data.Configuration.PrizeSkin);
                Debug.Log("Showing Car: " + car);
                SingletonViewModel<RewardsNewSkinViewModel>.Instance.SetupNextCarAndSkin(true,
                car, GameModeData.Data.Configuration.PrizeSkin);
                UIStateManager.ChangeState("UNLOCK_SKIN");
            }
            else if (GameModeData.Data.Configuration.HasPrizeCar() && GameModeData.Data.Configuration.HasUnlockedCar())
            {
                var newCar = GameModeData.Data.Configuration.PrizeCar;
                SingletonViewModel<RewardsNewSkinViewModel>.Instance.SetupNextCarAndSkin(true, newCar, null);
                UIStateManager.ChangeState("UNLOCK_SKIN");
            }
            else
            {
                SingletonViewModel<RewardsNewSkinViewModel>.Instance.SetupNextCarAndSkin(false, string.Empty, string.Empty);
                UIStateManager.ChangeState("UNLOCK_SKIN");
            }
        }
    }
}
