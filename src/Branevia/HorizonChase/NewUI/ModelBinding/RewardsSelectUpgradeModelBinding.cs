/*
 * Binds one upgrade choice on the rewards screen: its localized name, an icon loaded over several
 * frames, up to two benefit lines and toggle state. Presses and focus changes go to the owning
 * RewardsSelectUpgradeBaseViewModel, whose current selection decides whether a press picks or
 * confirms an upgrade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.UI.MVVM.Attributes;
using Branevia.Util;
using com.branevia.retroracers.model.item.game.upgrade;
using com.branevia.retroracers.model.item.player.race;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ModelBinding
{
    [BindingModel]
    [Serializable]
    public class RewardsSelectUpgradeModelBinding : Branevia.UI.MVVM.BaseModelBinding
    {
        public string Name;
        public Texture2D Icon;
        public string Info1;
        public string Info2;

        public bool ToggleInteractable;
        public bool ToggleSelected;
        public bool FocusBinding;

        [ExcludeFromBinding] public Upgrade Upgrade;

        private readonly RewardsSelectUpgradeBaseViewModel _viewModel;

        public RewardsSelectUpgradeModelBinding(Upgrade upgrade, RewardsSelectUpgradeBaseViewModel viewModel)
        {
            _viewModel = viewModel;
            SetData(upgrade);
        }

        public void SetData(Upgrade upgrade)
        {
            Upgrade = upgrade;
            Name = LocalizationManager.GetUpgradeName(Upgrade);
            // The icon name is the item name after its first underscore, so "upgrade_turbo"
            // becomes "Upgrades/turbo". With no underscore, IndexOf gives -1 and the whole name is
            // used.
            var index = upgrade.ItemName.IndexOf('_');
            var spritesheetName = upgrade.ItemName.Substring(index + 1);
            var image = "Upgrades/" + spritesheetName;
            // The load runs as a coroutine, so Icon is still unset when SetData returns, until
            // loading finishes.
            EventProxy.StartCoroutine(LoadImageRoutine(image));
            SetInfo();
        }

        IEnumerator LoadImageRoutine(string imageName)
        {
            ImageLoader.ImageLoadData imageData = ImageLoader.LoadImage(imageName, ImageLoader.ELoadingMode.Resources);
            WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
            // Polls at each frame end until the loader reports done, then notifies so the view
            // shows the texture.
            while (!imageData.IsLoaded)
            {
                yield return endOfFrame;
            }
            Icon = imageData.Texture;
            NotifyChanges();
        }

        public void SelectThis()
        {
            ToggleSelected = true;
            // A press while the view model already holds a selection confirms it. Otherwise this
            // upgrade is offered as the choice and the toggle change is pushed to the view.
            if (_viewModel.SelectedUpgrade != null)
            {
                _viewModel.ConfirmSelection();
            }
            else
            {
                _viewModel.UpgradeChosen(this);
                NotifyChanges();
            }
        }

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
            ToggleInteractable = enable;
            NotifyChanges();
        }

        void SetInfo()
        {
            // Collects distinct localization keys in UpgradeNumbers order. Several nitro types
            // share one key, so NitroDuration plus NitroUses yield a single line.
            List<string> types = new List<string>();
            for (var i = 0; i < Upgrade.UpgradeNumbers.Count; i++)
            {
                var upgradeType = GetUpgradeLocalization(Upgrade.UpgradeNumbers[i].Type);
                if (!types.Contains(upgradeType))
                {
                    types.Add(upgradeType);
                }
            }

            // Only the first two keys are shown, each localized text used as a format string with
            // "+" for {0}; a missing second key leaves Info2 as it was.
            if (types.Count > 0)
            {
                Info1 = string.Format(TextLocalization.Localize(types[0]), "+");
            }

            if (types.Count > 1)
            {
                Info2 = string.Format(TextLocalization.Localize(types[1]), "+");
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
                case UpgradeType.NitroMaxSpeed:
                case UpgradeType.MaxSpeedWithNitro:
                case UpgradeType.NitroAcceleration:
                case UpgradeType.NitroDuration:
                case UpgradeType.NitroUses:
                    return "plus_nitro";
                case UpgradeType.MaxFuel:
                    return "plus_fuel";
                default:
                    // Any type not listed throws, which makes SetData, and so the constructor,
                    // fail for that upgrade.
                    throw new ArgumentOutOfRangeException(string.Format("There's no Upgrade Localization for UpgradeType:{0}", type.ToString()));
            }

        }
    }
}
