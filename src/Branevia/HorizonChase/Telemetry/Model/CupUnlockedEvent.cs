using System;

namespace Branevia.HorizonChase.Telemetry.Model
{
	/// <summary> A cup was unlocked, after the race named. </summary>
	[Serializable]
	public class CupUnlockedEvent : TelemetryEvent
	{
		public string RaceId;
		public string CupId;
		public int GameRaceCount;

		/// <summary>
		/// Every instance carries the CupUnlocked type; RaceId names the race after which the cup
		/// opened.
		/// </summary>
		public CupUnlockedEvent() : base(TelemetryEventType.CupUnlocked) { }

		public class CupUnlockedEventBuilder : Builder<CupUnlockedEvent>
		{
			public string RaceId { get => m_event.RaceId; set => m_event.RaceId = value; }
			public string CupId { get => m_event.CupId; set => m_event.CupId = value; }
			public int GameRaceCount { get => m_event.GameRaceCount; set => m_event.GameRaceCount = value; }
		}
	}
}
