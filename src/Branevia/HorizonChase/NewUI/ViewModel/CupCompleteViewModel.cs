/*
 * On enable, fills the cup complete screen for the last selected cup in static data. It sets the
 * shared background, the localized cup name and completion percentage, and writes collected and
 * total counts into the CupTrophiesViewModel singleton. Next hands control to the campaign
 * progress controller.
 */
using Branevia.HorizonChase.NewUI.Component;
using Branevia.UI.MVVM;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class CupCompleteViewModel : Branevia.UI.MVVM.ViewModel
	{
		public PropertyBinding<string> CupName;
		public PropertyBinding<string> Percentage;

		private void OnEnable()
		{
			SingletonViewModel<CupCompleteBackgroundViewModel>.Instance.SetBackground(Data.StaticData.LastSelectedCup.ItemId);
			
			var lastCup = Data.StaticData.LastSelectedCup;
		
			CupName.Value = TextLocalization.Localize(lastCup.ItemName);
		
			var percentage = GameCompletionUtils.GetCupRoundedCompletionPercentage(Data.StaticData.LastSelectedCup);
			var localized = TextLocalization.Localize("cup_completion_percentage");
			// The localized text is a format pattern whose {0} receives the rounded percentage, so
			// a pattern "{0}%" with 75 shows "75%".
			Percentage.Value = string.Format(localized, percentage);
			
			SingletonViewModel<CupTrophiesViewModel>.Instance.GoldCollected.Value = (GameCompletionUtils.GetNumberOfGoldTrophiesInCup(lastCup)).ToString();
			// Totals are prefixed with "/" so they read after the collected count, e.g. "3" and
			// "/5" show as 3/5.
			SingletonViewModel<CupTrophiesViewModel>.Instance.GoldTotal.Value = "/" + GameCompletionUtils.GetAllPossibleGoldsInCup(lastCup);
			
            SingletonViewModel<CupTrophiesViewModel>.Instance.ProCollected.Value = (GameCompletionUtils.GetNumberOfProTrophiesInCup(lastCup)).ToString();
            SingletonViewModel<CupTrophiesViewModel>.Instance.ProTotal.Value = "/" + GameCompletionUtils.GetAllPossibleProScoresInCup(lastCup);

            SingletonViewModel<CupTrophiesViewModel>.Instance.CarsCollected.Value = (GameCompletionUtils.GetNumberOfUnlockedCarsInCup(lastCup)).ToString();
            SingletonViewModel<CupTrophiesViewModel>.Instance.CarsTotal.Value = "/" + GameCompletionUtils.GetAllCarsAvailableInCup(lastCup);
			
            SingletonViewModel<CupTrophiesViewModel>.Instance.UpgradeCollected.Value = (GameCompletionUtils.GetNumberOfUnlockedUpgradesInCup(lastCup)).ToString();
            // The upgrade total is always shown as "/1".
            SingletonViewModel<CupTrophiesViewModel>.Instance.UpgradeTotal.Value = "/" + 1;
		}

		public void Next()
		{
			BaseProgressController<CampaignProgressController>.Instance.FinishCupComplete();
		}
	}
}
