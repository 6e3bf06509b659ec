/*
 * Implements the leaderboard provider interface with empty methods: nothing is requested or
 * uploaded, and no callback is ever invoked. The second global-entries overload only adds an
 * optional ignoreRename flag. A call with four arguments binds to the first overload, because C#
 * prefers the candidate that needs no optional parameters filled in.
 */
using System;
using Branevia.HorizonChase.Platform.Interfaces;

public class LeaderboardProviderDummy : ILeaderboardProvider
{
    public void RequestLeaderboardEntriesGlobal(string leaderboard, int start, int end, Action<bool, LeaderboardEntryData[]> OnLeaderboardEntriesGlobalReceived)
    {
                    
    }

    public void RequestLeaderboardEntriesGlobal(string leaderboard, int start, int end, Action<bool, LeaderboardEntryData[]> OnLeaderboardEntriesGlobalReceived, bool ignoreRename = false)
    {
                    
    }

    public void RequestLeaderboardReplayForEntry(ulong playerId, ulong replayId, Action<bool, ReplayEntryData> OnReplayDataReceived)
    {
                    
    }

    public void RequestLeaderboardEntriesAroundPlayer(string leaderboard, int beforePlayer, int afterPlayer, Action<bool, LeaderboardEntryData[]> OnLeaderboardEntriesAroundPlayerReceived)
    {
                    
    }

    public void RequestLeaderboardOfPlayers(string leaderboard, ulong[] players, Action<bool, LeaderboardEntryData[]> OnLeaderboardOfPlayersReceived)
    {
                    
    }

    public void UploadLeaderboardScoreForPlayer(string leaderboard, int score, int[] details, byte[] replayData, Action<bool> OnScoreUploaded)
    {
                    
    }
}
