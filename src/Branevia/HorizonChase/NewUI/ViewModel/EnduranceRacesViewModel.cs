/*
 * Drives the endurance race list screen. On enable it reads the endurance game mode data and
 * builds one binding per race in a coroutine. After two frames it starts the list scroll, whose
 * sweep length depends on difficulty. Update waits until the list is close to its target, then
 * sends the cup index to the world animation. On the first visit it shows the welcome popup once;
 * on later visits it checks the current players against the saved progress instead.
 * `_initialized`, set only at the end of that coroutine, gates all of this, and `GoToRace` waits
 * for the list to finish sweeping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Audio;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.Pattern.Singleton;
using Branevia.UI.MVVM;
using Branevia.Util;
using com.branevia.retroracers.model.item;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.race;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class EnduranceRacesViewModel : SingletonViewModel<EnduranceRacesViewModel>
	{
		public PropertyBinding<List<EnduranceRaceModelBinding>> RaceDataList;

		public Action<UserProfile.EEnduranceMode, int> OnEnabled;

		private EnduranceGameModeData _gameModeData;

		public float TweenTimeSmall = 1.0f;
		public float TweenTimeMedium = 2.0f;
		public float TweenTimeLarge = 5.0f;

		private UIEnduranceList _enduranceList;

		private int _nextRaceCupIndex;
		private int _lastCupIndexSet = -1;

		private bool _initialized;
		private bool _sweepFinished;

		private bool _notInSaveValidated;

		private void OnEnable()
		{
			_gameModeData = (EnduranceGameModeData)StaticData.GameModeData;
			_enduranceList = GetComponentInChildren<UIEnduranceList>(true);
			_gameModeData.HasStarted = true;
			_notInSaveValidated = false;
			_lastCupIndexSet = -1;
			_initialized = false;
			StartCoroutine(RefreshRacesDelayed());
			// New users cannot join while this screen is open; `GoToModeSelection` turns this back
			// off when leaving.
			InputHandler.Instance.PreventNewUsers(true);

			if (_gameModeData.WasDisqualified)
				UIStateManager.ShowEnduranceDisqualified();
		}

		public UserProfile.EEnduranceMode? GetDifficulty()
		{
			return _gameModeData?.Difficulty;
		}

		private void OnDisable()
		{
			_sweepFinished = false;
			AbortImagesLoading();
		}

		private void Update()
		{
			if (!UIStateManager.IsStateActive("ENDURANCE"))
				return;

			// Recomputed every frame; the 100-unit threshold is stricter than the 1500 used below,
			// so the race can start only after the cup index has already been sent.
			_sweepFinished = _enduranceList.DistanceToTarget < 100.0f;

			if (_initialized && _enduranceList.DistanceToTarget < 1500.0f)
			{
				// The cup index is offset by one, so `CupIndex` 0 is sent as 1 and stays distinct
				// from the 0 that `BackToMenu` sends.
				int newCupIndex = 1 + _nextRaceCupIndex;
				// `_lastCupIndexSet` is reset to -1 on enable, so the value is sent once per visit
				// rather than every frame.
				if (_lastCupIndexSet != newCupIndex)
				{
					_lastCupIndexSet = newCupIndex;
					WorldAnimationViewModel.Instance.SetEnduranceInt(newCupIndex);
				}

				// `JustStarted` is cleared before the popup so it shows only once. Because of the
				// else-if, the save check runs on a later frame.
				if (_gameModeData.JustStarted)
				{
					_gameModeData.JustStarted = false;
					ShowPopups();
				}
				else if (!_notInSaveValidated)
				{
					_notInSaveValidated = true;
					ValidateEndurancePlayersNotInSave();
				}
			}
		}

		private void ShowPopups()
		{
			if (UIStateManager.IsStateActive("POPUP_GENERIC"))
				return;

			Action onCloseCallback = null;

			// With more than one player, confirming the welcome popup opens the multiplayer
			// warning on the next frame.
			if (StaticData.GameModeData.NumPlayers > 1)
				onCloseCallback = () => EventProxy.InvokeNextFrame(ShowMultiplayerWarning);

			// The qualifying position goes into the popup text as an ordinal.
			int minPosToQualify = SingletonResourceScriptableObject<EnduranceConfigData>.Instance.MinPositionToQualify;
			UIStateManager.ShowGenericPopup(EPopupType.WelcomeToEndurance, onConfirm: onCloseCallback,
				formatParameters: new object[] { LocalizationManager.GetOffsetOrdinal(minPosToQualify) });
		}

		private void ShowMultiplayerWarning()
		{
			UIStateManager.ShowGenericPopup(EPopupType.EnduranceMultiplayerEnter);
		}

		private void AbortImagesLoading()
		{
			if (RaceDataList.Value != null)
			{
				for (int i = 0; i < RaceDataList.Value.Count; i++)
				{
					RaceDataList.Value[i].Dispose();
				}
			}
		}

		private IEnumerator RefreshRacesDelayed()
		{
			// One binding per race in race order, so index i here is race index i in
			// `_gameModeData`.
			var racesData = _gameModeData.Races.Select((race) => new EnduranceRaceModelBinding(race)).ToList();
			for (int i = 0; i < racesData.Count; i++)
			{
				// Races before `NextRaceIndex` are completed and the one at it is current.
				// `BestPositions` may be shorter than the race list, so later races keep their
				// default best position.
				racesData[i].IsCompleted = i < _gameModeData.NextRaceIndex;
				racesData[i].IsCurrent = i == _gameModeData.NextRaceIndex;
				racesData[i].HasPrize = _gameModeData.HasPrize(i);
				if (i < _gameModeData.BestPositions.Count)
					racesData[i].BestPosition = _gameModeData.BestPositions[i];
				racesData[i].ForceRefresh();
			}

			RaceDataList.Value = racesData;
			// Two empty frames pass between publishing the list and initializing the scroll.
			yield return null;
			yield return null;

			int nextRaceIndex = _gameModeData.NextRaceIndex;
			bool doSweep = !_gameModeData.HasDoneRaceSweep;
			// `Races12` uses `TweenTimeSmall` (1 s by default) and `Races36` uses
			// `TweenTimeMedium` (2 s). Every other mode, including `RacesAll`, uses
			// `TweenTimeLarge` (5 s).
			float tweenTime = _gameModeData.Difficulty == UserProfile.EEnduranceMode.Races12 ? TweenTimeSmall
				: _gameModeData.Difficulty == UserProfile.EEnduranceMode.Races36 ? TweenTimeMedium : TweenTimeLarge;
			_enduranceList.Initialize(nextRaceIndex, doSweep, tweenTime);
			// The sweep plays only on the first visit for this game mode data; later visits set no
			// sweep.
			_gameModeData.HasDoneRaceSweep = true;

			Cup nextRaceCup = GameItemContainer.Instance.GetGameItem<Cup>(_gameModeData.NextRace.CupId);
			_nextRaceCupIndex = nextRaceCup.CupIndex;

			// Only from here on does `Update` send the cup index and show popups.
			_initialized = true;
		}

		public void BackToMenu()
		{
			WorldAnimationViewModel.Instance.SetEnduranceInt(0);
			GoToModeSelection();
		}

		private void GoToModeSelection()
		{
			// pass the inputs back to what they were before
			InputHandler.Instance.RestoreStoredUsers();
			InputHandler.Instance.PreventNewUsers(false);
			UIStateManager.ShowModeSelection();
		}

		public void GoToRace()
		{
			// Pressing is ignored until the list is within 100 units of its target and no scene is
			// loading.
			if (_sweepFinished && !LoadingManager.IsLoadingScene)
			{
				RaceDataList.Value[_gameModeData.NextRaceIndex].OnPressed.Dispatch();
				_gameModeData.LoadNextRace();

			}
		}

		public void AbortEndurance()
		{
			UIStateManager.ShowGenericPopup(EPopupType.QuitEndurance,
				() =>
				{
					_gameModeData.AbortEndurance();
					UIStateManager.AbortEndurance();
				});
		}
		private void ValidateEndurancePlayersNotInSave()
		{
			var data = (EnduranceGameModeData)StaticData.GameModeData;
			if (data == null) return;

			var lastSaved = UserProfilePersistence.Instance.GetSavedEnduranceProgress();
			// Case where the save had several players but the cached saved-player list holds at
			// most one. Every player other than the save-data user is removed, iterating from the
			// end so indices stay valid if `Players` shrinks.
			if (lastSaved != null
				&& lastSaved.NumPlayers > 1
				&& data.CachedSavedPlayers.Count <= 1)
			{
				for (int i = InputHandler.Instance.Players.Count - 1; i >= 0; i--)
				{
					if (InputHandler.Instance.Players[i].User != InputHandler.Instance.CurrentSaveDataUser)
					{
						InputHandler.Instance.StoreRemoveUser(InputHandler.Instance.Players[i].User);
					}
				}

				UIStateManager.ShowGenericPopup(EPopupType.EndurancePlayersTurnedToAI, InputHandler.Instance.CurrentSaveDataUser.Name);
				return;
			}

			// Otherwise, any player whose id string is absent from `CachedSavedPlayers` is
			// collected first and removed after the loop, so `Players` is not changed while being
			// enumerated.
			List<IInputUser> usersToKick = new List<IInputUser>();

			foreach (var player in InputHandler.Instance.Players)
			{
				bool withProgress = false;
				foreach (var userid in data.CachedSavedPlayers)
				{
					if (userid == player.User.Id.AsString)
					{
						withProgress = true;
					}
				}

				if (!withProgress)
				{
					usersToKick.Add(player.User);
				}
			}

			if (usersToKick.Count > 0)
			{
				foreach (var userToKick in usersToKick)
				{
					InputHandler.Instance.StoreRemoveUser(userToKick);
				}

				UIStateManager.ShowGenericPopup(EPopupType.EndurancePlayersNotInSave);
			}
		}
	}
}
