/*
 * Telemetry event kinds; only RaceCompleted is set explicitly to zero, and each later member takes
 * the next integer.
 */
namespace Branevia.HorizonChase.Telemetry.Model
{
	public enum TelemetryEventType
	{
		RaceCompleted = 0,
		FirstRaceCompleted,
		RaceFailed,
		UpgradeUnlocked,
		CarUnlocked,
		CupUnlocked,
		CupCompleted,
		GameCompleted,
		SessionStarted,
		SessionEnded,
	}
}
