/*
 * Holds every local user's replay records in memory so they can be shared between platforms. Each
 * LocalReplayUserData keeps world-tour entries in a dictionary keyed by track id and live-trials
 * entries in an array indexed by race, tagged with one season id. LocalReplayCache guards its user
 * map with a lock, and its per-slot update methods keep the faster time.
 * SaveDataReplayPlatformEntryKey tells the two kinds of lookup apart.
 */
using System.Collections.Generic;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Input.Platform;
using Branevia.HorizonChase.Replay;
using Branevia.HorizonChase.Replay.Serializer;
using Branevia.HorizonChase.Utils;
using UnityEngine;
using Branevia.HorizonChase.LiveTrials;

namespace Branevia.HorizonChase.Replay.Platform.Local
{
	#region Local data structures

	public class LocalReplayTrackData
	{
		public string TrackId;
		public int LiveTrialsSeasonId;
		public int LiveTrialsTrackId;
		public string CarId;
		/// <summary>
		/// Race time; a lower value wins when LocalReplayCache compares entries.
		/// </summary>
		public float Time;
		public byte[] ReplayData;
	}
	public class LocalReplayUserData
	{
        /// <summary>
        /// Indexed by race position within the live-trials season; a null slot means no replay for
        /// that race.
        /// </summary>
        public LocalReplayTrackData[] LiveTrialsData;
		public readonly Dictionary<string, LocalReplayTrackData> TrackData = new Dictionary<string, LocalReplayTrackData>();

		/// <summary>
		/// -1 means no season; a season that differs from a lookup's makes live-trials lookups for
		/// the user return null.
		/// </summary>
		public int LiveTrialsSeasonId = -1;

	    public LocalReplayUserData()
	    {
	        LiveTrialsData = new LocalReplayTrackData[0];
	    }
	}
	#endregion

	#region Centralized data cache

	/// <summary>
	/// Stores loaded replay data, to be shared between platforms.
	/// </summary>
	public static class LocalReplayCache
	{
		private static readonly Dictionary<IInputUser, LocalReplayUserData> _cachedUserData = new Dictionary<IInputUser, LocalReplayUserData>();

		#region Public interface
		public static bool HasDataForUser(IInputUser user)
		{
			lock (_cachedUserData)
			{
				return _cachedUserData.ContainsKey(user);
			}
		}

		public static IEnumerable<IInputUser> GetCachedUsers()
		{
			lock (_cachedUserData)
			{
				// Returns the dictionary's own key collection rather than a copy, so it reflects
				// later additions; the save-data platform copies it with ToList before looping.
				return _cachedUserData.Keys;
			}
		}

		public static LocalReplayUserData GetCachedData(IInputUser user)
		{
			lock (_cachedUserData)
			{
				if (!_cachedUserData.ContainsKey(user))
				{
					return null;
				}

				return _cachedUserData[user];
			}
		}
		public static LocalReplayTrackData GetCachedData(IInputUser user, string trackId)
		{
			lock (_cachedUserData)
			{
				if (!_cachedUserData.ContainsKey(user) || _cachedUserData[user].TrackData == null || !_cachedUserData[user].TrackData.ContainsKey(trackId))
				{
					return null;
				}

				return _cachedUserData[user].TrackData[trackId];
			}
		}
		public static LocalReplayTrackData GetCachedData(IInputUser user, int seasonId, int trackId)
		{
			lock (_cachedUserData)
			{
				// Returns null unless the stored season matches and trackId is a valid index into
				// LiveTrialsData.
				if (!_cachedUserData.ContainsKey(user) || _cachedUserData[user] == null ||
					_cachedUserData[user].LiveTrialsSeasonId != seasonId ||
					_cachedUserData[user].LiveTrialsData == null ||
					trackId < 0 || trackId >= _cachedUserData[user].LiveTrialsData.Length)
				{
					return null;
				}
				return _cachedUserData[user].LiveTrialsData[trackId];
			}
		}

