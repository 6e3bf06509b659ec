/*
 * Implements the PC input platform on Steam and InControl: it tracks which saved users are logged
 * in, binds input devices to them, reads and writes save files under the persistent data path, and
 * fetches the Steam player's name, avatar and friends. The constructor hooks device attach and
 * detach events and Steam connection callbacks, initializes Steam, then asks for the player ID,
 * and only after that arrives loads the user collection. Update must run every frame: it logs in
 * the default user when nobody is logged in, binds the next device used to that user, and flushes
 * user saves deferred during a race. The static _steamId is shared with the static path helpers,
 * so every save path depends on it having been set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Branevia.HorizonChase.Achievements;
using Branevia.HorizonChase.Achievements.Platform;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Input.Platform;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.Platform.Interfaces;
using Branevia.HorizonChase.Platform.Steam;
using Branevia.Util;
using InControl;
using Steamworks;
using UnityEngine;
using WaitUntil = UnityEngine.WaitUntil;


namespace Branevia.HorizonChase.Input.Platform.Pc
{
	public class PcInputPlatform : IInputPlatform
	{
		/// <summary>
		/// Order matters: a user's position here becomes its PlayerIndex.
		/// </summary>
		private readonly IList<IInputUser> _loggedInUsers = new List<IInputUser>();

		private static readonly byte[] _encoding = Encoding.UTF8.GetBytes("public void SaveData(IInputUser user, string filename, byte[] data, OnSaveFinished onSaveFinished)");
		public PcInputPlatform()
		{
			InputManager.OnDeviceDetached += HandleDeviceDetached;
			InputManager.OnDeviceAttached += HandleDeviceAttached;
			OnOnlineStatusChanged.SafeCall();
			OnNetworkAvailabilityStatusChanged.SafeCall();
			
			_steam = new PlatformManagerSteam();
			
			// These callbacks keep _connectedToSteam, which IsOnline returns, in step with the
			// Steam server connection and notify listeners each time.
			Steamworks.SteamCallbacks.SteamServersConnected_t.RegisterCallback(onConnect =>
			{
				_connectedToSteam = true;
				Log("Connected");
				OnOnlineStatusChanged.SafeCall();
			});
			Steamworks.SteamCallbacks.SteamServersDisconnected_t.RegisterCallback(onDisconnect =>
			{
				_connectedToSteam = false;
				Log("Disconected");
				OnOnlineStatusChanged.SafeCall();
			});
			// The starting online state is the result of Steam initialization, and the callbacks
			// above overwrite it later.
			_connectedToSteam = _steam.Initialize();
			
			_accountProvider = new AccountProviderSteam(_steam);
			_leaderboardProvider = new LeaderboardProviderSteam(_steam);

			// _steamId is stored before LoadUsers because GetFileNameToSave builds paths from it;
			// with an ID of 0 the user file would resolve to "0/0000_savedusers.sav". The cloud
			// save is downloaded only when the ID request succeeded.
			_accountProvider.RequestCurrentPlayerID((success, userId) =>
			{
				_steamId = userId;
				LoadUsers();
				// Only the first user flagged as a Steam user gets its details fetched; the break
				// stops the search there.
				foreach (PcInputUser user in UserCollection.Users)
				{
					if (user.IsSteamUser)
					{
						GetDefaultUserDetailsAsync(user, user.SetDetails);
						break;
					}
				}
				if (success)
				{
					DownloadAndApplyCloudSave();
				}
			});
		}

		public event Action<IInputUser> OnUserConnected;
		public event Action<IInputUser> OnUserDisconnected;
		public event Action OnOnlineStatusChanged;
		public event Action OnNetworkAvailabilityStatusChanged;

		public IInputUser DefaultUser => UserCollection.DefaultUser;
		public IList<IInputUser> LoggedInUsers => _loggedInUsers;
		public List<PcInputUser> SavedUsers => UserCollection.Users;

		public bool IsOnline => _connectedToSteam;
		public bool CanUseNetworkFeatures => DefaultUser.IsLoggedInToNetwork;
		public bool ShouldInvertConfirmAndCancelButtons => false;
		public bool IsSystemOverlayActive => false;
		public bool IsSystemOverrideBGM => false;
		public bool TreatKeyboardAsSingleDevice { get; private set; }
		public PcUserCollection UserCollection { get; private set; }

		/// <summary>
		/// Raises the stored distance to the Steam stat when the stat is higher and never lowers
		/// it: a stored 120.5 against a stat of 130 is reset and then set to 130. It does nothing
		/// when the achievement platform is not Steam.
		/// </summary>
		public void UpdateKilometersDriven()
		{
			float kmDrivenCloudSave = UserProfilePersistence.Instance.GetKmDriven(DefaultUser);
			if (!(AchievementManager.Instance.GetCurrentPlatform() is SteamAchievementPlatform steamAchievementPlatform))
			{
				return;
			}
			
			int currentKmDrivenFromStat = steamAchievementPlatform.GetCurrentKmDrivenFromStat();
			if (kmDrivenCloudSave < currentKmDrivenFromStat)
			{
				UserProfilePersistence.Instance.ResetKmDriven(DefaultUser);
				UserProfilePersistence.Instance.AddKmDriven(DefaultUser, currentKmDrivenFromStat);
			}
		}

		public void LogoutAllUsers()
		{
			// Each LogOutUser call removes entry 0, so the list shrinks until it is empty.
			while (LoggedInUsers.Count > 0)
			{
				LogOutUser(LoggedInUsers[0] as PcInputUser);
			}
		}

		public void UpdateLoggedInUsers(IList<IInputUser> users)
		{
			// Removing an entry shifts the later ones down, so i-- makes the loop check the same
			// index again; with [A,B,C] and users [C], A goes out at 0, then B at 0, and C stays.
			for (int i = 0; i < LoggedInUsers.Count; i++)
			{
				if (users.Contains(LoggedInUsers[i]))
					continue;
				LogOutUser(LoggedInUsers[i] as PcInputUser);
				i--;
			}

			foreach (IInputUser user in users)
			{
				if (!LoggedInUsers.Contains(user))
				{
					LogInUser(user as PcInputUser);
				}
			}

			// Renumbers after removals and additions so PlayerIndex runs 0 to n-1 with no gaps.
			for (int i = 0; i < LoggedInUsers.Count; i++)
			{
				LoggedInUsers[i].PlayerIndex = i;
			}
			
			InputHandler.Instance.OnPlayerListChanged.SafeCall();
		}

		/// <summary>
		/// With two or more players, a device change reopens the login screen so controllers can be
		/// reassigned; a single player needs no prompt.
		/// </summary>
		private void ReconfigureControllers()
		{
			if (LoggedInUsers.Count <= 1)
			{
				return;
			}
			
			if (!UIStateManager.IsStateActive("USER_LOGIN"))
			{
				UIStateManager.ShowUserLogin(true);
			}
		}

		/// <summary>
		/// A detach matters only when a logged-in user was holding that device.
		/// </summary>
		private void HandleDeviceDetached(InputDevice device)
		{
			PcInputUser detachedUser = _loggedInUsers.Cast<PcInputUser>().FirstOrDefault(user => user.CurrentDevice == device);
			if (detachedUser != null)
			{
				ReconfigureControllers();
			}
		}

		private void HandleDeviceAttached(InputDevice device)
		{
            ReconfigureControllers();
		}
		
		public void LoadUsers()
		{
			UserCollection = PcUserCollection.Load();
		}

		/// <summary>
		/// During a race the save is only flagged, and Update writes it once the race is over.
		/// </summary>
		public void SaveUsers()
		{
			if (StaticData.IsInRace)
			{
				_pendingSaveUsers = true;
				return;
			}
			UserCollection.Save();
		}

		public void LogInUser(PcInputUser user, InputDevice device = null)
		{
			if (device != null)
				user.CurrentDevice = device;
			// The count before adding gives the new user the next free slot.
			user.PlayerIndex = _loggedInUsers.Count;
			_loggedInUsers.Add(user);
			OnUserConnected.SafeCall(user);
			// Recomputed on each login: true while fewer than two logged-in users hold
			// controller-class devices, so one gamepad plus keyboard gives true and two gamepads
			// give false.
			TreatKeyboardAsSingleDevice = _loggedInUsers.Count(loggedUser => loggedUser.CurrentDevice != null && loggedUser.CurrentDevice.DeviceClass == InputDeviceClass.Controller) < 2;
		}

		public void LogOutUser(PcInputUser user)
		{
			// The event fires only for a user that was logged in, so repeated calls are silent.
			if (_loggedInUsers.Contains(user))
			{
				_loggedInUsers.Remove(user);
				OnUserDisconnected.SafeCall(user);
			}
		}

		public PcInputUser CreateNewUser(string name = null, int indexInList = -1)
		{
			return UserCollection.CreateAndAddNewUser(name, indexInList);
		}

		public void DeleteUser(PcInputUser user, bool keepNull = true)
		{
			UserCollection.DeleteUser(user, keepNull);
		}

		public string GetDefaultNameForNewUser()
		{
			return UserCollection.GetDefaultNameForNewUser();
		}

		public void LoginDefaultUser()
		{
			if (LoggedInUsers.Contains(UserCollection.DefaultUser))
			{
				Log("Default User is already Logged in");
				return;
			}

			LogInUser(UserCollection.DefaultUser);
			// Tells Update to bind the next device the player uses to this default user.
			ShouldDetectDeviceForDefaultPlayer = true;
			UserCollection.DefaultUser.SetAsSteamUser();
			GetDefaultUserDetailsAsync(UserCollection.DefaultUser, UserCollection.DefaultUser.SetDetails);
		}

		/// <summary>
		/// Returns the InControl active device if it had a button press or a D-pad or left-stick
		/// change and no logged-in user owns it; failing that, a detected keyboard that nobody
		/// owns; otherwise null.
		/// </summary>
		private InputDevice DetectDevice()
		{
			InputDevice device = InControl.InputManager.ActiveDevice;
			bool hasControlInput = device.DPad.HasChanged || device.LeftStick.HasChanged;

			if (device.AnyButtonWasPressed || hasControlInput)
			{
				if (LoggedInUsers.All(user => user.CurrentDevice != InputManager.ActiveDevice))
				{
					return InControl.InputManager.ActiveDevice;
				}
			}
			KeyboardDevice keyboard = KeyboardDevice.Detect();
			if (keyboard != null && LoggedInUsers.All(user => user.CurrentDevice != keyboard))
			{
				return keyboard;
			}
			
			return null;
		}

		private bool _connectedToSteam;

		public bool ShouldDetectDeviceForDefaultPlayer;
		/// <summary>
		/// Set when a device is detected and cleared on the first frame with none, so input that
		/// goes on for several frames counts as one detection.
		/// </summary>
		private bool _isInNewDeviceCooldown;
		private bool _pendingSaveUsers;

		public void Update()
		{
			if (!StaticData.HasLoadedMainScenes)
			{
				return;
			}
			
			if (_loggedInUsers.Count == 0)
			{
				LoginDefaultUser();
			}

			InputDevice device = DetectDevice();
			if (device != null && !_isInNewDeviceCooldown)
			{
				_isInNewDeviceCooldown = true;

				// The default player is bound only once; clearing the flag stops later devices
				// from taking over.
				if (ShouldDetectDeviceForDefaultPlayer)
				{
					UserCollection.DefaultUser.CurrentDevice = device;
					ShouldDetectDeviceForDefaultPlayer = false;
					InputHandler.Instance.OnFocusedDeviceTypeChanged.SafeCall();
				}
			}
			else if (device == null)
			{
				_isInNewDeviceCooldown = false;
			}

			// Any key press while the default player is still unbound gives it the keyboard, even
			// when DetectDevice returned nothing this frame.
			if (ShouldDetectDeviceForDefaultPlayer && UnityEngine.Input.anyKeyDown)
			{
				KeyboardDevice keyboard = KeyboardDevice.Detect();
				if (keyboard != null)
				{
					UserCollection.DefaultUser.CurrentDevice = keyboard;
				}
			}
			
			if (_pendingSaveUsers && !StaticData.IsInRace)
			{
				SaveUsers();
                _pendingSaveUsers = false;
			}

			// If the login screen opens during a race that is not paused, the race is paused.
			if (StaticData.IsInRace && !TimeManager.isPaused && UIStateManager.IsStateActive("USER_LOGIN"))
			{
				HudManager.Instance.PauseGame(0);
			}
		}
		
		private PlatformManagerSteam _steam;
		private AccountProviderSteam _accountProvider;
		private LeaderboardProviderSteam _leaderboardProvider;

		private string _playerName;
		private Texture2D _playerTexture;
		/// <summary>
		/// Static so the static path helpers can read it; it stays 0 until Steam returns the player
		/// ID.
		/// </summary>
		private static ulong _steamId;
		private ulong[] _friendList;
		private bool _hasLoadedPlayerName;
		private bool _hasLoadedPlayerTexture;

		public void SetSaveDataUser(IInputUser user)
		{
			
		}

		public bool IsSavingOrLoadingData => false;
		/// <summary>
		/// With _steamId 42, user ID 1001 and file "scores" the result is "42/1001_scores.sav"; a
		/// null user gives "42/0000_scores.sav".
		/// </summary>
		public static string GetFileNameToSave(IInputUser user, string fileName)
		{
			string userId = "0000";
			// If user is null, save as 0000 user (is SteamUser)
			if (user != null)
			{
				userId = user.Id.AsString;
			}

			return _steamId + "/" + userId + "_" + fileName + ".sav";
		}

		public static string GetSaveRootPath()
		{
			var rootPath = Application.persistentDataPath;
			
			return rootPath;
		}
		
		public static void Encode(byte[] data)
		{
		}
		
		/// <summary>
		/// The first block only logs a sample of the bytes. The second creates the folder,
		/// overwrites the file and reports Success, or UnknownError if any step throws.
		/// </summary>
		public void SaveData(IInputUser user, string filename, byte[] data, OnSaveFinished onSaveFinished)
		{
			string fileToSave = GetFileNameToSave(user, filename);
			var path = $"{GetSaveRootPath()}/{fileToSave}";

			Debug.Log(@"Saving data to Path: " + path);

			try
			{
				var encodedData = "";
				var maxSampleLength = 30;

				// The sample stops before the last byte: for data {7, 12} only "7" is logged.
				for (var i = 0; i < maxSampleLength; i++)
				{
					// Ensure we don't go past the data array bounds
					if (i >= data.Length - 1) break;
					
					encodedData += data[i].ToString();
				}
				
				Debug.Log(@"SAVING > encoded data: " + encodedData);
			}
			catch (Exception e)
			{
				Debug.Log(@"SaveData Try Catch Error: " + e.Message);
			}

			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));

				using (var writer = new BinaryWriter(File.Open(path, FileMode.Create)))
				{
					writer.Write(data);
				}

				onSaveFinished.SafeCall(ESaveDataResult.Success);
			}
			catch (Exception e)
			{
				Debug.Log($@"Not able to save data: " + e.Message);
				onSaveFinished.SafeCall(ESaveDataResult.UnknownError);
			}
		}

		public void LoadData(IInputUser user, string filename, OnLoadFinished onLoadFinished)
		{
			byte[] data = LoadDataSynchronous(user, filename);

			// An empty file is reported as NoData, the same as a missing one.
			if (data != null && data.Length > 0)
			{
				onLoadFinished.SafeCall(ELoadDataResult.Success, data);
			}
			else
			{
				onLoadFinished.SafeCall(ELoadDataResult.NoData, null);
			}
		}

		/// <summary>
		/// Pairs a candidate save path with the timestamp parsed from its name.
		/// </summary>
		public class PossibleFile
		{
			public string path;
			public long timeStamp;
		}
		
		/// <summary>
		/// Expects the list newest first and reverses it in place, so the caller's list ends up
		/// oldest first; it then deletes the Count - 50 oldest files and keeps the newest 50, so 60
		/// files lose 10. A failed delete is logged and rethrown.
		/// </summary>
		public static void CleanUpOlderFiles(List<PossibleFile> files)
		{
			if (files.Count < 50)
			{
				return;
			}

			files.Reverse();

			var filesToRemove = files.Take(files.Count - 50);

			foreach (var file in filesToRemove)
			{
				try
				{
					File.Delete(file.path);
				}
				catch (Exception e)
				{
					Debug.Log(e);
					throw;
				}
			}
		}

		/// <summary>
		/// In versioned mode it reads the newest file that passes IsSaveDataValid and falls back to
		/// the plain file if none does. The plain file returns null when it is missing or the read
		/// throws.
		/// </summary>
		public static byte[] LoadDataSynchronous(IInputUser user, string filename, bool versionedSaveData = false)
		{
			string fileToLoad = GetFileNameToSave(user, filename);
			string savePath = GetSaveRootPath() + "/" + fileToLoad;
			
			// Check if versionedSaveData
			if (versionedSaveData)
			{
				var savedFiles = Directory.GetFiles(GetSaveRootPath() + '/' + _steamId);
				var possibleFiles = new List<PossibleFile>();

				foreach (var filePath in savedFiles)
				{
					var possibleFile = new PossibleFile();
					// A name qualifies only when splitting on '!' gives three or more parts and
					// the second is a number, as in "save!12345!a.sav", whose timestamp is 12345.
					string[] splitResults = filePath.Split('!');

					if (splitResults.Length > 2)
					{
						long timeStamp;
						if (long.TryParse(splitResults[1], out timeStamp))
						{
							possibleFile.path = filePath;
							possibleFile.timeStamp = timeStamp;
							possibleFiles.Add(possibleFile);
						}
						else
						{
							continue;
						}
					}
					else
					{
						continue;
					}
				}

				// Sort files based on TimeStamps
				possibleFiles = possibleFiles.OrderByDescending(x => x.timeStamp).ToList();

				Debug.Log("Files Found: " + possibleFiles.Count);

				var debugString = new StringBuilder();
				foreach (var file in possibleFiles)
				{
					debugString.AppendLine(file.path);
				}

				Debug.Log(debugString.ToString());

				foreach (var possibleFile in possibleFiles)
				{
					var data = File.ReadAllBytes(possibleFile.path);
					if (SteamPersistenceProvider.IsSaveDataValid(data))
					{
						Debug.Log("Loading From: " + possibleFile.path);

						// Old files are pruned only after a valid file is found among more than 50
						// candidates.
						if (possibleFiles.Count > 50)
						{
							CleanUpOlderFiles(possibleFiles);
						}

						return data;
					}
					else
					{
						Debug.Log("Failed to read from: " + possibleFile.path);
					}
				}

				Debug.Log("[VERSIONED LOAD] Not able to load versioned file, loading old file");
			}

			Log("Trying to load data from Path: " + savePath);
			try
			{
				if (File.Exists(savePath))
				{
					byte[] data = File.ReadAllBytes(savePath);
					Encode(data);
					return data;
				}
			}
			catch (Exception e)
			{
				Log($@"Not able to load data: " + e.Message);
				return null;
			}

			return null;
		}

		public void Shutdown()
		{
			_steam.Shutdown();
		}

		public void ShowFullGameOnStore()
		{
			SteamFriends.ActivateGameOverlayToWebPage("https://store.steampowered.com/app/389140/");
		}

		public string GetMainPlayerUniqueId()
		{
			return _steamId.ToString();
		}

		public string GetMainPlayerName()
		{
			return _playerName;
		}

		public void DownloadAndApplyCloudSave()
		{
			BraneviaCloudData.LoadFromCloud();
		}

		public bool HasPurchasedProductSync(ExtraContentManager.Product product)
		{
			AppId_t appId = new AppId_t(product.SteamId);
			return SteamApps.BIsDlcInstalled(appId);
		}

		/// <summary>
		/// The user argument is not read: the details always belong to the player in _steamId.
		/// </summary>
		public void GetDefaultUserDetailsAsync(PcInputUser user, Action<string, Texture2D, ulong> callback)
		{
			EventProxy.StartCoroutine(InternalGetDefaultUserDetailsAsync(callback));
		}

		/// <summary>
		/// Waits for the player ID, requests name and avatar together, waits for both flags, hands
		/// the results to the callback, then asks for the friends list.
		/// </summary>
		private IEnumerator InternalGetDefaultUserDetailsAsync(Action<string, Texture2D, ulong> callback)
		{
			yield return new WaitUntil(() => _steamId != 0);
			Log("Requested current User ID: " + _steamId);
			_accountProvider.RequestPlayerName(_steamId, OnPlayerNameReceived);
			_accountProvider.RequestPlayerAvatar(_steamId, AvatarSize.LARGE, OnPlayerAvatarReceived);

			yield return new WaitUntil(() => _hasLoadedPlayerName);
			Log("Player Name Loaded: " + _playerName);
			yield return new WaitUntil(() => _hasLoadedPlayerTexture);
			// The avatar can be null, and the callback then receives null.
			if (_playerTexture != null)
			{
				Log(@"Player Texture Loaded: " + _playerTexture.height + " " + _playerTexture.width);
			}
			callback(_playerName, _playerTexture, _steamId);

			_accountProvider.RequestFriendsIdList(OnFriendsIdListReceived);
		}

		public void GetUserPictureAsync(ulong userId, Action<Texture2D> callback)
		{
			_accountProvider.RequestPlayerAvatar(userId, AvatarSize.LARGE, (success, playerId, texture2D) =>
			{
				Log(playerId + " Picture Received? " + success);
				callback(texture2D);
			});
		}

		/// <summary>
		/// On failure the previous list is kept, which is null if none has loaded yet.
		/// </summary>
		private void OnFriendsIdListReceived(bool success, ulong[] friendList)
		{
			if (success)
			{
				_friendList = friendList;
			}
			else
			{
				Log("Failed to acquire Steam Friend List");
			}
		}

		private void OnPlayerAvatarReceived(bool success, ulong id, Texture2D playerAvatar)
		{
			// The flag is set even when the request failed, so the coroutine never waits forever
			// and simply passes on a null texture.
			_playerTexture = playerAvatar;
			_hasLoadedPlayerTexture = true;
		}

		private void OnPlayerNameReceived(bool success, ulong id, string playerName)
		{
			_playerName = playerName;
			_hasLoadedPlayerName = true;
		}

		public static void Log(string format, params object[] parameters)
		{
		}

		public ILeaderboardProvider GetInitializedLeaderboardProvider()
		{
			return _leaderboardProvider;
		}

		// Expose the steamId
		public ulong GetDefaultUserSteamId()
		{
			return _steamId;
		}

		public ulong[] GetDefaultUserFriends()
		{
			return _friendList;
		}
	}
}
