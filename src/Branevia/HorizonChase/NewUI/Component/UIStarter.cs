/*
 * Boots the menu scene. Awake runs process-wide setup once, guarded by a static flag, and Start
 * decides which UI state to open from the static game-mode data left by the previous scene.
 * Campaign and the rookie extra campaign hand control to their progress controllers and end Start
 * without opening a state. Every other path plays music for the chosen state, waits for the splash
 * screens on the first start only, and then changes state a frame later.
 */
using System.Collections;
using System.Threading;
using Branevia.HorizonChase.Achievements;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.LiveTrials;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.HorizonChase.Replay;
using Branevia.UI.Base;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Component
{
    public class UIStarter : MonoBehaviour
    {
        /// <summary>
        /// These flags are static, so they outlive this component: _hasStarted limits the splash
        /// wait to the first Start, and _firstTimeInitializationDone makes Awake's setup run once.
        /// </summary>
        private static bool _hasStarted;
        private static bool _firstTimeInitializationDone;

        /// <summary>
        /// This is the state that LoadState opens; it stays empty when no branch in Start assigns
        /// one.
        /// </summary>
        private string _toLoad = string.Empty;

        private void Awake()
        {
            if (_firstTimeInitializationDone)
            {
                return;
            }

            _firstTimeInitializationDone = true;

            // Asks the .NET thread pool for a cap of three worker threads and three I/O completion
            // threads.
            ThreadPool.SetMaxThreads(3, 3);

            StartCoroutine(SetGraphicsSettingsRoutine());

            InputHandler.CreateInstance();
            
            AchievementManager.CreateInstance();

            ReplayManager.Platform.Initialize();
            PadVibrationData.Initialize();
            LiveTrialsSeason.Initialize();
        }

        private IEnumerator SetGraphicsSettingsRoutine()
        {
            // Antialiasing and vsync come from the user profile, so this waits until the profile
            // is ready.
            yield return new WaitUntil(() => UserProfilePersistence.Instance.UserProfileReady);

            QualitySettings.antiAliasing = UserProfilePersistence.Instance.UserProfile.Antialiasing;
            QualitySettings.vSyncCount = UserProfilePersistence.Instance.UserProfile.VSync;
        }

        private IEnumerator Start()
        {
            Physics.autoSimulation = false;
            
            SetGlobeToLastPosition();
            
            // The checks run in priority order: a player reconfiguration wins over any game mode,
            // and missing game-mode data means starting at the title screen.
            if (StaticData.HasReconfiguredPlayers)
            {
                StaticData.HasReconfiguredPlayers = false;
                _toLoad = "MODE_SELECTION";
                WorldAnimationViewModel.ResetToMainMenuState();
            }
            else if (StaticData.GameModeData == null)
            {
                _toLoad = "TITLE";
            }
            else
            {
                switch (StaticData.SelectedGameMode)
                {
                    case EGameMode.Campaign:
                        // Loading is held, then the world tour resumes once the profile is ready
                        // and a 0.5 s pause has passed. yield break ends Start here, so no music,
                        // subscription or state change follows.
                        BaseProgressController<CampaignProgressController>.HoldLoadingFromHiding();

                        yield return new WaitUntil(() => UserProfilePersistence.Instance.UserProfileReady);

                        yield return new WaitForSeconds(0.5f);

                        BaseProgressController<CampaignProgressController>.Instance.ContinueWorldTour();
                        yield break;
                    case EGameMode.LiveTrials:
                        _toLoad = "LIVE_TRIALS";
                        WorldAnimationViewModel.ResetToMainMenuState();
                        break;
                    case EGameMode.ExtraCampaign:
                        if (ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.SummerVibesCampaign)
                        {
                            _toLoad = "EXTRA_CAMPAIGN";
                            WorldAnimationViewModel.ResetToMainMenuState();
                        }
                        
                        if(ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign)
                        {
                            BaseProgressController<RookieProgressController>.HoldLoadingFromHiding();
                            yield return new WaitUntil(() => UserProfilePersistence.Instance.UserProfileReady);
                            yield return new WaitForSeconds(0.5f);

                            // The rookie controller may not exist yet, so this polls every frame
                            // until it does.
                            while (RookieProgressController.GetInstance() == null)
                            {
                                yield return null;
                            }
                            
                            RookieProgressController.GetInstance().ContinueRookieMode();
                            yield break;
                        }
                        
                        break;
                    default:
                        _toLoad = StaticData.GameModeData.BackToMenuUiState;
                        break;
                }

                // Every branch that did not end Start early reaches this, and the mode is cleared
                // when its data asks for that.
                if (StaticData.GameModeData.ShouldResetGameModeAfterBackToMenu)
                {
                    StaticData.ResetGameMode();
                }
            }
            
            UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
            
            AudioManager.Instance.PlayMusicForState(_toLoad);

            if (!_hasStarted)
            {
                _hasStarted = true;
                
                // Waits until both Unity's splash screen and the custom splash have finished.
                while (!UnityEngine.Rendering.SplashScreen.isFinished || CustomSplashScreen.PlayingCustomSplash)
                {
                    yield return null;
                }
            }

            StartCoroutine(LoadState());
        }

        private void SetGlobeToLastPosition()
        {
            StaticData.ShouldSelectAndSnapToLastCup = true;
        }

        private void OnAfterViewStateChange(string previous, string current, int layer, object arg4)
        {}

        private void OnDestroy()
        {
            UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
        }

        private IEnumerator LoadState()
        {
            // The state change happens one frame after LoadState starts.
            yield return null;
            UIStateManager.ChangeState(_toLoad);
        }
    }
}
