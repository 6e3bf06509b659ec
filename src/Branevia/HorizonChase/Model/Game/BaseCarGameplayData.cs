/*
 * Wraps a BaseCar with per-race bookkeeping: the current lap, kept up to date through the car's
 * lap-change event, plus the finishing position and ended flag, and pass-through reads of time,
 * position and nitro uses. The constructor links the car back to this object. In multi-race modes
 * it also fetches the racer's data by name.
 */
using UnityEngine;
using Branevia.HorizonChase.Data;

namespace Branevia.HorizonChase.Model.Game
{
    public class BaseCarGameplayData
    {
        public readonly BaseCar BaseCar;

        //player position at the end of the race, 0 if the player didnt finish the race
        public int EndingPosition { get; private set; }
        public bool HasRaceEnded { get; private set; }
        public int CurrentLap { get; private set; }
        public GameModeRacerData RacerData { get; protected set; }

        public float TotalTime { get { return BaseCar.EstimatedTotalTime; } }

        /// <summary>
        /// Adds 1 to the car's stored position, so a stored 0 reads as place 1.
        /// </summary>
        public virtual int RacePosition { get { return 1 + BaseCar.RacePosition; } }        

        public BaseCarGameplayData(string name, BaseCar baseCar, bool isEnemy)
        {
            CurrentLap = 1;

            BaseCar = baseCar;
            BaseCar.OnLapChange += HandleLapChange;
            BaseCar.GameplayData = this;

            // RacerName must be set before the lookup below, which keys on it.
            RacerName = name;
            if (StaticData.GameModeData is MultiRaceGameModeData)
            {
                MultiRaceGameModeData data = StaticData.GameModeData as MultiRaceGameModeData;
                RacerData = data.GetRacerData(RacerName, isEnemy);
            }
        }

        private void HandleLapChange(BaseCar car, int newLap)
        {
            CurrentLap = newLap;
        }

        public int RemainingNitros { get { return BaseCar.PropertyManager.RemainingNitroUses; } }

        public string RacerName { get; protected set; }

        public void RaceFinished()
        {
            RaceFinished(RacePosition);
        }

        public void RaceFinished(int forcePosition)
        {
            HasRaceEnded = true;
            EndingPosition = forcePosition;
        }

        /// <summary>
        /// Marks the race as over without touching EndingPosition, which keeps whatever it held
        /// before.
        /// </summary>
        public void RaceEnded()
        {
            HasRaceEnded = true;
        }
    }
}
