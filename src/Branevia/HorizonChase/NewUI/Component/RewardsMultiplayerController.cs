/*
 * Drives the multiplayer post-race rewards screen by cloning one card per player from a template,
 * filling it from the current race data and revealing the cards in timed stages: title, position,
 * coins, then fuel. A shared total panel advances in step with the stages. OnEnable rebuilds the
 * cards and the parallel per-player lists, all indexed in player-data order, then starts the
 * InternalReveal coroutine. The Evaluate methods use indices found during setup to pick which
 * cards get highlights. Key presses shorten the waits, and leaving, retrying or going to the map
 * does nothing until the reveal and any tutorial it opens are done.
 */
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.Sound;
using Branevia.UI.MVVM;
using Branevia.Util;
using DG.Tweening;
using DG.Tweening.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using com.branevia.retroracers.model.item.game.race;

namespace Branevia.HorizonChase.NewUI.Component
{
	public class RewardsMultiplayerController : Branevia.UI.MVVM.ViewModel
	{
		public RewardsScoreTotalViewModel ScoreTotalViewModel;

		public Transform ViewModelContainer;

		public RewardsMultiplayerViewModel Template;

		public HorizontalLayoutGroup LayoutGroup;

		[Header("Delays")]
		public float DelayBeforeTitleIn;

		public float DelayBeforeTitleOut;

		public float DelayBeforePositionIn;

		public float DelayBeforePositionOut;

		public float DelayBeforeTokensIn;

		public float DelayBeforeTokensOut;

		public float DelayBeforeFuelIn;

		public float DelayBeforeFuelOut;

		public float DelayToStartCoinCount;

		public float DelayToStartFuelCount;

		/// <summary>
		/// Per-card wait within a stage. A key press sets it to 0, and ResetDelay restores the
		/// value saved in Awake before each stage.
		/// </summary>
		public float RevealDelay = 0.2f;

		[Header("Token & Gas Sum Up")]
		public float TimeToFinishAdd;

		/// <summary>
		/// Card in first place, set by EvaluatePositionGlow and read after the fuel stage to decide
		/// the fuel bonus.
		/// </summary>
		private int _bestPositionIndex;

		/// <summary>
		/// These hold the first player index with the largest value, because OnEnable compares with
		/// strict greater-than. For coins [5, 5, 3], _highestCoinIndex is 0.
		/// </summary>
		private int _highestFuelUnitIndex;

		private int _highestFuelIndex;

		private int _highestCoinIndex;

		/// <summary>
		/// True when two or more players share the top coin count. Only
		/// _bestCoinWhenEqualGameplayData, whose last coin came earliest, then gets a coin
		/// highlight.
		/// </summary>
		private bool _manyCoinsEqual;

		private RewardsMultiplayerViewModel _bestCoinWhenEqualModel;

		private PlayerGameplayData _bestCoinWhenEqualGameplayData;

		private RewardsMultiplayerViewModel _bestWithNoFuelModel;

		private PlayerGameplayData _bestWithNoFuelGameplayData;

		/// <summary>
		/// Set when every standing is disqualified; position and fuel highlights then go only to
		/// the card of the first standing.
		/// </summary>
		private bool _allNoFuel;

		private float _originalRevealDelay;

		/// <summary>
		/// Cards and the lists below are parallel, so entry j of each belongs to PlayerData[j].
		/// _playerOrderedPositionList is the sorted copy, and its element 0 is the best position.
		/// </summary>
		private readonly List<RewardsMultiplayerViewModel> _templateList = new List<RewardsMultiplayerViewModel>();

		private readonly List<int> _currentFuelList = new List<int>();

		private readonly List<int> _targetFuelUnitList = new List<int>();

		private readonly List<int> _currentCoinList = new List<int>();

		private readonly List<int> _targetTokenList = new List<int>();

		private readonly List<int> _playerOrderedPositionList = new List<int>();

		private readonly List<int> _playerPositionList = new List<int>();

		/// <summary>
		/// Gates LeaveScreen, LeaveToMap and Retry, and is set only by AllowToLeaveScreenDelayed.
		/// </summary>
		private bool _canLeaveScreen;

		[Header("Tutorial")]
		[SerializeField]
		private float _scoreTutorialDelay = 3.5f;

		[SerializeField]
		private float _proTutorialDelay = 3.2f;

		private float _coinDelay = 0.05f;

		private float _fuelDelay = 0.05f;

