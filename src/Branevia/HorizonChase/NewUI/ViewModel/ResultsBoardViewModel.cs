/*
 * Drives the standings board shown after a race, which runs in one or two phases: phase 0 reveals
 * finishing times and any later phase reveals scores re-sorted by tie-breaker score. OnEnable
 * builds the rows from the current race standings, or, when no race is running, jumps to phase 1
 * and reuses the rows kept in the static LastListShown. NextScreen advances the phase, dispatches
 * OnChangeData and blocks input. When the animator then enters the change_data_done state,
 * OnStateEnter sorts, reveals and stores the rows. Each reveal waits _startDelay, then staggers
 * rows by _nameDelay, and input is unblocked once the last row has appeared.
 */
using System.Collections;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    using System.Collections.Generic;
    using System.Linq;
    using Data;
    using Input;
    using Input.Model;
    using Model.Game;
    using ModelBinding;
    using UI.MVVM;
    using UnityEngine;
    using Util;

    public class ResultsBoardViewModel : SingletonViewModel<ResultsBoardViewModel>, Branevia.Animation.IAnimatorStateEnterHandler
    {
        public PropertyBinding<List<ResultsBoardModelBinding>> Items;
        public PropertyBinding<Branevia.Messaging.Signal> OnChangeData;

        /// <summary>
        /// Static, so it is shared by every instance and outlives OnDisable. OnStateEnter fills it
        /// after a phase change, so reopening the board outside a race can show the last scores
        /// without rebuilding them.
        /// </summary>
        public static List<ResultsBoardModelBinding> LastListShown = new List<ResultsBoardModelBinding>();

        /// <summary>
        /// Seconds before the first row is revealed. _nameDelay is the gap between rows, so with
        /// the defaults the fifth row appears at 1.2 + 4 × 0.2 = 2.0 s.
        /// </summary>
        [SerializeField] private float _startDelay = 1.2f;
        [SerializeField] private float _nameDelay = 0.2f;

        /// <summary>
        /// 0 means times are shown and any other value means scores. _numPhases is how many phases
        /// NextScreen steps through before leaving the screen.
        /// </summary>
        private int _currentPhase;
        private int _numPhases;

        public ResultsBoardViewModel()
        {
        }

        private void OnEnable()
        {
            _currentPhase = 0;

            // Tournament always adds a score phase after the times, and Endurance adds one only
            // when the player was not disqualified. Every other mode shows times only.
            switch (StaticData.SelectedGameMode)
            {
                case EGameMode.Tournament:
                    _numPhases = 2;
                    break;
                case EGameMode.Endurance:
                    EnduranceGameModeData data = (EnduranceGameModeData) StaticData.GameModeData;
                    _numPhases = data.WasDisqualified ? 1 : 2;
                    break;
                default:
                    _numPhases = 1;
                    break;
            }

            // Outside a race the board opens straight on the score phase. LastListShown is reused
            // only if an earlier phase change stored rows; otherwise the rows are rebuilt from the
            // race data below.
            if (!StaticData.IsInRace)
            {
                _currentPhase = 1;

                if (LastListShown.Count > 0)
                {
                    UseLastList();
                    ShowResults();
                    return;
                }
            }

            Items.Value = GetRaceData();

            // In a running race this does nothing because _currentPhase is still 0. It only
            // re-sorts when the board opened outside a race in a two-phase mode.
            SortScoring();

            ShowResults();
        }

        private void OnDisable()
        {
            Items.Value.Clear();
        }

        /// <summary>
        /// Copies the rows rather than keeping a reference to Items.Value, because OnDisable clears
        /// that list.
        /// </summary>
        private void StoreLastList()
        {
            LastListShown.Clear();

            foreach (ResultsBoardModelBinding item in Items.Value)
            {
                LastListShown.Add(item);
            }
        }

        private void UseLastList()
        {
            // A fresh list is bound for the same reason: OnDisable clears the copy and leaves
            // LastListShown intact.
            List<ResultsBoardModelBinding> itemsLeft = new List<ResultsBoardModelBinding>();

            foreach (ResultsBoardModelBinding item in LastListShown)
            {
                itemsLeft.Add(item);
            }

            Items.Value = itemsLeft;
        }

        /// <summary>
        /// Outside a race there is no further phase, so this goes straight to the next UI state. In
        /// a race, while phases remain, OnChangeData is dispatched and input stays blocked until a
        /// later ShowNamesDelayed run unblocks it.
        /// </summary>
        public void NextScreen()
        {
            if (!StaticData.IsInRace)
            {
                UIStateManager.ShowNext();
                return;
            }

            _currentPhase++;

            // Example: in a Tournament _numPhases is 2. The first press moves to phase 1 and
            // changes the data, and the second press reaches 2 and leaves the screen.
            if (_currentPhase < _numPhases)
            {
                OnChangeData.Value.Dispatch();
                DisableInputStateBased.Instance.BlockInput();
            }
            else
            {
                UIStateManager.ShowNext();
            }
        }

        /// <summary>
        /// Only Endurance and Tournament have a podium to return to. Any other mode leaves the
        /// screen as it is.
        /// </summary>
        public void BackToPodium()
        {
            if (StaticData.SelectedGameMode == EGameMode.Endurance)
            {
                UIStateManager.ShowEndurancePodium();
            }
            else if (StaticData.SelectedGameMode == EGameMode.Tournament)
            {
                UIStateManager.ShowTournamentPodium();
            }
        }

        /// <summary>
        /// Applies only to the score phase of a two-phase board. Rows are ordered by descending
        /// TieBreakerScore and renumbered from 1, replacing the race positions: scores 30, 50, 10
        /// become 50 as 1, 30 as 2 and 10 as 3. ShowFadedOut is cleared, so Endurance rows that
        /// missed qualification are no longer dimmed in this phase.
        /// </summary>
        private void SortScoring()
        {
            if (_numPhases > 1 && _currentPhase == 1)
            {
                List<ResultsBoardModelBinding> sortedList = Items.Value.OrderByDescending((item) => item.RacerData.TieBreakerScore).ToList();

                for (int i = 0; i < sortedList.Count; i++)
                {
                    sortedList[i].Position       = (i + 1).ToString();
                    sortedList[i].ShowFadedOut = false;
                }

                Items.Value = sortedList;
            }
        }

        private void ShowResults()
        {  
            // The coroutine starts only after _startDelay, so rows begin to appear once the board
            // has been visible for that long.
            EventProxy.InvokeLater(_startDelay, () => StartCoroutine(ShowNamesDelayed()));
            
            if(!StaticData.IsInRace) 
            {
                PlayerHudViewModel.Instance.DestroyActiveHud();
            }
        }

        /// <summary>
        /// Reveals times in phase 0 and scores in any later phase, one row per _nameDelay seconds,
        /// then lifts the input block set by NextScreen. The null check skips unblocking when no
        /// DisableInputStateBased instance exists.
        /// </summary>
        private IEnumerator ShowNamesDelayed()
        {
            foreach (ResultsBoardModelBinding item in Items.Value)
            {
                if (_currentPhase == 0)
                {
                    item.ShowTimes();
                }
                else
                {
                    item.ShowScores();
                }

                yield return new WaitForSeconds(_nameDelay);
            }

            if (DisableInputStateBased.Instance != null)
            {
                DisableInputStateBased.Instance.UnblockInput();
            }
        }

        /// <summary>
        /// Builds one row per car, in standings order. Campaign, Live Trials and Extra Campaign
        /// name the player by RacerName and other cars by localized car name; other modes use
        /// GetMultiRaceRacerName. Player rows pass true and whether the row is first in the list.
        /// Other cars pass false for both, false for disqualification and the blue colour.
        /// </summary>
        private List<ResultsBoardModelBinding> GetRaceData()
        {
            int                            position;
            List<BaseCarGameplayData>      carsList = StaticData.CurrentRaceData.CalculateRaceStandings();
            List<ResultsBoardModelBinding> boardData = new List<ResultsBoardModelBinding>();

            // position counts rows in the order CalculateRaceStandings returns them, separately
            // from each car's EndingPosition.
            position = 1;

            foreach (var carData in carsList)
            {
                string racerName;

                if (carData is PlayerGameplayData)
                {
                    PlayerGameplayData playerData = (PlayerGameplayData) carData;

                    if (StaticData.SelectedGameMode == EGameMode.Campaign ||
                        StaticData.SelectedGameMode == EGameMode.LiveTrials ||
                        StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
                        racerName = playerData.RacerName;
                    else
                        racerName = GetMultiRaceRacerName(playerData.RacerData);

    				ResultsBoardModelBinding modelLocal = new ResultsBoardModelBinding(playerData.EndingPosition, true, (position == 1), playerData.Disqualified, racerName, playerData.TotalTime, playerData.PlayerColor)
                    {
                        RacerData = playerData.RacerData
                    };
                    boardData.Add(modelLocal);
                }
                else
                {
                    if (StaticData.SelectedGameMode == EGameMode.Campaign ||
                        StaticData.SelectedGameMode == EGameMode.LiveTrials ||
                        StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
                        racerName = LocalizationManager.GetCarName(carData.RacerName);
                    else
                        racerName = GetMultiRaceRacerName(carData.RacerData);

                    var enemyData = new ResultsBoardModelBinding(carData.EndingPosition, false, false, false, racerName, carData.TotalTime, EPlayerColor.Blue){
                        RacerData = carData.RacerData
                    };
                    boardData.Add(enemyData);
                }

                position++;
            }

            // In Endurance, rows ranked below MinPositionToQualify are dimmed. With a minimum of 3
            // and five rows, rows 4 and 5 are faded out.
            if(StaticData.SelectedGameMode == EGameMode.Endurance) 
            {
                int minPositionToQualify = Pattern.Singleton.SingletonResourceScriptableObject<EnduranceConfigData>.Instance.MinPositionToQualify;
                for (int i = 0; i < boardData.Count; i++)
                {
                    position = i+1;
                    boardData[i].ShowFadedOut = position > minPositionToQualify;
                }
            }


            return boardData;
        }

        /// <summary>
        /// Runs the deferred part of a phase change: sort for the new phase, reveal the rows, then
        /// store them for reuse outside a race.
        /// </summary>
        public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (stateInfo.IsName("change_data_done"))
            {
                SortScoring();
                ShowResults();
                StoreLastList();
            }
        }

        /// <summary>
        /// Human players show their user name and racers flagged as former players keep their
        /// stored enemy racer name. Everyone else is shown by localized car name.
        /// </summary>
        private string GetMultiRaceRacerName(GameModeRacerData racerData)
        {
            if (racerData.IsPlayer)
            {
                return racerData.PlayerUser.Name;
            }
            
            if (racerData.IsFormerPlayer)
            {
                return racerData.EnemyRacerName;
            }
            
            return LocalizationManager.GetCarName(racerData.CarId);
        }
    }
}
