/*
 * Fills the podium subtitles after a multi-race event, based on the type of
 * StaticData.GameModeData. Endurance shows its difficulty and a disqualification line; Tournament
 * shows the cup and difficulty. Any other type leaves both bindings unchanged. ShowScoreboard
 * opens the results and swaps screen commands. BackToMainMenu leaves the podium by a route that
 * depends on the mode and the loaded scene.
 */
using System.Linq;
using com.branevia.retroracers.model.item.game.cup;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class MultiRacePodiumRacesViewModel : Branevia.UI.MVVM.SingletonViewModel<MultiRacePodiumRacesViewModel>
	{
		#region Bindings

		public Branevia.UI.MVVM.ViewModel.PropertyBinding<string> AmountRaces;
		public Branevia.UI.MVVM.ViewModel.PropertyBinding<string> DisqualifiedSubtitle;

		#endregion

		private void OnEnable()
		{
			if (Branevia.HorizonChase.Data.StaticData.GameModeData is Branevia.HorizonChase.Model.Game.EnduranceGameModeData)
			{
				Branevia.HorizonChase.Model.Game.EnduranceGameModeData gameModeData =
					(Branevia.HorizonChase.Model.Game.EnduranceGameModeData)Branevia.HorizonChase.Data.StaticData.GameModeData;
				AmountRaces.Value = LocalizationManager.GetEnduranceDifficultyName(gameModeData.Difficulty);
				// The minimum qualifying position from EnduranceConfigData is passed as the
				// ordinal to insert into the localized disqualified_endurance_subtitle text.
				DisqualifiedSubtitle.Value = LocalizationManager.InsertOrdinal("disqualified_endurance_subtitle", Branevia.HorizonChase.Model.Game.EnduranceConfigData.Instance.MinPositionToQualify);
			}
			else if (Branevia.HorizonChase.Data.StaticData.GameModeData is Branevia.HorizonChase.Model.Game.TournamentGameModeData)
			{
				// The cup is the one whose ItemId matches the selected race's CupId. If none
				// matches, FirstOrDefault returns null and that null is passed to
				// GetCupAndDifficulty as is.
				Cup cupItem = GameItemContainer.Instance.GetCupsList().FirstOrDefault(c =>
				{
					return c.ItemId == Branevia.HorizonChase.Data.StaticData.GameModeData.SelectedRace.CupId;
				});
				Branevia.HorizonChase.Model.Game.TournamentGameModeData tournament = (Branevia.HorizonChase.Model.Game.TournamentGameModeData)Branevia.HorizonChase.Data.StaticData.GameModeData;
				AmountRaces.Value = LocalizationManager.GetCupAndDifficulty(cupItem, tournament.Difficulty, true);
			}
		}

		public void ShowScoreboard()
		{
			UIStateManager.ShowResults();
			// While results are shown, the confirm command is hidden and the back command is
			// shown.
			Branevia.HorizonChase.NewUI.ScreenMappedActions.ScreenMappedActionsManager.ToggleCommand("confirm", false);
			Branevia.HorizonChase.NewUI.ScreenMappedActions.ScreenMappedActionsManager.ToggleCommand("back", true);
		}

		public void BackToMainMenu()
		{
            if (Branevia.HorizonChase.Data.StaticData.GameModeData is Branevia.HorizonChase.Model.Game.EnduranceGameModeData)
			{
				// Leaving endurance wipes its run progress and saves the profile before any screen
				// change; a disqualified run is kept, its lost race next (NextRaceIndex), to race again.
				if (!((Branevia.HorizonChase.Model.Game.EnduranceGameModeData)Branevia.HorizonChase.Data.StaticData.GameModeData).WasDisqualified)
				{
					UserProfilePersistence.Instance.ClearEnduranceProgress();
					UserProfilePersistence.Instance.CommitProfile();
				}

				// From the EndurancePodium scene it goes back to the menu. Otherwise it resets the
				// world animation's endurance value to 0, closes layer 1 and shows mode selection.
				if (LoadingManager.Instance.CurrentLoadedScene == Branevia.HorizonChase.Manager.HorizonScene.EndurancePodium)
				{
					UIStateManager.BackToMenu();
				}
				else
				{
					WorldAnimationViewModel.Instance.SetEnduranceInt(0);
					UIStateManager.DisableLayer(1);
					UIStateManager.ShowModeSelection();
				}
			}
			else
			{
				UIStateManager.BackToMenu();
			}
		}
	}
}