		/// <summary>
		/// Time of the last coin or fuel count sound, so each plays at most once per 0.05 s while
		/// the tweens update.
		/// </summary>
		private float _lastTimeCoinsSfxPlayed;

		private float _lastTimeFuelSfxPlayed;

		protected override void Awake()
		{
			base.Awake();
			// Saved so ResetDelay can undo a skip that set RevealDelay to 0.
			_originalRevealDelay = RevealDelay;
		}

		private void OnEnable()
		{
			_canLeaveScreen = false;
			int highestFuelUnits = -1;
			int highestCoins = -1;
			float highestFuel = -1f;
			// Cards and per-player state from an earlier showing are cleared, because the screen
			// can be enabled again for another race.
			for (int i = 0; i < _templateList.Count; i++)
			{
				UnityEngine.Object.Destroy(_templateList[i].gameObject);
			}
			_templateList.Clear();
			_targetFuelUnitList.Clear();
			_targetTokenList.Clear();
			_currentFuelList.Clear();
			_currentCoinList.Clear();
			_playerPositionList.Clear();
			_playerOrderedPositionList.Clear();
			_manyCoinsEqual = false;
			_allNoFuel = false;
			_bestPositionIndex = 0;
			Race race = StaticData.Race;
			// Without race data the screen stays empty and no reveal starts.
			if (StaticData.CurrentRaceData == null)
			{
				return;
			}
			if (StaticData.CurrentRaceData.PlayerData == null)
			{
				return;
			}
			List<PlayerGameplayData> standings = StaticData.CurrentRaceData.RaceStandings.OfType<PlayerGameplayData>().ToList();
			List<PlayerGameplayData> disqualified = standings.FindAll((PlayerGameplayData x) => x.Disqualified);
			if (Enumerable.Count(disqualified) == standings.Count)
			{
				UnityEngine.Debug.Log("[RewardsMultiplayerController] <b>No one</b> completed the race");
				_allNoFuel = true;
				_bestWithNoFuelGameplayData = standings[0];
			}
			for (int j = 0; j < StaticData.CurrentRaceData.PlayerData.Count; j++)
			{
				PlayerGameplayData playerGameplayData = StaticData.CurrentRaceData.PlayerData[j];
				_targetFuelUnitList.Add(playerGameplayData.RemainingFuelUnits);
				_targetTokenList.Add(playerGameplayData.CollectedCoins);
				if (_targetFuelUnitList[j] > highestFuelUnits)
				{
					highestFuelUnits = _targetFuelUnitList[j];
					_highestFuelUnitIndex = j;
				}
				if (playerGameplayData.RemainingFuel > highestFuel)
				{
					highestFuel = playerGameplayData.RemainingFuel;
					_highestFuelIndex = j;
				}
				if (_targetTokenList[j] > highestCoins)
				{
					highestCoins = _targetTokenList[j];
					_highestCoinIndex = j;
				}
				// Displayed counts start at 0 and are tweened up to the targets in AddToToken and
				// AddToFuel.
				_currentFuelList.Add(0);
				_currentCoinList.Add(0);
				RewardsMultiplayerViewModel rewardsMultiplayerViewModel = UnityEngine.Object.Instantiate(Template, ViewModelContainer);
				rewardsMultiplayerViewModel.gameObject.SetActive(true);
				_templateList.Add(rewardsMultiplayerViewModel);
				rewardsMultiplayerViewModel.Data = playerGameplayData;
				rewardsMultiplayerViewModel.CoinTotalValue.Value = "/" + race.NumberOfCoins;
				rewardsMultiplayerViewModel.CoinValue.Value = "0";
				rewardsMultiplayerViewModel.Fuelvalue.Value = "0";
				rewardsMultiplayerViewModel.PlayerName.Value = playerGameplayData.RacerName;
				// Titles are taken by player slot j, not by finishing position.
				rewardsMultiplayerViewModel.PlayerTitleValue.Value = LocalizationManager.GetLocalizedTitle(PlayerGameplayTitles.PlayerTitles[j]);
				rewardsMultiplayerViewModel.PlayerColor.Value = playerGameplayData.PlayerColor;
				rewardsMultiplayerViewModel.PlayerUser.Value = playerGameplayData.User;
				int endingPosition = playerGameplayData.EndingPosition;
				// An ending position of 0 becomes 99, which EvaluateTrophy treats as unplaced and
				// which sorts after any real position.
				if (endingPosition == 0)
				{
					if (playerGameplayData == _bestWithNoFuelGameplayData)
					{
						_bestWithNoFuelModel = rewardsMultiplayerViewModel;
					}
					endingPosition = 99;
				}
				_playerPositionList.Add(endingPosition);
				_playerOrderedPositionList.Add(endingPosition);
				rewardsMultiplayerViewModel.PositionValue.Value = endingPosition.ToString();
				rewardsMultiplayerViewModel.PositionSufix.Value = LocalizationManager.GetOrdinalSuffix(endingPosition);
				rewardsMultiplayerViewModel.ShowPositionText.Value = true;
				rewardsMultiplayerViewModel.ShowDisqualified.Value = false;
				// For player counts other than 2, 3 or 4, the prefab spacing and width stay
				// unchanged.
				switch (StaticData.CurrentRaceData.PlayerData.Count)
				{
				case 2:
					LayoutGroup.spacing = 80f;
					rewardsMultiplayerViewModel.GetComponent<LayoutElement>().preferredWidth = 800f;
					break;
				case 3:
					LayoutGroup.spacing = 62f;
					rewardsMultiplayerViewModel.GetComponent<LayoutElement>().preferredWidth = 725f;
					break;
				case 4:
					LayoutGroup.spacing = 40f;
					rewardsMultiplayerViewModel.GetComponent<LayoutElement>().preferredWidth = 632f;
					break;
				}
			}
			// An ascending sort puts the best position first, so [3, 1, 99] becomes [1, 3, 99].
			_playerOrderedPositionList.Sort();
			int topColected = _targetTokenList[_highestCoinIndex];
			// Ties at the top coin count are settled by the earliest LastCoinCollectedTime.
			List<PlayerGameplayData> topCoinPlayers = StaticData.CurrentRaceData.PlayerData.FindAll((PlayerGameplayData x) => x.CollectedCoins == topColected);
			if (topCoinPlayers.Count > 1)
			{
				_manyCoinsEqual = true;
				List<PlayerGameplayData> source = topCoinPlayers.OrderBy((PlayerGameplayData x) => x.LastCoinCollectedTime).ToList();
				_bestCoinWhenEqualGameplayData = source.ElementAt(0);
			}
			StartReveal();
		}

