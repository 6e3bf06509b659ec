/*
 * Shows the time left in the live trials season, but only when the current game mode data is
 * LiveTrialsGameModeData. For any other mode the binding keeps its last value.
 */
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class LiveTrialTimeViewModel : Branevia.UI.MVVM.ViewModel
	{
		#region Bindings

		public Branevia.UI.MVVM.ViewModel.PropertyBinding<string> Time;

		#endregion

		private void OnEnable()
		{
			SetTime();
		}

		private void SetTime()
		{
			LiveTrialsGameModeData gameModeData = Branevia.HorizonChase.Data.StaticData.GameModeData as LiveTrialsGameModeData;
			if (gameModeData == null)
			{
				return;
			}

			System.TimeSpan timeToCheck = Branevia.HorizonChase.LiveTrials.LiveTrialsSeason.Instance.EndDateTimeUtc.Value - System.DateTime.UtcNow;
			// A negative span, meaning the season is over, gives 0 days and 0 hours. Example: 2
			// days, 5 hours and 40 minutes left gives (2, 5); minutes are dropped.
			int days = Mathf.Clamp(timeToCheck.Days, 0, int.MaxValue);
			int hours = Mathf.Clamp(timeToCheck.Hours, 0, 23);
			Time.Value = LocalizationManager.LocalizeSeasonTime(days, hours);
		}
	}
}
