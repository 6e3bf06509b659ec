/*
 * Drives menu navigation by sending string state names to UIManager.Instance.ChangeState. It picks
 * the next or previous screen from the state in OrderedStates slot 0 and from StaticData's
 * selected game mode. Each transition made through ChangeState is also pushed onto a capped
 * history list that LastState reads. After each transition, the input handler is told whether any
 * network-restricted state is active. ShowNext defers its decision by one frame through
 * EventProxy, while ShowPrevious acts at once. A flag set when the upgrade unlock opens from the
 * map changes how the upgrade-selection steps end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.UI.Base;
using Branevia.UI.MVVM;
using Branevia.Util;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI
{
	public static class UIStateManager
	{
		/// <summary>
		/// Last frame a submit was accepted, indexed by (int)ETargetPlayer and read only by cancel
		/// checks. Because it starts at 0, no check can pass before frame 3.
		/// </summary>
		private static readonly int[] _lastFrameSubmit = new int[5];
		/// <summary>
		/// Last frame a cancel was accepted, read only by submit checks.
		/// </summary>
		private static readonly int[] _lastFrameCancel = new int[5];
		public static bool IsShowingPodium => Branevia.HorizonChase.Manager.MultiRaceEndingManager.IsShowingPodium;

		/// <summary>
		/// Set by ShowRewardsNewUpgradeFromMap. Whichever of SelectUpgradeNextState or
		/// SelectUpgradeNextStateTopLayer runs first clears it and takes the map-screen path.
		/// </summary>
		private static bool _upgradeSelectionInMapScreen = false;

		private static Dictionary<string, int> slowmoCounts;
		private static Action slowmoFixCheck;

		private static Dictionary<string, int> speedupCounts;
		private static Action speedupFixCheck;
		private static Func<bool> speedupConditionForFix;

		private static Func<bool> speedupConditionForShowCutscene;

		private static Func<bool> speedupConditionForNoCutscene;

		private static Action speedupFixForCarSelection;

		/// <summary>
		/// Trigger sempre que apresenta os resultados. (<seealso cref="ShowResults"/> ou <seealso cref="ShowResultsCampaign"/>)
		/// </summary>
		public static event Action OnShowResults;

		/// <summary>
		/// Raised with the layer index after DisableLayer disables it; DisableAllLayers and
		/// DisableAllLayersExcept do not raise it.
		/// </summary>
		public static event Action<int> OnAfterDisableLayer;

		public static bool CheckOneInputPerFrame(EMenuAction action)
		{
			// Short-circuits: once one player's check fails, the later players are neither checked
			// nor recorded. For example, a pass for PlayerOne and a fail for PlayerTwo still
			// stamps PlayerOne's frame.
			return CheckOneInputPerFrame(ETargetPlayer.PlayerOne, action) &&
				CheckOneInputPerFrame(ETargetPlayer.PlayerTwo, action) &&
				CheckOneInputPerFrame(ETargetPlayer.PlayerThree, action) &&
				CheckOneInputPerFrame(ETargetPlayer.PlayerFour, action);
		}

		internal static void ShowUserLogin(bool isReconfiguration = false)
		{
			// The view model flag is set after the state change, and the reconfiguration popup
			// then opens over the login screen.
			ChangeState("USER_LOGIN");
			SingletonViewModel<UserLoginViewModel>.Instance.IsReconfiguration = isReconfiguration;
			if (isReconfiguration)
			{
				ShowGenericPopup(EPopupType.ReconfigurePlayers);
			}
		}

		/// <summary>
		/// Returns true only when more than 2 frames have passed since the other action's stored
		/// frame (a submit reads the last cancel, a cancel the last submit), and then records the
		/// current frame for this action. Example: a cancel stored at 100, so a submit at 101 or 102
		/// gives false and at 103 gives true.
		/// </summary>
		public static bool CheckOneInputPerFrame(ETargetPlayer player, EMenuAction action)
		{
			int valueIndex = (int)player;
			int[] targetArray = action == EMenuAction.Submit ? _lastFrameCancel : _lastFrameSubmit;

			int lastFrame = targetArray[valueIndex];
			bool result = Time.frameCount - lastFrame > 2;
			if (result)
			{
				if (action == EMenuAction.Submit)
				{
					_lastFrameSubmit[valueIndex] = Time.frameCount;
				}
				else
				{
					_lastFrameCancel[valueIndex] = Time.frameCount;
				}
			}

			return result;
		}

		public static void DisableLayer(int layer)
		{
			UIManager.Instance.DisableLayer(layer);
			OnAfterDisableLayer.SafeCall(layer);
		}

		public static void DisableAllLayers()
		{
			// Covers layers 0 through 29.
			for (int i = 0; i < 30; i++)
			{
				UIManager.Instance.DisableLayer(i);
			}
		}

		public static void DisableAllLayersExcept(int layer)
		{
			for (int i = 0; i < 30; i++)
			{
				if (i != layer)
				{
					UIManager.Instance.DisableLayer(i);
				}
			}
		}

		public static int GetTopActiveLayer()
		{
			// Scans OrderedStates from index 30 down to 0, so the collection must hold at least 31
			// entries. Null and "NONE" both count as an empty layer, and -1 means no layer is
			// filled.
			for (int i = 30; i >= 0; i--)
			{
				string item = UIManager.Instance.OrderedStates[i];
				if (item != null && item != "NONE")
				{
					return i;
				}
			}

			return -1;
		}

		public static string GetTopActiveState()
		{
			// Same scan as GetTopActiveLayer, but returns the state name, or null when every slot
			// is empty.
			for (int i = 30; i >= 0; i--)
			{
				string item = UIManager.Instance.OrderedStates[i];
				if (!(item == null || item == "NONE"))
				{
					return item;
				}
			}

			return null;
		}

		public static bool IsStateActive(string state)
		{
			ReadOnlyCollection<string> orderedStates = UIManager.Instance.OrderedStates;
			for (int i = 0; i < orderedStates.Count; i++)
			{
				// The match ignores case, so "title" finds "TITLE".
				if (orderedStates[i] != null && orderedStates[i].Equals(state, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Navigates to previous UI screen
		/// </summary>
		public static void ShowPrevious()
		{
			// Reads slot 0 of OrderedStates; any state not listed below leaves the screen
			// unchanged.
			string topState = UIManager.Instance.OrderedStates[0];

			switch (topState)
			{
				case "TRACK_SELECTION":
					ChangeState("CAMPAIGN_CUP"); break;
				case "CAR_SELECTION":

					switch (StaticData.SelectedGameMode)
					{
						case EGameMode.Campaign:
							// Both values are set before ChangeState so they are already in place
							// when the track-selection state is entered.
							SingletonViewModel<TrackSelectionManager>.Instance.ComingFromCarSelection = true;
							SingletonViewModel<TrackSelectionManager>.Instance.NextRace = StaticData.LastSelectedRaceIndex;
							ChangeState("TRACK_SELECTION");
							break;
						case EGameMode.Tournament: ChangeState("TOURNAMENT"); break;
						case EGameMode.Endurance: ChangeState("ENDURANCE_SELECTION"); break;
						case EGameMode.LiveTrials: ChangeState("LIVE_TRIALS"); break;
						case EGameMode.ExtraCampaign:
							if (ExtraCampaignGameModeData.GetLoadedCampaign() != ExtraCampaign.RookieModeCampaign) ChangeState("EXTRA_CAMPAIGN");
							else ChangeState("ROOKIE_CAMPAIGN_CUP");
							break;
					}
					break;

				case "CAMPAIGN":
				case "ROOKIE_CAMPAIGN":
					ChangeState("CAMPAIGN_SELECTION");
					break;
				case "LIVE_TRIALS":
				case "TOURNAMENT_SELECTION":
				case "ENDURANCE_SELECTION":
					ChangeState("MODE_SELECTION"); break;
				case "TOURNAMENT": ChangeState("TOURNAMENT_SELECTION"); break;
				// ShowTitle also clears the save-data user, and entering TITLE empties the
				// history.
				case "PLAYERCOUNT_SELECTION": ShowTitle(); break;
				case "MODE_SELECTION": ChangeState("PLAYERCOUNT_SELECTION"); break;
			}
		}

		private static void StartGameModeFlow()
		{
			// Reached from MODE_SELECTION or PLAYERCOUNT_SELECTION through ShowNextLate; None
			// leaves the screen as it is.
			switch (StaticData.SelectedGameMode)
			{
				case EGameMode.None:
					break;
				case EGameMode.ExtraCampaign:
					if (ExtraCampaignGameModeData.GetLoadedCampaign() != ExtraCampaign.RookieModeCampaign) ChangeState("EXTRA_CAMPAIGN");
					else ChangeState("ROOKIE_CAMPAIGN_CUP");
					break;
				case EGameMode.Campaign:
					ChangeState("CAMPAIGN_SELECTION");
					break;
				case EGameMode.Tournament:
					ChangeState("TOURNAMENT_SELECTION");
					break;
				case EGameMode.Endurance:
					// Endurance makes no state change here; ValidateUsersBeforeStart decides what
					// follows. The cast throws if GameModeData is not an EnduranceGameModeData.
					var endurance = (EnduranceGameModeData)StaticData.GameModeData;
					endurance.ValidateUsersBeforeStart();
					break;
				case EGameMode.LiveTrials:
					ChangeState("LIVE_TRIALS_LOADING");
					break;
			}
		}

		public static void StartEnduranceFlow()
		{
			var endurancegamemode = (EnduranceGameModeData)StaticData.GameModeData;
			// A saved run reopens the endurance screen; otherwise the player picks a new one.
			if (endurancegamemode.LoadSavedEndurance())
			{
				ChangeState("ENDURANCE");
			}
			else
			{
				ChangeState("ENDURANCE_SELECTION");
			}
		}

		public static void ContinueNewUpgradeNextStateTopLayer()
		{
			ChangeState("UNLOCK_SELECT_UPGRADE");
		}

		public static void SelectUpgradeNextStateTopLayer()
		{
			// When the unlock came from the map, it is finished through the campaign controller;
			// otherwise nothing happens.
			if (_upgradeSelectionInMapScreen)
			{
				_upgradeSelectionInMapScreen = false;
				BaseProgressController<CampaignProgressController>.Instance.FinishNewUpgradeUnlock();
			}
		}

		/// <summary>
		/// Shows next UI screen
		/// </summary>
		public static void ShowNext()
		{
			// The decision runs one frame later, so it reads OrderedStates after this frame's
			// changes.
			EventProxy.InvokeNextFrame(ShowNextLate);
		}

		private static void ShowNextLate()
		{
			string topState = UIManager.Instance.OrderedStates[0];
			switch (topState)
			{
				case "TITLE": ChangeState("PLAYERCOUNT_SELECTION"); break;
				case "MODE_SELECTION": StartGameModeFlow(); break;
				case "PLAYERCOUNT_SELECTION": StartGameModeFlow(); break;
				case "TOURNAMENT_SELECTION": ChangeState("TOURNAMENT"); break;
				case "SEASON_SELECTION": ChangeState("LIVE_TRIALS_LOADING"); break;
				case "TOURNAMENT":
				case "LIVE_TRIALS":
				case "ENDURANCE_SELECTION":
				case "EXTRA_CAMPAIGN":
				ChangeState("CAR_SELECTION"); break;
				// For race-based modes the next step comes from LoadNextRace rather than from a
				// state change here. Endurance starts a new run and then shows its screen.
				case "CAR_SELECTION":
					switch (StaticData.SelectedGameMode)
					{
						case EGameMode.Campaign:
						case EGameMode.Tournament:
						case EGameMode.LiveTrials:
						case EGameMode.ExtraCampaign:
							StaticData.GameModeData.LoadNextRace();
							break;
						case EGameMode.Endurance:
							((EnduranceGameModeData)StaticData.GameModeData).StartNew();
							ChangeState("ENDURANCE");
							break;
					}
					break;

				case "TRACK_NAME":
				case "TRACK_NAME_TOURNAMENT":
				case "TRACK_NAME_ENDURANCE":

					ChangeState("GAMEPLAY");
					break;

				case "TRACK_SELECTION": ChangeState("CAR_SELECTION"); break;

				// Both results screens hand control to the game mode's OnAfterResultsShown.
				case "RESULTS":
				case "RESULTS_CAMPAIGN":

					StaticData.GameModeData.OnAfterResultsShown();
					break;

				case "REWARDS_NEW_CAR": ChangeState("CAMPAIGN"); break;
				case "REWARDS_NEW_UPGRADE":
				// The rewards path and the map-triggered unlock both lead to upgrade selection,
				// and SelectUpgradeNextState then uses the map flag to tell them apart.
				case "UNLOCK_NEW_UPGRADE": ChangeState("REWARDS_SELECT_UPGRADE"); break;
				case "REWARDS_SELECT_UPGRADE": SelectUpgradeNextState(); break;
				case "REWARDS_SCORE_MULTIPLAYER": BackToMenu(); break;
				// Listed so that ShowNext does nothing during the ending cutscene.
				case "ENDING_CUTSCENE": break;
			}
		}

		private static void TrackNameNextState()
		{
			DisableLayer(0);
			EventProxy.InvokeLater(0.3f, ShowGameplay);
		}

		private static void SelectUpgradeNextState()
		{
			// When coming from the map, only the flag is cleared and the current screen stays.
			if (_upgradeSelectionInMapScreen)
			{
				_upgradeSelectionInMapScreen = false;
				return;
			}

			bool isBonus = GameItemContainer.Instance.GetGameItem<com.branevia.retroracers.model.item.game.city.City>(StaticData.Race.CityId).IsBonus;
			if (isBonus)
			{
				BackToMenu();
				return;
			}
			// Goes to UIManager directly, so REWARDS_SCORE is not pushed onto _stateStack and the
			// network-restricted flag is not refreshed.
			UIManager.Instance.ChangeState("REWARDS_SCORE");
		}

		private static void RewardsNextState()
		{
			// A pending upgrade is shown before any score screen.
			if (UserProfilePersistence.Instance.UserProfile.HasPendingUpgrade)
			{
				ChangeState("REWARDS_NEW_UPGRADE");
			}
			else
			{
				bool isBonusCrash = GameItemContainer.Instance.GetGameItem<com.branevia.retroracers.model.item.game.city.City>(StaticData.Race.CityId).IsBonus;
				bool isSpecialCrash = GameItemContainer.Instance.GetGameItem<com.branevia.retroracers.model.item.game.city.City>(StaticData.Race.CityId).IsSpecial;
				// Bonus and special cities skip the score screen and return to the title.
				// Otherwise, a NumPlayers of 2 or more picks the multiplayer score screen.
				if (!isBonusCrash && !isSpecialCrash)
				{
					if (StaticData.NumPlayers > 1)
					{
						ChangeState("REWARDS_SCORE_MULTIPLAYER");
					}
					else
					{
						ChangeState("REWARDS_SCORE");
					}
				}
				else
				{
					BackToMenu();
				}
			}
		}

		public static void GoToEndurancePodium()
		{
			// Ignored while a scene is already loading. Only Campaign supplies a callback that
			// gates hiding the loading animation; other modes pass null.
			if (!LoadingManager.IsLoadingScene)
			{
				Func<bool> canHideAnim = null;
				switch (StaticData.SelectedGameMode)
				{
					case EGameMode.Campaign:
						canHideAnim = BaseProgressController<CampaignProgressController>.CanHideLoadingAnimation; break;
				}

				LoadingManager.Instance.LoadHorizonScene(HorizonScene.EndurancePodium, canHideAnim);
			}
		}

		public static void BackToMenu()
		{
			if (!LoadingManager.IsLoadingScene)
			{
				// Campaign and the rookie extra campaign each pass their own controller's gate for
				// hiding the loading animation; every other mode passes null.
				Func<bool> canHideAnim = null;
				switch (StaticData.SelectedGameMode)
				{
					case EGameMode.Campaign:
						canHideAnim = BaseProgressController<CampaignProgressController>.CanHideLoadingAnimation; break;
					case EGameMode.ExtraCampaign:
						if (ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign)
						{
							canHideAnim = BaseProgressController<RookieProgressController>.CanHideLoadingAnimation;
						}
						break;
				}

				LoadingManager.Instance.LoadHorizonScene(HorizonScene.Title, canHideAnim);
			}
		}

		public static void GoToCampaignEnding()
		{
			LoadingManager.Instance.LoadHorizonScene(HorizonScene.CampaignEnding, null);
		}

		private static void ShowTitle()
		{
			InputHandler.Instance.SetSaveDataUser(null);
			ChangeState("TITLE");
		}

		public static void ShowResults()
		{
			// Subscribers run before the results state is entered.
			OnShowResults.SafeCall();
			ChangeState("RESULTS");
		}

		public static void ShowResultsCampaign()
		{
			OnShowResults.SafeCall();
			ChangeState("RESULTS_CAMPAIGN");
		}

		public static void ShowLoading()
		{
			ChangeState("LOADING");
		}

		public static void ShowCarSelection()
		{
			ChangeState("CAR_SELECTION");
		}

		public static void ShowTrackName() { ChangeState("TRACK_NAME"); }
		public static void ShowEndingCutscene() { ChangeState("ENDING_CUTSCENE"); }
		public static void ShowTrackNameTournament() { ChangeState("TRACK_NAME_TOURNAMENT"); }
		public static void ShowTrackNameEndurance() { ChangeState("TRACK_NAME_ENDURANCE"); }
		public static void ShowGameplay()
		{
			ChangeState("GAMEPLAY");
		}

		/// <summary>
		/// Opens the upgrades screen
		/// </summary>
		public static void ShowUpgradeSelection()
		{
			// Endurance goes to car selection instead of the upgrade screen.
			if (StaticData.GameModeData is EnduranceGameModeData) { ShowCarSelection(); }
			else { ChangeState("REWARDS_SELECT_UPGRADE"); }
		}

		/// <summary>
		/// Opens the mode selection screen
		/// </summary>
		public static void ShowModeSelection()
		{
			StaticData.SelectGameMode(EGameMode.None);
			ChangeState("MODE_SELECTION");
		}

		public static void AbortEndurance()
		{
			StaticData.SelectGameMode(EGameMode.None);
			ChangeState("MODE_SELECTION");
		}

		internal static void ShowEndurancePodium() { ChangeState("ENDURANCE_PODIUM"); }
		internal static void ShowEnduranceDefeat() { ChangeState("ENDURANCE_DEFEAT"); }
		public static void ShowEnduranceDisqualified() { ChangeState("ENDURANCE_DISQUALIFIED"); }
		public static void ShowTournamentPodium() { ChangeState("TOURNAMENT_PODIUM"); }
		public static void ShowTournamentDefeat() { ChangeState("TOURNAMENT_DEFEAT"); }
		public static void ShowRewards()
		{
			RewardsNextState();
		}

		public static void ShowRewardsNewUpgradeFromMap()
		{
			_upgradeSelectionInMapScreen = true;
			ChangeState("UNLOCK_NEW_UPGRADE");
		}

		public static void ShowCarReward()
		{
			ChangeState("UNLOCK_CAR");
		}

		public static void ShowCarSkinReward()
		{
			SingletonViewModel<RewardsNewSkinViewModel>.Instance.SetupGiftSkin();
			ChangeState("UNLOCK_SKIN");
		}

		public static void ShowTutorialScore() { ChangeState("TUTORIAL_SCORE"); }
		public static void ShowTutorialScorePro() { ChangeState("TUTORIAL_SCORE_PRO"); }
		public static void ShowTutorialBonus() { ChangeState("TUTORIAL_BONUS"); }
		public static void ShowCreditsEnding() { ChangeState("CREDITS_ENDING"); }
		public static void ShowCreditsMenu() { ChangeState("CREDITS_MENU"); }
		public static void ShowOptions() { ChangeState("OPTIONS_GENERAL"); }
		public static void ShowCampaignComplete() { ChangeState("CAMPAIGN_COMPLETE"); }
		public static void ShowCampaignCompleteGold() { ChangeState("CAMPAIGN_COMPLETE_GOLD"); }

		/// <summary>
		/// Generic Popup messages
		/// </summary>
		public static void ShowGenericPopup(EPopupType popupType, Action onConfirm = null, Action onCancel = null, Action onAbort = null)
		{
			// Passes null format parameters; the overload below passes its parameters through.
			PopupBaseViewModel.PopulateData<PopupGenericViewModel>(popupType, onConfirm, onCancel, onAbort, null);
			ChangeState("POPUP_GENERIC");
		}

		public static void ShowGenericPopup(EPopupType popupType, Action onConfirm = null, Action onCancel = null, Action onAbort = null, params object[] formatParameters)
		{
			PopupBaseViewModel.PopulateData<PopupGenericViewModel>(popupType, onConfirm, onCancel, onAbort, formatParameters);
			ChangeState("POPUP_GENERIC");
		}

		/// <summary>
		/// Shorthand with no confirm, cancel or abort callbacks.
		/// </summary>
		public static void ShowGenericPopup(EPopupType popupType, params object[] formatParameters)
		{
			ShowGenericPopup(popupType, null, null, null, formatParameters);
		}

		public static void ShowUnlockPopup(EPopupType popupType, Action onConfirm, params object[] formatParameters)
		{
			// Only fills the view model; unlike the generic popup, it makes no state change.
			PopupBaseViewModel.PopulateData<PopupUnlockEvent>(popupType, onConfirm, null, null, formatParameters);
		}

		public static void ShowUnlockPopupSpecial(EPopupType popupType, Action onConfirm, params object[] formatParameters)
		{
			PopupBaseViewModel.PopulateData<PopupUnlockEventSpecial>(popupType, onConfirm, null, null, formatParameters);
		}

		public static void HideGenericPopup()
		{
			// Goes through DisableLayer, so OnAfterDisableLayer fires with 5.
			DisableLayer(5);
		}
		/// <summary>
		/// The state before the current one. For example, a history of [TITLE, MODE_SELECTION]
		/// gives TITLE; a single entry gives that entry; an empty history gives an empty string.
		/// </summary>
		public static string LastState
		{
			get
			{
				if (_stateStack.Count == 0) { return string.Empty; }
				if (_stateStack.Count == 1) { return _stateStack[0]; }
				return _stateStack[_stateStack.Count - 2];
			}
		}

		public static void ChangeState(string state)
		{
			// Entering TITLE starts a fresh history that begins with TITLE.
			if (state == "TITLE")
			{
				ClearStack();
			}

			if(state == "MODE_SELECTION")
			{
				StaticData.SelectGameMode(EGameMode.None);
			}

			if(state == "REWARDS_SCORE_MULTIPLAYER")
			{
				// Titles are processed before the multiplayer score screen opens.
				PlayerGameplayTitles.ProcessPlayerTitles();
			}

			// The push comes before the UIManager change. The restriction scan below must run
			// after that change, because IsStateActive reads the updated OrderedStates.
			AddToStack(state);
			UIManager.Instance.ChangeState(state);


			bool isNetworkRestricted = false;
			foreach(string restrictedState in UIStates.NetworkRestrictedStates)
			{
				if(IsStateActive(restrictedState))
				{
					isNetworkRestricted = true;
					break;
				}
			}

			// True when any network-restricted state is active in any layer, not only in the one
			// just entered.
			InputHandler.Instance.IsNetworkRestrictedScreen = isNetworkRestricted;
		}

		private static readonly List<string> _stateStack = new List<string>();

		/// <summary>
		/// A push equal to the newest entry is skipped, so re-entering a state doesn't duplicate
		/// it. Past 10 entries the oldest is dropped, so the 11th push removes entry 0.
		/// </summary>
		private static void AddToStack(string state)
		{
			if (_stateStack.Count > 0 &&
				_stateStack[_stateStack.Count - 1] == state) { return; }

			_stateStack.Add(state);
			if (_stateStack.Count > 10)
			{
				_stateStack.RemoveAt(0);
			}
		}

		public static bool HasStackedItems()
		{
			if (_stateStack == null)
			{
				return false;
			}

			return _stateStack.Count != 0;
		}

		/// <summary>
		/// Returns the live list, so changes made by callers alter the history itself.
		/// </summary>
		public static List<string> CurrentStack()
		{
			return _stateStack;
		}

		public static void ClearStack()
		{
			_stateStack.Clear();
		}

		public static void ExitGame()
		{
			// On confirm, the profile is committed before the platform shuts down; no cancel
			// action is given.
			ShowGenericPopup(EPopupType.ExitGame,
			() =>
			{
				UserProfilePersistence.Instance.CommitProfile();
				InputHandler.Instance.Platform.Shutdown();
			});
		}
	}
}
