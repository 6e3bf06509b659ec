using System;
using Branevia.HorizonChase.Telemetry.Helper;

namespace Branevia.HorizonChase.Telemetry.Model
{
	/// <summary> A cup was completed: how well, in how many races and seconds. </summary>
	[Serializable]
	public class CupCompletedEvent : TelemetryEvent
	{
		public TelemetryCompletionType CompletionType;
		public string CupId;
		public int CupRaceCount;
		/// <summary>
		/// Total seconds as an int, so only whole seconds are kept.
		/// </summary>
		public int CupTotalTime;

		public CupCompletedEvent() : base(TelemetryEventType.CupCompleted) { }

		/// <summary>
		/// Each property reads and writes the event field of the same name.
		/// </summary>
		public class CupCompletedEventBuilder : Builder<CupCompletedEvent>
		{
			public TelemetryCompletionType CompletionType { get => m_event.CompletionType; set => m_event.CompletionType = value; }
			public string CupId { get => m_event.CupId; set => m_event.CupId = value; }
			public int CupRaceCount { get => m_event.CupRaceCount; set => m_event.CupRaceCount = value; }
			public int CupTotalTime { get => m_event.CupTotalTime; set => m_event.CupTotalTime = value; }
		}
	}
}
