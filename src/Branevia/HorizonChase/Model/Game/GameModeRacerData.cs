/*
 * Keeps one racer's score state across a series of races, either for a computer-driven car named
 * by a car id or for a human input user. A human racer's car and colour are not stored here: they
 * are read on each access from the game mode's per-player lists, indexed by the user's player
 * index. TieBreakerScore folds the three score fields into one comparable number.
 */
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Utils;
using UnityEngine;

namespace Branevia.HorizonChase.Model.Game {
    public class GameModeRacerData {
        private readonly string _carId;
        public int CurrentScore;
        public int ScoreWonThisRace;
        public int ScoreWonLastRace;
        public string SavedPlayerId;

        public bool IsFormerPlayer;

        public string EnemyRacerName = string.Empty;

        /// <summary>
        /// Enemy racer: the car id also serves as the display name, and PlayerUser stays null, so
        /// IsPlayer is false.
        /// </summary>
        public GameModeRacerData(string carId) {
            _carId = carId;
            EnemyRacerName = carId;
        }

        /// <summary>
        /// Player-backed racer: _carId stays null, so CarId always resolves through the user's
        /// player index instead.
        /// </summary>
        public GameModeRacerData(IInputUser playerUser) {
            PlayerUser = playerUser;
            EnemyRacerName = playerUser.Name + " BOT";
            IsFormerPlayer = true;
        }

        public int TieBreakerScore {
            get {
                // Multipliers are so score of race take precedence over formerly won score
                return ((CurrentScore + ScoreWonThisRace) * 1000) + ScoreWonLastRace;
            }
        }

        public string CarId {
            get {
                if (PlayerUser == null) {
                    return _carId;
                }
                // Clamping writes the fixed index back to the user, so with 2 players an index of
                // 5 becomes 1 and stays 1.
                int playerIndex = Mathf.Clamp(PlayerUser.PlayerIndex, 0, StaticData.NumPlayers - 1);
                PlayerUser.PlayerIndex = playerIndex;
                return StaticData.GameModeData.PlayerCars[PlayerUser.PlayerIndex];
            }
        }

        public int CarColorIndex {
            get {
                if (PlayerUser == null) {
                    return 0;
                }
                int playerIndex = Mathf.Clamp(PlayerUser.PlayerIndex, 0, StaticData.NumPlayers - 1);
                PlayerUser.PlayerIndex = playerIndex;
                return StaticData.GameModeData.PlayerCarColorIndex[PlayerUser.PlayerIndex];
            }
        }

        public bool IsPlayer {
            get { return PlayerUser != null; }
        }

        public IInputUser PlayerUser;
    }
}
