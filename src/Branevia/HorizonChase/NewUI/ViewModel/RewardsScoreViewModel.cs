/*
 * Runs the post-race rewards screen: each enable builds a RewardsPanelModelBinding from the
 * current race's player data, injects it, and starts ShowCards. ShowCards reveals the position,
 * coin, fuel and total panels one after another, with delays a key press can shorten. Alongside,
 * SetupTotalScore starts the RewardsScoreTotalViewModel animation, and ShowCards steps it forward
 * by calling its ShowPosition, ShowCoins, ShowTotal, ShowFuelBonus and SkipTotal at matching
 * points. Once the total animation reports completion and any tutorial popup has closed, _canExit
 * is set. Update then enables the on-screen commands once, and Next or LeaveToMap leave the
 * screen, possibly to the campaign ending.
 */
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using Branevia.Util;
using com.branevia.retroracers.model.item.game.upgrade;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    [Injects(typeof(RewardsPanelModelBinding))]
    public class RewardsScoreViewModel : Branevia.UI.MVVM.ViewModel
    {
        [Header("Tutorial Delays")]
        
        [SerializeField] private float _scoreTutorialDelay = 3.5f;
        [SerializeField] private float _proTutorialDelay = 3.2f;
        
        private RewardsPanelModelBinding _rewardsModelBinding;
        private RewardsPanelModelBinding.BaseRewardsPanelModelBinding _currentPanel;
		
        /// <summary>
        /// Set once in the fuel step to the fuel panel's CoinsEarned.
        /// </summary>
        public PropertyBinding<int> FuelDirectValue = new PropertyBinding<int>();
        
        private int _stepIndex;
        private float _incrementTime;
        private float _enableExitTime;

        /// <summary>
        /// Set true only after the whole card sequence and any tutorial; it gates ShowKeyDisplays,
        /// Next and LeaveToMap, but not Retry.
        /// </summary>
        private bool _canExit;
        private bool _alreadyCalledTitleScene;
        
        private bool _shownKeyDisplay;
        
        /// <summary>
        /// Set by the onComplete callback given to ShowTotalScore; ShowCards waits on it before the
        /// tutorial and exit steps.
        /// </summary>
        private bool _finishedTotalScore;

        /// <summary>
        /// Copied from the position panel just before the fuel add-up and read later by ShowEnding.
        /// </summary>
        private int _playerPosition;
        [Header("Delays")]
        public float beforeCoinBoard;
        public float beforeCoinCount;
        public float beforeFuelBoard;
        public float beforeFuelPanelFinish;
        public float betweenFuelEndAndTotal;
        public float beforeFuelAddUp;

        private float _startTime;

        /// <summary>
        /// Skip state shared by every delay of one stage: once a press marks it, later delays using
        /// the same instance return at once, so one press skips the rest of that stage. Name only
        /// feeds the log calls.
        /// </summary>
        private class SkipInstance
        {
            public bool HasSkipped;
            public readonly string Name;

            public SkipInstance(string name)
            {
                Name = name;
            }
        }

        /// <summary>
        /// Checked only by SkipableDelayRoutine; it turns true 0.15 s after ShowCards starts and is
        /// set back to false before the fuel add-up, after which those delays run their full time.
        /// The coin count and total loops read input directly and ignore it.
        /// </summary>
        private bool _canSkip;

        private void OnEnable()
        {
            Init();
        }

        #region Fields
        /// <summary>
        /// Runs on every enable, so reopening the screen resets the exit state, rebuilds the
        /// binding from StaticData.CurrentRaceData and restarts the sequence.
        /// </summary>
        private void Init()
        {
            _canExit = false;
            _alreadyCalledTitleScene = false;
            _shownKeyDisplay = false;
            _finishedTotalScore = false;

            var playerDatas = StaticData.CurrentRaceData.PlayerData;
            _rewardsModelBinding = new RewardsPanelModelBinding(playerDatas);

            InjectObject(_rewardsModelBinding);
            StartCoroutine(ShowCards());
        }
        #endregion

        /// <summary>
        /// ForceRefresh runs every frame; the command toggles run once, on the first frame after
        /// _canExit.
        /// </summary>
        private void Update()
        {
            if (_canExit && !_shownKeyDisplay)
            {
                ShowKeyDisplays();
            }

            _rewardsModelBinding.ForceRefresh();
        }

        private void ShowKeyDisplays()
        {
            // Next is offered only when the campaign records the race as passed; retry and map are
            // always enabled.
            bool hasPassedRace = CampaignProgressController.HasPassedRace(StaticData.Race);

            ScreenMappedActionsManager.ToggleCommand("next", hasPassedRace);
            ScreenMappedActionsManager.ToggleCommand("retry", true);
            ScreenMappedActionsManager.ToggleCommand("go_to_map", true);

            _shownKeyDisplay = true;
        }

        /// <summary>
        /// The two empty yields delay the call by two frames. Fuel comes from the first PlayerData
        /// entry, and the callback sets _finishedTotalScore for ShowCards.
        /// </summary>
        IEnumerator SetupTotalScore()
        {
            yield return null;
            yield return null;
            
            Log("[RewardsScoreViewModel] Setting Up TotalViewModel");

            int highScore = UserProfilePersistence.Instance.GetPlayerRace(StaticData.Race.ItemId).Score;
            int raceCoinReward = StaticData.Race.TokenPrize;

            // show others
            RewardsScoreTotalViewModel.Instance.ShowTotalScore(
                _rewardsModelBinding.PositionModel.Position,
                _rewardsModelBinding.CoinsModel.CoinsEarned,
                _rewardsModelBinding.CoinsModel.MaxCoins,
                StaticData.CurrentRaceData.PlayerData[0].RemainingFuelUnits,
                highScore, raceCoinReward, 
                () => _finishedTotalScore = true
            );
        }

        void Log(string format, params object[] args)
        {
        }

        /// <summary>
        /// The nested blocks only scope the stage variables; execution is one linear sequence, with
        /// EnableSkipDelayed and SetupTotalScore running as separate coroutines started before the
        /// first stage.
        /// </summary>
        IEnumerator ShowCards()
        {
            _startTime = Time.time;
            _canSkip = false;
            
            StartCoroutine(EnableSkipDelayed());

            StartCoroutine(SetupTotalScore());

            // One skip instance per transition; skipPositionToCoins and skipCoinsToFuel each cover
            // several delays.
            var skipStartToPosition = new SkipInstance("skipStartToPosition");
            var skipPositionToCoins = new SkipInstance("skipPositionToCoins");
            var skipCoinsToFuel = new SkipInstance("skipCoinsToFuel");
            var skipFuelToTotal = new SkipInstance("skipFuelToTotal");
			var skipTotalToEnd = new SkipInstance("skipTotalToEnd");

            
            
            var positionModelBinding = _rewardsModelBinding.PositionModel;
            var coinModelBinding = _rewardsModelBinding.CoinsModel;
            var fuelModelBinding = _rewardsModelBinding.FuelModel;
            var totalModelBinding = _rewardsModelBinding.TotalCoinsModel;

            // Prepare
            coinModelBinding.FillAmount = 0f;

            // Position step
            {
                positionModelBinding.ShowPanel(true);

                // The position panel's highscore flag is passed to the coin panel's ShowPanel;
                // likewise coinHighScore later goes to the fuel panel.
                var positionHighScore = positionModelBinding.IsHighscore;
                
                yield return SkipableDelay(skipStartToPosition, beforeCoinBoard);
                coinModelBinding.ShowPanel(positionHighScore);

                // Coins step
                {
                    yield return SkipableDelay(skipPositionToCoins, 0.1f);
                    // Releases the total view model's position stage.
                    RewardsScoreTotalViewModel.Instance.ShowPosition();
                    
                    var coinHighScore = coinModelBinding.IsHighscore;

                    yield return SkipableDelay(skipPositionToCoins, beforeCoinCount);
										
                    // Counts the coin panel up one step per frame until IncrementCoin returns
                    // true; a key press, or an earlier skip in this stage, calls it with a huge
                    // step to finish at once and marks the stage skipped.
                    while(!coinModelBinding.IncrementCoin(1f))
                    {
                        if(UnityEngine.Input.anyKeyDown || skipPositionToCoins.HasSkipped)
                        {
                            skipPositionToCoins.HasSkipped = true;
                            coinModelBinding.IncrementCoin(999999f);
                            break;
                        }

                        yield return null;
                    }

                    yield return SkipableDelay(skipPositionToCoins, beforeFuelBoard);
                    
                    // Fuel step
                    {
                        FuelDirectValue.Value = fuelModelBinding.CoinsEarned;

                        // The cast makes this a float division: 7 of 10 gives 0.7 rather than the
                        // integer result 0.
                        fuelModelBinding.FillAmount = (float) fuelModelBinding.CoinsEarned / fuelModelBinding.MaxCoins;
                        fuelModelBinding.ShowPanel(coinHighScore);
                        // Releases the total view model's token stage.
                        RewardsScoreTotalViewModel.Instance.ShowCoins();

                        yield return SkipableDelay(skipCoinsToFuel, beforeFuelPanelFinish);
                        // The total panel's highscore flag depends only on the first player's
                        // RemainingFuelUnits being exactly 10.
                        totalModelBinding.IsHighscore = StaticData.CurrentRaceData.PlayerData[0].RemainingFuelUnits == 10;
                        totalModelBinding.ShowPanel();

                        yield return SkipableDelay(skipCoinsToFuel, betweenFuelEndAndTotal);

                        // Releases the total stage; the total view model now either shows the
                        // disqualified result or waits for ShowFuelBonus.
                        RewardsScoreTotalViewModel.Instance.ShowTotal();

                        _canSkip = false;

                        yield return SkipableDelay(skipFuelToTotal, beforeFuelAddUp);

                        _playerPosition = positionModelBinding.Position;

                        // Positions of 5 or less drain the fuel bar over one second, matching the
                        // one-second fuel count-up the total view model runs after ShowFuelBonus;
                        // otherwise the bar keeps its fill.
                        if(positionModelBinding.Position <= 5)
                        {
                            // Only show fuel when got tokens
                            RewardsScoreTotalViewModel.Instance.ShowFuelBonus();

                            var fuelTween = DOTween.To(() => fuelModelBinding.FillAmount, x => fuelModelBinding.FillAmount = x, 0f, 1f)
                                                .SetEase(Ease.Linear);

                            // Ends when the total animation reports completion; a key press
                            // instead completes the drain tween and calls SkipTotal so both
                            // animations jump to their end together.
                            while(!_finishedTotalScore && !skipTotalToEnd.HasSkipped && !_finishedTotalScore)
                            {
                                if(UnityEngine.Input.anyKeyDown)
                                {                                    
                                    skipTotalToEnd.HasSkipped = true;
                                    fuelTween.Complete(true);
                                    RewardsScoreTotalViewModel.Instance.SkipTotal();
                                    break;
                                }

                                yield return null;
                            }
                        }

                        // Both branches wait here for onComplete, which the total view model calls
                        // after its closing pause.
                        yield return new WaitUntil(() => _finishedTotalScore);

                        var playingTutorial = false;

                        // ShowTutorial only schedules the popup; the flag is cleared by the close
                        // event, so the sequence stays paused until the popup is closed.
                        if (ShowTutorial())
                        {
                            playingTutorial = true;

                            TutorialPopupGenericViewModel.OnCloseTutorialPopup += () => playingTutorial = false;
                        }

                        yield return new WaitUntil(() => !playingTutorial);

                        // wait extra
                        var finalSkip = new SkipInstance("finalSkip");

                        //wait a little, otherwise the key_display_instruction won't show up
                        yield return SkipableDelay(finalSkip, 1f);

                        // Enables exiting; Update shows the key displays on its next run.
                        _canExit = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the started Coroutine so the caller can yield on it and resume when the delay
        /// ends.
        /// </summary>
        private Coroutine SkipableDelay(SkipInstance skip, float delay)
        {
            return StartCoroutine(SkipableDelayRoutine(skip, delay));
        }

        IEnumerator SkipableDelayRoutine(SkipInstance skip, float delay)
        {
            // Used only for the log messages.
            var elapsedTime = Time.time - _startTime;

            Log("elapsedTime:{0} SkipableDelayRoutine: {1}", elapsedTime, skip.Name);

            // An instance already skipped ends the delay at once.
            if(skip.HasSkipped)
            {
                Log("- already skipped! {0}", skip.Name);
                yield break;
            }

            float localTimer = 0f;

            while (true)
            {
                if(localTimer >= delay)
                {   
                    break;
                }

                // A press counts only while _canSkip is true; it marks the instance and waits one
                // more frame, so the caller resumes after the frame in which anyKeyDown was true.
                if(UnityEngine.Input.anyKeyDown && _canSkip)
                {
                    skip.HasSkipped = true;
                    Log("elapsedTime:{0} Skiped by pressing button: {1}", elapsedTime, skip.Name);
                    yield return null;
                    break;
                }

                localTimer += Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Key presses in the first 0.15 s of the screen are ignored by the skippable delays.
        /// </summary>
        IEnumerator EnableSkipDelayed()
        {
            yield return new WaitForSeconds(0.15f);

            // Can enable skip
            _canSkip = true;

            var elapsedTime = Time.time - _startTime;

            Log("Skip enabled elapsedTime:{0}", elapsedTime);
        }

        /// <summary>
        /// The score tutorial takes precedence; the pro tutorial is offered only when the total is
        /// Pro and the trophy tutorial hasn't been seen. Either popup opens after its delay and is
        /// marked seen as it opens; true means one is scheduled.
        /// </summary>
        private bool ShowTutorial()
        {
            // Show Normal Score Tutorial Screen or Pro Tutorial Screen
            if (!UserProfilePersistence.Instance.HasSeenScoreTutorial())
            {
                EventProxy.InvokeLater(_scoreTutorialDelay, () =>
                {
                    UIStateManager.ShowTutorialScore();
                    UserProfilePersistence.Instance.SetHasSeenScoreTutorial(true);
                }, false);

                return true;
            }
            else if (_rewardsModelBinding.TotalCoinsModel.Pro && !UserProfilePersistence.Instance.HasSeenTrophyTutorial())
            {
                EventProxy.InvokeLater(_proTutorialDelay, () =>
                {
                    UIStateManager.ShowTutorialScorePro();
                    UserProfilePersistence.Instance.SetHasSeenTrophyTutorial(true);
                }, false);

                return true;
            }

            return false;
        }
        
        #region Animation
        
		/// <summary>
		/// Navigation waits for _canExit; the campaign ending takes priority over the map target
		/// handed to BackToMenu.
		/// </summary>
		public void LeaveToMap()
        {
            if (_canExit)
            {
                if (ShowEnding()) return;

                if (!_alreadyCalledTitleScene)
                {
                    StaticData.ETargetScreenAfterRace = StaticData.ETargetAfterRace.Map;
                    UIStateManager.BackToMenu();
                }
            }

            if(_currentPanel != null)
                _currentPanel.SkipIncrementCoin();
        }

        /// <summary>
        /// Available at any time, unlike Next and LeaveToMap.
        /// </summary>
        public void Retry()
        {
            RRApplication.Instance.OnConfirmationClick(ConfirmationType.Retry);
        }

        /// <summary>
        /// Same flow as LeaveToMap but sets the Next target.
        /// </summary>
        public void Next()
        {
            if (_canExit)
            {
                if (ShowEnding()) return;

                if (!_alreadyCalledTitleScene)
                {
                    StaticData.ETargetScreenAfterRace = StaticData.ETargetAfterRace.Next;
                    UIStateManager.BackToMenu();
                }
            }

            if(_currentPanel != null)
                _currentPanel.SkipIncrementCoin();
        }

        /// <summary>
        /// Diverts to the campaign ending when the stored position is 5 or less on the race with
        /// that specific ItemId.
        /// </summary>
        private bool ShowEnding()
        {
            if (_playerPosition <= 5 && StaticData.Race.ItemId == "kilauea_03")
            {
                UIStateManager.GoToCampaignEnding();
                return true;
            }

            return false;
        }
        
        #endregion
    }
}
