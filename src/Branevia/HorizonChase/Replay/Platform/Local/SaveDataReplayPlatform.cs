/*
 * Stores each local player's replays in one fixed-size save file per user through the input
 * platform's LoadData and SaveData. Initialize subscribes to player-list changes, and each new
 * user's file is loaded, decoded by LoadRawData and placed in LocalReplayCache. GetMetadata waits
 * until those loads finish before reading the cache. SaveReplay only queues the user.
 * SaveDataRoutine then handles one user at a time: it encodes the cached record into the shared
 * static buffer on a pool thread and hands the buffer to the platform. Lookups by key read the
 * cache directly, and GetReplayData answers synchronously.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Input.Platform;
using Branevia.HorizonChase.Replay;
using Branevia.HorizonChase.Replay.Serializer;
using Branevia.HorizonChase.Utils;
using Branevia.Util;
using UnityEngine;

namespace Branevia.HorizonChase.Replay.Platform.Local
{
	#region Platform Implementation
	public class SaveDataReplayPlatform : IReplayPlatform
	{
		private const int _trackIdDataSize = 128;
		private const int _carIdDataSize = 64;
		/// <summary>
		/// 196 bytes per track: 128 for the track id, 64 for the car id and 4 for the float time.
		/// </summary>
		private const int _metadataSizeForEachTrack = _trackIdDataSize + _carIdDataSize + 4; // + float TotalTime

		private const int _dataSizeForEachTrack = 15000;

		private const int _maxNumTracks = 200;

		private const int _fileHeaderSize = 2; // version + number of tracks saved
		/// <summary>
		/// 2 + 196 × 200 = 39,202 bytes of header, followed by 200 data slots of 15,000 bytes each.
		/// </summary>
		private const int _totalHeaderSize = _fileHeaderSize + _metadataSizeForEachTrack * _maxNumTracks;
		private const int _totalReplayDataSize = _dataSizeForEachTrack * _maxNumTracks;

		/// <summary>
		/// 39,202 + 3,000,000 = 3,039,202 bytes; the whole buffer is handed to the platform on
		/// every save, however many tracks are in use.
		/// </summary>
		private const int _totalSaveDataSize = _totalHeaderSize + _totalReplayDataSize;
		/// <summary>
		/// Static and reused for every save; SaveDataRoutine serializes only one user at a time
		/// into it.
		/// </summary>
		private static readonly byte[] _saveDataBuffer = new byte[_totalSaveDataSize];

		private const string _saveDataFilename = "replay_data";

		//  Version 2 adds Live Trials support
		private const int _rawDataVersionBase = 1;
		/// <summary>
		/// Version 1 files carry no live-trials section; LoadRawData rejects any version byte
		/// outside 1..2.
		/// </summary>
		private const int _rawDataVersionLiveTrials = 2;
		private const int _rawDataVersionLatest = _rawDataVersionLiveTrials;

		public bool ReturnsPartialResults { get { return false; } }

		#region Data encoding/decoding
		private static int GetOffsetForMetadata(int trackIndex)
		{
			// Example: track index 2 starts at 2 + 2 × 196 = 394.
			return _fileHeaderSize + trackIndex * _metadataSizeForEachTrack;
		}
		private static int GetOffsetForData(int trackIndex)
		{
			// Example: track index 2 starts at 39,202 + 2 × 15,000 = 69,202.
			return _totalHeaderSize + trackIndex * _dataSizeForEachTrack;
		}

		private LocalReplayUserData LoadRawData(byte[] rawData)
		{
			var version = rawData[0];
			// A version outside 1..2 returns null, which OnPlayerListChanged reports as a parse
			// error.
			if (version < _rawDataVersionBase || version > _rawDataVersionLatest)
			{
				return null;
			}

			var userData = new LocalReplayUserData();
			try
			{
				// Read existing data
				var numTracksSaved = rawData[1];
				for (int trackIndex = 0; trackIndex < numTracksSaved; ++trackIndex)
				{
					var trackData = new LocalReplayTrackData();
					var offsetMetadata = GetOffsetForMetadata(trackIndex: trackIndex);
					string trackId = BytePacker.UnpackString(bytes: rawData, index: offsetMetadata, numBytes: _trackIdDataSize);
					trackData.CarId = BytePacker.UnpackString(bytes: rawData, index: offsetMetadata + _trackIdDataSize, numBytes: _carIdDataSize);
					trackData.Time = BitConverter.ToSingle(value: rawData, startIndex: offsetMetadata + _trackIdDataSize + _carIdDataSize);

					int offsetData = GetOffsetForData(trackIndex: trackIndex);
					trackData.ReplayData = new byte[_dataSizeForEachTrack];
					// Each slot is read in full, 15,000 bytes, whatever the replay's real length.
					Array.Copy(sourceArray: rawData, sourceIndex: offsetData, destinationArray: trackData.ReplayData, destinationIndex: 0, length: _dataSizeForEachTrack);

					trackData.TrackId = trackId;

					var serializer = new CompressedReplaySerializer();
					// We need to reserialize the replay using the compressed serializer because, in some
					// platforms, we were saving the data using the delta serializer, which can't be uploaded online.
					// We don't need to do this for imported replays (because they are already saved
					// compressed), only for replay serialized on console.
					trackData.ReplayData = serializer.Reserialize (data: trackData.ReplayData, maxTime: trackData.Time);

					// Stored under the track id read from the slot, so slot order carries no
					// meaning.
					userData.TrackData[key: trackId] = trackData;
				}

				// Live trials data
				if (version >= _rawDataVersionLiveTrials) {
					uint savedNumSeasons = 0;
					// The live-trials section begins right after the last used world-tour slot;
					// with 3 tracks saved it starts at 39,202 + 3 × 15,000 = 84,202.
					int offset = GetOffsetForData(trackIndex: numTracksSaved);
					offset = BytePacker.UnpackInt(bytes: rawData, startIdx: offset, value: out savedNumSeasons);
					// The value read into savedNumSeasons is the season id that SaveRawData packs
					// at this spot.
					userData.LiveTrialsSeasonId = (int)savedNumSeasons;

					int numTracksSaved2 = rawData[offset++];
					// Two single bytes follow: the count of saved races, then the array length to
					// allocate.
					int numTracksTotal = rawData[offset++];
					userData.LiveTrialsData = new LocalReplayTrackData[numTracksTotal];

					for (int ri = 0; ri < numTracksSaved2; ++ri)
					{
						// Each entry is a race index byte, 64 bytes of car id, a 4-byte float time
						// and a full 15,000-byte replay.
						var raceIndex = rawData[offset++];

						// The time's start index is formed by advancing offset past the car id
						// inside the initializer, and the offset += 4 below then skips the float.
						var trackData = new LocalReplayTrackData
						{
                            CarId = BytePacker.UnpackString(bytes: rawData, index: offset, numBytes: _carIdDataSize),
                            Time = BitConverter.ToSingle(value: rawData, startIndex: offset += _carIdDataSize)
                        };

						// Replay data
						offset += 4;
						trackData.ReplayData = new byte[_dataSizeForEachTrack];
						Array.Copy(sourceArray: rawData, sourceIndex: offset, destinationArray: trackData.ReplayData, destinationIndex: 0, length: _dataSizeForEachTrack);
						offset += _dataSizeForEachTrack;

						var serializer = new CompressedReplaySerializer();
						// We need to reserialize the replay using the compressed serializer because, in some
						// platforms, we were saving the data using the delta serializer, which can't be uploaded online.
						// We don't need to do this for imported replays (because they are already saved
						// compressed), only for replay serialized on console.
						trackData.ReplayData = serializer.Reserialize (data: trackData.ReplayData, maxTime: trackData.Time);

						// raceIndex must be below numTracksTotal; otherwise the
						// IndexOutOfRangeException is caught below and the whole load returns
						// null.
						userData.LiveTrialsData[raceIndex] = trackData;
					}
					if (userData.LiveTrialsData != null) {
						SwitchLog.Log("Loaded data Length:" + userData.LiveTrialsData.Length);
						SwitchLog.Log("Loaded tracks from Live Trials:");
						for (int i = 0; i < userData.LiveTrialsData.Length; i++) {
							LocalReplayTrackData userDataTrack = userData.LiveTrialsData[i];
							if (userDataTrack == null) {
								SwitchLog.Log("No Data for index: " + i);
							} else {
								SwitchLog.Log(userDataTrack.TrackId + " " + userDataTrack.CarId + " " + userDataTrack.ReplayData.Length + "bytes");
							}
						}
					}
				}
				
			}
			catch (Exception e)
			{
				SwitchLog.Log("Parsing Live Trials Exception:");
				SwitchLog.Log(e.ToString());
				// Any failure discards every track parsed so far, and OnPlayerListChanged then
				// starts the user with an empty record.
				userData = null;
			}

			return userData;
		}
		private void SaveRawData(LocalReplayUserData userData, byte[] rawData)
		{
			// Always writes the latest version, so a version 1 file gains a live-trials section on
			// its next save.
			rawData[0] = _rawDataVersionLatest;
			// The count and the slot indexes follow the dictionary's enumeration order;
			// LoadRawData restores entries by their stored track id.
			rawData[1] = (byte)userData.TrackData.Count;
			int i = 0;
			int offset;
			foreach (var trackId in userData.TrackData.Keys)
			{
				var trackData = userData.TrackData[key: trackId];

				// World tour metadata
				offset = GetOffsetForMetadata(trackIndex: i);
				BytePacker.PackString(bytes: rawData, index: offset, value: trackId, numBytes: _trackIdDataSize);
				BytePacker.PackString(bytes: rawData, index: offset + _trackIdDataSize, value: trackData.CarId, numBytes: _carIdDataSize);
				Array.Copy(
					sourceArray: BitConverter.GetBytes(value: trackData.Time),
					sourceIndex: 0,
					destinationArray: rawData,
					destinationIndex: offset + _trackIdDataSize + _carIdDataSize,
					length: 4
				);

				// World tour data
				offset = GetOffsetForData(trackIndex: i);
				// Copies ReplayData at its own length into the slot; LoadRawData later reads the
				// full 15,000 bytes back.
				Array.Copy(sourceArray: trackData.ReplayData, sourceIndex: 0, destinationArray: rawData, destinationIndex: offset, length: trackData.ReplayData.Length);
				++i;
			}

			// Live trials data
			SwitchLog.Log("Logging LIVE TRAILS local save");
			// Written where LoadRawData looks for it, right after the last world-tour slot used.
			offset = GetOffsetForData(trackIndex: i);
			SwitchLog.Log("DataIndex: " + offset);
			SwitchLog.Log("userData: " + userData);
			SwitchLog.Log("userData.LiveTrialsData: " + userData.LiveTrialsData);
			SwitchLog.Log("userData.LiveTrialsData.Length: " + userData.LiveTrialsData.Length);
			var liveTrialsRaceTotal = userData.LiveTrialsData.Length;
			SwitchLog.Log("liveTrialsRaceTotal: " + liveTrialsRaceTotal);
			var liveTrialsRaceCount = userData.LiveTrialsData.Count(item => item != null);
			SwitchLog.Log("liveTrialsRaceCount: " + liveTrialsRaceCount);

			// The season id is packed first, then the count of non-null races and the array length
			// as single bytes, in the order LoadRawData reads them.
			offset = BytePacker.PackInt(bytes: rawData, startIdx: offset, value: (uint)userData.LiveTrialsSeasonId);

			rawData[offset++] = (byte)liveTrialsRaceCount;
			rawData[offset++] = (byte)liveTrialsRaceTotal;
			
            for (int index = 0; index < liveTrialsRaceTotal; ++index)
            {
                LocalReplayTrackData trackData = userData.LiveTrialsData[index];

                 // Empty races are skipped; the index byte written for each entry lets the loader
                 // put it back at its position.
                 if (trackData == null)
                 {
                     SwitchLog.Log("trackData null, continuing");
                     continue;
                 }

                SwitchLog.Log("Doing live trials save stuff");

                rawData[offset++] = (byte)index;
                BytePacker.PackString(bytes: rawData, index: offset, value: trackData.CarId, numBytes: _carIdDataSize);
                offset += _carIdDataSize;
                Array.Copy(
                    sourceArray: BitConverter.GetBytes(value: trackData.Time),
                    sourceIndex: 0,
                    destinationArray: rawData,
                    destinationIndex: offset,
                    length: 4
                );
                offset += 4;
                Array.Copy(sourceArray: trackData.ReplayData, sourceIndex: 0, destinationArray: rawData, destinationIndex: offset, length: trackData.ReplayData.Length);
                // Advances by the full slot size, not the copied length, to keep the stride
                // LoadRawData expects.
                offset += _dataSizeForEachTrack;
            }
		}
		#endregion

		#region Initialization
		public void Initialize()
		{
			// Guarded so repeat calls neither subscribe twice nor start a second save coroutine.
			if (_initialized)
			{
				return;
			}

			InputHandler.Instance.OnPlayerListChanged += OnPlayerListChanged;
			// Runs once right away for players already present.
			OnPlayerListChanged();

			EventProxy.StartCoroutine(
				SaveDataRoutine()
			);
			_initialized = true;
		}

		private void OnPlayerListChanged()
		{
			// Check all registered players, and load their save data
			foreach (var player in InputHandler.Instance.Players)
			{
				var user = player.User;
				if (LocalReplayCache.HasDataForUser(user: user))
				{
					continue;
				}
				// Skips users whose load is still in flight; entries here are never removed, and
				// HasDataForUser covers users once their data is cached.
				if (_loadingDataForUsers.Contains (item: user))
				{
					continue;
				}

				// We don't have data stored for this user, load it and store it
				_loadingDataForUsers.Add (item: user);
				// GetMetadataRoutine waits for this to reach zero before reading the cache.
				++_pendingUsers;
				InputHandler.Instance.Platform.LoadData(
					user: user,
					filename: _saveDataFilename,
					onLoadFinished: (ELoadDataResult result, byte[] data) =>
					{
						--_pendingUsers;
						LocalReplayUserData userData = null;
						if (result == ELoadDataResult.Success)
						{
							userData = LoadRawData(data);
							if (userData == null)
							{
								Debug.LogWarningFormat("[SaveDataReplayPlatform] Error parsing data for {0}", user.Name);
							}
						} else
						{
							if (result != ELoadDataResult.NoData)
							{
								Debug.LogWarningFormat("[SaveDataReplayPlatform] Error loading data for {0}: {1}", user.Name, result);
							}
						}
						// Missing, unreadable and unparsable data all fall back to an empty
						// record, so every loaded user ends up cached and SaveReplay accepts them.
						if (userData == null)
						{
							userData = new LocalReplayUserData();
						}
						LocalReplayCache.UpdateCachedData (user: user, data: userData);
					}
				);
			}
		}

		private readonly List<IInputUser> _loadingDataForUsers = new List<IInputUser> ();
		private int _pendingUsers = 0;
		private bool _initialized = false;

		#endregion

		public int GetBuiltInDataCount(IReplayPlatformEntryKey trackId)
		{
			// Counts how many cached users hold a replay for the key, either for the world-tour
			// track or for the key's live-trials season and race.
			var key = GetKey(key: trackId);
			return key.IsLiveTrials ?
				LocalReplayCache.GetCachedDataCountForTrack (seasonId: key.SeasonId, trackId: key.TrackId) :
				LocalReplayCache.GetCachedDataCountForTrack (trackId: key.LeaderboardId);
		}

		private SaveDataReplayPlatformEntryKey GetKey(IReplayPlatformEntryKey key)
		{
			// Unboxing cast; a key from another platform throws InvalidCastException.
			return (SaveDataReplayPlatformEntryKey)key;
		}

		public IReplayPlatformEntryKey GetKeyForWorldTour(string trackId)
		{
			SwitchLog.Log("SaveData::GetKeyForWorldTour trackID:{0}", trackId);
			return new SaveDataReplayPlatformEntryKey (id: trackId);
		}

		public IReplayPlatformEntryKey GetKeyForLiveTrials(int seasonId, int trackId)
		{
			SwitchLog.Log("SaveData::GetKeyForLiveTrials seasonId:{0} trackID:{1}", seasonId, trackId);
			return new SaveDataReplayPlatformEntryKey (seasonId: seasonId, trackId: trackId);
		}

		public void SaveReplay(IReplayPlatformEntryKey trackId, ReplayMetadata metadata, byte[] data)
		{
			// NOTE We don't really care about the trackId at this point,
			// since we will be storing all progress in one file.
			
			if (metadata.LocalUser == null)
			{
				Debug.LogError("[SaveDataReplayPlatform] LocalUser is null!");
				return;
			}

			var user = metadata.LocalUser;
			if (!LocalReplayCache.HasDataForUser(user: user))
			{
				Debug.LogErrorFormat("[SaveDataReplayPlatform] User {0} has no cached data!", user.Name);
				return;
			}

			// A user queued twice is simply saved twice.
			_saveQueue.Add (item: user);
		}

		private readonly List<IInputUser> _saveQueue = new List<IInputUser>();

		private IEnumerator SaveDataRoutine()
		{
			while (true)
			{
				// Coroutine on the main thread: it waits for work, then takes one queued user
				// through to completion before the next.
				yield return new WaitUntil(() => _saveQueue.Count > 0);
				IInputUser user = _saveQueue[0];
				_saveQueue.RemoveAt(0);

				// Serialize it on a different thread
				bool dataReady = false;
				// SaveRawData runs on a pool thread; if it throws, the exception is only logged,
				// dataReady is still set and the buffer is sent as it stands.
				System.Threading.ThreadPool.QueueUserWorkItem (
					callBack: obj =>
					{
						var userData = LocalReplayCache.GetCachedData (user: user);

						SwitchLog.Log("SaveReplayPlatform saving: " + _saveDataBuffer.Length);
						try
						{
							SaveRawData (userData: userData, rawData: _saveDataBuffer);
						}
						catch (Exception e)
						{
                            SwitchLog.Log(e.ToString());
						}

						SwitchLog.Log("Finished SAVERAWDATA: " + _saveDataBuffer.Length);
						dataReady = true;
					}
				);

				// Wait serialization to finish and send the data to the platform
				yield return new WaitUntil(() => dataReady);

				bool saveFinished = false;

				SwitchLog.Log("Saving data to PLATFORM: " + _saveDataBuffer.Length + "bytes");
				// The platform's result is ignored; the loop only waits for the callback before
				// the shared buffer can be refilled.
				InputHandler.Instance.Platform.SaveData (
					user: user, 
					filename: _saveDataFilename, 
					data: _saveDataBuffer, 
					onSaveFinished: result =>
					{
						saveFinished = true;
					}
				);
				yield return new WaitUntil(() => saveFinished);
			}
		}

		#region GetMetadata
		private IEnumerator GetMetadataRoutine(SaveDataReplayPlatformEntryKey key, OnReplayMetadataResult onResultCallback, List<ReplayMetadata> resultList)
		{
			// Note, this is tied to the main Unity Thread.
			yield return new WaitUntil(() => _pendingUsers == 0);

			// Copies the keys up front so the list stays fixed while the loop reads the cache.
			var usersToRead = LocalReplayCache.GetCachedUsers().ToList();
			for (int i = 0; i < usersToRead.Count; ++i)
			{
				IInputUser user = usersToRead[i];
				var trackData = key.IsLiveTrials ? 
					LocalReplayCache.GetCachedData (user: user, seasonId: key.SeasonId, trackId: key.TrackId) : 
					LocalReplayCache.GetCachedData (user: user, trackId: key.LeaderboardId);
				if (trackData != null)
				{
					var metadata = new ReplayMetadata
					{
						LocalUser = user,
						PlatformUser = new LocalReplayUser(user: user),
						UserName = user.Name,
						CarId = trackData.CarId,
						TotalTime = trackData.Time,
					};
					resultList.Add(item: metadata);
				}
			}

			onResultCallback.Invoke(result: resultList);
		}


		public void GetMetadata(EOnlineUserFilter onlineFilter, IReplayPlatformEntryKey trackId, int startPos, int endPos, OnReplayMetadataResult onResultCallback, List<ReplayMetadata> resultList = null)
		{
			// onlineFilter, startPos and endPos are not used, and matches are appended to
			// resultList rather than replacing its contents.
			if (resultList == null)
			{
				resultList = new List<ReplayMetadata>();
			}

			EventProxy.StartCoroutine(
				GetMetadataRoutine (key: GetKey (key: trackId), onResultCallback: onResultCallback, resultList: resultList)
			);
		}
		#endregion

		#region GetReplayData

		/// <summary>
		/// Wraps an input user so replay entries point back to the local player; equality compares
		/// the wrapped IInputUser by reference.
		/// </summary>
		private class LocalReplayUser : IReplayPlatformUser
		{
			public readonly IInputUser User;
			public LocalReplayUser(IInputUser user)
			{
				User = user;
			}

			public string Username { get { return User.Name; } }
			public Texture2D Picture {
				get { return User.Picture; }
			}
			public void LoadPicture(int priority, Action onLoaded = null)
			{
				onLoaded.SafeCall();
			}
			public override bool Equals(object obj)
			{
				var user = obj as LocalReplayUser;
				return user != null && user.User == User;
			}

			public override int GetHashCode()
			{
				return -143653458 + User.GetHashCode();
			}
		}

		public bool GetReplayData(
			IReplayPlatformEntryKey trackId,
			IReplayPlatformUser user,
		    OnReplayDataResult onResultCallback)
		{
			// Returns false at once for users not created by this class's GetMetadata. A known
			// user with no cache entry records NoData and also returns false, without calling
			// back. Otherwise the callback runs synchronously with the replay bytes or null,
			// before the method returns true.
			var viewModelUser = user as LocalReplayUser;
			if (viewModelUser == null)
			{
				return false;
			}

			if (!LocalReplayCache.HasDataForUser(user: viewModelUser.User))
			{
				StaticData.LastReplayGetDataResult = EGetReplayDataResult.NoData;
				return false;
			}

			var key = GetKey(key: trackId);
			var trackData = key.IsLiveTrials ? 
				LocalReplayCache.GetCachedData (user: viewModelUser.User, seasonId: key.SeasonId, trackId: key.TrackId) : 
				LocalReplayCache.GetCachedData (user: viewModelUser.User, trackId: key.LeaderboardId);
			var data = trackData != null ? trackData.ReplayData : null;
			StaticData.LastReplayGetDataResult = data != null ? EGetReplayDataResult.Success : EGetReplayDataResult.NoData;
			onResultCallback (result: data);

			return true;
		}
		#endregion
	}

	#endregion
}
