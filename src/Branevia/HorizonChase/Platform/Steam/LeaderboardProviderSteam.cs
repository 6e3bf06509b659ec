/*
 * Reads Steam leaderboard entries, downloads replay files attached to entries, and uploads scores
 * together with their replay. Each request becomes a response object that the provider adds to a
 * list for its kind and then starts. The object chains Steam call results through handlers
 * dispatched by SteamAPI.RunCallbacks. It removes itself from that list just before invoking the
 * caller's callback once with success or failure. An upload goes through these steps: find the
 * leaderboard, fetch the player's own entry, write and share the replay file, upload the score,
 * then attach the shared file to the entry.
 */
using Branevia.HorizonChase.Platform.Interfaces;
using System;
using System.Collections.Generic;
using Branevia.HorizonChase.Analytics;
using Branevia.HorizonChase.Input.Platform.Pc;
using Steamworks;
using UnityEngine;

namespace Branevia.HorizonChase.Platform.Steam
{
    public class LeaderboardProviderSteam : BaseProviderSteam, ILeaderboardProvider
    {
        /// <summary>
        /// In-flight requests per kind; each list holds a response object until it finishes. All
        /// four entry queries share _leaderboardEntriesGlobal.
        /// </summary>
        private readonly List<LeaderboardEntriesResponse> _leaderboardEntriesGlobal = new List<LeaderboardEntriesResponse>();
        private readonly List<UGCDownloadResponse> _ugcDownload = new List<UGCDownloadResponse>();
        private readonly List<LeaderboardUploadResponse> _upload = new List<LeaderboardUploadResponse>();

        public LeaderboardProviderSteam(IPlatformManager manager) : base(manager)
        {
        }

        /// <summary>
        /// start and end are the rank range passed to Steam for a global listing.
        /// </summary>
        public void RequestLeaderboardEntriesGlobal(string leaderboard, int start, int end, Action<bool, LeaderboardEntryData[]> OnLeaderboardEntriesGlobalReceived)
        {
            if (IsNotInitialized)
            {
                OnLeaderboardEntriesGlobalReceived(false, null);
                return;
            }

            var cb = new LeaderboardEntriesResponse(leaderboard, start, end, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, _leaderboardEntriesGlobal, OnLeaderboardEntriesGlobalReceived);
            _leaderboardEntriesGlobal.Add(cb);
            cb.Start();
        }

        public void RequestLeaderboardReplayForEntry(ulong playerId, ulong replayId, Action<bool, ReplayEntryData> OnReplayDataReceived)
        {
            if (IsNotInitialized)
            {
                OnReplayDataReceived(false, null);
                return;
            }

            // replayId is the UGC handle value taken from an entry's UgcHandle. playerId is only
            // copied into the result.
            var cb = new UGCDownloadResponse(playerId, replayId, _ugcDownload, OnReplayDataReceived);
            _ugcDownload.Add(cb);
            cb.Start();
        }

        public void RequestLeaderboardEntriesAroundPlayer(string leaderboard, int beforePlayer, int afterPlayer,
            Action<bool, LeaderboardEntryData[]> OnLeaderboardEntriesAroundPlayerReceived)
        {
            if (IsNotInitialized)
            {
                OnLeaderboardEntriesAroundPlayerReceived(false, null);
                return;
            }

            // beforePlayer and afterPlayer fill the start and end fields, which Steam reads
            // relative to the local user's rank for this listing.
            var cb = new LeaderboardEntriesResponse(leaderboard, beforePlayer, afterPlayer, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, _leaderboardEntriesGlobal, OnLeaderboardEntriesAroundPlayerReceived);
            _leaderboardEntriesGlobal.Add(cb);
            cb.Start();
        }

        public void RequestLeaderboardOfPlayers(string leaderboard, ulong[] players, Action<bool, LeaderboardEntryData[]> OnLeaderboardOfPlayersReceived)
        {
            if (IsNotInitialized)
            {
                OnLeaderboardOfPlayersReceived(false, null);
                return;
            }

            // The Steam IDs are converted in the constructor and downloaded as a user list rather
            // than a rank range.
            var cb = new LeaderboardEntriesResponse(leaderboard, players, ELeaderboardDataRequest.k_ELeaderboardDataRequestUsers, _leaderboardEntriesGlobal, OnLeaderboardOfPlayersReceived);
            _leaderboardEntriesGlobal.Add(cb);
            cb.Start();
        }

