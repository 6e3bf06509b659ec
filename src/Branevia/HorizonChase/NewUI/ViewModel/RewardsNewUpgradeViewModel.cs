/*
 * Advances the UI after the new-upgrade screen: during an unlock event it continues the top-layer
 * state flow, otherwise it shows the next state.
 */
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.UI.MVVM;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class RewardsNewUpgradeViewModel : Branevia.UI.MVVM.ViewModel
	{
		public void Next()
		{
			if (CampaignProgressController.IsPlayingUnlockEvent)
			{
				UIStateManager.ContinueNewUpgradeNextStateTopLayer();
			}
			else
			{
				UIStateManager.ShowNext();
			}
		}
	}
}
