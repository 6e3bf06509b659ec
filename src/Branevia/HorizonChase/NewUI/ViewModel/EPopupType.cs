/*
 * Lists popup kinds numbered implicitly from None at 0, so each value depends on its position.
 * Inserting a member shifts every later number and changes any integer already stored or compared.
 * New kinds therefore go at the end.
 */
namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public enum EPopupType
    {   
        None = 0,
        Resolution,
        RetryGame,
        QuitGame,
        DeleteUser,
        ControllerDisconnected,
        UserLogout,
        QuitTournament,
        QuitEndurance,
        ResetInputBinding,
        SaveCorruptedButRestored,
        SaveCorruptedRestoreFailed,
        /// <summary>
        /// The controller-disconnected popups are split by context: endurance in a race, other
        /// players in the endurance menu, tournament, and menu.
        /// </summary>
        ControllerDisconnectedEnduranceInRace,
        ControllerDisconnectedOtherPlayersEnduranceInsideMenu,
        EndurancePlayersNotInSave,
        ControllerDisconnectedTournament,
        ControllerDisconnectedMenu,
        EventUnlockCup,
        EventUnlockBonus,
        WelcomeToEndurance,
        NetworkError,
        EnduranceUnlocked,
        TournamentUnlocked,
        TournamentCupUnlocked,
        EnduranceMultiplayerEnter,
        EnduranceMultiplayerExit,
        UnlockExtras,
        EndurancePlayersTurnedToAI,
        FinalCityUnlocked,
        TrackNotAvailable,
        StartGameWithPlayers,
        ExitGame,
        ReconfigurePlayers,
        ReconfigurePlayersChanged,
        ReconfigurePlayersChangedCampaign,
        PlayerCountChanged,
        PlayerCountChangedCampaign,
        NoNintendoAccount,
        LiveTrialsUnlocked,
        /// <summary>
        /// This is a separate network error popup for live trials, apart from the general
        /// NetworkError.
        /// </summary>
        NetworkErrorLiveTrials,
        Ps4Buy,
        CheatEnabled,
        OfflineUserPs4TryToBuy
    }
}