        public void RequestLeaderboardOfFriends(string leaderboard, ulong[] players, Action<bool, LeaderboardEntryData[]> OnLeaderboardOfPlayersReceived)
        {
            if (IsNotInitialized)
            {
                OnLeaderboardOfPlayersReceived(false, null);
                return;
            }

            // Uses the friends listing, which FindHandler sends through the range download like
            // the global kinds.
            var cb = new LeaderboardEntriesResponse(leaderboard, players, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, _leaderboardEntriesGlobal, OnLeaderboardOfPlayersReceived);
            _leaderboardEntriesGlobal.Add(cb);
            cb.Start();
        }

        public void UploadLeaderboardScoreForPlayer(string leaderboard, int score, int[] details, byte[] replayData, Action<bool> OnScoreUploaded)
        {
            if (IsNotInitialized)
            {
                OnScoreUploaded(false);
                return;
            }

            // Fails when cloud storage is off for the account, because the replay must be written
            // to remote storage before it can be shared. If only the app setting is off, it is
            // switched on.
            if (!SteamRemoteStorage.IsCloudEnabledForAccount())
            {
                OnScoreUploaded(false);
                return;
            }

            if (!SteamRemoteStorage.IsCloudEnabledForApp())
            {
                SteamRemoteStorage.SetCloudEnabledForApp(true);
            }

            // A null details array is passed on with length 0.
            var detailsLength = 0;
            if (details != null)
            {
                detailsLength = details.Length;
            }


            // Counted in analytics as an attempt before any Steam call, so failed uploads are
            // counted too.
            AnalyticsManager.Instance.Provider.LeaderboardTryAdd();
            PcInputPlatform.Log("Using Leaderboard name: " + leaderboard);
            var cb = new LeaderboardUploadResponse(leaderboard, score, details, detailsLength, replayData, _upload, OnScoreUploaded);
            _upload.Add(cb);
            cb.Start();
        }

    }

    /// <summary>
    /// Handles one entries query: it finds the leaderboard, downloads the requested entries, and
    /// converts each into LeaderboardEntryData.
    /// </summary>
    internal class LeaderboardEntriesResponse
    {
        private List<LeaderboardEntriesResponse> _owner;
        private string _leaderboard;
        private int _start;
        private int _end;
        private CSteamID[] _playerIds;
        private ELeaderboardDataRequest _listingMethod;
        /// <summary>
        /// Scratch space for each entry's detail integers, reused across entries of this response.
        /// </summary>
        private readonly int[] _detailsBuffer = new int[1024];

        private Action<bool, LeaderboardEntryData[]> _onLeaderboardEntriesReceived;

        /// <summary>
        /// Range constructor. _playerIds stays null, so this constructor must not be used with the
        /// users listing.
        /// </summary>
        internal LeaderboardEntriesResponse(string leaderboard, int start, int end, ELeaderboardDataRequest listingMethod, List<LeaderboardEntriesResponse> owner, Action<bool, LeaderboardEntryData[]> OnLeaderboardEntriesReceived)
        {
            _owner = owner;
            _leaderboard = leaderboard;
            _start = start;
            _end = end;
            _listingMethod = listingMethod;
            _onLeaderboardEntriesReceived = OnLeaderboardEntriesReceived;
        }

        /// <summary>
        /// players must not be null; each ulong becomes a CSteamID.
        /// </summary>
        internal LeaderboardEntriesResponse(string leaderboard, ulong[] players, ELeaderboardDataRequest listingMethod, List<LeaderboardEntriesResponse> owner, Action<bool, LeaderboardEntryData[]> OnLeaderboardEntriesReceived)
        {
            _owner = owner;
            _leaderboard = leaderboard;
            _listingMethod = listingMethod;
            _onLeaderboardEntriesReceived = OnLeaderboardEntriesReceived;

            _playerIds = new CSteamID[players.Length];

            for (int i = 0; i < _playerIds.Length; i++)
            {
                _playerIds[i] = new CSteamID(players[i]);
            }
        }

        /// <summary>
        /// Only registers the call result. The rest runs later in FindHandler, when Steam callbacks
        /// are pumped.
        /// </summary>
        internal void Start()
        {
            // Ascending sort with millisecond display, so the smallest time ranks first.
            SteamAPICall_t findHandle = SteamUserStats.FindOrCreateLeaderboard(_leaderboard, ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds);
            SteamCallbacks.LeaderboardFindResult_t.RegisterCallResult(FindHandler, findHandle);
        }

