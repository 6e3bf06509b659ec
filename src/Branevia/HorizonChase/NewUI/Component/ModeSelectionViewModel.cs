/*
 * Runs the main mode selection screen. On enable it resets the screen's bindings and reads the
 * lock state of each mode from the saved profile. A frame later it moves focus back to the button
 * of the last chosen mode, or to Options. Picking a mode only records it in StaticData;
 * StartGameMode then checks the lock flags, starts the recorded mode and moves the UI on. The
 * "what is new" button is shown or hidden by a coroutine that runs whenever a layer closes or the
 * view state changes. The UI events are subscribed in OnEnable and removed in OnDisable, so the
 * handlers run only while the screen is enabled.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Input.Platform.Pc;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.LiveTrials;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.Messaging;
using Branevia.Util;
using Branevia.UI.Base;
using Branevia.UI.MVVM;
using com.branevia.retroracers.model.item.game.cup;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Branevia.HorizonChase.NewUI.Component
{
	public class ModeSelectionViewModel : SingletonViewModel<ModeSelectionViewModel>
	{
		#region Bindings

		public PropertyBinding<string> UserName;
		public PropertyBinding<EPlayerColor> PlayerColor;
		public PropertyBinding<IInputUser> SaveDataUser;
		public PropertyBinding<bool> ShowUserName;
		public PropertyBinding<bool> ShowQuitButton;
		public PropertyBinding<bool> EnduranceLocked;
		public PropertyBinding<bool> TournamentLocked;
		public PropertyBinding<bool> LiveTrialsLocked;
		public PropertyBinding<bool> ShowBuy;
		public PropertyBinding<bool> ShowLiveTrials;

		public PropertyBinding<Signal> FocusWorldTour;

		public PropertyBinding<Signal> FocusTournament;

		public PropertyBinding<Signal> FocusEndurance;

		public PropertyBinding<Signal> FocusLiveTrials;

		public PropertyBinding<Signal> FocusOptions;

		#endregion

		public Action OnEnableModeSelection;

		/// <summary>
		/// Kept across enable cycles and used only to restore focus. Any value other than
		/// Tournament, Endurance or LiveTrials focuses World Tour, and that includes Campaign and
		/// the field's default.
		/// </summary>
		private EGameMode _lastSelectedGameMode;
		/// <summary>
		/// Set by ShowOptions and cleared by SelectMode. When it is true it wins over
		/// _lastSelectedGameMode while focus is being restored.
		/// </summary>
		private bool _lastSelectedOptions = false;

		/// <summary>
		/// Set back to true on every enable and cleared once StartGameMode commits. After that,
		/// SelectMode ignores input until the screen is enabled again.
		/// </summary>
		private bool _canChangeMode;

		/// <summary>
		/// OnEnable calls SetupWhatIsNew every time, so this flag limits the automatic popup to
		/// once for the life of this instance.
		/// </summary>
		private bool _hasShownWhatIsNew = false;
		
		private bool _unlockedCheat = false;


		private void OnEnable()
		{
			ShowLiveTrials.Value = true;
			_canChangeMode = true;
			ShowUserName.Value = false;
			ShowQuitButton.Value = true;
			RefreshModesButtonStatus();
			
			// On this define the live trials button is hidden, even though it was set visible a
			// few lines above.
			if (ConditionalHelper.IsDefined(Define.PS4_SEA_DELUXE_EDITION))
			{
				ShowLiveTrials.Value = false;
			}

			ShowBuy.Value = false;
			
			OnEnableModeSelection.SafeCall();

			// Clears the current selection now. The focus signal is sent one frame later, after
			// this enable has finished.
			EventSystem.current.SetSelectedGameObject(null);
			EventProxy.InvokeNextFrame(() =>
			{
				if (_lastSelectedOptions)
				{
					FocusOptions.Value.Dispatch();
				}
				else
				{
					switch (_lastSelectedGameMode)
					{
						case EGameMode.Tournament:
							FocusTournament.Value.Dispatch();
							break;
						case EGameMode.Endurance:
							FocusEndurance.Value.Dispatch();
							break;
						case EGameMode.LiveTrials:
							FocusLiveTrials.Value.Dispatch();
							break;
						default:
							FocusWorldTour.Value.Dispatch();
							break;
					}
				}
			});

			SetupWhatIsNew();
			// The coroutine waits until MODE_SELECTION is the top UI state and only then decides
			// on the button.
			StartCoroutine(RefreshWhatIsNewKey());

			// Only the PC input platform updates the kilometers-driven value when this screen
			// opens.
			if (InputHandler.Instance.Platform is PcInputPlatform pcPlatform)
			{
				pcPlatform.UpdateKilometersDriven();
			}

			// Each of these subscriptions is paired with a removal in OnDisable, so
			// UIManager.Instance must exist at both points.
			UIStateManager.OnAfterDisableLayer += UiStateManagerOnAfterDisableLayer;
			UIManager.Instance.OnAfterViewStateChange += InstanceOnAfterViewStateChange;

			var json = "{\"PlayerUniqueIdFromSave\":\"a953b70c-9cae-47cd-bdcb-b9876ef4dc24\",\"Id\":\"c03ddfa3-040d-49a2-8ac6-6fbd67470a26\",\"RaceStartEndId\":\"4ed50d89-220a-46ab-b692-0bc34b0b1a1b\",\"IsDemo\":false,\"PlayerUniqueId\":null,\"PlayerNickname\":\"0\",\"TotalTimePlayed\":0,\"Activity\":\"RaceStarted\",\"GameMode\":\"Campaign\",\"PlayerCount\":1,\"CarsUsed\":[\"cruiser\"],\"CarColor\":0,\"Car\":\"cruiser\",\"Race\":\"san_francisco_01\",\"City\":\"01_san_francisco\",\"Cup\":\"01_california\",\"TimesCollided\":0,\"FuelCollected\":0,\"CoinsInRace\":20,\"NitrosUsed\":0,\"NitrosInRace\":0,\"TimesRolledOver\":0,\"IsBonus\":false,\"CoinsCollected\":0,\"Position\":0,\"BestPositionInRace\":0,\"BestCoinsInRace\":0,\"TimesPlayedRace\":1,\"BestTime\":0.0,\"AllCoinsCollected\":false,\"FuelAtTheEnd\":0.0,\"GlobalPoints\":0,\"OutOfFuel\":false,\"UnlockedCars\":[\"cruiser_player\",\"infinity_player\"],\"UnlockedRaces\":[\"san_francisco_01_player\",\"sequoia_national_park_01_player\",\"los_angeles_01_player\"],\"UnlockedCups\":[\"01_california_player\"],\"UnlockedEndurances\":[],\"UnlockedTournaments\":[],\"UnlockedEasyTournaments\":[],\"UnlockedMediumTournaments\":[],\"UnlockedHardTournaments\":[],\"UtcTimestamp\":1576765650,\"GameVersion\":\"1.4.5\",\"UnityVersion\":\"2018.2.7f1\",\"Platform\":\"STEAM\",\"CarsDriven\":[],\"TotalRacesPlayed\":1,\"TotalKmDriven\":0.0,\"IsFirstTime\":true,\"EnduranceDifficulty\":null,\"EndurancePositions\":null,\"DisqualifiedFromEndurance\":false,\"EnduranceBestPositionEasy\":0,\"EnduranceBestPositionMedium\":0,\"EnduranceBestPositionHard\":0,\"EnduranceUpgrades\":null,\"LiveTrialsSeason\":0,\"LiveTrialsRaceId\":null,\"LiveTrialsRaceIndex\":0,\"ExtrasUnlocked\":[],\"TournamentDifficulty\":null,\"TournamentCup\":null,\"PS4Region\":\"NONE\",\"LastStartId\":\"4ed50d89-220a-46ab-b692-0bc34b0b1a1b\"}";
			
			var toCompress = Encoding.UTF8.GetBytes(json);
			SwitchLog.Log("Uncompressed Size: " + toCompress.Length);
			using (var ms = new MemoryStream())
			using (var z = new GZipStream(ms, CompressionMode.Compress))
			{
				z.Write(toCompress, 0, toCompress.Length);
				z.Close();
				var restored = ms.ToArray();
				SwitchLog.Log("Compressed Size: " + restored.Length);
				SwitchLog.Log(Encoding.UTF8.GetString(restored));
			}
		}

		public void SetupWhatIsNew()
		{
			if (_hasShownWhatIsNew == false)
			{
				_hasShownWhatIsNew = true;
				// The popup is delayed by 0.1 seconds and not shown in the same frame.
				EventProxy.InvokeLater(0.1f, WhatIsNewViewModel.ShowWhatIsNew);
			}
		}

		/// <summary>
		/// Tournaments count as unlocked when the Easy tier is unlocked, and Endurance when any
		/// tier is. The Switch leaderboard define forces Live Trials to locked. StartGameMode reads
		/// these flags, so they decide which modes can actually be entered.
		/// </summary>
		public void RefreshModesButtonStatus()
		{
			bool tournamentsUnlocked =
				UserProfilePersistence.Instance.IsTournamentUnlocked(UserProfile.ETournamentMode.Easy);
			TournamentLocked.Value = !tournamentsUnlocked;
			EnduranceLocked.Value =
				!UserProfilePersistence.Instance.IsEnduranceUnlocked(UserProfile.EEnduranceMode.Any);
			LiveTrialsLocked.Value =
				!UserProfilePersistence.Instance.IsLiveTrialsModeUnlocked();
			
			if (ConditionalHelper.IsDefined(Define.DISABLE_SWITCH_LEADERBOARD))
			{
				LiveTrialsLocked.Value = true;
			}
		}

		/// <summary>
		/// The arguments are ignored; every view state change starts a new check. Several checks
		/// can wait at once, and each one sets the same command.
		/// </summary>
		void InstanceOnAfterViewStateChange(string arg1, string arg2, int arg3, object arg4)
		{
			StartCoroutine(RefreshWhatIsNewKey());
		}

		void OnDisable()
		{
			UIStateManager.OnAfterDisableLayer -= UiStateManagerOnAfterDisableLayer;
			UIManager.Instance.OnAfterViewStateChange -= InstanceOnAfterViewStateChange;
		}

		void UiStateManagerOnAfterDisableLayer(int obj)
		{
			StartCoroutine(RefreshWhatIsNewKey());
		}

		private IEnumerator RefreshWhatIsNewKey()
		{
			yield return new WaitUntil(() => UIStateManager.GetTopActiveState() == "MODE_SELECTION");

			bool showWhatIsNewButton = WhatIsNewViewModel.IsWhatIsNewReady();

			Debug.Log($"[ModeSelection] Show WhatIsNewKey? {showWhatIsNewButton}");
			
			// The command visibility follows IsWhatIsNewReady at the moment MODE_SELECTION becomes
			// the top state.
			ScreenMappedActionsManager.ToggleCommand("what_is_new_button", showWhatIsNewButton);
		}

		private void ShowNintendoLoginDialog(EGameMode gameMode)
		{
		}

		/// <summary>
		/// Does nothing once StartGameMode has committed (_canChangeMode is false). So the mode
		/// recorded in StaticData cannot change while a mode is starting.
		/// </summary>
		private void SelectMode(EGameMode gameMode)
		{
			if (_canChangeMode == false)
			{
				return;
			}

			_lastSelectedGameMode = gameMode;
			_lastSelectedOptions = false;

			StaticData.SelectGameMode(gameMode);
		}

		public void SelectWorldTour()
		{
			SelectMode(EGameMode.Campaign);
		}

		public void SelectTournament()
		{
			SelectMode(EGameMode.Tournament);
		}

		public void SelectEndurance()
		{
			SelectMode(EGameMode.Endurance);
		}

		public void SelectLiveTrials()
		{
			SelectMode(EGameMode.LiveTrials);
		}

		/// <summary>
		/// Only marks Options for focus restoration; the last selected mode stays as it is.
		/// </summary>
		public void ShowOptions()
		{
			_lastSelectedOptions = true;
			UIStateManager.ShowOptions();
		}

		public void SelectBuy()
		{
			InputHandler.Instance.Platform.ShowFullGameOnStore();
		}

		/// <summary>
		/// Input counts only when layer 0 is the top layer. A locked mode returns before
		/// _canChangeMode is cleared, so the player can still pick another mode.
		/// </summary>
		public void StartGameMode()
		{
			if (UIStateManager.GetTopActiveLayer() != 0)
			{
				Debug.Log("Ignoring Input, Mode Selection is not the Top Active Layer");
				return;
			}

			SwitchLog.Log("Selected Game Mode: " + StaticData.SelectedGameMode);
			
			// Example: the mode is None and _canChangeMode is true, so SelectWorldTour records
			// Campaign and the switch takes the Campaign branch. If _canChangeMode is false,
			// SelectMode does nothing, the mode stays None and the None case returns.
			if (StaticData.SelectedGameMode == EGameMode.None)
			{
				SwitchLog.Log("No GameMode selected, defaulting to Campaign");
				
				SelectWorldTour();
			}

			switch (StaticData.SelectedGameMode)
			{
				case EGameMode.None:
					return;
				case EGameMode.Campaign:
					ShowNintendoLoginDialog(EGameMode.Campaign);
					break;
				case EGameMode.Tournament:
				{
					if (TournamentLocked.Value)
					{
						return;
					}

					SwitchLog.Log("Entering Game Mode: " + StaticData.SelectedGameMode);
					ShowNintendoLoginDialog(EGameMode.LiveTrials);
					break;
				}
				case EGameMode.Endurance:
					if (EnduranceLocked.Value)
					{
						return;
					}
					SwitchLog.Log("Entering Game Mode: " + StaticData.SelectedGameMode);
					ShowNintendoLoginDialog(EGameMode.LiveTrials);
					break;

				case EGameMode.LiveTrials:
					if (LiveTrialsLocked.Value)
					{
						return;
					}
					SwitchLog.Log("Entering Game Mode: " + StaticData.SelectedGameMode);
					ShowNintendoLoginDialog(EGameMode.LiveTrials);

					break;
				// ExtraCampaign passes straight through to start. Any value not listed throws
				// ArgumentOutOfRangeException before any state changes.
				case EGameMode.ExtraCampaign:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// Cleared before the mode starts, so later selection input is ignored until the next
			// OnEnable.
			_canChangeMode = false;
			StaticData.StartSelectedGameMode();

			UIStateManager.ShowNext();
		}

		public void QuitApplication()
		{
			UIStateManager.ExitGame();
		}

		[UsedImplicitly]
		public void ShowWhatIsNew()
		{
			WhatIsNewViewModel.ShowWhatIsNew();
		}

		private void Update()
		{
		}
	}
}
