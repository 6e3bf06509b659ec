/*
 * On enable, sets the title to the localized name of the current season. If no season instance
 * exists, the title is left unchanged.
 */
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class LiveTrialTitleViewModel : Branevia.UI.MVVM.SingletonViewModel<LiveTrialTitleViewModel>
	{
		#region Bindings

		public Branevia.UI.MVVM.ViewModel.PropertyBinding<string> SeasonTitle;

		#endregion

		private void OnEnable()
		{
			if (Branevia.HorizonChase.LiveTrials.LiveTrialsSeason.Instance == null)
			{
				return;
			}

			SeasonTitle.Value = TextLocalization.Localize(Branevia.HorizonChase.LiveTrials.LiveTrialsSeason.Instance.SeasonNameKey);
		}
	}
}
