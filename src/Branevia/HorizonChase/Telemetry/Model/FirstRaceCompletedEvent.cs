using System;

namespace Branevia.HorizonChase.Telemetry.Model
{
	/// <summary> The profile's first finished race, sent instead of its RaceCompletedEvent. </summary>
	[Serializable]
	public class FirstRaceCompletedEvent : RaceCompletedEvent
	{
		public FirstRaceCompletedEvent() : base(TelemetryEventType.FirstRaceCompleted) { }

		public class FirstRaceCompletedEventBuilder : RaceBuilder<FirstRaceCompletedEvent> { }
	}
}
