/*
 * Wraps a leaderboard id string as an entry key that replay platform methods accept.
 */
namespace Branevia.HorizonChase.Replay.Platform.Local
{
    internal struct BuiltInReplayPlatformEntryKey : IReplayPlatformEntryKey
    {
        public string LeaderboardId;
        
        public BuiltInReplayPlatformEntryKey(string id)
        {
            LeaderboardId = id;
        }
    }
}
