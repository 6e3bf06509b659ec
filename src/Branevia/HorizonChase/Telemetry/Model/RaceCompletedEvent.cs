using System;

namespace Branevia.HorizonChase.Telemetry.Model
{
	/// <summary> A race was finished: the player's result and the game's totals so far. </summary>
	[Serializable]
	public class RaceCompletedEvent : TelemetryEvent
	{
		public string CarId;
		public string RaceId;
		public int GameRaceCount;
		public int GameTotalCoins;
		public int PlayerPosition;
		public float RaceCoinsRatio;
		public float RaceRemainingFuel;
		/// <summary>
		/// A float, unlike the int totals of cup and game events, so fractions of a second are
		/// kept.
		/// </summary>
		public float RaceTime;
		public int RaceTimesPlayed;
		public int RaceUpgradesUsed;

		/// <summary>
		/// Chains through the protected constructor so the type is set in one place.
		/// </summary>
		public RaceCompletedEvent() : this(TelemetryEventType.RaceCompleted) { }

		/// <summary>
		/// Lets a subclass reuse every race field while reporting its own event type.
		/// </summary>
		protected RaceCompletedEvent(TelemetryEventType p_eventType) : base(p_eventType) { }

		/// <summary>
		/// A subclass of RaceCompletedEvent gets the same setters by deriving its own builder from
		/// RaceBuilder with its own type.
		/// </summary>
		public class RaceCompletedEventBuilder : RaceBuilder<RaceCompletedEvent> { }

		/// <summary> Builder of a race completion, also the first one. </summary>
		public abstract class RaceBuilder<T> : Builder<T> where T : RaceCompletedEvent, new()
		{
			public string CarId { get => m_event.CarId; set => m_event.CarId = value; }
			public string RaceId { get => m_event.RaceId; set => m_event.RaceId = value; }
			public int GameRaceCount { get => m_event.GameRaceCount; set => m_event.GameRaceCount = value; }
			public int GameTotalCoins { get => m_event.GameTotalCoins; set => m_event.GameTotalCoins = value; }
			public int PlayerPosition { get => m_event.PlayerPosition; set => m_event.PlayerPosition = value; }
			public float RaceCoinsRatio { get => m_event.RaceCoinsRatio; set => m_event.RaceCoinsRatio = value; }
			public float RaceRemainingFuel { get => m_event.RaceRemainingFuel; set => m_event.RaceRemainingFuel = value; }
			public float RaceTime { get => m_event.RaceTime; set => m_event.RaceTime = value; }
			public int RaceTimesPlayed { get => m_event.RaceTimesPlayed; set => m_event.RaceTimesPlayed = value; }
			public int RaceUpgradesUsed { get => m_event.RaceUpgradesUsed; set => m_event.RaceUpgradesUsed = value; }
		}
	}
}
