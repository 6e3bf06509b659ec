/*
 * Runs a queue of unlock presentations (new car, car skin, upgrade, cup completion, endurance,
 * tournament, live trials and extras popups) over the map scene. InitializeCacheAndQueue, reached
 * from Start once the profile is ready, stores per-UnlockType checks that read the saved profile
 * and enqueue matching UnlockEvent objects. PlayNextEvent first calls the TryToQueueAwaitingEvents
 * hook, then dequeues one event and runs its set-state, prepare and execute phases in order. The
 * event stays current until a FinishXxx call runs its finish phase, clears PlayingEvent and loops
 * back to PlayNextEvent. When the queue is empty the profile is committed and OnEventFinished
 * runs. The loading-screen hold flag and Instance are statics shared by every event of one
 * controller type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.HorizonChase.PlanetMap;
using Branevia.Pattern.Singleton;
using Branevia.Sound;
using Branevia.UI.MVVM;
using Branevia.Util;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.extras;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.player;
using com.branevia.retroracers.model.item.player.city;
using com.branevia.retroracers.model.item.player.cup;
using com.branevia.retroracers.model.item.player.extras;
using com.branevia.retroracers.model.item.player.race;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace Branevia.HorizonChase.NewUI.Component {
    /// <summary>
    /// Self-referencing generic, so each concrete controller gets its own static Instance and
    /// loading flag; the nested events reach their controller through Instance to report that they
    /// are done.
    /// </summary>
    public class BaseProgressController<T> : MonoBehaviour, IProgressController where T : BaseProgressController<T> {
        public static T Instance;

        /// <summary>
        /// Set to true whenever an event is dequeued and started; nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool UnlockedStuffJustNow;
        /// <summary>
        /// Checks keyed by unlock kind; each one enqueues an event only if its profile condition
        /// holds. Building the dictionary runs no check.
        /// </summary>
        protected Dictionary<UnlockType, Action> UnlockQueueActions;
        /// <summary>
        /// Type of the last event that passed the FinishEvent type check.
        /// </summary>
        protected Type LastFinishedEvent;
        protected Type CurrentEventType;
        /// <summary>
        /// Stays pointing at the last dequeued event after it finishes, until the next dequeue
        /// replaces it.
        /// </summary>
        public UnlockEvent CurrentEvent;
        protected bool InitializedCache;
        /// <summary>
        /// Non-null only while an event is in its first three phases; GetUnfoldingEvent exposes it.
        /// </summary>
        private UnlockEvent UnfoldingEvent;
        /// <summary>
        /// Replaced by a fresh queue in InitializeCacheAndQueue, so anything enqueued before Start
        /// completes is dropped.
        /// </summary>
        protected Queue<UnlockEvent> UnlockEventQueue = new Queue<UnlockEvent>();
        
        /// <summary>
        /// InitializeCacheAndQueue registers an action for nine of these seventeen values.
        /// </summary>
        public enum UnlockType {
            CupContratulations,
            UnlockCup,
            UnlockCar,
            UnlockUpgrade,
            UnlockBonus,
            UnlockBonusPopupOnly,
            UnlockEndurancePopUp,
            UnlockTournamentPopUp,
            UnlockTournamentCupPopUp,
            UnlockExtras,
            UnlockFinalCity,
            UnlockFinalCityPopUp,
            UnlockLiveTrialsPopup,
            UnlockRookieCup,
            UnlockRookieCity,
            UnlockDriverLicense,
            UnlockCarSkin
        }

        /// <summary>
        /// Phases run in the order SetStateForUnlocking, PrepareToUnlockEvent, ExecuteUnlockEvent;
        /// FinishUnlockEvent runs only after FinishCarReward, which nothing in this class's phases
        /// calls.
        /// </summary>
        protected class CarUnlock : UnlockEvent {
            /// <summary>
            /// Holds the loading screen, mutes audio and blocks input before waiting for the map
            /// scene and globe, so the reward cannot be skipped by input during the transition.
            /// </summary>
            public override IEnumerator SetStateForUnlocking() {
                HoldLoadingFromHiding();
                DoctorAudio.TogglePlayback(false);
                DisableInputStateBased.Instance.ForceBlockInput();
                yield return EventProxy.StartCoroutine(AwaitMapSceneRedy());
            }

            public override IEnumerator PrepareToUnlockEvent() {
                // Gives an active loading screen two seconds before the reward is shown over it.
                if (UIStateManager.IsStateActive("LOADING")) {
                    yield return new WaitForSeconds(2f);
                }
            }

            public override  IEnumerator ExecuteUnlockEvent() {
                DoctorAudio.TogglePlayback(true);
                AllowLoadingToHide();
                UIStateManager.ShowCarReward();
                // Input stays blocked for 1.6 seconds after the reward opens, then is released.
                yield return new WaitForSeconds(1.6f);
                DisableInputStateBased.Instance.ForceUnlockInput();
            }

            /// <summary>
            /// Returns to the unlock background, then waits 0.7 seconds in total before the next
            /// event can start.
            /// </summary>
            public override IEnumerator FinishUnlockEvent() {
                
                UIStateManager.ChangeState("UNLOCK_BG");

                yield return new WaitForSeconds(0.1f);
                                    
                yield return new WaitForSeconds(.6f);
            }
        }
        
        protected class CarSkinUnlock : UnlockEvent {
            public override IEnumerator SetStateForUnlocking() {
                HoldLoadingFromHiding();
                DoctorAudio.TogglePlayback(false);
                DisableInputStateBased.Instance.ForceBlockInput();
                yield return EventProxy.StartCoroutine(AwaitMapSceneRedy());
            }

            public override IEnumerator PrepareToUnlockEvent() {
                if (UIStateManager.IsStateActive("LOADING")) {
                    yield return new WaitForSeconds(2f);
                }
            }

            public override  IEnumerator ExecuteUnlockEvent() {
                DoctorAudio.TogglePlayback(true);
                AllowLoadingToHide();
                // Set before the reward is shown; the skin reward view model reads this flag.
                RewardsNewSkinViewModel.Instance.CallProgressControllerAtTheEnd = true; 
                UIStateManager.ShowCarSkinReward();
                yield return new WaitForSeconds(2f);
                DisableInputStateBased.Instance.ForceUnlockInput();
            }

            public override IEnumerator FinishUnlockEvent() {
                // Waits half a second before switching back to the unlock background.
                yield return new WaitForSeconds(0.5f);
                UIStateManager.ChangeState("UNLOCK_BG");
            }
        }

        /// <summary>
        /// Cup completion screen; finished by FinishCupComplete, which also marks the
        /// congratulations as seen through SetLastCupCompleteAsSeen.
        /// </summary>
        protected class CupCompleteUnlock : UnlockEvent {
            public override IEnumerator SetStateForUnlocking() {
                HoldLoadingFromHiding();
                DisableInputStateBased.Instance.ForceBlockInput();
                DoctorAudio.TogglePlayback(false);
                
                yield return EventProxy.StartCoroutine(AwaitMapSceneRedy());

                // One second after the globe is ready the campaign view is opened.
                yield return new WaitForSeconds(1f);
                UIStateManager.ChangeState("CAMPAIGN");
                
                // When no cup unlock animation is pending, the cup is selected on the globe one
                // frame later and given 0.4 seconds to animate.
                if (!HasToUnlockCup()) {
                    yield return new WaitForEndOfFrame();
                    GlobeState.Instance.CupController.OnSelect();
                    yield return new WaitForSeconds(0.4f);
                }
            }

            public override IEnumerator PrepareToUnlockEvent() {
                yield break;
            }

            public override IEnumerator ExecuteUnlockEvent() {
                // Completion read as a fraction; the absolute value is compared with 1.0 below to
                // pick the special screen.
                float percentage = Math.Abs(GameCompletionUtils.GetCupCompletionPercentage(StaticData.LastSelectedCup));
                DoctorAudio.TogglePlayback(true);
                UIStateManager.ChangeState("UNLOCK_BG");
                
                yield return new WaitForSeconds(0.7f);

                // Loading may hide only after 0.7 seconds on the unlock background.
                AllowLoadingToHide();

                // Example: 1.0 gives CUP_COMPLETED_SPECIAL, 0.75 gives CUP_COMPLETED.
                if (Math.Abs(percentage - 1.0f) < Mathf.Epsilon) {
                    UIStateManager.ChangeState("CUP_COMPLETED_SPECIAL");
                } else {
                    UIStateManager.ChangeState("CUP_COMPLETED");
                }

                DisableInputStateBased.Instance.ForceUnlockInput();
            }

            public override IEnumerator FinishUnlockEvent() {
                SetLastCupCompleteAsSeen();
                UIStateManager.ChangeState("UNLOCK_BG");

                yield return new WaitForSeconds(.6f);
            }
        }

        /// <summary>
        /// Unlike the other rewards, switches to the unlock background in the first phase and only
        /// then holds loading and waits for the map in the second phase. Its finish phase does
        /// nothing.
        /// </summary>
        protected class UpgradeUnlock : UnlockEvent {
            public override  IEnumerator SetStateForUnlocking() {
                UIStateManager.ChangeState("UNLOCK_BG");

                yield break;
            }

            public override IEnumerator PrepareToUnlockEvent() {
                HoldLoadingFromHiding();
                DisableInputStateBased.Instance.ForceBlockInput();
                DoctorAudio.TogglePlayback(false);
                yield return EventProxy.StartCoroutine(AwaitMapSceneRedy());
            }

            public override IEnumerator ExecuteUnlockEvent()
            {
                DoctorAudio.TogglePlayback(true);
                AllowLoadingToHide();
                UIStateManager.ShowRewardsNewUpgradeFromMap();
                // Input is released one second after the upgrade screen opens.
                yield return new WaitForSeconds(1f);
                DisableInputStateBased.Instance.ForceUnlockInput();
            }

            public override IEnumerator FinishUnlockEvent() {
                yield break;
            }
        }
        
        /// <summary>
        /// Endurance popup; finishes itself from the execute phase instead of waiting for an
        /// outside Finish call.
        /// </summary>
        protected class UnlockEndurancePopUp : UnlockEvent
        {
            /// <summary>
            /// Difficulty whose unlock is announced; also used to find the profile entry to mark as
            /// seen.
            /// </summary>
            private readonly UserProfile.EEnduranceMode _mode;

            public UnlockEndurancePopUp(UserProfile.EEnduranceMode mode)
            {
                _mode = mode;
            }

            public override IEnumerator SetStateForUnlocking()
            {
                return base.SetStateForUnlocking();
            }

            /// <summary>
            /// Shows the unlock background with loading held for half a second, then lets loading
            /// hide before the popup opens.
            /// </summary>
            public override IEnumerator PrepareToUnlockEvent()
            {
                HoldLoadingFromHiding();
                UIStateManager.ChangeState("UNLOCK_BG");



                yield return new WaitForSeconds(.5f);

                AllowLoadingToHide();
            }

            public override IEnumerator ExecuteUnlockEvent()
            {
                // Set by the popup's close callback; the WaitUntil below polls it each frame.
                bool canContinue = false;
                string cupLocalized = GetEnduranceUnlockPopUpText(_mode);
                UIStateManager.ShowUnlockPopupSpecial(EPopupType.EnduranceUnlocked, () => canContinue = true, cupLocalized);
                UIStateManager.ChangeState("UNLOCK_POPUP_SPECIAL");
                DisableInputStateBased.Instance.ForceUnlockInput();
                yield return new WaitUntil(() => canContinue);

                // Looks the entry up again by difficulty after the popup closes and marks its
                // animation seen, so HasToUnlockEndurance moves on to the next unseen entry.
                UserProfile.EnduranceData endurancePlayerItem =
                    UserProfilePersistence.Instance.UserProfile.Endurances.Find(e => e.Difficulty == _mode);
                endurancePlayerItem.SetUnlockAnimationAsSeen();

                // Starts the finish before this coroutine returns to InternalPlayNextEvent; the
                // finish phase is the empty base version.
                Instance.FinishEnduranceUnlockPopUp();
            }

            public override IEnumerator FinishUnlockEvent()
            {
                return base.FinishUnlockEvent();
            }
        }
        
        
        /// <summary>
        /// Tournament popup for the cup whose id is the literal checked in HasToUnlockTournament.
        /// </summary>
        protected class UnlockTournamentPopUp : UnlockEvent
        {
            private readonly UserProfile.CupTournamentData _tournamentData;

            public UnlockTournamentPopUp(UserProfile.CupTournamentData tournamentData)
            {
                _tournamentData = tournamentData;
            }

            public override IEnumerator SetStateForUnlocking()
            {
                return base.SetStateForUnlocking();
            }

            public override IEnumerator PrepareToUnlockEvent()
            {
                HoldLoadingFromHiding();
                UIStateManager.ChangeState("UNLOCK_BG");



                yield return new WaitForSeconds(.5f);

                AllowLoadingToHide();
            }

            public override IEnumerator ExecuteUnlockEvent()
            {
                bool canContinue = false;
                // Text is chosen from the difficulty by GetTournamentUnlockPopUpText and is
                // already localized.
                string cupLocalized = GetTournamentUnlockPopUpText(_tournamentData);
                UIStateManager.ShowUnlockPopupSpecial(EPopupType.TournamentUnlocked, () => canContinue = true, cupLocalized);
                UIStateManager.ChangeState("UNLOCK_POPUP_SPECIAL");
                DisableInputStateBased.Instance.ForceUnlockInput();
                yield return new WaitUntil(() => canContinue);
                
                // Marked only after the player closes the popup.
                _tournamentData.SetUnlockAnimationAsSeen();

                Instance.FinishTournamentUnlockPopUp();
            }

            public override IEnumerator FinishUnlockEvent()
            {
                return base.FinishUnlockEvent();
            }
        }
        
        /// <summary>
        /// Tournament popup for every other cup; uses the plain popup and state rather than the
        /// special ones.
        /// </summary>
        protected class UnlockTournamentCupPopUp : UnlockEvent
        {
            private readonly UserProfile.CupTournamentData _tournamentData;

            public UnlockTournamentCupPopUp(UserProfile.CupTournamentData tournamentData)
            {
                _tournamentData = tournamentData;
            }

            public override IEnumerator SetStateForUnlocking()
            {
                return base.SetStateForUnlocking();
            }

            public override IEnumerator PrepareToUnlockEvent()
            {
                HoldLoadingFromHiding();
                UIStateManager.ChangeState("UNLOCK_BG");



                yield return new WaitForSeconds(.5f);

                AllowLoadingToHide();
            }

            public override IEnumerator ExecuteUnlockEvent()
            {
                bool canContinue = false;
                // The helper returns a localization key from the tournament config, so it is
                // localized here before display.
                string cupLocalized = GetTournamentCupUnlockPopUpText(_tournamentData);
                cupLocalized = TextLocalization.Localize(cupLocalized);
                UIStateManager.ShowUnlockPopup(EPopupType.TournamentCupUnlocked, () => canContinue = true, cupLocalized);
                UIStateManager.ChangeState("UNLOCK_POPUP");
                DisableInputStateBased.Instance.ForceUnlockInput();
                yield return new WaitUntil(() => canContinue);
                
                _tournamentData.SetUnlockAnimationAsSeen();

                Instance.FinishTournamentCupUnlockPopUp();
            }

            public override IEnumerator FinishUnlockEvent()
            {
                return base.FinishUnlockEvent();
            }
        }

        /// <summary>
        /// Live trials popup; the text key is fixed rather than taken from the data.
        /// </summary>
        protected class UnlockLiveTrialsPopUp : UnlockEvent
        {
            private readonly UserProfile.LiveTrialsData _liveTrialsData;

            public UnlockLiveTrialsPopUp(UserProfile.LiveTrialsData liveTrialsData) {
                _liveTrialsData = liveTrialsData;
            }

            public override IEnumerator SetStateForUnlocking()
            {
                return base.SetStateForUnlocking();
            }

            public override IEnumerator PrepareToUnlockEvent()
            {
                HoldLoadingFromHiding();
                UIStateManager.ChangeState("UNLOCK_BG");

                yield return new WaitForSeconds(.5f);

                AllowLoadingToHide();
            }

            public override IEnumerator ExecuteUnlockEvent()
            {
                bool canContinue = false;
                string cupLocalized = TextLocalization.Localize("unlocked_live_trials");
                UIStateManager.ShowUnlockPopupSpecial(EPopupType.LiveTrialsUnlocked, () => canContinue = true, cupLocalized);
                UIStateManager.ChangeState("UNLOCK_POPUP_SPECIAL");
                DisableInputStateBased.Instance.ForceUnlockInput();
                yield return new WaitUntil(() => canContinue);
                
                // Marking seen makes HasToUnlockLiveTrials return null on the next check.
                _liveTrialsData.SetUnlockAnimationAsSeen();

                Instance.FinishLiveTrialsUnlockPopUp();
            }

            public override IEnumerator FinishUnlockEvent()
            {
                return base.FinishUnlockEvent();
            }
        }

        /// <summary>
        /// Extras popup for a single unlockable item found by HasExtraToUnlock.
        /// </summary>
        protected class UnlockExtrasPopUp : UnlockEvent
        {
            private readonly PlayerItem _playerItem;

            public UnlockExtrasPopUp(PlayerItem playerItem)
            {
                _playerItem = playerItem;
            }

            public override IEnumerator SetStateForUnlocking()
            {
                return base.SetStateForUnlocking();
            }

            public override IEnumerator PrepareToUnlockEvent()
            {
                HoldLoadingFromHiding();
                UIStateManager.ChangeState("UNLOCK_BG");

                yield return new WaitForSeconds(.5f);

                AllowLoadingToHide();
            }

            public override IEnumerator ExecuteUnlockEvent()
            {
                bool canContinue = false;
                // Finds the game item whose id matches the player item and localizes its name for
                // the popup.
                string cupLocalized = GameItemContainer.Instance.GetExtraUnlockablesList().Find(x => x.ItemId == _playerItem.BaseGameItemId).ItemName;
                cupLocalized = TextLocalization.Localize(cupLocalized);
                UIStateManager.ShowUnlockPopupSpecial(EPopupType.UnlockExtras, () => canContinue = true, cupLocalized);
                UIStateManager.ChangeState("UNLOCK_POPUP_SPECIAL");
                // Unlike the other popups, marks the item seen as soon as the popup opens, before
                // the player closes it.
                _playerItem.SetUnlockAnimationAsSeen();
                DisableInputStateBased.Instance.ForceUnlockInput();
                yield return new WaitUntil(() => canContinue);
                

                Instance.FinishExtrasUnlockPopUp();
            }

            public override IEnumerator FinishUnlockEvent()
            {
                return base.FinishUnlockEvent();
            }
        }

        /// <summary>
        /// Every phase is a no-op coroutine by default, so a subclass overrides only the phases it
        /// needs.
        /// </summary>
        public abstract class UnlockEvent
        {
            public virtual IEnumerator SetStateForUnlocking() {
                yield break;
            }
            
            public virtual IEnumerator PrepareToUnlockEvent()
            {
                yield break;
            }
            
            public virtual IEnumerator ExecuteUnlockEvent() {
                yield break;
            }

            public virtual IEnumerator FinishUnlockEvent() {
                yield break;
            }
        }

        /// <summary>
        /// Returns to the globe inside a cup and moves to a city, optionally opening track
        /// selection, then resumes the event queue. Waits until the globe is alive before doing
        /// anything.
        /// </summary>
        protected IEnumerator ContinueInsideCup(int cityIndex, bool openTrackSelection, Action citySelectionHandle,
            EGameMode gameMode, Action CampaignAction = null) {
            while (!GlobeState.Instance.Alive) {
                yield return null;
            }


            // Returns without touching input, audio or loading while an unlock event is playing.
            if (PlayingEvent) {
                Debug.Log("Breaking because there is an upgrade unlock happening");
                yield break;
            }

            DisableInputStateBased.Instance.ForceBlockInput();

            DoctorAudio.TogglePlayback(false);

            HoldLoadingFromHiding();
            // Runs the globe animator at high speed for the same 1.5 seconds waited below.
            IncreaseGlobeAnimatorSpeedTemporarily();
            // Campaign opens the campaign view; every other game mode opens the rookie campaign
            // view.
            if (gameMode == EGameMode.Campaign) {
                UIStateManager.ChangeState("CAMPAIGN");
            } else {
                UIStateManager.ChangeState("ROOKIE_CAMPAIGN");
            }
            // Waits one frame after the state change before checking for bonus races and driving
            // the globe controllers.
            yield return new WaitForEndOfFrame();
            // A pending bonus race in the last selected cup suppresses track selection so the
            // bonus unlock can play first.
            if(HasToUnlockBonus() != null)
            {
                openTrackSelection = false;
            }
            if (openTrackSelection) {
                // The handler is added on every call that opens track selection; this method never
                // removes it.
                GlobeState.Instance.CityController.OnCitySelected += citySelectionHandle;
            }

            GlobeState.Instance.CityController.SetNextCityToSelect(cityIndex);
            GlobeState.Instance.CupController.OnSelect();
            yield return new WaitForSeconds(1.5f);

            DisableInputStateBased.Instance.ForceUnlockInput();
            DoctorAudio.TogglePlayback(true);

            AllowLoadingToHide();

            // The optional callback runs after input, audio and loading are restored, and before
            // the queue resumes.
            ActionExtensionMethods.SafeCall(CampaignAction);
            ManuallyPlayNextEvent();
        }

        /// <summary>
        /// Sets the speed back to exactly 1 after 1.5 seconds, not to whatever value it had before.
        /// </summary>
        private static void IncreaseGlobeAnimatorSpeedTemporarily() {
            GlobeState.Instance.WorldAnimator.speed = 100f;
            EventProxy.InvokeLater(1.5f, () => { GlobeState.Instance.WorldAnimator.speed = 1f; }, false);
        }

        public Type GetCurrentEventType() {
            return CurrentEventType;
        }

        /// <summary>
        /// True from the dequeue in InternalPlayNextEvent until the finish phase of that event
        /// completes.
        /// </summary>
        public bool PlayingEvent { get; protected set; }

        /// <summary>
        /// False when no controller of this type is registered.
        /// </summary>
        public static bool IsPlayingUnlockEvent {
            get { return Instance != null && Instance.PlayingEvent; }
        }

        /// <summary>
        /// Unity runs this as a coroutine; the queue and checks are built only once the saved
        /// profile is ready.
        /// </summary>
        private IEnumerator Start() {
            yield return new WaitUntil(() => UserProfilePersistence.Instance.UserProfileReady);
            InitializeCacheAndQueue();
        }

        protected void SetCurrentController(IProgressController controller) {
            StaticData.CurrentProgressController = controller;
        }

        /// <summary>
        /// Marks the cache as built first, then recreates the queue and the action table from
        /// scratch, so calling it again cannot hit duplicate-key errors from Add.
        /// </summary>
        protected virtual void InitializeCacheAndQueue() {
            InitializedCache = true;
            UnlockEventQueue = new Queue<UnlockEvent>();
            UnlockQueueActions = new Dictionary<UnlockType, Action>();

            UnlockQueueActions.Add(UnlockType.CupContratulations, () => {
                // Queued only for an unseen regular or special congratulation on the last selected
                // cup.
                if (HasToShowCupCongratulation()) {
                    Debug.Log("[CampaignProgressController] Queueing <b> Cup Congratulations Unlock </b>");
                    UnlockEventQueue.Enqueue(new CupCompleteUnlock());
                }
            });

            UnlockQueueActions.Add(UnlockType.UnlockCar, () => {
                if (HasToUnlockCar()) {
                    Debug.Log("[CampaignProgressController] Queueing <b> Car Unlock </b>");
                    UnlockEventQueue.Enqueue(new CarUnlock());
                }
            });

            UnlockQueueActions.Add(UnlockType.UnlockCarSkin, () => {
                if (HasToUnlockCarSkin()) {
                    Debug.Log("[CampaignProgressController] Queueing <b> Skin Unlock </b>");
                    UnlockEventQueue.Enqueue(new CarSkinUnlock());
                }
            });

            UnlockQueueActions.Add(UnlockType.UnlockUpgrade, () => {
                if (HasToUnlockUpgrade()) {
                    Debug.Log("[CampaignProgressController] Queueing <b> Upgrade Unlock </b>");
                    UnlockEventQueue.Enqueue(new UpgradeUnlock());
                }
            });

            UnlockQueueActions.Add(UnlockType.UnlockEndurancePopUp, () => {
                // None means every endurance entry has been seen or there are no entries.
                UserProfile.EEnduranceMode mode = HasToUnlockEndurance();
                if (mode != UserProfile.EEnduranceMode.None) {
                    Debug.Log("[CampaignProgressController] Queueing <b> Endurance Unlock Popup only </b>");
                    UnlockEventQueue.Enqueue(new UnlockEndurancePopUp(mode));
                }
            });

            UnlockQueueActions.Add(UnlockType.UnlockTournamentCupPopUp, () => {
                // Null when no other cup has an unseen tournament unlock.
                UserProfile.CupTournamentData tournamentData = HasToUnlockTournamentCup();
                if (tournamentData != null) {
                    Debug.Log("[CampaignProgressController] Queueing <b> Endurance Unlock Popup only </b>");
                    UnlockEventQueue.Enqueue(new UnlockTournamentCupPopUp(tournamentData));
                }
            });

            UnlockQueueActions.Add(UnlockType.UnlockTournamentPopUp, () => {
                // Null unless the cup checked by literal id has an unseen tournament unlock with a
                // difficulty set.
                UserProfile.CupTournamentData tournamentData = HasToUnlockTournament();
                if (tournamentData != null) {
                    Debug.Log("[CampaignProgressController] Queueing <b> Endurance Unlock Popup only </b>");
                    UnlockEventQueue.Enqueue(new UnlockTournamentPopUp(tournamentData));
                }
            });

            UnlockQueueActions.Add(UnlockType.UnlockLiveTrialsPopup, () => {
                UserProfile.LiveTrialsData liveTrialsData = HasToUnlockLiveTrials();
                if (liveTrialsData != null) {
                    Debug.Log("[CampaignProgressController] Queueing <b> LiveTrials Unlock Popup only </b>");
                    UnlockEventQueue.Enqueue(new UnlockLiveTrialsPopUp(liveTrialsData));
                }
            });

            UnlockQueueActions.Add(UnlockType.UnlockExtras, () => {
                // First extra whose unlock animation has not been seen, or null.
                PlayerItem extraItem = HasExtraToUnlock();
                if (extraItem != null) {
                    Debug.Log("[ProgressController] Queueing <b> Extra Unlock Popup</b>");
                    UnlockEventQueue.Enqueue(new UnlockExtrasPopUp(extraItem));
                }
            });
        }

        /// <summary>
        /// Gives the hook a chance to enqueue events before the queue is checked, so events found
        /// late still play in this run.
        /// </summary>
        protected void PlayNextEvent() {
            TryToQueueAwaitingEvents();
            if (UnlockEventQueue.Count == 0) {
                // Empty queue: the profile is saved, and 0.1 seconds later layer 1 is closed if
                // any layer other than 0 is on top, then the subclass hook runs.
                UserProfilePersistence.Instance.CommitProfile();
                EventProxy.InvokeLater(0.1f, () => {
                    if (UIStateManager.GetTopActiveLayer() != 0) {
                        UIStateManager.DisableLayer(1);
                    }
                    OnEventFinished();
                }, false);
                return;
            }
            // Starts only the first three phases; the finish phase waits for FinishEvent.
            StartCoroutine(InternalPlayNextEvent());
        }

        protected virtual void OnEventFinished() {
        }

        /// <summary>
        /// Phases run strictly one after another, each awaited to completion before the next
        /// starts.
        /// </summary>
        protected IEnumerator InternalPlayNextEvent() {
            PlayingEvent = true;
            CurrentEvent = UnlockEventQueue.Dequeue();
            CurrentEventType = CurrentEvent.GetType();
            UnlockedStuffJustNow = true;
            UnfoldingEvent = CurrentEvent;
            yield return StartCoroutine(CurrentEvent.SetStateForUnlocking());
            yield return StartCoroutine(CurrentEvent.PrepareToUnlockEvent());
            yield return StartCoroutine(CurrentEvent.ExecuteUnlockEvent());
            // Only the execute phase has to complete for the profile to be saved here, so progress
            // marked during the popups is saved even before the finish call.
            UnfoldingEvent = null;
            UserProfilePersistence.Instance.CommitProfile();
        }

        protected void ManuallyPlayNextEvent() {
            PlayNextEvent();
        }

        /// <summary>
        /// Clears PlayingEvent only after the finish phase, then immediately checks for the next
        /// event, so one FinishXxx call drives the whole chain forward.
        /// </summary>
        protected IEnumerator InternalFinishEvent() {
            yield return StartCoroutine(CurrentEvent.FinishUnlockEvent());
            PlayingEvent = false;
            ManuallyPlayNextEvent();
        }

        protected bool HasEventsToUnlock() {
            return UnlockEventQueue.Count > 0;
        }

        /// <summary>
        /// Empty by default; RefreshQueue and PlayNextEvent call it to let a subclass enqueue
        /// events.
        /// </summary>
        protected virtual void TryToQueueAwaitingEvents() {
        }

        /// <summary>
        /// Returns the difficulty of the first entry in list order with an unseen unlock animation.
        /// </summary>
        protected UserProfile.EEnduranceMode HasToUnlockEndurance() {
            List<UserProfile.EnduranceData> endurances = UserProfilePersistence.Instance.UserProfile.Endurances;
            if (endurances != null) {
                foreach (UserProfile.EnduranceData endurance in endurances) {
                    if (!endurance.HasSeenUnlockAnimation()) {
                        return endurance.Difficulty;
                    }
                }
            }
            return UserProfile.EEnduranceMode.None;
        }

        /// <summary>
        /// Matches only the cup with the literal id, with an unseen animation and a difficulty
        /// other than None; first match in list order wins.
        /// </summary>
        protected UserProfile.CupTournamentData HasToUnlockTournament() {
            List<UserProfile.CupTournamentData> tournamentCups = UserProfilePersistence.Instance.UserProfile.TournamentCups;
            if (tournamentCups != null) {
                foreach (UserProfile.CupTournamentData tournamentCup in tournamentCups) {
                    if (tournamentCup.CupId == "01_california" && !tournamentCup.HasSeenUnlockAnimation()
                        && tournamentCup.Difficulty != UserProfile.ETournamentMode.None) {
                        return tournamentCup;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same rules as HasToUnlockTournament but for every cup except the one with that literal
        /// id.
        /// </summary>
        protected UserProfile.CupTournamentData HasToUnlockTournamentCup() {
            List<UserProfile.CupTournamentData> tournamentCups = UserProfilePersistence.Instance.UserProfile.TournamentCups;
            if (tournamentCups != null) {
                foreach (UserProfile.CupTournamentData tournamentCup in tournamentCups) {
                    if (tournamentCup.CupId == "01_california") {
                        continue;
                    }
                    if (!tournamentCup.HasSeenUnlockAnimation() && tournamentCup.Difficulty != UserProfile.ETournamentMode.None) {
                        return tournamentCup;
                    }
                }
            }
            return null;
        }

        protected UserProfile.LiveTrialsData HasToUnlockLiveTrials() {
            UserProfile.LiveTrialsData liveTrialsData = UserProfilePersistence.Instance.UserProfile.CurrentLiveTrialsData;
            // Requires the data to exist, the mode to be unlocked and the animation unseen.
            if (liveTrialsData != null && UserProfilePersistence.Instance.IsLiveTrialsModeUnlocked() && !liveTrialsData.HasSeenUnlockAnimation()) {
                return liveTrialsData;
            }
            return null;
        }

        protected PlayerItem HasExtraToUnlock() {
            List<PlayerExtraUnlockable> extraUnlockables = UserProfilePersistence.Instance.UserProfile.ExtraUnlockables;
            // List.Find returns the first unseen entry, or null when all are seen.
            return extraUnlockables.Find(x => !x.HasSeenUnlockAnimation());
        }

        public static bool HasPassedRace(Race race) {
            PlayerRace playerRace = UserProfilePersistence.Instance.GetPlayerRace(race.ItemId);
            if (playerRace == null) {
                return false;
            }
            // Positions 1 to 5 count as passed; 0 means no recorded finish. Example: 3 passes, 6
            // fails, 0 fails.
            return playerRace.BestPosition < 6 && playerRace.BestPosition != 0;
        }

        /// <summary>
        /// Resolves the id to the game race, then looks the player race up again by its id.
        /// </summary>
        public static bool HasPassedRace(string itemId) {
            return HasPassedRace(GameItemContainer.Instance.GetGameItem<Race>(itemId));
        }

        public static bool HasPassedRace(PlayerRace playerRace) {
            return HasPassedRace(playerRace.BaseGameItemId);
        }

        /// <summary>
        /// Compares exact runtime types, so a call for a different event kind is logged and
        /// ignored, leaving the current event unfinished.
        /// </summary>
        public void FinishEvent<TEvent>() where TEvent : UnlockEvent {
            if (typeof(TEvent) != CurrentEvent.GetType()) {
                Debug.LogWarning("[Progression Controller] Incorret type");
                return;
            }
            Debug.Log("[Progression Controller] Finishing <b>" + CurrentEvent.GetType().Name + "</b> Event");
            LastFinishedEvent = typeof(TEvent);
            StartCoroutine(InternalFinishEvent());
        }

        /// <summary>
        /// Called when the car reward ends; ignored unless the current event is a car unlock.
        /// </summary>
        public void FinishCarReward() {
            FinishEvent<CarUnlock>();
        }

        public void FinishCupComplete() {
            FinishEvent<CupCompleteUnlock>();
        }

        public void FinishNewUpgradeUnlock() {
            FinishEvent<UpgradeUnlock>();
        }

        public void FinishEnduranceUnlockPopUp() {
            FinishEvent<UnlockEndurancePopUp>();
        }

        public void FinishTournamentUnlockPopUp() {
            FinishEvent<UnlockTournamentPopUp>();
        }

        public void FinishTournamentCupUnlockPopUp() {
            FinishEvent<UnlockTournamentCupPopUp>();
        }

        public void FinishLiveTrialsUnlockPopUp() {
            FinishEvent<UnlockLiveTrialsPopUp>();
        }

        public void FinishExtrasUnlockPopUp() {
            FinishEvent<UnlockExtrasPopUp>();
        }

        public void FinishSkinUnlock() {
            FinishEvent<CarSkinUnlock>();
        }

        /// <summary>
        /// One per controller type, a static of the generic class. Hold and Allow are not counted,
        /// so the first Allow call frees the loading screen even if another caller still holds it.
        /// </summary>
        private static bool _canHideLoading = true;

        /// <summary>
        /// Set by the event phases and ContinueInsideCup while screens are switching underneath the
        /// loading screen.
        /// </summary>
        public static void HoldLoadingFromHiding() {
            _canHideLoading = false;
        }

        protected static void AllowLoadingToHide() {
            _canHideLoading = true;
        }

        public static bool CanHideLoadingAnimation() {
            return _canHideLoading;
        }

        /// <summary>
        /// Polls every loaded scene by name once per frame until the map scene is among them; never
        /// times out.
        /// </summary>
        protected static IEnumerator AwaitMapSceneToLoad() {
            while (true) {
                for (int i = 0; i < SceneManager.sceneCount; i++) {
                    if (SceneManager.GetSceneAt(i).name == (string)HorizonScene.Map) {
                        yield break;
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Waits for the map scene first and then for the globe state to report alive, one frame
        /// per check.
        /// </summary>
        protected static IEnumerator AwaitMapSceneRedy() {
            yield return EventProxy.StartCoroutine(AwaitMapSceneToLoad());
            while (!GlobeState.Instance.Alive) {
                yield return null;
            }
        }

        protected bool HasToShowCupCongratulation() {
            /* It checks whether or not there are no pending congratulations to watch. */
            if (GameCompletionUtils.HasFinishedCup(StaticData.LastSelectedCup)) {
                bool hasSeenCongratulations = UserProfilePersistence.Instance.GetPlayerCup(StaticData.LastSelectedCup.ItemId).HasSeenCongratulations();
                bool hasSeenSpecialCongratulations = UserProfilePersistence.Instance.GetPlayerCup(StaticData.LastSelectedCup.ItemId).HasSeenSpecialCongratulations();
                // Example: a cup finished at 100% with the special screen seen but the regular one
                // unseen still returns true through the else branch.
                if (GameCompletionUtils.HasFinishedCup100Percent(StaticData.LastSelectedCup) && !(hasSeenSpecialCongratulations)) {
                    return true;
                } else {
                    if (!hasSeenCongratulations) {
                        return true;
                    }
                }
            }
            return false;
        }
        
        protected bool HasToUnlockCar() {
            // True if any owned car has an unseen unlock animation.
            for (int i = 0; i < UserProfilePersistence.Instance.GetAllPlayerCars().Count; i++) {
                PlayerCarModel playerCar = UserProfilePersistence.Instance.GetAllPlayerCars()[i];
                if (!playerCar.HasSeenUnlockAnimation()) {
                    return true;
                }
            }

            return false;
        }
        
        protected bool HasToUnlockCarSkin()
        {
            foreach (var giftSkin in SingletonResourceScriptableObject<UnlockableSkinsData>.Instance.GiftSkins)
            {
                // True when any gift skin id is missing from the unlocked skins in the cloud data;
                // nothing here adds the skin to that list.
                if (UserProfilePersistence.Instance.UserProfile.CloudData.UnlockedSkins.Find(x => x.SkinId == giftSkin.SkinId) == null)
                {
                    return true;
                }
            }
            return false;
        }

        protected bool HasToUnlockUpgrade() {
            // The refresh has to run first so the pending flag read next reflects the current
            // progress.
            PlayerItemValidator.RefreshDeservedUpgrades();

            return UserProfilePersistence.Instance.UserProfile.HasPendingUpgrade;
        }
        
        /// <summary>
        /// Returns the name of the first bonus city outside the last selected cup whose race
        /// notification is unseen, or an empty string. Marks that notification seen as a side
        /// effect, so each bonus city is reported once.
        /// </summary>
        protected string HasToUnlockBonusPopupOnly()
        {
            for (int i = 0; i < UserProfilePersistence.Instance.GetAllPlayerRaces().Count; i++) {
                PlayerRace playerRace = UserProfilePersistence.Instance.GetAllPlayerRaces()[i];
                Race race = GameItemContainer.Instance.GetGameItem<Race>(playerRace.BaseGameItemId);
                City city = GameItemContainer.Instance.GetGameItem<City>(race.CityId);
                if (city.IsBonus && !playerRace.HasSeenUnlockNotification()) {
                    if (city.CupId == StaticData.LastSelectedCup.ItemId)
                        continue;
                    playerRace.SetUnlockNotificationAsSeen();

                    return city.ItemName;
                }
            }
            return string.Empty;
        }
        
        /// <summary>
        /// Applies only while the last selected cup is the final city's cup. Needs the player city
        /// entry, an unseen animation and enough tokens. Example: 10 tokens against a cost of 10
        /// passes.
        /// </summary>
        protected bool HasToShowFinalCityUnlock() {
            PlayerCity playerCity =
                UserProfilePersistence.Instance.UserProfile.Cities.Find(x => x.BaseGameItemId == GameItemContainer.Instance.LastCity);
            City end = GameItemContainer.Instance.GetGameItem<City>(GameItemContainer.Instance.LastCity);
            Cup lastCup = GameItemContainer.Instance.GetGameItem<Cup>(end.CupId);
            if (StaticData.LastSelectedCup.ItemId == lastCup.ItemId) {
                if (playerCity != null &&
                    UserProfilePersistence.Instance.UserProfile.NumberOfTokens >= GameItemContainer.Instance.LastCityCost
                    && !playerCity.HasSeenUnlockAnimation()) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The opposite of HasToShowFinalCityUnlock: returns false when the final city's cup is the
        /// last selected cup, and checks the unseen notification flag instead of the animation
        /// flag.
        /// </summary>
        protected bool HasToShowFinalCityUnlockPopupOnly()
        {
            PlayerCity playerCity =
                UserProfilePersistence.Instance.UserProfile.Cities.Find(x => x.BaseGameItemId == GameItemContainer.Instance.LastCity);
            if (playerCity != null) {
                City ccc = GameItemContainer.Instance.GetGameItem<City>(playerCity.BaseGameItemId);
                if (ccc.CupId == StaticData.LastSelectedCup.ItemId) {
                    return false;
                }
                if (UserProfilePersistence.Instance.UserProfile.NumberOfTokens >= GameItemContainer.Instance.LastCityCost
                    && !playerCity.HasSeenUnlockNotification()) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first bonus race with an unseen animation in the last selected cup; unseen
        /// bonus races in other cups are skipped. Null if none.
        /// </summary>
        protected PlayerRace HasToUnlockBonus()
        {
            for (int i = 0; i < UserProfilePersistence.Instance.GetAllPlayerRaces().Count; i++)
            {
                PlayerRace playerRace = UserProfilePersistence.Instance.GetAllPlayerRaces()[i];
                Race race = GameItemContainer.Instance.GetGameItem<Race>(playerRace.BaseGameItemId);
                City city = GameItemContainer.Instance.GetGameItem<City>(race.CityId);
                if (city.IsBonus && !playerRace.HasSeenUnlockAnimation())
                {
                    if (city.CupId == StaticData.LastSelectedCup.ItemId)
                        return playerRace;
                    else
                        continue;
                    
                }
            }

            return null;
        }

        /// <summary>
        /// True if any owned cup has an unseen unlock animation; CupCompleteUnlock uses it to skip
        /// selecting the cup.
        /// </summary>
        protected static bool HasToUnlockCup() {
            for (int i = 0; i < UserProfilePersistence.Instance.GetAllPlayerCups().Count; i++) {
                PlayerCup playerCup = UserProfilePersistence.Instance.GetAllPlayerCups()[i];
                if (!playerCup.HasSeenUnlockAnimation()) {
                    return true;
                }
            }

            return false;
        }

        private static void SetLastCupCompleteAsSeen() {
            // Same 1.0 test as the cup completion screen: at 100% both flags are set, otherwise
            // only the regular one.
            if (Math.Abs(GameCompletionUtils.GetCupCompletionPercentage(StaticData.LastSelectedCup) - 1.0f) < Mathf.Epsilon) {
                UserProfilePersistence.Instance.GetPlayerCup(StaticData.LastSelectedCup.ItemId).SetSeenCongratulations();
                UserProfilePersistence.Instance.GetPlayerCup(StaticData.LastSelectedCup.ItemId).SetSeenSpecialCongratulations();
            } else {
                UserProfilePersistence.Instance.GetPlayerCup(StaticData.LastSelectedCup.ItemId).SetSeenCongratulations();
            }

            // Saved right away so the congratulation is not shown again even if the queue never
            // reaches its empty state.
            UserProfilePersistence.Instance.CommitProfile();
        }

        protected static bool HasJustStartedTheGame() {
            return !StaticData.PlayedAnyRace;
        }

        /// <summary>
        /// Discards every queued event, including ones not yet played, before letting the hook
        /// enqueue again.
        /// </summary>
        protected void RefreshQueue() {
            UnlockEventQueue.Clear();
            TryToQueueAwaitingEvents();
        }

        protected bool CanQueueNewEvents() {
            return UnlockEventQueue.Count == 0;
        }

        /// <summary>
        /// None and Any return fixed unlocalized strings; any value outside the enum throws.
        /// </summary>
        protected static string GetEnduranceUnlockPopUpText(UserProfile.EEnduranceMode mode)
        {
            switch (mode)
            {
                case UserProfile.EEnduranceMode.None:
                    return "None";
                case UserProfile.EEnduranceMode.Races12:
                    return TextLocalization.Localize("unlocked_endurance_easy");
                case UserProfile.EEnduranceMode.Races36:
                    return TextLocalization.Localize("unlocked_endurance_medium");
                case UserProfile.EEnduranceMode.RacesAll:
                    return TextLocalization.Localize("unlocked_endurance_hard");
                case UserProfile.EEnduranceMode.Any:
                    return "Any";
                default:
                    throw new ArgumentOutOfRangeException("mode", mode, null);
            }
        }
        
        /// <summary>
        /// Maps the tournament difficulty to localized text; None returns a fixed string and other
        /// values throw.
        /// </summary>
        protected static string GetTournamentUnlockPopUpText(UserProfile.CupTournamentData cupTournamentData) {
            switch (cupTournamentData.Difficulty) {
                case UserProfile.ETournamentMode.None:
                    return "None";
                case UserProfile.ETournamentMode.Easy:
                    return TextLocalization.Localize("unlocked_tournament_easy");
                case UserProfile.ETournamentMode.Medium:
                    return TextLocalization.Localize("unlocked_tournament_medium");
                case UserProfile.ETournamentMode.Hard:
                    return TextLocalization.Localize("unlocked_tournament_hard");
                default:
                    throw new ArgumentOutOfRangeException("cupTournamentData.Difficulty", cupTournamentData.Difficulty, null);
            }
        }

        /// <summary>
        /// Returns the unlock key from the tournament config without localizing it.
        /// </summary>
        protected static string GetTournamentCupUnlockPopUpText(UserProfile.CupTournamentData cupTournamentData)
        {
            var tModel =
                SingletonResourceScriptableObject<TournamentConfigData>.Instance.GetCupData(cupTournamentData.CupId,
                    cupTournamentData.Difficulty);
            return tModel.UnlockLocalizationKey;
        }

        /// <summary>
        /// Null once the current event has passed its execute phase or before any event starts.
        /// </summary>
        public BaseProgressController<T>.UnlockEvent GetUnfoldingEvent() {
            return UnfoldingEvent;
        }
    }
}
