/*
 * Runs the endurance mode, a run of races played in order. StartNew takes races from the config
 * groups for the chosen difficulty. After each race, OnLateRaceFinished records the best
 * qualifying position and whether the players were disqualified. OnAfterResultsShown then offers
 * an upgrade, goes back to the menu, or ends on the podium. Progress is saved to the user profile
 * when a run starts and whenever loading finishes outside a race; it covers races, race index,
 * best positions, racer scores and per-player upgrades. LoadSavedEndurance rebuilds that state and
 * binds saved player ids to logged-in users, while saved players who are absent can be turned into
 * bots.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.Util;
using com.branevia.retroracers.model.item.game.upgrade;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Branevia.HorizonChase.Model.Game
{
    public class EnduranceGameModeData : MultiRaceGameModeData
    {
        /// <summary>
        /// Saved snapshot of one racer, used inside EnduranceProgressionData.
        /// </summary>
        public class EnduranceRacerData
        {
            public string CarModel;
            public int CarColorIndex;
            public string PlayerId;
            public bool IsMainPlayer;
            public int Score;
            public List<string> InstalledUpgrades;
            public string EnemyRacerName;
            public bool IsFormerPlayer;

            public EnduranceRacerData()
            {
            }

            /// <summary>
            /// Records only the user's id; a null user leaves PlayerId null, which loading treats
            /// as an enemy unless IsMainPlayer is set.
            /// </summary>
            public EnduranceRacerData(IInputUser user)
            {
                if (user != null)
                {
                    PlayerId = user.Id.AsString;
                    IsMainPlayer = false;
                }
            }

            /// <summary>
            /// Copies the upgrade list into a new list, turning a null list into an empty one, so
            /// the copy does not share it.
            /// </summary>
            public EnduranceRacerData(EnduranceRacerData other)
            {
                CarModel = other.CarModel;
                CarColorIndex = other.CarColorIndex;
                PlayerId = other.PlayerId;
                IsMainPlayer = other.IsMainPlayer;
                Score = other.Score;
                InstalledUpgrades = new List<string>();
                EnemyRacerName = other.EnemyRacerName;
                IsFormerPlayer = other.IsFormerPlayer;
                if (other.InstalledUpgrades != null)
                {
                    InstalledUpgrades.AddRange(other.InstalledUpgrades);
                }
            }
        }

        public class EnduranceProgressionData
        {
            public bool IsValid;
            public UserProfile.EEnduranceMode Difficulty;
            public List<string> RacesList;
            public int CurrentRaceIndex;
            public string LastPlayedMusicName;
            public int NumPlayers;
            public List<int> BestPositions;
            public List<EnduranceRacerData> RacerData;

            public EnduranceProgressionData()
            {
                RacesList = new List<string>();
                CurrentRaceIndex = 0;
                BestPositions = new List<int>();
                RacerData = new List<EnduranceRacerData>();
            }

            /// <summary>
            /// Copies the list fields and clones every racer, so changing the copy leaves the
            /// source unchanged.
            /// </summary>
            public EnduranceProgressionData(EnduranceProgressionData other)
            {
                IsValid = other.IsValid;
                Difficulty = other.Difficulty;
                RacesList = new List<string>(other.RacesList);
                CurrentRaceIndex = other.CurrentRaceIndex;
                LastPlayedMusicName = other.LastPlayedMusicName;
                BestPositions = new List<int>(other.BestPositions);
                NumPlayers = other.NumPlayers;

                RacerData = new List<EnduranceRacerData>();
                foreach (EnduranceRacerData racerData in other.RacerData)
                {
                    RacerData.Add(new EnduranceRacerData(racerData));
                }
            }
        }

        private readonly List<int> _bestPositions = new List<int>();
        /// <summary>
        /// Read-only view over _bestPositions, created in the constructor, so it always shows the
        /// current entries.
        /// </summary>
        public ReadOnlyCollection<int> BestPositions;

        public bool JustStarted;
        public bool WasDisqualified { get; private set; }
        public bool IsAborted { get; private set; }

        public UserProfile.EEnduranceMode Difficulty;

        public ReadOnlyCollection<com.branevia.retroracers.model.item.game.race.Race> Races;
        private EnduranceConfigData.EnduranceDataItem _enduranceData;

        public bool HasDoneRaceSweep;
        public bool HasStarted;

        public override string BackToMenuUiState
        {
            // An aborted run, or one finished without disqualification, leads back to endurance
            // selection; otherwise the endurance screen is shown so the run can continue or a
            // failed race be retried.
            get
            {
                if (IsAborted)
                {
                    return "ENDURANCE_SELECTION";
                }

                if (HasFinished && !WasDisqualified)
                {
                    return "ENDURANCE_SELECTION";
                }

                return "ENDURANCE";
            }
        }

        public override bool ShouldResetGameModeAfterBackToMenu
        {
            // Uses the same conditions as BackToMenuUiState: the mode resets exactly when the
            // player is sent back to selection.
            get
            {
                if (IsAborted)
                {
                    return true;
                }

                if (HasFinished && !WasDisqualified)
                {
                    return true;
                }

                return false;
            }
        }

        public override EGameMode Mode => EGameMode.Endurance;
        /// <summary>
        /// Reading this property calls LoadSavedEndurance, which replaces the current races, racers
        /// and upgrades when a save is found.
        /// </summary>
        public override bool HasSavedData => LoadSavedEndurance();

        public override bool HasRaceCoins => false;

        /// <summary>
        /// Null when no races are loaded or the index is past the end of the list.
        /// </summary>
        public com.branevia.retroracers.model.item.game.race.Race NextRace => Races != null && NextRaceIndex < Races.Count ? Races[NextRaceIndex] : null;

        /// <summary>
        /// After a disqualification the index moves back by one, so the failed race is the next one
        /// played.
        /// </summary>
        public override int NextRaceIndex => WasDisqualified ? base.NextRaceIndex - 1 : base.NextRaceIndex;

        /// <summary>
        /// Needs _enduranceData, which only StartNew or a successful LoadSavedEndurance sets.
        /// </summary>
        public int TotalUpgradesToUnlock => _enduranceData.RaceIndexesWithPrize.Count;

        public EnduranceGameModeData() : base()
        {
            BestPositions = new ReadOnlyCollection<int>(_bestPositions);

            // Save on loading exit; Dispose must run to remove this handler from the loading
            // manager.
            LoadingManager.Instance.OnLoadingExit += OnLoadingExit;
        }

        public override void Dispose()
        {
            base.Dispose();

            LoadingManager.Instance.OnLoadingExit -= OnLoadingExit;
        }

        // key is inputUser, value is list of upgrade IDs.
        private readonly Dictionary<IInputUser, List<string>> _installedUpgrades = new Dictionary<IInputUser, List<string>>();

        /// <summary>
        /// Creates and stores an empty list for a user seen for the first time. Any query therefore
        /// adds an entry that later installs for all players and saves will include.
        /// </summary>
        private List<string> GetInstalledUpgrades(IInputUser user)
        {
            List<string> list;
            if (!_installedUpgrades.TryGetValue(user, out list))
            {
                list = new List<string>();
                _installedUpgrades.Add(user, list);
            }

            return list;
        }

        /// <summary>
        /// Begins a new run for Difficulty. When that difficulty has no config entry it logs and
        /// returns, leaving the previous state untouched.
        /// </summary>
        public void StartNew()
        {
            _enduranceData = EnduranceConfigData.Instance.GetEnduranceData(Difficulty);
            if (_enduranceData == null)
            {
                Debug.LogErrorFormat("[EnduranceGameModeData::InitEnduranceData] Endurance data not found for {0}", Difficulty);
                return;
            }

            _racerData.Clear();
            _bestPositions.Clear();
            _installedUpgrades.Clear();
            // Set to -1 so no race counts as played before the first one.
            _currentRaceIndex = -1;

            InitRacerData(_enduranceData.CarModels);

            // Every human racer gets an empty upgrade list, so later installs without a player
            // reach all of them.
            foreach (GameModeRacerData racerData in _racerData)
            {
                if (racerData.IsPlayer)
                {
                    _installedUpgrades.Add(racerData.PlayerUser, new List<string>());
                }
            }

            // A count of zero or less means "use every race of each group". This writes 999 into
            // the shared config entry, which also changes its RaceCount if that has not been read
            // yet.
            if (_enduranceData.RaceCountFromEachGroup <= 0)
            {
                _enduranceData.RaceCountFromEachGroup = 999;
            }

            // Groups are drawn in order, with at most RaceCountFromEachGroup ids taken from each.
            // For example, groups of 8 and 3 races with a count of 5 give 5 + 3 = 8 races.
            List<string> raceIds = new List<string>();
            foreach (EnduranceConfigData.EnduranceGroupItem group in _enduranceData.RaceGroups)
            {
                int numRaces = Mathf.Min(group.Races.Count, _enduranceData.RaceCountFromEachGroup);
                ShuffleBag<string> shuffle = new ShuffleBag<string>(group.Races);

                for (int i = 0; i < numRaces; i++)
                {
                    raceIds.Add(shuffle.Next());
                }
            }

            LoadRaces(raceIds);

            Races = new ReadOnlyCollection<com.branevia.retroracers.model.item.game.race.Race>(RaceList);

            JustStarted = true;

            // Saved straight away so the new run is found by HasSavedData.
            SaveEndurance();
        }

        public override IEnumerable<string> GetPlayerCarUpgrades(IInputUser user)
        {
            return GetInstalledUpgrades(user);
        }

        /// <summary>
        /// With no player given, the upgrade is added to every user already in the dictionary.
        /// </summary>
        public override void InstallUpgrade(Upgrade upgrade, IInputUser player = null)
        {
            if (player != null)
            {
                var installedUpgrades = GetInstalledUpgrades(player);
                installedUpgrades.Add(upgrade.ItemId);
            }
            else
            {
                foreach (var pair in _installedUpgrades)
                {
                    pair.Value.Add(upgrade.ItemId);
                }
            }
        }

        /// <summary>
        /// Without a player the focused player is used. A user with no upgrades is offered the
        /// first-upgrade set; otherwise the manager decides what follows.
        /// </summary>
        public override List<Upgrade> GetAvailableUpgrades(IInputUser player = null)
        {
            if (player == null)
            {
                player = InputHandler.Instance.FocusedPlayer.User;
            }

            List<string> installedUpgrades = GetInstalledUpgrades(player);

            // If there's no upgrades installed, we're getting the first upgrade for this user
            if (installedUpgrades.Count == 0)
            {
                return UpgradeManager.Instance.GetFirstUpgrades();
            }

            List<Upgrade> availableUpgrades = UpgradeManager.Instance.GetAvailableUpgradesAfterFirst(player);

            return availableUpgrades;
        }

        public override bool HasUpgradeInstalled(string upgradeId, IInputUser player = null)
        {
            if (player == null)
            {
                player = InputHandler.Instance.FocusedPlayer.User;
            }

            List<string> installedUpgrades = GetInstalledUpgrades(player);

            // GetInstalledUpgrades never returns null, so the result depends only on Contains.
            return installedUpgrades != null &&
                   installedUpgrades.Contains(upgradeId);
        }

        /// <summary>
        /// Counts the best (numerically lowest) ending position among players who were not
        /// disqualified. If every player was disqualified, the position stays 999 and the race is
        /// always failed. For example, positions 6 and 3 give 3, which qualifies with
        /// MinPositionToQualify 5.
        /// </summary>
        public override void OnLateRaceFinished()
        {
            if (StaticData.CurrentRaceData != null)
            {
                int lowestPosition = 999;

                foreach (PlayerGameplayData data in StaticData.CurrentRaceData.PlayerData)
                {
                    if (data.Disqualified)
                    {
                        continue;
                    }

                    lowestPosition = Mathf.Min(lowestPosition, data.EndingPosition);
                }

                // A race run again after a disqualification replaces the position it was lost with.
                if (_bestPositions.Count > _currentRaceIndex)
                {
                    _bestPositions.RemoveAt(_currentRaceIndex);
                }
                _bestPositions.Add(lowestPosition);

                // If this position is not enough to qualify, set flag
                WasDisqualified = lowestPosition > EnduranceConfigData.Instance.MinPositionToQualify;
            }
        }

        public override void OnAfterResultsShown()
        {
            // The upgrade screen needs three things: no disqualification, the current race index
            // listed in RaceIndexesWithPrize, and a best position at or under
            // MinPositionToWinUpgrade (3 by default). Outside a race, control passes to the
            // multi-race ending manager.
            if (StaticData.IsInRace)
            {
                UpdateRacerData();

                int bestPosition = _bestPositions[_currentRaceIndex];
                if (!WasDisqualified && HasPrize(_currentRaceIndex) && bestPosition <= EnduranceConfigData.Instance.MinPositionToWinUpgrade)
                {
                    UIStateManager.ShowUpgradeSelection();
                }
                else
                {
                    NextSceneAfterRace();
                }
            }
            else
            {
                MultiRaceEndingManager.Instance.Proceed();
            }
        }

        /// <summary>
        /// Continues exactly as a race with no prize would.
        /// </summary>
        public override void OnAfterUpgradeInstalled()
        {
            NextSceneAfterRace();
        }

        /// <summary>
        /// Ranks all racers by TieBreakerScore, highest first, and stores the 1-based rank of the
        /// first human found as the best endurance result. A player sorted third, for example, is
        /// stored as 3.
        /// </summary>
        protected override void OnAfterLastRaceResults()
        {
            var sortedRacerData = _racerData.OrderByDescending(r => r.TieBreakerScore).ToList();
            for (int i = 0; i < sortedRacerData.Count; i++)
            {
                if (sortedRacerData[i].IsPlayer)
                {
                    UserProfilePersistence.Instance.SetBestPositionInEndurance(Difficulty, (i + 1));
                    break;
                }
            }

            WorldAnimationViewModel.ResetToMainMenuState();

            UIStateManager.GoToEndurancePodium();
        }

        /// <summary>
        /// Replaces a human racer with a bot that keeps the car, the scores and a name made from
        /// the user's name plus " BOT". The bot's car model and racer entry both go first in their
        /// lists. Racers that are not players are ignored.
        /// </summary>
        public void SwitchPlayerWithEnemy(GameModeRacerData racer, bool removePlayerInput = false)
        {
            if (!racer.IsPlayer)
                return;

            string enemyRacerName = racer.PlayerUser.Name + " BOT";

            _enemyCarModels.Insert(0, new CustomEnemyModel(CarModelDataList.Instance.GetNamedModel(racer.CarId).ModelPrefab, enemyRacerName));
            _racerData.Insert(0, new GameModeRacerData(racer.CarId)
            {
                CurrentScore = racer.CurrentScore,
                ScoreWonThisRace = racer.ScoreWonThisRace,
                EnemyRacerName = enemyRacerName,
                IsFormerPlayer = true
            });

            RacerData.Remove(racer);

            if (removePlayerInput)
                InputHandler.Instance.RemoveUser(racer.PlayerUser);
        }

        /// <summary>
        /// Converts each racer in turn but keeps their input users registered.
        /// </summary>
        public void SwitchPlayerWithEnemy(List<GameModeRacerData> racerList)
        {
            foreach (var racerData in racerList)
                SwitchPlayerWithEnemy(racerData, false);
        }

        /// <summary>
        /// Returns to the menu while races remain or when a disqualified race must be replayed;
        /// only a qualifying final race leads to the podium.
        /// </summary>
        private void NextSceneAfterRace()
        {
            if (HasNextRace || WasDisqualified)
            {
                UIStateManager.BackToMenu();
            }
            else
            {
                OnAfterLastRaceResults();
            }
        }

        public bool HasPrize(int raceIndex)
        {
            return _enduranceData.RaceIndexesWithPrize.Contains(raceIndex);
        }

        /// <summary>
        /// Saves only when loading ends outside a race, which records progress each time the menus
        /// are reached.
        /// </summary>
        private void OnLoadingExit()
        {
            if (!StaticData.IsInRace)
            {
                SaveEndurance();
            }
        }

        /// <summary>
        /// Quitting a race ends the whole run and deletes its save.
        /// </summary>
        public override void OnQuitRace()
        {
            AbortEndurance();
        }

        /// <summary>
        /// Matches a saved id against the ids of logged-in platform users; empty or unknown ids
        /// give null.
        /// </summary>
        private IInputUser GetUserForId(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            return InputHandler.Instance.Platform.LoggedInUsers.FirstOrDefault(user => id.Equals(user.Id.AsString));
        }

        /// <summary>
        /// Rebuilds the enemy models from scratch, in order of falling CurrentScore; the comparer
        /// never returns 0, so tied racers end up in no fixed order. Each enemy is named by its
        /// stored bot name, or by its car id when that name is empty.
        /// </summary>
        private void ResetEnemyList()
        {
            _enemyCarModels = new List<CustomEnemyModel>();
            _racerData.Sort((a, b) => (a.CurrentScore > b.CurrentScore) ? -1 : 1);

            foreach (var racerData in _racerData)
            {
                if (!racerData.IsPlayer)
                {
                    string enemyRacerName = !racerData.IsPlayer && racerData.EnemyRacerName != string.Empty ? racerData.EnemyRacerName : racerData.CarId;
                    _enemyCarModels.Add(new CustomEnemyModel(CarModelDataList.Instance.GetNamedModel(racerData.CarId).ModelPrefab, enemyRacerName));
                }
            }
        }

        /// <summary>
        /// Compares the player ids in the saved run against the players present now. If any are
        /// absent, a popup is shown before the flow starts, and those players are turned into bots
        /// one frame after confirmation. Without a save, or when everyone is present, the flow
        /// starts at once.
        /// </summary>
        public void ValidateUsersBeforeStart()
        {
            var data = UserProfilePersistence.Instance.GetSavedEnduranceProgress();

            if (data == null)
            {
                UIStateManager.StartEnduranceFlow();
                return;
            }

            CachedSavedPlayers = data.RacerData.Where(d => !string.IsNullOrEmpty(d.PlayerId)).Select(u => u.PlayerId).ToList();

            List<string> usersNotLogged = new List<string>();

            foreach (var id in CachedSavedPlayers)
            {
                bool userLogged = false;
                foreach (var player in InputHandler.Instance.Players)
                {
                    if (id == player.User.Id.AsString)
                        userLogged = true;
                }

                if (!userLogged)
                    usersNotLogged.Add(id);
            }

            if (usersNotLogged.Count > 0)
            {
                UIStateManager.ShowGenericPopup(EPopupType.ControllerDisconnectedOtherPlayersEnduranceInsideMenu, () =>
                {
                    UIStateManager.StartEnduranceFlow();

                    EventProxy.InvokeNextFrame(() => ConvertMissingPlayersToEnemy(usersNotLogged));
                });
            }
            else
            {
                UIStateManager.StartEnduranceFlow();
            }
        }

        /// <summary>
        /// Works on the game mode held in StaticData, not necessarily this instance, and finds each
        /// racer by its saved id.
        /// </summary>
        private void ConvertMissingPlayersToEnemy(List<string> usersNotLogged)
        {
            EnduranceGameModeData endurance = ((EnduranceGameModeData)StaticData.GameModeData);

            List<GameModeRacerData> racerDataToConvert = new List<GameModeRacerData>();
            foreach (var id in usersNotLogged)
                racerDataToConvert.Add(endurance.GetRacerDataById(id));

            endurance.SwitchPlayerWithEnemy(racerDataToConvert);
        }

        /// <summary>
        /// Rebuilds the run from the profile save and reports whether there is one to continue. A
        /// run whose saved index is the second-to-last race or later is not resumed: with 10 races,
        /// index 8 loads but index 9 does not. Any exception clears the stored progress and returns
        /// false.
        /// </summary>
        public bool LoadSavedEndurance()
        {
            try
            {
                EnduranceProgressionData data = UserProfilePersistence.Instance.GetSavedEnduranceProgress();
                if (data == null || !data.IsValid)
                {
                    return false;
                }

                if (data.CurrentRaceIndex >= data.RacesList.Count - 1)
                {
                    return false;
                }

                Difficulty = data.Difficulty;

                LoadRaces(data.RacesList);

                Races = new ReadOnlyCollection<com.branevia.retroracers.model.item.game.race.Race>(RaceList);

                _currentRaceIndex = data.CurrentRaceIndex;

                LastPlayedMusicName = data.LastPlayedMusicName;

                _enduranceData = EnduranceConfigData.Instance.GetEnduranceData(Difficulty);
                if (_enduranceData == null)
                {
                    Debug.LogErrorFormat("[EnduranceGameModeData::LoadSavedEndurance] Endurance data not found for {0}", Difficulty);
                    return false;
                }

                _bestPositions.Clear();
                _bestPositions.AddRange(data.BestPositions);

                _racerData.Clear();
                _installedUpgrades.Clear();
                // The main player is bound to the current save-data user and its id is added to
                // CachedSavedPlayers. Other racers are bound to a logged-in user with a matching
                // id when there is one; otherwise they become enemies using their saved car model.
                foreach (EnduranceRacerData racerData in data.RacerData)
                {
                    IInputUser user = GetUserForId(racerData.PlayerId);
                    bool isPlayer = user != null || racerData.IsMainPlayer;

                    GameModeRacerData gameModeRacerData;
                    if (racerData.IsMainPlayer)
                    {
                        gameModeRacerData = new GameModeRacerData(InputHandler.Instance.CurrentSaveDataUser);

                        CachedSavedPlayers.Add(gameModeRacerData.PlayerUser.Id.AsString);
                    }
                    else
                    {
                        gameModeRacerData = isPlayer ? new GameModeRacerData(user) : new GameModeRacerData(racerData.CarModel);
                    }
                    gameModeRacerData.CurrentScore = racerData.Score;
                    gameModeRacerData.IsFormerPlayer = racerData.IsFormerPlayer;
                    gameModeRacerData.EnemyRacerName = racerData.EnemyRacerName;
                    gameModeRacerData.SavedPlayerId = racerData.PlayerId;
                    _racerData.Add(gameModeRacerData);

                    // Car, colour and upgrades are restored only for players whose PlayerIndex
                    // fits within PlayerCars.
                    if (isPlayer && gameModeRacerData.PlayerUser.PlayerIndex < PlayerCars.Count)
                    {
                        PlayerCars[gameModeRacerData.PlayerUser.PlayerIndex] = racerData.CarModel;
                        PlayerCarColorIndex[gameModeRacerData.PlayerUser.PlayerIndex] = racerData.CarColorIndex;

                        if (racerData.InstalledUpgrades != null)
                        {
                            _installedUpgrades.Add(gameModeRacerData.PlayerUser, new List<string>(racerData.InstalledUpgrades));
                        }
                    }
                }

                // Enemy models are built after every racer's score has been restored, because they
                // are ordered by score.
                ResetEnemyList();

                HasStarted = true;

                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("[EnduranceGameModeData::LoadSavedEndurance] Resetting endurance progress due to error in loading data: " + e);
                UserProfilePersistence.Instance.ClearEnduranceProgress();
                HasStarted = false;
                return false;
            }
        }

        /// <summary>
        /// Stores the last played race as NextRaceIndex - 1; after a disqualification that is one
        /// lower, so the failed race is played again after loading. Every racer is written with the
        /// user constructor, which records the player id and leaves IsMainPlayer false. Upgrade
        /// lists are saved only for players who have an entry in the dictionary.
        /// </summary>
        private void SaveEndurance()
        {
            EnduranceProgressionData data = new EnduranceProgressionData();
            data.IsValid = true;
            data.Difficulty = Difficulty;
            data.RacesList = RaceList.Select(race => race.ItemId).ToList();
            data.CurrentRaceIndex = NextRaceIndex - 1;
            data.BestPositions = new List<int>(_bestPositions);
            data.LastPlayedMusicName = LastPlayedMusicName;
            data.NumPlayers = NumPlayers;
            foreach (GameModeRacerData racerData in _racerData)
            {
                var save = new EnduranceRacerData(racerData.PlayerUser)
                {
                    Score = racerData.CurrentScore,
                    CarModel = racerData.CarId,
                    CarColorIndex =  racerData.CarColorIndex,
                    EnemyRacerName = racerData.EnemyRacerName,
                    IsFormerPlayer = racerData.IsFormerPlayer
                };

                List<string> upgrades;
                if (racerData.IsPlayer && _installedUpgrades.TryGetValue(racerData.PlayerUser, out upgrades))
                {
                    save.InstalledUpgrades = new List<string>(upgrades);
                }

                data.RacerData.Add(save);
            }

            UserProfilePersistence.Instance.UpdateEnduranceProgress(data);
            UserProfilePersistence.Instance.CommitProfile();

            // Refreshed from the ids just saved, so it lists the human players in the stored run.
            CachedSavedPlayers = data.RacerData.Where(d => !string.IsNullOrEmpty(d.PlayerId)).Select(u => u.PlayerId).ToList();
        }

        public List<string> CachedSavedPlayers = new List<string>();

        /// <summary>
        /// IsAborted sends the next return to menu to endurance selection and resets the mode. The
        /// save is cleared and committed at once.
        /// </summary>
        public void AbortEndurance()
        {
            IsAborted = true;

            UserProfilePersistence.Instance.ClearEnduranceProgress();
            UserProfilePersistence.Instance.CommitProfile();

            WorldAnimationViewModel.ResetToMainMenuState();
        }
    }
}
