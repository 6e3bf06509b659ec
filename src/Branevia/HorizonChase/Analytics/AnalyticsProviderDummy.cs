/*
 * Implements every analytics hook as an empty method, so calls made through it record and send
 * nothing.
 */
namespace Branevia.HorizonChase.Analytics
{
    public class AnalyticsProviderDummy : IAnalyticsProvider
    {
        public override void LeaderboardTryAdd() { }

        public override void GameStarted() { }

        public override void GameEnded() { }

        public override void RaceStarted() { }

        public override void RaceEnded() { }
    }
}
