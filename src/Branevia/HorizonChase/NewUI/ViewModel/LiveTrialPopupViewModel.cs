/*
 * Fills a popup for the current live trials season from LiveTrialsSeason.Instance on each enable.
 * It shows the localized title and description, and the banner when one exists; a null banner
 * leaves the previous texture in place. Confirm closes layer 1 and asks
 * LiveTrialMainTrackViewModel to refresh its ghost keys.
 */
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class LiveTrialPopupViewModel : Branevia.UI.MVVM.ViewModel
	{
		#region Bindings

		public Branevia.UI.MVVM.ViewModel.PropertyBinding<string> TitleText;

		public Branevia.UI.MVVM.ViewModel.PropertyBinding<string> DescriptionText;

		public Branevia.UI.MVVM.ViewModel.PropertyBinding<Texture2D> BannerImage;

		#endregion

		private void OnEnable()
		{
			TitleText.Value = TextLocalization.Localize(Branevia.HorizonChase.LiveTrials.LiveTrialsSeason.Instance.SeasonNameKey);
			DescriptionText.Value = TextLocalization.Localize(Branevia.HorizonChase.LiveTrials.LiveTrialsSeason.Instance.SeasonDescriptionKey);
			if (Branevia.HorizonChase.LiveTrials.LiveTrialsSeason.Instance.SeasonBanner != null)
			{
				BannerImage.Value = Branevia.HorizonChase.LiveTrials.LiveTrialsSeason.Instance.SeasonBanner;
			}
		}

		public void Confirm()
		{
			UIStateManager.DisableLayer(1);
			Branevia.UI.MVVM.SingletonViewModel<LiveTrialMainTrackViewModel>.Instance.RefreshGhostKeys();
		}
	}
}