		public static int GetCachedDataCountForTrack(string trackId)
		{
			lock (_cachedUserData)
			{
				int count = 0;
				foreach (var userData in _cachedUserData.Values)
				{
					if (userData.TrackData.ContainsKey(trackId))
					{
						++count;
					}
				}
				return count;
			}
		}
		public static int GetCachedDataCountForTrack(int seasonId, int trackId)
		{
			lock (_cachedUserData)
			{
				int count = 0;
				foreach (var userData in _cachedUserData.Values)
				{
					if (userData.LiveTrialsSeasonId == seasonId && userData.LiveTrialsData != null &&
						trackId < userData.LiveTrialsData.Length && userData.LiveTrialsData[trackId] != null)
					{
						++count;
					}
				}
				return count;
			}
		}

		public static void UpdateCachedData(IInputUser user, LocalReplayUserData data)
		{
			lock (_cachedUserData)
			{
				_cachedUserData[user] = data;
			}
		}
		public static void UpdateCachedData(IInputUser user, string trackId, LocalReplayTrackData data)
		{
			lock (_cachedUserData)
			{
				if (_cachedUserData.ContainsKey(user))
				{
					var existingData = GetCachedData(user, trackId);
					// Keeps the existing record only when it is strictly faster: a cached 80.2 s
					// beats a new 81.0 s, while a new 79.5 s or an equal time replaces it.
					if (existingData != null && existingData.Time < data.Time)
					{
						// Cached data is better, ignore new data
						return;
					}
				} else
				{
					// A user with no record gets a fresh one so the track can be stored.
					_cachedUserData[user] = new LocalReplayUserData();
				}

				_cachedUserData[user].TrackData[trackId] = data;
			}
		}
		public static void UpdateCachedData(IInputUser user, int seasonId, int trackId, LocalReplayTrackData data)
		{
			lock (_cachedUserData)
			{
				if (_cachedUserData.ContainsKey(user))
				{
					// A different season replaces the user's whole record, which also drops the
					// world-tour TrackData.
					if (_cachedUserData[user].LiveTrialsSeasonId != seasonId)
					{
						// This user's data is for another season, reset it
						_cachedUserData[user] = new LocalReplayUserData();
					} else
					{
						// Same season, check if the data is better before updating it
						var existingData = GetCachedData(user, seasonId, trackId);
						if (existingData != null && existingData.Time < data.Time)
						{
							// Cached data is better, ignore new data
							return;
						}
					}
				} else
				{
					_cachedUserData[user] = new LocalReplayUserData();
				}
				var value = _cachedUserData[user];
                int liveTrialsTrackTotal = LiveTrialsSeason.Instance.RaceList.Count;
				// The array is sized to the current season's race count from LiveTrialsSeason; a
				// reallocation drops all earlier live-trials entries, and trackId must be below
				// that count.
				if (value.LiveTrialsData == null || value.LiveTrialsData.Length != liveTrialsTrackTotal)
				{
					value.LiveTrialsData = new LocalReplayTrackData[liveTrialsTrackTotal];
				}

				_cachedUserData[user].LiveTrialsSeasonId = seasonId;
				_cachedUserData[user].LiveTrialsData[trackId] = data;
			}
		}

		#endregion
	}
	#endregion

	#region Save/Load Aux Structures
	/// <summary>
	/// Key for the save-data platform. The world-tour constructor sets SeasonId and TrackId to -1,
	/// so IsLiveTrials is false. The live-trials constructor also builds a LeaderboardId, such as
	/// "live_trials_season_3_track_5" for season 3, track 5.
	/// </summary>
	internal struct SaveDataReplayPlatformEntryKey : IReplayPlatformEntryKey
	{
		public string LeaderboardId;
		public int SeasonId;
		public int TrackId;

		public SaveDataReplayPlatformEntryKey(string id)
		{
			LeaderboardId = id;
			SeasonId = TrackId = -1;
		}

		public SaveDataReplayPlatformEntryKey(int seasonId, int trackId)
		{
			LeaderboardId = string.Format("live_trials_season_{0}_track_{1}", seasonId, trackId);
			SeasonId = seasonId;
			TrackId = trackId;
		}
		public bool IsLiveTrials { get { return SeasonId >= 0; } }
	}
	#endregion
}
