/*
 * Drives the in-race HUD for each local player. Update builds one HUD per player from a full, half
 * or quarter-screen template until every HUD reports it is initialized, and while the game is
 * running it auto-pauses on a controller reconnection wait or an active system overlay. Pause
 * requests go to every HUD, and only the requesting player's HUD is marked as the pausing one.
 * Resuming hides the pause screens and unpauses after a real-time delay, and _unpauseRoutine
 * tracks that pending unpause. When the game ends, the trophy is hidden and the mode-specific
 * results screen is scheduled after configurable delays.
 */
using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.LiveTrials;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.Util;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.Component
{
    public class HudManager : MonoBehaviour, IPreLoad
    {
        /// <summary>
        /// Stays null when UI testing is active, because Awake returns before assigning it.
        /// </summary>
        public static HudManager Instance { get; private set; }

        public TempUIObjectsManager TempUiManager;
        public PlayerHudViewModel TemplateFull;
        public PlayerHudViewModel TemplateHalf;
        public PlayerHudViewModel TemplateQuarter;
        /// <summary>
        /// Cleared in OnEnable and set by Update once every needed HUD reports ready, and PauseGame
        /// does nothing until it is set.
        /// </summary>
        public bool IsInitialized;
        /// <summary>
        /// Delay in seconds from the game-end event to hiding the trophies, followed by
        /// ShowResultsDelay before the results screen is opened.
        /// </summary>
        public float HideTrophyDelay = 4;
        public float ShowResultsDelay = 0.25f;
        public float PlayerNameDuration = 2;
        /// <summary>
        /// Non-null while a resume is counting down or waiting for time to restart, so a pause
        /// press during that window pauses again instead of resuming.
        /// </summary>
        Coroutine _unpauseRoutine;

        /// <summary>
        /// Indexed by player, because HUDs are added in player order; clearing it in OnDisable
        /// makes ShowInterface build a new set.
        /// </summary>
        private readonly List<PlayerHudViewModel> _playerHuds = new List<PlayerHudViewModel>();
        private PlayerHudViewModel _hudViewModel;

        void Awake()
        {
            if (StaticData.IsTestingUi)
            {
                return;
            }

            Instance = this;
            // Templates are hidden so that only their clones, each activated explicitly, appear on
            // screen.
            TemplateFull.gameObject.SetActive(false);
            TemplateHalf.gameObject.SetActive(false);
            TemplateQuarter.gameObject.SetActive(false);
        }

        public void PreLoad()
        {
            // Running Awake early is harmless when Unity runs it again, as both of its steps give
            // the same result when repeated.
            Awake();
        }

        void OnEnable()
        {
            if (RRApplication.Instance != null)
            {
                // onGameEnd is unsubscribed again in OnDisable, so only one ShowResults handler is
                // added while the object is enabled.
                RRApplication.Instance.Game.onGameEnd += ShowResults;
                InputHandler.Instance.OnPause += HandlePauseButton;
                // The reset happens only when RRApplication exists, so without it the HUD keeps
                // its previous ready flag.
                IsInitialized = false;
            }
        }

        void OnDisable()
        {
            _playerHuds.Clear();
            InputHandler.Instance.OnPause -= HandlePauseButton;
            if (RRApplication.Instance != null)
            {
                RRApplication.Instance.Game.onGameEnd -= ShowResults;
            }
        }

        void Update()
        {
            if (!IsInitialized)
            {
                // Called every frame until ready; it returns at once when the HUD count already
                // matches.
                ShowInterface();

                // The count is worked out the same way as in ShowInterface, so the loop below
                // reads only HUDs that were built.
                int players = StaticData.NumPlayers;
                if (RRApplication.Instance != null && RRApplication.Instance.Configuration.CheatJustOneDisplay)
                {
                    players = 1;
                }

                var arePlayersBuilded = 0;

                for (int index = 0; index < players; index++)
                {
                    if (_playerHuds[index].IsInitialized)
                    {
                        arePlayersBuilded++;
                    }
                }

                // Example: with 2 players, if only one HUD reports ready, 1 does not equal 2 and
                // the check repeats next frame.
                if (arePlayersBuilded == players)
                {
                    IsInitialized = true;
                }
            }

            if (!TimeManager.isPaused)
            {
                if (InputHandler.Instance.WaitingForReconnection)
                {
                    // A reconnection wait pauses on behalf of the disconnected user's player.
                    PauseGame(InputHandler.Instance.WaitingForReconnectionUser.PlayerIndex);
                }
                else if (InputHandler.Instance.Platform.IsSystemOverlayActive)
                {
                    // Pause is attributed to the first player still racing, since PauseGame
                    // refuses players whose race has ended, and break stops after that one
                    // attempt.
                    for (int playerIndex = 0; playerIndex < StaticData.NumPlayers; playerIndex++)
                    {
                        if (StaticData.CurrentRaceData != null &&
                            StaticData.CurrentRaceData.PlayerData != null &&
                            StaticData.CurrentRaceData.PlayerData[playerIndex] != null &&
                            StaticData.CurrentRaceData.PlayerData[playerIndex].HasRaceEnded)
                        {
                            continue;
                        }

                        PauseGame(playerIndex);
                        break;
                    }
                }
            }
        }

        private void ShowInterface()
        {
            if (!StaticData.IsInGameMode)
            {
                return;
            }

            int players = StaticData.NumPlayers;
            if (RRApplication.Instance.Configuration.CheatJustOneDisplay)
            {
                players = 1;
            }

            if (_playerHuds.Count == players)
            {
                return;
            }

            for (int playerIndex = 0; playerIndex < players; playerIndex++)
            {
                PlayerHudViewModel template = TemplateFull;

                // Full is the default, and the rect size for this player and total count swaps in
                // the half or quarter template.
                switch (MultiplayerRectCalculator.GetPlayerScreenRectSize(playerIndex, players))
                {
                    case EPlayerScreenRectSize.Half:
                        template = TemplateHalf;
                        break;
                    case EPlayerScreenRectSize.Quarter:
                        template = TemplateQuarter;
                        break;
                }

                // Cloned under the template's parent so the clone lives in the same canvas
                // hierarchy.
                _hudViewModel = Instantiate(template, template.transform.parent);
                _hudViewModel.Initialize(playerIndex, players, this);
                // The rect is applied after Initialize, and the masks below are refreshed after it
                // so they copy the final anchors.
                MultiplayerRectCalculator.SetPlayerUiRect(_hudViewModel.transform as RectTransform, playerIndex, players);

                var updaters = _hudViewModel.GetComponentsInChildren<UICopyAnchorsToMask>();
                
                foreach (var updater in updaters)
                {
                    updater.UpdateMask();
                }
                
                _hudViewModel.gameObject.SetActive(true);
                _playerHuds.Add(_hudViewModel);
                // Each clone is also registered with TempUiManager.
                TempUiManager.AddToList(_hudViewModel.gameObject);
            }
        }

        private void HandlePauseButton(int playerId)
        {
            // Resume only when paused with no unpause pending; any other press pauses, which also
            // cancels a pending unpause inside PauseGame.
            if (TimeManager.isPaused && _unpauseRoutine == null)
            {
                ResumeGame();
            }
            else
            {
                PauseGame(playerId);
            }
        }

        public void PauseGame(int playerId = 0)
        {
            // Presses before the HUD is ready, without race data, or from a player who has
            // finished are ignored.
            if (!IsInitialized || StaticData.CurrentRaceData == null ||
                StaticData.CurrentRaceData.PlayerData == null ||
                StaticData.CurrentRaceData.PlayerData[playerId] == null ||
                StaticData.CurrentRaceData.PlayerData[playerId].HasRaceEnded)
            {
                return;
            }

            var gamePaused = RRApplication.Instance.Game.PauseGame();

            // If the game refuses to pause, no HUD or focus state changes.
            if (!gamePaused)
            {
                return;
            }

            // Stopping the pending unpause keeps it from undoing this pause later.
            if (_unpauseRoutine != null)
            {
                StopCoroutine(_unpauseRoutine);
                _unpauseRoutine = null;
            }

            // Input focus moves to the player who paused.
            InputHandler.Instance.SetFocusedPlayer(playerId);

            for (int index = 0; index < _playerHuds.Count; index++)
            {
                // Every HUD is told to show its pause screen, and the flag marks which one belongs
                // to the pausing player.
                _playerHuds[index].CallPauseScreen(playerId == index);
            }
        }

        IEnumerator UnpauseRoutine(float delay)
        {
            // WaitForSecondsRealtime is unaffected by Time.timeScale, so the delay runs even while
            // time is stopped.
            yield return new WaitForSecondsRealtime(delay);

            RRApplication.Instance.Game.UnpauseGame();
            // The handle is cleared only after TimeManager reports unpaused, which keeps
            // HandlePauseButton from resuming twice in the meantime.
            while (TimeManager.isPaused)
            {
                yield return null;
            }

            _unpauseRoutine = null;
        }

        public void ResumeGame()
        {
            for (int index = 0; index < _playerHuds.Count; index++)
            {
                _playerHuds[index].HidePauseScreen();
            }

            // Pause screens hide at once and the unpause follows 0.5 seconds of real time later.
            _unpauseRoutine = StartCoroutine(UnpauseRoutine(0.5f));
        }

        private void ShowResults()
        {
            EventProxy.InvokeLater(HideTrophyDelay, HideTrophyShowResults, false);
        }

        private void HideTrophyShowResults()
        {
            StartCoroutine(InternalHideTrophyShowResults());
        }

        private IEnumerator InternalHideTrophyShowResults()
        {
            // A Live Trials run with a prize waits an extra 5 seconds of scaled time before the
            // trophies hide.
            if (StaticData.SelectedGameMode == EGameMode.LiveTrials && LiveTrialsSeason.Instance.HasPrize())
            {
                yield return new WaitForSeconds(5);
            }
            
            foreach (var hud in _playerHuds)
            {
                hud.HideTrophy();
            }

            // Campaign and Live Trials use the campaign results screen, and every other mode uses
            // the generic one.
            if (StaticData.SelectedGameMode == EGameMode.Campaign ||
                StaticData.SelectedGameMode == EGameMode.LiveTrials)
            {
                EventProxy.InvokeLater(ShowResultsDelay, UIStateManager.ShowResultsCampaign, false);
            }
            else
            {
                EventProxy.InvokeLater(ShowResultsDelay, UIStateManager.ShowResults, false);
            }
        }
    }
}