        private void FindHandler(LeaderboardFindResult_t evt, bool bIOFailure)
        {
            if (bIOFailure)
            {
                Failure();
                return;
            }

            // Global, around-user and friends listings download a rank range. Any other method,
            // here the users listing, downloads by the stored ID list.
            if (_listingMethod == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal || _listingMethod == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser ||
                _listingMethod == ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends)
            {
                SteamAPICall_t downloadHandle = SteamUserStats.DownloadLeaderboardEntries(evt.m_hSteamLeaderboard, _listingMethod, _start, _end);
                SteamCallbacks.LeaderboardScoresDownloaded_t.RegisterCallResult(DownloadHandler, downloadHandle);
            }
            else
            {
                SteamAPICall_t downloadHandle = SteamUserStats.DownloadLeaderboardEntriesForUsers(evt.m_hSteamLeaderboard, _playerIds, _playerIds.Length);
                SteamCallbacks.LeaderboardScoresDownloaded_t.RegisterCallResult(DownloadHandler, downloadHandle);
            }
        }

        private void DownloadHandler(LeaderboardScoresDownloaded_t evt, bool bIOFailure)
        {
            if (bIOFailure)
            {
                Failure();
                return;
            }

            // m_cEntryCount sizes the result. For example, asking for ranks 1 to 10 on a
            // leaderboard with 4 entries gives an array of 4.
            var toReturn = new LeaderboardEntryData[evt.m_cEntryCount];

            for (int i = 0; i < evt.m_cEntryCount; i++)
            {
                LeaderboardEntry_t entry;
                // An entry that cannot be read keeps its default value in the array.
                if (SteamUserStats.GetDownloadedLeaderboardEntry(evt.m_hSteamLeaderboardEntries, i, out entry, _detailsBuffer, _detailsBuffer.Length))
                {
                    toReturn[i].GlobalPosition = entry.m_nGlobalRank;
                    toReturn[i].PlayerID = entry.m_steamIDUser.m_SteamID;
                    // The local player's name comes from the persona name; other players use their
                    // friend persona name.
                    if (SteamUser.GetSteamID().m_SteamID == entry.m_steamIDUser.m_SteamID)
                    {
                        toReturn[i].PlayerName = SteamFriends.GetPersonaName();
                    }
                    else
                    {
                        toReturn[i].PlayerName = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser);
                    }
                    toReturn[i].Score = entry.m_nScore;
                    toReturn[i].UgcHandle = entry.m_hUGC.m_UGCHandle;

                    var indexes = new int[entry.m_cDetails];
                    // Copies only this entry's m_cDetails values. For example, 3 details give a
                    // new 3-int array, so entries do not share the scratch buffer.
                    Array.Copy(_detailsBuffer, indexes, indexes.Length);
                    toReturn[i].Details = indexes;
                }
            }

            // Removed from the owner list before the callback, so a callback that starts new
            // requests does not see the finished one still listed.
            _owner.Remove(this);
            _onLeaderboardEntriesReceived(true, toReturn);
        }

