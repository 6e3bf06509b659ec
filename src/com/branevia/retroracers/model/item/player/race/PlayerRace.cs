/*
 * Player-side race record holding best results and collected tokens, coins, fuel and golden coins.
 * It also gives two scores, one with remaining fuel and one without.
 */
using System;
using UnityEngine;
using com.branevia.retroracers.model.item.game;
using com.branevia.retroracers.model.item.game.race;

namespace com.branevia.retroracers.model.item.player.race
{
    [Serializable]
    public class PlayerRace : PlayerItem
    {
        public int TimesRaced;
        public int BestPosition;
        public double BestTime;
        public bool HasProScore;
        public int TokensCollected;
        public int CoinsCollected;
        public int FuelRemaining;
        public int GoldenCoinsCollected;

        public PlayerRace(Race p_race) : base(p_race)
        {
            BestPosition = 0;
            BestTime = 0;
            CoinsCollected = 0;
            TokensCollected = 0;
            FuelRemaining = 0;
            HasProScore = false;
        }

        public PlayerRace()
        {
        }

        /// <summary>
        /// Score obtention without Fuel Score.
        /// </summary>
        public int BaseScore
        {
            get { return TokensCollected + CoinsCollected; }
        }

        public int Score
        {
            // BaseScore plus FuelRemaining. For example, 5 tokens, 20 coins and 3 fuel give a
            // BaseScore of 25 and a Score of 28.
            get { return TokensCollected + CoinsCollected + FuelRemaining; }
        }

		/// <summary>
		/// Ignores items that are not a PlayerRace. Copies the seen flags, BestPosition, BestTime,
		/// CoinsCollected, FuelRemaining and TimesRaced. TokensCollected, HasProScore and
		/// GoldenCoinsCollected keep their current values.
		/// </summary>
		public override void Update (PlayerItem other)
		{
			var _other = other as PlayerRace;

			if (null == _other)
			{
				return;
			}

			base.Update (other);

			this.BestPosition = _other.BestPosition;
			this.BestTime = _other.BestTime;
			this.CoinsCollected = _other.CoinsCollected;
			this.FuelRemaining = _other.FuelRemaining;
			this.TimesRaced = _other.TimesRaced;
		}
    }
}
