using System;
using System.Collections.Generic;
using UnityEngine;

namespace Branevia.HorizonChase.Replay.Platform
{
    #region Callback delegates

    /// <summary>
    /// Receives the raw replay bytes fetched by GetReplayData.
    /// </summary>
    public delegate void OnReplayDataResult(byte[] result);
    /// <summary>
    /// Called when replay metadatas are fetched
    /// </summary>
    /// <param name="result">The metadatas of the replays, or null if nothing was fetched</param>
    public delegate void OnReplayMetadataResult(List<ReplayMetadata> result);

    /// <summary>
    /// None is the zero default, meaning no result has been set yet.
    /// </summary>
    public enum EGetReplayDataResult
    {
        None,
        Success,
        NoData,
        NetworkError
    }

    #endregion

    #region Filtering

    /// <summary>
    /// Filtering options for online replays fetching
    /// </summary>
    [Flags]
    public enum EOnlineUserFilter
    {
        /// <summary>
        /// Flags values can be combined, so Friends | Global asks for both sets.
        /// </summary>
        None = 0,
        Friends = 1 << 0,
        Global = 1 << 1
    }

    #endregion

    /// <summary>
    /// The platform interface to save and handle replays from the other
    /// platforms that we support.
    /// </summary>
    public interface IReplayPlatform
    {        
        /// <summary>
        /// Is GetMetadata going to return the partial results as soon
        /// as they are available, or is it going to return the complete
        /// results all at once, after it finished internally fetching
        /// everything it needs.
        /// </summary>
        /// <value>If the metadata request returns partial results</value>
        bool ReturnsPartialResults { get; }

        /// <summary>
        /// The number of to give as builtin for a track.
        /// </summary>
        /// <param name="trackId">A track key</param>
        /// <returns>
        /// A count of desired number of builtin replays for this track.
        /// Return zero or less if you don't want to Use built-ins.
        /// </returns>
        int GetBuiltInDataCount(IReplayPlatformEntryKey trackId);

        /// <summary>
        /// Prepare the replay server interface to be usable
        /// </summary>
        void Initialize();

        /// <summary>
        /// Save a replay on the remote database, for the given track.
        /// If the data is already in the remote database, it must
        /// be updated.
        /// </summary>
        /// <param name="trackId">Track Key</param>
        /// <param name="metadata">The metadata of the replay</param>
        /// <param name="data">The data to save</param>

        void SaveReplay(IReplayPlatformEntryKey trackId, ReplayMetadata metadata, byte[] data);

        /// <summary>
        /// Get the lightweight informationnal data of every replay in the
        /// remote database, for the given track.
        /// </summary>
        /// <param name="trackId">Track Key</param>
        /// <param name="onResultCallback">Method to call when ready</param>
        /// <param name="resultList">
        /// if null, the implementation of this interface must create a list and fill it.
        /// if non-null, the platform implementation must fill it.
        /// </param>
        void GetMetadata(
            EOnlineUserFilter onlineFilter,
            IReplayPlatformEntryKey trackId,
            int startPos,
            int endPos,
            OnReplayMetadataResult onResultCallback,
            List<ReplayMetadata> resultList = null);

        /// <summary>
        /// Async get replay data for the given track and user.
        /// Note that waiting for the data must be done in this method, but that any
        /// network operation must be async.
        /// </summary>
        /// <param name="trackId">Track Key</param>
        /// <param name="user">The user whose replay is needed</param>
        /// <param name="onResultCallback">Method to call when ready</param>
        /// <return>this method will return false if the replay cannot be requested.</return>
        bool GetReplayData(IReplayPlatformEntryKey trackId, IReplayPlatformUser user, OnReplayDataResult onResultCallback);

        /// <summary>
        /// Track keys differ by mode: world tour keys come from a track name, live trials from a
        /// season and track number.
        /// </summary>
        IReplayPlatformEntryKey GetKeyForWorldTour(string trackId);
        /// <summary>
        /// Both numbers are needed because the same track number can repeat across seasons.
        /// </summary>
        IReplayPlatformEntryKey GetKeyForLiveTrials(int seasonId, int trackId);
    }

    /// <summary>
    /// Interface to represent a User on the replay platform
    /// </summary>
    public interface IReplayPlatformUser
    {
        /// <summary>
        /// Username of the user
        /// </summary>
        string Username { get; }

        /// <summary>
        /// The platform definition of the user's profile picture
        /// May be null if a custom logic is needed to load it
        /// </summary>
        Texture2D Picture { get; }

        /// <summary>
        /// Method to load the user's provid picture on the platform
        /// </summary>
        void LoadPicture(int priority, Action onLoaded = null);
    }
}