		private void OnDisable()
		{
			for (int i = 0; i < _templateList.Count; i++)
			{
				UnityEngine.Object.Destroy(_templateList[i].gameObject);
			}
			_templateList.Clear();
		}

		private void StartReveal()
		{
			StartCoroutine(InternalReveal());
		}

		private void ResetDelay()
		{
			RevealDelay = _originalRevealDelay;
		}

		/// <summary>
		/// anyKeyDown is true only in the frame a key goes down. The zeroed RevealDelay then
		/// removes the remaining per-card waits of the stage.
		/// </summary>
		private void CheckForSkip()
		{
			if (global::UnityEngine.Input.anyKeyDown)
			{
				RevealDelay = 0f;
			}
		}

		private IEnumerator InternalReveal()
		{
			// Stages run in a fixed order, and each stage starts with ResetDelay, so a skip lasts
			// only until the next stage begins.
			int numberOfCoins = StaticData.Race.NumberOfCoins;
			int highScore = UserProfilePersistence.Instance.GetPlayerRace(StaticData.Race.ItemId).Score;
			int raceCoinReward = StaticData.Race.TokenPrize;
			_playerPositionList.Remove(0);
			// The total panel is filled once it is active. It gets the best position, the top coin
			// count, the fuel units of the player with most units, the stored high score and the
			// token prize.
			yield return new WaitUntil(() => ScoreTotalViewModel.gameObject.activeInHierarchy);
			ScoreTotalViewModel.ShowTotalScore(Enumerable.Min(_playerPositionList), _targetTokenList[_highestCoinIndex], numberOfCoins, _targetFuelUnitList[_highestFuelUnitIndex], highScore, raceCoinReward);
			ResetDelay();
			yield return StartCoroutine(SkipableDelay(DelayBeforeTitleIn));
			for (int i = 0; i < _templateList.Count; i++)
			{
				_templateList[i].TitleIn.Value = true;
				EvaluateTrophy(_templateList[i], i);
				yield return StartCoroutine(SkipableDelay(RevealDelay));
			}
			ResetDelay();
			yield return StartCoroutine(SkipableDelay(DelayBeforeTitleOut));
			for (int i = 0; i < _templateList.Count; i++)
			{
				_templateList[i].TitleOut.Value = true;
			}
			ResetDelay();
			yield return StartCoroutine(SkipableDelay(DelayBeforePositionIn));
			for (int i = 0; i < _templateList.Count; i++)
			{
				_templateList[i].PositionIn.Value = true;
				CheckForSkip();
				yield return StartCoroutine(SkipableDelay(RevealDelay));
			}
			ResetDelay();
			yield return StartCoroutine(SkipableDelay(DelayBeforePositionOut));
			for (int i = 0; i < _templateList.Count; i++)
			{
				_templateList[i].PositionOut.Value = true;
				// Position glows are evaluated as positions leave, which also records
				// _bestPositionIndex for the fuel bonus check.
				EvaluatePositionGlow(_templateList[i], i);
			}

			ResetDelay();
			ScoreTotalViewModel.ShowPosition();

			yield return StartCoroutine(SkipableDelay(DelayBeforeTokensIn));
			for (int i = 0; i < _templateList.Count; i++)
			{
				_templateList[i].TokensIn.Value = true;
				// Each count tween starts as soon as its card appears, while the loop moves on to
				// the next card.
				AddToToken(_templateList[i], i);
				CheckForSkip();
				yield return StartCoroutine(SkipableDelay(RevealDelay));
			}
			ResetDelay();
			yield return StartCoroutine(SkipableDelay(DelayBeforeTokensIn));
			for (int i = 0; i < _templateList.Count; i++)
			{
				_templateList[i].TokensOut.Value = true;
				EvaluateBestCoin(_templateList[i], i);
			}
			ResetDelay();
			ScoreTotalViewModel.ShowCoins();
			yield return StartCoroutine(SkipableDelay(DelayBeforeTokensIn));
			for (int i = 0; i < _templateList.Count; i++)
			{
				_templateList[i].FuelIn.Value = true;
				AddToFuel(_templateList[i], i);
				CheckForSkip();
				yield return StartCoroutine(SkipableDelay(RevealDelay));
			}
			ResetDelay();
			yield return StartCoroutine(SkipableDelay(DelayBeforeTokensIn));
			for (int i = 0; i < _templateList.Count; i++)
			{
				_templateList[i].FuelOut.Value = true;
				EvaluateBestFuel(_templateList[i], i);
			}

			ResetDelay();
			ScoreTotalViewModel.ShowTotal();
			// _bestPositionIndex is set only when some card is in first place; otherwise it stays at
			// 0, as OnEnable leaves it.
			if (_playerPositionList[_bestPositionIndex] < 5)
			{
				// A position of 1 to 4 at that index triggers the fuel bonus display after a fixed
				// 2.5 s pause.
				yield return new WaitForSeconds(2.5f);
				ScoreTotalViewModel.ShowFuelBonus();
			}
			// When a tutorial is scheduled, the coroutine ends here and OnCloseTutorialPopup
			// unlocks leaving instead.
			if (ShowTutorial())
			{
				TutorialPopupGenericViewModel.OnCloseTutorialPopup += OnCloseTutorialPopup;
				yield break;
			}
			StartCoroutine(AllowToLeaveScreenDelayed(2f));
		}

