/*
 * Plays the Live Trials results as timed steps inside one coroutine. Score texts are filled up
 * front; the sequence then reveals a trophy and position flag, the coins flag, and finally the
 * total with a counting fuel reward. Bindings are cleared on enable and disable, so each showing
 * starts hidden. The score gain over StaticData's previous score goes to OnEndedAnimation along
 * with a combined flag. onComplete then runs after a short wait that any key press cuts off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.Sound;
using Branevia.UI.MVVM;
using DG.Tweening;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class RewardsScoreTotalLiveTrialsViewModel : Branevia.UI.MVVM.SingletonViewModel<RewardsScoreTotalLiveTrialsViewModel>
	{
		/// <summary>
		/// The sequence indexes entries 0 to 4: entries 0–2 for first to third place, 3 for fourth
		/// and fifth, and 4 for later places or 0. The list needs at least five entries.
		/// </summary>
		[Header("Trophyes")]
        public List<GameObject> TrophyList = new List<GameObject>();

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
		public PropertyBinding<bool> PrizeUnlock;
		public PropertyBinding<string> CoinsValue;
		public PropertyBinding<string> TotalCoinsValue;
		public PropertyBinding<string> PositionValue;
		public PropertyBinding<string> PositionSufix;
		public PropertyBinding<string> FuelValue;
		public PropertyBinding<string> PositionReward;
		public PropertyBinding<string> CoinsReward;
		public PropertyBinding<string> FuelReward;
		public PropertyBinding<string> TotalReward;
		public PropertyBinding<bool> NewHigh;
		public PropertyBinding<bool> HidePosition;

		public float DelayBeforeStart;
		public float DelayBeforePosition;
		public float DelayBeforeTokens;
		public float DelayBeforeFuel;

		private bool _showPosition;
		private bool _showCoins;
		private bool _showFuelBonus;
		private bool _showTotal;
		/// <summary>
		/// Read every frame during the fuel count; setting it completes the tween at once.
		/// </summary>
		private bool _skipTotal;

		/// <summary>
		/// Receives the best position, the score gain clamped at zero, and whether first place came
		/// with maximum tokens.
		/// </summary>
		public Action<int, int, bool> OnEndedAnimation;

		/// <summary>
		/// Total and TotalDisqualified are not reset here; OnDisable clears them.
		/// </summary>
		private void OnEnable()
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

		/// <summary>
		/// Fills the texts immediately, then starts the timed reveal. The total is the position
		/// score plus coins collected, shown against maxCoins + raceCoinReward. For example, a
		/// position score of 50 and 30 of 40 coins with the default reward of 100 shows 80 over a
		/// greyed /140.
		/// </summary>
		public void ShowTotalScore(int bestPosition, int coinsCollected, int maxCoins, int fuel, int highScore = 0, int raceCoinReward = 100, Action onComplete = null)
		{
			PositionValue.Value = bestPosition.ToString();
			PositionSufix.Value = LocalizationManager.GetOrdinalSuffix(bestPosition);
			CoinsValue.Value = coinsCollected.ToString();
			TotalCoinsValue.Value = "/" + maxCoins;
			FuelValue.Value = fuel.ToString();
			int positionScore = UserProfile.LiveTrialsData.GetPositionScore(bestPosition);
			PositionReward.Value = positionScore.ToString();
			CoinsReward.Value = coinsCollected.ToString();
			int totalScore = positionScore + coinsCollected;
			TotalReward.Value = totalScore + "<color=#a1aab3>/" + (maxCoins + raceCoinReward) + "</color>";
			NewHigh.Value = false;

			StartCoroutine(InternalShowTotalScore(bestPosition, coinsCollected, maxCoins, fuel, totalScore, onComplete));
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

		/// <summary>
		/// InternalShowTotalScore clears this flag when it starts, so it only has an effect when
		/// called while that sequence is running.
		/// </summary>
		public void SkipTotal()
		{
			_skipTotal = true;
		}

		private IEnumerator InternalShowTotalScore(int bestPosition, int tokens, int maxTokens, int fuel, int totalScore, Action onComplete)
		{
			#region Initialize
			// Reset before the first yield, so calls made during an earlier run do not carry over.
			_showPosition = false;
			_showCoins = false;
			_showFuelBonus = false;
			_showTotal = false;
			_skipTotal = false;
			#endregion Initialize

			Start.Value = true;

            // Every trophy is hidden before the switch below activates one.
            TrophyList.ForEach(x => x.SetActive(false));

			yield return new WaitForSeconds(1f);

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
		        {
                    // Positions 4 and 5 use trophy 3; 0 or anything above 5 uses trophy 4.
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
			}

			yield return new WaitForSeconds(1f);

			// Reaching or exceeding maxTokens shows the maximum variant; 40 of 40 sets
			// TokensMaximum.
			if (tokens >= maxTokens)
			{
				TokensMaximum.Value = true;
			}
			else
			{
				Tokens.Value = true;
			}

			yield return new WaitForSeconds(1f);

			bool ignoreDisqualified = true;

			if(bestPosition > 5 && ignoreDisqualified == false)
			{
				TotalDisqualified.Value = true;
				yield return new WaitForSeconds(1f);
				onComplete.SafeCall();
			}
			else
			{
				Total.Value = true;
				FuelReward.Value = string.Empty;

				yield return new WaitForSeconds(1f);

				// Counts linearly from 0 to fuel over one second. The text and sound update only
				// when the floored value changes, so moving from 0.3 to 0.9 changes nothing, while
				// moving from 0.9 to 1.2 shows "+ 1".
				float fuelTargetValue = fuel;
				float fuelValue = 0;
				int lastValue = 0;
				Tweener fuelTween = DOTween.To(() => fuelValue, delegate (float x)
				{
					fuelValue = x;
					int num = Mathf.FloorToInt(fuelValue);
					if (lastValue != num)
					{
						lastValue = num;
						FuelReward.Value = "+ " + num;
						DoctorAudio.Play2D("sfx_ui_rewards_fuel_count");
					}
				}, fuelTargetValue, 1f)
				.SetEase(Ease.Linear);

				// Gain over the previous coins plus tokens, clamped at zero: a total of 80 against
				// 30 + 40 gives 10, and a lower total gives 0. Fuel gain is computed the same way.
				int scoreDelta = Mathf.Clamp(totalScore - (StaticData.PlayerRacePreviousScore.Coins + StaticData.PlayerRacePreviousScore.Tokens), 0, int.MaxValue);
				int fuelDelta  = Mathf.Clamp(fuel - StaticData.PlayerRacePreviousScore.Fuel, 0, int.MaxValue);

				float elapsed = 0f;

				// Waits for about the tween's one second; SkipTotal completes the tween, so the
				// final fuel value shows at once.
				while (elapsed < 1f)
				{
					if (_skipTotal)
					{
						fuelTween.Complete();
						break;
					}

					elapsed += Time.deltaTime;
					yield return null;
				}

				// Waits longer when anything improved; a score gain and fuel gain of 0 waits only
				// 0.5 seconds.
				float timeToWait = (scoreDelta + fuelDelta) > 0 ? 1.5f : 0.5f;
				// The flag is true only when the total is shown, tokens reached maximum and first
				// place was reached.
				OnEndedAnimation.SafeCall(bestPosition, scoreDelta, (Total.Value && TokensMaximum.Value && PositionFirst.Value));
				NewHigh.Value = false;

				elapsed = 0f;

				// Any key press ends the wait early; onComplete runs either way.
				while (elapsed < timeToWait && !UnityEngine.Input.anyKeyDown)
				{
					elapsed += Time.deltaTime;
					yield return null;
				}

				onComplete.SafeCall();
			}
		}

		private void OnDisable()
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

		private IEnumerator UnSkipableDelay(float delay)
		{
			float localTimer = 0;

			while (localTimer <= delay)
			{
				localTimer += Time.deltaTime;

				yield return null;
			}
		}

		private IEnumerator SkipableDelay(float delay)
		{
			float localTimer = 0;

			while (localTimer < delay)
			{
				if (UnityEngine.Input.anyKeyDown)
				{
					yield break;
				}

				localTimer += Time.deltaTime;

				yield return null;
			}
		}
	}
}
