/*
 * Backs one upgrade choice on the endurance rewards screen. SetData fills the shown name and up to
 * two bonus lines from the upgrade, and starts loading the icon in the background. The Signal
 * fields drive the button's visual states. Presses go to the owning view model, which decides
 * between choosing, confirming and cancelling. The binding keeps only its own toggle flag and
 * notifies the view after each change.
 */
using Branevia.HorizonChase.NewUI.ViewModel;
using com.branevia.retroracers.model.item.game.upgrade;
using Branevia.Messaging;
using Branevia.UI.MVVM.Attributes;
using System;
using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.Input;
using Branevia.Util;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ModelBinding
{
    [Serializable, BindingModel]
    public class RewardsSelectUpgradeEnduranceModelBinding : UI.MVVM.BaseModelBinding
    {
        /// <summary>
        /// Source of the shown data; it is kept out of binding so only the fields below reach the
        /// view, and it is handed back to the view model on focus.
        /// </summary>
        [ExcludeFromBinding]
        public Upgrade Upgrade;

        public string Name;
        public Texture2D Icon;
        public string Info1;
        public string Info2;
        public bool ToggleInteractable;
        public bool ToggleSelected;

        /// <summary>
        /// Each Signal is a trigger for the view's visual state; Enable always fires ResetTriggers
        /// before Normal or Disabled.
        /// </summary>
        public Signal Normal = new Signal();
        public Signal Highlighted = new Signal();
        public Signal Pressed = new Signal();
        public Signal Disabled = new Signal();
        public Signal ResetTriggers = new Signal();

        readonly RewardsSelectUpgradeBaseViewModel _viewModel;

        public RewardsSelectUpgradeEnduranceModelBinding(Upgrade upgrade, RewardsSelectUpgradeBaseViewModel viewModel)
        {
            _viewModel = viewModel;

            SetData(upgrade);
        }

        public void SetData(Upgrade upgrade)
        {
            Upgrade = upgrade;
			Name = LocalizationManager.GetUpgradeName(Upgrade);
			// The icon file name is the item name after its first underscore: "ab_cd" gives index
			// 2 and path "Upgrades/cd". With no underscore, IndexOf returns -1 and Substring(0)
			// keeps the whole name.
			int index = upgrade.ItemName.IndexOf('_');
			string filename = upgrade.ItemName.Substring(index + 1);
			string path = "Upgrades/" + filename;
			// The icon loads in a coroutine, so Icon is still unset when SetData returns, and the
			// bonus lines below are filled first.
			EventProxy.StartCoroutine(LoadImageRoutine(path));

            SetInfo();
        }

        private IEnumerator LoadImageRoutine(string imageName)
        {
            var imageData = ImageLoader.LoadImage(imageName, ImageLoader.ELoadingMode.Resources);

            var endOfFrame = new WaitForEndOfFrame();

            // Polls once at each frame end until the loader reports done, then publishes the
            // texture with NotifyChanges.
            while (!imageData.IsLoaded)
            {
                yield return endOfFrame;
            }

            Icon = imageData.Texture;

            NotifyChanges();
        }

        /// <summary>
        /// On the first press this marks the toggle and asks the view model to make this the chosen
        /// upgrade. If the view model already holds a selection, the press confirms it instead and
        /// returns before NotifyChanges.
        /// </summary>
        public void SelectThis()
        {
            ToggleSelected = true;
            
            if (_viewModel.SelectedUpgrade != null)
            {
                _viewModel.ConfirmSelection();
                return;
            }

            _viewModel.UpgradeChosen(this);

            NotifyChanges();
        }

        /// <summary>
        /// Called when the button gains focus; it passes the upgrade so the view model can show its
        /// description, without choosing it.
        /// </summary>
        public void OnButtonSelected()
        {
            _viewModel.SetSelectedUpgrade(Upgrade);
        }

        public void CancelSelection()
        {
            ToggleSelected = false;
            NotifyChanges();
        }

        public void Enable(bool enable)
        {
            ResetAllTriggers();

            if (enable)
            {
                SetNormal();
            }
            else
            {
                SetDisabled();
            }

            NotifyChanges();
        }

        private void SetInfo()
        {
            // Collects distinct localization keys in the order the upgrade numbers list them; the
            // five nitro types share one key, so duplicates are skipped. Example: MaxSpeed,
            // NitroUses and NitroDuration give plus_speed and plus_nitro, so Info1 shows speed and
            // Info2 shows nitro.
            List<string> testList = new List<string>();

            for(int i = 0; i < Upgrade.UpgradeNumbers.Count; ++i)
            {
                string key = GetUpgradeLocalization(Upgrade.UpgradeNumbers[i].Type);
                if (!testList.Contains(key))
                {
                    testList.Add(key);
                }
            }

            // Only the first two keys are shown; with fewer keys, the unfilled Info fields keep
            // their previous values.
            if (testList.Count > 0)
            {
                // We always add a '+' so we don't set the same formatting in the loc files for every language
                Info1 = string.Format(TextLocalization.Localize(testList[0]), "+");
            }

            if (testList.Count > 1)
            {
                // We always add a '+' so we don't set the same formatting in the loc files for every language
                Info2 = string.Format(TextLocalization.Localize(testList[1]), "+");
            }
        }

        private string GetUpgradeLocalization(UpgradeType type)
        {
            switch (type)
            {
                case UpgradeType.MaxSpeed:
                    return "plus_speed";
                case UpgradeType.CarAcceleration:
                    return "plus_acceleration";
                case UpgradeType.Steering:
                    return "plus_steering";
                case UpgradeType.MaxSpeedWithNitro:
                case UpgradeType.NitroMaxSpeed:
                case UpgradeType.NitroAcceleration:
                case UpgradeType.NitroDuration:
                case UpgradeType.NitroUses:
                    return "plus_nitro";
                case UpgradeType.MaxFuel:
                    return "plus_fuel";
                default:
                    // Any upgrade type not listed here makes SetInfo throw, and so SetData and the
                    // constructor throw too.
                    throw new ArgumentOutOfRangeException(string.Format("There's no Upgrade Localization for UpgradeType:{0}", type.ToString()));
            }
        }

        /// <summary>
        /// Lets the view hand a cancel to the view model, which re-enables and untoggles every
        /// upgrade.
        /// </summary>
        public void ForwardCancelation()
        {
            _viewModel.CancelSelection();
        }
		
		public void ResetAllTriggers()
        {
            ResetTriggers.Dispatch();
        }

        public void SetNormal()
        {
            Normal.Dispatch();
        }

        public void SetHighLighted()
        {
            Highlighted.Dispatch();
        }

        public void SetPressed()
        {
            Pressed.Dispatch();
        }

        public void SetDisabled()
        {
            Disabled.Dispatch();
        }

        public void SetIsOn(bool isOn)
        {
        }
    }
}
