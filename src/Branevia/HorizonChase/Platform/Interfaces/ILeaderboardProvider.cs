using System;

namespace Branevia.HorizonChase.Platform.Interfaces
{
    public interface ILeaderboardProvider
    {
        /// <summary>
        /// Downloads the Global leaderboard for the selected game mode, Global entries are position based not score based, so you may want to download more entries that you actually show.
        /// Use this to display the first page of a leaderboard in the game.
        /// </summary>
        /// <param name="start">start position on the leaderboard (first = 1)</param>
        /// <param name="end">end position on the leaderboard</param>
        /// <param name="OnLeaderboardEntriesGlobalReceived">callback fto respond to the leaderboard data</param>
        void RequestLeaderboardEntriesGlobal(string leaderboard, int start, int end, Action<bool, LeaderboardEntryData[]> OnLeaderboardEntriesGlobalReceived);
        /// <summary>
        /// The bool in each callback reports whether the request succeeded; the array or entry
        /// holds the data.
        /// </summary>
        void RequestLeaderboardReplayForEntry(ulong playerId, ulong replayId, Action<bool, ReplayEntryData> OnReplayDataReceived);

        /// <summary>
        /// Downloads the leaderboard around our own players score, Position Before and Position after are based on position on the leaderboard, not score.
        /// Used for refreshing the position/score local player and to provide a 'window' into the leaderboard around the local player.
        /// </summary>
        /// <param name="beforePlayer">How many above the player to retrieve</param>
        /// <param name="afterPlayer">How many below the player to retrieve</param>
        /// <param name="OnLeaderboardEntriesAroundPlayerReceived">callback fto respond to the leaderboard data</param>
        void RequestLeaderboardEntriesAroundPlayer(string leaderboard, int beforePlayer, int afterPlayer, Action<bool, LeaderboardEntryData[]> OnLeaderboardEntriesAroundPlayerReceived);

        /// <summary>
        /// Fetches entries only for the listed player IDs; the result may hold fewer entries than
        /// were asked for.
        /// </summary>
        void RequestLeaderboardOfPlayers(string leaderboard, ulong[] players, Action<bool, LeaderboardEntryData[]> OnLeaderboardOfPlayersReceived);

        /// <summary>
        /// The score goes up together with its detail values and replay bytes; OnScoreUploaded
        /// receives whether the upload succeeded.
        /// </summary>
        void UploadLeaderboardScoreForPlayer(string leaderboard, int score, int[] details, byte[] replayData, Action<bool> OnScoreUploaded);
    }
}
