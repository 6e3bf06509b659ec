/*
 * Base singleton view model for picking an upgrade on the rewards screen: it holds the selected
 * upgrade and installed/confirmed callbacks, and declares virtual selection methods whose bodies
 * here are empty, so only overriding view models give them effect.
 */
using System;

using com.branevia.retroracers.model.item.game.upgrade;

using Branevia.UI.MVVM;

using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.Model;

using DG.Tweening;

using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel {
    public class RewardsSelectUpgradeBaseViewModel : SingletonViewModel<RewardsSelectUpgradeBaseViewModel>  {
        public Upgrade SelectedUpgrade { get; set; }
        public Action OnInstalledUpgrade;
        public Action OnConfirmedUpgrade;

        public virtual void ConfirmSelection() { }
        public virtual void UpgradeChosen(RewardsSelectUpgradeModelBinding model) { }
        public virtual void UpgradeChosen(RewardsSelectUpgradeEnduranceModelBinding model) { }
        public virtual void SetSelectedUpgrade(Upgrade upgrade) { }
        public virtual void CancelSelection() { }
    }
}
