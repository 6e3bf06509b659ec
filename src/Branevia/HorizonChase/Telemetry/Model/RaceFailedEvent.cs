using System;

namespace Branevia.HorizonChase.Telemetry.Model
{
	/// <summary> A race was lost (out of fuel) or forfeited. </summary>
	[Serializable]
	public class RaceFailedEvent : TelemetryEvent
	{
		public string CarId;
		public string RaceId;
		public int GameRaceCount;
		public int GameTotalCoins;
		public int RaceTimesPlayed;
		public int RaceUpgradesUsed;
		/// <summary>
		/// True when the player gave the race up, false when it was lost.
		/// </summary>
		public bool RaceForfeit;

		/// <summary>
		/// Fields match RaceCompletedEvent by name, but the class does not derive from it, so
		/// RaceBuilder cannot build it.
		/// </summary>
		public RaceFailedEvent() : base(TelemetryEventType.RaceFailed) { }

		public class RaceFailedEventEventBuilder : Builder<RaceFailedEvent>
		{
			public string CarId { get => m_event.CarId; set => m_event.CarId = value; }
			public string RaceId { get => m_event.RaceId; set => m_event.RaceId = value; }
			public int GameRaceCount { get => m_event.GameRaceCount; set => m_event.GameRaceCount = value; }
			public int GameTotalCoins { get => m_event.GameTotalCoins; set => m_event.GameTotalCoins = value; }
			public int RaceTimesPlayed { get => m_event.RaceTimesPlayed; set => m_event.RaceTimesPlayed = value; }
			public int RaceUpgradesUsed { get => m_event.RaceUpgradesUsed; set => m_event.RaceUpgradesUsed = value; }
			public bool RaceForfeit { get => m_event.RaceForfeit; set => m_event.RaceForfeit = value; }
		}
	}
}
