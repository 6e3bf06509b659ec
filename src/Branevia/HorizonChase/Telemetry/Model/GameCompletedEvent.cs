using System;
using Branevia.HorizonChase.Telemetry.Helper;

namespace Branevia.HorizonChase.Telemetry.Model
{
	/// <summary> The world tour was completed: how well, in how many races, coins and seconds. </summary>
	[Serializable]
	public class GameCompletedEvent : TelemetryEvent
	{
		public TelemetryCompletionType CompletionType;
		public int GameRaceCount;
		public int GameTotalCoins;
		/// <summary>
		/// Whole seconds only, as an int, unlike RaceCompletedEvent.RaceTime, which is a float.
		/// </summary>
		public int GameTotalTime;

		public GameCompletedEvent() : base(TelemetryEventType.GameCompleted) { }

		/// <summary>
		/// Each property reads and writes the event field of the same name.
		/// </summary>
		public class GameCompletedEventBuilder : Builder<GameCompletedEvent>
		{
			public TelemetryCompletionType CompletionType { get => m_event.CompletionType; set => m_event.CompletionType = value; }
			public int GameRaceCount { get => m_event.GameRaceCount; set => m_event.GameRaceCount = value; }
			public int GameTotalCoins { get => m_event.GameTotalCoins; set => m_event.GameTotalCoins = value; }
			public int GameTotalTime { get => m_event.GameTotalTime; set => m_event.GameTotalTime = value; }
		}
	}
}
