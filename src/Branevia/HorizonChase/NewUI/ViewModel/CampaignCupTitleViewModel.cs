/*
 * On enable, shows the last selected cup's localized name and its completion percentage, which
 * GameCompletionUtils rounds first and LocalizationManager then formats for display.
 */
using UnityEngine;
using UnityEngine.UI;
using com.branevia.retroracers.model.item;
using Branevia.UI.MVVM;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Manager;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class CampaignCupTitleViewModel : Branevia.UI.MVVM.ViewModel
	{
		public PropertyBinding<string> CampaignCupTitleBinding;
		public PropertyBinding<string> CampaignCupPercentage;

		public CampaignCupTitleViewModel()
		{

		}

		void OnEnable()
		{
			// StaticData.LastSelectedCup must be set before enabling, since both bindings read
			// from it.
			CampaignCupTitleBinding.Value = TextLocalization.Localize(StaticData.LastSelectedCup.ItemName);
			int roundedPercentage = GameCompletionUtils.GetCupRoundedCompletionPercentage(StaticData.LastSelectedCup);
			CampaignCupPercentage.Value = LocalizationManager.GetCompletionPercentage(roundedPercentage);
		}
	}
}
