using System;

namespace Branevia.HorizonChase.Telemetry.Model
{
	/// <summary> A play session ended: seconds played and races run in it. </summary>
	[Serializable]
	public class SessionEndedEvent : TelemetryEvent
	{
		public int SessionGameplayTime;
		public int SessionRaceCount;

		public SessionEndedEvent() : base(TelemetryEventType.SessionEnded) { }

		public class SessionEndedEventBuilder : Builder<SessionEndedEvent>
		{
			public int SessionGameplayTime { get => m_event.SessionGameplayTime; set => m_event.SessionGameplayTime = value; }
			public int SessionRaceCount { get => m_event.SessionRaceCount; set => m_event.SessionRaceCount = value; }
		}
	}
}
