/*
 * Keeps the GameModeSubtitle binding in step with the selected game mode. It refreshes on enable
 * and again after every UI view state change while enabled. Campaign shows a completion percentage
 * and Tournament a difficulty name. Endurance shows either a selection label or race progress,
 * depending on which UI state is active.
 */
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.UI.Base;
using Branevia.UI.MVVM;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class GameModeTitleViewModel : global::Branevia.UI.MVVM.ViewModel 
	{
		public PropertyBinding<string> GameModeSubtitle;

		/// <summary>
		/// One-based endurance race number. A value of -1 means not yet captured. It is reset on
		/// each enable and then held, so later refreshes keep showing it even if NextRaceIndex
		/// advances.
		/// </summary>
		private int _nextRaceNumber;

		void OnEnable()
		{
			_nextRaceNumber = -1;
			Refresh();

			UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
		}

		void OnDisable()
		{
			UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
		}

		private void OnAfterViewStateChange(string s, string s1, int arg3, object arg4)
		{
			Refresh();
		}

		private void Refresh()
		{
			var gameMode = StaticData.SelectedGameMode;

			// When there is no mode or no mode data, nothing is written and the subtitle keeps its
			// previous text.
			if(gameMode == EGameMode.None)
			{
				return;
			}

			if(StaticData.GameModeData == null)
			{
				return;
			}

			switch (gameMode)
			{
				case EGameMode.Campaign:
					var completionPercentage = StaticData.GameModeData.CompletionPercentage;
					GameModeSubtitle.Value = LocalizationManager.GetCompletionPercentage(completionPercentage);
					break;
				case EGameMode.Tournament:
					var tournamentData = (TournamentGameModeData)StaticData.GameModeData;
					if(tournamentData != null)
					{
						GameModeSubtitle.Value = LocalizationManager.GetDifficultyName(tournamentData.Difficulty);
					}
					break;
				case EGameMode.Endurance:
					if (UIStateManager.IsStateActive("ENDURANCE_SELECTION"))
					{
						GameModeSubtitle.Value = TextLocalization.Localize("endurance_selection");
					}
					else if (UIStateManager.IsStateActive("ENDURANCE"))
					{
						var enduranceData = StaticData.GameModeData as EnduranceGameModeData;

						if (enduranceData != null)
						{
							if (_nextRaceNumber < 0)
							{
								// For example, a NextRaceIndex of 2 shows race 3 out of
								// Races.Count.
								_nextRaceNumber = 1 + enduranceData.NextRaceIndex;
							}

							var total = enduranceData.Races.Count;
							GameModeSubtitle.Value = LocalizationManager.GetCompletion(_nextRaceNumber, total);
						}
					}
					break;
			}
			
		}
	}
}