        /// <summary>
        /// Shared exit for I/O failures: it drops the request and reports false with null entries.
        /// </summary>
        private void Failure()
        {
            _owner.Remove(this);
            _onLeaderboardEntriesReceived(false, null);
        }
    }

    /// <summary>
    /// Uploads one score with its replay data as a chain of Steam calls, stopping at the first step
    /// that fails.
    /// </summary>
    internal class LeaderboardUploadResponse
    {
        private List<LeaderboardUploadResponse> _owner;
        private string _leaderboard;
        /// <summary>
        /// Remote storage file name for the replay, one per leaderboard. For example, "Track01"
        /// gives "Track01.rpdata".
        /// </summary>
        private string _leaderboardReplayFile;
        private int _score;
        private int[] _details;
        private int _detailsLength;
        private byte[] _data;

        private Action<bool> _onLeaderboardUploadCompleted;

        /// <summary>
        /// Set by FindHandler and ShareHandler, then used by the later upload and attach steps.
        /// </summary>
        private SteamLeaderboard_t _currentLeaderboard;
        private UGCHandle_t _currentFile;

        internal LeaderboardUploadResponse(string leaderboard, int score, int[] details, int detailsLength, byte[] data, List<LeaderboardUploadResponse> owner,
            Action<bool> LeaderboardUploadCompleted)
        {
            _owner = owner;
            _leaderboard = leaderboard;
            _leaderboardReplayFile = _leaderboard + ".rpdata";
            _score = score;
            _details = details;
            _detailsLength = detailsLength;
            _data = data;
            _onLeaderboardUploadCompleted = LeaderboardUploadCompleted;
        }

        internal void Start()
        {
            // Same sort and display settings as the entries query, so either request can be the
            // one that creates the leaderboard.
            SteamAPICall_t findHandle = SteamUserStats.FindOrCreateLeaderboard(_leaderboard, ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds);
            SteamCallbacks.LeaderboardFindResult_t.RegisterCallResult(FindHandler, findHandle);
        }

        private void FindHandler(LeaderboardFindResult_t evt, bool bIOFailure)
        {
            if (bIOFailure)
            {
                Failure("bIOFailure on FindHandler");
                return;
            }

            _currentLeaderboard = evt.m_hSteamLeaderboard;
            // The player's existing entry is fetched first. The replay is then written and shared
            // before the score, because the UGC handle from the share is what gets attached later.
            SteamAPICall_t entryHandle = SteamUserStats.DownloadLeaderboardEntriesForUsers(_currentLeaderboard, new[] { SteamUser.GetSteamID() }, 1);
            // GetEntryHandler compares the new score against this single-user download for the
            // local player.
            SteamCallbacks.LeaderboardScoresDownloaded_t.RegisterCallResult(GetEntryHandler, entryHandle);
        }

        private void GetEntryHandler(LeaderboardScoresDownloaded_t evt, bool bIOFailure)
        {
            if (bIOFailure)
            {
                Failure("bIOFailure on GetEntryHandler");
                return;
            }

            // An existing entry is replaced only when the new score is lower, which matches the
            // ascending sort. For example, a previous 65000 ms with a new 63500 ms writes and
            // shares the replay. A new 66000 or an equal 65000 falls through to failure.
            if (evt.m_cEntryCount > 0)
            {
                LeaderboardEntry_t previousEntry;
                // Details are not needed for the comparison, so no buffer is passed.
                if (SteamUserStats.GetDownloadedLeaderboardEntry(evt.m_hSteamLeaderboardEntries, 0, out previousEntry, null, 0))
                {
                    if (previousEntry.m_steamIDUser == SteamUser.GetSteamID() && _score < previousEntry.m_nScore)
                    {
                        if (SteamRemoteStorage.FileWrite(_leaderboardReplayFile, _data, _data.Length))
                        {
                            SteamAPICall_t fileHandle = SteamRemoteStorage.FileShare(_leaderboardReplayFile);
                            SteamCallbacks.RemoteStorageFileShareResult_t.RegisterCallResult(ShareHandler, fileHandle);
                            return;
                        }
                    }
                }
            }
            else
            {
                // With no entry yet, the score goes straight to writing and sharing the replay
                // without a comparison.
                if (SteamRemoteStorage.FileWrite(_leaderboardReplayFile, _data, _data.Length))
                {
                    SteamAPICall_t fileHandle = SteamRemoteStorage.FileShare(_leaderboardReplayFile);
                    SteamCallbacks.RemoteStorageFileShareResult_t.RegisterCallResult(ShareHandler, fileHandle);
                    return;
                }
            }

            // Also reached when the file write fails or the previous entry cannot be read.
            Failure("Fallback on GetEntryHandler");
        }

        private void ShareHandler(RemoteStorageFileShareResult_t evt, bool bIOFailure)
        {
            if (bIOFailure)
            {
                Failure("bIOFailure on ShareHandler");
                return;
            }

            if (evt.m_eResult != EResult.k_EResultOK)
            {
                Failure("EREsultOK = false on ShareHandler: " + evt.m_eResult);
                return;
            }

            // Handle of the shared replay, which is attached to the entry once the score is in.
            _currentFile = evt.m_hFile;
            // With KeepBest, Steam keeps the better of the stored score and the new one.
            // m_bScoreChanged in UploadHandler tells which of the two was kept.
            SteamAPICall_t uploadHandle = SteamUserStats.UploadLeaderboardScore(_currentLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, _score, _details, _detailsLength);
            SteamCallbacks.LeaderboardScoreUploaded_t.RegisterCallResult(UploadHandler, uploadHandle);
        }

        private void UploadHandler(LeaderboardScoreUploaded_t evt, bool bIOFailure)
        {
            if (bIOFailure)
            {
                Failure("bIOFailure on UploadHandler");
                return;
            }

            // When the score did not change, the shared replay is deleted and forgotten so it
            // can't replace the one attached to the better score. In that case the request ends
            // by reporting failure.
            if (evt.m_bScoreChanged == 0)
            {
                //fallback mecanism
                PcInputPlatform.Log("Score is actually worse or equal");
                // If the replay file is not found, the flow continues to the attach step below.
                if (SteamRemoteStorage.FileExists(_leaderboardReplayFile))
                {
                    PcInputPlatform.Log("Shared File: " + _leaderboardReplayFile + " Exists, trying to deleted");
                    var deleted = SteamRemoteStorage.FileDelete(_leaderboardReplayFile);
                    var file = SteamRemoteStorage.FileForget(_leaderboardReplayFile);
                    PcInputPlatform.Log("File deleted: " + deleted + " and Forgoten: " + file);
                    Failure("Score not changed on UploadHandler");
                    return;
                }
            }

            PcInputPlatform.Log("Attempting to attach UGC");
            SteamAPICall_t ugcHandle = SteamUserStats.AttachLeaderboardUGC(_currentLeaderboard, _currentFile);
            SteamCallbacks.LeaderboardUGCSet_t.RegisterCallResult(AttachHandler, ugcHandle);
        }

        private void AttachHandler(LeaderboardUGCSet_t evt, bool bIOFailure)
        {
            if (bIOFailure)
            {
                Failure("bIOFailure on AttachHandler");
                return;
            }

            if (evt.m_eResult != EResult.k_EResultOK)
            {
                Failure("EResultOK = false on AttachHandler");
                return;
            }

            // Success is reported only after the replay is attached to the entry.
            _owner.Remove(this);
            _onLeaderboardUploadCompleted(true);
            PcInputPlatform.Log("UGC Attached");
        }


        /// <summary>
        /// Logs the step that failed, drops the request and reports false.
        /// </summary>
        private void Failure(string error)
        {
            PcInputPlatform.Log(error);
            _owner.Remove(this);
            _onLeaderboardUploadCompleted(false);
        }
    }

    /// <summary>
    /// Downloads one replay file by UGC handle and returns its bytes together with the player and
    /// the handle.
    /// </summary>
    internal class UGCDownloadResponse
    {
        private List<UGCDownloadResponse> _owner;
        private ulong _playerId;
        private ulong _replayId;

        private Action<bool, ReplayEntryData> _onReplayDataReceived;

        internal UGCDownloadResponse(ulong playerId, ulong replayId, List<UGCDownloadResponse> owner, Action<bool, ReplayEntryData> OnReplayDataReceived)
        {
            _owner = owner;
            _playerId = playerId;
            _replayId = replayId;
            _onReplayDataReceived = OnReplayDataReceived;
        }

        internal void Start()
        {
            // Rebuilds the UGC handle from the stored ulong. The second argument is the download
            // priority.
            SteamAPICall_t downloadHandle = SteamRemoteStorage.UGCDownload(new UGCHandle_t { m_UGCHandle = _replayId }, 0);
            SteamCallbacks.RemoteStorageDownloadUGCResult_t.RegisterCallResult(DownloadHandler, downloadHandle);
        }

        private void DownloadHandler(RemoteStorageDownloadUGCResult_t evt, bool bIOFailure)
        {
            if (bIOFailure)
            {
                Failure();
                return;
            }

            if (evt.m_eResult != EResult.k_EResultOK)
            {
                Debug.LogWarning("ReplayFailure:" + evt.m_eResult);
                Failure();
                return;
            }

            ReplayEntryData receivedData = new ReplayEntryData();
            receivedData.PlayerID = _playerId;
            receivedData.UgcHandle = _replayId;
            // The buffer is sized to the reported file size, for example 2048 bytes for a 2 KB
            // replay.
            receivedData.Data = new byte[evt.m_nSizeInBytes];

            // Reads the whole file in one call from offset 0 and closes it. Getting fewer bytes
            // than the reported size counts as failure.
            if (SteamRemoteStorage.UGCRead(evt.m_hFile, receivedData.Data, evt.m_nSizeInBytes, 0, EUGCReadAction.k_EUGCRead_Close) != evt.m_nSizeInBytes)
            {
                Failure();
                return;
            }

            _owner.Remove(this);
            _onReplayDataReceived(true, receivedData);
        }

        /// <summary>
        /// Drops the request and reports false with null data.
        /// </summary>
        private void Failure()
        {
            _owner.Remove(this);
            _onReplayDataReceived(false, null);
        }
    }
}
