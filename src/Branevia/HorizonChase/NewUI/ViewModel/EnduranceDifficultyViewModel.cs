using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.UI.MVVM;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    /// <summary>
    /// Difficulty buttons for endurance mode. Each one maps to a race-count mode on the current
    /// EnduranceGameModeData.
    /// </summary>
    public class EnduranceDifficultyViewModel : Branevia.UI.MVVM.ViewModel
    {
        #region actions

        private void SelectDifficulty(UserProfile.EEnduranceMode enduranceMode)
        {
            var enduranceData = StaticData.GameModeData as EnduranceGameModeData;
            // Does nothing if the active mode data is not for endurance.
            if (enduranceData == null)
            {
                return;
            }

            enduranceData.Difficulty = enduranceMode;
        }

        public void SelectEasyDifficulty()
        {
            SelectDifficulty(UserProfile.EEnduranceMode.Races12);
        }

        public void SelectMediumDifficulty()
        {
            SelectDifficulty(UserProfile.EEnduranceMode.Races36);
        }

        public void SelectHardDifficulty()
        {
            SelectDifficulty(UserProfile.EEnduranceMode.RacesAll);
        }

        /// <summary>
        /// Moves to the next UI state. The difficulty last selected stays on the mode data.
        /// </summary>
        public void StartEndurance()
        {
            UIStateManager.ShowNext();
        }

        #endregion
    }
}
