/*
 * Two providers load and save the player's UserProfile as JSON. The platform provider keeps a
 * profile cache per input user, plus a load queue and a save queue. A coroutine started in its
 * constructor takes one queued user per pass, only while the platform is idle, and always handles
 * loads before saves. SetSaveDataUser picks the active user: it moves that user to the front of
 * the load queue and waits for their cached profile, and Load and Save then work on that current
 * profile. Callers waiting for a profile register callbacks, for the current user or for a given
 * user, which fire once that profile is cached. The PlayerPrefs provider keeps a single profile
 * under one key and does all its work synchronously.
 */
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Input.Platform;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;
using Branevia.Util;

namespace Branevia.HorizonChase.Player.Persistence
{
    /// <summary>
    /// The constructor stores itself in the static _instance, so the static members below reflect
    /// the most recently constructed provider.
    /// </summary>
    public class PlatformSaveDataPersistenceProvider : IUserProfilePersistenceProvider
    {
        /// <summary>
        /// Recomputed on every pass of UpdateRoutine: true while either queue holds a user or the
        /// platform reports a save or load in progress.
        /// </summary>
        public bool IsBusy { get; private set; }
        /// <summary>
        /// Cleared when the save user changes and set again only from the Load callback in
        /// SetSaveDataUserRoutine.
        /// </summary>
        public bool UserProfileReady { get; private set; }

        public static bool PendingProfileLoadForAnyUser
        {
            // False when no provider has been constructed. Users leave the pending list only once
            // LoadDataForUser has cached a profile for them.
            get { return _instance != null && _instance._usersPendingProfileLoad.Count > 0; }
        }

        /// <summary>
        /// Save stores the profile under this user, and LoadDataForUser checks against it to decide
        /// whether to fire the general Load callbacks.
        /// </summary>
        public static IInputUser CurrentSaveDataUser { get; private set; }

        public PlatformSaveDataPersistenceProvider()
        {
            _instance = this;

            // UpdateRoutine loops forever, so this single coroutine drives every queued load and
            // save for the provider's lifetime.
            EventProxy.StartCoroutine(UpdateRoutine());

            InputHandler.Instance.Platform.OnUserConnected += OnUserConnected;

            // Preload save data for all users already logged in at startup,
            // otherwise save data won't be loaded for them until input device is queried
            foreach (var user in InputHandler.Instance.Platform.LoggedInUsers)
            {
                OnUserConnected(user);
            }
        }

        #region Private 

        void LogFormat(string format, params object[] args)
        {
        }

        void LogErrorFormat(string format, params object[] args)
        {
            Debug.LogErrorFormat(format, args);
        }

        void OnUserConnected(IInputUser inputUser)
        {
            // Both lists reject duplicates, so a user who connects twice before their load starts
            // is queued and tracked once.
            if(_loadQueue.Contains(inputUser) == false)
            {
                LogFormat("[SaveDataProvider : {0}] Add user {1} to load queue", Time.frameCount, inputUser.Name);
                _loadQueue.Add(inputUser);
            }            
            if(_usersPendingProfileLoad.Contains(inputUser) == false)
            {
                _usersPendingProfileLoad.Add(inputUser);
            }
        }

        #endregion

        #region IUserProfilePersistenceProvider

        /// <summary>
        /// A null user clears the current profile at once, so later Load calls queue their
        /// callbacks until another user is set.
        /// </summary>
        public void SetSaveDataUser(IInputUser user)
        {
            LogFormat("[SaveDataProvider : {0}] Set save data user to {1}", Time.frameCount, user != null ? user.Name : "NONE");

            if (user == null)
            {
                UserProfileReady = false;
                _currentProfile = null;
                CurrentSaveDataUser = null;
                return;
            }

            EventProxy.StartCoroutine(SetSaveDataUserRoutine(user));
        }

