/*
 * Keeps the game's single in-memory user profile and a per-input-user profile table, and reads and
 * writes progress, settings, tutorial flags, congratulations and telemetry counters on them.
 * Storage goes through an IUserProfilePersistenceProvider obtained in the constructor; Load and
 * LoadProfileForUser hand results back through callbacks. Save only swaps the in-memory reference,
 * and storage is written only by CommitProfile, which batches requests into one write at end of
 * frame, or by CommitProfileImmediate. Most getters and setters dereference UserProfile directly,
 * so they need a loaded profile first. Tutorial and rumble settings for local PC users are stored
 * on the PcInputUser object instead of in a profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.Player.Persistence;
using Branevia.HorizonChase.Replay.Platform;
using Branevia.HorizonChase.Input.Platform.Pc;
using Branevia.Util;
using com.branevia.platform;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.player.upgrade;
using com.branevia.retroracers.model.item.player.city;
using com.branevia.retroracers.model.item.game.extras;
using com.branevia.retroracers.model.item.player.extras;

using Branevia.HorizonChase.Telemetry.Helper;

using com.branevia.retroracers.model.item.player.race;
using com.branevia.retroracers.model.item.player.cup;
using Branevia.HorizonChase.LiveTrials;
using com.branevia.retroracers.model.item.game.race;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;

public class UserProfilePersistence
{
    /// <summary>
    /// Per-user profiles for local co-op, filled by StoreProfile from load callbacks and from
    /// OnProfileLoaded; getters treat a missing key as "not seen", "off" or zero.
    /// </summary>
    public Dictionary<IInputUser, UserProfile> ProfilesLoaded = new Dictionary<IInputUser, UserProfile>();
    /// <summary>
    /// Token count modulo 100 from the first accepted profile load, for example 1234 tokens gives
    /// 34; -1 means no profile has been loaded yet, and later loads leave it unchanged.
    /// </summary>
    protected int m_currentRemainder = -1;
    private IUserProfilePersistenceProvider m_provider;
    /// <summary>
    /// Social-login choice made through SetShouldDoSocialLogin, kept so that OnProfileLoaded can
    /// apply it to a profile that arrives later; null means no choice is pending.
    /// </summary>
    Nullable<bool> m_shouldDoSocialLogin;
    /// <summary>
    /// Non-null while an end-of-frame commit is scheduled; CommitProfile uses it to fold repeated
    /// calls within a frame into one write.
    /// </summary>
    private Coroutine _delayedCommitRoutine;

	/// <summary>
	/// Raised with the new token total after SetNumberOfTokens when notifying, and by
	/// NotifyNumberOfTokensRefresh.
	/// </summary>
	public Action<int> OnNumberOfTokensChange;
	/// <summary>
	/// Raised by IncreaseNumberOfTokens with the amount added, not with the new total.
	/// </summary>
	public Action<int> OnNumberOfTokensIncreased;

    /// <summary>
    /// Selects which of the three flags on a local PcInputUser the shared tutorial helpers read or
    /// write.
    /// </summary>
    private enum TutorialType
    {
        Accelerate,
        Brake,
        Nitro
    }

    /// <summary>
    /// Reads device and display values into UserProfile's static fields and stores the system
    /// language in _systemLanguage, which GetSpeedUnit and GetSystemLanguageAsGameLanguage use
    /// later.
    /// </summary>
    private UserProfilePersistence()
    {
        m_provider = PersistenceProviderFactory.GetPersistenceProvider();
        UserProfile.MachineId = SystemInfo.deviceUniqueIdentifier;
        UserProfile.SystemCurrentResolution = Screen.currentResolution;
        UserProfile.SystemFullScreen = Screen.fullScreen;
        UserProfile.SystemVSync = QualitySettings.vSyncCount;
        UserProfile.SystemAntiAliasing = QualitySettings.antiAliasing;
        _systemLanguage = Application.systemLanguage;
    }
    
    private string m_lastCarUnlockedId;
    /// <summary>
    /// Reading clears the stored id, so each value set here is returned only once and later reads
    /// give null until it is set again.
    /// </summary>
    public string LastCarUnlockedId
    {
        get
        {
            string lastCar = m_lastCarUnlockedId;
            m_lastCarUnlockedId = null;
            return lastCar;
        }
        set { m_lastCarUnlockedId = value; }
    }

    #region Singleton

    private static UserProfilePersistence m_instance;
    /// <summary>
    /// Creates the instance the first time it is accessed, so the provider lookup and system reads
    /// in the constructor happen at that moment.
    /// </summary>
    public static UserProfilePersistence Instance
    {
        get
        {
            if (m_instance == null)
                m_instance = new UserProfilePersistence();
            return m_instance;
        }
    }

    #endregion

    #region Language Utils

    /// <summary>
    /// Set only by the constructor; before Instance has been touched it holds the enum's default
    /// value.
    /// </summary>
    static UnityEngine.SystemLanguage _systemLanguage;

    /// <summary>
    /// Returns English in every case and does not read _systemLanguage.
    /// </summary>
    public static SystemLanguage GetSwitchSystemLanguage()
    {
        SystemLanguage lang = SystemLanguage.English;
        return lang;
    }

    #endregion

    #region Load/Save

    /// <summary>
    /// Indicates whether we are done with the initial profile load, used simply to know when to stop the load coroutine
    /// </summary>
    public bool UserProfileReady 
    {
        get
        {
            // With the platform save-data provider, readiness comes from that provider. With any
            // other provider it turns true once OnProfileLoaded has accepted a non-null profile.
            var platformPersistence = m_provider as PlatformSaveDataPersistenceProvider;
            if (platformPersistence != null)
            {
                return platformPersistence.UserProfileReady;
            }

            return _hasLoadedProfile;
        }
    }

    /// <summary>
    /// Indicates wether the logged save prover is busy preforming a task, this is important or we may get multiple concurrent request
    /// </summary>
    public bool IsBusy
    {
        get
        {
            // Only the platform save-data provider can report busy; every other provider is
            // treated as idle.
            var platformPersistence = m_provider as PlatformSaveDataPersistenceProvider;
            if (platformPersistence != null)
            {
                return platformPersistence.IsBusy;
            }

            return false;
        }
    }

    UserProfile m_profile = null;
    public UserProfile UserProfile {
        get
        {
            return m_profile;
        }
    }

    /// <summary>
    /// With the platform save-data provider, this only sets the save-data user and does not pass
    /// p_profileLoadedCallback on. A null user also drops the current profile. Other providers fall
    /// through to the plain Load, which ignores the user.
    /// </summary>
    public void Load(IInputUser user, Action<UserProfile> p_profileLoadedCallback = null)
    {
        PlatformSaveDataPersistenceProvider platformPersistence = (m_provider as PlatformSaveDataPersistenceProvider);
        if (platformPersistence != null)
        {
            if (user == null)
            {
                // Clears the profile so that callers see no profile while no save-data user is
                // set.
                m_profile = null;
            }
            // Calls PlatformSaveDataPersistenceProvider.SetSaveDataUser
            platformPersistence.SetSaveDataUser(user);
        }
        else
        {
            Load(p_profileLoadedCallback);
        }
    }

    /// <summary>
    /// The provider's result goes through OnProfileLoaded before the caller's callback, so the
    /// callback runs after the profile, the item container and the language have been updated.
    /// </summary>
    public void Load(Action<UserProfile> p_profileLoadedCallback = null)
    {
		m_provider.Load(profile => 
		{ 
			OnProfileLoaded(profile); 
			p_profileLoadedCallback.SafeCall(profile); 
		});
    }

    private bool _hasLoadedProfile = false;
	
    /// <summary>
    /// A null profile is ignored, which leaves the previous profile, the ready flag and
    /// ProfilesLoaded as they were.
    /// </summary>
    private void OnProfileLoaded(UserProfile p_profile)
    {
        if (p_profile != null)
        {
            m_profile = p_profile;
            _hasLoadedProfile = true;

            // Validation runs between two container refreshes. The first refresh builds the
            // container from the newly loaded profile; the second rebuilds it from the profile as
            // it stands after validation.
            PlayerItemContainer.Instance.UpdateContainer();

            PlayerItemValidator.Validate(true);

            PlayerItemContainer.Instance.UpdateContainer();
            
            TextLocalization.SelectLanguage(m_profile.SelectedLanguage);

            // update the currently logged state of this profile
            IInputUser user = InputHandler.Instance.CurrentSaveDataUser;
            // The profile is also recorded under the current save-data user, so per-user lookups
            // such as GetRumble find it without a separate LoadProfileForUser.
            if (user != null)
            {
                StoreProfile(user, p_profile);
            }

            // get the value the first time the profile is loaded, not when it is switched back
            if (m_currentRemainder < 0)
            {
                m_currentRemainder = p_profile.NumberOfTokens % 100;
            }
            
            // Applies a social-login choice made before any profile was available. The pending
            // value is cleared only when it differed from the profile's value and was written; an
            // equal value stays pending.
            if (m_shouldDoSocialLogin.HasValue && m_profile.ShouldDoSocialLogin != m_shouldDoSocialLogin.Value)
            {
                m_profile.ShouldDoSocialLogin = m_shouldDoSocialLogin.Value;
                CommitProfile();
                m_shouldDoSocialLogin = null;
            }
        }
    }

    /// <summary>
    /// Only replaces the in-memory reference and writes nothing to storage; most callers pass the
    /// same UserProfile object, so persisting needs CommitProfile or CommitProfileImmediate
    /// afterwards.
    /// </summary>
    public void Save(UserProfile p_profile)
    {
        m_profile = p_profile;
    }

    /// <summary>
    /// Writes to the provider at once, with no batching; OnProfileSaved refreshes the item
    /// container when the provider reports a saved profile.
    /// </summary>
    public void CommitProfileImmediate()
    {
        if (UserProfile == null)
            return;

        m_provider.Save(UserProfile, OnProfileSaved);
    }

    /// <summary>
    /// Several calls in one frame produce a single write. The first call schedules
    /// CommitProfileImmediate at end of frame, and later calls return while _delayedCommitRoutine
    /// is set.
    /// </summary>
    public void CommitProfile()
    {
        if (UserProfile == null)
            return;

        // If we already have a delayed commit routine, skip this on
        // Otherwise we wait until the end of frame to save
        if (_delayedCommitRoutine != null)
            return;

        if (UnityEngine.Application.isPlaying)
        {
            _delayedCommitRoutine = EventProxy.InvokeLater(
                new WaitForEndOfFrame(),
                () =>
                {
                    CommitProfileImmediate();
                    // The handle is cleared only after the write has been requested, so a commit
                    // requested after this point schedules a new routine.
                    _delayedCommitRoutine = null;
                }
            );
        }
        else
        {
            // If we are not playing we just save
            m_provider.Save(UserProfile, OnProfileSaved);
        }
    }

    /// <summary>
    /// Requests a load for each input player whose user has no entry yet; StoreProfile, passed as
    /// the callback, adds the entry when the provider answers.
    /// </summary>
    public void SyncProfilesLoaded()
    {
        for (int i = 0; i < InputHandler.Instance.Players.Count; i++)
        {
            // avoid loading twice the same profile
            if (!ProfilesLoaded.ContainsKey(InputHandler.Instance.Players[i].User))
            {
                LoadProfileForUser(InputHandler.Instance.Players[i].User, StoreProfile);
            }
        }
    }

    public void LoadProfileForUser(IInputUser user, Action<IInputUser, UserProfile> profileLoadedCallback)
    {
        m_provider.LoadProfileForUser(user, profileLoadedCallback);
    }

    /// <summary>
    /// Indexer assignment adds the user or replaces its earlier profile without throwing on
    /// duplicates.
    /// </summary>
    void StoreProfile(IInputUser user, UserProfile profile)
    {
        ProfilesLoaded[user] = profile;
    }

    /// <summary>
    /// If the user has no entry, TryGetValue leaves profile null and that null goes to the
    /// provider. For the current save-data user, the same profile also replaces the main in-memory
    /// profile.
    /// </summary>
    public void SaveProfileForUser(IInputUser user)
    {
        UserProfile profile;
        ProfilesLoaded.TryGetValue(user, out profile);
        m_provider.SaveProfileForUser(user, profile);

        // Update the profile of the current user
        if (user == InputHandler.Instance.CurrentSaveDataUser)
        {
            Save(profile);
        }
    }

    // Call LoadProfileForUser first
    public UserProfile GetUserProfile(IInputUser user)
    {
        UserProfile profile;
        if (ProfilesLoaded.TryGetValue(user, out profile))
        {
            return profile;
        }
        return null;
    }

    private void OnProfileSaved(UserProfile p_profile)
	{
		if (p_profile != null)
		{
			PlayerItemContainer.Instance.UpdateContainer();
		}
	}

    /// <summary>
    /// Resets the data on the main UserProfile, does NOT affect the Profiles for separate users in local co-op
    /// </summary>
    public void ResetData()
    {
        m_provider.ResetData();
        // The new profile takes over the telemetry data of the old one; it exists only in memory
        // until a commit.
        m_profile = UserProfile.CreateNewAndCopyTelemetryData(m_profile);
        PlayerItemContainer.Instance.UpdateContainer();
    }

    /// <summary>
    /// Sets the game language based on the last selected language in the UserProfile, if the user hasn't set a language previously, the locale will be set to the current one on the device's system.
    /// Make sure to call UserProfilePersistence.Instance.Load() before calling this method!
    /// </summary>
    private void SetupGameLanguage()
    {
        if (!m_profile.SystemLanguageSet)
        {
            m_profile.SelectedLanguage = GetSystemLanguageAsGameLanguage();
            m_profile.SystemLanguageSet = true;
        }

        TextLocalization.SelectLanguage(m_profile.SelectedLanguage);
    }

    /// <summary>
    /// Chooses miles per hour only when the system language is English; every other language,
    /// including the default before construction, gives kilometres per hour.
    /// </summary>
    public static SpeedConverterUtils.SpeedUnity GetSpeedUnit()
    {
        if (_systemLanguage == SystemLanguage.English)
            return SpeedConverterUtils.SpeedUnity.MilesPerHour;
        else
            return SpeedConverterUtils.SpeedUnity.KilometersPerHour;
    }


    /// <summary>
    /// Maps the captured system language to the game's language codes. Chinese and
    /// ChineseSimplified share one code, and any language not listed falls back to English.
    /// </summary>
    public static string GetSystemLanguageAsGameLanguage()
    {
        switch (_systemLanguage)
        {
            case SystemLanguage.English: return "en";
            case SystemLanguage.French: return "fr";
            case SystemLanguage.German: return "de";
            case SystemLanguage.Italian: return "it";
            case SystemLanguage.Portuguese: return "pt";
            case SystemLanguage.Spanish: return "es";
            case SystemLanguage.Russian: return "ru";
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.Chinese: return "cs";
            case SystemLanguage.ChineseTraditional: return "tw";
            case SystemLanguage.Japanese: return "jp";
            case SystemLanguage.Korean: return "kr";
            default: return "en";
        }
    }
    #endregion

    #region Player Upgrades



    /// <summary>
    /// The add helpers below skip the container refresh when p_save is false. Callers that add
    /// several items can pass false and refresh once at the end.
    /// </summary>
    public void AddPlayerRaceToUserProfile(PlayerRace p_item, bool p_save = true)
    {
	    UserProfile.Races.Add(p_item);
        
        if (p_save)
        {
            Save(UserProfile);
            PlayerItemContainer.Instance.UpdateContainer();
        }
    }

    /// <summary>
    /// Event cups do not become LastUnlockedCup and do not reset the unlock-animation flag; all
    /// other cups do both.
    /// </summary>
    public void AddPlayerCupToUserProfile(PlayerCup p_item, bool p_isEvent = false, bool p_save = true)
    {
        UserProfile.Cups.Add(p_item);
        if (!p_isEvent)
        {
            UserProfile.LastUnlockedCup = p_item.BaseGameItemId;
            UserProfile.HasSeenUnlockAnimation = false;
        }

        if (p_save)
        {
            Save(UserProfile);
            PlayerItemContainer.Instance.UpdateContainer();
        }
    }

    public void AddPlayerCityToUserProfile(PlayerCity p_item, bool p_save = true)
    {
        UserProfile.Cities.Add(p_item);
        
        if (p_save)
        {
            Save(UserProfile);
            PlayerItemContainer.Instance.UpdateContainer();
        }
    }

    /// <summary>
    /// The car goes both into the owned list and into UnlockedCarModels, so one call updates both
    /// collections.
    /// </summary>
    public void AddPlayerCarModelToUserProfile(PlayerCarModel p_item, bool p_save = true)
    {
        UserProfile.Cars.Add(p_item);
		UserProfile.UnlockedCarModels.Add(p_item.BaseGameItemId);

		if (p_save)
        {
            Save(UserProfile);
            PlayerItemContainer.Instance.UpdateContainer();
        }
    }

    /// <summary>
    /// Has no effect if the mode is already unlocked. Passing false for the animation marks it as
    /// seen up front, and the current season id is recorded when a season instance exists.
    /// </summary>
    public void UnlockLiveTrialsMode(bool showUnlockAnim = true)
    {
        if (!IsLiveTrialsModeUnlocked())
        {
            if (!showUnlockAnim)
                UserProfile.CurrentLiveTrialsData.SetUnlockAnimationAsSeen();

            if (LiveTrialsSeason.Instance != null)
            {
                UserProfile.CurrentLiveTrialsData.SeasonId = LiveTrialsSeason.Instance.SeasonId.ToString();
            }

            UserProfile.LiveTrialsModeUnlocked = true;
        }
    }

    /// <summary>
    /// Has a side effect before answering: when a season instance exists, its id is handed to
    /// CheckForNewSeason on the live-trials data.
    /// </summary>
    public bool IsLiveTrialsModeUnlocked()
    {
        if (LiveTrialsSeason.Instance != null)
        {
            UserProfile.CurrentLiveTrialsData.CheckForNewSeason(LiveTrialsSeason.Instance.SeasonId.ToString());
        }

        return UserProfile.LiveTrialsModeUnlocked;
    }

    /// <summary>
    /// Adds a race entry only when none with this id exists, so repeated calls keep one entry per
    /// race.
    /// </summary>
    public void UnlockLiveTrialsRace(string raceId)
    {
        if (!HasLiveTrialsRaceUnlocked(raceId))
        {
            UserProfile.LiveTrialsData.LiveTrialsRaceData raceData = new UserProfile.LiveTrialsData.LiveTrialsRaceData(raceId);

            UserProfile.CurrentLiveTrialsData.Races.Add(raceData);
        }
    }

    public bool HasLiveTrialsRaceUnlocked(string raceId)
    {
        return UserProfile.CurrentLiveTrialsData.Races.Any(r => r.RaceId == raceId);
    }

    /// <summary>
    /// Reads from the current season data, while unlock and best-position writes go to
    /// CurrentLiveTrialsData.
    /// </summary>
    public SeasonData.SeasonRaceData GetLiveTrialsRace(string raceId)
    {
        return UserProfile.GetCurrentSeasonData().GetRaceData(raceId);
    }

    public int GetBestPositionInLiveTrials(string raceId)
    {
        SeasonData.SeasonRaceData raceData = UserProfile.GetCurrentSeasonData().GetRaceData(raceId);
        // Zero stands for no result, for example when the race has no season data.
        return raceData == null ? 0 : raceData.BestPosition;
    }

    public void SetBestPositionInLiveTrials(string raceId, int position)
    {
        UserProfile.LiveTrialsData.LiveTrialsRaceData raceData = UserProfile.CurrentLiveTrialsData.Races.FirstOrDefault(race => race.RaceId == raceId);
        // Zero means no result yet, so the first position is taken as given; after that the
        // smaller, better position is kept, for example best 3 and new 5 stays 3.
        raceData.BestPosition = raceData.BestPosition > 0 ? Mathf.Min(raceData.BestPosition, position) : position;
    }

    /// <summary>
    /// Unlocks only cups whose config entry carries this difficulty flag. setPosition gives a new
    /// entry a best position, and together with forceNewData it also overwrites the position of an
    /// existing entry.
    /// </summary>
    public void UnlockCupForTournament(string cupId, UserProfile.ETournamentMode difficulty, bool showUnlockAnim = true, bool setPosition = false, int positionToSet = 1, bool forceNewData = false)
    {
        // Only cups whose configured difficulty flags include this difficulty can be unlocked.
        if (TournamentConfigData.Instance.CupsData.Find(x => x.CampaignCupId == cupId && (x.Difficulties & difficulty) != 0) == null)
        {
            Debug.Log("[UserProfilePersistence] Trying to Unlock unset Trounament, aborting unlock");
            return;
        }

        // Adding only when missing keeps one entry per cup and difficulty pair.
        if (!HasCupUnlockedForTournament(cupId, difficulty))
        {
            var cupData = new UserProfile.CupTournamentData(cupId, difficulty);
            if (!showUnlockAnim)
                cupData.SetUnlockAnimationAsSeen();

            if (setPosition)
                cupData.BestPosition = positionToSet;


            UserProfile.TournamentCups.Add(cupData);
        }

        // If the cup was just added, this overwrites the best position with the same value again.
        // For an existing entry it replaces the best position even when the old one was better.
        if (HasCupUnlockedForTournament(cupId, difficulty) && setPosition && forceNewData)
        {
            UserProfile.CupTournamentData cupData = UserProfile.TournamentCups.Find(
                x => x.CupId == cupId && x.Difficulty == difficulty);

            if (cupData == null)
                return;

            cupData.BestPosition = positionToSet;
        }
    }

	public bool HasUnlockedCar(CarModel model)
	{
		// Matches by item id, unlike HasCarUnlocked, which relies on the equality of
		// PlayerCarModel in List.Contains.
		return UserProfile.Cars.Exists(x => x.BaseGameItemId == model.ItemId);
	}

    public bool HasCarUnlocked(PlayerCarModel carModel)
    {
        return UserProfile.Cars.Contains(carModel);
    }

    public bool HasCupUnlocked(PlayerCup cup)
    {
        return UserProfile.Cups.Contains(cup);
    }

    /// <summary>
    /// Wraps the cup in a new PlayerCup and checks membership with List.Contains, so the result
    /// depends on how PlayerCup defines equality.
    /// </summary>
    public bool HasCupUnlocked(Cup cup)
    {
        var playerCup = new PlayerCup(cup);
        return HasCupUnlocked(playerCup);
    }

    /// <summary>
    /// Looks the cup up by id first, and the result then goes through the PlayerCup-based check.
    /// </summary>
    public bool HasCupUnlocked(string cupId)
    {
        var cup = GameItemContainer.Instance.GetGameItem<Cup>(cupId);
        return HasCupUnlocked(cup);
    }

    public bool HasRookieCupUnlocked(string cupId)
    {
        var cup = GameItemContainer.Instance.GetGameItem<Cup>(cupId);
        return HasRookieCupUnlocked(cup);
    }

    public bool HasRookieCupUnlocked(Cup cup)
    {
        return UserProfile.RookieModeUserData.HasPlayerUnlockedRookieCup(cup);
    }

    public bool HasRookieCityUnlocked(com.branevia.retroracers.model.item.game.city.City city)
    {
        return UserProfile.RookieModeUserData.HasPlayerUnlockedRookieCity(city);
    }

    public PlayerCup GetRookieCup(string cupId)
    {
        return UserProfile.RookieModeUserData.Cups.Find(x => x.BaseGameItemId == cupId);
    }

    public PlayerCity GetRookieCity(string cityId)
    {
        return UserProfile.RookieModeUserData.Cities.Find(x => x.BaseGameItemId == cityId);
    }

    public bool HasCupUnlockedForTournament(string cupId, UserProfile.ETournamentMode difficulty)
    {
        return UserProfile.TournamentCups.Any(tournamentCup => tournamentCup.CupId == cupId && tournamentCup.Difficulty == difficulty);
    }

    /// <summary>
    /// Zero means this cup and difficulty have no entry.
    /// </summary>
    public int GetBestPositionInTournament(string cupId, UserProfile.ETournamentMode difficulty)
    {
        UserProfile.CupTournamentData cup = UserProfile.TournamentCups.FirstOrDefault(cup1 => cup1.CupId == cupId && cup1.Difficulty == difficulty);
        return cup == null ? 0 : cup.BestPosition;
    }

    /// <summary>
    /// Unlocks first, so an unlocked cup has an entry to update; a cup without this difficulty in
    /// the config gets no entry, and Find then returns null.
    /// </summary>
    public void UpdateBestPositionInTournament(string cupId, UserProfile.ETournamentMode difficulty, int position)
    {
        UnlockCupForTournament(cupId, difficulty);
        UserProfile.CupTournamentData cup = UserProfile.TournamentCups.Find(c => c.CupId == cupId && c.Difficulty == difficulty);
        // Same rule as for live trials: zero takes the new position; otherwise the minimum is
        // kept, for example best 2 and new 1 gives 1.
        cup.BestPosition = cup.BestPosition > 0 ? Mathf.Min(cup.BestPosition, position) : position;
    }

    /// <summary>
    /// Counts first places for this difficulty against the cups configured with this flag. For
    /// example, 4 golds against 5 configured cups gives false; with no configured cups the total is
    /// 0 and the result is true.
    /// </summary>
    public bool HasAllGoldInTournament(UserProfile.ETournamentMode difficulty)
    {
        int completed = UserProfile.TournamentCups.Count(c => c.Difficulty == difficulty && c.BestPosition == 1);
        int total = TournamentConfigData.Instance.CupsData.Count(c => (c.Difficulties & difficulty) != 0);
        return completed >= total;
    }

    public int GetNumberOfGoldInTournament(UserProfile.ETournamentMode difficulty)
    {
        int completed = UserProfile.TournamentCups.Count(c => c.Difficulty == difficulty && c.BestPosition == 1);
        return completed;
    }

    /// <summary>
    /// The Easy, Medium and Hard variants differ only in the mode they compare: Races12, Races36
    /// and RacesAll. Each counts first places against the configured endurance entries for that
    /// mode.
    /// </summary>
    public bool HasAllGoldInEnduranceEasy()
    {
        int completed = UserProfile.Endurances.Where(c => c.Difficulty == UserProfile.EEnduranceMode.Races12 && c.BestPosition == 1).ToList().Count;
        int total = EnduranceConfigData.Instance.EndurancesData.Where(c => c.Difficulty == UserProfile.EEnduranceMode.Races12).ToList().Count;
        return completed >= total;
    }
    
    public bool HasAllGoldInEnduranceMedium()
    {
        int completed = UserProfile.Endurances.Where(c => c.Difficulty == UserProfile.EEnduranceMode.Races36 && c.BestPosition == 1).ToList().Count;
        int total = EnduranceConfigData.Instance.EndurancesData.Where(c => c.Difficulty == UserProfile.EEnduranceMode.Races36).ToList().Count;
        return completed >= total;
    }

    public bool HasAllGoldInEnduranceHard()
    {
        int completed = UserProfile.Endurances.Where(c => c.Difficulty == UserProfile.EEnduranceMode.RacesAll && c.BestPosition == 1).ToList().Count;
        int total = EnduranceConfigData.Instance.EndurancesData.Where(c => c.Difficulty == UserProfile.EEnduranceMode.RacesAll).ToList().Count;
        return completed >= total;
    }

    public int GetBestPositionInEndurance(UserProfile.EEnduranceMode difficulty)
    {
        // Takes the first entry for the mode, and zero means none exists.
        UserProfile.EnduranceData data = UserProfile.Endurances.FirstOrDefault(cup => cup.Difficulty == difficulty);
        return data == null ? 0 : data.BestPosition;
    }

    /// <summary>
    /// Overwrites the stored position unconditionally, without the keep-the-better rule used for
    /// tournaments, and has no effect when the mode has no entry.
    /// </summary>
    public void SetBestPositionInEndurance(UserProfile.EEnduranceMode difficulty, int position)
    {
        UserProfile.EnduranceData data = UserProfile.Endurances.FirstOrDefault(cup => cup.Difficulty == difficulty);
        if (data != null) 
            data.BestPosition = position;
    }

    public bool HasUnlockedUpgradeById(string upgradeId)
    {
        return !(UserProfile.Upgrades.Find(x => x.BaseGameItemId == upgradeId) == null);
    }

	public bool HasPlayerRaceItem(string id)
	{
		return !(UserProfile.Races.Find(x => x.BaseGameItemId == id) == null);
	}

	public bool HasSeenDemoVideo()
    {
        return UserProfile.HasSeenDemoVideo;
    }

	public void SetHasSeenDemoVideo()
    {
        UserProfile.HasSeenDemoVideo = true;
    }

    public bool HasSeenScoreTutorial()
    {
        return UserProfile.HasSeenScoreTutorial;
    }

    /// <summary>
    /// The seen-flag setters from here on only call Save, so the flag reaches storage with the next
    /// commit.
    /// </summary>
    public void SetHasSeenScoreTutorial(bool p_value)
    {
        UserProfile.HasSeenScoreTutorial = p_value;

        Save(UserProfile);
    }

    public bool HasSeenTrophyTutorial()
    {
        return UserProfile.HasSeenTrophyTutorial;
    }

    public void SetHasSeenTrophyTutorial(bool p_value)
    {
        UserProfile.HasSeenTrophyTutorial = p_value;

        Save(UserProfile);
    }

    public bool HasSeenBonusRaceTutorial()
    {
        return UserProfile.HasSeenBonusRaceTutorial;
    }

    public void SetHasSeenBonusRaceTutorial(bool p_value)
    {
        UserProfile.HasSeenBonusRaceTutorial = p_value;

        Save(UserProfile);
    }

    public void SetHasSeenSpecialWhatIsNew(bool p_value)
    {
        UserProfile.HasSeenSpecialWhatIsNew = p_value;

        Save(UserProfile);
    }

    public void SetHasSeenSpecialUnlockAnimation(bool p_value)
    {
        UserProfile.HasSeenSpecialUnlockAnimation = p_value;

        Save(UserProfile);
    }

    /// <summary>
    /// If no race matches, Find returns null and Remove of null changes nothing; RemoveCar behaves
    /// the same.
    /// </summary>
    public void RemoveRaceItem(string id)
	{
		var race = UserProfile.Races.Find(x => x.BaseGameItemId == id);
		UserProfile.Races.Remove(race);
	}

	public void RemoveCar(string id)
	{
		PlayerCarModel car = UserProfile.Cars.Find(x => x.BaseGameItemId == id);
		UserProfile.Cars.Remove(car);
	}

	/// <summary>
	/// Replaces the best position without comparing it to the stored one; unknown ids are ignored.
	/// </summary>
	public void UpdateRacePosition(string id, int position)
	{
		PlayerRace race = UserProfile.Races.Find(x => x.BaseGameItemId == id);
		if (race != null)
		{
			race.BestPosition = position;
		}
	}
	
	public PlayerRace GetPlayerRace(string id)
	{
		return UserProfile.Races.Find(x => x.BaseGameItemId == id);
	}

    #region Upgrade stuffs

    #endregion
    /// <summary>
    /// True only for an owned upgrade whose unlock animation has not been seen; an upgrade the
    /// player doesn't own is never highlighted.
    /// </summary>
    public bool HasToHighlightUpgrade(string upgradeId)
    {
        PlayerUpgrade upgrade = UserProfile.Upgrades.Find(x => x.BaseGameItemId == upgradeId);
        if(upgrade != null)
                return !upgrade.HasSeenUnlockAnimation();
		return false;
    }

    public void SetUpgradeAsHighlighted(string upgradeId)
    {
        PlayerUpgrade upgrade = UserProfile.Upgrades.Find(x => x.BaseGameItemId == upgradeId);
        if (upgrade != null)
            upgrade.SetUnlockAnimationAsSeen();
    }

    // Used when player buys an upgrade in shop
    public void AddPlayerUpgradeToUserProfile(PlayerUpgrade playerUpgrade, bool p_save = true)
    {
        // Buying an upgrade also clears the pending-upgrade flag, even when p_save is false.
        UserProfile.Upgrades.Add(playerUpgrade);
        UserProfile.HasPendingUpgrade = false;
        
        if (p_save)
        {
            Save(UserProfile);
            PlayerItemContainer.Instance.UpdateContainer();
        }
    }
    
    public void AddPlayerExtraUnlockableToUserProfile(PlayerExtraUnlockable playerExtra, bool p_save = true)
    {
        UserProfile.ExtraUnlockables.Add(playerExtra);

        if (p_save)
        {
            Save(UserProfile);
            PlayerItemContainer.Instance.UpdateContainer();
        }
    }

    public void RemoveUpgrade(PlayerUpgrade playerUpgrade, bool save = true)
    {
        UserProfile.Upgrades.Remove(playerUpgrade);

        if (save)
        {
            Save(UserProfile);
            PlayerItemContainer.Instance.UpdateContainer();
        }
    }

    /// <summary>
    /// Unlike the add helpers, this always refreshes the container and has no flag to skip that.
    /// </summary>
    public void RemoveCupFromUserProfile(PlayerCup p_cup)
    {
        UserProfile.Cups.Remove(p_cup);

        Save(UserProfile);
        PlayerItemContainer.Instance.UpdateContainer();
    }

    public PlayerCup GetPlayerCup(string p_cupId)
    {
        return UserProfile.Cups.Find(a => a.BaseGameItemId == p_cupId);
    }

    public PlayerCarModel GetPlayerCar(string carId)
    {
        return UserProfile.Cars.Find(x => x.BaseGameItemId == carId);
    }

	/// <summary>
	/// Returns the profile's own list, so changes to it change the profile directly;
	/// GetAllPlayerCars and GetAllPlayerRaces do the same.
	/// </summary>
	public List<PlayerCup> GetAllPlayerCups()
	{
		return UserProfile.Cups;
	}

    public PlayerCity GetPlayerCity(string cityId)
    {
        return UserProfile.Cities.Find(x => x.BaseGameItemId == cityId);
    }

    public List<PlayerCarModel> GetAllPlayerCars()
    {
        return UserProfile.Cars;
    }

    public List<PlayerRace> GetAllPlayerRaces()
    {
        return UserProfile.Races;
    }
    #endregion

    #region Tutorial Data

    // Has seen all tutorials
    public bool HasSeenAllInputTutorials(IInputUser user)
    {

        return ProfilesLoaded.ContainsKey(user) &&
               ProfilesLoaded[user].HasSeenAccelerationTutorial &&
               ProfilesLoaded[user].HasSeenBrakeTutorial &&
               ProfilesLoaded[user].HasSeenNitroTutorial;
    }

    // Acceleration
    public bool HasSeenAccelerationTutorial(IInputUser user)
    {
        bool isLocal;
        // A local PC user answers from the flags stored on the input user. Any other user answers
        // from ProfilesLoaded, and a missing entry counts as not seen.
        bool accelerationSeen = HasSeenTutorialPcLocalUser(user, TutorialType.Accelerate, out isLocal);
        if (isLocal)
        {
            return accelerationSeen;
        }
        return ProfilesLoaded.ContainsKey(user) && ProfilesLoaded[user].HasSeenAccelerationTutorial;
    }

    public void SetHasSeenAccelerationTutorial(IInputUser user, bool value)
    {
        
        bool isLocal;
        // For a local PC user the flag is stored on the input user and the profile is not touched.
        // Other users are updated only when they have a stored profile, which is then written
        // through SaveProfileForUser.
        SetHasSeenTutorialPcLocalUser(user, TutorialType.Accelerate, value, out isLocal);
        if (isLocal)
        {
            return;
        }

        UserProfile p;
        if (ProfilesLoaded.TryGetValue(user, out p))
        {
            ProfilesLoaded[user].HasSeenAccelerationTutorial = value;

            SaveProfileForUser(user);
        }
    }
    

    // break
    public bool HasSeenBrakeTutorial(IInputUser user)
    {
        bool isLocal;
        bool brakeSeen = HasSeenTutorialPcLocalUser(user, TutorialType.Brake, out isLocal);
        if (isLocal)
        {
            return brakeSeen;
        }
        return ProfilesLoaded.ContainsKey(user) && ProfilesLoaded[user].HasSeenBrakeTutorial;
    }

    public void SetHasSeenBrakeTutorial(IInputUser user, bool value)
    {
        bool isLocal;
        SetHasSeenTutorialPcLocalUser(user, TutorialType.Brake, value, out isLocal);
        if (isLocal)
        {
            return;
        }

        UserProfile p;
        if (ProfilesLoaded.TryGetValue(user, out p))
        {
            ProfilesLoaded[user].HasSeenBrakeTutorial = value;

            SaveProfileForUser(user);
        }
    }
    

    // nitro
    public bool HasSeenNitroTutorial(IInputUser user)
    {
        bool isLocal;
        bool nitroSeen = HasSeenTutorialPcLocalUser(user, TutorialType.Nitro, out isLocal);
        if (isLocal)
        {
            return nitroSeen;
        }
        return ProfilesLoaded.ContainsKey(user) && ProfilesLoaded[user].HasSeenNitroTutorial;
    }

    public void SetHasSeenNitroTutorial(IInputUser user, bool value)
    {
        bool isLocal;
        SetHasSeenTutorialPcLocalUser(user, TutorialType.Nitro, value, out isLocal);
        if (isLocal)
        {
            return;
        }

        UserProfile p;
        if (ProfilesLoaded.TryGetValue(user, out p))
        {
            ProfilesLoaded[user].HasSeenNitroTutorial = value;

            SaveProfileForUser(user);
        }
    }
    

    /// <summary>
    /// isLocal is true only for a PcInputUser whose IsSteamUser is false. In every other case the
    /// method returns false with isLocal false, so callers fall back to the profile.
    /// </summary>
    private bool HasSeenTutorialPcLocalUser(IInputUser user, TutorialType type, out bool isLocal)
    {
        PcInputUser pcUser = user as PcInputUser;
        isLocal = false;
        if (pcUser != null && !pcUser.IsSteamUser)  // local profile
        {
            isLocal = true;
            switch (type)
            {
                case TutorialType.Accelerate:
                    return pcUser.HasSeenAccelerationTutorial();
                case TutorialType.Brake:
                    return pcUser.HasSeenBrakeTutorial();
                case TutorialType.Nitro:
                    return pcUser.HasSeenNitroTutorial();
            }
        }
        return false;
    }

    private void SetHasSeenTutorialPcLocalUser(IInputUser user, TutorialType type, bool value, out bool isLocal)
    {
        PcInputUser pcUser = user as PcInputUser;
        isLocal = false;
        
        if (pcUser != null && !pcUser.IsSteamUser)  // local profile
        {
			isLocal = true;
            switch (type)
            {
                case TutorialType.Accelerate:
                    pcUser.SetAccelerationTutorialAsSeen(value);
                    break;
                case TutorialType.Brake:
                    pcUser.SetBrakeTutorialAsSeen(value);
                    break;
                case TutorialType.Nitro:
                    pcUser.SetNitroTutorialAsSeen(value);
                    break;
            }
        }

        // Asks the PC platform to save its users whenever the platform is a PcInputPlatform,
        // including calls for users that are not local.
        PcInputPlatform platform = InputHandler.Instance.Platform as PcInputPlatform;
        if (platform != null)
        {
            platform.SaveUsers();
        }

    }
    #endregion

    public void SetHasPlayedTutorial(bool p_value)
    {
        UserProfile.HasPlayedTutorial = p_value;

        Save(UserProfile);
    }

    #region Favorites & Unity

    public void SetFavoriteSpeedUnity(SpeedConverterUtils.SpeedUnity p_unity)
    {
        UserProfile.FavoriteSpeedUnity = p_unity;

        Save(UserProfile);
    }
    #endregion

    #region Data

    // Cars driven
    public void AddCarDriven(IInputUser user, string carId)
    {
        // Users without a loaded profile are ignored, and a car id already in the list is neither
        // added again nor saved.
        UserProfile p;
        if (ProfilesLoaded.TryGetValue(user, out p))
        {
            if (!p.CarsDriven.Contains(carId))
            {
                p.CarsDriven.Add(carId);
                SaveProfileForUser(user);
            }
        }
    }
    /// <summary>
    /// Returns the profile's live list, or null when the user has no profile; callers must handle
    /// null.
    /// </summary>
    public List<string> GetCarsDriven(IInputUser user)
    {
        UserProfile p;
        if (ProfilesLoaded.TryGetValue(user, out p))
        {
            return p.CarsDriven;
        }
        return null;
    }

    // Consecutive first place
    public void AddConsecutiveFirstPlace(IInputUser user, int value)
    {
        UserProfile p;
        if (ProfilesLoaded.TryGetValue(user, out p))
        {
            // Adds value to the running count, and ResetConsecutiveFirstPlace sets it back to
            // zero.
            p.ConsecutiveFirstPlace += value;
            SaveProfileForUser(user);
        }
    }

    public void ResetConsecutiveFirstPlace(IInputUser user)
    {
        UserProfile p;
        if (ProfilesLoaded.TryGetValue(user, out p))
        {
            ProfilesLoaded[user].ConsecutiveFirstPlace = 0;
            SaveProfileForUser(user);
        }
    }

    /// <summary>
    /// Zero is also the answer when the user has no loaded profile, as with GetKmDriven.
    /// </summary>
    public int GetConsecutiveFirstPlace(IInputUser user)
    {
        if (ProfilesLoaded.ContainsKey(user))
        {
            return ProfilesLoaded[user].ConsecutiveFirstPlace;
        }

        return 0;
    }

    // Kilometer driven
    public void ResetKmDriven(IInputUser user)
    {
        UserProfile p;
        if (ProfilesLoaded.TryGetValue(user, out p))
        {
            p.TotalKmDriven = 0;
            SaveProfileForUser(user);
        }
    }

    public void AddKmDriven(IInputUser user, float value)
    {
        UserProfile p;
        if (ProfilesLoaded.TryGetValue(user, out p))
        {
            p.TotalKmDriven += value;
            SaveProfileForUser(user);
        }
    }

    public float GetKmDriven(IInputUser user)
    {
        if (ProfilesLoaded.ContainsKey(user))
        {
            return ProfilesLoaded[user].TotalKmDriven;
        }

        return 0;
    }
    #endregion

    #region Settings

    #region Social

    /// <summary>
    /// Turning the login flag on also turns auto-login on; turning it off leaves auto-login
    /// unchanged. An unchanged value returns before Save.
    /// </summary>
    public void SetLoggedToFacebook(bool p_value)
    {
        if (UserProfile.IsLoggedToFacebook == p_value)
            return;

        UserProfile.IsLoggedToFacebook = p_value;
        if (p_value)
            UserProfile.FacebookAutoLogin = true;

        Save(UserProfile);
    }

    public void SetFacebookAutoLogin(bool p_value)
    {
        if (UserProfile.FacebookAutoLogin == p_value)
            return;

        UserProfile.FacebookAutoLogin = p_value;

        Save(UserProfile);
    }
    #endregion

    #region Audio
    /// <summary>
    /// The audio setters below return early on an unchanged value; the float volumes are compared
    /// with exact equality.
    /// </summary>
    public void SetMusic(float p_value)
    {
        if (UserProfile.MusicVolume == p_value)
            return;

        UserProfile.MusicVolume = p_value;

        Save(UserProfile);
    }

    public void SetSFX(float p_value)
    {
        if (UserProfile.SFXVolume == p_value)
            return;

        UserProfile.SFXVolume = p_value;

        Save(UserProfile);
    }

    public void SetSpeech(bool p_value)
    {
        if (UserProfile.SpeechOn == p_value)
            return;

        UserProfile.SpeechOn = p_value;

        Save(UserProfile);
    }
    #endregion

    #region Controller

    /// <summary>
    /// Local PC users read the rumble setting stored on the input user; any other user reads the
    /// profile, and a missing profile means off.
    /// </summary>
    public bool GetRumble(IInputUser user)
    {
        PcInputUser pcUser = user as PcInputUser;
        if (pcUser != null && !pcUser.IsSteamUser)
        {
            return pcUser.IsRumbleEnabled();
        }
        return ProfilesLoaded.ContainsKey(user) && ProfilesLoaded[user].RumbleOn;
    }

    /// <summary>
    /// Local PC users keep the setting on the input user, with no profile write. Others are written
    /// through SaveProfileForUser only when the value changes.
    /// </summary>
    public void SetRumble(IInputUser user, bool p_value)
    {
        PcInputUser pcUser = user as PcInputUser;
        if (pcUser != null && !pcUser.IsSteamUser)
        {
            pcUser.SetRumbleEnabled(p_value);
            return;
        }

        UserProfile p;
        if (ProfilesLoaded.TryGetValue(user, out p))
        {
            if (ProfilesLoaded[user].RumbleOn == p_value)
                return;

            ProfilesLoaded[user].RumbleOn = p_value;
            SaveProfileForUser(user);
        }
    }

    /// <summary>
    /// Stored only in the per-user profile; there is no local PC path, and a missing profile means
    /// off.
    /// </summary>
    public bool GetControllerSpeakerOn(IInputUser user)
    {
        return ProfilesLoaded.ContainsKey(user) && ProfilesLoaded[user].ControllerSpeakerOn;
    }

    public void SetControllerSpeakerOn(IInputUser user, bool p_value)
    {
        UserProfile p;
        if (ProfilesLoaded.TryGetValue(user, out p))
        {
            if (ProfilesLoaded[user].ControllerSpeakerOn == p_value)
                return;

            ProfilesLoaded[user].ControllerSpeakerOn = p_value;
            SaveProfileForUser(user);
        }
    }

    #endregion

    #region Language
    public string GetSelectedLanguage()
    {
        return UserProfile.SelectedLanguage;
    }

    public void SetSelectedLanguage(string p_language)
    {
        UserProfile.SelectedLanguage = p_language;

        Save(UserProfile);
    }
    #endregion

    #region MODIFIERS

    public void SetClassicTuneOn(bool p_value)
    {
        if (UserProfile.ClassicTuneOn == p_value)
            return;

        UserProfile.ClassicTuneOn = p_value;
        Save(UserProfile);
    }
    #endregion
    #endregion

    /// <summary>
    /// Sets to false to prevent player from spending 10 tokens in the first upgrade & new car
    /// </summary>
    public void SetHasFinishedFirstRace(bool p_value)
    {
        if (UserProfile.HasFinishedFirstRace != p_value)
        {
            UserProfile.HasFinishedFirstRace = p_value;
            Save(UserProfile);
        }
    }

    #region Tokens

    /// <summary>
    /// Sets the UserProfile's number of tokens and saves the profile
    /// </summary>
    internal void SetNumberOfTokens(int p_numberOfTokens, bool p_notify = true)
    {
		UserProfile.NumberOfTokens = p_numberOfTokens;
        
        Save(m_profile);

        if(p_notify)
			OnNumberOfTokensChange.SafeCall(p_numberOfTokens);
    }

    internal void NotifyNumberOfTokensRefresh()
    {
		OnNumberOfTokensChange.SafeCall(UserProfile.NumberOfTokens);
    }

    /// <summary>
    /// Increases the UserProfile's number of tokens and saves the profile
    /// </summary>
    internal void IncreaseNumberOfTokens(int p_numberOfTokensToAdd)
    {
        // Two events fire in order. For example, 40 tokens plus 10 raises OnNumberOfTokensChange
        // with 50, then OnNumberOfTokensIncreased with 10.
        SetNumberOfTokens(UserProfile.NumberOfTokens + p_numberOfTokensToAdd);
		OnNumberOfTokensIncreased.SafeCall(p_numberOfTokensToAdd);
    }
    #endregion

    #region Pending Upgrade

    internal void SetSeenUnlockAnimation()
    {
        UserProfile.HasSeenUnlockAnimation = true;
        
        Save(m_profile);
    }

    /// <summary>
    /// p_save false skips Save.
    /// </summary>
    internal void SetPendingUpgrade(bool p_value, bool p_save = true)
    {
        UserProfile.HasPendingUpgrade = p_value;

        if (p_save)
        {
            Save(m_profile);
        }
    }
    #endregion
    
    #region Congrats

    /// <summary>
    /// Handles three tiers in order: finished, gold and pro. Each tier's telemetry fires only the
    /// first time, because the Has check runs before the matching Add records the cup. Finishing
    /// and pro completion also queue a congratulations screen unless the cup id contains "ev_";
    /// gold does not queue one.
    /// </summary>
    public void UpdateCongratulations(string p_cupId)
    {
        var cup = GameItemContainer.Instance.GetGameItem<Cup>(p_cupId);
        if (cup == null)
            return;

        if (GameCompletionUtils.HasFinishedCup(cup))
        {
            if (!HasFinishedCupCongrats(p_cupId))
            {
                if (!p_cupId.Contains("ev_"))
                    AddPendingCongrats(p_cupId);

                var playerCup = PlayerItemContainer.Instance.GetPlayerItem<PlayerCup>(cup.ItemId);
                if (playerCup != null)
                {
                    TelemetryManager.DispatchCupCompleted(TelemetryCompletionType.Completed, playerCup.BaseGameItemId, playerCup.TimesRaced, (int)playerCup.TotalCupRaceTime);
                }
            }

            // Recorded on every call where the cup counts as finished; the Add helper skips it
            // when already present.
            AddFinishedCupCongrats(p_cupId);
        }

        if (GameCompletionUtils.HasCompletedCup(cup))
        {
            if (!HasGoldenCupCongrats(p_cupId))
            {
                var playerCup = PlayerItemContainer.Instance.GetPlayerItem<PlayerCup>(cup.ItemId);
                if (playerCup != null)
                {
                    TelemetryManager.DispatchCupCompleted(TelemetryCompletionType.CompletedGold, playerCup.BaseGameItemId, playerCup.TimesRaced, (int)playerCup.TotalCupRaceTime);
                }
            }

            AddGoldenCupCongrats(p_cupId);
        }


        if (GameCompletionUtils.HasCompletedCupPro(cup))
        {
            if (!HasCompletedCupCongrats(p_cupId))
            {
                if (!p_cupId.Contains("ev_"))
                    AddPendingCongrats(p_cupId);

                var playerCup = PlayerItemContainer.Instance.GetPlayerItem<PlayerCup>(cup.ItemId);
                if (playerCup != null)
                {
                    TelemetryManager.DispatchCupCompleted(TelemetryCompletionType.CompletedPro, playerCup.BaseGameItemId, playerCup.TimesRaced, (int)playerCup.TotalCupRaceTime);
                }
            }

            AddCompletedCupCongrats(p_cupId);
        }
    }

    /// <summary>
    /// The Add helpers each check their own list first, so a cup id appears at most once per list.
    /// </summary>
    private void AddPendingCongrats(string p_cup)
    {
        if (!HasPendingCongrats(p_cup))
        {
            UserProfile.CongratsPending.Add(p_cup);

            Save(m_profile);
        }
    }

    private void AddFinishedCupCongrats(string p_cup)
    {
        if (!HasFinishedCupCongrats(p_cup))
        {
            UserProfile.CongratsFinished.Add(p_cup);

            Save(m_profile);
        }
    }

    private void AddGoldenCupCongrats(string p_cup)
    {
        if (!HasGoldenCupCongrats(p_cup))
        {
            UserProfile.CongratsGolden.Add(p_cup);

            Save(m_profile);
        }
    }

    private void AddCompletedCupCongrats(string p_cup)
    {
        if (!HasCompletedCupCongrats(p_cup))
        {
            UserProfile.CongratsCompleted.Add(p_cup);

            Save(m_profile);
        }
    }
    
    private bool HasPendingCongrats(string p_cup)
    {
        return UserProfile.CongratsPending.Contains(p_cup);
    }

    private bool HasFinishedCupCongrats(string p_cup)
    {
        return UserProfile.CongratsFinished.Contains(p_cup);
    }

    private bool HasGoldenCupCongrats(string p_cup)
    {
        return UserProfile.CongratsGolden.Contains(p_cup);
    }

    private bool HasCompletedCupCongrats(string p_cup)
    {
        return UserProfile.CongratsCompleted.Contains(p_cup);
    }

    /// <summary>
    /// True while at least one cup is queued; GetPendingCongrats hands out the oldest entry first.
    /// </summary>
    public bool ShouldLoadCongratsScene()
    {
        return UserProfile.CongratsPending.Count > 0;
    }

    public string GetPendingCongrats()
    {
        if (UserProfile.CongratsPending.Count > 0)
        {
            return UserProfile.CongratsPending[0];
        }

        // An empty string means nothing is queued.
        return string.Empty;
    }

    /// <summary>
    /// Removes the cup from the queue, so the next call to GetPendingCongrats moves on to the next
    /// entry.
    /// </summary>
    public void SetCongratsGiven(string p_cup)
    {
        UserProfile.CongratsPending.Remove(p_cup);

        Save(UserProfile);
    }
    #endregion
    
    #region Tutorial

    /// <summary>
    /// TutorialSteps is used as bit flags: a step counts as seen when its bit is set in the
    /// profile, and setting ORs the bit in without clearing others.
    /// </summary>
    public bool HasSeenTutorialStep(TutorialSteps p_tutorial)
    {
        return (UserProfile.Tutorial & p_tutorial) != 0;
    }

    public void SetSeenTutorialStep(TutorialSteps p_tutorial)
    {
        UserProfile.Tutorial |= p_tutorial;

        Save(UserProfile);
    }

    public bool HasShownCreditsBeforeGameOver()
    {
        return UserProfile.ShownCreditsBeforeGameOver;
    }

    public void SetShownCreditsBeforeGameOver(bool p_shown)
    {
        if (UserProfile.ShownCreditsBeforeGameOver != p_shown)
        {
            UserProfile.ShownCreditsBeforeGameOver = p_shown;

            Save(UserProfile);
        }
    }
	
    #endregion

    #region Last Played Cup

    public void SetLastPlayedCup(Cup p_cup)
    {
        if (p_cup != null) // should be the case as we are currently in a cup when this is called
        {
            SetLastPlayedCup(p_cup.ItemId);
        }
    }

    /// <summary>
    /// Looks up the Cup for the stored id through GameItemContainer.
    /// </summary>
    public Cup GetLastPlayedCup()
    {
        return GameItemContainer.Instance.GetGameItem<Cup>(UserProfile.LastPlayedCup);
    }

    /// <summary>
    /// Ids containing "ev_" are never stored. A case-insensitive match with the stored id returns
    /// before Save, so an unchanged cup doesn't trigger a commit. A real change is saved and
    /// committed to storage.
    /// </summary>
    public void SetLastPlayedCup(string p_cup)
    {
        // don't save Event cups
        if (p_cup.Contains("ev_"))
            return;

        if (UserProfile.LastPlayedCup != null && UserProfile.LastPlayedCup.Equals(p_cup, StringComparison.InvariantCultureIgnoreCase))
            return;

        UserProfile.LastPlayedCup = p_cup;
        Save(UserProfile);

        CommitProfile();
    }
    #endregion

	#region Telemetry

    /// <summary>
    /// Starting a session also marks it running and resets the session race count to zero.
    /// </summary>
    public void SetSessionStarted(long p_ticks)
    {
        UserProfile.TelemetryData.SessionStartedTicks = p_ticks;
        UserProfile.TelemetryData.SessionRunning = true;
        UserProfile.TelemetryData.SessionRaceCount = 0;
        Save(UserProfile);
    }

    public void SetSessionStopped(long p_ticks)
    {
        UserProfile.TelemetryData.SessionStoppedTicks = p_ticks;
        Save(UserProfile);
    }

    public void SetSessionRunning(bool p_running)
    {
        if (UserProfile.TelemetryData.SessionRunning != p_running)
        {
            UserProfile.TelemetryData.SessionRunning = p_running;
            Save(UserProfile);
        }
    }

    public bool GetSessionRunning()
    {
        return UserProfile.TelemetryData.SessionRunning;
    }

    public long GetSessionStarted()
    {
        return UserProfile.TelemetryData.SessionStartedTicks;
    }

    public long GetSessionStopped()
    {
        return UserProfile.TelemetryData.SessionStoppedTicks;
    }

    public int GetSessionRaceCount()
    {
        return UserProfile.TelemetryData.SessionRaceCount;
    }

    /// <summary>
    /// Counts a start only for a valid non-tutorial race. Total and session race counts rise only
    /// when the player owns the race item, while the cup count rises independently. Nothing is
    /// saved here.
    /// </summary>
    public void RegisterRaceStarted()
    {
        Race race;
        if (GetValidRace(out race))
        {
            PlayerRace playerRace = PlayerItemContainer.Instance.GetPlayerItem<PlayerRace>(race.ItemId);
            if (playerRace != null)
            {
                playerRace.TimesRaced++;
                ++UserProfile.TotalRaceCount;
                ++UserProfile.TelemetryData.SessionRaceCount;
            }

            PlayerCup playerCup = PlayerItemContainer.Instance.GetPlayerItem<PlayerCup>(race.CupId);
            if (playerCup != null)
            {
                playerCup.TimesRaced++;
            }
            // cannot save yet, race was not really finished
        }
    }

    /// <summary>
    /// Adds the race time to the profile total and to the owning cup's total; p_saveProfile is not
    /// read, and nothing is saved.
    /// </summary>
    public void RegisterRaceFinishedTime(float p_raceTime, bool p_saveProfile = true)
    {
        Race race;
        if (GetValidRace(out race))
        {
			UserProfile.TotalRaceTime += p_raceTime;
            
            PlayerCup playerCup = PlayerItemContainer.Instance.GetPlayerItem<PlayerCup>(race.CupId);
            if (playerCup != null)
            {
                playerCup.TotalCupRaceTime += p_raceTime;
            }
        }
    }
    
    #region Validation
    
    /// <summary>
    /// Takes the race from StaticData and rejects both a missing race and any race whose id
    /// contains "tutorial", returning null for it, so tutorial races never count in the totals.
    /// </summary>
    bool GetValidRace(out Race p_race)
    {
        // Verify race is valid
        p_race = StaticData.Race;
        if (p_race == null)
            return false;
        if (p_race.ItemId.Contains(@"tutorial"))
        {
            p_race = null;
            return false;
        }
        return true;
    }
    #endregion
    #endregion

    #region Car Selection

    /// <summary>
    /// A case-insensitive match with the stored id skips Save.
    /// </summary>
    public void SetLastChosenCar(string p_carId)
    {
        if (UserProfile.LastChosenCar != null && UserProfile.LastChosenCar.Equals(p_carId, StringComparison.InvariantCultureIgnoreCase))
            return;

        UserProfile.LastChosenCar = p_carId;
        Save(UserProfile);
    }

    #endregion

    #region Demo Unlock

    /// <summary>
    /// A change is committed to storage, not only saved in memory.
    /// </summary>
    public void SetUnlockedFullGame(bool p_unlocked)
    {
        if (UserProfile.UnlockedFullGame != p_unlocked)
        {
            UserProfile.UnlockedFullGame = p_unlocked;

            Save(UserProfile);
            CommitProfile();
        }
    }

    #endregion

    /// <summary>
    /// The choice is remembered even with no profile loaded, so OnProfileLoaded can apply it later.
    /// With a profile it is applied and committed at once.
    /// </summary>
    public void SetShouldDoSocialLogin(bool p_shouldLogin)
    {
        m_shouldDoSocialLogin = p_shouldLogin;
        if (UserProfile != null)
        {
            UserProfile.ShouldDoSocialLogin = p_shouldLogin;
            CommitProfile();
        }
    }

    public string GetLastChosenCar()
    {
        return UserProfile.LastChosenCar;
    }

    #region Tournament
    /// <summary>
    /// Adds the difficulty's flag to the unlocked set; this does not write to storage.
    /// </summary>
    public void UnlockTournamentMode(UserProfile.ETournamentMode difficulty)
    {
        UserProfile.TournamentModesUnlocked |= difficulty;
    }

    /// <summary>
    /// Creates the mode's entry and sets its flag together, so IsEnduranceUnlocked and
    /// GetBestPositionInEndurance agree. An already unlocked mode is left unchanged.
    /// </summary>
    public void UnlockEnduranceMode(UserProfile.EEnduranceMode difficulty, bool showUnlockAnim = true)
    {
        if (!IsEnduranceUnlocked(difficulty))
        {
            UserProfile.EnduranceData data = new UserProfile.EnduranceData(difficulty);
            if (!showUnlockAnim)
                data.SetUnlockAnimationAsSeen();

            UserProfile.Endurances.Add(data);
            UserProfile.EnduranceModesUnlocked |= difficulty;
        }
    }

    /// <summary>
    /// The only check here that tolerates a missing profile; it returns false instead of
    /// dereferencing.
    /// </summary>
    public bool IsTournamentUnlocked(UserProfile.ETournamentMode difficulty)
    {
        if (UserProfile == null)
            return false;
        return (UserProfile.TournamentModesUnlocked & difficulty) != 0;
    }

    public bool IsEnduranceUnlocked(UserProfile.EEnduranceMode difficulty)
    {
        return (UserProfile.EnduranceModesUnlocked & difficulty) != 0;
    }

    public EnduranceGameModeData.EnduranceProgressionData GetSavedEnduranceProgress()
    {
        return UserProfile.CurrentEnduranceData;
    }

    /// <summary>
    /// Resets progress by storing a freshly constructed progression object rather than null.
    /// </summary>
    public void ClearEnduranceProgress()
    {
        UpdateEnduranceProgress(new EnduranceGameModeData.EnduranceProgressionData());
    }

    public void UpdateEnduranceProgress(EnduranceGameModeData.EnduranceProgressionData data)
    {
        UserProfile.CurrentEnduranceData = data;
    }
    #endregion

    #region Campaign Slot
    /// <summary>
    /// Changes the slot and refreshes the item container, which is built from the profile; nothing
    /// is saved.
    /// </summary>
    public void SetCurrentCampaignSlot(int slot)
    {
        UserProfile.CurrentCampaignSlot = slot;
        PlayerItemContainer.Instance.UpdateContainer();
    }
    #endregion

    #region Extra Unlockables

    public void SetGhostEnabled(bool enabled)
    {
        UserProfile.GhostEnabled = enabled;
        Save(UserProfile);
    }

    public void SetGhostFilter(EOnlineUserFilter userFilter)
    {
        UserProfile.GhostFilter = userFilter;
        Save(UserProfile);
    }

    public bool HasExtraUnlockable(string unlockId)
    {
        PlayerExtraUnlockable playerExtraUnlockable = PlayerItemContainer.Instance.GetPlayerItem<PlayerExtraUnlockable>(unlockId);
        return !(playerExtraUnlockable == null);
    }

    /// <summary>
    /// For mirror mode a live-trials game mode wins first and the extra campaign second, each using
    /// its selected race's setting. Only when neither applies does the player's own toggle decide,
    /// and an item the player doesn't own counts as disabled.
    /// </summary>
    public bool IsExtraUnlockableEnabled(string unlockId)
    {
        if (unlockId == ExtraUnlockable.MirrorMode)
        {
            bool isEnabled;
            if (OverrideMirrorModeForLiveTrials(out isEnabled))
            {
                return isEnabled;
            }

            if (OverrideMirrorModeForExtraCampaign(out isEnabled))
            {
                return isEnabled;
            }
        }

        PlayerExtraUnlockable playerExtraUnlockable = PlayerItemContainer.Instance.GetPlayerItem<PlayerExtraUnlockable>(unlockId);
        return playerExtraUnlockable != null && playerExtraUnlockable.IsEnabled;
    }

    private bool OverrideMirrorModeForLiveTrials(out bool isEnabled)
    {
        isEnabled = false;
        var liveTrialsData = StaticData.GameModeData as LiveTrialsGameModeData;
        if (liveTrialsData != null)
        {
            isEnabled = liveTrialsData.SelectedLiveTrials.MirrorMode;
            return true;
        }

        return false;
    }

    private bool OverrideMirrorModeForExtraCampaign(out bool isEnabled)
    {
        isEnabled = false;
        if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
        {
            isEnabled = ExtraCampaignGameModeData.GetInstance().SelectedLiveTrialRace.MirrorMode;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unknown or unowned ids are ignored without saving.
    /// </summary>
    public void ToggleExtraUnlockableEnabled(string unlockId, bool enabled)
    {
        PlayerExtraUnlockable playerExtraUnlockable = PlayerItemContainer.Instance.GetPlayerItem<PlayerExtraUnlockable>(unlockId);
        if (playerExtraUnlockable != null)
        {
            playerExtraUnlockable.IsEnabled = enabled;

            Save(UserProfile);
        }
    }

    /// <summary>
    /// Ids missing from the game items and items the player already owns are ignored. seenUnlock
    /// marks both the animation and the notification as seen, so neither shows.
    /// </summary>
    public void GiveExtraUnlockable(string unlockId, bool seenUnlock = false)
    {
        ExtraUnlockable extraUnlockable = GameItemContainer.Instance.GetGameItem<ExtraUnlockable>(unlockId);
        if (extraUnlockable != null)
        {
            if (UserProfile.ExtraUnlockables.Find(x => x.BaseGameItemId == unlockId) != null)
                return;

            var playerExtraUnlockable = new PlayerExtraUnlockable(extraUnlockable);
            if (seenUnlock)
            {
                playerExtraUnlockable.SetUnlockAnimationAsSeen();
                playerExtraUnlockable.SetUnlockNotificationAsSeen();
            }

            UserProfile.ExtraUnlockables.Add(playerExtraUnlockable);

            Save(UserProfile);
        }
    }

    #endregion

    #region LastPlayed RookieCup

    /// <summary>
    /// Follows the same rules as SetLastPlayedCup but stores the rookie cup: event ids are skipped,
    /// a case-insensitive match returns early, and a real change is saved and committed.
    /// </summary>
    public void SetLastPlayedRookieCup(string p_cup)
    {
        // don't save Event cups
        if (p_cup.Contains("ev_"))
            return;

        if (UserProfile.LastPlayedRookieCup != null && UserProfile.LastPlayedRookieCup.Equals(p_cup, StringComparison.InvariantCultureIgnoreCase))
            return;

        UserProfile.LastPlayedRookieCup = p_cup;
        Save(UserProfile);

        CommitProfile();
    }

    public void SetLastPlayedRookieCup(Cup p_cup)
    {
        if (p_cup != null) // should be the case as we are currently in a cup when this is called
        {
            SetLastPlayedRookieCup(p_cup.ItemId);
        }
    }

    public Cup GetLastPlayedRookieCup()
    {
        return GameItemContainer.Instance.GetGameItem<Cup>(UserProfile.LastPlayedRookieCup);
    }

    #endregion
}
