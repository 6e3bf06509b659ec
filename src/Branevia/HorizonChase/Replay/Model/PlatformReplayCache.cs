/*
 * Caches replay metadata and raw replay bytes per platform account in two layouts: cup trials,
 * keyed by cup item id and then account, and live trials, keyed by account and optionally nested
 * under an extra campaign id. Cache methods route through the Get lookups to reach a per-account
 * entry and hand it the bytes. FlushStale methods then compare the time the track data was cached
 * against the metadata time and clear stale data, and the GetCached methods read the bytes for one
 * track. In cup mode a string track id is resolved through GameItemContainer to its Race and then
 * its Cup; in live trials the track id is an integer index into the track data list. Each outer
 * dictionary is locked only while an entry is looked up.
 */
using Branevia.DataStructures;
using Branevia.HorizonChase.Replay.Platform;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.race;
using System;

namespace Branevia.HorizonChase.Replay.Model {
    /// <summary>
    /// Cache class for user replay data
    /// </summary>
    public class PlatformReplayCache<TPlatformId> {
        /// <summary>
        /// Outer key is the cup's ItemId (see GetReplayCupData); inner key is the platform account.
        /// </summary>
        private readonly AutoDictionary<string, AutoDictionary<TPlatformId, UserReplayCupData>> _cachedPlayerCupData = new AutoDictionary<string, AutoDictionary<TPlatformId, UserReplayCupData>>();
        /// <summary>
        /// Live-trials data for extra campaigns, keyed by campaign id and then account; reached
        /// only when extraCampaignId is zero or more.
        /// </summary>
        private readonly AutoDictionary<int, AutoDictionary<TPlatformId, UserReplayDataForLiveTrials>> _cachedPlayerExtraCampaignData = new AutoDictionary<int, AutoDictionary<TPlatformId, UserReplayDataForLiveTrials>>();
        /// <summary>
        /// Live-trials data used when extraCampaignId is negative, which includes the default of
        /// -1.
        /// </summary>
        private readonly AutoDictionary<TPlatformId, UserReplayDataForLiveTrials> _cachedPlayerDataForLiveTrials = new AutoDictionary<TPlatformId, UserReplayDataForLiveTrials>();

        #region For Cup Trials
        /// <summary>
        /// The update time given here is what FlushStaleData later compares against the time the
        /// track data was cached.
        /// </summary>
        public void CachePlayerReplayMetadata(IReplayPlatformUser user, TPlatformId accountId, Cup cup, byte[] rawData, DateTime updateTime) {
            var userData = GetUserReplayCupData(cup, accountId);
            userData.LoadMetadata(user, cup, updateTime, rawData);
        }

        public void CachePlayerReplayData(TPlatformId accountId, Cup cup, byte[] rawData) {
            var userData = GetUserReplayCupData(cup, accountId);
            userData.LoadData(cup, rawData);
        }

        /// <summary>
        /// The lock covers only the outer lookup; callers such as GetUserReplayCupData lock the
        /// returned inner dictionary themselves.
        /// </summary>
        public AutoDictionary<TPlatformId, UserReplayCupData> GetReplayCupData(Cup cup) {
            lock (_cachedPlayerCupData) {
                return _cachedPlayerCupData.Get(cup.ItemId);
            }
        }

        public UserReplayCupData GetUserReplayCupData(Cup cup, TPlatformId accountId) {
            var userData = GetReplayCupData(cup);
            lock (userData) {
                return userData.Get(accountId);
            }
        }

        /// <summary>
        /// Clears only when both times are recorded for this track and the data time is earlier
        /// than the metadata time, e.g. data cached at time T1 and metadata updated at a later T2.
        /// </summary>
        public void FlushStaleData(string trackId, TPlatformId accountId) {
            var track = GameItemContainer.Instance.GetGameItem<Race>(trackId);
            var cup = GameItemContainer.Instance.GetGameItem<Cup>(track.CupId);
            var userData = GetUserReplayCupData(cup, accountId);

            if (userData.CachedTrackDataTime.ContainsKey(trackId) && userData.CachedMetadataTime.ContainsKey(trackId)) {
                var cachedTime = userData.CachedTrackDataTime[trackId];
                var metadataTime = userData.CachedMetadataTime[trackId];

                if (cachedTime < metadataTime) {
                    // Remove track data form cache since is outdated!
                    userData.TrackData.Clear();
                }
            }
        }

