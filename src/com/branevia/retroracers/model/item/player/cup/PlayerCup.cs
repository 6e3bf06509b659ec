/*
 * Player-side cup record that counts runs, total race time and whether the normal and special
 * congratulation screens have been shown.
 */
using System;
using UnityEngine;
using com.branevia.retroracers.model.item.game;
using com.branevia.retroracers.model.item.game.cup;

namespace com.branevia.retroracers.model.item.player.cup
{
    [Serializable]
    public class PlayerCup : PlayerItem
    {
        public int TimesRaced = 0;
        public float TotalCupRaceTime = 0;
        public bool SeenCongratulations = false;
        public bool SeenSpecialCongratulations = false;

        public PlayerCup(Cup pCup) : base(pCup)
        {
        }

        public PlayerCup()
        {
        }

        public bool HasSeenSpecialCongratulations()
        {
            return SeenSpecialCongratulations;
        }

        public void SetSeenSpecialCongratulations()
        {
            this.SeenSpecialCongratulations = true;
        }

        public bool HasSeenCongratulations()
        {
            return this.SeenCongratulations;
        }

        public void SetSeenCongratulations()
        {
            this.SeenCongratulations = true;
        }

        /// <summary>
        /// Ignores items that are not a PlayerCup. Otherwise it copies the seen flags, TimesRaced
        /// and TotalCupRaceTime. SeenCongratulations and SeenSpecialCongratulations keep their
        /// current values.
        /// </summary>
        public override void Update(PlayerItem other)
        {
            var _other = other as PlayerCup;
            if (_other == null)
            {
                return;
            }
            base.Update(other);
            TimesRaced = _other.TimesRaced;
            TotalCupRaceTime = _other.TotalCupRaceTime;
        }
    }
}
