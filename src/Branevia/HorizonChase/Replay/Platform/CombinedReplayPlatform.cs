/*
 * Presents several replay platforms as one. Saves go to each platform, while replay downloads try
 * the platforms in order and report the first non-null result once. Leaderboard metadata is
 * gathered by one coroutine per track, which queries the platforms one after another and waits for
 * each. It then tags entries that belong to local users, sorts by time, keeps each local user's
 * fastest entry, assigns positions and starts picture loads before calling back. World Tour calls
 * name a track by string id and Live Trials calls by season and track number; each platform turns
 * these into its own entry key.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Replay.Platform.Local;
using Branevia.HorizonChase.Replay.Util;
using Branevia.Util;

namespace Branevia.HorizonChase.Replay.Platform
{
    public class CombinedReplayPlatform
    {
        /// <summary>
        /// Reads and metadata queries go through the platforms in this order.
        /// </summary>
        private readonly List<IReplayPlatform> _platforms = new List<IReplayPlatform>();

        /// <summary>
        /// Running metadata coroutine per World Tour track id; starting another for the same track
        /// stops the previous one.
        /// </summary>
        private readonly Dictionary<string, Coroutine> _currentCoroutines = new Dictionary<string, Coroutine>();
        /// <summary>
        /// Keyed by track number only, so a new Live Trials request for that number stops the
        /// running one whatever its season.
        /// </summary>
        private readonly Dictionary<int, Coroutine> _currentCoroutinesLiveTrials = new Dictionary<int, Coroutine>();

        /// <summary>
        /// Scratch list reused by each metadata run to find duplicate local users.
        /// </summary>
        private readonly List<IInputUser> _countedUsers = new List<IInputUser>();

        public CombinedReplayPlatform(params IReplayPlatform[] platforms)
        {
            _platforms.AddRange(platforms);
        }

        public void SaveReplay(string trackId, ReplayMetadata metadata, byte[] data)
        {
            foreach (IReplayPlatform platform in _platforms)
            {
                platform.SaveReplay(platform.GetKeyForWorldTour(trackId), metadata, data);
            }
        }

        public void SaveReplay(int seasonId, int trackId, ReplayMetadata metadata, byte[] data)
        {
            foreach (IReplayPlatform platform in _platforms)
            {
                platform.SaveReplay(platform.GetKeyForLiveTrials(seasonId, trackId), metadata, data);
            }
        }

        /// <summary>
        /// Returns true as soon as a platform accepts the request and asks no further platforms, or
        /// false when none does. The wrapper passes on only the first non-null result and drops
        /// nulls and any later results.
        /// </summary>
        public bool GetReplayData(string trackId, IReplayPlatformUser user, OnReplayDataResult onResultCallback)
        {
            bool checkNextPlatform = true;
            OnReplayDataResult onDataResult = data =>
            {
                if (checkNextPlatform && data != null)
                {
                    checkNextPlatform = false;
                    onResultCallback(data);
                }
            };

            foreach (IReplayPlatform platform in _platforms)
            {
                if (platform.GetReplayData(platform.GetKeyForWorldTour(trackId), user, onDataResult))
                {
                    return true;
                }
            }

            return false;
        }

        public bool GetReplayData(int seasonId, int trackId, IReplayPlatformUser user, OnReplayDataResult onResultCallback)
        {
            bool checkNextPlatform = true;
            OnReplayDataResult onDataResult = data =>
            {
                if (checkNextPlatform && data != null)
                {
                    checkNextPlatform = false;
                    onResultCallback(data);
                }
            };

            foreach (IReplayPlatform platform in _platforms)
            {
                if (platform.GetReplayData(platform.GetKeyForLiveTrials(seasonId, trackId), user, onDataResult))
                {
                    return true;
                }
            }

            return false;
        }

        public void GetMetadata(EOnlineUserFilter onlineFilter, string trackId, int startPos, int endPos, OnReplayMetadataResult onResultCallback, List<ReplayMetadata> resultList = null)
        {
            Coroutine currentCoroutine;

            if (_currentCoroutines.TryGetValue(trackId, out currentCoroutine) && currentCoroutine != null)
            {
                EventProxy.StopCoroutine(currentCoroutine);
            }

            // The coroutine gets season and track number zero; it treats the request as World Tour
            // because trackId is not empty.
            _currentCoroutines[trackId] = EventProxy.StartCoroutine(GetMetadataRoutine(onlineFilter, trackId, 0, 0, startPos, endPos, onResultCallback, resultList));
        }

        public void GetMetadata(EOnlineUserFilter onlineFilter, int seasonId, int trackId, int startPos, int endPos, OnReplayMetadataResult onResultCallback, List<ReplayMetadata> resultList = null)
        {
            Coroutine currentCoroutine;

            if (_currentCoroutinesLiveTrials.TryGetValue(trackId, out currentCoroutine) && currentCoroutine != null)
            {
                EventProxy.StopCoroutine(currentCoroutine);
            }
            
            SwitchLog.Log("Combined::GetMetadata for Live Trials");

            _currentCoroutinesLiveTrials[trackId] = EventProxy.StartCoroutine(GetMetadataRoutine(onlineFilter, null, seasonId, trackId, startPos, endPos, onResultCallback, resultList));
        }
        
        /// <summary>
        /// Fills resultList (cleared first, or created when null) and passes it to
        /// onResultCallback.
        /// </summary>
        private IEnumerator GetMetadataRoutine(EOnlineUserFilter onlineFilter, string trackId, int seasonId, int trackIdLiveTrials, int startPos, int endPos, OnReplayMetadataResult onResultCallback, List<ReplayMetadata> resultList)
        {
            if (resultList == null)
            {
                resultList = new List<ReplayMetadata>();
            }

            // Live Trials is chosen by a null or empty trackId, so a World Tour call with an empty
            // id is read as Live Trials.
            bool isLiveTrials = string.IsNullOrEmpty(trackId);
            
            int builtInCount = isLiveTrials ? GetBuiltInDataCount(seasonId, trackIdLiveTrials) : GetBuiltInDataCount(trackId);
            // Starts the platform read earlier by the number of built-in entries, but never before
            // 1. Example: startPos 10 with 3 built-in entries reads from 7 with extraEntries 3,
            // while startPos 2 reads from 1 with extraEntries 1.
            int readStartPos = Mathf.Max(1, startPos - builtInCount);
            int extraEntries = startPos - readStartPos;

            List<ReplayMetadata> tempList = new List<ReplayMetadata>();
            resultList.Clear();

            foreach (IReplayPlatform replayPlatform in _platforms)
            {
                SwitchLog.Log("Combined::GetMetadataRoutine trackID:{0} season:{1} trackLIVE:{2} platform:{3}",trackId,seasonId, trackIdLiveTrials, replayPlatform.GetType().Name);
                
                bool platformResultsReady = false;
                // tempList is shared by all platforms, so it is cleared before each query and
                // copied out after that platform reports.
                tempList.Clear();

                replayPlatform.GetMetadata(
                    onlineFilter, 
                    isLiveTrials ? 
                    replayPlatform.GetKeyForLiveTrials(seasonId, trackIdLiveTrials) : 
                    replayPlatform.GetKeyForWorldTour(trackId), 
                    readStartPos, 
                    endPos,
                    _ => platformResultsReady = true, tempList);

                // The queries run one at a time; a platform that never calls back leaves the
                // routine waiting here.
                yield return new WaitUntil(() => platformResultsReady);

                resultList.AddRange(tempList);
            }

            // Checks each cached or currently playing local user once, a frame apart, and marks
            // the unclaimed entries that user owns.
            foreach (IInputUser user in LocalReplayCache.GetCachedUsers().Concat(InputHandler.Instance.Players.Select(player => player.User)).Distinct())
            {
                yield return null;

                for (int i = 0; i < resultList.Count; i++)
                {
                    ReplayMetadata replayMetadata = resultList[i];

                    if (replayMetadata.LocalUser == null && ReplayUtils.ReplayUserIsLocalUser(replayMetadata.PlatformUser, user))
                    {
                        replayMetadata.LocalUser = user;
                        resultList[i] = replayMetadata;
                    }
                }
            }

            yield return null;

            // Ascending total time, so the fastest run comes first.
            resultList.Sort((a, b) => a.TotalTime.CompareTo(b.TotalTime));

            yield return null;

            _countedUsers.Clear();

            // Because the list is sorted, the first entry kept for each local user is that user's
            // fastest. Later ones are removed, and i steps back to recheck the entry that shifted
            // into place.
            for (int i = 0; i < resultList.Count; i++)
            {
                IInputUser localUser = resultList[i].LocalUser;

                if (localUser != null)
                {
                    if (_countedUsers.Contains(localUser))
                    {
                        resultList.RemoveAt(i--);
                    }
                    else
                    {
                        _countedUsers.Add(localUser);
                    }
                }
            }

            yield return null;

            yield return null;

            // startPos - extraEntries equals readStartPos, so the positions start where the
            // platform read began.
            ReplayUtils.CalculateLeaderboardPositions(resultList, startPos - extraEntries, endPos);

            for (int i = 0; i < resultList.Count; i++)
            {
                if (resultList[i].PlatformUser != null)
                {
                    // Each picture load starts with the entry's leaderboard position and no
                    // callback.
                    resultList[i].PlatformUser.LoadPicture(resultList[i].PositionAtLeaderboard, null);
                }
            }
            
            SwitchLog.Log($"Combined Result List Count: {resultList.Count}");

            onResultCallback(resultList);
        }

        /// <summary>
        /// Sums the built-in entries of all platforms for the World Tour key; the overload below
        /// does the same for a Live Trials key.
        /// </summary>
        public int GetBuiltInDataCount(string trackId)
        {
            int count = 0;

            for (int i = 0; i < _platforms.Count; i++)
            {
                count += _platforms[i].GetBuiltInDataCount(_platforms[i].GetKeyForWorldTour(trackId));
            }

            return count;
        }

        public int GetBuiltInDataCount(int seasonId, int trackId)
        {
            int count = 0;

            for (int i = 0; i < _platforms.Count; i++)
            {
                count += _platforms[i].GetBuiltInDataCount(_platforms[i].GetKeyForLiveTrials(seasonId, trackId));
            }

            return count;
        }

        /// <summary>
        /// Initializes the platforms in list order.
        /// </summary>
        public void Initialize()
        {
            foreach (IReplayPlatform platform in _platforms)
            {
                platform.Initialize();
            }
        }
    }
}
