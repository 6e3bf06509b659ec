using System;

namespace Branevia.HorizonChase.Telemetry.Model
{
	/// <summary>
	/// A telemetry event: its type, when it was built (UTC, ISO 8601) and, in the subclass, its values
	/// as public fields, so JsonUtility writes it whole. Each subclass has a nested builder.
	/// </summary>
	[Serializable]
	public abstract class TelemetryEvent
	{
		public TelemetryEventType EventType;
		public string UtcTimestamp;

		protected TelemetryEvent(TelemetryEventType p_eventType)
		{
			EventType = p_eventType;
			UtcTimestamp = DateTime.UtcNow.ToString("o");
		}

		/// <summary> Base of the nested builders: they set the event's values, Build hands the event over. </summary>
		public abstract class Builder<T> where T : TelemetryEvent, new()
		{
			protected readonly T m_event = new T();

			public TelemetryEvent Build()
			{
				return m_event;
			}
		}
	}
}