        /// <summary>
        /// Uses the same race-to-cup lookup as FlushStaleData; returns false when no bytes are
        /// stored under trackId.
        /// </summary>
        public bool GetCachedReplayData(string trackId, TPlatformId accountId, out byte[] result) {
            var track = GameItemContainer.Instance.GetGameItem<Race>(trackId);
            var cup = GameItemContainer.Instance.GetGameItem<Cup>(track.CupId);
            var userData = GetUserReplayCupData(cup, accountId);
            return userData.TrackData.TryGetValue(trackId, out result);
        }
        #endregion

        #region For Live Trials
        public void CachePlayerReplayMetadataForLiveTrials(IReplayPlatformUser user, TPlatformId accountId, byte[] rawData, DateTime updateTime, int extraCampaignId = -1) {
            var userData = GetUserReplayDataForLiveTrials(accountId, extraCampaignId);
            userData.LoadMetadata(user, updateTime, rawData);
        }

        public void CachePlayerReplayDataForLiveTrials(TPlatformId accountId, byte[] rawData, int extraCampaignId = -1) {
            var userData = GetUserReplayDataForLiveTrials(accountId, extraCampaignId);
            userData.LoadData(rawData);
        }

        /// <summary>
        /// A negative id selects the shared live-trials dictionary; zero or more goes to the
        /// campaign table, so campaign id 0 is a real campaign.
        /// </summary>
        public AutoDictionary<TPlatformId, UserReplayDataForLiveTrials> GetReplayDataForLiveTrials(int extraCampaignId = -1) {
            if (extraCampaignId < 0) {
                lock (_cachedPlayerDataForLiveTrials) {
                    return _cachedPlayerDataForLiveTrials;
                }
            } else {
                return GetReplayExtraCampaignData(extraCampaignId);
            }
        }

        public AutoDictionary<TPlatformId, UserReplayDataForLiveTrials> GetReplayExtraCampaignData(int campaignId) {
            lock (_cachedPlayerExtraCampaignData) {
                return _cachedPlayerExtraCampaignData.Get(campaignId);
            }
        }

        /// <summary>
        /// Same negative versus non-negative split as GetReplayDataForLiveTrials, but it also locks
        /// the inner dictionary while fetching the account entry.
        /// </summary>
        public UserReplayDataForLiveTrials GetUserReplayDataForLiveTrials(TPlatformId accountId, int extraCampaignId = -1) {
            if (extraCampaignId >= 0) {
                var data = GetReplayExtraCampaignData(extraCampaignId);
                lock (data) {
                    return data.Get(accountId);
                }
            } else {
                lock (_cachedPlayerDataForLiveTrials) {
                    return _cachedPlayerDataForLiveTrials.Get(accountId);
                }
            }
        }

        /// <summary>
        /// Compares the recorded data and metadata times for trackId; when the data is older, all
        /// of this account's track data is cleared.
        /// </summary>
        public void FlushStaleDataForLiveTrials(int seasonId, int trackId, TPlatformId accountId, int extraCampaignId = -1) {
            var userData = GetUserReplayDataForLiveTrials(accountId, extraCampaignId);
            var cachedTime = userData.CachedTrackDataTime[trackId];
            var metadataTime = userData.CachedMetadataTime[trackId];

            if (cachedTime < metadataTime) {
                // Remove track data form cache since is outdated!
                userData.ClearTrackData();
            }
        }

        /// <summary>
        /// trackId is a position in TrackData. Returns false on a season mismatch, an index at or
        /// past the end, or a null slot. Example: SeasonId 3 with four entries, asking for season 3
        /// and track 5, gives false.
        /// </summary>
        public bool GetCachedReplayDataForLiveTrials(int seasonId, int trackId, TPlatformId accountId, out byte[] result, int extraCampaignId = -1) {
            var userData = GetUserReplayDataForLiveTrials(accountId, extraCampaignId);

            if (userData.SeasonId != seasonId || trackId >= userData.TrackData.Count) {
                result = null;
                return false;
            } else {
                result = userData.TrackData[trackId];
                return result != null;
            }
        }
        #endregion
    }
}