        IEnumerator SetSaveDataUserRoutine(IInputUser user)
        {
            UserProfileReady = false;

            UserProfile profile;
            if (_cachedProfiles.TryGetValue(user, out profile) == false)
            {
                LogFormat("[SaveDataProvider::SetSaveDataUserRoutine : {0}] No cached profile for {1}", Time.frameCount, user.Name);

                // Load data for this user before anyone else
                if (_loadQueue.Contains(user))
                {
                    _loadQueue.Remove(user);
                }
                // Removing the user before inserting keeps them from appearing twice, and index 0
                // makes UpdateRoutine load them on its next idle pass.
                _loadQueue.Insert(0, user);

                // Wait until the profile is loaded
                yield return new WaitUntil(() => _cachedProfiles.ContainsKey(user));
                // LoadDataForUser always caches a profile, substituting a new one on failure, so
                // this lookup succeeds once the wait ends.
                profile = _cachedProfiles[user];
            }

            LogFormat("[SaveDataProvider::SetSaveDataUserRoutine : {0}] Profile loaded for {1}", Time.frameCount, user.Name);

            _currentProfile = profile;
            CurrentSaveDataUser = user;

            // UserProfileReady becomes true only when UserProfilePersistence reports the load
            // finished, after the current profile and user are set.
            UserProfilePersistence.Instance.Load(_ =>
            {
                UserProfileReady = true;
            });
        }
        #endregion

        #region Main loop
        /// <summary>
        /// Each pass handles at most one queued user and waits for that job to finish, then yields
        /// one frame.
        /// </summary>
        IEnumerator UpdateRoutine()
        {
            while (true)
            {
                IsBusy = _loadQueue.Count > 0 || _saveQueue.Count > 0;

                if (_platform == null && InputHandler.Instance != null)
                {
                    _platform = InputHandler.Instance.Platform;
                }

                if (_platform != null)
                {
                    IsBusy |= _platform.IsSavingOrLoadingData;
                }

                // When the platform is busy the queues stay untouched, and the check repeats every
                // frame.
                if (_platform != null && _platform.IsSavingOrLoadingData == false)
                {
                    // Process load first, then  save
                    if (_loadQueue.Count > 0)
                    {
                        var user = _loadQueue[0];
                        _loadQueue.RemoveAt(0);

                        LogFormat("[SaveDataProvider::UpdateRoutine : {0}] Removed {1} from load queue", Time.frameCount, user.Name);

                        // Yielding on the started coroutine suspends this loop until the load
                        // completes, so only one load or save is driven at a time.
                        yield return EventProxy.StartCoroutine(LoadDataForUser(user));
                    }
                    else if (_saveQueue.Count > 0)
                    {
                        var user = _saveQueue[0];
                        _saveQueue.RemoveAt(0);

                        LogFormat("[SaveDataProvider::UpdateRoutine : {0}] Removed {1} from save queue", Time.frameCount, user.Name);

                        yield return EventProxy.StartCoroutine(SaveDataForUser(user));
                    }
                }

                // This delivers callbacks queued through Load while no current profile existed,
                // for example when Load is called before SetSaveDataUser has finished.
                if (_profileLoadedCallback != null && _currentProfile != null)
                {
                    _profileLoadedCallback(_currentProfile);
                    _profileLoadedCallback = null;
                }

                yield return null;
            }
        }

