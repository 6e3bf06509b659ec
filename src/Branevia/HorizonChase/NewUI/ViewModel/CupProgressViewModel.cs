/*
 * Shows cup progress for the last selected cup, filling the same fields as the cup complete screen
 * but closing through the campaign controller's CloseCupProgressViewModel. Each enable starts a
 * coroutine that sets the background first, waits 0.1 seconds, then sets the name, percentage and
 * trophy, car and upgrade counts.
 */
using System.Collections;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.UI.MVVM;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class CupProgressViewModel : Branevia.UI.MVVM.ViewModel
	{
		public PropertyBinding<string> CupName;
		public PropertyBinding<string> Percentage;
		public PropertyBinding<string> GoldTrophies;
		public PropertyBinding<string> ProTrophies;
		public PropertyBinding<string> CarsUnlocked;
		public PropertyBinding<string> UpgradesUnlocked;

		private void OnEnable()
		{
			StartCoroutine(ShowProgress());
		}

		private IEnumerator ShowProgress()
		{
			var lastCup = Data.StaticData.LastSelectedCup;
			SingletonViewModel<CupCompleteBackgroundViewModel>.Instance.SetBackground(Data.StaticData.LastSelectedCup.ItemId);
			// WaitForSecondsRealtime is not scaled by Time.timeScale, so the wait also ends when
			// time is paused; if the object is disabled before it ends, the coroutine stops and
			// the text fields are not filled.
			yield return new WaitForSecondsRealtime(0.1f);
			
			CupName.Value = TextLocalization.Localize(lastCup.ItemName);
			
			var percentage = GameCompletionUtils.GetCupRoundedCompletionPercentage(Data.StaticData.LastSelectedCup);
			var localized = TextLocalization.Localize("cup_completion_percentage");
			// The {0} in the localized pattern receives the rounded percentage.
			Percentage.Value = string.Format(localized, percentage);
			
			SingletonViewModel<CupTrophiesViewModel>.Instance.GoldCollected.Value = (GameCompletionUtils.GetNumberOfGoldTrophiesInCup(lastCup)).ToString();
			// Counts go into the shared CupTrophiesViewModel, with totals prefixed by "/" to read
			// as collected/total.
			SingletonViewModel<CupTrophiesViewModel>.Instance.GoldTotal.Value = "/" + GameCompletionUtils.GetAllPossibleGoldsInCup(lastCup);
			
			SingletonViewModel<CupTrophiesViewModel>.Instance.ProCollected.Value = (GameCompletionUtils.GetNumberOfProTrophiesInCup(lastCup)).ToString();
			SingletonViewModel<CupTrophiesViewModel>.Instance.ProTotal.Value = "/" + GameCompletionUtils.GetAllPossibleProScoresInCup(lastCup);

			SingletonViewModel<CupTrophiesViewModel>.Instance.CarsCollected.Value = (GameCompletionUtils.GetNumberOfUnlockedCarsInCup(lastCup)).ToString();
			SingletonViewModel<CupTrophiesViewModel>.Instance.CarsTotal.Value = "/" + GameCompletionUtils.GetAllCarsAvailableInCup(lastCup);
			
			SingletonViewModel<CupTrophiesViewModel>.Instance.UpgradeCollected.Value = (GameCompletionUtils.GetNumberOfUnlockedUpgradesInCup(lastCup)).ToString();
			// The upgrade total is fixed at "/1".
			SingletonViewModel<CupTrophiesViewModel>.Instance.UpgradeTotal.Value = "/" + 1;
		}

		public void Next()
		{
			BaseProgressController<CampaignProgressController>.Instance.CloseCupProgressViewModel();
		}

	}
}
