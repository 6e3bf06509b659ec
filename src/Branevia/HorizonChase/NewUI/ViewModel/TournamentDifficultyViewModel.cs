/*
 * Lets the player pick a tournament difficulty from three buttons, stores the choice in the shared
 * TournamentGameModeData, and then moves to the next UI state. OnEnable reads each difficulty's
 * unlock state into the *Locked bindings and highlights Easy as the default. Shortly afterwards it
 * moves the highlight to the difficulty already stored in the game mode data. The public
 * Select*Difficulty actions check those Locked bindings, store the difficulty through
 * SelectDifficulty and advance. TournamentSelectorViewModel then lists only the cups of that
 * difficulty.
 */
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.UI.MVVM;
using Branevia.Util;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.race;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class TournamentDifficultyViewModel : Branevia.UI.MVVM.ViewModel
    {
        #region Bindings

        public PropertyBinding<bool> EasyLocked;
        public PropertyBinding<bool> MediumLocked;
        public PropertyBinding<bool> HardLocked;

        public PropertyBinding<bool> SelectEasy;
        public PropertyBinding<bool> SelectMedium;
        public PropertyBinding<bool> SelectHard;

        #endregion

        #region Unity Callbacks

        private void OnEnable ()
        {
            // Each Locked value is the negation of the profile's unlock check, so a true value
            // makes the matching Select*Difficulty action do nothing.
            EasyLocked.Value = !UserProfilePersistence.Instance.IsTournamentUnlocked(UserProfile.ETournamentMode.Easy);
            MediumLocked.Value = !UserProfilePersistence.Instance.IsTournamentUnlocked(UserProfile.ETournamentMode.Medium);
            HardLocked.Value = !UserProfilePersistence.Instance.IsTournamentUnlocked(UserProfile.ETournamentMode.Hard);

            // Easy is highlighted at once so that one button shows as selected during the delay
            // before the stored difficulty is applied.
            SelectEasy.Value = true;
            SelectMedium.Value = false;
            SelectHard.Value = false;
            // After 0.05 seconds the highlight moves to the difficulty stored in the game mode
            // data. If the previous UI state was MODE_SELECTION or PLAYERCOUNT_SELECTION, the Easy
            // default above is kept instead.
            EventProxy.InvokeLater(.05f, () =>
                                         {
                                             if (UIStateManager.LastState == "MODE_SELECTION" || UIStateManager.LastState == "PLAYERCOUNT_SELECTION")
                                             {
                                                 return;
                                             }

                                             TournamentGameModeData gameModeData = StaticData.GameModeData as TournamentGameModeData;

                                             // With a non-tournament game mode the as-cast yields
                                             // null, and the default highlight stays.
                                             if (gameModeData == null)
                                             {
                                                 return;
                                             }

                                             SelectButton (gameModeData);
                                         });

        }

        /// <summary>
        /// All three flags are cleared first so that exactly one is true afterwards. None maps to
        /// Easy, so a tournament with no stored difficulty highlights Easy. For example, Difficulty
        /// Medium leaves only SelectMedium true, and any value outside the four cases throws.
        /// </summary>
        private void SelectButton (TournamentGameModeData gameModeData)
        {
            if (gameModeData == null)
            {
                return;
            }

            SelectEasy.Value = false;
            SelectMedium.Value = false;
            SelectHard.Value = false;

            switch (gameModeData.Difficulty)
            {
                case UserProfile.ETournamentMode.None:
                {
                    SelectEasy.Value = true;
                    break;
                }
                case UserProfile.ETournamentMode.Easy:
                {
                    SelectEasy.Value = true;
                    break;
                }
                case UserProfile.ETournamentMode.Medium:
                {
                    SelectMedium.Value = true;
                    break;
                }
                case UserProfile.ETournamentMode.Hard:
                {
                    SelectHard.Value = true;
                    break;
                }
                default:
                    {
                        throw new System.ArgumentOutOfRangeException ();
                    }
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// The chosen mode is stored on the shared tournament data before ShowNext, because the cup
        /// selector filters its cups by that Difficulty. If the current game mode is not a
        /// tournament, it returns without advancing.
        /// </summary>
        private void SelectDifficulty (UserProfile.ETournamentMode tournamentMode)
        {
            TournamentGameModeData gameModeData = StaticData.GameModeData as TournamentGameModeData;

            if (gameModeData == null)
            {
                return;
            }

            gameModeData.Difficulty = tournamentMode;

            StartTournament ();
        }

        public void SelectEasyDifficulty ()
        {
            // A locked button does nothing. The flag comes from the unlock check made in OnEnable,
            // so it reflects the profile as it was when the screen was enabled.
            if (EasyLocked.Value)
            {
                return;
            }

            SelectDifficulty (UserProfile.ETournamentMode.Easy);
        }

        public void SelectMediumDifficulty ()
        {
            if (MediumLocked.Value)
            {
                return;
            }

            SelectDifficulty (UserProfile.ETournamentMode.Medium);
        }

        public void SelectHardDifficulty ()
        {
            if (HardLocked.Value)
            {
                return;
            }

            SelectDifficulty (UserProfile.ETournamentMode.Hard);
        }

        /// <summary>
        /// Advances without touching the stored difficulty, so whatever Difficulty the game mode
        /// data already holds is used.
        /// </summary>
        public void StartTournament ()
        {
            UIStateManager.ShowNext ();
        }

        #endregion
    }
}