        IEnumerator LoadDataForUser(IInputUser user)
        {
            var loadResult = ELoadDataResult.None;
            byte[] loadedData = null;
            LogFormat("[SaveDataProvider::LoadDataForUser : {0}] Trying to load data for {1}", Time.frameCount, user.Name);
            _platform.LoadData(user, _saveDataFile, (result, data) =>
            {
                LogFormat("[SaveDataProvider::LoadDataForUser : {0}] Platform returned with result {1}", Time.frameCount, result);
                loadResult = result;
                loadedData = data;
            });

            // The platform callback sets loadResult, and None serves as the marker for no answer
            // yet.
            yield return new WaitUntil(() => loadResult != ELoadDataResult.None);

            LogFormat("[SaveDataProvider::LoadDataForUser : {0}] First try result is {1}", Time.frameCount, loadResult);

            // Results are reduced to Success, NoData, CorruptedRestoreFailed or UnknownError. Only
            // Success is parsed, so NoData falls through to a fresh profile below.
            if (loadResult == ELoadDataResult.Corrupted)
            {
                LogFormat("[SaveDataProvider::LoadDataForUser : {0}] Corrupted", Time.frameCount);
                loadResult = ELoadDataResult.CorruptedRestoreFailed;
            }
            else if (loadResult != ELoadDataResult.Success
            && loadResult != ELoadDataResult.NoData)
            {
                LogFormat("[SaveDataProvider::LoadDataForUser : {0}] UnknownError", Time.frameCount);
                loadResult = ELoadDataResult.UnknownError;
            }

            UserProfile loadedProfile = null;
            if (loadResult == ELoadDataResult.Success)
            {
                LogFormat("[SaveDataProvider::LoadDataForUser : {0}] Parse profile data for {1}", Time.frameCount, user.Name);

                var profileLoaded = false;
                // Decoding and parsing run on the thread pool, while the coroutine polls
                // profileLoaded every frame.
                ThreadPool.QueueUserWorkItem(
                    _ =>
                    {
                        // The invariant culture makes number parsing independent of the device
                        // locale, since a worker thread does not share the main thread's culture
                        // setting.
                        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                        try
                        {
                            var readJson = Encoding.UTF8.GetString(loadedData);
                            // Any text written as Infinity.0 is read back as 0 before parsing.
                            readJson = readJson.Replace("Infinity.0", "0");
                            loadedProfile = JsonMapper.ToObject<UserProfile>(readJson);
                        }
                        catch (Exception e)
                        {
                            LogErrorFormat("[SaveDataProvider::LoadDataForUser] Error: {0}", e);
                            loadedProfile = null;
                            loadResult = ELoadDataResult.CorruptedRestoreFailed;
                        }
                        finally
                        {
                            // Setting the flag in finally ends the wait below even when decoding
                            // or parsing throws.
                            profileLoaded = true;
                        }
                    }
                );

                yield return new WaitUntil(() => profileLoaded);

                LogFormat("[SaveDataProvider::LoadDataForUser : {0}] User profile is {1}", Time.frameCount, loadedProfile == null ? "NOT NULL" : "NULL");
                if (loadedProfile == null)
                {
                    loadResult = ELoadDataResult.CorruptedRestoreFailed;
                }
            }

            // Every outcome ends with a profile in the cache. For example, NoData, Corrupted or a
            // parse exception each yield a default UserProfile.
            if (loadedProfile == null)
            {
                LogFormat("[SaveDataProvider::LoadDataForUser : {0}] User profile for {1} is null, creating a new one", Time.frameCount, user.Name);

                loadedProfile = new UserProfile();
            }

            // Removal happens before the callbacks below, so PendingProfileLoadForAnyUser already
            // reads false for this user when they run.
            _usersPendingProfileLoad.Remove(user);

            _cachedProfiles[user] = loadedProfile;
            if (user == CurrentSaveDataUser)
            {
                _profileLoadedCallback.SafeCall(_currentProfile);
                _profileLoadedCallback = null;
            }

            // The entry may hold several chained callbacks. All of them run with the loaded
            // profile, then the entry is removed so each fires once.
            if (_profileLoadedCallbackPerUser.ContainsKey(user))
            {
                _profileLoadedCallbackPerUser[user].SafeCall(user, loadedProfile);
                _profileLoadedCallbackPerUser.Remove(user);
            }
        }

        IEnumerator SaveDataForUser(IInputUser user)
        {

            // While a load for this user is still queued the save is dropped, so nothing is
            // written before the stored data has been read into the cache.
            if (_loadQueue.Contains(user))
            {
                yield break;
            }

            UserProfile profileData;
            // A user without a cached profile has nothing to write, so the coroutine ends without
            // calling the platform.
            if (_cachedProfiles.TryGetValue(user, out profileData) == false
                    || profileData == null)
            {
                yield break;
            }

            var saveProfileComplete = false;
            byte[] saveData = null;
            // Serialization runs on the thread pool under the invariant culture, mirroring the
            // parsing in LoadDataForUser.
            ThreadPool.QueueUserWorkItem(
                _ =>
                {
                    Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                    var stringData = JsonMapper.ToJson(profileData);
                    saveData = Encoding.UTF8.GetBytes(stringData);
                    saveProfileComplete = true;
                });

            yield return new WaitUntil(() => saveProfileComplete);

            // This waits again in case the platform started another operation while serialization
            // ran.
            yield return new WaitUntil(() => _platform.IsSavingOrLoadingData == false);
            // The save is issued with no callback, so its result is not observed and the coroutine
            // ends right after the request.
            _platform.SaveData(user, _saveDataFile, saveData, null);
        }
        #endregion

        #region Helpers
        
        void AddToQueue(List<IInputUser> queue, IInputUser user)
        {
            if(queue.Contains(user) == false)
            {
                queue.Add(user);
            }
        }
        #endregion

