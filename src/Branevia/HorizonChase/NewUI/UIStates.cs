/*
 * String constants for UI state names, plus an array of the states listed as network restricted.
 * As const values, the names can be used in switch cases and attribute arguments.
 */
namespace Branevia.HorizonChase.NewUI
{
    public static class UIStates
    {
        /// <summary>
        /// Filled from constants declared below; declaration order does not matter because const
        /// values are fixed at compile time. The array reference is readonly, but its elements can
        /// still be replaced.
        /// </summary>
        public static readonly string[] NetworkRestrictedStates =
        {
            TrackSelection,
            ResultsCampaign,
        };

        /// <summary>
        /// Results and ResultsCampaign are different strings, so a check for one does not match the
        /// other.
        /// </summary>
        public const string Results                   = "RESULTS";
        public const string ResultsCampaign           = "RESULTS_CAMPAIGN";

        public const string TrackSelection             = "TRACK_SELECTION";
        public const string TrackName                  = "TRACK_NAME";
        public const string TrackNameTournament        = "TRACK_NAME_TOURNAMENT";
        public const string TrackNameEndurance         = "TRACK_NAME_ENDURANCE";
        public const string CarSelection               = "CAR_SELECTION";
        public const string RewardsNewUpgrade          = "REWARDS_NEW_UPGRADE";
        public const string RewardsSelectUpgrade       = "REWARDS_SELECT_UPGRADE";
        public const string RewardsNewCar              = "REWARDS_NEW_CAR";
        public const string RewardsScore               = "REWARDS_SCORE";
        public const string UserLogin                  = "USER_LOGIN";
        public const string Loading                    = "LOADING";
        public const string GenericPopup               = "POPUP_GENERIC";
        public const string Gameplay                   = "GAMEPLAY";
        public const string PlayerCountSelection       = "PLAYERCOUNT_SELECTION";
        public const string TournamentSelection        = "TOURNAMENT_SELECTION";
        public const string Tournament                 = "TOURNAMENT";
        public const string TournamentPodium           = "TOURNAMENT_PODIUM";
        public const string TournamentDefeat           = "TOURNAMENT_DEFEAT";
        public const string EnduranceSelection         = "ENDURANCE_SELECTION";
        public const string Endurance                  = "ENDURANCE";
        public const string EndurancePodium            = "ENDURANCE_PODIUM";
        public const string EnduranceDefeat            = "ENDURANCE_DEFEAT";
        /// <summary>
        /// Holds the same string as LiveTrialsLoading, so both names match one state.
        /// </summary>
        public const string LiveTrailsLoading          = "LIVE_TRIALS_LOADING";
        public const string LiveTrialsPopup            = "LIVE_TRIALS_POPUP";
        public const string LiveTrials                 = "LIVE_TRIALS";
        public const string LiveTrialsLoading          = "LIVE_TRIALS_LOADING";
        public const string SeasonSelection            = "SEASON_SELECTION";
        public const string Title                      = "TITLE";
        public const string ModeSelection              = "MODE_SELECTION";
        public const string Campaign                   = "CAMPAIGN";
        public const string CampaignCup                = "CAMPAIGN_CUP";
        public const string CampaignTransition         = "CAMPAIGN_TRANSITION";
        public const string LockedOverlay              = "LOCKED_OVERLAY";
        public const string UnlockedOverlay            = "UNLOCKED_OVERLAY";
        public const string RewardsScoreMultiplayer    = "REWARDS_SCORE_MULTIPLAYER";
        public const string CupCompleted               = "CUP_COMPLETED";
        public const string CupCompletedSpecial        = "CUP_COMPLETED_SPECIAL";
        public const string CupProgress                = "CUP_PROGRESS";
        public const string UnlockBackground           = "UNLOCK_BG";
        public const string UnlockPopup                = "UNLOCK_POPUP";
        public const string UnlockPopupSpecial         = "UNLOCK_POPUP_SPECIAL";
        public const string UnlockNewUpgrade           = "UNLOCK_NEW_UPGRADE";
        public const string UnlockSelectUpgrade        = "UNLOCK_SELECT_UPGRADE";
        public const string TutorialScore              = "TUTORIAL_SCORE";
        public const string TutorialScorePro           = "TUTORIAL_SCORE_PRO";
        public const string TutorialBonus              = "TUTORIAL_BONUS";
        public const string EnduranceDisqualified      = "ENDURANCE_DISQUALIFIED";
        public const string CampaignComplete           = "CAMPAIGN_COMPLETE";
        public const string CampaignCompleteGold       = "CAMPAIGN_COMPLETE_GOLD";
        public const string CreditsEnding              = "CREDITS_ENDING";
        public const string CreditsMenu                = "CREDITS_MENU";
        public const string EndingCutscene             = "ENDING_CUTSCENE";
        public const string OptionsGeneral             = "OPTIONS_GENERAL";
        public const string OptionsControls            = "OPTIONS_CONTROLS";
        public const string OptionsGraphics            = "OPTIONS_GRAPHICS";
        public const string OptionsSound               = "OPTIONS_SOUND";
        public const string OptionsExtras              = "OPTIONS_EXTRAS";
        public const string VideoPlayer                = "VIDEO_PLAYER";
        public const string WhatIsNew                  = "WHAT_IS_NEW";
        public const string UnlockSkin                 = "UNLOCK_SKIN";
        public const string ExtraCampaign              = "EXTRA_CAMPAIGN";
        public const string CampaignSelection          = "CAMPAIGN_SELECTION";
        public const string RookieCampaign             = "ROOKIE_CAMPAIGN";
        public const string RookieCampaignCup          = "ROOKIE_CAMPAIGN_CUP";
        public const string Rookie_DriversLicense      = "ROOKIE_DRIVERS_LICENSE";
        public const string RookieReceiveDriversLicense = "ROOKIE_DRIVERS_LICENSE_RECEIVE";
        public const string SpecialWhatIsNew           = "SPECIAL_WHATS_NEW";
    }
}
