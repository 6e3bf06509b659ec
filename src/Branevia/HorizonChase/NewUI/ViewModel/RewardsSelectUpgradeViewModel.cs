/*
 * Drives the screen where the focused player picks one of at most three available upgrades in two
 * steps. A first press on an item chooses it, disables the others and switches the key legend to
 * confirm and cancel. A second press confirms, installs the upgrade and saves the profile, while
 * cancel restores every item. Each enable rebuilds the item list and resets the selection; after
 * short delays it focuses the first item and shows the player name. Update waits until an
 * upgrade-selection UI state is active before picking the focused player, once per enable.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.Utilities;
using com.branevia.retroracers.model.item.game.upgrade;
using Branevia.Sound;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using UnityEngine;
using UnityEngine.UI;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class RewardsSelectUpgradeViewModel : RewardsSelectUpgradeBaseViewModel
    {
        [BindProperty]
        public PropertyBinding<IList<RewardsSelectUpgradeModelBinding>> Upgrades;

        [BindProperty] public PropertyBinding<string> Name;
        [BindProperty] public PropertyBinding<EPlayerColor> FocusedColor; 
        [BindProperty] public PropertyBinding<string> Description;

        [BindProperty] public PropertyBinding<bool> Selected;

        [BindProperty] public PropertyBinding<bool> ShowPlayerName;

        [BindProperty] public PropertyBinding<string> UpgradeInstalledText;

        [BindProperty] public PropertyBinding<bool> SinglePlayerStrip;
        [BindProperty] public PropertyBinding<List<PlayerDisplayBinding>> PlayersInputState;

        /// <summary>
        /// Set on the first confirmation, so repeated confirm presses install the upgrade only once
        /// per enable.
        /// </summary>
        private bool _alreadySelected;

        /// <summary>
        /// Cleared on every enable, so the focused player is chosen again each time the screen
        /// opens.
        /// </summary>
        private bool _inputInitialized;

        private ToggleGroup _toggleGroup;

        private void OnEnable()
        {
            // The name stays hidden until SelectFirstDelayed shows it after its two delays.
            ShowPlayerName.Value = false;
            _inputInitialized = false;
            Init();
            UpgradeInstalledText.Value = string.Format(TextLocalization.Localize("one_upgrade_installed"), string.Empty);
        }

        private void Update()
        {
            // Polled each frame; the focused player is picked only once one of the two
            // upgrade-selection states is active, and then not again until the next enable.
            bool stateIsValid = UIStateManager.IsStateActive("UNLOCK_SELECT_UPGRADE") || UIStateManager.IsStateActive("REWARDS_SELECT_UPGRADE");

            if (!_inputInitialized && stateIsValid)
            {
                _inputInitialized = true;
                SetFocusedPlayer();
            }
        }
        
        public override void SetSelectedUpgrade(Upgrade upgrade)
        {
            if (upgrade == null)
            {
                Description.Value = string.Empty;
            }
            else
            {
                // The description key is the item name plus "_description"; a null upgrade clears
                // the text instead.
                string title = upgrade.ItemName + "_description";
                Description.Value = TextLocalization.Localize(title);
            }
        }

        private void Init()
        {
            // Order matters here: the toggle group and Upgrades must be set before
            // CancelSelection, which writes allowSwitchOff and loops over Upgrades.Value.
            _alreadySelected = false;
            SelectedUpgrade = null;
            Selected.Value = false;

            _toggleGroup = GetComponentInChildren<ToggleGroup>();
            _toggleGroup.allowSwitchOff = true;

            // These are provisional values; SetFocusedPlayer may replace them once the selection
            // state is active.
            Name.Value = InputHandler.Instance.FocusedPlayer.User.Name;
            FocusedColor.Value = InputHandler.Instance.FocusedPlayer.User.Color;

            Upgrades.Value = GetUpgradeList();

            CancelSelection();

            SetupFlags();

            StartCoroutine(SelectFirstDelayed());
        }

        private IEnumerator SelectFirstDelayed()
        {
            yield return new WaitForSeconds(0.1f);
            // Expects the first child to hold an "upgrade_list" CollectionBinding with at least
            // one item to focus.
            var bindingList = transform.GetChild(0).Find("upgrade_list").GetComponent<CollectionBinding>();
            SelectionHelper.Select(bindingList[0].gameObject);
            yield return new WaitForSeconds(0.1f);
            ShowPlayerName.Value = true;
        }

        private void SetupFlags()
        {
            var playerInputs = new List<PlayerDisplayBinding>();

            // With one player, the single strip is shown and the per-player list stays empty. With
            // more, each player in InputHandler gets an entry marked connected.
            SinglePlayerStrip.Value = StaticData.NumPlayers == 1;

            if (StaticData.NumPlayers > 1)
            {
                var count = InputHandler.Instance.Players.Count;

                for (int i = 0; i < count; i++)
                {
                    playerInputs.Add(new PlayerDisplayBinding
                    {
                        isHidden = false,
                        User = InputHandler.Instance.Players[i].User,
						isConnected = true,
						isNext = false,
						isDisconnected = false,
                    });
                }
            }

            PlayersInputState.Value = playerInputs;
        }

        private IList<RewardsSelectUpgradeModelBinding> GetUpgradeList()
        {
            IList<RewardsSelectUpgradeModelBinding> upgradeList = new List<RewardsSelectUpgradeModelBinding>();

            List<Upgrade> upgrades = StaticData.GameModeData.GetAvailableUpgrades();

            if (upgradeList.Count >= upgrades.Count)
            {
                for (int i = 0; i < upgrades.Count; i++)
                {
                    upgradeList[i].SetData(upgrades[i]);
                }
            }
            else
            {
                // Only the first three available upgrades at most become items. With fewer, the
                // loop stops at the end of the list; with none, the list is empty.
                for (int i = 0; i < 3; ++i)
                {
                    if (i >= upgrades.Count)
                    {
                        break;
                    }
                    
                    var upgradeModel = new RewardsSelectUpgradeModelBinding(upgrades[i], this);

                    upgradeList.Add(upgradeModel);
                }
            }


            return upgradeList;
        }

        public override void UpgradeChosen(RewardsSelectUpgradeModelBinding model)
        {
            Selected.Value = true;
            SelectedUpgrade = model.Upgrade;

            foreach(var upgrade in Upgrades.Value)
            {
                // Items are matched by localized name, so any item that shares the chosen one's
                // name also stays enabled.
                if (upgrade.Name != model.Name)
                {
                    upgrade.Enable(false);
                }
            }

            // With switch-off disallowed, the group keeps the chosen toggle on until
            // CancelSelection allows switching off again.
            _toggleGroup.allowSwitchOff = false;
            DoctorAudio.Play2D("sfx_ui_entermenu");
            DoctorAudio.Play2D("sfx_ui_installupgrade");
            ToggleKeyDisplay(true);
        }

        public override void ConfirmSelection()
        {
            if (_alreadySelected)
            {
                return;
            }

            _alreadySelected = true;

            StaticData.GameModeData.InstallUpgrade(SelectedUpgrade);
            UserProfilePersistence.Instance.CommitProfile();
            OnInstalledUpgrade.SafeCall();

            // During an unlock event, the flow moves to the next top-layer state and skips
            // OnConfirmedUpgrade and OnAfterUpgradeInstalled.
            if (BaseProgressController<CampaignProgressController>.IsPlayingUnlockEvent)
            {
                UIStateManager.SelectUpgradeNextStateTopLayer();
                return;
            }

            OnConfirmedUpgrade.SafeCall();
            StaticData.GameModeData.OnAfterUpgradeInstalled();
        }

        public override void CancelSelection()
        {
            Selected.Value = false;
            // Lets the toggles be switched off again and returns each item to its normal,
            // unselected state.
            _toggleGroup.allowSwitchOff = true;

            foreach(var upgrade in Upgrades.Value)
            {
                upgrade.Enable(true);
                upgrade.CancelSelection();
            }

            SelectedUpgrade = null;

            ToggleKeyDisplay(false);
        }

        public void Next()
        {
            UIStateManager.ShowNext();
        }

        private void ToggleKeyDisplay(bool isConfirmMode)
        {
            // In confirm mode, select is hidden and cancel and confirm are shown; otherwise the
            // reverse.
            ScreenMappedActionsManager.ToggleCommand("select", !isConfirmMode);
            ScreenMappedActionsManager.ToggleCommand("cancel", isConfirmMode);
            ScreenMappedActionsManager.ToggleCommand("confirm", isConfirmMode);
        }

        private void SetFocusedPlayer()
        {
            List<PlayerGameplayData> playerData = null;
            if (StaticData.CurrentRaceData != null && StaticData.CurrentRaceData.PlayerData != null)
            {
                playerData = StaticData.CurrentRaceData.PlayerData;
            }

            if (playerData == null)
            {
                // Without race data, focus falls back to the input handler of the save-data user.
                InputHandler.Instance.SetFocusedPlayer(InputHandler.Instance.CurrentSaveDataUser.PlayerInputHandler);
                Name.Value = InputHandler.Instance.FocusedPlayer.User.Name;
                FocusedColor.Value = InputHandler.Instance.FocusedPlayer.User.Color;
            }
            else
            {
                // Focus goes to the best finisher: positions 0 or below are ignored and the lowest
                // remaining one wins, so positions 0, 3 and 1 pick the racer at 1. If no position
                // is positive, focus and labels stay unchanged.
                var p = playerData.Where(x => x.RacePosition > 0).OrderBy(x => x.RacePosition).FirstOrDefault();
                if (p != null)
                {
                    InputHandler.Instance.SetFocusedPlayer(p.PlayerId);
                    Name.Value = p.RacerName;
                    FocusedColor.Value = p.PlayerColor;
                }
            }
            
            // Runs on both paths, even when no racer was found.
            InputHandler.Instance.UpdateDevices();
        }
    }
}