        #region IUserProfilePersistenceProvider
        /// <summary>
        /// A cached profile is returned at once. Otherwise callbacks for the same user are chained
        /// into one delegate, so two callers before the load completes both receive the profile.
        /// </summary>
        public void LoadProfileForUser(IInputUser user, Action<IInputUser, UserProfile> profileLoadedCallback)
        {
            if (_cachedProfiles.ContainsKey(user))
            {
                profileLoadedCallback(user, _cachedProfiles[user]);
                return;
            }

            if(_profileLoadedCallbackPerUser.ContainsKey(user))
            {
                _profileLoadedCallbackPerUser[user] += profileLoadedCallback;
            }
            else
            {
                _profileLoadedCallbackPerUser.Add(user, profileLoadedCallback);
            }

            AddToQueue(_loadQueue, user);
        }

        /// <summary>
        /// Without a profile this writes whatever is already cached for the user. SaveDataForUser
        /// skips the write if nothing is cached.
        /// </summary>
        public void SaveProfileForUser(IInputUser user, UserProfile profile = null)
        {
            if(profile != null)
            {
                _cachedProfiles[user] = profile;
            }

            AddToQueue(_saveQueue, user);
        }

        /// <summary>
        /// The callback runs immediately when a current profile exists; otherwise it is chained and
        /// fired later by UpdateRoutine or LoadDataForUser.
        /// </summary>
        public void Load(Action<UserProfile> profileLoadedCallback)
        {
            if (_currentProfile != null)
            {
                profileLoadedCallback(_currentProfile);
            }
            else
            {
                _profileLoadedCallback += profileLoadedCallback;
            }
        }

        /// <summary>
        /// A new UserProfile built from the argument becomes both the current profile and the cache
        /// entry. CurrentSaveDataUser must be set, because a null dictionary key throws.
        /// </summary>
        public void Save(UserProfile profile, Action<UserProfile> profileStoredCallback)
        {
            _currentProfile = new UserProfile(profile);
            _cachedProfiles[CurrentSaveDataUser] = _currentProfile;

            AddToQueue(_saveQueue, CurrentSaveDataUser);
                       
            // The callback fires as soon as the save is queued, before the platform has written
            // anything.
            profileStoredCallback.SafeCall(_currentProfile);
        }

        /// <summary>
        /// The default profile goes through Save, so it replaces the current profile and is queued
        /// for writing.
        /// </summary>
        public void ResetData()
        {
            var reset = new UserProfile();
            Save(reset, null);

            PlayerItemValidator.Validate(true);            
        }

        public UserProfile LoadSynchronous()
        {
            Debug.LogError("[PlatformSaveDataPersistenceProvider] LoadSynchronous not supported!");
            return null;
        }
        #endregion

        #region Instance data
        static PlatformSaveDataPersistenceProvider _instance;

        /// <summary>
        /// The same file name is used for every user; the platform separates the data by the user
        /// passed with it.
        /// </summary>
        const string _saveDataFile = "_RR_autosave";
        UserProfile _currentProfile;
        /// <summary>
        /// A multicast delegate: Load adds each waiting caller, and it is cleared after one
        /// invocation.
        /// </summary>
        Action<UserProfile> _profileLoadedCallback;
        readonly Dictionary<IInputUser, UserProfile> _cachedProfiles = new Dictionary<IInputUser, UserProfile>();
        readonly List<IInputUser> _loadQueue = new List<IInputUser>();
        readonly List<IInputUser> _saveQueue = new List<IInputUser>();
        readonly Dictionary<IInputUser, Action<IInputUser, UserProfile>> _profileLoadedCallbackPerUser = new Dictionary<IInputUser, Action<IInputUser, UserProfile>>();
        /// <summary>
        /// Users are added on connect and removed after their profile is cached. It backs
        /// PendingProfileLoadForAnyUser.
        /// </summary>
        List<IInputUser> _usersPendingProfileLoad = new List<IInputUser>();
        IInputPlatform _platform;

        #endregion
    }

    #region PlayerPrefsPersistenceProvider

    /// <summary>
    /// This provider stores one JSON profile in PlayerPrefs and ignores which input user is asking.
    /// </summary>
    public class PlayerPrefsPersistenceProvider : IUserProfilePersistenceProvider
    {
        private const string USER_PROFILE_KEY = "user_profile";

        #region IUserProfilePersistenceProvider

