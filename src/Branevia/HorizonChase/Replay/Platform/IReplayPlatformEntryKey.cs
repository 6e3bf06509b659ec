namespace Branevia.HorizonChase.Replay.Platform
{
    /// <summary>
    /// Marks a platform's own key for a leaderboard; each platform hands out its keys and casts them
    /// back to its own type.
    /// </summary>
    public interface IReplayPlatformEntryKey
    {
    }
}
