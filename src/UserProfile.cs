/*
 * Holds a player's saved state as one serializable object: progress, unlocks, tutorials seen, data
 * for each game mode, and options. Campaign progress lives in CampaignSlots, and a block of
 * properties forwards to whichever slot CurrentCampaignSlot selects. Options for each device live
 * in MachineDataList and are reached through MachineData, which matches entries against the static
 * MachineId. Several getters create and append a missing entry the first time it is asked for, so
 * reading the profile can grow its lists. The copy constructor rebuilds most lists item by item,
 * while a few members are assigned by reference and stay shared with the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.branevia.retroracers.model.item;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.player;
using com.branevia.retroracers.model.item.player.city;
using com.branevia.retroracers.model.item.player.cup;
using com.branevia.retroracers.model.item.player.extras;
using com.branevia.retroracers.model.item.player.race;
using com.branevia.retroracers.model.item.player.upgrade;
using UnityEngine;

/// <summary>
/// User Profile
/// </summary>
///
[System.Serializable]
public class UserProfile
{
    /// <summary>
    /// Flag values are None = 1, RevisionSync = 2, History = 4 and Races = 8, so each occupies its
    /// own bit and they combine with bitwise OR.
    /// </summary>
    [System.Flags]
    public enum DebugInfo
    {
        None = 1 << 0,
        RevisionSync = 1 << 1,
        History = 1 << 2,
        Races = 1 << 3
    }
	
    public BraneviaCloudData CloudData = new BraneviaCloudData();

	/// <summary>
	/// Entries are matched by Id in GetCurrentSeasonData, which appends a new entry when none
	/// matches the running season.
	/// </summary>
	public List<SeasonData> SeasonDataList = new List<SeasonData>();
	/// <summary>
	/// Entries are matched by Id in GetExtraCampaignSaveData, which appends one the first time a
	/// given extra campaign is requested.
	/// </summary>
	public List<ExtraCampaignSaveData> ExtraCampaignSaveDataList = new List<ExtraCampaignSaveData>();

    public int UserProfileVersion;
    /// <summary>
    /// RevisionNumber and LastSyncRevisionNumber are only carried over by the copy constructor;
    /// nothing in this class changes them.
    /// </summary>
    public int RevisionNumber;
    public int LastSyncRevisionNumber;
    public bool IsDemoRetail;
	public bool HasSeenDemoVideo = false;

    /// <summary>
    /// Index into CampaignSlots that every campaign forwarding property goes through, so it has to
    /// stay within 0 to CampaignSlots.Count - 1 for those properties to work.
    /// </summary>
    public int CurrentCampaignSlot;

    public RookieModeData RookieModeUserData = new RookieModeData();

    /// <summary>
    /// Backing value for UniqueUserID, which fills it lazily; the copy constructor copies this
    /// field directly, so a copy never triggers generation.
    /// </summary>
    public string internalUniqueUserID = string.Empty;
    public string UniqueUserID
    {
        get
        {
            // Only an exactly empty string triggers generation; a null value is returned as null.
            // Once a GUID string is stored, later reads return that same value.
            if (internalUniqueUserID == string.Empty)
            {
                internalUniqueUserID = System.Guid.NewGuid().ToString();
            }
            return internalUniqueUserID;
        }
        set
        {
            internalUniqueUserID = value;
        }
    }

    public bool UnlockedFullGame;

	public bool GhostEnabled;
	public Branevia.HorizonChase.Replay.Platform.EOnlineUserFilter GhostFilter;

	public bool HasSeenAccelerationTutorial;
	public bool HasSeenBrakeTutorial;
	public bool HasSeenNitroTutorial;
	public bool HasSeenScoreTutorial;

	// Whats New
	public bool HasSeenTrophyTutorial;
	public bool HasSeenBonusRaceTutorial;
	public bool HasSeenSpecialWhatIsNew;
	public bool HasSeenSpecialUnlockAnimation;

	public int ConsecutiveFirstPlace;
	public List<string> CarsDriven;
	public float TotalKmDriven;

    public List<string> UnlockedCarModels;

    /// <summary>
    /// Its Races list is replaced by an empty one whenever CheckForNewSeason receives a different
    /// season id.
    /// </summary>
    public LiveTrialsData CurrentLiveTrialsData;
    public bool LiveTrialsModeUnlocked;

    public int GoldTrophyCount;

    public List<CampaignData> CampaignSlots = new List<CampaignData>();

    /// <summary>
    /// Defaults to true, and the default constructor assigns true again.
    /// </summary>
    public bool ShouldDoSocialLogin = true;

    public List<CupTournamentData> TournamentCups; // Solo para Torneo

    public List<EnduranceData> Endurances; // Solo para Endurance

	public Branevia.HorizonChase.Model.Game.EnduranceGameModeData.EnduranceProgressionData CurrentEnduranceData;

	public ProfileTelemetryData TelemetryData = new ProfileTelemetryData();

    public bool SystemLanguageSet;

    #region Embedded classes

    /// <summary>
    /// Progress for one campaign slot; UserProfile's forwarding properties read and write the slot
    /// selected by CurrentCampaignSlot.
    /// </summary>
    public class CampaignData
    {
        public int NumberOfTokens;

        public int TotalRaceCount;
        public float TotalRaceTime;

        public TutorialSteps Tutorial;

        public List<PlayerCity> Cities;
        public List<PlayerRace> Races;
        public List<PlayerCup> Cups;
        public List<PlayerUpgrade> Upgrades;
        public List<PlayerExtraUnlockable> ExtraUnlockables;
        public List<PlayerCarModel> Cars;

        public List<string> CongratsFinished;
        public List<string> CongratsGolden = new List<string>();
        public List<string> CongratsCompleted;
        public List<string> CongratsPending;

        public string LastChosenCar = string.Empty;
        public string LastUnlockedCup;
        public string LastPlayedCup;
        public string LastPlayedRookieCup;
        public bool IsLoggedToFacebook;
        public bool FacebookAutoLogin;
        public bool ShownCreditsBeforeGameOver;

        public bool HasSeenUnlockAnimation;

        public bool HasPendingUpgrade;

        public bool HasPlayedTutorial;

        public bool HasFinishedFirstRace;

#region ConstructorsAndCloners

        /// <summary>
        /// A fresh slot has zero tokens, empty lists, no chosen car, all three cup ids set to
        /// "01_california" and the tutorial at TutorialSteps.None.
        /// </summary>
        public CampaignData()
        {
            NumberOfTokens = 0;

            Cups = new List<PlayerCup>();
            Cities = new List<PlayerCity>();
            Races = new List<PlayerRace>();
            Cars = new List<PlayerCarModel>();
            Upgrades = new List<PlayerUpgrade>();
            ExtraUnlockables = new List<PlayerExtraUnlockable>();

            CongratsFinished = new List<string>();
            CongratsGolden = new List<string>();
            CongratsCompleted = new List<string>();
            CongratsPending = new List<string>();

            LastChosenCar = string.Empty;
            LastUnlockedCup = "01_california";
            LastPlayedCup = "01_california";
            LastPlayedRookieCup = "01_california";

            HasSeenUnlockAnimation = false;
            HasPendingUpgrade = false;
            HasPlayedTutorial = false;
            Tutorial = TutorialSteps.None;
        }

        /// <summary>
        /// Each list is rebuilt as a new List over the source's items, so adding or removing in one
        /// slot leaves the other unchanged; no item is cloned, so reference-type items are shared
        /// by both slots.
        /// </summary>
        public CampaignData(CampaignData p_other)
        {
            NumberOfTokens = p_other.NumberOfTokens;

            Cups = new List<PlayerCup>(p_other.Cups);
            Cities = new List<PlayerCity>(p_other.Cities);
            Races = new List<PlayerRace>(p_other.Races);
            Cars = new List<PlayerCarModel>(p_other.Cars);
            Upgrades = new List<PlayerUpgrade>(p_other.Upgrades);
            ExtraUnlockables = new List<PlayerExtraUnlockable>(p_other.ExtraUnlockables);
            TotalRaceCount = p_other.TotalRaceCount;
            TotalRaceTime = p_other.TotalRaceTime;

            CongratsFinished = new List<string>(p_other.CongratsFinished);
            CongratsGolden = new List<string>(p_other.CongratsGolden);
            CongratsCompleted = new List<string>(p_other.CongratsCompleted);
            CongratsPending = new List<string>(p_other.CongratsPending);

            IsLoggedToFacebook = p_other.IsLoggedToFacebook;
            FacebookAutoLogin = p_other.FacebookAutoLogin;
            ShownCreditsBeforeGameOver = p_other.ShownCreditsBeforeGameOver;

            LastChosenCar = p_other.LastChosenCar;
            LastUnlockedCup = p_other.LastUnlockedCup;
            LastPlayedCup = p_other.LastPlayedCup;
            LastPlayedRookieCup = p_other.LastPlayedRookieCup;

            HasSeenUnlockAnimation = p_other.HasSeenUnlockAnimation;
            HasPendingUpgrade = p_other.HasPendingUpgrade;
            HasFinishedFirstRace = p_other.HasFinishedFirstRace;
            HasPlayedTutorial = p_other.HasPlayedTutorial;
            Tutorial = p_other.Tutorial;
        }

#endregion

    }

    /// <summary>
    /// Rookie mode state kept beside the campaign slots: the unlocked cities, races and cups, plus
    /// running counters of rookie events.
    /// </summary>
    public class RookieModeData
    {
        public List<PlayerCity> Cities = new List<PlayerCity>();
        public List<PlayerRace> Races = new List<PlayerRace>();
        public List<PlayerCup> Cups = new List<PlayerCup>();

        public bool HasSeenDriverLicenseUnlockAnimation;

        public int DriverLicenseDay = 99;
        public int DriverLicenseMonth = 99;
        public int DriverLicenseYear = 9999;
        public string DriverLicenseID = string.Empty;

        public int BrakeRookieCount;
        public int NitroRookieCount;
        public int CarCollisionRookieCount;
        public int PropCollisionRookieCount;
        public int RolloverRookieCount;
        public int FirstPlaceRookieCount;
        public int SecondPlaceRookieCount;
        public int ThirdPlaceRookieCount;

        #region Constructors

        public RookieModeData()
        {

        }

        /// <summary>
        /// Shares the other instance's Cities and Cups lists instead of copying them; every other
        /// field keeps its initial value. UserProfile's copy constructor does not call this one and
        /// shares the whole object instead.
        /// </summary>
        public RookieModeData(RookieModeData other)
        {
            Cities = other.Cities;
            Cups = other.Cups;
        }
        #endregion

        #region PlayerRookieMethods

        /// <summary>
        /// Compares each PlayerCity's BaseGameItemId with city.ItemId and returns true on the first
        /// match. An empty list gives false without ever reading city.
        /// </summary>
        public bool HasPlayerUnlockedRookieCity(City city)
        {
            PlayerCity cityByBaseId = Cities.Find(x => x.BaseGameItemId == city.ItemId);

            return cityByBaseId != null;
        }

        /// <summary>
        /// Same lookup as for cities, matching each PlayerCup's BaseGameItemId against cup.ItemId.
        /// </summary>
        public bool HasPlayerUnlockedRookieCup(Cup cup)
        {
            PlayerCup cupByBaseId = Cups.Find(x => x.BaseGameItemId == cup.ItemId);

            return cupByBaseId != null;
        }

        /// <summary>
        /// This method and the four below add value exactly as given, so a negative value lowers
        /// the count. Each call then logs the new running total through Unity's Debug.Log.
        /// </summary>
        public void AddRookieModeCarCollisionCount(int value)
        {
            CarCollisionRookieCount += value;
            Debug.Log("Cars Collisions on ROOKIE MODE: " + CarCollisionRookieCount);
        }

        public void AddRookieModePropCollisionCount(int value)
        {
            PropCollisionRookieCount += value;
            Debug.Log("Prop Collisions on ROOKIE MODE: " + PropCollisionRookieCount);
        }

        public void AddRookieModeRolloverCount(int value)
        {
            RolloverRookieCount += value;
            Debug.Log("Rollovers on ROOKIE MODE: " + RolloverRookieCount);
        }

        public void AddRookieModeBrakeCount(int value)
        {
            BrakeRookieCount += value;
            Debug.Log("Brakes on ROOKIE MODE: " + BrakeRookieCount);
        }

        public void AddRookieModeNitroCount(int value)
        {
            NitroRookieCount += value;
            Debug.Log("Nitros on ROOKIE MODE: " + NitroRookieCount);
        }

        /// <summary>
        /// Only positions 1, 2 and 3 are counted; any other value, including 0, is ignored without
        /// a log. For example, two calls with 2 leave SecondPlaceRookieCount at 2.
        /// </summary>
        public void AddRookieModeMedalCount(int racePosition)
        {
            switch (racePosition)
            {
                case 1:
                    FirstPlaceRookieCount++;
                    Debug.Log("First on ROOKIE MODE: " + FirstPlaceRookieCount);
                    break;
                case 2:
                    SecondPlaceRookieCount++;
                    Debug.Log("Second on ROOKIE MODE: " + SecondPlaceRookieCount);
                    break;
                case 3:
                    ThirdPlaceRookieCount++;
                    Debug.Log("Third on ROOKIE MODE: " + ThirdPlaceRookieCount);
                    break;
            }
        }

        #endregion

    }

    /// <summary>
    /// Live trials progress for one season: the season id and a record for each race. The static
    /// helpers score the season from the persisted profile's SeasonDataList, not from this
    /// instance's Races.
    /// </summary>
    public class LiveTrialsData : PlayerItem
    {
        public class LiveTrialsRaceData
        {
            public string RaceId;
            public int BestPosition;

            public int GoldenCoinsCollected;

            public LiveTrialsRaceData() { }

            public LiveTrialsRaceData(string raceId)
            {
                RaceId = raceId;
            }

            /// <summary>
            /// Copies RaceId and BestPosition into a new record.
            /// </summary>
            public LiveTrialsRaceData(LiveTrialsRaceData other)
            {
                RaceId = other.RaceId;
                BestPosition = other.BestPosition;
            }
        }

        public string SeasonId;

        public List<LiveTrialsRaceData> Races;

        public LiveTrialsData()
        {
            SeasonId = string.Empty;
            Races = new List<LiveTrialsRaceData>();
        }

        /// <summary>
        /// Each race record is copied into a new object, so changing a copied record leaves the
        /// source untouched.
        /// </summary>
        public LiveTrialsData(LiveTrialsData other)
        {
            SeasonId = other.SeasonId;
            Races = new List<LiveTrialsRaceData>();
            foreach (var raceData in other.Races)
            {
                Races.Add(new LiveTrialsRaceData(raceData));
            }
        }

        /// <summary>
        /// The same id keeps the existing records. Any different id, including a change away from
        /// the initial empty SeasonId, stores the id and swaps in an empty list; for example,
        /// SeasonId "" and id "s2" leave SeasonId "s2" with zero races.
        /// </summary>
        public void CheckForNewSeason(string id)
        {
            if (SeasonId != id)
            {
                SeasonId = id;
                // si cambio de temporada, limpio la lista
                Races = new List<LiveTrialsRaceData>();
            }
        }

        /// <summary>
        /// Maps a finishing position to points: 1 gives 100, 2 gives 50 and 3 gives 30. Zero,
        /// negatives and 4 or higher all give 0.
        /// </summary>
        public static int GetPositionScore(int position)
        {
            switch (position)
            {
                case 0:
                    return 0;
                case 1:
                    return 100;
                case 2:
                    return 50;
                case 3:
                    return 30;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Divides as floats, so a maximum of 0 yields infinity or NaN instead of throwing. For
        /// example, a score of 137 against a maximum of 400 gives 0.3425.
        /// </summary>
        public static float GetCompletion()
        {
            return (float)GetCurrentScore() / (float)Branevia.HorizonChase.LiveTrials.LiveTrialsSeason.Instance.GetMaxScore();
        }

        /// <summary>
        /// Adds up position points plus collected coins for every race record of the current
        /// season. For example, a first place with 5 coins and a third place with 2 coins give 105
        /// + 32 = 137. It needs UserProfilePersistence.Instance and a live trials season instance;
        /// without the season, GetCurrentSeasonData returns null and the loop throws
        /// NullReferenceException. The per-race lines are collected and logged once at the end.
        /// </summary>
        public static int GetCurrentScore()
        {
            int fullCompletion = 0;

            var logSB = new System.Text.StringBuilder();
            logSB.AppendLine("[LiveTrialsCompletion] Current Completion:");

            foreach (var seasonData in UserProfilePersistence.Instance.UserProfile.GetCurrentSeasonData().RaceDataList)
            {
                logSB.AppendLine("Race: " + seasonData.RaceId
                                            + " Position: " + seasonData.BestPosition
                                            + " Coins: " + seasonData.CoinsCollected);

                int raceCompletion = GetPositionScore(seasonData.BestPosition);
                raceCompletion += seasonData.CoinsCollected;

                fullCompletion += raceCompletion;
            }
            logSB.AppendLine("-------------------");

            Debug.Log(logSB.ToString());

            return fullCompletion;
        }
    }

    /// <summary>
    /// Bit values are None = 0, Easy = 2, Medium = 4 and Hard = 8, so unlocked difficulties combine
    /// with OR; for example, Easy | Medium = 6.
    /// </summary>
    [System.Flags]
    public enum ETournamentMode
    {
        None    = 0,
        Easy    = 2 << 0,
        Medium  = 2 << 1,
        Hard    = 2 << 2
    }

    /// <summary>
    /// Bit values are Races12 = 2, Races36 = 4 and RacesAll = 8, so Any is their union, 14.
    /// </summary>
    [System.Flags]
    public enum EEnduranceMode
    {
        None = 0,
        Races12 = 2 << 0,
        Races36 = 2 << 1,
        RacesAll = 2 << 2,
        Any = Races12 | Races36 | RacesAll // combinacion de todos los flags posibles.
    }

    /// <summary>
    /// Each field stores a combination of the flags above; 0 means no mode is unlocked.
    /// </summary>
    public UserProfile.ETournamentMode TournamentModesUnlocked;
    public UserProfile.EEnduranceMode EnduranceModesUnlocked;

    /// <summary>
    /// Best result for one tournament cup at one difficulty. The copy constructor sets its own
    /// three fields and then passes the source to the inherited PlayerItem.Update.
    /// </summary>
    public class CupTournamentData : PlayerItem
    {
        public string CupId;
        public int BestPosition;
        public UserProfile.ETournamentMode Difficulty;

        public CupTournamentData()
        {
        }

        public CupTournamentData(CupTournamentData other)
        {
            CupId = other.CupId;
            BestPosition = other.BestPosition;
            Difficulty = other.Difficulty;
            Update(other);
        }

        public CupTournamentData(string cupId, UserProfile.ETournamentMode difficulty)
        {
            CupId = cupId;
            Difficulty = difficulty;
        }
    }

    /// <summary>
    /// Best result for one endurance difficulty. The copy constructor copies the position and
    /// difficulty, then passes the source to the inherited PlayerItem.Update.
    /// </summary>
    public class EnduranceData : PlayerItem
    {
        public int BestPosition;
        public UserProfile.EEnduranceMode Difficulty;

        public EnduranceData()
        {
        }

        public EnduranceData(EnduranceData other)
        {
            BestPosition = other.BestPosition;
            Difficulty = other.Difficulty;
            Update(other);
        }

        public EnduranceData(UserProfile.EEnduranceMode difficulty)
        {
            Difficulty = difficulty;
        }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Builds a first-run profile. The language and speed unit come from UserProfilePersistence
    /// helpers, so the "en" initializer of SelectedLanguage is overwritten here. Ghosts start
    /// enabled with the Friends filter, speech starts on and the classic tune starts off.
    /// </summary>
    public UserProfile()
    {
        UnlockedCarModels = new List<string>();
        TournamentCups = new List<CupTournamentData>();
        Endurances = new List<EnduranceData>();

        CurrentLiveTrialsData = new LiveTrialsData();
        GoldTrophyCount = 0;

        CampaignSlots = new List<CampaignData>();
        // This single slot makes CurrentCampaignSlot 0 valid; without it CurrentCampaignData would
        // be null and every forwarding property would throw.
        CampaignSlots.Add(new CampaignData());

        TelemetryData = new ProfileTelemetryData();

        SelectedLanguage = UserProfilePersistence.GetSystemLanguageAsGameLanguage();

        FavoriteSpeedUnity = UserProfilePersistence.GetSpeedUnit();

        SpeechOn = true;
        ClassicTuneOn = false;

        //Should be in the ctr to prevent persistency issues
        ShouldDoSocialLogin = true;

		MachineDataList = new List<MachineDataInfo>();
		// MachineDataInfo's constructor reads the static MachineId and System* fields at this
		// moment, so values set afterwards are not stored in this entry.
		MachineDataList.Add(new MachineDataInfo());

		GhostEnabled = true;
		GhostFilter = Branevia.HorizonChase.Replay.Platform.EOnlineUserFilter.Friends;

		CarsDriven = new List<string>();
		ConsecutiveFirstPlace = 0;
		TotalKmDriven = 0;
    }

    /// <summary>
    /// Field initializers have already created CloudData, SeasonDataList,
    /// ExtraCampaignSaveDataList, RookieModeUserData and TelemetryData before this body runs, so a
    /// null source member leaves that fresh default in place.
    /// </summary>
    public UserProfile(UserProfile p_other)
    {
		if (p_other.RookieModeUserData != null)
		{
			// Assigned by reference, so both profiles share one RookieModeData object and its
			// counters.
			RookieModeUserData = p_other.RookieModeUserData;
		}

		if (p_other.SeasonDataList != null)
	    {
		    foreach (var seasonData in p_other.SeasonDataList)
		    {
			    SeasonDataList.Add(new SeasonData(seasonData));
		    }
	    }

		if (p_other.ExtraCampaignSaveDataList != null)
	    {
		    foreach (var extraCampaignSaveData in p_other.ExtraCampaignSaveDataList)
		    {
			    ExtraCampaignSaveDataList.Add(new ExtraCampaignSaveData(extraCampaignSaveData));
		    }
	    }

		// Copied through its own copy constructor only when the source has one; otherwise the
		// default from the field initializer stays.
		if (p_other.CloudData != null)
		{
			CloudData = new BraneviaCloudData(p_other.CloudData);
		}

		internalUniqueUserID = p_other.internalUniqueUserID;

		CurrentCampaignSlot = p_other.CurrentCampaignSlot;

	    UserProfileVersion = p_other.UserProfileVersion;

        RevisionNumber = p_other.RevisionNumber;
        LastSyncRevisionNumber = p_other.LastSyncRevisionNumber;

        IsDemoRetail = p_other.IsDemoRetail;
		HasSeenDemoVideo = p_other.HasSeenDemoVideo;

        // Shared by reference with the source, unlike the tournament and endurance lists, which
        // are rebuilt below.
        CurrentLiveTrialsData = p_other.CurrentLiveTrialsData;
        LiveTrialsModeUnlocked = p_other.LiveTrialsModeUnlocked;
        GoldTrophyCount = p_other.GoldTrophyCount;

        TelemetryData = new ProfileTelemetryData(p_other.TelemetryData);

        SystemLanguageSet = p_other.SystemLanguageSet;

        // CampaignSlots, MachineDataList, UnlockedCarModels, TournamentCups and Endurances are
        // read without null checks, so the source must have all of them.
        CampaignSlots = new List<CampaignData>();
        foreach (CampaignData slot in p_other.CampaignSlots)
        {
            CampaignSlots.Add(new CampaignData(slot));
        }

		MachineDataList = new List<MachineDataInfo>();
		foreach (var data in p_other.MachineDataList)
		{
			MachineDataList.Add(new MachineDataInfo(data));
		}

        // A new list over the same strings; strings cannot change, so the two lists are
        // independent.
        UnlockedCarModels = new List<string>(p_other.UnlockedCarModels);

        TournamentCups = new List<CupTournamentData>();
        foreach (var cup in p_other.TournamentCups)
        {
            TournamentCups.Add(new CupTournamentData(cup));
        }

        Endurances = new List<EnduranceData>();
        foreach (var endurance in p_other.Endurances)
        {
            Endurances.Add(new EnduranceData(endurance));
        }

        FavoriteSpeedUnity = p_other.FavoriteSpeedUnity;

        SelectedLanguage = p_other.SelectedLanguage;

        SpeechOn = p_other.SpeechOn;
        ClassicTuneOn = p_other.ClassicTuneOn;

        UnlockedFullGame = p_other.UnlockedFullGame;
        ShouldDoSocialLogin = p_other.ShouldDoSocialLogin;

        TournamentModesUnlocked = p_other.TournamentModesUnlocked;
        EnduranceModesUnlocked = p_other.EnduranceModesUnlocked;

        HasSeenAccelerationTutorial = p_other.HasSeenAccelerationTutorial;
        HasSeenBrakeTutorial = p_other.HasSeenBrakeTutorial;
        HasSeenNitroTutorial = p_other.HasSeenNitroTutorial;
        HasSeenScoreTutorial = p_other.HasSeenScoreTutorial;

        HasSeenTrophyTutorial = p_other.HasSeenTrophyTutorial;
        HasSeenBonusRaceTutorial = p_other.HasSeenBonusRaceTutorial;
        HasSeenSpecialWhatIsNew = p_other.HasSeenSpecialWhatIsNew;
        HasSeenSpecialUnlockAnimation = p_other.HasSeenSpecialUnlockAnimation;

        GhostEnabled = p_other.GhostEnabled;
        GhostFilter = p_other.GhostFilter;

        // Shares the source's list, so a car added through either profile appears in both.
        CarsDriven = p_other.CarsDriven;
        ConsecutiveFirstPlace = p_other.ConsecutiveFirstPlace;
        TotalKmDriven = p_other.TotalKmDriven;

		// Copied only when present; otherwise it stays null.
		if (p_other.CurrentEnduranceData != null)
		{
			CurrentEnduranceData = new Branevia.HorizonChase.Model.Game.EnduranceGameModeData.EnduranceProgressionData(p_other.CurrentEnduranceData);
		}
    }

    #endregion

    #region Getters

    /// <summary>
    /// Returns the first entry whose Id matches. If there is none, it creates an entry with only Id
    /// set, appends it and returns it, so later calls return that same object.
    /// </summary>
    public ExtraCampaignSaveData GetExtraCampaignSaveData(ExtraCampaign extraCampaign)
	{
		ExtraCampaignSaveData data = ExtraCampaignSaveDataList.Find(x => x.Id == extraCampaign.Id);

		if (data == null)
		{
			data = new ExtraCampaignSaveData {Id = extraCampaign.Id};

			ExtraCampaignSaveDataList.Add(data);

			return data;
		}

		return data;
	}

	/// <summary>
	/// Returns null while no live trials season instance exists. Otherwise it finds the entry for
	/// the season's id or appends a new one, so each season id gets a single entry through this
	/// path.
	/// </summary>
	public SeasonData GetCurrentSeasonData()
	{
		if (Branevia.HorizonChase.LiveTrials.LiveTrialsSeason.Instance != null)
		{
			SeasonData data = SeasonDataList.Find(x => x.Id == Branevia.HorizonChase.LiveTrials.LiveTrialsSeason.Instance.SeasonId);

			if (data == null)
			{
				data = new SeasonData();
				data.Id = Branevia.HorizonChase.LiveTrials.LiveTrialsSeason.Instance.SeasonId;

				SeasonDataList.Add(data);

				return data;
			}

			return data;
		}

		return null;
	}

    #endregion

    #region Core Properties

    /// <summary>
    /// Returns null when the list is null or the index is out of range; for example,
    /// CurrentCampaignSlot 1 with a single slot gives null.
    /// </summary>
    public CampaignData CurrentCampaignData
    {
        get
        {
            if (CampaignSlots == null || CurrentCampaignSlot < 0 || CurrentCampaignSlot >= CampaignSlots.Count)
            {
                return null;
            }

            return CampaignSlots[CurrentCampaignSlot];
        }
    }

    /// <summary>
    /// This property and every campaign property below it through HasFinishedFirstRace go through
    /// CurrentCampaignData without a null check, so an invalid slot makes them throw
    /// NullReferenceException. Changing CurrentCampaignSlot changes what all of them read. Setting
    /// a list replaces the slot's list reference.
    /// </summary>
    public int NumberOfTokens
    {
        get { return CurrentCampaignData.NumberOfTokens; }
        set { CurrentCampaignData.NumberOfTokens = value; }
    }

    public int TotalRaceCount
    {
        get
        {
            return CurrentCampaignData.TotalRaceCount;
        }
        set
        {
            CurrentCampaignData.TotalRaceCount = value;
        }
    }

    public float TotalRaceTime
    {
        get
        {
            return CurrentCampaignData.TotalRaceTime;
        }
        set
        {
            CurrentCampaignData.TotalRaceTime = value;
        }
    }

    public TutorialSteps Tutorial
    {
        get { return CurrentCampaignData.Tutorial; }
        set { CurrentCampaignData.Tutorial = value; }
    }

    public List<PlayerCity> Cities
    {
        get { return CurrentCampaignData.Cities; }
        set { CurrentCampaignData.Cities = value; }
    }

    public List<PlayerRace> Races
    {
        get { return CurrentCampaignData.Races; }
        set { CurrentCampaignData.Races = value; }
    }

    public List<PlayerCup> Cups
    {
        get { return CurrentCampaignData.Cups; }
        set { CurrentCampaignData.Cups = value;}
    }

    public List<PlayerUpgrade> Upgrades
    {
        get { return CurrentCampaignData.Upgrades; }
        set { CurrentCampaignData.Upgrades = value; }
    }

    public List<PlayerExtraUnlockable> ExtraUnlockables
    {
        get { return CurrentCampaignData.ExtraUnlockables; }
        set { CurrentCampaignData.ExtraUnlockables = value; }
    }

    public List<PlayerCarModel> Cars
    {
        get { return CurrentCampaignData.Cars; }
        set { CurrentCampaignData.Cars = value; }
    }

    public List<string> CongratsFinished
    {
        get { return CurrentCampaignData.CongratsFinished; }
        set { CurrentCampaignData.CongratsFinished = value; }
    }

    public List<string> CongratsCompleted
    {
        get { return CurrentCampaignData.CongratsCompleted; }
        set { CurrentCampaignData.CongratsCompleted = value; }
    }

    public List<string> CongratsPending
    {
        get { return CurrentCampaignData.CongratsPending; }
        set { CurrentCampaignData.CongratsPending = value; }
    }

    public List<string> CongratsGolden
    {
        get { return CurrentCampaignData.CongratsGolden; }
        set { CurrentCampaignData.CongratsGolden = value; }
    }

    public string LastChosenCar
    {
        get { return CurrentCampaignData.LastChosenCar; }
        set{ CurrentCampaignData.LastChosenCar = value;}
    }

    public string LastUnlockedCup
    {
        get { return CurrentCampaignData.LastUnlockedCup; }
        set { CurrentCampaignData.LastUnlockedCup = value; }
    }

    public string LastPlayedCup
    {
        get { return CurrentCampaignData.LastPlayedCup; }
        set { CurrentCampaignData.LastPlayedCup = value; }
    }

    public string LastPlayedRookieCup
    {
        get { return CurrentCampaignData.LastPlayedRookieCup; }
        set { CurrentCampaignData.LastPlayedRookieCup = value; }
    }

    public bool IsLoggedToFacebook
    {
        get { return CurrentCampaignData.IsLoggedToFacebook; }
        set { CurrentCampaignData.IsLoggedToFacebook = value; }
    }

    public bool FacebookAutoLogin
    {
        get { return CurrentCampaignData.FacebookAutoLogin; }
        set { CurrentCampaignData.FacebookAutoLogin = value; }
    }

    public bool ShownCreditsBeforeGameOver
    {
        get { return CurrentCampaignData.ShownCreditsBeforeGameOver; }
        set { CurrentCampaignData.ShownCreditsBeforeGameOver = value; }
    }

    public bool HasSeenUnlockAnimation
    {
        get { return CurrentCampaignData.HasSeenUnlockAnimation; }
        set { CurrentCampaignData.HasSeenUnlockAnimation = value; }
    }

    public bool HasPendingUpgrade
    {
        get { return CurrentCampaignData.HasPendingUpgrade; }
        set { CurrentCampaignData.HasPendingUpgrade = value; }
    }

    public bool HasPlayedTutorial
    {
        get { return CurrentCampaignData.HasPlayedTutorial; }
        set { CurrentCampaignData.HasPlayedTutorial = value; }
    }

    public bool HasFinishedFirstRace
    {
        get { return CurrentCampaignData.HasFinishedFirstRace; }
        set { CurrentCampaignData.HasFinishedFirstRace = value; }
    }
	
	/// <summary>
	/// These settings forward to MachineData, so the first read or write for a new machine id
	/// appends an entry to MachineDataList.
	/// </summary>
	public float MusicVolume
    {
	    get { return MachineData.MusicVolume; }
	    set { MachineData.MusicVolume = value; }
    }

    public float SFXVolume
    {
	    get { return MachineData.SFXVolume; }
	    set { MachineData.SFXVolume = value; }
    }

    public bool RumbleOn
    {
	    get { return MachineData.RumbleOn; }
	    set { MachineData.RumbleOn = value; }
    }

    public bool ControllerSpeakerOn
    {
	    get { return MachineData.ControllerSpeakerOn; }
	    set { MachineData.ControllerSpeakerOn = value; }
    }

    public Resolution Resolution
    {
	    get { return MachineData.Resolution; }
	    set { MachineData.Resolution = value; }
    }

    public bool Fullscreen
    {
	    get { return MachineData.Fullscreen; }
	    set { MachineData.Fullscreen = value; }
    }

    public int VSync
    {
	    get { return MachineData.VSync; }
	    set { MachineData.VSync = value; }
    }

    public int Antialiasing
    {
	    get { return MachineData.Antialiasing; }
	    set { MachineData.Antialiasing = value; }
    }

    /// <summary>
    /// Options stored for each device, identified by the MachineId captured when the entry is
    /// created.
    /// </summary>
    public class MachineDataInfo
    {
	    public string MachineId;

	    public bool RumbleOn;
	    public bool ControllerSpeakerOn;

	    public float MusicVolume;
	    public float SFXVolume;

	    public Resolution Resolution;
	    public bool Fullscreen;
	    public int VSync;
	    public int Antialiasing;

	    /// <summary>
	    /// Defaults: rumble and controller speaker on, both volumes at 0.9, and display settings
	    /// taken from the static System* values.
	    /// </summary>
	    public MachineDataInfo()
	    {
		    MachineId = UserProfile.MachineId;

		    RumbleOn = true;
		    ControllerSpeakerOn = true;

		    MusicVolume = 0.9f;
		    SFXVolume = 0.9f;

		    Resolution = SystemCurrentResolution;
		    Fullscreen = SystemFullScreen;
		    VSync = SystemVSync;
		    Antialiasing = SystemAntiAliasing;
	    }

	    public MachineDataInfo(MachineDataInfo p_other)
	    {
		    MachineId = p_other.MachineId;

		    RumbleOn = p_other.RumbleOn;
		    ControllerSpeakerOn = p_other.ControllerSpeakerOn;

		    MusicVolume = p_other.MusicVolume;
		    SFXVolume = p_other.SFXVolume;

		    Resolution = p_other.Resolution;
		    Fullscreen = p_other.Fullscreen;
		    VSync = p_other.VSync;
		    Antialiasing = p_other.Antialiasing;
	    }
    }

    /// <summary>
    /// Scans the list and returns the first entry whose MachineId equals the static MachineId under
    /// string ==, so two null ids also match. On a miss it appends a default entry built from the
    /// current statics and returns it, so repeated access returns the same entry. The list must not
    /// be null.
    /// </summary>
    public MachineDataInfo MachineData
    {
	    get
	    {
		    for (int i = 0; i < MachineDataList.Count; i++)
		    {
			    if (MachineDataList[i].MachineId == MachineId)
			    {
				    return MachineDataList[i];
			    }
		    }

		    var machineInfo = new MachineDataInfo();

		    MachineDataList.Add(machineInfo);
		    return machineInfo;
	    }
    }

    #endregion

    #region Methods

    /// <summary>
    /// These statics are shared by every profile. MachineData and MachineDataInfo's constructor
    /// read them, so the values in place at that moment are what get matched or stored.
    /// </summary>
    public static string MachineId;
	public static Resolution SystemCurrentResolution;
	public static bool SystemFullScreen;
	public static int SystemVSync;
	public static int SystemAntiAliasing;

	/// <summary>
	/// Returns a default profile. When p_profile is not null, only a copy of its telemetry is
	/// carried over; everything else starts from defaults.
	/// </summary>
	public static UserProfile CreateNewAndCopyTelemetryData(UserProfile p_profile)
    {
        UserProfile newProfile = new UserProfile();

        if (p_profile != null)
        {
            newProfile.TelemetryData = new ProfileTelemetryData(p_profile.TelemetryData);
        }

        return newProfile;
    }
	#endregion

	#region In The Making
	/// <summary>
	/// The default constructor fills this with one entry, and the copy constructor copies it entry
	/// by entry; MachineData searches it.
	/// </summary>
	public List<MachineDataInfo> MachineDataList;
	#endregion

	/// <summary>
	/// The default constructor overwrites this initializer with the system language.
	/// </summary>
	public string SelectedLanguage = "en";

	/// <summary>
	/// Set from UserProfilePersistence.GetSpeedUnit in the default constructor and copied as-is by
	/// the copy constructor.
	/// </summary>
	public SpeedConverterUtils.SpeedUnity FavoriteSpeedUnity;

	public bool SpeechOn;
    public bool ClassicTuneOn;
}
