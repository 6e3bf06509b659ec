/*
 * Runs the animated total-score card of the rewards screen as a singleton view model whose bound
 * booleans and strings drive the view. ShowTotalScore fills the text bindings at once and starts a
 * coroutine that advances stage by stage. Each stage waits for a flag that an outside caller sets
 * through ShowPosition, ShowCoins, ShowTotal, ShowFuelBonus or SkipTotal. The coroutine clears
 * those flags as soon as it starts, so they only count when called after ShowTotalScore. For
 * qualifying positions it counts up the fuel bonus, passes the gain over the stored previous score
 * to CoinCountViewModel and OnEndedAnimation, then invokes onComplete; disqualified runs invoke it
 * after a one-second pause.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

using UnityEngine;

using Branevia.UI.MVVM;

using Branevia.HorizonChase.Data;
using Branevia.Sound;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class RewardsScoreTotalViewModel : SingletonViewModel<RewardsScoreTotalViewModel>
    {
		#region PropertyBind

        /// <summary>
        /// Start through TotalDisqualified are stage toggles for the view; OnEnable and OnDisable
        /// reset most of them to false, and the coroutine switches them on as each stage is
        /// reached.
        /// </summary>
        public PropertyBinding<bool> Start;
        public PropertyBinding<bool> PositionDisqualified;
        public PropertyBinding<bool> PositionAny;
        public PropertyBinding<bool> PositionThird;
        public PropertyBinding<bool> PositionSecond;
        public PropertyBinding<bool> PositionFirst;
        public PropertyBinding<bool> Tokens;
        public PropertyBinding<bool> TokensMaximum;
        public PropertyBinding<bool> Fuel;
        public PropertyBinding<bool> FuelMaximum;
        public PropertyBinding<bool> Total;
        public PropertyBinding<bool> TotalDisqualified;
        public PropertyBinding<string> CoinsValue;
        /// <summary>
        /// Carries a leading slash, so maxTokens 10 shows as "/10" next to CoinsValue.
        /// </summary>
        public PropertyBinding<string> TotalCoinsValue;
        public PropertyBinding<string> PositionValue;
        public PropertyBinding<string> PositionSufix;
        public PropertyBinding<string> FuelValue;

        /// <summary>
        /// PositionReward, CoinsReward and TotalReward are set up front, while FuelReward starts
        /// empty and is rewritten during the fuel count-up.
        /// </summary>
        public PropertyBinding<string> PositionReward;
        public PropertyBinding<string> CoinsReward;
        public PropertyBinding<string> FuelReward;
        public PropertyBinding<string> TotalReward;
        /// <summary>
        /// Set true at the end of a qualifying run only when the coin or fuel gain over the
        /// previous score is positive.
        /// </summary>
        public PropertyBinding<bool> NewHigh;

        public PropertyBinding<bool> HidePosition;

		#endregion

        public float DelayBeforeStart = 0;
        public float DelayBeforePosition = 0;
        public float DelayBeforeTokens = 0;
        public float DelayBeforeFuel = 0;

        /// <summary>
        /// TrophyList must hold at least five objects by the time the position stage runs: indices
        /// 0 to 2 for first to third, 3 for fourth and fifth, 4 for position 0 or above 5.
        /// </summary>
        [Header("Trophyes")]
        public List<GameObject> TrophyList = new List<GameObject>();

        /// <summary>
        /// Gate flags read by the WaitUntil calls in InternalShowTotalScore; the public Show
        /// methods and SkipTotal only set them, and the coroutine resets them to false when it
        /// starts.
        /// </summary>
        private bool _showPosition;
        private bool _showCoins;
        private bool _showFuelBonus;
        private bool _showTotal;
        private bool _skipTotal;

        /// <summary>
        /// Invoked once per qualifying run with the position, the coin gain over the previous
        /// score, and a flag for a perfect result.
        /// </summary>
        public Action<int, int, bool> OnEndedAnimation; 

        #region BaseMethods

        /// <summary>
        /// Hides the stage toggles before a run; Total and TotalDisqualified are left as they are
        /// here and are cleared by OnDisable instead.
        /// </summary>
        void OnEnable()
        {
            Start.Value = false;
            PositionDisqualified.Value = false;
            PositionAny.Value = false;
            PositionThird.Value = false;
            PositionSecond.Value = false; 
            PositionFirst.Value = false;
            Tokens.Value = false;
            TokensMaximum.Value = false;
            Fuel.Value = false;
            FuelMaximum.Value = false;
            NewHigh.Value = false;
        }

        #endregion

        #region MethodArgs
        //Get value and store on view
        public void ShowTotalScore(int bestPosition, int tokens, int maxTokens, int fuel, int highScore=0, int raceCoinReward=100, Action onComplete = null)
        {
            PositionValue.Value = bestPosition.ToString();
            PositionSufix.Value = LocalizationManager.GetOrdinalSuffix(bestPosition);
            CoinsValue.Value = tokens.ToString();
            TotalCoinsValue.Value = "/" + maxTokens;
            FuelValue.Value = fuel.ToString();

            // Positions 1 to 5 earn a share of raceCoinReward in steps of 20%: with 100, first
            // gets 100, third gets 60, fifth gets 20; sixth and beyond (and 0) get 0 here.
            int pr = bestPosition > 0 && bestPosition <= 5 ? (int)(raceCoinReward * (0.2f * (5 - bestPosition + 1))) : 0;
            PositionReward.Value = pr.ToString();
            CoinsReward.Value = tokens.ToString();

            // Example: third place, 7 of 10 tokens and a reward of 100 give pr 60 and total 67,
            // shown as 67 followed by a grey "/110".
            int total = pr + tokens;
            TotalReward.Value = total + "<color=#a1aab3>/" + (maxTokens + raceCoinReward) + "</color>";
            
            StartCoroutine(InternalShowTotalScore(bestPosition, tokens, maxTokens, fuel, total, onComplete));
        }

        public void ShowPosition()
        {
            _showPosition = true;
        }

        public void ShowCoins()
        {
            _showCoins = true;
        }

        public void ShowFuelBonus()
        {
            _showFuelBonus = true;
        }

        public void ShowTotal()
        {
            _showTotal = true;
        }

        public void SkipTotal()
        {
            _skipTotal = true;
        }

        #endregion

        #region Costume methods

        /// <summary>
        /// Each WaitUntil blocks until its flag is set, so the stages play in the fixed order
        /// position, coins, total, fuel; calling the Show methods in another order leaves the
        /// coroutine waiting on the earlier flag.
        /// </summary>
        IEnumerator InternalShowTotalScore(int bestPosition, int tokens, int maxTokens, int fuel, int totalScore, Action onComplete)
        {
            _showPosition = false;
            _showCoins = false;
            _showFuelBonus = false;
            _showTotal = false;
            _skipTotal = false;

            Start.Value = true;

            // Hides every trophy so only the one chosen below ends up active.
            TrophyList.ForEach(x => x.SetActive(false));

			yield return new WaitUntil(() => _showPosition);
            // Position 4 activates TrophyList[3] and PositionAny; position 7 activates
            // TrophyList[4] and PositionAny.
            switch (bestPosition)
            {
                case 1:
                    TrophyList[0].SetActive(true);
                    PositionFirst.Value = true;
                    break;
                case 2:
                    TrophyList[1].SetActive(true);
                    PositionSecond.Value = true;
                    break;
                case 3:
                    TrophyList[2].SetActive(true);
                    PositionThird.Value = true;
                    break;
                default:
                    if (bestPosition > 5 || bestPosition == 0)
                    {
                        TrophyList[4].SetActive(true);
                    }
                    else
                    {
                        TrophyList[3].SetActive(true);
                    }
                    PositionAny.Value = true;
                    break;
            }

			yield return new WaitUntil(() => _showCoins);
            
            // Reaching or exceeding maxTokens shows the maximum variant: 10 of 10 sets
            // TokensMaximum, 9 of 10 sets Tokens.
            if (tokens >= maxTokens)
                TokensMaximum.Value = true;
            else
                Tokens.Value = true;

			yield return new WaitUntil(() => _showTotal);

            // Same test as the reward formula: position 0 or above 5 earns no position reward,
            // skips the fuel stage and reports no gain.
            if (bestPosition > 5 || bestPosition == 0)
            {
                TotalDisqualified.Value = true;
                yield return new WaitForSeconds(1f);
                onComplete.SafeCall();
            }
            else
            {
                //Show fuel
                Total.Value = true;
                // Cleared before the count-up so text from an earlier run doesn't show.
                FuelReward.Value = string.Empty;

                yield return new WaitUntil(() => _showFuelBonus);

                float fuelTargetValue = fuel;
                float fuelValue = 0f;
                int lastValue = 0;

                // Tweens a float from 0 to fuel over one second; the setter only rewrites the text
                // and plays the tick sound when the floored value changes, so fuel 7 gives up to
                // seven updates ending at "+ 7".
                var fuelTween = DOTween.To(() => fuelValue, x =>
                {
                    fuelValue = x;
                    int currentFuelInt = Mathf.FloorToInt(fuelValue);
                    if (lastValue != currentFuelInt)
                    {
                        lastValue = currentFuelInt;
                        FuelReward.Value = "+ " + currentFuelInt;
                        DoctorAudio.Play2D("sfx_ui_rewards_fuel_count");
                    }
                }, fuelTargetValue, 1f).SetEase(Ease.Linear);
                
                // Only the improvement counts: with a previous score of 50 coins plus 5 tokens and
                // a total of 67, scoreDelta is 12; a lower total clamps to 0.
                int scoreDelta = Mathf.Clamp(totalScore - (StaticData.PlayerRacePreviousScore.Coins + StaticData.PlayerRacePreviousScore.Tokens), 0, int.MaxValue);
                int fuelDelta = Mathf.Clamp(fuel - StaticData.PlayerRacePreviousScore.Fuel, 0, int.MaxValue);

                float elapsed = 0f;

                // Waits out the tween's one second; SkipTotal completes the tween at once, which
                // jumps the text to the final value, and ends the wait.
                while(elapsed < 1f)
                {
                    if(_skipTotal) {
                        fuelTween.Complete();
                        break;
                    }

                    elapsed += Time.deltaTime;
                    yield return null;
                }

                //Update local
                CoinCountViewModel.Instance.UpdateCoinCount(scoreDelta, fuelDelta);
                // A gain earns a longer pause of 1.5 s instead of 0.5 s before onComplete, and any
                // key press cuts the pause short.
                float timeToWait = (scoreDelta + fuelDelta) > 0 ? 1.5f : 0.5f;

                // Total was set true at the start of this branch, so the third argument comes down
                // to maximum tokens and first place together.
                OnEndedAnimation.SafeCall(bestPosition, scoreDelta, Total.Value && TokensMaximum.Value && PositionFirst.Value);

                NewHigh.Value = (scoreDelta + fuelDelta) > 0;

                elapsed = 0f;
                while(elapsed < timeToWait && !UnityEngine.Input.anyKeyDown)
                {
                    elapsed += Time.deltaTime;
                    yield return null;
                }

                onComplete.SafeCall();
            }
        }

        #endregion

        #region Aux

        /// <summary>
        /// Clears the stage toggles including Total and TotalDisqualified so a re-enabled view
        /// starts hidden; NewHigh is reset by OnEnable instead.
        /// </summary>
        void OnDisable()
        {
            Start.Value = false;
            PositionDisqualified.Value = false;
            PositionAny.Value = false;
            PositionThird.Value = false;
            PositionSecond.Value = false; 
            PositionFirst.Value = false;
            Tokens.Value = false;
            TokensMaximum.Value = false;
            Fuel.Value = false;
            FuelMaximum.Value = false;
            Total.Value = false;
            TotalDisqualified.Value = false;
        }

        /// <summary>
        /// Waits until the accumulated frame time exceeds delay, ignoring input.
        /// </summary>
        IEnumerator UnSkipableDelay(float delay)
        {
            float localTimer = 0f;
            while(true) {
                if(localTimer > delay)
                    break;

                localTimer += Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Like UnSkipableDelay, but stops once delay is reached or on the first frame any key goes
        /// down.
        /// </summary>
        IEnumerator SkipableDelay(float delay)
        {
            float localTimer = 0f;
            while(true) {
                if(localTimer >= delay)
                    break;

                if(UnityEngine.Input.anyKeyDown)
                    break;

                localTimer += Time.deltaTime;
                yield return null;
            }
        }

        #endregion
    }
}