		private void OnCloseTutorialPopup()
		{
			// The handler unsubscribes itself so a later popup close cannot unlock the screen
			// again.
			TutorialPopupGenericViewModel.OnCloseTutorialPopup -= OnCloseTutorialPopup;
			StartCoroutine(AllowToLeaveScreenDelayed(0.25f));
		}

		private bool ShowTutorial()
		{
			// The score tutorial comes first and is shown only once. The trophy tutorial needs the
			// top collector to have every coin and someone in first place. Each tutorial appears
			// after its delay and is marked as seen.
			if (!UserProfilePersistence.Instance.HasSeenScoreTutorial())
			{
				EventProxy.InvokeLater(_scoreTutorialDelay, delegate
				{
					UIStateManager.ShowTutorialScore();
					UserProfilePersistence.Instance.SetHasSeenScoreTutorial(true);
				});
				return true;
			}
			if (_targetTokenList[_highestCoinIndex] >= StaticData.Race.NumberOfCoins && Enumerable.Min(_playerPositionList) == 1 && !UserProfilePersistence.Instance.HasSeenTrophyTutorial())
			{
				EventProxy.InvokeLater(_proTutorialDelay, delegate
				{
					UIStateManager.ShowTutorialScorePro();
					UserProfilePersistence.Instance.SetHasSeenTrophyTutorial(true);
				});
				return true;
			}
			return false;
		}