        public void Load(Action<UserProfile> p_profileLoadedCallback)
        {
            UserProfile l_userProfile = LoadSynchronous();
            p_profileLoadedCallback.SafeCall(l_userProfile);
        }

        public void Save(UserProfile p_profile, Action<UserProfile> p_profileStoredCallback)
        {
            if (p_profile == null)
            {
                Debug.LogError("PlayerPrefsPersistenceProvider::Save() Won't save a null profile. Ask to ResetData() instead.");
                p_profileStoredCallback.SafeCall(null);
                return;
            }

            string l_json = JsonMapper.ToJson(p_profile);
            // Empty output is treated as a failed conversion, and the callback receives null
            // instead of the profile.
            if(string.IsNullOrEmpty(l_json))
            {
                Debug.LogError("PlayerPrefsPersistenceProvider::Save() Couldn't convert profile to Json.");
                p_profileStoredCallback.SafeCall(null);
                return;
            }

            PlayerPrefs.SetString(USER_PROFILE_KEY, l_json);
            // PlayerPrefs.Save writes to disk immediately rather than at application exit.
            PlayerPrefs.Save();

            p_profileStoredCallback.SafeCall(p_profile);
        }

        /// <summary>
        /// The revision is carried forward. For example, a stored profile at revision 7 is reset to
        /// revision 8, keeping its last synced revision.
        /// </summary>
        public void ResetData()
        {
            var l_reset = new UserProfile();
            UserProfile l_profile = LoadSynchronous();
            if (l_profile != null)
            {
                l_reset.RevisionNumber = l_profile.RevisionNumber + 1;
                l_reset.LastSyncRevisionNumber = l_profile.LastSyncRevisionNumber;
            }

            Save(l_reset, null);
            Debug.Log("PlayerPrefsPersistenceProvider::ResetData() Data reset.");
        }

        /// <summary>
        /// This method never returns null: a missing key, an empty string or a failed parse each
        /// produce a new default profile.
        /// </summary>
        public UserProfile LoadSynchronous()
        {
            UserProfile l_result = null;

            if (PlayerPrefs.HasKey(USER_PROFILE_KEY) == false)
            {
                Debug.LogWarning("PlayerPrefsPersistenceProvider::Load() Couldn't find a saved UserProfile in PlayerPrefs. Creating a new one instead.");
                l_result = new UserProfile();
            }
            else
            {
                string l_json = PlayerPrefs.GetString(USER_PROFILE_KEY);
                if (string.IsNullOrEmpty(l_json))
                {
                    Debug.LogError("PlayerPrefsPersistenceProvider::Load() Couldn't load a saved UserProfile in PlayerPerfs. Creating a new one instead.");
                    l_result = new UserProfile();
                }
                else
                {
                    // VSync entries are removed only when followed by a comma. For example,
                    // {"VSync":true,"A":1} becomes {"A":1}.
                    l_json = l_json.Replace("Infinity.0", "0").Replace("\"VSync\":false,", string.Empty).Replace("\"VSync\":true,", string.Empty);

                    // The culture is set on the calling thread and stays set after this method
                    // returns.
                    System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                    try
                    {
                        l_result = JsonMapper.ToObject<UserProfile>(l_json);
                    }
                    catch (Exception e)
                    {
                        Debug.LogErrorFormat("PlayerPrefsPersistenceProvider::Load() Error: {0}", e);
                        l_result = null;
                    }

                    if (l_result == null)
                    {
                        Debug.LogError("PlayerPrefsPersistenceProvider::Load() Couldn't convert UserProfile from Json. Creating a new one instead.");
                        l_result = new UserProfile();
                    }
                }
            }

            return l_result;
        }


        /// <summary>
        /// The user only receives the result: every user gets the same single stored profile.
        /// </summary>
        public void LoadProfileForUser(IInputUser user, Action<IInputUser, UserProfile> profileLoadedCallback)
        {
            Debug.LogWarning("LoadProfileForUser not properly implemented in PlayerPrefsPersistenceProvider, falling back to general implementation");
            Load(profile => profileLoadedCallback(user, profile));
        }

        public void SaveProfileForUser(IInputUser user, UserProfile profile)
        {
            Debug.LogWarning("SaveProfileForUser not properly implemented in PlayerPrefsPersistenceProvider, doing nothing");
        }
        #endregion
    }
    #endregion
}
