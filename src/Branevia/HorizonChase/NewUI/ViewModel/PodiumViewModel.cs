/*
 * Fills the three podium slots when the podium is enabled in a multi-race mode. The racers come
 * from the list the results board showed last, in that order. If that list is missing or empty,
 * the three racers with the highest `TieBreakerScore` are used instead. Each racer becomes a
 * `PlayerDisplayBinding` whose name depends on the game mode and on whether the racer is or was a
 * player. `GoBackToMainMenu` runs the tournament callback before returning to the menu.
 */
using System;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.UI.MVVM;

using System.Collections.Generic;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class PodiumViewModel : SingletonViewModel<PodiumViewModel>
    {
        public PodiumPlayerViewModel PodiumFirstPlayer;
        public PodiumPlayerViewModel PodiumSecondPlayer;
        public PodiumPlayerViewModel PodiumThirdPlayer;

        public Action OnTournamentBackToMenu;

        private void OnEnable()
        {
            MultiRaceGameModeData gameModeData = StaticData.GameModeData as MultiRaceGameModeData;
            // In any other game mode nothing is assigned, and the slots keep whatever data they
            // were given before.
            if (gameModeData != null)
            {
                // get the first three positions
                IEnumerable<GameModeRacerData> podiumList =
                    GetResultsList() ?? gameModeData.RacerData.OrderByDescending(t => t.TieBreakerScore).Take(3);

                int count = 0;
                // Only entries 0 to 2 reach a slot; any later entries are counted but ignored.
                // With fewer than three racers, the remaining slots keep their previous data.
                foreach (var item in podiumList)
                {
                    PlayerDisplayBinding binding = new PlayerDisplayBinding();
                    // Non-player racers get a null user, which `PodiumPlayerViewModel` turns into
                    // `IsPlayer` being false.
                    binding.User = item.IsPlayer ? item.PlayerUser : null;
                    binding.isConnected = true;
                    binding.isHidden = false;
                    binding.isDisconnected = false;
                    binding.isNext = false;
                    binding.Name = GetRacerName(item);
                    switch (count)
                    {
                        case 0:
                            PodiumFirstPlayer.SetData(binding);
                            break;
                        case 1:
                            PodiumSecondPlayer.SetData(binding);
                            break;
                        case 2:
                            PodiumThirdPlayer.SetData(binding);
                            break;
                    }
                    count++;
                }
            }
        }

        /// <summary>
        /// Returns the racers in the order the results board last showed them. This list is not cut
        /// to three entries. A null or empty board list gives null, which tells the caller to fall
        /// back to the score order.
        /// </summary>
        public IEnumerable<GameModeRacerData> GetResultsList()
        {
            if (ResultsBoardViewModel.LastListShown == null)
            {
                return null;
            }
            if (ResultsBoardViewModel.LastListShown.Count <= 0)
            {
                return null;
            }
            List<GameModeRacerData> resultsList = ResultsBoardViewModel.LastListShown.Select(x => x.RacerData).ToList();
            if (resultsList.Count > 0)
            {
                return resultsList;
            }

            return null;
        }

        public void GoBackToMainMenu()
        {
            // The callback runs before the state change, so it still sees the podium state.
            OnTournamentBackToMenu.SafeCall();
            UIStateManager.BackToMenu();
        }

        /// <summary>
        /// In campaign mode a non-player racer always shows its car name. In other modes, a racer
        /// marked `IsFormerPlayer` shows `EnemyRacerName` instead. For example, a non-player former
        /// player shows the car name in campaign but `EnemyRacerName` in other modes.
        /// </summary>
        private string GetRacerName(GameModeRacerData racerData)
        {
            if (StaticData.SelectedGameMode == EGameMode.Campaign)
            {
                return racerData.IsPlayer ? racerData.PlayerUser.Name : LocalizationManager.GetCarName(racerData.CarId);
            }
            if (racerData.IsPlayer)
            {
                return racerData.PlayerUser.Name;
            }
            return racerData.IsFormerPlayer ? racerData.EnemyRacerName : LocalizationManager.GetCarName(racerData.CarId);
        }
    }
}
