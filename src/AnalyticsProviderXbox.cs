/*
 * Forwards race start and race end to AwsAnalytics as PlayerActivity records. Each record carries
 * the main player's unique id and name plus the current race data read from StaticData. The
 * leaderboard and game lifecycle hooks are implemented as empty overrides, so those events go
 * nowhere.
 */
using Steamworks;

public class AnalyticsProviderXbox : Branevia.HorizonChase.Analytics.IAnalyticsProvider {
	void Log(string message) {
		SwitchLog.Log("[AnalyticsProviderSwitch] " + message);
	}
	public override void LeaderboardTryAdd() {
	}

	public override void GameStarted() {
	}

	public override void GameEnded() {
	}

	public override void RaceStarted() {
        var gameId = InputHandler.Instance.Platform.GetMainPlayerUniqueId();
        var pilotName = InputHandler.Instance.Platform.GetMainPlayerName();
        var activity = new PlayerActivity(PlayerActivity.ActivityType.RaceStarted, gameId, pilotName,
            Branevia.HorizonChase.Data.StaticData.CurrentRaceData);

        AwsAnalytics.SendToServer(activity);
	}

	public override void RaceEnded() {
	    var gameId = InputHandler.Instance.Platform.GetMainPlayerUniqueId();
	    var pilotName = InputHandler.Instance.Platform.GetMainPlayerName();
	    // The same fields as at race start are sent, with the race data read again now that the
	    // race is over.
	    var activity = new PlayerActivity(PlayerActivity.ActivityType.RaceEnded, gameId, pilotName,
	        Branevia.HorizonChase.Data.StaticData.CurrentRaceData);

	    AwsAnalytics.SendToServer(activity);
	}
}
