/*
 * Names the achievements that are reported to a platform through IAchievementPlatform. Each member
 * carries an explicit number, so reordering members leaves every number unchanged. None is 0,
 * which is also the value of an unset EAchievementId.
 */
namespace Branevia.HorizonChase.Achievements.Model
{
    /// <summary>
    /// A new achievement needs a fresh number that no member uses yet, such as 38 after
    /// DriveAllCars.
    /// </summary>
    public enum EAchievementId
    {
        None                                = 0,
        FirstRaceWorldTour                  = 1,
        FirstRaceTournament                 = 2,
        FirstRaceEndurance                  = 3,
        UnlockCar                           = 4,
        CompleteCalifornia                  = 5,
        CompleteChile                       = 6,
        CompleteBrazil                      = 7,
        CompleteSouthAfrica                 = 8,
        CompleteGreece                      = 9,
        CompleteIceland                     = 10,
        CompleteUAE                         = 11,
        CompleteIndia                       = 12,
        CompleteAustralia                   = 13,
        /// <summary>
        /// Tournament and endurance gold goals each come as an Easy, Medium and Hard triple.
        /// Tournaments take 20 to 22 and endurance takes 23 to 25.
        /// </summary>
        CompleteChina                       = 14,
        CompleteJapan                       = 15,
        CompleteHawaii                      = 16,
        FinishWorldTour                     = 17,
        FinishWorldTourAllGold              = 18,
        FinishWorldTourAllSuper             = 19,
        FinishAllTournamentsGoldEasy        = 20,
        FinishAllTournamentsGoldMedium      = 21,
        FinishAllTournamentsGoldHard        = 22,
        FinishEnduranceGoldEasy             = 23,
        FinishEnduranceGoldMedium           = 24,
        FinishEnduranceGoldHard             = 25,
        BeatGhost                           = 26,
        GetLotsOfScore                      = 27,
        InstallOneUpgrade                   = 28,
        InstallAllUpgrades                  = 29,
        OutOfFuelLoseRace                   = 30,
        OutOfFuelWinRace                    = 31,
        WinRaceWithoutColliding             = 32,
        RunLotsOfMiles                      = 33,
        WinLotsOfConsecutiveRaces           = 34,
		GetReallyFast                       = 35,
		WinBySmallDifference                = 36,
        DriveAllCars                        = 37,
    }
}
