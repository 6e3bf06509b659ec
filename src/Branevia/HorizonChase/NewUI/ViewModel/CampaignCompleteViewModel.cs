/*
 * Sets the bound Text to the localized world tour ending message each time the object is enabled,
 * and BackToMenu hands control to UIStateManager.
 */
using UnityEngine;
using UnityEngine.UI;
using com.branevia.retroracers.model.item;
using Branevia.UI.MVVM;
using Branevia.HorizonChase.Manager;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class CampaignCompleteViewModel : Branevia.UI.MVVM.ViewModel
    {
        public PropertyBinding<string> Text;

		public CampaignCompleteViewModel()
		{
		}

        void OnEnable()
        {
            Text.Value = TextLocalization.Localize("endgame_world_tour");
        }

        public void BackToMenu()
        {
            UIStateManager.BackToMenu();
        }
    }
}
