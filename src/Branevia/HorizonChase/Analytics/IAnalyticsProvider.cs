/*
 * Declares the five analytics hooks as an abstract class, so each provider implements them with
 * override.
 */
namespace Branevia.HorizonChase.Analytics
{
    public abstract class IAnalyticsProvider
    {
        public abstract void LeaderboardTryAdd();
        public abstract void GameStarted();
        public abstract void GameEnded();
        public abstract void RaceStarted();
        public abstract void RaceEnded();
    }
}
