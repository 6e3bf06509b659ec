using System;

namespace Branevia.HorizonChase.Telemetry.Model
{
	/// <summary> A play session began (see TelemetryManager.CheckSessionDuration). </summary>
	[Serializable]
	public class SessionStartedEvent : TelemetryEvent
	{
		public SessionStartedEvent() : base(TelemetryEventType.SessionStarted) { }

		public class SessionStartedEventBuilder : Builder<SessionStartedEvent> { }
	}
}
