/*
 * Runs one player's upgrade pick on the rewards or unlock screen. It fills up to three upgrade
 * slots for the target player, moves a highlight among them with left and right input, and turns a
 * confirmed choice into a queued install action. SetTargetPlayer must run before
 * InitializeEnduranceUpgrades, because the slot list is read from that player's index. The ready
 * counter and the install-action dictionary are static, so every instance adds to the same count.
 * When the count equals the player count, all queued installs run together, and the game mode is
 * notified two seconds later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.Sound;
using Branevia.UI.MVVM;
using Branevia.Util;
using com.branevia.retroracers.model.item.game.upgrade;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class RewardsNewUpgradeEnduranceViewModel : RewardsSelectUpgradeBaseViewModel
	{
        /// <summary>
        /// Keyed by zero-based player index and shared across instances, so CheckIfCanAdvance can
        /// run every player's install at once. Dictionary.Add throws if the same index is queued
        /// twice before Init replaces the dictionary.
        /// </summary>
        private static Dictionary<int, Action> _upgradeInstallActions = new Dictionary<int, Action>();

		[SerializeField]
		private static int _playersReadyCount;

		private IList<RewardsSelectUpgradeEnduranceModelBinding> UpgradeList;

		public PropertyBinding<IList<RewardsSelectUpgradeEnduranceModelBinding>> Upgrades;

		public new PropertyBinding<string> Name;

		public new PropertyBinding<EPlayerColor> FocusedColor;

		public new PropertyBinding<string> Description;

		public new PropertyBinding<bool> Selected;

		public PropertyBinding<bool> SinglePlayerStrip;

		public PropertyBinding<List<PlayerDisplayBinding>> PlayersInputState;

		/// <summary>
		/// Its integer value minus one indexes InputHandler.Instance.Players; for example, a value
		/// of 2 selects Players[1].
		/// </summary>
		private ETargetPlayer _enduranceTargetPlayer;

		/// <summary>
		/// True from UpgradeChosen until CancelSelection. While it is set, left and right input are
		/// ignored, so the chosen slot cannot change under the player.
		/// </summary>
		private bool _firstSelect;

		/// <summary>
		/// Set by ConfirmSelection. It blocks all navigation, confirm and cancel input until Init
		/// clears it.
		/// </summary>
		private bool _alreadySelected;

		private bool _inputInitialized;

		private CarSelectionViewModel _cachedCarSelectionViewModel;

		private int _selectedIndex;

		private Action _executeUpgradeInstall;

		/// <summary>
		/// The parent CarSelectionViewModel must exist, because SelectDelayed and navigation call
		/// into it. Clearing _inputInitialized lets Update pick the focused player again once an
		/// upgrade-select UI state becomes active.
		/// </summary>
		public void InitializeEnduranceUpgrades()
		{
			_cachedCarSelectionViewModel = GetComponentInParent<CarSelectionViewModel>();
			_inputInitialized = false;
			Init();
		}

		private void Update()
		{
		    // The flag makes this run once per initialisation rather than every frame while either
		    // state stays active.
		    if (!_inputInitialized && (UIStateManager.IsStateActive("UNLOCK_SELECT_UPGRADE") || UIStateManager.IsStateActive("REWARDS_SELECT_UPGRADE")))
		    {
		        _inputInitialized = true;
		        SetFocusedPlayer();
		    }
		}

		public override void SetSelectedUpgrade(Upgrade upgrade)
		{
			// The localisation key is the upgrade's ItemName followed by "_description"; a null
			// upgrade clears the text.
			if (upgrade == null)
				Description.Value = string.Empty;
			else
				Description.Value = TextLocalization.Localize(upgrade.ItemName + "_description");
		}

		private void Init()
		{

            SelectionHelper.Select(null);
            _selectedIndex = 0;
            _playersReadyCount = 0;
            _alreadySelected = false;
			SelectedUpgrade = null;
			Selected.Value = false;
			Name.Value = InputHandler.Instance.FocusedPlayer.User.Name;
			FocusedColor.Value = InputHandler.Instance.FocusedPlayer.User.Color;
			// The list must be built before CancelSelection, which iterates Upgrades.Value and
			// indexes UpgradeList[_selectedIndex].
			UpgradeList = GetUpgradeList();
			Upgrades.Value = UpgradeList;
			CancelSelection();
			SelectionHelper.Select(null);
			StartCoroutine(SelectDelayed());
			SetupFlags();
            // Replaces the shared dictionary, so install actions queued by any instance before
            // this call are dropped.
            _upgradeInstallActions = new Dictionary<int, Action>();
		}

	    /// <summary>
	    /// After 0.4 seconds, resets every slot to normal, shows the fill for the current index and
	    /// highlights slot 0. It indexes UpgradeList[0], so it assumes at least one upgrade is
	    /// available; an empty list throws here.
	    /// </summary>
	    private IEnumerator SelectDelayed()
	    {
            yield return new WaitForSeconds(0.4f);

	        foreach (var item in UpgradeList)
	        {
	            item.ResetAllTriggers();
	            item.SetNormal();
	        }

            _cachedCarSelectionViewModel.ShowEnduranceUpgradeFill(UpgradeList[_selectedIndex].Upgrade);

	        UpgradeList[0].ResetAllTriggers();
	        UpgradeList[0].SetNormal();
	        UpgradeList[0].SetHighLighted();
	    }

        /// <summary>
        /// With one player, only the single-strip flag is set and the list stays empty. With
        /// several players, each InputHandler player gets one visible, connected entry.
        /// </summary>
        private void SetupFlags()
        {
			List<PlayerDisplayBinding> list = new List<PlayerDisplayBinding>();

			SinglePlayerStrip.Value = StaticData.NumPlayers == 1;

			if (StaticData.NumPlayers > 1)
			{
				int count = InputHandler.Instance.Players.Count;
				for (int i = 0; i < count; i++)
				{
					list.Add(new PlayerDisplayBinding
					{
						isHidden = false,
						User = InputHandler.Instance.Players[i].User,
						isConnected = true,
						isNext = false,
						isDisconnected = false
					});
				}
			}

			PlayersInputState.Value = list;
		}

		private IList<RewardsSelectUpgradeEnduranceModelBinding> GetUpgradeList()
		{
			IList<RewardsSelectUpgradeEnduranceModelBinding> list = new List<RewardsSelectUpgradeEnduranceModelBinding>();
		    // The available upgrades are those GameModeData reports for the target player's user,
		    // not the focused player's.
		    var playerIndex = (int) _enduranceTargetPlayer - 1;
			var inputUser = InputHandler.Instance.Players[playerIndex].User;
			List<Upgrade> availableUpgrades = StaticData.GameModeData.GetAvailableUpgrades(inputUser);
            

			if (list.Count >= availableUpgrades.Count)
			{
				for (int i = 0; i < availableUpgrades.Count; i++)
				{
					list[i].SetData(availableUpgrades[i]);
				}
			}
			else
			{
			    // Caps the slots at three and stops early when fewer are available; five available
			    // upgrades give three slots, and two give two.
			    for (var i = 0; i < 3; i++)
			    {
			        if (i >= availableUpgrades.Count)
			            break;

                    var rewardsSelectUpgradeEnduranceModelBinding = new RewardsSelectUpgradeEnduranceModelBinding(availableUpgrades[i], this);
			        list.Add(rewardsSelectUpgradeEnduranceModelBinding);
                }
			}

			return list;
		}

		/// <summary>
		/// Records the chosen upgrade and disables every slot whose Name differs from the chosen
		/// one. It then switches the key hints to confirm/cancel mode.
		/// </summary>
		public override void UpgradeChosen(RewardsSelectUpgradeEnduranceModelBinding model)
		{
			Selected.Value = true;
			SelectedUpgrade = model.Upgrade;
			_firstSelect = true;

			foreach (var item in Upgrades.Value)
			{
				if (item.Name != model.Name)
					item.Enable(false);
			}

			DoctorAudio.Play2D("sfx_ui_entermenu");
			DoctorAudio.Play2D("sfx_ui_installupgrade");

			ToggleKeyDisplay(true);
		}

		/// <summary>
		/// The _alreadySelected guard lets a player queue at most one install. The install itself
		/// runs later, inside OnAfeterDelayed, not here.
		/// </summary>
		public override void ConfirmSelection()
		{
            if (_alreadySelected)
				return;

			_alreadySelected = true;
			HidedAllKeyDisplays();

			int playerNumber = (int)_enduranceTargetPlayer - 1;

            // The closure reads SelectedUpgrade from this instance when it runs, not when it is
            // queued; playerNumber is fixed now.
            _executeUpgradeInstall = () => {
                var inputUser = InputHandler.Instance.Players[playerNumber].User;
                StaticData.GameModeData.InstallUpgrade(SelectedUpgrade, inputUser);
			    _cachedCarSelectionViewModel.UpdateEnduranceUpgrades();
            };

		    _upgradeInstallActions.Add(playerNumber, _executeUpgradeInstall);
            SetAsReady();
		}

		/// <summary>
		/// Re-enables every slot, clears the choice, puts the highlight back on the current index
		/// and returns the hints to select mode.
		/// </summary>
		public override void CancelSelection()
		{
			Selected.Value = false;
			_firstSelect = false;

			foreach (var item in Upgrades.Value)
			{
				item.Enable(true);
				item.CancelSelection();
			}

			UpgradeList[_selectedIndex].ResetAllTriggers();
			UpgradeList[_selectedIndex].SetHighLighted();
			SelectedUpgrade = null;

			ToggleKeyDisplay(false);
		}

		private void HidedAllKeyDisplays()
		{
			// In Endurance mode the hints belong to the target player rather than the focused one.
			// All three commands are hidden once a choice is locked in.
			ETargetPlayer targetPlayer = ETargetPlayer.FocusedPlayer;

			if (StaticData.GameModeData.Mode == EGameMode.Endurance)
			{
				targetPlayer = _enduranceTargetPlayer;
			}

		    ScreenMappedActionsManager.ToggleCommand(targetPlayer, "select", false);
		    ScreenMappedActionsManager.ToggleCommand(targetPlayer, "cancel", false);
		    ScreenMappedActionsManager.ToggleCommand(targetPlayer, "confirm", false);
		}

		private void ToggleKeyDisplay(bool isConfirmMode)
		{
			ETargetPlayer targetPlayer = ETargetPlayer.FocusedPlayer;

			if (StaticData.GameModeData.Mode == EGameMode.Endurance)
			{
				targetPlayer = _enduranceTargetPlayer;
			}

		    // true shows cancel and confirm and hides select; false does the reverse.
		    ScreenMappedActionsManager.ToggleCommand(targetPlayer, "select", !isConfirmMode);
		    ScreenMappedActionsManager.ToggleCommand(targetPlayer, "cancel", isConfirmMode);
		    ScreenMappedActionsManager.ToggleCommand(targetPlayer, "confirm", isConfirmMode);
		}

		private void SetFocusedPlayer()
		{
			// Without race data, the save-data user becomes focused. Otherwise the player with the
			// lowest RacePosition is focused (position 1 beats 3). UpdateDevices runs in both
			// cases.
			List<PlayerGameplayData> playerData = StaticData.CurrentRaceData?.PlayerData;

			if (playerData == null)
			{
				InputHandler.Instance.SetFocusedPlayer(InputHandler.Instance.CurrentSaveDataUser.PlayerInputHandler);
			}
			else
			{
			    var player = playerData.OrderBy(p => p.RacePosition).FirstOrDefault();
				if (player != null)
					InputHandler.Instance.SetFocusedPlayer(player.PlayerId);
			}

			InputHandler.Instance.UpdateDevices();
		}


        public void SetTargetPlayer(ETargetPlayer targetPlayer) 
        {
            _enduranceTargetPlayer = targetPlayer;
        }

		 /// <summary>
		 /// Resets every slot except the given index to normal, so only one stays highlighted.
		 /// </summary>
		 private void SetAllButSelectedNormal(int selected)
		{
			for(int i = 0; i < UpgradeList.Count; i++)
			{
				if (i == selected)
					continue;

				var item = UpgradeList[i];
				item.ResetAllTriggers();
				item.SetNormal();
			}
		}

		public void HandleLeft()
		{
			if (_alreadySelected)
				return;

			if (_firstSelect)
				return;

            _selectedIndex--;
		    // Clamped to 0..Count-1, so pressing left on the first slot keeps index 0 instead of
		    // wrapping.
		    _selectedIndex = Mathf.Clamp(_selectedIndex, 0, UpgradeList.Count - 1);

            SetAllButSelectedNormal(_selectedIndex);

            UpgradeList[_selectedIndex].ResetAllTriggers();
            UpgradeList[_selectedIndex].SetHighLighted();

			_cachedCarSelectionViewModel.ShowEnduranceUpgradeFill(UpgradeList[_selectedIndex].Upgrade);
		}

		public void HandleRight()
		{
			if (_alreadySelected)
				return;

			if (_firstSelect)
				return;

            _selectedIndex++;
            // With three slots, pressing right on index 2 leaves the index at 2.
            _selectedIndex = Mathf.Clamp(_selectedIndex, 0, UpgradeList.Count - 1);

            SetAllButSelectedNormal(_selectedIndex);

            UpgradeList[_selectedIndex].ResetAllTriggers();
            UpgradeList[_selectedIndex].SetHighLighted();

            _cachedCarSelectionViewModel.ShowEnduranceUpgradeFill(UpgradeList[_selectedIndex].Upgrade);
        }

		public void HandleConfirm()
		{
			if (_alreadySelected)
				return;

		    // Hands the choice to the highlighted slot binding instead of calling UpgradeChosen
		    // directly.
		    UpgradeList[_selectedIndex].SelectThis();
        }

		public void HandleCancel()
		{
			if (_alreadySelected)
				return;

			CancelSelection();
		}

		private void SetAsReady()
		{
            _playersReadyCount++;
			CheckIfCanAdvance();
		}
		
		/// <summary>
		/// Fires only when the count equals StaticData.NumPlayers exactly; with two players, the
		/// second confirm triggers it.
		/// </summary>
		public static void CheckIfCanAdvance()
		{
			if (_playersReadyCount == StaticData.NumPlayers)
			{
				EventProxy.StartCoroutine(OnAfeterDelayed());
			}
		}

		/// <summary>
		/// Runs every queued install at once in dictionary order, then waits two seconds before
		/// telling GameModeData that installation is done.
		/// </summary>
		private static IEnumerator OnAfeterDelayed()
		{
            foreach (var item in _upgradeInstallActions)
            {
                item.Value();
            }

            yield return new WaitForSeconds(2f);
            StaticData.GameModeData.OnAfterUpgradeInstalled();

		}

        /// <summary>
        /// Lets outside code clear the shared ready count without an instance.
        /// </summary>
        public static void ResetAllPlayerReadyStatus()
        {
            _playersReadyCount = 0;
        }
	}
}
