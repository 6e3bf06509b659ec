using System;

namespace Branevia.HorizonChase.Telemetry.Model
{
	/// <summary> An upgrade was unlocked, after the race named. </summary>
	[Serializable]
	public class UpgradeUnlockedEvent : TelemetryEvent
	{
		public int GameRaceCount;
		public string RaceId;
		public string UpgradeId;

		/// <summary>
		/// Every instance carries the UpgradeUnlocked type; RaceId names the race after which the
		/// upgrade opened.
		/// </summary>
		public UpgradeUnlockedEvent() : base(TelemetryEventType.UpgradeUnlocked) { }

		public class UpgradeUnlockedEventBuilder : Builder<UpgradeUnlockedEvent>
		{
			public int GameRaceCount { get => m_event.GameRaceCount; set => m_event.GameRaceCount = value; }
			public string RaceId { get => m_event.RaceId; set => m_event.RaceId = value; }
			public string UpgradeId { get => m_event.UpgradeId; set => m_event.UpgradeId = value; }
		}
	}
}
