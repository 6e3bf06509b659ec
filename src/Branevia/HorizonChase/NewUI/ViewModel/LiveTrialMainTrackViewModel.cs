/*
 * Drives the Live Trials track screen. It fills data bindings for the selected race (names, laps,
 * distance, coins, trophy, difficulty, weather and minimap) and lists leaderboard ghost replays
 * that the player can race against. OnEnable hooks platform events, restores the saved ghost
 * settings, applies the current race and starts the progress-bar animation; when that animation
 * completes it may award the season prize. Choosing a race or a ghost filter restarts
 * ShowGhostsRoutine, which fetches replay metadata and lays it out in pooled buttons. Update polls
 * the filter buttons and scroll input, and PlayRace passes the chosen ghost to StaticData before
 * moving to the next UI state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.LiveTrials;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.HorizonChase.Replay;
using Branevia.HorizonChase.Replay.Platform;
using Branevia.HorizonChase.Replay.Util;
using Branevia.HorizonChase.Data;
using Branevia.Messaging;
using Branevia.UI.MVVM;
using Branevia.Util;
using com.branevia.retroracers.model.item;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.race;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using com.branevia.retroracers.model.item.game.race.ui;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	/// <summary>
	/// Singleton view model. The PropertyBinding fields are what the view binds to, while the plain
	/// public references are scene objects that this class manipulates directly.
	/// </summary>
	public class LiveTrialMainTrackViewModel : SingletonViewModel<LiveTrialMainTrackViewModel>
	{
		public PropertyBinding<String> RaceCity;
		public PropertyBinding<String> RaceName;
		public PropertyBinding<String> RaceModeName;
		public PropertyBinding<Texture2D> LiveTrialModeSprite;

		public PropertyBinding<String> RaceDistance;
		public PropertyBinding<String> RaceLaps;

		public PropertyBinding<Boolean> HasTrophy;
		public PropertyBinding<String> CoinScore;
		public PropertyBinding<String> TotalScore;

		public PropertyBinding<Boolean> IsOnline;
		public PropertyBinding<Boolean> NetworkError;
		public PropertyBinding<bool> IsOnlineRestricted;
		public PropertyBinding<String> RaceUnlockCondition;
		
		/// <summary>
		/// Built in PreLoad from Difficulty1..Difficulty5 so SetCurrentRace can index by
		/// difficulty. After SetCurrentRace, exactly one entry is true.
		/// </summary>
		public PropertyBinding<Boolean>[] DifficultyList;
		public PropertyBinding<Boolean> Difficulty1;
		public PropertyBinding<Boolean> Difficulty2;
		public PropertyBinding<Boolean> Difficulty3;
		public PropertyBinding<Boolean> Difficulty4;
		public PropertyBinding<Boolean> Difficulty5;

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
		/// Pool of button clones created once in PreLoad (_ghostCount + 6 = 56 entries) and reused
		/// by every ghost fetch.
		/// </summary>
		public List<GhostSelectionButton> GhostCreatedList;

		/// <summary>
		/// Metadata from the latest fetch, index-aligned with GhostCreatedList, so
		/// _currentSelectedGhost picks both the button and the replay used by PlayRace.
		/// </summary>
		private readonly List<ReplayMetadata> _ghostMetadataList = new List<ReplayMetadata>();
		
		/// <summary>
		/// A single separator that ShowGhostsRoutine moves between entries by sibling index when
		/// leaderboard positions are not consecutive.
		/// </summary>
		public GameObject Ellipsis ;
					
		/// <summary>
		/// Captured in Start. Pivot offsets are added to this base each time, so switching races
		/// never accumulates offsets.
		/// </summary>
		private Vector3 _miniMapOriginalPosition;
		private LiveTrialsRace _currentRace;

		public RectTransform PrizeFillBar;
		public RectTransform PrizeFillBarTop;
		/// <summary>
		/// Last completion and score, kept across enables so OnEnable can show the old values
		/// before DoFillBar animates to the new ones.
		/// </summary>
		private float _progressFillLastValue;
		private int _progressLastScore;
		
		public PropertyBinding<bool> HasPrize;
		
		[SerializeField]
		private Texture2D[] _difficultyImages;

		/// <summary>
		/// Seconds a held scroll waits after its first step before repeating. ScrollRepeatInterval
		/// then spaces the later steps.
		/// </summary>
		public float ScrollRepeatDelay = 0.6f;
		public float ScrollRepeatInterval = 0.1f;
		
		private Race _currentRaceItem ;
		private Tween _miniMapPositionTween;
		private Tween _shadowPositionTween;
		/// <summary>
		/// Index of the highlighted ghost in both GhostCreatedList and _ghostMetadataList.
		/// </summary>
		private int _currentSelectedGhost;
		/// <summary>
		/// Number of entries shown by the latest ShowGhostsRoutine. It grows while that routine
		/// runs and bounds UpdateScrolling.
		/// </summary>
		private int _enabledGhostsCount;
		/// <summary>
		/// Maximum number of metadata entries requested per fetch.
		/// </summary>
		private const int _ghostCount = 50;
		/// <summary>
		/// Handle to the running fetch, so a new refresh can stop the old one before restarting.
		/// </summary>
		private Coroutine _showGhostsRoutine;
		private LiveTrialsGameModeData _gameModeData;

		private OnlineRestrictionLabel _onlineRestrictionLabel;

		public Texture2D GoldTrophy;
		public Texture2D SuperTrophy;
		public PropertyBinding<Texture2D> TrophyImage;
		
		public void Start()
		{
			// Taken before any pivot tween moves the minimap, so it holds the layout position.
			_miniMapOriginalPosition = MiniMap.transform.localPosition;
			_onlineRestrictionLabel = GetComponentInChildren<OnlineRestrictionLabel>();
		}

		public override void PreLoad()
		{
			base.PreLoad();

			// Creates 56 clones under the template's parent.
			for (int i = 0; i < _ghostCount + 6 ; i++)
			{
				var newGhostEntry = Instantiate(GhostTemplate, GhostTemplate.transform.parent);
				newGhostEntry.name += " " + i;
				// Places each clone at position i, ahead of the template in the hierarchy.
				newGhostEntry.transform.SetSiblingIndex(i);

				GhostCreatedList.Add(newGhostEntry);
			}

			DifficultyList = new PropertyBinding<bool>[5];
			DifficultyList[0] = Difficulty1;
			DifficultyList[1] = Difficulty2;
			DifficultyList[2] = Difficulty3;
			DifficultyList[3] = Difficulty4;
			DifficultyList[4] = Difficulty5;
			// Only the clones are displayed; the template stays hidden.
			GhostTemplate.gameObject.SetActive(false);
		}

		public void OnEnable()
		{
			InputHandler.Instance.OnPlayerListChanged += RefreshNetworkError;
			InputHandler.Instance.Platform.OnOnlineStatusChanged += RefreshNetworkError;
			InputHandler.Instance.Platform.OnNetworkAvailabilityStatusChanged += RefreshNetworkError;
			
			ShowFriendsButtonBinding.Value = ShowFriendsButton;
			ShowGlobalButtonBinding.Value = ShowGlobalButton;
				
			// The race index is stored on this game-mode object, so the screen reopens on the last
			// chosen race.
			_gameModeData = (LiveTrialsGameModeData)StaticData.GameModeData;


			if (_gameModeData != null) {
				// Forced, so bindings are applied even when the stored index already matches.
				SetCurrentRace(_gameModeData.CurrentRaceIndex, true);
			}

			// Restores the saved ghost state. EnableGhost also focuses the current ghost and marks
			// the screen as network-restricted.
			if (UserProfilePersistence.Instance.UserProfile.GhostEnabled) {
				EnableGhost();
			} else {
				DisableGhost();
			} 
			
			// The saved filter is loaded after SetCurrentRace has already started a fetch. The
			// RefreshGhosts call below stops that fetch and restarts it with this filter.
			StaticData.GhostFilter = UserProfilePersistence.Instance.UserProfile.GhostFilter;

			RefreshGhosts();
			
			// Shows the cached previous values first, so DoFillBar animates from them rather than
			// from zero.
			ProgressFillBar.Value = _progressFillLastValue;
			SetFillBarTopPosition(_progressFillLastValue);

			SetTotalScore(_progressLastScore);

			StartCoroutine(DoFillBar());

			RefreshPrizeKey();
			// Removed again in OnDisable. Closing any layer refreshes the ghost and prize command
			// hints.
			UIStateManager.OnAfterDisableLayer += UiStateManagerOnAfterDisableLayer;

			var hasPrize = LiveTrialsSeason.Instance.HasPrize();		
			HasPrize.Value = hasPrize;
		}

		/// <summary>
		/// The layer argument is not used; any layer closing triggers both refreshes.
		/// </summary>
		private void UiStateManagerOnAfterDisableLayer(int obj)
		{
			RefreshGhostKeys();
			RefreshPrizeKey();
		}

		/// <summary>
		/// Waits one second, then waits until the LIVE_TRIALS_POPUP state is inactive. It then
		/// tweens ProgressFillBar from its current value to the season completion over 1.5 s, after
		/// a 0.2 s delay. Each step resizes the top bar and shows value × max score; for example,
		/// 0.5 with a max of 300 shows 150. The coroutine ends once the tween is scheduled.
		/// </summary>
		private IEnumerator DoFillBar()
		{
			//Wait for other popups on this state to happen and for Level Up animation to start
			yield return new WaitForSeconds(1.0f);
			yield return new WaitUntil(() =>!UIStateManager.IsStateActive("LIVE_TRIALS_POPUP"));
	
			// Stored as the target so the next enable starts from this value.
			_progressFillLastValue = UserProfile.LiveTrialsData.GetCompletion();
        	var tween = DOTween.To(() => ProgressFillBar.Value,
                    value => {
                        SetFillBarTopPosition(value);
                        ProgressFillBar.Value = value;
                        SetTotalScore(Mathf.FloorToInt(value * LiveTrialsSeason.Instance.GetMaxScore()));
                        _progressLastScore = UserProfile.LiveTrialsData.GetCurrentScore();
                    },
                    _progressFillLastValue,//Target
                    1.5f)
               .SetEase(Ease.OutQuad)
               .SetDelay(0.2f)
               .SetSpeedBased(false);

        	// On completion, tries to award the prize and replaces the interpolated score with the
        	// exact current score.
        	tween.OnComplete(() =>
        	{
        		GivePrize();
				SetTotalScore(UserProfile.LiveTrialsData.GetCurrentScore());
        	});
		}
		
		private void SetFillBarTopPosition(float normalizedValue)
		{
			// Fills proportionally. For example, a 400-unit tall bar at 0.25 gives a top bar 100
			// units tall.
			var size = PrizeFillBar.rect.height * normalizedValue;
			PrizeFillBarTop.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
		}

		private void SetTotalScore(int current)
		{
			// Rich-text "current/max", with the two parts in different colours.
			TotalScore.Value = $"<color=#ff9e00>{current}</color>" +
			                   $"<color=#a1aab3>/{LiveTrialsSeason.Instance.GetMaxScore()}</color>";
		}

		/// <summary>
		/// Awards the season prize only when one exists and completion is exactly 1 (within
		/// Mathf.Epsilon). The skin and car checks are independent, so both can be granted in one
		/// call, each switching to UNLOCK_SKIN.
		/// </summary>
		private void GivePrize()
		{
			if (!LiveTrialsSeason.Instance.HasPrize())
			{
				Debug.Log("[LiveTrialsMainTrackViewModel] Season has NO PRIZE");
				return;
			}

			var value = UserProfile.LiveTrialsData.GetCompletion();

			if (Math.Abs(value - 1f) > Mathf.Epsilon)
			{
				Debug.Log($"[LiveTrialsMainTrackViewModel] Not enough points: {value}");
				return;
			}

			if (LiveTrialsSeason.Instance.HasPrizeSkin() && !LiveTrialsSeason.Instance.HasUnlockedSkin())
			{
				DateTime localTime = DateTime.UtcNow;
				DateTime baseTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				// Unlock timestamp in whole Unix seconds, truncated by the long cast.
				var unixTime = (localTime.ToUniversalTime() - baseTime).TotalSeconds;

				var skin = new UnlockableSkin(LiveTrialsSeason.Instance.PrizeSkin, (long)unixTime);
				UserProfilePersistence.Instance.UserProfile.CloudData.UnlockedSkins.Add(skin);
				
				Debug.Log($"[LiveTrialsMainTrackViewModel] Awarding Prize: {skin.SkinId}");
				
				// Commits the profile locally before pushing it to the cloud.
				UserProfilePersistence.Instance.CommitProfile();
				BraneviaCloudData.SaveToCloud();
				
				// The car id comes from the skin id with its last three characters removed.
				var car = GetCarFromSkinName(skin.SkinId);
				
				Debug.Log($"[LiveTrialsMainTrackViewModel] Next Car: {car}");
				
				RewardsNewSkinViewModel.Instance.SetupNextCarAndSkin(true, car, skin.SkinId);
				
				UIStateManager.ChangeState("UNLOCK_SKIN");
			}

			if (LiveTrialsSeason.Instance.HasPrizeCar() && !LiveTrialsSeason.Instance.HasUnlockedCar())
			{
				Debug.Log($"[LiveTrialsMainTrackViewModel] Awarding Prize: {LiveTrialsSeason.Instance.PrizeCar}");
				
				// Unlike the skin branch, the profile is committed after the state change and no
				// cloud save is made here.
				PlayerItemValidator.GiveCar(LiveTrialsSeason.Instance.PrizeCar, true, true);
				
				var car = LiveTrialsSeason.Instance.PrizeCar;
				RewardsNewSkinViewModel.Instance.SetupNextCarAndSkin(true, car, null);
				
				UIStateManager.ChangeState("UNLOCK_SKIN");
				
				UserProfilePersistence.Instance.CommitProfile();
			}
		}

		public void OnDisable()
		{
			// Mirrors the subscriptions made in OnEnable, so a disabled screen stops reacting to
			// network and layer events.
			InputHandler.Instance.OnPlayerListChanged -= RefreshNetworkError;
			InputHandler.Instance.Platform.OnOnlineStatusChanged -= RefreshNetworkError;
			InputHandler.Instance.Platform.OnNetworkAvailabilityStatusChanged -= RefreshNetworkError;

			UIStateManager.OnAfterDisableLayer -= UiStateManagerOnAfterDisableLayer;
		}

		private void RefreshGhosts()
		{
			// Only one fetch may fill the pooled buttons at a time.
			if (_showGhostsRoutine != null) {
				StopCoroutine(_showGhostsRoutine);
			}

			IsOnline.Value = InputHandler.Instance.Platform.CanUseNetworkFeatures;
			
			// While offline, FriendsOn and GlobalOn keep their previous values.
			if(IsOnline.Value ) {
				FriendsOn.Value = StaticData.GhostFilter == EOnlineUserFilter.Friends;
				GlobalOn.Value = StaticData.GhostFilter == EOnlineUserFilter.Global;
			}

			_showGhostsRoutine = StartCoroutine(ShowGhostsRoutine());
		}

		private void FocusGhostToggle(int index)
		{
			_currentSelectedGhost = index;

			// Maps the index to a scroll fraction so the first five entries keep the list at the
			// top. For example, with 30 ghosts, index 15 gives (15-5)/20 = 0.5 and index 3 clamps
			// to 0. The result is inverted because 1 is the top of a ScrollRect.
			var selectedNormalized = Mathf.Clamp01((float)(index - 5) / (_enabledGhostsCount - 10));

			DOTween.To(() => GhostRect.verticalNormalizedPosition, 
			           x => GhostRect.verticalNormalizedPosition = x, 
			           1 - selectedNormalized, 0.2f);
		}

		private void RefreshNetworkError()
		{
			// An error is shown only when network features are allowed but the platform reports it
			// is offline.
			NetworkError.Value = InputHandler.Instance.Platform.CanUseNetworkFeatures && !InputHandler.Instance.Platform.IsOnline ;
		}
		
		private void SelectGhostAndFocus(int ghostIndex)
		{
			FocusGhostToggle(ghostIndex);
			SelectionHelper.Select(GhostCreatedList[ghostIndex].gameObject);
			// The highlight is forced a frame later, after the selection has taken effect.
			EventProxy.InvokeNextFrame(GhostCreatedList[ghostIndex].ForceHighlight);
		}
		
		/// <summary>
		/// Resets the list, waits a frame, then requests leaderboard metadata for the current
		/// season and race and waits for the callback. Each result, up to the pool size, is shown
		/// on one button with its data, a focus action and a sibling position.
		/// </summary>
		private IEnumerator ShowGhostsRoutine()
		{
			SelectGhostAndFocus(0);

			for (int i = 0; i < GhostCreatedList.Count; i++) {
				var toggle = GhostCreatedList[i].GetComponent<GhostSelectionButton>();
				// All pooled buttons are hidden first, so entries from a previous, longer list
				// disappear.
				toggle.Hide();
			}
			Ellipsis.SetActive(false);

			GhostLoading.Value = true;


			yield return null;

			var resultsList = new List<ReplayMetadata>();
			SwitchLog.Log("GetMetadata season:{0} track:{1} ", _gameModeData.CurrentSeasonIndex, _gameModeData.CurrentRaceIndex);

			var resultsDone = false;
			// The callee fills resultsList. The callback only raises the flag; its argument is
			// ignored.
			ReplayManager.Platform.GetMetadata(StaticData.GhostFilter, _gameModeData.CurrentSeasonIndex, _gameModeData.CurrentRaceIndex,1 , _ghostCount, (_) => { resultsDone = true; }, resultsList);
			yield return new WaitUntil(() => resultsDone);
			RefreshNetworkError();
			
			_ghostMetadataList.Clear();
			_ghostMetadataList.AddRange(resultsList);

			_enabledGhostsCount = 0;

			var countToShow = Mathf.Min(_ghostMetadataList.Count , GhostCreatedList.Count);

			var lastPosition = -1;
			var entryIndex = 0;
			for (int i = 0; i < countToShow; i++) {
				var ghostToggle = GhostCreatedList[i];
				ghostToggle.Show();
				ghostToggle.gameObject.SetActive(true);
				
				var metadata = _ghostMetadataList[i];
				ghostToggle.SetData(metadata, metadata.PositionAtLeaderboard);

				// Copied so each closure captures its own index instead of the loop variable.
				var index = i;

				ghostToggle.SetAction(() => FocusGhostToggle(index));

				// Inserted once, before the first entry whose position skips. For example,
				// positions 1, 2, 3, 57 put the ellipsis before 57. Because lastPosition starts at
				// -1, the first entry never triggers it.
				if (!Ellipsis.activeSelf && (lastPosition > 0 && lastPosition < metadata.PositionAtLeaderboard - 1)) {
					Ellipsis.SetActive(true);
					// The ellipsis consumes a sibling slot, so later entries shift down by one.
					Ellipsis.transform.SetSiblingIndex(entryIndex++ ) ;
				}
				
				lastPosition = metadata.PositionAtLeaderboard;
				
				ghostToggle.transform.SetSiblingIndex(entryIndex++);

				// After the first 13 entries, one entry is added per frame to spread the cost.
				if (i > 12) {
					yield return null; //Lag
				}

				// Counted after the yield, so scrolling during loading only reaches entries
				// already laid out.
				_enabledGhostsCount ++;
			}

			GhostLoading.Value = false;
			SelectGhostAndFocus(0);

			_showGhostsRoutine = null;
		}

		public void SetCurrentRace(int index ,bool force = false)
		{
			// Skips work when the race is unchanged, unless force is set.
			if(_gameModeData.CurrentRaceIndex == index && !force)
				return;
			_gameModeData.CurrentRaceIndex = index;
			
			_currentRace = LiveTrialsSeason.Instance.RaceList[index];
			// Both the race and its city are matched by ItemId in the game item lists.
			_currentRaceItem = GameItemContainer.Instance.GetRacesList().Find(t => string.Equals(t.ItemId, _currentRace.RaceItemId));

			var city = GameItemContainer.Instance.GetCitiesList().Find(t => string.Equals(t.ItemId, _currentRaceItem.CityId));
			RaceCity.Value = LocalizationManager.GetCityName(city);
			RaceName.Value = TextLocalization.Localize(_currentRace.RaceName);
			RaceModeName.Value = TextLocalization.Localize(_currentRace.RaceModeName);
			
			RaceIsLocked.Value = !UserProfilePersistence.Instance.HasLiveTrialsRaceUnlocked(_currentRace.RaceItemId);

			// The trophy requires a best finishing position of 1.
			HasTrophy.Value = UserProfilePersistence.Instance.GetBestPositionInLiveTrials(_currentRace.RaceItemId) == 1;
			var userRace = UserProfilePersistence.Instance.GetLiveTrialsRace(_currentRaceItem.ItemId);
			if (userRace != null) {
				CoinScore.Value = $"<color=#ff9e00>{userRace.CoinsCollected}</color>" +
				                  $"<color=#a1aab3>/{_currentRaceItem.NumberOfCoins}</color>";

				// A super trophy also needs every coin. For example, 12/12 coins with first place
				// shows SuperTrophy, while 11/12 shows GoldTrophy. With no user record, CoinScore
				// and TrophyImage keep their previous values.
				if (HasTrophy.Value && userRace.CoinsCollected >= _currentRaceItem.NumberOfCoins)
					TrophyImage.Value = SuperTrophy;
				else if (HasTrophy.Value)
					TrophyImage.Value = GoldTrophy;


			}
			
			//Cleanup
			for (int i = 0; i < DifficultyList.Length; i++) {
				DifficultyList[i].Value = false;
			}

			// Difficulty is 1-based: difficulty 3 sets DifficultyList[2].
			DifficultyList[_currentRace.Difficulty - 1].Value = true ;//Difficulty Images

			// A per-trial lap count overrides the race item's own count when EditNumberOfLaps is
			// set.
			var numLaps = _currentRace.EditNumberOfLaps ? _currentRace.NumberOfLaps: _currentRaceItem.NumberOfLaps;
			
			// RaceUnlockCondition is only written while the race is locked.
			if(RaceIsLocked.Value)
				RaceUnlockCondition.Value =
					LocalizationManager.GetLiveTrialsRaceUnlockConditions(
						_gameModeData.SelectedLiveTrials.UnlockCondition);
					
			var loc = numLaps > 1 ? "laps" : "lap";
			RaceLaps.Value = $"{numLaps} {TextLocalization.Localize(loc)}";

			string unitDistance;
			// Race distance is in metres. For example, 8000 m is 8 km, or 8 / 1.60 = 5 in miles.
			var distanceNum = _currentRaceItem.RaceDistance / 1000f;

			if (UserProfilePersistence.Instance.UserProfile.FavoriteSpeedUnity
			        .Equals(SpeedConverterUtils.SpeedUnity.KilometersPerHour)) {
				unitDistance = TextLocalization.Localize("kilometers_abbreviation");
			} else {
				distanceNum /= 1.60f;
				unitDistance = TextLocalization.Localize("miles_abbreviation");
			}
			
			// Created lazily and dispatched on every call, including forced calls for the same
			// race.
			if(RaceChanged.Value == null)
				RaceChanged.Value = new Signal();
			RaceChanged.Value.Dispatch();

			// The same list instance is refilled, so the binding must be notified explicitly
			// because its reference never changes.
			if (RaceDescription.Value == null) {
				RaceDescription.Value = new List<string>();
			}
			RaceDescription.Value.Clear();
			RaceDescription.Value.AddRange(_currentRace.RaceDescriptions.Select(TextLocalization.Localize));
			RaceDescription.ForceBindingNotification();
			
			
			RaceDistance.Value = $"{TrackSelectionModelBinding.GetLocalizedLength(distanceNum)} {unitDistance}";

			// Update also rebuilds these every frame; calling them here applies the new race
			// immediately.
			BuildMiniMap(_currentRaceItem);
			BuildShadow(_currentRaceItem);
			MinimapManager.UpdateMiniMapScale(_currentRaceItem,MiniMapParent,MiniMapShadow);
			ApplyMiniMapPivotAdjust(_currentRaceItem);

			// Clears the old icon until the asynchronous download calls OnRaceModeImageLoaded.
			LiveTrialModeSprite.Value = null;
			AvatarDownloader.LoadAvatar(_currentRace.RaceModeIconUrl,0, OnRaceModeImageLoaded , false);
			
			
			var raceEnvironment = _currentRace.Environment;
			// Without an explicit environment, falls back to the UI data keyed by race item id
			// plus "_ui".
			if (raceEnvironment == null) {
				if (TrackSelectionManager.Instance.UIDataDict.TryGetValue(_currentRace.RaceItemId + "_ui",
					    out RaceUIData raceUIData)) {
					raceEnvironment = raceUIData.EnvironmentAnimation;
				}
			}
			
			var raceCondition = TrackSelectionManager.Instance.ConditionsMapping.GetCondition(raceEnvironment);
			
			TimeOfDayIcon.Value = TrackSelectionManager.Instance.GetTimeOfDaySprite(raceCondition.TimeOfDay);
			// The weather icon is hidden when the condition has no weather.
			ShowWeather.Value = (raceCondition.Weather != EWeather.None);
			
			WeatherIcon.Value = TrackSelectionManager.Instance.GetWeatherSprite(raceCondition.Weather);
			
			RefreshGhosts();
		}

		/// <summary>
		/// Returns -1, 0 or +1 index steps. A push fires at once (the timer is reset to 0 and then
		/// goes negative), fires again after ScrollRepeatDelay, then every ScrollRepeatInterval.
		/// Positive axis input maps to -1, toward index 0. It returns 0 without a focused input map
		/// or while ghosts are off.
		/// </summary>
		private int GetScrollIncrement()
		{
			var inputButtons = InputHandler.Instance.FocusedMenuInputActions;

			if (inputButtons == null || !StaticData.GhostEnabled) {
				return 0;
			}
			
			var verticalAxisValue = inputButtons.GetScrollValue(true);
			var repeatedTimes = false;

			if (Mathf.Abs(verticalAxisValue) > 0.01f) {
				// A new push, or a reversal of direction, restarts the repeat timing.
				if (Mathf.Abs(_lastScrollInput) < 0.01f || Mathf.Sign(verticalAxisValue) != Mathf.Sign(_lastScrollInput)) {
					_currentScrollTimer = 0;
				}

				_currentScrollTimer -= Time.unscaledDeltaTime;

				if (_currentScrollTimer < 0) {
					repeatedTimes = true;
					_currentScrollTimer = Mathf.Abs(_lastScrollInput) < 0.01f ? ScrollRepeatDelay : ScrollRepeatInterval;
				}
			}

			// Kept so the next frame can tell a fresh push from a held one.
			_lastScrollInput = verticalAxisValue;
			return repeatedTimes ? (int)-Mathf.Sign(verticalAxisValue) : 0;
		}

		/// <summary>
		/// Scroll repeat state used by GetScrollIncrement. _normalizedVertical carries the scroll
		/// position from Update to LateUpdate.
		/// </summary>
		private float _currentScrollTimer;
		private float _lastScrollInput;
		private float _normalizedVertical;

		private static string GetCarFromSkinName(string skin)
		{
			// Drops the last three characters. For example, "abcdefg" becomes "abcd".
			string car = skin.Substring(0, skin.Length - 3);
			
			return car;
		}
		
		/// <summary>
		/// Shows an already unlocked prize: the skin first, otherwise the car, otherwise an empty
		/// reward setup. Does nothing when the season has no prize.
		/// </summary>
		[UsedImplicitly]
		public void ShowPrizes()
		{
			if (!LiveTrialsSeason.Instance.HasPrize()) {
				return;
			}

			if (LiveTrialsSeason.Instance.HasPrizeSkin() && LiveTrialsSeason.Instance.HasUnlockedSkin())
			{
				var car = GetCarFromSkinName(LiveTrialsSeason.Instance.PrizeSkin);
				Debug.Log($"Showing Car: {car}");

				RewardsNewSkinViewModel.Instance.SetupNextCarAndSkin(true, car, LiveTrialsSeason.Instance.PrizeSkin);
				UIStateManager.ChangeState("UNLOCK_SKIN");
				return;
			}

			if (LiveTrialsSeason.Instance.HasPrizeCar() && LiveTrialsSeason.Instance.HasUnlockedCar())
			{
				var car = LiveTrialsSeason.Instance.PrizeCar;
				RewardsNewSkinViewModel.Instance.SetupNextCarAndSkin(true, car, null);
				UIStateManager.ChangeState("UNLOCK_SKIN");
				return;
			}
			
			RewardsNewSkinViewModel.Instance.SetupNextCarAndSkin(false, "", "");
			UIStateManager.ChangeState("UNLOCK_SKIN");
		}

		/// <summary>
		/// Rebuilds the minimap every frame and, while online, polls each player's friends and
		/// global buttons. The first player whose user can use network features switches the filter
		/// and ends the loop.
		/// </summary>
		private void Update()
		{
			if(_currentRaceItem != null) {
				BuildMiniMap(_currentRaceItem);
				BuildShadow(_currentRaceItem);
				MinimapManager.UpdateMiniMapScale(_currentRaceItem,MiniMapParent,MiniMapShadow);
				ApplyMiniMapPivotAdjust(_currentRaceItem);
			}

			if (IsOnline.Value) {

				for (int i = 0; i < InputHandler.Instance.Players.Count; i++) {
					var player = InputHandler.Instance.Players[i];
					// Because && binds tighter than ||, the primary button counts only when that
					// filter is not already on, while the secondary button always counts.
					// SetGhostFilter ignores a repeat of the current filter.
					if (!FriendsOn.Value && player.MenuActions.WasPressed(ShowFriendsButton, true, false, player.CurrentDevice) ||
					    player.MenuActions.WasPressed(ShowFriendsButtonSecondary, true, false, player.CurrentDevice)) {
						// Set even when the user is not allowed to use network features.
						player.TriedToUseNetworkFeatures = true;

						if (player.User.CanUseNetworkFeatures) {
							ShowFriends();
							break;
						}
					} else if (!GlobalOn.Value && player.MenuActions.WasPressed(ShowGlobalButton, true, false, player.CurrentDevice) ||
					           player.MenuActions.WasPressed(ShowGlobalButtonSecondary, true, false, player.CurrentDevice)) {
						player.TriedToUseNetworkFeatures = true;

						if (player.User.CanUseNetworkFeatures) {
							ShowGlobal();
							break;
						}
					}
				}
			} 

			UpdateScrolling();
			
			// Sampled here and written back in LateUpdate.
			_normalizedVertical = GhostRect.verticalNormalizedPosition;

			// The binding is only written when the label's state differs.
			if (_onlineRestrictionLabel != null && IsOnlineRestricted.Value != _onlineRestrictionLabel.IsActive) {
				IsOnlineRestricted.Value = _onlineRestrictionLabel.IsActive;
			}
		}

		private void UpdateScrolling()
		{
			var scrollIncrement = GetScrollIncrement();
			// With no ghosts enabled, the upper bound is -1, so every case either returns below or
			// reselects nothing.
			var destIndex =  Mathf.Clamp(_currentSelectedGhost + scrollIncrement, 0, _enabledGhostsCount - 1);
			
			if(destIndex == _currentSelectedGhost || destIndex < 0) {
				return;
			}
			
			SelectGhostAndFocus(destIndex);
		}
		
		private void LateUpdate()
		{
			// Restores the position sampled in Update, undoing any later movement of the
			// ScrollRect within the same frame.
			GhostRect.verticalNormalizedPosition = _normalizedVertical;
		}

		private void BuildMiniMap(Race raceData)
		{
			// Fits the track into a 600×280 area, using the Z axis only when UseZAxisInMiniMap is
			// set.
			MinimapManager.SetupTrackRenderer(MiniMap, raceData.MinimapPoints, (float)raceData.MinimapRotation, raceData.RaceDistance, new Vector2(600f, 280f), (float)raceData.FinishLinePercentage, UseZAxisInMiniMap, raceData.MiniMapHeightMultiplier, false); 
		}

		private void BuildShadow(Race raceData)
		{
			// Same as BuildMiniMap, but the shadow never uses the Z axis.
			MinimapManager.SetupTrackRenderer(MiniMapShadow, raceData.MinimapPoints, (float)raceData.MinimapRotation, raceData.RaceDistance, new Vector2(600f, 280f), (float)raceData.FinishLinePercentage, false, raceData.MiniMapHeightMultiplier, false); 
		}
		
		/// <summary>
		/// Moves both the minimap and its shadow to the original position plus the race's pivot
		/// offsets over 0.2 s. Earlier tweens are killed first so two tweens never drive one
		/// transform. Because Update calls this every frame, the tweens restart each frame toward
		/// the same target.
		/// </summary>
		public void ApplyMiniMapPivotAdjust(Race raceData)
		{
			var pos = _miniMapOriginalPosition;
			
			pos.x += raceData.XPivotAdjust;
			pos.y += raceData.YPivotAdjust;

			if (_miniMapPositionTween != null) {
				_miniMapPositionTween.Kill();
			}

			if (_shadowPositionTween != null) {
				_shadowPositionTween.Kill();
			}
			
			_miniMapPositionTween = MiniMap.transform.DOLocalMove(pos, 0.2f);
			_shadowPositionTween = MiniMapShadow.transform.DOLocalMove(pos, 0.2f);
		}

		
		private void OnRaceModeImageLoaded(Texture2D texture)
		{
			// Callback for AvatarDownloader.LoadAvatar, started in SetCurrentRace.
			LiveTrialModeSprite.Value = texture;
		}

		public void PlayRace()
		{
			// A replay is used only when ghosts are on and metadata exists. Otherwise
			// HasReplayData is cleared so no stale replay is raced.
			if (StaticData.GhostEnabled  && _ghostMetadataList.Count > 0) {
				StaticData.ReplayMetadata = _ghostMetadataList[_currentSelectedGhost];
				StaticData.HasReplayData = true;
			}
			else {
				StaticData.HasReplayData = false;
			}
			
			UIStateManager.ShowNext();
		}
		
		public void SetGhostFilter(EOnlineUserFilter filter)
		{
			// Returns early when the filter is unchanged, so the same filter never triggers a
			// refetch.
			if (StaticData.GhostFilter == filter) {
				return;
			}

			// Blocks input briefly while the list reloads.
			DisableInputStateBased.Instance.BlockDelayed(0.2f);
			
			StaticData.GhostFilter = filter;
			UserProfilePersistence.Instance.SetGhostFilter(StaticData.GhostFilter);
			RefreshGhostKeys();
			RefreshGhosts();
		}

		public void EnableGhost() {
			// Keeps the static flag read by gameplay and the UI binding in step, and persists the
			// choice.
			StaticData.GhostEnabled = GhostEnabled.Value = true;
			UserProfilePersistence.Instance.SetGhostEnabled(true);
		 
			RefreshGhostKeys();
			SelectGhostAndFocus(_currentSelectedGhost);
			// The screen is flagged as network-restricted only while ghosts are enabled.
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

		public void RefreshGhostKeys()
		{
			// Runs deferred, so the hints change only once no overlay layer is on top.
			StartCoroutine(RefreshGhostKeysDelayed());
		}
		
		private void RefreshPrizeKey()
		{
			StartCoroutine(RefreshPrizeKeyDelayed());
		}
		
		private IEnumerator RefreshPrizeKeyDelayed()
		{
			// Waits until the base layer is on top before toggling the prize command.
			yield return new WaitUntil(() => UIStateManager.GetTopActiveLayer() == 0);

			var showPrizeButton = LiveTrialsSeason.Instance.HasPrize();
			
			ScreenMappedActionsManager.ToggleCommand("show_prize_button", showPrizeButton);
		}
		
		private IEnumerator RefreshGhostKeysDelayed()
		{
			yield return new WaitUntil(() => UIStateManager.GetTopActiveLayer() == 0);

			
			// Exactly one of the enable and disable ghost commands is shown, matching
			// StaticData.GhostEnabled.
			if (!StaticData.GhostEnabled) {
				ScreenMappedActionsManager.ToggleCommand("enable_ghost", true);
				ScreenMappedActionsManager.ToggleCommand("disable_ghost", false);
			}
			else {
				ScreenMappedActionsManager.ToggleCommand("enable_ghost", false);
				ScreenMappedActionsManager.ToggleCommand("disable_ghost", true);
			}
		}
	}
}
