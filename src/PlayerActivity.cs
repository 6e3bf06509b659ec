/*
 * Takes an analytics snapshot of the player and the current race at the moment of construction.
 * The constructor reads the saved user profile singleton, the static race and game-mode state, the
 * stored per-race player item and, for race-end events, the best player's result. It copies all of
 * this into properties that outside code can read but not change. Static helpers turn profile
 * collections and flag enums into lists of strings. The static LastStartId links a race-start
 * event to the next race-end event in the same process. ToString renders most fields as a
 * multi-line log, with list contents indented under a heading.
 */
using UnityEngine;
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using System;
using System.Text;
using  Branevia.HorizonChase.Model.Game;
using System.Linq;
using com.branevia.retroracers.model.item.game;
using com.branevia.platform;

using System.Collections.ObjectModel;


public class PlayerActivity
    {
        /// <summary>
        /// Written only by GetRaceStartEndId: each RaceStarted activity replaces it, and each
        /// RaceEnded activity copies its current value.
        /// </summary>
        public static string LastStartId = string.Empty;

        /// <param name="raceData">race data can be null</param>
        public PlayerActivity(ActivityType activity, string playerUniqueId, string playerName, CurrentRaceData raceData)
        {
            // The profile singleton and the static race and game-mode data must already be loaded,
            // because the constructor dereferences them without null checks.
            PlayerUniqueIdFromSave = UserProfilePersistence.Instance.UserProfile.UniqueUserID;
            Activity = activity.ToString();
            PlayerUniqueId = playerUniqueId;
            PlayerNickname = playerName;
            Id = Guid.NewGuid().ToString();
            // This call has a side effect: for RaceStarted it replaces the shared LastStartId that
            // later RaceEnded snapshots will report.
            RaceStartEndId = GetRaceStartEndId(activity);
                        
            // GetIsDemo returns a fixed false, so IsDemo is always false.
            IsDemo = GetIsDemo();
            UnlockedCars = GetAllUnlockedCars();
            UnlockedRaces = GetAllUnlockedRaces();
            UnlockedCups = GetAllUnlockedCups();
            UnlockedEndurances = GetAllUnlockedEndurances();
			UnlockedTournaments = GetAllUnlockedTournaments();
            // The same helper runs three times, once per difficulty, and each call keeps only the
            // cups whose recorded difficulty equals that mode.
            UnlockedEasyTournaments = GetAllUnlockedTournamentsCups(UserProfile.ETournamentMode.Easy);
            UnlockedMediumTournaments = GetAllUnlockedTournamentsCups(UserProfile.ETournamentMode.Medium);
            UnlockedHardTournaments = GetAllUnlockedTournamentsCups(UserProfile.ETournamentMode.Hard);
            GameVersion = Application.version;
            UnityVersion = Application.unityVersion;
            UtcTimestamp = GetNowUtc();
            Platform = GetPlatform();
            
            
            GameMode = StaticData.SelectedGameMode.ToString();
            Car = StaticData.CarId;
            // Takes the first stored color index, or 0 when the list is empty.
            CarColor = GetFirstCarColor();
            OutOfFuel = StaticData.GameModeData.LastRaceEndedWithOutOfFuel;
            CarsUsed = StaticData.GameModeData.PlayerCars;

            Race = StaticData.Race.ItemId;
            City = StaticData.Race.CityId;
            Cup = StaticData.Race.CupId;
            CoinsInRace = StaticData.Race.NumberOfCoins;
            NitrosInRace = StaticData.Race.NumberOfNitros;
            // A city id that does not resolve to a city item counts as not bonus.
            IsBonus = IsCityBonus(StaticData.Race.CityId);
            PlayerCount = StaticData.GameModeData.NumPlayers;

            GlobalPoints = UserProfilePersistence.Instance.UserProfile.NumberOfTokens;

            CarsDriven = UserProfilePersistence.Instance.UserProfile.CarsDriven;
            TotalRacesPlayed = UserProfilePersistence.Instance.UserProfile.TotalRaceCount;
            TotalKmDriven = UserProfilePersistence.Instance.UserProfile.TotalKmDriven;
            TotalTimePlayed = (int)UserProfilePersistence.Instance.UserProfile.TotalRaceTime;

            // The value is a fixed "NONE" and never depends on runtime data.
            PS4Region = "NONE";

            // When the race has no stored player item, the race-history fields below keep their
            // defaults of 0 and false.
            var raceItem = PlayerItemContainer.Instance.GetPlayerItem<com.branevia.retroracers.model.item.player.race.PlayerRace>(StaticData.Race.ItemId);
            //filled with race analytics
            if (raceItem != null)
            {
                BestPositionInRace = raceItem.BestPosition;
                BestCoinsInRace = raceItem.CoinsCollected;
                TimesPlayedRace = raceItem.TimesRaced;
                BestTime = raceItem.BestTime;
                // True only when the stored count is exactly 1; a count of 0 or 2 gives false.
                IsFirstTime = raceItem.TimesRaced == 1;
            }
            
            // The easy, medium and hard properties map to the Races12, Races36 and RacesAll modes
            // respectively.
            EnduranceBestPositionEasy = GetBestPositionAtEndurance(UserProfile.EEnduranceMode.Races12);
            EnduranceBestPositionMedium = GetBestPositionAtEndurance(UserProfile.EEnduranceMode.Races36);
            EnduranceBestPositionHard = GetBestPositionAtEndurance(UserProfile.EEnduranceMode.RacesAll);
            
            ExtrasUnlocked = GetExtrasUnlocked();
            
            //endurance analytics
            EnduranceGameModeData endurance = StaticData.GameModeData as EnduranceGameModeData;
            if (endurance != null)
            {
                EnduranceDifficulty = endurance.Difficulty.ToString();
                EndurancePositions = endurance.BestPositions;
                DisqualifiedFromEndurance = endurance.WasDisqualified;
                // Upgrades are taken for the input platform's default user, and ToList copies them
                // into a new list.
                EnduranceUpgrades = endurance.GetPlayerCarUpgrades(InputHandler.Instance.Platform.DefaultUser).ToList();
            }
            
            //tournament analytics
            var tournamentGameMode = (StaticData.GameModeData) as TournamentGameModeData;
            if (tournamentGameMode != null)
            {
                TournamentDifficulty = tournamentGameMode.Difficulty.ToString();
                TournamentCup = tournamentGameMode.SelectedCup.ItemId;
            }
            
            //LiveTrials analytics
            LiveTrialsGameModeData liveTrialstModeData = StaticData.GameModeData as LiveTrialsGameModeData;
            if (liveTrialstModeData != null)
            {
                LiveTrialsSeason = liveTrialstModeData.CurrentSeasonIndex;
                LiveTrialsRaceId = liveTrialstModeData.SelectedLiveTrials.RaceItemId;
                LiveTrialsRaceIndex = liveTrialstModeData.CurrentRaceIndex;
            }
                        
            //race ended means player activity race - filled race stats
            if (raceData == null) return;
            if (raceData.BestPlayer == null || activity != ActivityType.RaceEnded) return;

            CoinsCollected = raceData.BestPlayer.PlayerGameplayData.CollectedCoins;
            FuelAtTheEnd = raceData.BestPlayer.PlayerGameplayData.RemainingFuelNormalized;
            // RacePosition is zero-based, so first place, stored as 0, is reported as 1.
            Position = raceData.BestPlayer.RacePosition + 1;
            // The check compares against the race's total from StaticData: collecting 5 of 5 coins
            // gives true, and 4 of 5 gives false.
            AllCoinsCollected = (CoinsCollected == CoinsInRace);

            TimesCollided = raceData.BestPlayer.CollisionCount;
            FuelCollected = raceData.BestPlayer.FuelCount;
            NitrosUsed = raceData.BestPlayer.NitrosUsed;
            TimesRolledOver = raceData.BestPlayer.RolloverCount;
            
        }

        /// <summary>
        /// Public and reads only static state, so it gives the same answer whether called during
        /// construction or later.
        /// </summary>
        public int GetFirstCarColor()
        {
            if (StaticData.GameModeData.PlayerCarColorIndex.Count > 0)
                return StaticData.GameModeData.PlayerCarColorIndex[0];

            return 0;
        }

        /// <summary>
        /// Copies the item ids of the profile's extra unlockables in their stored order.
        /// </summary>
        private List<string> GetExtrasUnlocked()
        {
            List<string> extras = new List<string>();
            foreach (var e in UserProfilePersistence.Instance.UserProfile.ExtraUnlockables)
            {
                extras.Add(e.ItemId);
            }
            
            return extras;
        }
        
        /// <summary>
        /// The constructor stores the chosen member's name as the Activity string.
        /// </summary>
        public enum ActivityType
        {
            RaceStarted,
            RaceEnded,
            LoggedIn,
        }

        public string PlayerUniqueIdFromSave
        {
            get; private set;
        }
        public string Id { get; private set; }
        public string RaceStartEndId { get; private set; }
        public bool IsDemo { get; private set; }
        public string PlayerUniqueId { get; private set; }
        public string PlayerNickname { get; private set; }
        public int TotalTimePlayed { get; private set; }
        public string Activity { get; private set; }
        public string GameMode { get; private set; }
        public int PlayerCount { get; private set; }
        public List<string> CarsUsed { get; private set; }
        public int CarColor { get; private set; }
        public string Car { get; private set; }
        public string Race { get; private set; }
        public string City { get; private set; }
        public string Cup { get; private set; }
        public int TimesCollided { get; private set; }
        public int FuelCollected { get; private set; }
        public int CoinsInRace { get; private set; }
        public int NitrosUsed { get; private set; }
        public int NitrosInRace { get; private set; }
        public int TimesRolledOver { get; private set; }
        public bool IsBonus { get; private set; }
        public int CoinsCollected { get; private set; }
        public int Position { get; private set; }
        public int BestPositionInRace { get; private set; }
        public int BestCoinsInRace { get; private set; }
        public int TimesPlayedRace { get; private set; }
        public double BestTime { get; private set; }
        public bool AllCoinsCollected { get; private set; }
        public float FuelAtTheEnd { get; private set; }
        public int GlobalPoints { get; private set; }
        public bool OutOfFuel { get; private set; }
        public List<string> UnlockedCars { get; private set; }
        public List<string> UnlockedRaces { get; private set; }
        public List<string> UnlockedCups { get; private set; }
        public List<string> UnlockedEndurances { get; private set; }
        public List<string> UnlockedTournaments { get; private set; }
        public List<string> UnlockedEasyTournaments { get; private set; }
        public List<string> UnlockedMediumTournaments { get; private set; }
        public List<string> UnlockedHardTournaments { get; private set; }
        public long UtcTimestamp { get; private set; }
        public string GameVersion { get; private set; }
        public string UnityVersion { get; private set; }
        public string Platform { get; private set;}
        public List<string> CarsDriven { get; private set; }
        public int TotalRacesPlayed { get; private set; }
        public float TotalKmDriven { get; private set; }
        public bool IsFirstTime { get; private set; }
        public string EnduranceDifficulty { get; private set; }
        public ReadOnlyCollection<int> EndurancePositions { get; private set; }
        public bool DisqualifiedFromEndurance { get; private set; }
        public int EnduranceBestPositionEasy { get; private set; }
        public int EnduranceBestPositionMedium { get; private set; }
        public int EnduranceBestPositionHard { get; private set; }
        public List<string> EnduranceUpgrades { get; private set; }
        public int LiveTrialsSeason { get; private set; }
        public string LiveTrialsRaceId { get; private set; }
        /// <summary>
        /// Unlike most properties here, this setter and the ExtrasUnlocked setter are public, so
        /// outside code can overwrite these values after construction.
        /// </summary>
        public int LiveTrialsRaceIndex { get; set; }
        public List<string> ExtrasUnlocked { get; set; }
        public string TournamentDifficulty { get; private set; }
        public string TournamentCup { get; private set; }
        public string PS4Region { get; private set; }

        /// <summary>
        /// The unlocked lists are always assigned by the constructor, so their Count calls are
        /// safe; CarsDriven goes through AppendChildren, which prints NONE for null.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("Analytics Log:");
            stringBuilder.AppendLine("Id: " + Id);
            stringBuilder.AppendLine("Activity: " + Activity);
            stringBuilder.AppendLine("UniqueId: " + PlayerUniqueId);
            stringBuilder.AppendLine("Nickname: " + PlayerNickname);
            stringBuilder.AppendLine("IsDemo: " + IsDemo);
            stringBuilder.AppendLine("TotalPlayedTime: " + TotalTimePlayed);
            stringBuilder.AppendLine("UnlockedCars: " + UnlockedCars.Count);
            stringBuilder.AppendLine("UnlockedRaces: " + UnlockedRaces.Count);
            stringBuilder.AppendLine("UnlockedCups: " + UnlockedCups.Count);
            stringBuilder.AppendLine("GameVersion: " + GameVersion);
            stringBuilder.AppendLine("UnityVersion: " + UnityVersion);
            stringBuilder.AppendLine("TimestampUTC: " + UtcTimestamp);
            stringBuilder.AppendLine("Platform: " + Platform);
            stringBuilder.AppendLine("GameMode: " + GameMode);
            stringBuilder.AppendLine("CarUsed: " + Car);
            stringBuilder.AppendLine("Car Color: " + CarColor);
            stringBuilder.AppendLine("OutOfFuel: " + OutOfFuel);
            stringBuilder.AppendLine("Race: " + Race);
            stringBuilder.AppendLine("City: " + City);
            stringBuilder.AppendLine("Cup: " + Cup);
            stringBuilder.AppendLine("Times Played: " + TimesPlayedRace);
            stringBuilder.AppendLine("BestPositionEver: " + BestPositionInRace);
            stringBuilder.AppendLine("BestCoinsEver: " + BestCoinsInRace);
            stringBuilder.AppendLine("BestTimeEver: " + BestTime);
            stringBuilder.AppendLine("IsBonus: " + IsBonus);
            stringBuilder.AppendLine("IsFirstTime: " + IsFirstTime);
            stringBuilder.AppendLine("CoinsInRace: " + CoinsInRace);
            stringBuilder.AppendLine("NitrosInRace: " + NitrosInRace);
            stringBuilder.AppendLine("CoinsCollected: " + CoinsCollected);
            stringBuilder.AppendLine("AllCoinsCollected: " + AllCoinsCollected);
            stringBuilder.AppendLine("FuelAtTheEnd: " + FuelAtTheEnd);
            stringBuilder.AppendLine("Position: " + Position);
            stringBuilder.AppendLine("PlayerCount: " + PlayerCount);
            stringBuilder.AppendLine("TimesCollided: " + TimesCollided);
            stringBuilder.AppendLine("Fuel Colleted: " + FuelCollected);
            stringBuilder.AppendLine("GlobalPoints: " + GlobalPoints);
            stringBuilder.AppendLine("TotalRacesPlayed: " + TotalRacesPlayed);
            stringBuilder.AppendLine("TotalKmRDriven:" + TotalKmDriven);
            stringBuilder.AppendLine("DisquilifiedFromEndurance: " + DisqualifiedFromEndurance);
            stringBuilder.AppendLine("EnduranceBestPositionEasy: " + EnduranceBestPositionEasy);
            stringBuilder.AppendLine("EnduranceBestPositionMedium: " + EnduranceBestPositionMedium);
            stringBuilder.AppendLine("EnduranceBestPositionHard: " + EnduranceBestPositionHard);
            stringBuilder.AppendLine("TournamentDifficulty: " + TournamentDifficulty);
            stringBuilder.AppendLine("TournamentCup: " + TournamentCup);
            stringBuilder.AppendLine("LiveTrialsSeason: " + LiveTrialsSeason);
            stringBuilder.AppendLine("LiveTrialsRaceId: " + LiveTrialsRaceId);
            stringBuilder.AppendLine("LiveTrialsRaceIndex: " + LiveTrialsRaceIndex);
            stringBuilder.AppendLine("Cars Driven");
            AppendChildren(ref stringBuilder, CarsDriven);
            stringBuilder.AppendLine("CarsUsed : " + CarsUsed.Count);
            AppendChildren(ref stringBuilder, CarsUsed);
            stringBuilder.AppendLine("EnduranceDifficulty: " + EnduranceDifficulty);
            if (EndurancePositions != null)
                AppendChildren(ref stringBuilder, EndurancePositions.ToList().ConvertAll<string>((int input) => input.ToString()));
            stringBuilder.AppendLine("UnlockedEndurances: " + UnlockedEndurances.Count);
            AppendChildren(ref stringBuilder, UnlockedEndurances);
            stringBuilder.AppendLine("UnlockedTournaments: " + UnlockedTournaments.Count);
            AppendChildren(ref stringBuilder, UnlockedTournaments);
            stringBuilder.AppendLine("UnlockedTournamentsEasyCups: " + UnlockedEasyTournaments.Count);
            AppendChildren(ref stringBuilder, UnlockedEasyTournaments);
            stringBuilder.AppendLine("UnlockedTournamentsMedium: " + UnlockedMediumTournaments.Count);
            AppendChildren(ref stringBuilder, UnlockedMediumTournaments);
            stringBuilder.AppendLine("UnlockedTournamentsHard: " + UnlockedHardTournaments.Count);
            AppendChildren(ref stringBuilder, UnlockedHardTournaments);

            return stringBuilder.ToString();
        }
        /// <summary>
        /// LoggedIn gets an empty id; a RaceEnded with no earlier RaceStarted in this process gets
        /// LastStartId's initial empty string.
        /// </summary>
        private static string GetRaceStartEndId(ActivityType activityType)
        {
            if (activityType == ActivityType.RaceStarted)
            {
                LastStartId = Guid.NewGuid().ToString();
                return LastStartId;
            }

            if (activityType == ActivityType.RaceEnded)
            {
                return LastStartId;
            }

            return string.Empty;
        }
        /// <summary>
        /// A null or empty list prints one "--&gt;NONE" line; otherwise each item gets its own
        /// "--&gt;" line, in list order.
        /// </summary>
        static void AppendChildren(ref StringBuilder stringBuilder, List<string> data)
        {
            if (data == null)
            {
                stringBuilder.AppendLine("-->NONE");
                return;
            }
            // No return is needed here, because the loop below does nothing for an empty list.
            if (data.Count == 0) stringBuilder.AppendLine("-->NONE");

            foreach (var len in data)
                stringBuilder.AppendLine("-->" + len);
        }

        /// <summary>
        /// Returns whole seconds since the Unix epoch in UTC; the cast truncates, so 90.7 elapsed
        /// seconds becomes 90.
        /// </summary>
        private static long GetNowUtc()
        {
            DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            double timestamp = (DateTime.UtcNow.ToUniversalTime() - epochStart).TotalSeconds;
            return (long)timestamp;
        }

        private static List<string> GetAllUnlockedCars()
        {
            var unlockedCars = new List<string>();
            // Lists the ids of every car in the profile, in profile order; the cup and race
            // helpers below follow the same pattern.
            for (int i = 0; i < UserProfilePersistence.Instance.UserProfile.Cars.Count; i++)
            {
                unlockedCars.Add(UserProfilePersistence.Instance.UserProfile.Cars[i].ItemId);
            }

            return unlockedCars;
        }

        private static List<string> GetAllUnlockedCups()
        {
            var unlockedcups = new List<string>();
            for (int i = 0; i < UserProfilePersistence.Instance.UserProfile.Cups.Count; i++)
            {
                unlockedcups.Add(UserProfilePersistence.Instance.UserProfile.Cups[i].ItemId);
            }

            return unlockedcups;
        }

        private static List<string> GetAllUnlockedRaces()
        {
            var unlockedraces = new List<string>();
            for (int i = 0; i < UserProfilePersistence.Instance.UserProfile.Races.Count; i++)
            {
                unlockedraces.Add(UserProfilePersistence.Instance.UserProfile.Races[i].ItemId);
            }

            return unlockedraces;
        }

        private static List<string> GetAllUnlockedEndurances()
        {
            var unlockedEndurances = new List<string>();

            // The unlocked value is treated as a bit mask, and each enum member sharing a bit with
            // it is added by name; a member whose value is 0 can never match.
            foreach(UserProfile.EEnduranceMode eEndurance in (UserProfile.EEnduranceMode[])System.Enum.GetValues(typeof(UserProfile.EEnduranceMode)))
            {
                if ((UserProfilePersistence.Instance.UserProfile.EnduranceModesUnlocked & eEndurance) != 0)
                {
                    unlockedEndurances.Add(eEndurance.ToString());
                }
            }

            return unlockedEndurances;
        }

        /// <summary>
        /// Returns the best position of the first endurance entry whose difficulty shares a bit
        /// with the requested mode, so list order decides ties; 0 means none matched.
        /// </summary>
        private static int GetBestPositionAtEndurance(UserProfile.EEnduranceMode enduranceMode)
        {
            for (int i = 0; i < UserProfilePersistence.Instance.UserProfile.Endurances.Count; i++)
            {
                var enduranceData = UserProfilePersistence.Instance.UserProfile.Endurances[i];
                
                if ((enduranceMode & enduranceData.Difficulty) != 0)
                {
                    return enduranceData.BestPosition;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the name of the input itself, not of the member it matched, when it overlaps any
        /// defined member; otherwise it returns an empty string.
        /// </summary>
        private static string GetEnduranceDifficulty(UserProfile.EEnduranceMode enduranceMode)
        {
            foreach (UserProfile.EEnduranceMode eEndurance in (UserProfile.EEnduranceMode[])System.Enum.GetValues(typeof(UserProfile.EEnduranceMode)))
            {
                if ((enduranceMode & eEndurance) != 0)
                {
                    return enduranceMode.ToString();
                }
            }

            return string.Empty;
        }

		private static List<string> GetAllUnlockedTournaments()
		{
			var unlockedTournaments = new List<string>();

			// Uses the same bit-mask test as the endurance helper, applied to the unlocked
			// tournament modes.
			foreach (UserProfile.ETournamentMode eTournament in (UserProfile.ETournamentMode[]) System.Enum.GetValues(typeof(UserProfile.ETournamentMode)))
            {
                if ((UserProfilePersistence.Instance.UserProfile.TournamentModesUnlocked & eTournament) != 0)
				{
					unlockedTournaments.Add(eTournament.ToString());
				}
			}

			return unlockedTournaments;
		}

        private static List<string> GetAllUnlockedTournamentsCups(UserProfile.ETournamentMode mode)
        {
            var cups = new List<string>();

            for (int i = 0; i < UserProfilePersistence.Instance.UserProfile.TournamentCups.Count; i++)
            {
                // Unlike the mask tests above, this is exact equality, so a cup recorded with a
                // combined difficulty value matches none of the single modes.
                if(UserProfilePersistence.Instance.UserProfile.TournamentCups[i].Difficulty ==  mode)
                {
                cups.Add(UserProfilePersistence.Instance.UserProfile.TournamentCups[i].CupId);
            }
            }

            return cups;
        }


        private static bool GetIsDemo()
        {
            bool isDemo = false;
            return isDemo;
        }

        /// <summary>
        /// Looks the city up by id in the game item container; a null result means not bonus.
        /// </summary>
        private static bool IsCityBonus(string cityId)
        {
            var city = GameItemContainer.Instance.GetGameItem<com.branevia.retroracers.model.item.game.city.City>(cityId);
            if (city != null)
                return city.IsBonus;

            return false;
        }

        /// <summary>
        /// The first assignment is replaced straight away, so this always returns "STEAM".
        /// </summary>
        private static string GetPlatform()
        {

            string platform = "NOTSET";

            platform = "STEAM";

            return platform;
        }
    }
