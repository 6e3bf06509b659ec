/*
 * Shows the online ghost-replay leaderboard for the current race and merges this session's results
 * into it. RefreshData requests up to 50 entries for the selected mode and ghost filter and marks
 * the screen as loading. Update then waits at least one second, and for the request's callback,
 * before calling ShowResults. ShowResults inserts the current replay's metadata and each eligible
 * player's time into the time-ordered list and assigns positions. It lays the entries out with
 * pooled rows for local players, pooled rows for other users, a single Ghost row and an optional
 * Ellipsis marking a gap in ranks. Tab switching and scrolling are driven by menu input each
 * frame.
 */
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.Patterns.ObjectPool;
using Branevia.UI.MVVM;
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    using Data;
    using Input;
    using Input.Model;
    using Input.Platform;
    using LiveTrials;
    using Model.Game;
    using Replay;
    using Replay.Platform;
    using Replay.Util;

    [RequireComponent(typeof(Animator))]
    public class ResultsOnlineViewModel : Branevia.UI.MVVM.ViewModel, IPreLoad
    {
        /// <summary>
        /// Scroll rate in content pixels per second at full input; UpdateScrolling converts it to
        /// normalized units.
        /// </summary>
        public float ScrollSpeed = 350f;

        public PropertyBinding<bool>                                           FriendsOn;
        public PropertyBinding<bool>                                           GlobalOn;
        public PropertyBinding<bool>                                           IsLoading;
        public PropertyBinding<bool>                                           IsOnline;
        public PropertyBinding<bool>                                           ShowNetworkError;
        public PropertyBinding<bool>                                           IsLiveTrials;
        public PropertyBinding<bool>                                           IsDemo;
        public PropertyBinding<bool>                                           LocalTimesOn;
        public PropertyBinding<bool>                                           OnlineTimesOn;
        public PropertyBinding<bool>                                           ShowTimesList;
        public PropertyBinding<InputButton>                                    ShowFriendsButtonBinding;
        public PropertyBinding<InputButton>                                    ShowGlobalButtonBinding;
        public GhostSelectionButton PlayerTemplate;
        public GhostSelectionButton OtherTemplate;
        public GhostSelectionButton Ghost;
        public GameObject           Ellipsis;
        public InputButton          ShowFriendsButton;
        public InputButton          ShowGlobalButton;

        /// <summary>
        /// Maximum entries requested per leaderboard query, and the number of pooled rows created
        /// for other users.
        /// </summary>
        private const int _leaderboardCount = 50;

        private readonly List<IInputUser> _usersImprovedTime = new List<IInputUser>();

        private PoolableList<GhostSelectionButton> _playerList;
        private PoolableList<GhostSelectionButton> _otherList;
        /// <summary>
        /// Set by the GetMetadata callback and consumed by ShowResults. A null value tells Update
        /// there is nothing new to lay out.
        /// </summary>
        private List<ReplayMetadata> _lastResults;
        /// <summary>
        /// Countdown reset to one second by each RefreshData. Results are laid out only after it
        /// drops below zero.
        /// </summary>
        private float                              _timeToShowResults;
        private ScrollRect _scrollRect;

        /// <summary>
        /// Sets count active rows and then zero, so rows up to count are set up during preload
        /// rather than when results arrive. The template itself is hidden so it does not show as an
        /// extra row.
        /// </summary>
        private PoolableList<GhostSelectionButton> CreateList(GhostSelectionButton template, int count)
        {
            var list = new PoolableList<GhostSelectionButton> {Template = template, Parent = template.transform.parent};
            list.SetActiveCount(count);
            list.SetActiveCount(0);
            template.gameObject.SetActive(false);

            return list;
        }

        protected override void Awake()
        {
            base.Awake();
            Ghost.gameObject.SetActive(false);
            Ellipsis.SetActive(false);
			// Cached here and reset to the top in ShowResults. UpdateScrolling looks it up again
			// if it is still missing.
			_scrollRect = this.GetComponentInChildren<ScrollRect>();
			ShowTimesList.Value = true;
        }

        private void RefreshOnlineStatus()
        {
            IInputPlatform platform = InputHandler.Instance.Platform;
            // The error shows only when the platform supports network features but is currently
            // offline.
            ShowNetworkError.Value = platform.CanUseNetworkFeatures && !platform.IsOnline;
        }

        private void OnEnable()
        {
            RefreshData();
            RefreshOnlineStatus();
            // Any change in online or network status reissues the leaderboard request. OnDisable
            // removes these handlers, so re-enabling does not subscribe them twice.
            InputHandler.Instance.Platform.OnOnlineStatusChanged += RefreshData;
            InputHandler.Instance.Platform.OnNetworkAvailabilityStatusChanged += RefreshData;
            ShowFriendsButtonBinding.Value = ShowFriendsButton;
            ShowGlobalButtonBinding.Value = ShowGlobalButton;
            IsLiveTrials.Value = StaticData.SelectedGameMode == EGameMode.LiveTrials;
        }

        private void OnDisable()
        {
            InputHandler.Instance.Platform.OnOnlineStatusChanged -= RefreshData;
            InputHandler.Instance.Platform.OnNetworkAvailabilityStatusChanged -= RefreshData;
        }

        private void RefreshTabs()
        {
            // Tab flags are updated only while online; offline they keep their last values.
            if (IsOnline.Value)
            {
                FriendsOn.Value = StaticData.GhostFilter == EOnlineUserFilter.Friends;
                GlobalOn.Value = StaticData.GhostFilter == EOnlineUserFilter.Global;
            }
        }

        private void RefreshData()
        {
            IsOnline.Value = InputHandler.Instance.Platform.CanUseNetworkFeatures;
            RefreshTabs();

            // Each mode passes its own race or season keys followed by 1 and _leaderboardCount.
            // The callback stores the returned list for Update to pick up.
            switch (StaticData.SelectedGameMode)
            {
                case EGameMode.Campaign:
                    ReplayManager.Platform.GetMetadata(StaticData.GhostFilter, StaticData.Race.ItemId, 1, _leaderboardCount,
                                                       results => _lastResults = results);
                    break;
                case EGameMode.LiveTrials:
                    LiveTrialsGameModeData liveTrialsData = (LiveTrialsGameModeData) StaticData.GameModeData;
                    ReplayManager.Platform.GetMetadata(StaticData.GhostFilter, liveTrialsData.CurrentSeasonIndex, liveTrialsData.CurrentRaceIndex, 1,
                                                       _leaderboardCount, results => _lastResults = results);
                    break;
                case EGameMode.ExtraCampaign:
                    LiveTrialsSeason conf = ExtraCampaignGameModeData.GetInstance().Data.Configuration;
                    ReplayManager.Platform.GetMetadata(StaticData.GhostFilter, conf.SeasonId, conf.SeasonId, 1, _leaderboardCount, results => _lastResults = results);
                    break;
            }

            // Clearing here discards results from any earlier request. Together with the
            // one-second timer, this makes Update wait for the new callback before laying out
            // rows.
            _lastResults = null;
            _timeToShowResults = 1;
            IsLoading.Value = true;
        }

        /// <summary>
        /// Keeps resultList in ascending TotalTime, which it assumes already holds. The new entry
        /// goes before the first strictly slower one, so equal times land after existing entries:
        /// inserting 60 into 50, 60, 60, 70 puts it at index 3.
        /// </summary>
        private void InsertTime(List<ReplayMetadata> resultList, ReplayMetadata metadata)
        {
            int i;

            for (i = 0; i < resultList.Count; i++)
            {
                if (resultList[i].TotalTime > metadata.TotalTime)
                {
                    break;
                }
            }

            resultList.Insert(i, metadata);
        }

        /// <summary>
        /// Looks for the entry of this player's user, skipping entries without a local user and the
        /// current ghost. A faster time replaces the stored one and the entry moves to its new
        /// place. A slower or equal time leaves the list unchanged and returns false. A player with
        /// no entry gets a new one, which also returns true.
        /// </summary>
        private bool InsertPlayerTime(PlayerGameplayData playerData, List<ReplayMetadata> resultList)
        {
            for (int i = 0; i < resultList.Count; i++)
            {
                ReplayMetadata metadata = resultList[i];

                if (metadata.LocalUser == null)
                {
                    continue;
                }

                if (metadata.IsCurrentGhost)
                {
                    continue;
                }

                if (metadata.LocalUser == playerData.User)
                {
                    if (playerData.TotalTime < resultList[i].TotalTime)
                    {
                        metadata.TotalTime = playerData.TotalTime;
                        resultList.RemoveAt(i);
                        InsertTime(resultList, metadata);
                        return true;
                    }

                    return false;
                }
            }

            InsertTime(resultList, new ReplayMetadata(playerData.User));
            return true;
        }

        private void ShowResults()
        {
			// A normalized position of 1 is the top of the list.
			if(_scrollRect != null)
				_scrollRect.verticalNormalizedPosition = 1;

            // Counts are taken before any insert, so the replay metadata inserted below is counted
            // in neither pool; the single Ghost row shows it.
            int playerListCount = _lastResults.Count(metadata => InputHandler.Instance.IsUserInPlayerList(metadata.LocalUser));
            int otherListCount  = _lastResults.Count - playerListCount;

            // After the replay is inserted, the entry matching its owner, by platform user or by
            // local user, is removed so the owner is not listed twice. The pool that held it loses
            // one row. Entries flagged as the current ghost are skipped, and only the first match
            // is removed.
            if (StaticData.HasReplayData)
            {
                InsertTime(_lastResults, StaticData.ReplayMetadata);

                for (int i = 0; i < _lastResults.Count; i++)
                {
                    if (!_lastResults[i].IsCurrentGhost)
                    {
                        if (_lastResults[i].PlatformUser != null &&
                            (_lastResults[i].PlatformUser.Equals(StaticData.ReplayMetadata.PlatformUser) ||
                             ReplayUtils.ReplayUserIsLocalUser(StaticData.ReplayMetadata.PlatformUser, _lastResults[i].LocalUser)))
                        {
                            if (InputHandler.Instance.IsUserInPlayerList(_lastResults[i].LocalUser))
                            {
                                playerListCount--;
                            }
                            else
                            {
                                otherListCount--;
                            }

                            _lastResults.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            foreach (PlayerGameplayData playerData in StaticData.CurrentRaceData.PlayerData)
            {
                if (playerData.Disqualified)
                {
                    continue;
                }

                // When the platform has no network features, every non-disqualified player is
                // merged; otherwise only users who can use them are.
                if (!InputHandler.Instance.Platform.CanUseNetworkFeatures || playerData.User.CanUseNetworkFeatures)
                {
                    int countBeforeInsert = _lastResults.Count;
                    bool timeImproved     = InsertPlayerTime(playerData, _lastResults);
                    // InsertPlayerTime returns true both for a new entry and for an improved one,
                    // so the length check decides whether a player row is added.
                    bool userAdded        = _lastResults.Count > countBeforeInsert;

                    if (userAdded)
                    {
                        playerListCount++;
                    }

                    if (timeImproved)
                    {
                        _usersImprovedTime.Add(playerData.User);
                    }
                }
            }

            // Positions are computed for 1 to _leaderboardCount, then adjusted when the replay's
            // owner still appears twice.
            ReplayUtils.CalculateLeaderboardPositions(_lastResults, 1, _leaderboardCount);
            SetNullPositionToRepeatedPlayer();

            bool showGhost = StaticData.HasReplayData;

            _playerList.SetActiveCount(playerListCount);
            _otherList.SetActiveCount(otherListCount);
            // Ghost is visible exactly when replay data exists. The Ellipsis starts hidden and is
            // placed during the loop.
            Ghost.gameObject.SetActive(showGhost);
            Ellipsis.SetActive(false);

            int playerIndex   = 0;
            int otherIndex    = 0;
            int siblingIndex  = 0;
            int lastPosition  = -1;

            // Rows are taken from the pools in list order, and their sibling indices are set in
            // the same order, so the on-screen order matches the sorted list. Local players get
            // their colour and have the new-record glow reset.
            foreach (ReplayMetadata metadata in _lastResults)
            {
                bool              isPlayer = InputHandler.Instance.IsUserInPlayerList(metadata.LocalUser);
                bool              isGhost  = metadata.IsCurrentGhost;
                GhostSelectionButton ghost;

                if (isGhost)
                {
                    ghost = Ghost;
                }
                else if (isPlayer)
                {
                    ghost = _playerList[playerIndex++];
                    ghost.SetPlayerColor(metadata.LocalUser.Color);
                    ghost.SetNewRecordGlow(false);
                }
                else
                {
                    ghost = _otherList[otherIndex++];
                }

                ghost.SetData(metadata, metadata.PositionAtLeaderboard);

                // At most one ellipsis is placed. It goes before the first entry whose position
                // skips more than one rank after a positive previous position: previous 3 and
                // current 7 insert it, previous 3 and current 4 do not. Entries at -1 never start
                // or end a gap, because lastPosition must be positive.
                if (!Ellipsis.activeSelf && lastPosition > 0 && lastPosition < metadata.PositionAtLeaderboard-1 )
                {
                    Ellipsis.SetActive(true);
                    Ellipsis.transform.SetSiblingIndex(siblingIndex++);
                }
                lastPosition = metadata.PositionAtLeaderboard;
                ghost.transform.SetSiblingIndex(siblingIndex++);
            }

            // Nulling the list stops Update from laying it out again until a new request
            // completes.
            _lastResults = null;
            RefreshOnlineStatus();
            IsLoading.Value = false;
        }

        /// <summary>
        /// Converts ScrollSpeed to a normalized step by dividing by the scrollable height. With
        /// ScrollSpeed 350, content 700 px taller than the view, full input and a 0.02 s frame, the
        /// position moves by 350 / 700 × 0.02 = 0.01. Nothing scrolls while loading or when the
        /// content fits in the view.
        /// </summary>
        private void UpdateScrolling()
        {
            if(_scrollRect == null)
            {
                SwitchLog.Log("Scroll rect is null");
				_scrollRect = this.GetComponentInChildren<ScrollRect>();
            }
            if (IsLoading.Value || _scrollRect == null) return;
            
            Rect containerRect = _scrollRect.GetComponent<RectTransform>().rect;
            // The first child of the scroll rect's transform is measured as the content.
            Rect contentRect   = _scrollRect.transform.GetChild(0).GetComponent<RectTransform>().rect;

            float difference = contentRect.height - containerRect.height;

            if (difference <= 0) return;

            MenuInputActions actions = InputHandler.Instance.FocusedMenuInputActions;

            if (actions != null)
            {
                float pos = _scrollRect.verticalNormalizedPosition;

                pos += (actions.GetScrollValue(true) * ScrollSpeed) / difference * Time.deltaTime;
                pos = Mathf.Clamp01(pos);

                _scrollRect.verticalNormalizedPosition = pos;
            }
        }

        private void LateUpdate()
        {
            UpdateScrolling();
        }

        /// <summary>
        /// Does nothing if Friends is already the filter. Otherwise it calls BlockDelayed with 0.3
        /// s and requests the leaderboard again with the new filter.
        /// </summary>
        public void ShowFriends()
        {
            if (StaticData.GhostFilter != EOnlineUserFilter.Friends)
            {
                DisableInputStateBased.Instance.BlockDelayed(0.3f);
                StaticData.GhostFilter = EOnlineUserFilter.Friends;
                RefreshData();
            }
        }

        /// <summary>
        /// Same as ShowFriends, for the Global filter.
        /// </summary>
        public void ShowGlobal()
        {
            if (StaticData.GhostFilter != EOnlineUserFilter.Global)
            {
                DisableInputStateBased.Instance.BlockDelayed(0.3f);
                StaticData.GhostFilter = EOnlineUserFilter.Global;
                RefreshData();
            }
        }

        /// <summary>
        /// Switches between the local-times and online-times views. Only the local view sets
        /// ShowTimesList, and no data is reloaded.
        /// </summary>
        public void ShowLocal()
        {
            DisableInputStateBased.Instance.BlockDelayed(0.3f);
            LocalTimesOn.Value = true;
            OnlineTimesOn.Value = false;
            ShowTimesList.Value = true;
        }
        
        public void ShowOnline()
        {
            DisableInputStateBased.Instance.BlockDelayed(0.3f);
            LocalTimesOn.Value = false;
            OnlineTimesOn.Value = true;
            ShowTimesList.Value = false;
        }

        private void Update()
        {
            // The timer keeps running down. Results are laid out on the first frame where it is
            // negative and the callback has stored a list.
            _timeToShowResults -= Time.deltaTime;

            if (_timeToShowResults < 0 && _lastResults != null)
            {
                ShowResults();
            }

            if (IsOnline.Value)
            {
                for (int i=0; i<InputHandler.Instance.Players.Count; i++)
                {
                    PlayerInputHandler player = InputHandler.Instance.Players[i];

                    // The assigned button or the digital left or right direction selects the
                    // Friends or Global tab respectively.
                    bool friends = player.MenuActions.WasPressed(ShowFriendsButton, true, false, player.CurrentDevice) || player.MenuActions.DigitalLeft.WasPressed;
                    bool global = player.MenuActions.WasPressed(ShowGlobalButton, true, false, player.CurrentDevice) || player.MenuActions.DigitalRight.WasPressed;


                    // A press on the tab already shown is ignored. The attempt is recorded on the
                    // player even when that user cannot use network features, but only a user who
                    // can switches the tab. The loop stops after the first switch, so one press
                    // per frame is acted on.
                    if (friends && !FriendsOn.Value)
                    {
                        player.TriedToUseNetworkFeatures = true;

                        if (player.User.CanUseNetworkFeatures)
                        {
                            ShowFriends();
                            break;
                        }
                    }
                    else if (global && !GlobalOn.Value)
                    {
                        player.TriedToUseNetworkFeatures = true;

                        if (player.User.CanUseNetworkFeatures)
                        {
                            ShowGlobal();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the pools that ShowResults indexes into: four rows for local players and
        /// _leaderboardCount rows for other users.
        /// </summary>
        public void PreLoad()
        {
            _playerList = CreateList(PlayerTemplate, 4);
            _otherList  = CreateList(OtherTemplate, _leaderboardCount);
        }

        /// <summary>
        /// Walks the sorted list for entries owned by the replay's user. The first is kept, the
        /// second gets position -1 so it shows no rank, and every entry after the second moves up
        /// one rank to close the gap. With ranks 1 to 5 and the owner at indices 1 and 3, index 3
        /// becomes -1 and index 4 goes from 5 to 4.
        /// </summary>
        private void SetNullPositionToRepeatedPlayer()
        {
            var counter = 0;
            for (int i = 0; i < _lastResults.Count; i++)
            {
                if (counter >= 2)
                {
                    var replayMeta = _lastResults[i];
                    replayMeta.PositionAtLeaderboard -= 1;
                    _lastResults[i] = replayMeta;
                    continue;
                }
                if (ReplayUtils.ReplayUserIsLocalUser(StaticData.ReplayMetadata.PlatformUser, _lastResults[i].LocalUser))
                {
                    if(counter <= 0) {
                        counter++;
                        continue;
                    }
                    var replayMeta = _lastResults[i];
                    replayMeta.PositionAtLeaderboard = -1;
                    _lastResults[i] = replayMeta;
                    counter++;
                }
            }
        }
    }
}
