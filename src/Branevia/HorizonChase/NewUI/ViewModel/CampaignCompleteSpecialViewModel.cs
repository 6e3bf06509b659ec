/*
 * Sets the bound Text to a localized ending message when the object is enabled, choosing the
 * message from the current campaign ending type, and BackToMenu hands control to UIStateManager.
 */
using UnityEngine;
using UnityEngine.UI;
using com.branevia.retroracers.model.item;
using Branevia.UI.MVVM;
using Branevia.HorizonChase.Manager;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class CampaignCompleteSpecialViewModel : Branevia.UI.MVVM.ViewModel
    {
        public PropertyBinding<string> Text;

        public CampaignCompleteSpecialViewModel()
        {
        }

        void OnEnable()
        {
            // Only Medium and Hard set a message; any other ending type leaves Text holding
            // whatever value it had before.
            switch(CampaignEndingManager.CurrentEndingType)
            {
                case Manager.CampaignEndingManager.EndingType.Medium:
                    {
                        Text.Value = TextLocalization.Localize("endgame_all_gold");
                        break;
                    }
                case Manager.CampaignEndingManager.EndingType.Hard:
                    {
                        Text.Value = TextLocalization.Localize("endgame_all_super");
                        break;
                    }
            }
        }

        public void BackToMenu()
        {
            UIStateManager.BackToMenu();
        }
    }
}