		private void AddToToken(RewardsMultiplayerViewModel view, int index)
		{
			DOSetter<int> setter = delegate(int x)
			{
				_currentCoinList[index] = x;
				view.CoinValue.Value = x.ToString();
			};
			DOGetter<int> getter = () => _currentCoinList[index];
			// Tween length is TimeToFinishAdd plus (card count − index) × RevealDelay. With 4
			// cards, card 0 gets 4 extra delays and card 3 gets one, so at normal pace the later
			// cards count faster and all counts end close together.
			DOTween.To(getter, setter, _targetTokenList[index], TimeToFinishAdd + Math.Abs(index - _templateList.Count) * RevealDelay).SetEase(Ease.Linear).SetDelay(DelayToStartCoinCount)
				.OnUpdate(PlayCoinSound);
		}

		private void AddToFuel(RewardsMultiplayerViewModel view, int index)
		{
			DOSetter<int> setter = delegate(int x)
			{
				_currentFuelList[index] = x;
				view.Fuelvalue.Value = x.ToString();
			};
			DOGetter<int> getter = () => _currentFuelList[index];
			// Uses the same timing as AddToToken, counting remaining fuel units after
			// DelayToStartFuelCount.
			DOTween.To(getter, setter, _targetFuelUnitList[index], TimeToFinishAdd + Math.Abs(index - _templateList.Count) * RevealDelay).SetEase(Ease.Linear).SetDelay(DelayToStartFuelCount)
				.OnUpdate(PlayFuelSound);
		}

		private void PlayCoinSound()
		{
			if (Time.time - _lastTimeCoinsSfxPlayed > _coinDelay)
			{
				DoctorAudio.Play2D("sfx_ui_trackcoinscaught");
				_lastTimeCoinsSfxPlayed = Time.time;
			}
		}

		private void PlayFuelSound()
		{
			if (Time.time - _lastTimeFuelSfxPlayed > _fuelDelay)
			{
				DoctorAudio.Play2D("sfx_ui_savefuelpoints");
				_lastTimeFuelSfxPlayed = Time.time;
			}
		}

		/// <summary>
		/// Waits up to delay seconds of frame time, but ends in the frame a key is pressed and
		/// zeroes RevealDelay for the rest of the stage. A delay of 0 or less ends without waiting
		/// a frame.
		/// </summary>
		private IEnumerator SkipableDelay(float delay)
		{
			float localTimer = 0f;
			while (true)
			{
				if (localTimer >= delay)
				{
					break;
				}
				if (UnityEngine.Input.anyKeyDown)
				{
					RevealDelay = 0f;
					break;
				}
				localTimer += Time.deltaTime;
				yield return null;
			}
		}

		private void EvaluateTrophy(RewardsMultiplayerViewModel template, int index)
		{
			// All three trophies are hidden first, so at most one is shown.
			for (int i = 1; i < 4; i++)
			{
				template.TrophyList[i - 1].gameObject.SetActive(false);
			}
			// Position 99 or disqualified shows the disqualified flag and hides the position text.
			// Positions 1 to 3 enable the matching trophy, 4 or 5 show the any-place flag, and
			// anything above 5 shows the disqualified flag.
			if (_playerPositionList[index] == 99 || StaticData.CurrentRaceData.PlayerData[index].Disqualified)
			{
				template.ShowDisqualifiedFlag.Value = true;
				template.ShowPositionText.Value = false;
				return;
			}
			template.ShowAnyPlaceFlag.Value = false;
			for (int i = 1; i < 4; i++)
			{
				template.TrophyList[i - 1].gameObject.SetActive(false);
				if (_playerPositionList[index] == i)
				{
					template.TrophyList[i - 1].gameObject.SetActive(true);
					return;
				}
			}
			if (_playerPositionList[index] <= 5)
			{
				template.ShowAnyPlaceFlag.Value = true;
			}
			else if (_playerPositionList[index] > 5)
			{
				template.ShowDisqualifiedFlag.Value = true;
			}
		}

