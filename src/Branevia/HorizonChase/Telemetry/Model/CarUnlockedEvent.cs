using System;

namespace Branevia.HorizonChase.Telemetry.Model
{
	/// <summary> A car was unlocked, after the race named. </summary>
	[Serializable]
	public class CarUnlockedEvent : TelemetryEvent
	{
		public string CarId;
		public int GameRaceCount;
		public string RaceId;

		/// <summary>
		/// Every instance carries the CarUnlocked type; the builder's properties write straight
		/// into the event being built, so the last value set wins.
		/// </summary>
		public CarUnlockedEvent() : base(TelemetryEventType.CarUnlocked) { }

		public class CarUnlockedEventBuilder : Builder<CarUnlockedEvent>
		{
			public string CarId { get => m_event.CarId; set => m_event.CarId = value; }
			public int GameRaceCount { get => m_event.GameRaceCount; set => m_event.GameRaceCount = value; }
			public string RaceId { get => m_event.RaceId; set => m_event.RaceId = value; }
		}
	}
}
