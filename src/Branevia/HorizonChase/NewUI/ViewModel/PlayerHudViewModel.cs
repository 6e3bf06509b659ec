using System;
using Branevia.Messaging;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.LiveTrials;
using Branevia.HorizonChase.Model.Game;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using Branevia.Util;
using UnityEngine;
using System.Linq;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.UI.Base;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    /// <summary>
    /// Hud view model.
    /// Handles data bindings for the interface, listen to various events
    /// in the gameplay and handles a few actions with key interfaces.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class PlayerHudViewModel : SingletonViewModel<PlayerHudViewModel>
    {
        #region Users Input Events Data Bindings

        /// <summary>
        /// 0, 1, 2, 3 is P1, 2, 3 or 4. There's no particular reason for this number start sequence.
        /// </summary>
        public int PlayerId;

        /// <summary>
        /// Whether the hud should show the player name
        /// </summary>
        public PropertyBinding<bool> ShowPlayerNames;

        #endregion

        #region Events

        /// <summary>
        /// The countdown timer has started
        /// </summary>
        public PropertyBinding<Signal> CountDownStart;

        /// <summary>
        /// Occurs when the game is unpaused.
        /// This is different than when the the countdown has finished,
        /// happening BEFORE the countdown finishes.
        /// </summary>
        public PropertyBinding<Signal> CountDownBackFromPause;

        /// <summary>
        /// Occurs when the player position has changed.
        /// </summary>
        public PropertyBinding<Signal> OnPositionChange;

        /// <summary>
        /// Occurs any time the player advances a lap
        /// </summary>
        public PropertyBinding<Signal> OnLapChange;

        /// <summary>
        /// Occurs one time in the race, when the player advances to the final lap, if there's more than one lap.
        /// </summary>
        public PropertyBinding<Signal> OnFinalLap;

        /// <summary>
        /// Occurs when the player has finished a lap timer and he has bettered his own time
        /// </summary>
        public PropertyBinding<Signal> OnLapTimeBetter;

        /// <summary>
        /// Occcurs when he did not bettered his time.
        /// </summary>
        public PropertyBinding<Signal> OnLapTimeWorse;

        /// <summary>
        /// Occurs any time the player uses one of her nitro boosts
        /// </summary>
        public PropertyBinding<Signal> OnNitroActivated;

        /// <summary>
        /// Occurs when the player collects a Nitro from the starting grid
        /// </summary>
        public PropertyBinding<Signal> OnNitroCollected;

        /// <summary>
        /// Occurs when the player collects all coins on one lap
        /// </summary>
        public PropertyBinding<Signal> OnAllCoinsCollected;

        /// <summary>
        /// Occurs when the player collects all boost coins on one lap
        /// </summary>
        public PropertyBinding<Signal> OnAllBoostCoinsCollected;

        /// <summary>
        /// Occurs when the player collects all golden coins on one lap
        /// </summary>
        public PropertyBinding<Signal> OnAllGoldenCoinsCollected;

        #endregion

        #region Data Bindings

        /// <summary>
        /// The player speed expressed in the current measure unit
        /// </summary>
        public PropertyBinding<int> PlayerSpeed;

        /// <summary>
        /// How many laps to go
        /// </summary>
        public PropertyBinding<int> LapsLeft;

        /// <summary>
        /// The measure unit of the player speed
        /// </summary>
        public PropertyBinding<string> SpeedUnits;

        /// <summary>
        /// A string hor "{X}/{Y}" where X id the current lap - 1, and Y is the number of laps. Both capped in min and max
        /// </summary>
        public PropertyBinding<string> CurrentAndTotalLaps;

        /// <summary>
        /// The player position, from 1 to number of players
        /// </summary>
        public PropertyBinding<int> PlayerPosition;

        /// <summary>
        /// Suffix for the position number (2nd, 13th, etc)
        /// </summary>
        public PropertyBinding<string> PlayerPositionSuffix;

        /// <summary>
        /// Current lap time, in minutes
        /// </summary>
        public PropertyBinding<int> ElapsedMinutes;

        /// <summary>
        /// Current lap time - seconds part
        /// </summary>
        public PropertyBinding<int> ElapsedSeconds;

        /// <summary>
        /// Current lap time - miliseconds part
        /// </summary>
        public PropertyBinding<int> ElapsedMillis;

        /// <summary>
        /// Last lap time, in minutes
        /// </summary>
        public PropertyBinding<int> LastLapMinutes;

        /// <summary>
        /// Last lap time - seconds part
        /// </summary>
        public PropertyBinding<int> LastLapSeconds;

        /// <summary>
        /// Last lap time - miliseconds part
        /// </summary>
        public PropertyBinding<int> LastLapMillis;

        /// <summary>
        /// How many nitros the player has remaining.
        /// </summary>
        public PropertyBinding<int> RemainingNitros;

        /// <summary>
        /// Ammount of fuel remaining.
        /// </summary>
        public PropertyBinding<float> RemainingFuel;

        /// <summary>
        /// Player rpm rate, may go from 0 to 1
        /// </summary>
        public PropertyBinding<float> Rpm;

        /// <summary>
        /// Gear the player is on.
        /// </summary>
        public PropertyBinding<int> Gear;

        /// <summary>
        /// Player Name
        /// </summary>
        public PropertyBinding<string> PlayerName;

        /// <summary>
        /// Whether the fuel is low or not
        /// </summary>
        public PropertyBinding<bool> FuelLow;

        /// <summary>
        /// Whether the fuel has drained out
        /// </summary>
        public PropertyBinding<bool> FuelEmpty;

        /// <summary>
        /// Player's color
        /// </summary>
        public PropertyBinding<EPlayerColor> PlayerColor;

        /// <summary>
        /// Event which is called when the player has perfect starting
        /// </summary>
        public PropertyBinding<bool> IsPerfectStarting;

        /// <summary>
        /// Event which is called when the player is start boosting
        /// </summary>
        public PropertyBinding<bool> IsStartBoosting;

        /// <summary>
        /// Event which is called when the player has bad starting (start boosting failed)
        /// </summary>
        public PropertyBinding<bool> IsStartBoostingFailed;

        /// <summary>
        /// Whether the race has finished but the player needs to retry
        /// </summary>
        public PropertyBinding<bool> ShowRetryButton;

        public PropertyBinding<bool> HasNewRecord;
        public PropertyBinding<bool> LiveTrialsNoHud;
        public PropertyBinding<bool> RookieHud;
        [HideInInspector] public Action<bool> OnFuelLow;

        #endregion

        #region Public properties

        public bool IsInitialized
        {
            // False until Initialize has fetched the Animator and Unity has initialized it.
            get { return _animator != null && _animator.isInitialized; }
        }

        #endregion

        public ScreenMappedLegendViewModel ActionsLegendViewModel;

        /// <summary>
        /// How often we should refresh the information in the UI.
        /// This number will determine how many frames we should ignore between updates
        /// </summary>
        [Range(1, 10)] public int UpdateFrequency = 5;

        /// <summary>
        /// Frames to count until we refresh the UI again, reseted by UpdateFrequency
        /// </summary>
        private int _framesToUpdate;

        /// <summary>
        /// Custom player animator
        /// </summary>
        private Animator _animator;

        /// <summary>
        /// The current trophy animation name that has been triggered
        /// </summary>
        private string _trophyAnimationName;

        /// <summary>
        /// Player gameplay data container
        /// </summary>
        private PlayerGameplayData _playerData;

        /// <summary>
        /// Currently loaded speed unit, to handle with localization
        /// </summary>
        private SpeedConverterUtils.SpeedUnity _currentSpeedUnit;

        /// <summary>
        /// Owner of this hud manager
        /// </summary>
        private HudManager _owner;

        /// <summary>
        /// Current lap
        /// </summary>
        public int _currentLap;

        /// <summary>
        /// Total of laps to do.
        /// </summary>
        public int _totalLaps;

        /// <summary>
        /// Measurement type for speed. Needs to be here otherwise, when localizing, the property
        /// will call the setter, and it will fire binding changes. To avoid it, we're getting it here.
        /// </summary>
        private string _speedUnits;

        /// <summary>
        /// Suffix strings, for different languages.
        /// </summary>
#pragma warning disable 414
        private static string[] _positionSuffix;
#pragma warning restore 414

        /// <summary>
        /// Get which player this VM belongs to.
        /// To preserve compatibility and not need to setup n components, it's just an Enum +1
        /// </summary>
        private ETargetPlayer _targetPlayer =>
            (ETargetPlayer) (PlayerId + 1) ;

        /// <summary>
        /// Prepares initial variables and events that will need to be handled
        /// </summary>
        /// <param name="playerId">Player's Id</param>
        /// <param name="numPlayers">Number of players</param>
        /// <param name="owner">Owner manager, that handles most events</param>
        public void Initialize(int playerId, int numPlayers, HudManager owner)
        {
            // initializes the events
            CountDownStart.Value = new Signal();
            CountDownBackFromPause.Value = new Signal();
            OnPositionChange.Value = new Signal();
            OnLapChange.Value = new Signal();
            OnFinalLap.Value = new Signal();
            OnLapTimeBetter.Value = new Signal();
            OnLapTimeWorse.Value = new Signal();
            OnNitroActivated.Value = new Signal();
            OnNitroCollected.Value = new Signal();
            OnAllCoinsCollected.Value = new Signal();
            OnAllBoostCoinsCollected.Value = new Signal();
            OnAllGoldenCoinsCollected.Value = new Signal();

            PlayerId = playerId;
            // Starting the countdown at the player id spreads the HUDs' refreshes over different
            // frames instead of all firing on the same one.
            _framesToUpdate = playerId; // starts somewhere random
            _owner = owner;

            _animator = GetComponent<Animator>();

            RRApplication.Instance.Game.OnCountdownStart += OnCountdownStart;
            RRApplication.Instance.Game.OnBackFromPause += OnBackFromPause;
            RRApplication.Instance.Game.OnOutOfFuel += OnOutOfFuel;
            RRApplication.Instance.Game.OnRaceFinished += OnRaceFinished;

            // initial command and countdown
            CountDownStart.Value = new Signal();
            CountDownBackFromPause.Value = new Signal();

            // events
            ShowPlayerNames.Value = true;
            // The names stay visible for the owner's PlayerNameDuration, then HidePlayerNames
            // clears the flag.
            EventProxy.InvokeLater(_owner.PlayerNameDuration, HidePlayerNames, false);
            OnFuelLow += HandleOnFuelLow;

            // minimap
            var miniMap = GetComponentInChildren<MinimapManager>();
            if (miniMap != null)
            {
                miniMap.PlayerId = playerId;
                miniMap.PlayerHudViewModel = this;
            }

            // laps
            _currentLap = 1;
            // Lap display starts at 1 of the game mode's lap count until the first lap change
            // event arrives.
            _totalLaps = StaticData.GameModeData.NumberOfLaps;

            // keycheck
            var actionsroot = GetComponentInChildren<ScreenMappedActionsRoot>(true);
            // Assumes the HUD prefab contains these components, since both lookups include
            // inactive children and are not null-checked.
            actionsroot.TargetPlayer = _targetPlayer;
            var legend = GetComponentInChildren<ScreenMappedLegendViewModel>(true);
            legend.TargetPlayer = _targetPlayer;

            // Retry is only offered in Campaign, LiveTrials and ExtraCampaign modes; this value
            // also drives the quick_restart key display.
            ShowRetryButton.Value =
                StaticData.SelectedGameMode == EGameMode.Campaign ||
                StaticData.SelectedGameMode == EGameMode.LiveTrials ||
                StaticData.SelectedGameMode == EGameMode.ExtraCampaign;
        }

        public void SetLiveTrialsNoHud()
        {
            // live trials show HUD mode
            LiveTrialsNoHud.Value = !StaticData.GameModeData.NoHud();
        }

        public void SetRookieHud()
        {
            // Any campaign other than Extra Campaigns
            if (StaticData.SelectedGameMode != EGameMode.ExtraCampaign)
            {
                RookieHud.Value = true;
                return;
            }

            // Only in Extra Campaigns
            var campaign = ExtraCampaignGameModeData.GetLoadedCampaign();
            // Inside Extra Campaigns only the rookie mode campaign turns the rookie HUD off.
            RookieHud.Value = campaign != ExtraCampaign.RookieModeCampaign;
        }

        /// <summary>
        /// Should be handled only when there is a PlayerData available
        /// </summary>
        private void HandlePlayerDataStart()
        {
            // Subscribed once, on the first frame the player data is found, and never unsubscribed
            // here.
            _playerData.PlayerCar.OnNitro += HandleOnNitro;
            _playerData.PlayerCar.OnNitroCollect += HandleOnNitroCollect;
            _playerData.PlayerCar.OnLapChange += HandleOnLapChange;
            _playerData.PlayerCar.LapTimes.onLapTime += HandleOnLapTime;
            _playerData.PlayerCar.OnAllCoinsCollected += HandleAllCoinsCollected;
            _playerData.PlayerCar.OnAllGoldenCoinsCollected += HandleAllGoldenCoinsCollected;
            _playerData.PlayerCar.OnAllBoostCoinsCollected += HandleAllBoostCoinsCollected;
            PlayerName.Value = _playerData.RacerName;
            PlayerColor.Value = _playerData.PlayerColor;
            CurrentAndTotalLaps.Value = $"{_currentLap}/{_totalLaps}";
        }

        /// <summary>
        /// Called when the position changes
        /// </summary>
        private void RefreshPosition(bool dispatchEvent = true)
        {
            // Despite its name this holds whether no position had been shown yet, that is whether
            // the stored value is still 0.
            var prevPosition = PlayerPosition.Value == 0;

            PlayerPosition.Value = _playerData.RacePosition;
            PlayerPositionSuffix.Value = GetPlayerPositionSuffix();

            // The first real position is shown silently, so the change animation only plays on
            // later overtakes.
            if (dispatchEvent && !prevPosition) // make sure it doesn't call before the race started
            {
                OnPositionChange.Value.Dispatch();
            }
        }

        /// <summary>
        /// Refresh hud interface every N frames, specified in the setting UpdateFrequency.
        /// </summary>
        private void LateUpdate()
        {
            if (RRApplication.Instance == null)
            {
                return;
            }
            
            // Player data can appear some frames after the HUD is enabled, so it is polled each
            // frame and the first frame it is found does no refresh.
            if (null == _playerData)
            {
                // retrieve playerdata
                if (StaticData.CurrentRaceData != null && StaticData.CurrentRaceData.PlayerData != null &&
                    StaticData.CurrentRaceData.PlayerData.Count > PlayerId)
                {
                    _playerData = StaticData.CurrentRaceData.PlayerData[PlayerId];
                    if (_playerData != null)
                    {
                        // player data start!
                        HandlePlayerDataStart();
                    }
                }

                return;
            }

            // Position is checked every frame rather than on the throttled cycle, so overtakes
            // appear at once; it freezes once the race ends.
            if (_playerData.RacePosition != PlayerPosition.Value && !_playerData.HasRaceEnded)
            {
                RefreshPosition();
            }

            _framesToUpdate--;

            if (!TimeManager.isPaused && !_playerData.HasRaceEnded)
            {
                // Before the game starts the UI refreshes every frame; afterwards only once every
                // UpdateFrequency frames, for example every 5 with the default.
                if (_framesToUpdate <= 0 || !RRApplication.Instance.Game.HasGameStarted)
                    // on the countdown, we refresh everyframe
                {
                    _framesToUpdate = UpdateFrequency;
                    RefreshUI();
                }
            }
        }

        /// <summary>
        /// This function actually refreshes all data in the view model that depends on
        /// the playerdata.
        /// </summary>
        private void RefreshUI()
        {
            if (TimeManager.isPaused)
            {
                return;
            }

            var totalTime = _playerData.PlayerCar.LapTimes != null ? _playerData.PlayerCar.LapTimes.TotalTime : 0f;
            DecomposeTime(totalTime, ElapsedMinutes, ElapsedSeconds, ElapsedMillis);

            // When the car's property manager asks for speed masking, the speed without rubber
            // banding is shown instead of the actual speed.
            var rawSpeed = _playerData.PlayerCar.PropertyManager.GetMaskSpeedCounter()
                ? _playerData.PlayerCar.CurrentSpeedNoRubberBanding
                : _playerData.PlayerCar.CurrentSpeed;

            PlayerSpeed.Value = GetSpeed(rawSpeed, SpeedUnits);
            Rpm.Value = _playerData.PlayerCar.FilteredRPM;
            Gear.Value = _playerData.PlayerCar.IsActive ? _playerData.PlayerCar.GearBox.CurrentGear : 0;

            RemainingNitros.Value = _playerData.RemainingNitros;
            if (_playerData.RemainingFuel > 0)
            {
                RemainingFuel.Value = _playerData.RemainingFuel;
            }
            else if (_playerData.RemainingReserveFuel > 0)
            {
                // While running on reserve fuel the gauge alternates between 0.01 and 0 every half
                // second, for example 0.01 at Time.time 1.2 and 0 at 1.7, making it blink.
                RemainingFuel.Value = (int)(Time.time * 2) % 2 == 0 ? 0.01f : 0f;
            }
            else
            {
                RemainingFuel.Value = 0;
            }
            // Any state other than Full counts as low, including Empty.
            var isFuelLow = _playerData.FuelState != EFuelState.Full;
            // OnFuelLow is raised only on a transition, before FuelLow is updated, so its handler
            // sees the new value first.
            if (!FuelLow.Value && isFuelLow)
            {
                OnFuelLow.SafeCall(true);
            }
            else if (FuelLow.Value && !isFuelLow)
            {
                OnFuelLow.SafeCall(false);
            }
            FuelLow.Value = isFuelLow;
            FuelEmpty.Value = _playerData.FuelState == EFuelState.Empty;

            // A perfect start is shown while the base car is not yet active.
            IsPerfectStarting.Value = !_playerData.BaseCar.IsActive;
            // A dead band of plus or minus 0.02 around zero leaves small start boost values
            // showing neither success nor failure.
            IsStartBoosting.Value = _playerData.BaseCar.CarEngine.StartBoost > 0.02f;
            IsStartBoostingFailed.Value = _playerData.BaseCar.CarEngine.StartBoost < -0.02f;
        }

        private void HandleOnFuelLow(bool value)
        {
            FuelLow.Value = value;
        }

        private void HandleOnLapTime(float time, bool isBest)
        {
            DecomposeTime(time, LastLapMinutes, LastLapSeconds, LastLapMillis);
            (isBest ? OnLapTimeBetter : OnLapTimeWorse).Value.Dispatch();
        }

        /// <summary>
        /// Called when player has advanced a lap.
        /// </summary>
        /// <param name="baseCar">BaseCar that is calling</param>
        /// <param name="lap">Current lap</param>
        private void HandleOnLapChange(BaseCar baseCar, int lap)
        {
            // A lap value one past the total gives 0 laps left; for example with 3 laps, lap 3
            // gives 1 left and lap 4 gives 0.
            LapsLeft.Value = Mathf.Max(0, (_totalLaps - lap) + 1);
            // Capped so the counter never shows a value like 4/3 after crossing the finish line.
            _currentLap = Mathf.Min(lap, _totalLaps);
            CurrentAndTotalLaps.Value = $"{_currentLap}/{_totalLaps}";
            // Lap events do not fire at 0 laps left, and the final lap cue fires only when exactly
            // one lap is left.
            if (LapsLeft.Value > 1)
            {
                OnLapChange.Value.Dispatch();
            }
            else if (LapsLeft.Value == 1)
            {
                OnFinalLap.Value.Dispatch();
            }
        }

        private void HandleOnNitroCollect()
        {
            OnNitroCollected.Value.Dispatch();
        }

        private void HandleOnNitro(int i1)
        {
            OnNitroActivated.Value.Dispatch();
        }

        private void HandleAllCoinsCollected(PlayerCar playerCar)
        {
            // The coin events are filtered by player id because the handler receives the car that
            // raised them.
            if (playerCar.PlayerId != PlayerId)
            {
                return;
            }

            OnAllCoinsCollected.Value.Dispatch();
        }

        private void HandleAllBoostCoinsCollected(PlayerCar playerCar)
        {
            if (playerCar.PlayerId != PlayerId)
            {
                return;
            }

            OnAllBoostCoinsCollected.Value.Dispatch();
        }

        private void HandleAllGoldenCoinsCollected(PlayerCar playerCar)
        {
            if (playerCar.PlayerId != PlayerId)
            {
                return;
            }

            OnAllGoldenCoinsCollected.Value.Dispatch();
        }

        /// <summary>
        /// Handler of the event that fires when the game comes back from pause.
        /// We dispatch the event CountDownBackFromPause if the game has already started.
        /// </summary>
        private void OnBackFromPause()
        {
            // A resume during the opening countdown dispatches nothing.
            if (RRApplication.Instance.Game.HasGameStarted)
            {
                CountDownBackFromPause.Value.Dispatch();
            }
        }

        /// <summary>
        /// Called when the Start event has fired from RRApplication
        /// </summary>
        private void OnCountdownStart()
        {
            CountDownStart.Value.Dispatch();
        }

        /// <summary>
        /// Called after the event to hide the player names animate.
        /// </summary>
        private void HidePlayerNames()
        {
            ShowPlayerNames.Value = false;
        }

        /// <summary>
        /// Called when any player has finished the race.
        /// We show the trophy according to the final position, once.
        /// </summary>
        /// <param name="playerCar">The player that has finished the race.</param>
        private void OnRaceFinished(PlayerCar playerCar)
        {
            // The game-wide race finished event fires for every car, so only this HUD's player is
            // handled.
            if (PlayerId != playerCar.PlayerId)
            {
                return;
            }

            // RacePosition is zero-based here, so adding 1 gives 1st, 2nd and 3rd; all other
            // places share one animation.
            switch (playerCar.RacePosition + 1)
            {
                case 1:
                    _trophyAnimationName = "race_end_1st";
                    break;
                case 2:
                    _trophyAnimationName = "race_end_2nd";
                    break;
                case 3:
                    _trophyAnimationName = "race_end_3rd";
                    break;
                default:
                    _trophyAnimationName = "race_end_any";
                    break;
            }

            // Total time is pushed once more here, because LateUpdate stops refreshing after the
            // race has ended.
            var totalTime = _playerData.PlayerCar.LapTimes != null ? _playerData.PlayerCar.LapTimes.TotalTime : 0f;
            DecomposeTime(totalTime, ElapsedMinutes, ElapsedSeconds, ElapsedMillis);
            _animator.SetBool(_trophyAnimationName, true);

            if (StaticData.SelectedGameMode == EGameMode.Campaign)
            {
                // A new record is only flagged in Campaign mode, and only when the time is
                // strictly below the previous best.
                HasNewRecord.Value = totalTime < playerCar.PlayerGameplayData.PreviousBestTime;
            }
            else
            {
                HasNewRecord.Value = false;
            }

            // only active for 1 player
            if (StaticData.SelectedGameMode == EGameMode.LiveTrials && StaticData.NumPlayers == 1)
            {
                // Live trial scores are shown only in single-player races and only when the season
                // has a prize.
                if (!LiveTrialsSeason.Instance.HasPrize())
                {
                    return;
                }

                var rank = playerCar.RacePosition + 1;
                var goldenCoinsCollected = playerCar.PlayerGameplayData.CollectedGoldenCoins;

                var totalGoldenCoins = StaticData.Race.NumberOfCoins; // golden coins;
                var livetrialsScore = SingletonViewModel<RewardsScoreTotalLiveTrialsViewModel>.Instance;
                livetrialsScore.ShowTotalScore(
                    rank,
                    goldenCoinsCollected, totalGoldenCoins,
                    0, 0, // non golden coin objectives
                    100);
            }
        }

        /// <summary>
        /// Clear the trophy.
        /// </summary>
        public void HideTrophy()
        {
            // Clears whichever animator bool was last set, which covers both the finish trophy and
            // race_over.
            if (!string.IsNullOrEmpty(_trophyAnimationName))
            {
                _animator.SetBool(_trophyAnimationName, false);
            }
        }

        /// <summary>
        /// Called when any player has run out of fuel.
        /// We show the race over animation for this player.
        /// </summary>
        /// <param name="playerCar">The player that has run out of fuel.</param>
        private void OnOutOfFuel(PlayerCar playerCar)
        {
            if (PlayerId != playerCar.PlayerId)
            {
                return;
            }

            _trophyAnimationName = "race_over";
            _animator.SetBool(_trophyAnimationName, true);
        }

        private void ShowKeyDisplays()
        {
            ScreenMappedActionsManager.ToggleCommand(_targetPlayer, "quick_restart", ShowRetryButton.Value);
            ScreenMappedActionsManager.ToggleCommand(_targetPlayer, "select", true);
            ScreenMappedActionsManager.ToggleCommand(_targetPlayer, "resume", true);
        }

        private void HideKeyDisplays()
        {
            ScreenMappedActionsManager.ToggleCommand(_targetPlayer, "quick_restart", false);
            ScreenMappedActionsManager.ToggleCommand(_targetPlayer, "resume", false);
            ScreenMappedActionsManager.ToggleCommand(_targetPlayer, "select", false);
        }


        [ExcludeFromBinding]
        public void CallPauseScreen(bool isCaller)
        {
            // The player who paused gets the pause_menu state and the other players get the plain
            // pause state.
            _animator.SetBool(isCaller ? "pause_menu" : "pause", true);
            ShowKeyDisplays();
        }

        [ExcludeFromBinding]
        public void HidePauseScreen()
        {
            _animator.SetBool("pause_menu", false);
            // Both pause bools are cleared, because this HUD does not record which of the two it
            // set.
            _animator.SetBool("pause", false);
            HideKeyDisplays();

            if (null != DisableInputStateBased.Instance)
            {
                // Input is blocked for half a second after unpausing, so the resume button press
                // does not also reach gameplay.
                DisableInputStateBased.Instance.BlockDelayed(0.5f);
            }
        }

        [ExcludeFromBinding]
        public void DestroyActiveHud()
        {
            // Destroys every active sibling HUD, not only this one.
            foreach (Transform child in transform.parent)
            {
                if (child.gameObject.activeSelf)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        #region View Actions

        public void PauseGame()
        {
            _owner.PauseGame(PlayerId);
        }

        public void ResumeGame()
        {
            _owner.ResumeGame();
        }

        public void RetryGame()
        {
            UIStateManager.ShowGenericPopup(EPopupType.RetryGame,
                () => RRApplication.Instance.OnConfirmationClick(ConfirmationType.Retry));
        }

        public void QuickRetry()
        {
            RRApplication.Instance.OnConfirmationClick(ConfirmationType.Retry);
        }

        public void QuitGame()
        {
            var quitPopup = (StaticData.SelectedGameMode == EGameMode.Tournament)
                ? EPopupType.QuitTournament
                : (StaticData.SelectedGameMode == EGameMode.Endurance)
                    ? EPopupType.QuitEndurance
                    : EPopupType.QuitGame;

            UIStateManager.ShowGenericPopup(quitPopup,
                () =>
                {
                    RRApplication.Instance.OnConfirmationClick(ConfirmationType.Quit);
                    // Set in the confirm callback after the quit has been requested, so choosing
                    // cancel leaves the post-race target as it was.
                    StaticData.ETargetScreenAfterRace = StaticData.ETargetAfterRace.Same;
                });
        }

        #endregion

        #region Utility & Custom Functionality

        private int GetSpeed(float rawSpeed, PropertyBinding<string> unit)
        {
            var currentUnit = UserProfilePersistence.Instance.UserProfile.FavoriteSpeedUnity;
            var speed = SpeedConverterUtils.ConvertMetersPerSecondTo(currentUnit, rawSpeed);

            // mask speed if it is active
            if (RRApplication.Instance.Configuration.ActivateSpeedMasking)
                speed *= RRApplication.Instance.Configuration.SpeedMaskingFactor;

            // The label is re-localized only when the favorite unit changes or it is still empty,
            // so unit switches made mid-race are picked up without repeated lookups.
            if (_currentSpeedUnit != currentUnit || string.IsNullOrEmpty(unit.Value))
            {
                // change current unit.
                _currentSpeedUnit = currentUnit;
                unit.Value = TextLocalization.Localize($"{currentUnit.ToString().ToLowerInvariant()}_abbreviation");
            }

            return Mathf.RoundToInt(speed);
        }

        private void DecomposeTime(float timeInSeconds,
            PropertyBinding<int> minutes, PropertyBinding<int> seconds, PropertyBinding<int> millis)
        {
            // TimeSpan components wrap, so times of an hour or more lose the hours; for example
            // 3725.456 s shows 2 min 5 s.
            var span = TimeSpan.FromSeconds(timeInSeconds);
            minutes.Value = span.Minutes;
            seconds.Value = span.Seconds;
            // Hundredths of a second, for example 456 ms becomes 45.
            millis.Value = span.Milliseconds / 10;
        }

        public string GetPlayerPositionSuffix()
        {
            if (null == _positionSuffix)
            {
                // The table is lazily filled with 32 entries: positions 1 to 20 are localized keys
                // from "_01" to "_20", and 0 and 21 to 31 use "th".
                _positionSuffix = new string[32];
                for (var i = 0; i < _positionSuffix.Length; ++i)
                {
                    if (i > 0 && i <= 20)
                    {
                        _positionSuffix[i] = TextLocalization.Localize($"_{i:0#}");
                    }
                    else
                    {
                        _positionSuffix[i] = "th";
                    }
                }
            }

            // Index 0, shown before the race starts, returns "th"; positions of 32 or more would
            // fall outside the table.
            return _positionSuffix[PlayerPosition.Value];
        }

        #endregion

        private void OnEnable()
        {
            UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
            TextLocalization.OnLocalize += OnLocalize;
            SetLiveTrialsNoHud();
            SetRookieHud();
            InputHandler.Instance.OnFocusedDeviceTypeChanged += OnFocusedDeviceTypeChanged;
        }

        private void OnFocusedDeviceTypeChanged()
        {
            ActionsLegendViewModel.RefreshActions(true);
            RefreshKeyDisplay();
        }

        private void OnLocalize()
        {
            // Dropping the cache makes the next lookup rebuild the suffixes in the new language,
            // and the position is redisplayed without dispatching the change event.
            _positionSuffix = null;
            RefreshPosition(false);
        }

        private void OnDisable()
        {
            UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
            TextLocalization.OnLocalize -= OnLocalize;
            InputHandler.Instance.OnFocusedDeviceTypeChanged -= OnFocusedDeviceTypeChanged;
        }

        private void RefreshKeyDisplay()
        {
            // The key prompts are only re-shown while paused with no overlay above the base layer,
            // and only on the next frame.
            if (TimeManager.isPaused && UIStateManager.GetTopActiveLayer() == 0)
            {
                EventProxy.InvokeNextFrame(ShowKeyDisplays);
            }
        }

        private void OnAfterViewStateChange(string fromState, string toState, int layer, object context)
        {
            RefreshKeyDisplay();
        }

        public void ShowOptions()
        {
            UIStateManager.ShowOptions();
        }
    }
}
