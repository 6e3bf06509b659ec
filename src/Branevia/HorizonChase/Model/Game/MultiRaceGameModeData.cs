/*
 * Runs a fixed sequence of races in one game mode and carries each racer's score from race to
 * race. LoadRaces fills RaceList, and InitRacerData adds one GameModeRacerData per enemy and then
 * one per player. After each race's results, OnAfterResultsShown folds the race score into each
 * racer's total and then either loads the next race or leaves for the menu. _currentRaceIndex
 * starts at -1 and is advanced only after a delay, once loading has started.
 */
using com.branevia.retroracers.model.item.game.race;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.Utils;
using Branevia.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Branevia.HorizonChase.Model.Game {
    public abstract class MultiRaceGameModeData : GameModeData {
        protected List<CustomEnemyModel> _enemyCarModels;

        public List<Race> RaceList = new List<Race>();
        /// <summary>
        /// -1 means no race has run yet: NextRaceIndex is then 0, and UpdateRacerData does nothing.
        /// </summary>
        protected int _currentRaceIndex = -1;
        protected readonly List<GameModeRacerData> _racerData = new List<GameModeRacerData>();

        protected MultiRaceGameModeData() {
        }

        /// <summary>
        /// Example with 3 races: at index 1, 1 &lt; 2 is true; at index 2 it is false, so
        /// HasFinished becomes true.
        /// </summary>
        public bool HasNextRace => _currentRaceIndex < RaceList.Count - 1;
        public bool HasFinished => !HasNextRace;
        /// <summary>
        /// CompletionPercentage uses this value: with 4 races and index 0, it gives 100 * 1 / 4 =
        /// 25.
        /// </summary>
        public virtual int NextRaceIndex => _currentRaceIndex + 1;

        /// <summary>
        /// The 0..1 ratio is scaled to a percentage from 0 to 100 before rounding.
        /// </summary>
        public override int CompletionPercentage
            => Mathf.RoundToInt(RaceList != null && RaceList.Count > 0 ? 100f * NextRaceIndex / RaceList.Count : 0f);

        public override bool ShouldResetGameModeAfterBackToMenu => !HasNextRace;

        protected virtual void OnAfterLastRaceResults() {
            UIStateManager.BackToMenu();
        }

        public IList<GameModeRacerData> RacerData => _racerData;

        /// <summary>
        /// Moves ScoreWonThisRace into CurrentScore and zeroes it for each racer in the standings.
        /// Their sum, and so TieBreakerScore, is unchanged until the next race adds points.
        /// </summary>
        protected void UpdateRacerData() {
            if (_currentRaceIndex >= 0) {
                List<BaseCarGameplayData> results = StaticData.CurrentRaceData.CalculateRaceStandings();

                foreach (BaseCarGameplayData racerData in results) {
                    GameModeRacerData data = racerData.RacerData;
                    data.CurrentScore += data.ScoreWonThisRace;
                    data.ScoreWonThisRace = 0;
                }
            }
        }

        public override void OnAfterResultsShown() {
            // Scores are folded before the next race is loaded, so the next race starts with
            // ScoreWonThisRace at zero.
            UpdateRacerData();

            if (HasNextRace) {
                LoadNextRace();
            } else {
                OnAfterLastRaceResults();
            }
        }

        public override void LoadNextRace() {
            if (!HasNextRace) {
                Debug.LogError($"[LoadNextRace] No next race");
                return;
            }

            // The race is read at NextRaceIndex while the current index is still unchanged.
            Race race = RaceList[NextRaceIndex];

            // The index advances one second later. Until then, HasNextRace and NextRaceIndex still
            // refer to the race before this one.
            EventProxy.InvokeLater(1.0f, () => {
                _currentRaceIndex = NextRaceIndex;
            });
            LoadingManager.Instance.CacheTrack(race.ItemId);
            LoadingManager.Instance.LoadCachedTrack();
        }

        /// <summary>
        /// If isEnemy is true, the match is on EnemyRacerName; otherwise it is on CarId, which for
        /// player entries is resolved through the player index. The first match in list order is
        /// returned, or null if none matches.
        /// </summary>
        public GameModeRacerData GetRacerData(string carName, bool isEnemy = false) {
            if (isEnemy) {
                for (int i = 0; i < _racerData.Count; i++) {
                    if (_racerData[i].EnemyRacerName == carName) {
                        return _racerData[i];
                    }
                }

                return null;
            } else {
                for (int i = 0; i < _racerData.Count; i++) {
                    if (_racerData[i].CarId == carName) {
                        return _racerData[i];
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Same lookup as the enemy branch of GetRacerData.
        /// </summary>
        public GameModeRacerData GetRacerDataByName(string name) {
            for (int i = 0; i < _racerData.Count; i++) {
                if (_racerData[i].EnemyRacerName == name) {
                    return _racerData[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Compares by reference, so only the same user instance matches.
        /// </summary>
        public GameModeRacerData GetRacerData(IInputUser playerUser) {
            for (int i = 0; i < _racerData.Count; i++) {
                if (_racerData[i].PlayerUser == playerUser) {
                    return _racerData[i];
                }
            }

            return null;
        }

        public GameModeRacerData GetRacerDataById(string id) {
            for (int i = 0; i < _racerData.Count; i++) {
                // Entries with a null or empty SavedPlayerId never match, so an empty id always
                // returns null.
                if (!string.IsNullOrEmpty(_racerData[i].SavedPlayerId) && _racerData[i].SavedPlayerId == id) {
                    return _racerData[i];
                }
            }
            return null;
        }

        public override CustomEnemyModel GetCustomEnemyCarModel(int gridPosition) {
            // Grid positions past the end of the enemy list have no custom model and return null.
            if (gridPosition >= _enemyCarModels.Count) {
                return null;
            }

            return _enemyCarModels[gridPosition];
        }

        /// <summary>
        /// Replaces RaceList with one Race per id, in the given order.
        /// </summary>
        protected void LoadRaces(IEnumerable<string> raceIds) {
            RaceList.Clear();
            foreach (string raceId in raceIds) {
                RaceList.Add(GameItemContainer.Instance.GetGameItem<Race>(raceId));
            }
        }

        /// <summary>
        /// Adds StaticData.NumEnemies enemies and then StaticData.NumPlayers players to the racer
        /// list, which is not cleared first. Enemy slot i uses baseEnemiesList[i] unless that entry
        /// is missing or is one of the player cars; otherwise a car is drawn from a shuffled pool.
        /// </summary>
        protected void InitRacerData(IList<string> baseEnemiesList, IEnumerable<CarModel> availableRandomEnemies = null) {
            if (availableRandomEnemies == null) {
                availableRandomEnemies = CarModelDataList.Instance.GetAvailableEnemyCars();
            }

            // The pool excludes player cars. Example: base list A, B; player car B; 3 enemies.
            // Slot 0 gets A, and slots 1 and 2 are drawn from the pool.
            var carPool = new ShuffleBag<string>(availableRandomEnemies.Select(carModel => carModel.Name).Except(PlayerCars));

            _enemyCarModels = new List<CustomEnemyModel>();
            for (int i = 0; i < StaticData.NumEnemies; i++) {
                string carName = null;

                if (i < baseEnemiesList.Count) {
                    string carNameEnemy = baseEnemiesList[i];
                    if (!PlayerCars.Contains(carNameEnemy)) {
                        carName = carNameEnemy;
                    }
                }

                if (string.IsNullOrEmpty(carName)) {
                    carName = carPool.Next();
                }

                _enemyCarModels.Add(new CustomEnemyModel(CarModelDataList.Instance.GetNamedModel(carName).ModelPrefab, carName));
                _racerData.Add(new GameModeRacerData(carName));
            }

            // Players are appended after all enemies, so enemy entries come first in _racerData.
            for (int i = 0; i < StaticData.NumPlayers; i++) {
                _racerData.Add(new GameModeRacerData(InputHandler.Instance.Players[i].User));
            }
        }
    }
}