		private void EvaluatePositionGlow(RewardsMultiplayerViewModel template, int index)
		{
			if (_allNoFuel)
			{
				if (_bestWithNoFuelModel == template)
				{
					template.BestPositionAny.Value = true;
				}
				return;
			}
			// Second and third glow only when they are the best position in the race, so with [2,
			// 4] the 2 glows but with [1, 2] only the 1 does. Any other position glows when it
			// equals the best.
			switch (_playerPositionList[index])
			{
			case 1:
				template.BestPositionFirst.Value = true;
				_bestPositionIndex = index;
				break;
			case 2:
				if (_playerOrderedPositionList[0] == 2)
				{
					template.BestPositionSecond.Value = true;
				}
				break;
			case 3:
				if (_playerOrderedPositionList[0] == 3)
				{
					template.BestPositionThird.Value = true;
				}
				break;
			default:
				if (_playerPositionList[index] == _playerOrderedPositionList[0])
				{
					template.BestPositionAny.Value = true;
				}
				break;
			}
		}

		private void EvaluateBestCoin(RewardsMultiplayerViewModel template, int index)
		{
			// Players with no coins get no coin highlight. On a tie, only the tie-break winner is
			// marked, with MaxCoins if it holds every coin of the race. Without a tie, a player
			// with every coin gets MaxCoins, and otherwise the top collector gets BestCoins.
			if (StaticData.CurrentRaceData.PlayerData[index].CollectedCoins == 0)
			{
				return;
			}
			if (_manyCoinsEqual)
			{
				if (template.Data == _bestCoinWhenEqualGameplayData)
				{
					if (StaticData.CurrentRaceData.PlayerData[index].CollectedCoins == StaticData.Race.NumberOfCoins)
					{
						template.MaxCoins.Value = true;
					}
					else
					{
						template.BestCoins.Value = true;
					}
				}
			}
			else if (StaticData.CurrentRaceData.PlayerData[index].CollectedCoins == StaticData.Race.NumberOfCoins)
			{
				template.MaxCoins.Value = true;
			}
			else if (index == _highestCoinIndex)
			{
				template.BestCoins.Value = true;
			}
		}

		private void EvaluateBestFuel(RewardsMultiplayerViewModel template, int index)
		{
			// Only the player with most remaining fuel, first on ties, is highlighted: MaxFuel
			// with exactly 10 units left, BestFuel otherwise. When nobody finished, the first
			// standing gets BestFuel.
			if (_allNoFuel)
			{
				if (_bestWithNoFuelModel == template)
				{
					template.BestFuel.Value = true;
				}
				return;
			}
			if (StaticData.CurrentRaceData.PlayerData[index].RemainingFuelUnits == 10 && index == _highestFuelIndex)
			{
				template.MaxFuel.Value = true;
			}
			else if (index == _highestFuelIndex)
			{
				template.BestFuel.Value = true;
			}
		}

		private IEnumerator AllowToLeaveScreenDelayed(float delay)
		{
			yield return new WaitForSeconds(delay);
			_canLeaveScreen = true;
			// Next is enabled only when the race counts as passed; retry and map are enabled
			// either way.
			bool raceFinished = CampaignProgressController.HasPassedRace(Branevia.HorizonChase.Data.StaticData.Race);
			ScreenMappedActionsManager.ToggleCommand("next", raceFinished);
			ScreenMappedActionsManager.ToggleCommand("retry", true);
			ScreenMappedActionsManager.ToggleCommand("go_to_map", true);
		}

		public void LeaveScreen()
		{
			// When ShowEnding jumps to the campaign ending, the after-race target is left unset.
			if (_canLeaveScreen && !ShowEnding())
			{
				StaticData.ETargetScreenAfterRace = StaticData.ETargetAfterRace.Next;
				UIStateManager.ShowNext();
			}
		}

		public void LeaveToMap()
		{
			if (_canLeaveScreen && !ShowEnding())
			{
				StaticData.ETargetScreenAfterRace = StaticData.ETargetAfterRace.Map;
				UIStateManager.ShowNext();
			}
		}

		public void Retry()
		{
			// Retry has the same gate but never goes to the campaign ending.
			if (_canLeaveScreen)
			{
				RRApplication.Instance.OnConfirmationClick(ConfirmationType.Retry);
			}
		}

		private bool ShowEnding()
		{
			// The campaign ending replaces the normal exit only for this one race id, and only
			// when the best position is 5 or better.
			if (Enumerable.Min(_playerPositionList) <= 5 && StaticData.Race.ItemId == "kilauea_03")
			{
				UIStateManager.GoToCampaignEnding();
				return true;
			}
			return false;
		}
	}
}
