using System;
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Platform.Pc;
using Branevia.HorizonChase.Platform.Interfaces;
using Branevia.HorizonChase.Platform.Steam;
using UnityEngine;

namespace Branevia.HorizonChase.Replay.Platform
{
    /// <summary>
    /// Replays as Steam leaderboard entries: one leaderboard per track, scored in milliseconds so
    /// lower times rank first, the car's server index as the entry's detail and the replay bytes as
    /// the file attached to the entry. Steam itself is started by the PC input platform; without it
    /// every request answers at once with nothing.
    /// </summary>
    public class SteamReplayPlatform : IReplayPlatform
    {
        private LeaderboardProviderSteam _leaderboards;
        private AccountProviderSteam _accounts;

        public bool ReturnsPartialResults { get { return false; } }

        /// <summary>
        /// Also picks Steam up when it was started after Initialize.
        /// </summary>
        private bool IsReady
        {
            get
            {
                Initialize();
                return _leaderboards != null && PlatformManagerSteam.Instance.IsInitialized();
            }
        }

        public void Initialize()
        {
            if (_leaderboards == null && PlatformManagerSteam.Instance != null)
            {
                _leaderboards = new LeaderboardProviderSteam(PlatformManagerSteam.Instance);
                _accounts = new AccountProviderSteam(PlatformManagerSteam.Instance);
            }
        }

        /// <summary>
        /// Steam has no built-in replays.
        /// </summary>
        public int GetBuiltInDataCount(IReplayPlatformEntryKey trackId)
        {
            return 0;
        }

        public IReplayPlatformEntryKey GetKeyForWorldTour(string trackId)
        {
            return new SteamReplayPlatformEntryKey(trackId);
        }

        public IReplayPlatformEntryKey GetKeyForLiveTrials(int seasonId, int trackId)
        {
            // Same id format as the local platforms' live-trials keys.
            return new SteamReplayPlatformEntryKey(string.Format("live_trials_season_{0}_track_{1}", seasonId, trackId));
        }

        private static string GetLeaderboard(IReplayPlatformEntryKey key)
        {
            return ((SteamReplayPlatformEntryKey)key).LeaderboardId;
        }

        /// <summary>
        /// Only the Steam account's own profile posts to its leaderboard; Steam keeps the better of
        /// the old and new score.
        /// </summary>
        public void SaveReplay(IReplayPlatformEntryKey trackId, ReplayMetadata metadata, byte[] data)
        {
            var user = metadata.LocalUser as PcInputUser;
            if (!IsReady || user == null || !user.IsSteamUser || !user.CanUseNetworkFeatures)
            {
                return;
            }

            string leaderboard = GetLeaderboard(trackId);
            int[] details = { CarModelDataList.Instance.GetCarModelById(metadata.CarId).ReplayDataIndexOnServer };
            _leaderboards.UploadLeaderboardScoreForPlayer(leaderboard, Mathf.RoundToInt(metadata.TotalTime * 1000f), details, data,
                success => PcInputPlatform.Log("Replay upload to " + leaderboard + ": " + success));
        }

        public void GetMetadata(EOnlineUserFilter onlineFilter, IReplayPlatformEntryKey trackId, int startPos, int endPos, OnReplayMetadataResult onResultCallback, List<ReplayMetadata> resultList = null)
        {
            if (resultList == null)
            {
                resultList = new List<ReplayMetadata>();
            }

            if (!IsReady)
            {
                onResultCallback(resultList);
                return;
            }

            bool friends = (onlineFilter & EOnlineUserFilter.Friends) != 0;
            // The friends listing holds every friend's entry from the top, so the page is cut from
            // it here; the global listing is already the requested page.
            int first = friends ? startPos - 1 : 0;
            Action<bool, LeaderboardEntryData[]> onEntries = (success, entries) =>
            {
                for (int i = first; success && i < entries.Length && i <= first + endPos - startPos; i++)
                {
                    LeaderboardEntryData entry = entries[i];
                    // Entries Steam failed to read keep a zero player id.
                    if (entry.PlayerID == 0)
                    {
                        continue;
                    }

                    resultList.Add(new ReplayMetadata
                    {
                        IsOnline = true,
                        PositionAtLeaderboard = entry.GlobalPosition,
                        TotalTime = entry.Score * 0.001f,
                        UserName = entry.PlayerName,
                        CarId = entry.Details != null && entry.Details.Length > 0 ? CarModelDataList.Instance.GetCarModelForReplayServerIndex(entry.Details[0]).ItemId : null,
                        PlatformUser = new SteamReplayUser(entry.PlayerID, entry.PlayerName, entry.UgcHandle, _accounts)
                    });
                }

                onResultCallback(resultList);
            };

            if (friends)
            {
                // Steam lists the friends itself; the id list is not consulted.
                _leaderboards.RequestLeaderboardOfFriends(GetLeaderboard(trackId), new ulong[0], onEntries);
            }
            else
            {
                _leaderboards.RequestLeaderboardEntriesGlobal(GetLeaderboard(trackId), startPos, endPos, onEntries);
            }
        }

        public bool GetReplayData(IReplayPlatformEntryKey trackId, IReplayPlatformUser user, OnReplayDataResult onResultCallback)
        {
            var steamUser = user as SteamReplayUser;
            if (steamUser == null || !IsReady)
            {
                return false;
            }

            if (steamUser.UgcHandle == 0 || steamUser.UgcHandle == ulong.MaxValue)
            {
                // The entry has no replay attached.
                StaticData.LastReplayGetDataResult = EGetReplayDataResult.NoData;
                return false;
            }

            _leaderboards.RequestLeaderboardReplayForEntry(steamUser.PlayerId, steamUser.UgcHandle, (success, entry) =>
            {
                StaticData.LastReplayGetDataResult = success ? EGetReplayDataResult.Success : EGetReplayDataResult.NetworkError;
                onResultCallback(success ? entry.Data : null);
            });
            return true;
        }

        /// <summary>
        /// A leaderboard entry's player; equal by Steam id.
        /// </summary>
        public class SteamReplayUser : IReplayPlatformUser
        {
            public readonly ulong PlayerId;
            /// <summary>
            /// Handle of the replay file attached to the player's entry; Steam's invalid handle (all ones) or 0 for none.
            /// </summary>
            public readonly ulong UgcHandle;
            private readonly AccountProviderSteam _accounts;

            public SteamReplayUser(ulong playerId, string username, ulong ugcHandle, AccountProviderSteam accounts)
            {
                PlayerId = playerId;
                Username = username;
                UgcHandle = ugcHandle;
                _accounts = accounts;
            }

            public string Username { get; private set; }
            public Texture2D Picture { get; private set; }

            /// <summary>
            /// Steam serves avatars in request order, so the priority is not used.
            /// </summary>
            public void LoadPicture(int priority, Action onLoaded = null)
            {
                _accounts.RequestPlayerAvatar(PlayerId, AvatarSize.MEDIUM, (success, player, picture) =>
                {
                    if (success)
                    {
                        Picture = picture;
                    }

                    onLoaded.SafeCall();
                });
            }

            public override bool Equals(object obj)
            {
                var user = obj as SteamReplayUser;
                return user != null && user.PlayerId == PlayerId;
            }

            public override int GetHashCode()
            {
                return PlayerId.GetHashCode();
            }
        }
    }
}
