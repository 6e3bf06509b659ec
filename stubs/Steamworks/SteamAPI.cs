// Stand-in for Steamworks.NET's SteamAPI, Packsize, DllCheck and callback dispatch, plus the SteamCallbacks registration helper the game calls.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        internal static bool initialized;
        static ulong _lastCall;
        static readonly List<Action> _queue = new List<Action>();
        static readonly Dictionary<ulong, Delegate> _callResults = new Dictionary<ulong, Delegate>();
        static readonly List<Delegate> _callbacks = new List<Delegate>();

        // This stand-in is not the Steam client that launched the game, so the launch check always asks for a relaunch.
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) { return true; }

        public static bool Init() { return initialized = true; }

        public static void Shutdown()
        {
            initialized = false;
            _queue.Clear();
            _callResults.Clear();
        }

        // Delivers what was queued before this call; results queued by the handlers arrive on the next call.
        public static void RunCallbacks()
        {
            var queued = _queue.ToArray();
            _queue.Clear();
            foreach (var deliver in queued) deliver();
        }

        internal static bool LoggedOn { get { return initialized; } }

        // Steamworks.NET throws this when an interface is used before SteamAPI.Init.
        internal static void Check()
        {
            if (!initialized) throw new InvalidOperationException("Steamworks is not initialized.");
        }

        internal static SteamAPICall_t Post<T>(T result)
        {
            ulong call = ++_lastCall;
            _queue.Add(() =>
            {
                Delegate handler;
                if (_callResults.Remove(call, out handler)) ((Action<T, bool>)handler)(result, false);
            });
            return new SteamAPICall_t { m_SteamAPICall = call };
        }

        internal static void SetCallResult<T>(SteamAPICall_t call, Action<T, bool> handler)
        {
            if (call.m_SteamAPICall != 0) _callResults[call.m_SteamAPICall] = handler;
        }

        internal static void AddCallback<T>(Action<T> handler) { _callbacks.Add(handler); }
    }

    public static class Packsize
    {
        public static bool Test() { return true; }
    }

    public static class DllCheck
    {
        public static bool Test() { return true; }
    }

    // The game's registration helper over the dispatcher: a call result fires once for its call handle, a callback on every broadcast.
    public static class SteamCallbacks
    {
        public static class LeaderboardFindResult_t
        {
            public static void RegisterCallResult(Action<global::Steamworks.LeaderboardFindResult_t, bool> onResult, SteamAPICall_t call) { SteamAPI.SetCallResult(call, onResult); }
        }
        public static class LeaderboardScoresDownloaded_t
        {
            public static void RegisterCallResult(Action<global::Steamworks.LeaderboardScoresDownloaded_t, bool> onResult, SteamAPICall_t call) { SteamAPI.SetCallResult(call, onResult); }
        }
        public static class LeaderboardScoreUploaded_t
        {
            public static void RegisterCallResult(Action<global::Steamworks.LeaderboardScoreUploaded_t, bool> onResult, SteamAPICall_t call) { SteamAPI.SetCallResult(call, onResult); }
        }
        public static class LeaderboardUGCSet_t
        {
            public static void RegisterCallResult(Action<global::Steamworks.LeaderboardUGCSet_t, bool> onResult, SteamAPICall_t call) { SteamAPI.SetCallResult(call, onResult); }
        }
        public static class RemoteStorageFileShareResult_t
        {
            public static void RegisterCallResult(Action<global::Steamworks.RemoteStorageFileShareResult_t, bool> onResult, SteamAPICall_t call) { SteamAPI.SetCallResult(call, onResult); }
        }
        public static class RemoteStorageDownloadUGCResult_t
        {
            public static void RegisterCallResult(Action<global::Steamworks.RemoteStorageDownloadUGCResult_t, bool> onResult, SteamAPICall_t call) { SteamAPI.SetCallResult(call, onResult); }
        }
        public static class SteamServersConnected_t
        {
            public static void RegisterCallback(Action<global::Steamworks.SteamServersConnected_t> onCallback) { SteamAPI.AddCallback(onCallback); }
        }
        public static class SteamServersDisconnected_t
        {
            public static void RegisterCallback(Action<global::Steamworks.SteamServersDisconnected_t> onCallback) { SteamAPI.AddCallback(onCallback); }
        }
    }
}
