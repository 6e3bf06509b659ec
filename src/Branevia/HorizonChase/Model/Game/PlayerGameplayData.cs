/*
 * Holds one human player's state during a race. It tracks coins collected, a fuel state kept in
 * step with the car's fuel tank events, a link to the racer's score entry when a multi-race mode
 * is active, and the best time from a cached local replay. PlayerGameplayMetrics counts gameplay
 * events for that player. It also raises a hyperspeed event once, when speed first reaches the
 * configured threshold.
 */
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Replay.Platform.Local;
using System.Collections.Generic;
using UnityEngine;

namespace Branevia.HorizonChase.Model.Game {
    public class PlayerGameplayData : BaseCarGameplayData {
        public int CollectedCoins;
        public int CollectedGoldenCoins;

        public EFuelState FuelState { get; private set; }
        public float AllCoinsCollectTime;
        /// <summary>
        /// Stays positive infinity until a coin is collected.
        /// </summary>
        public float LastCoinCollectedTime = float.PositiveInfinity;

        public readonly PlayerCar PlayerCar;
        public readonly PlayerGameplayMetrics GameplayMetrics;
        public readonly IInputUser User;
        public readonly float PreviousBestTime;

        public PlayerGameplayData(IInputUser user, PlayerCar playerCar) : base(user.Name, playerCar, false) {
            User = user;
            PlayerCar = playerCar;
            // These handlers are the only places that change FuelState.
            PlayerCar.FuelTank.OnFuelLow += HandleFuelLow;
            PlayerCar.FuelTank.OnFuelRegain += HandleFuelRegain;
            PlayerCar.FuelTank.OnOutOfFuel += HandleOutOfFuel;
            GameplayMetrics = new PlayerGameplayMetrics(this);

            // Outside multi-race modes, RacerData is left unset.
            MultiRaceGameModeData multiRaceGameMode = StaticData.GameModeData as MultiRaceGameModeData;
            if (multiRaceGameMode != null) {
                RacerData = multiRaceGameMode.GetRacerData(user);
            }

            LocalReplayTrackData replayData = null;
            // The cache is queried for this track only when it holds some data for the user.
            // PreviousBestTime falls back to 0 when no replay is found.
            if (LocalReplayCache.HasDataForUser(user)) {
                replayData = LocalReplayCache.GetCachedData(user, StaticData.Race.ItemId);
            }

            PreviousBestTime = replayData != null ? replayData.Time : 0f;
        }

        private void HandleFuelLow() {
            FuelState = EFuelState.LowFuel;
        }

        private void HandleFuelRegain() {
            FuelState = EFuelState.Full;
        }

        private void HandleOutOfFuel() {
            FuelState = EFuelState.Empty;
        }

        public float RemainingFuel {
            get { return PlayerCar.FuelTank.FuelLevelNormalized; }
        }

        public float RemainingReserveFuel {
            get { return PlayerCar.FuelTank.ReserveLevelNormalized; }
        }

        public int RemainingFuelUnits {
            // Shows fuel as 0 to 10 units, rounded up. Example: 0.43 * 10 = 4.3, which becomes 5,
            // so any fuel above zero shows at least one unit.
            get { return Mathf.Min(Mathf.CeilToInt(RemainingFuel * 10.0f), 10); }
        }

        public float RemainingFuelNormalized {
            get { return PlayerCar.FuelTank.FuelLevelNormalized; }
        }



        public override int RacePosition {
            // Adds one to the car's position, so a car position of 0 is reported as 1.
            get { return 1 + PlayerCar.RacePosition; }
        }


        public EPlayerColor PlayerColor => User.Color;

        /// <summary>
        /// True only after the race has ended, when the car did not finish and its engine ran out
        /// of fuel.
        /// </summary>
        public bool Disqualified => HasRaceEnded && !PlayerCar.HasFinishedRace && BaseCar.CarEngine.OutOfFuel;

        public int PlayerId => PlayerCar.PlayerId;
    }

    public class PlayerGameplayMetrics {
        private readonly PlayerGameplayData _owner;
        /// <summary>
        /// An event with no key has never fired; GetEventCount reports it as 0.
        /// </summary>
        private readonly Dictionary<EGameplayEvent, int> _eventCounter = new Dictionary<EGameplayEvent, int>();

        private readonly int _hyperSpeed;
        private bool _hasTriggeredHyperspeed;

        public PlayerGameplayMetrics(PlayerGameplayData owner) {
            _owner = owner;
            _hyperSpeed = Pattern.Singleton.SingletonResourceScriptableObject<GameplayTitlesData>.Instance
                .HyperSpeedValueMasked;
        }

        public void TriggerEvent(EGameplayEvent eventType) {
            if (!_eventCounter.ContainsKey(eventType)) {
                _eventCounter.Add(eventType, 0);
            }

            _eventCounter[eventType]++;
            // A prop or signpost hit with nitro on also counts FailedNitro. That nested call stops
            // there, because FailedNitro is not a collision event.
            if (eventType == EGameplayEvent.PropCollision || eventType == EGameplayEvent.SignpostCollision) {
                if (_owner.PlayerCar.IsNitroOn) {
                    TriggerEvent(EGameplayEvent.FailedNitro);
                }
            }
        }

        /// <summary>
        /// Checks speed on each call until the threshold is reached once; after that, Hyperspeed is
        /// never raised again.
        /// </summary>
        public void Update() {
            if (!_hasTriggeredHyperspeed) {
                float currentSpeed = _owner.PlayerCar.CurrentSpeedKPHMasked;
                if (currentSpeed >= _hyperSpeed) {
                    TriggerEvent(EGameplayEvent.Hyperspeed);
                    _hasTriggeredHyperspeed = true;
                }
            }
        }

        public int GetEventCount(EGameplayEvent eventType) {
            if (!_eventCounter.ContainsKey(eventType)) {
                return 0;
            }
            return _eventCounter[eventType];
        }
    }
}
