/*
 * Serves read-only replays shipped under the streaming assets folder, with one subdirectory per
 * key. GetMetadata and GetBuiltInDataCount both go through PopulateMetadata. It scans a track's
 * directory once and keeps the parsed list in _tracksMetadata for later calls. GetReplayData then
 * reads the matching .replaydata file for a user taken from that metadata.
 * CacheStreamingAssetsPath must run before any path is built, and GetMetadata and GetReplayData
 * call it on the calling thread before handing work to the thread pool, where their callbacks
 * fire. Saving is a no-op.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Utils;
using UnityEngine;

namespace Branevia.HorizonChase.Replay.Platform.Local
{
	public class BuiltInReplayPlatform : IReplayPlatform
	{
		public bool ReturnsPartialResults {
			get { return false; }
		}

		protected string GetBasePath(string trackId)
		{
			// Example: track id "t1" gives <streaming assets>/Replays/v3/t1, so user "player1" has
			// t1/player1.replaymetadata and t1/player1.replaydata; _streamingAssetsPath must
			// already be set by CacheStreamingAssetsPath.
			return Path.Combine(_streamingAssetsPath, string.Format ("Replays/v3/{0}", trackId));
		}
		protected string GetMetadataPath(string trackId, string userName)
		{
			return Path.Combine(GetBasePath(trackId), string.Format ("{0}.replaymetadata", userName));
		}
		protected string GetDataPath(string trackId, string userName)
		{
			return Path.Combine(GetBasePath(trackId), string.Format ("{0}.replaydata", userName));
		}
		
		/// <summary>
		/// Static, so all instances share it; filled once from Application.streamingAssetsPath and
		/// not read again.
		/// </summary>
		private static string _streamingAssetsPath = null;

		private static void CacheStreamingAssetsPath()
		{
			if (_streamingAssetsPath == null)
			{
				_streamingAssetsPath = Application.streamingAssetsPath;
			}
		}

		string GetKey(IReplayPlatformEntryKey trackId)
		{
			// Casts the key, so a key made by another platform throws InvalidCastException; keys
			// must come from this class's GetKeyForWorldTour or GetKeyForLiveTrials.
			return ((BuiltInReplayPlatformEntryKey)trackId).LeaderboardId;
		}

		public IReplayPlatformEntryKey GetKeyForWorldTour(string trackId)
		{
			return new BuiltInReplayPlatformEntryKey(trackId);
		}
		public IReplayPlatformEntryKey GetKeyForLiveTrials(int seasonId, int trackId)
		{
			// Example: season 3, track 5 gives "live_trials_season_3_track_5", which is also the
			// folder name looked up under Replays/v3.
			return new BuiltInReplayPlatformEntryKey(string.Format("live_trials_season_{0}_track_{1}", seasonId, trackId));
		}

		public void SaveReplay(IReplayPlatformEntryKey trackId, ReplayMetadata metadata, byte[] data)
		{
			// Not supported
		}

		/// <summary>
		/// Parsed metadata per key, using the same string as the directory name; GetMetadata also
		/// locks on this dictionary.
		/// </summary>
		private readonly Dictionary<string, List<ReplayMetadata>> _tracksMetadata = new Dictionary<string, List<ReplayMetadata>>();

		private void PopulateMetadata(string trackId)
		{
			if (!_tracksMetadata.ContainsKey(key: trackId))
			{
				var metadata = new List<ReplayMetadata>();
				// The list is registered before the directory check, so a missing folder caches an
				// empty result and later calls skip the disk; if parsing throws, the entries added
				// so far stay and the track is not scanned again.
				_tracksMetadata.Add (key: trackId, value: metadata);
				string basePath = GetBasePath (trackId: trackId);
				if (!Directory.Exists (path: basePath))
				{
					// If directory doesn't exist, that means we don't have
					// any builtin replays for the requested track
					return;
				}

				string[] metadataFiles = Directory.GetFiles (path: basePath, searchPattern: "*.replaymetadata");
				foreach (var metadataFile in metadataFiles)
				{
					var lines = File.ReadAllLines(path: metadataFile);
					string userName = Path.GetFileNameWithoutExtension (path: metadataFile);
					// Each metadata file holds the total time in milliseconds on its first line
					// and the car id on its second, and the file name is the user name; example:
					// "83500" becomes 83.5 seconds.
					ReplayMetadata replayMetadata = new ReplayMetadata
					{
						TotalTime = int.Parse (s: lines[0]) * 0.001f,
						UserName = userName,
						CarId = lines[1],
						PlatformUser = new BuiltInReplayUser
						{
							Username = userName
						}
					};
					metadata.Add (item: replayMetadata);
				}
			}
			
		}

		public void GetMetadata(EOnlineUserFilter onlineFilter, IReplayPlatformEntryKey trackId, int startPos, int endPos, OnReplayMetadataResult onResultCallback, List<ReplayMetadata> resultList = null)
		{
			// Ignoring onlineFilter since we don't have online replays for now
			// Ignoring startIndex && endIndex, since we don't have pagination

			// Don't run it synchronously, as it can be very slow

			CacheStreamingAssetsPath ();

			if (resultList == null)
			{
				resultList = new List<ReplayMetadata> ();
			}

			string finalKey = GetKey (trackId: trackId);
			// Runs on a pool thread, so onResultCallback is invoked off the Unity main thread; any
			// exception is logged and the callback still fires with whatever resultList holds,
			// which is appended to rather than cleared.
			System.Threading.ThreadPool.QueueUserWorkItem (
				callBack: (object obj) =>
				{
					try
					{
						lock (_tracksMetadata)
						{
							PopulateMetadata (trackId: finalKey);
						}

						resultList.AddRange (collection: _tracksMetadata[key: finalKey]);
					} 
					catch (Exception e)
					{
						Debug.LogError ("[BuiltIn GetMetadata Error] " + e);
					}


					onResultCallback.Invoke (result: resultList);
				}
			);
		}

		public int GetBuiltInDataCount(IReplayPlatformEntryKey trackIdKey)
		{
			CacheStreamingAssetsPath ();
			
			string trackId = GetKey (trackId: trackIdKey);
			// Reads the disk synchronously the first time a track is asked for.
			PopulateMetadata (trackId: trackId);
			return _tracksMetadata [key: trackId].Count;
		}


		private class BuiltInReplayUser : IReplayPlatformUser
		{
			public string Username { get; set; }
			public Texture2D Picture { get; set; }
			public void LoadPicture(int priority, Action onLoaded = null)
			{
				// We don't have user pictures, so load the default picture
				Picture = Resources.Load ("AQ") as Texture2D;
				onLoaded.SafeCall ();
			}
			/// <summary>
			/// Two built-in users are equal when their user names match, and GetHashCode hashes the
			/// same name, so equal users land in the same hash bucket.
			/// </summary>
			public override bool Equals(object obj)
			{
				var user = obj as BuiltInReplayUser;
				return user != null && user.Username == Username;
			}

			public override int GetHashCode()
			{
				return -182246463 + EqualityComparer<string>.Default.GetHashCode(Username);
			}
		}

		public bool GetReplayData(IReplayPlatformEntryKey trackId, IReplayPlatformUser user,
		                          OnReplayDataResult onResultCallback)
		{
			var builtinUser = user as BuiltInReplayUser;
			// Returns false synchronously for users not created by this platform; otherwise it
			// returns true and later passes the file bytes, or null when no .replaydata file
			// exists, to the callback on a pool thread, after recording the outcome in
			// StaticData.LastReplayGetDataResult.
			if (builtinUser == null)
			{
				return false;
			}

			CacheStreamingAssetsPath ();
			string finalKey = GetKey (trackId: trackId);
			System.Threading.ThreadPool.QueueUserWorkItem (
				callBack: (object obj) =>
				{
					PopulateMetadata (trackId: finalKey);

					byte[] data = null;
					string dataPath = GetDataPath (trackId: finalKey, userName: user.Username);
					if (File.Exists (path: dataPath))
					{
						data = File.ReadAllBytes (path: dataPath);
						StaticData.LastReplayGetDataResult = EGetReplayDataResult.Success;
					} else
					{
						StaticData.LastReplayGetDataResult = EGetReplayDataResult.NoData;
					}

					onResultCallback.Invoke (result: data);
				}
			);
			return true;
		}

		public void Initialize()
		{
			// Nothing to do!
		}
	}
}
