/*
 * Runs the campaign's unlock sequences for cups, bonus races, bonus-only popups and the final city
 * on the queue machinery of BaseProgressController. InitializeCacheAndQueue registers one
 * check-and-enqueue action per unlock type, and TryToQueueAwaitingEvents invokes them in a fixed
 * priority order for as long as CanQueueNewEvents allows. Entering the CAMPAIGN or CAMPAIGN_CUP
 * view starts playback, and ContinueWorldTour either plays a pending event or resumes the cup
 * flow, depending on the screen chosen after a race. Each nested event class supplies the
 * SetState, Prepare, Execute and Finish coroutine stages and ends its Execute stage through the
 * matching Finish method on Instance.
 */
using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.HorizonChase.PlanetMap;
using Branevia.Sound;
using Branevia.UI.Base;
using Branevia.Util;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.player.city;
using com.branevia.retroracers.model.item.player.race;
using UnityEngine;
using System.Linq;
using Branevia.UI.MVVM;
using Branevia.HorizonChase.Model.Game;

namespace Branevia.HorizonChase.NewUI.Component
{
    public class CampaignProgressController : BaseProgressController<CampaignProgressController>
    {
        /// <summary>
        /// Set to true when ContinueWorldTour resumes the cup flow; while it is true, view-state
        /// changes start no events. It is cleared only by the action that ContinueWorldTour hands
        /// to ContinueInsideCup.
        /// </summary>
        private bool _continuingCampaign = false;

        private void Awake()
        {
            // The nested event classes call Instance.FinishXxx, so Instance has to be set before
            // any event can run.
            Instance = this;
            UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
            UIStateManager.OnAfterDisableLayer += UIStateManagerOnAfterDisableLayer;
        }

        private void UIStateManagerOnAfterDisableLayer(int layerIndex)
        {
        }

        /// <summary>
        /// The base entries are added first. Each action below enqueues only when its check finds
        /// something pending, so invoking it with nothing pending does nothing.
        /// </summary>
        protected override void InitializeCacheAndQueue()
        {
            base.InitializeCacheAndQueue();
            UnlockQueueActions.Add(UnlockType.UnlockCup, () =>
            {
                if (HasToUnlockCup())
                {
                    Debug.Log("[CampaignProgressController] Queueing <b> Cup Unlock </b>");
                    // Selection and snapping are left to CupUnlock, which snaps to the last cup
                    // itself in SetStateForUnlocking.
                    StaticData.ShouldSelectAndSnapToLastCup = false;
                    UnlockEventQueue.Enqueue(new CupUnlock());
                }
            });

            UnlockQueueActions.Add(UnlockType.UnlockBonus, () =>
            {
                // The property pattern binds the returned bonus race only when it is non-null; a
                // null result queues nothing.
                if (HasToUnlockBonus() is { } raceBonus)
                {
                    Debug.Log("[CampaignProgressController] Queueing <b> Bonus Unlock </b>");
                    UnlockEventQueue.Enqueue(new BonusUnlock(raceBonus));
                }
            });

            UnlockQueueActions.Add(UnlockType.UnlockBonusPopupOnly, () =>
            {
                var cityName = HasToUnlockBonusPopupOnly();
                // A null or empty city name means there is no bonus popup to show.
                if(!string.IsNullOrEmpty(cityName))
                {
                    Debug.Log("[CampaignProgressController] Queueing <b> Bonus Unlock Popup only </b>");
                    UnlockEventQueue.Enqueue(new BonusUnlockPopUpOnly(cityName));
                }
            });

            UnlockQueueActions.Add(UnlockType.UnlockFinalCityPopUp, () =>
            {
                if (HasToShowFinalCityUnlockPopupOnly())
                {
                    UnlockEventQueue.Enqueue(new FinalCityUnlockPopUpOnly());
                }
            });

            UnlockQueueActions.Add(UnlockType.UnlockFinalCity, () =>
            {
                if (HasToShowFinalCityUnlock())
                {
                    UnlockEventQueue.Enqueue(new FinalCityUnlock());
                }
            });
        }

        private void OnDestroy()
        {
            UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
        }

        /// <summary>
        /// Both views clear UnlockedStuffJustNow. The globe view plays the queue as it stands,
        /// while the cup view first refreshes the queue through UnlockEventsInCityView. Neither
        /// starts anything while an event is already playing or a continuation is running.
        /// </summary>
        private void OnAfterViewStateChange(string from, string to, int layer, object obj)
        {
            if (to == "CAMPAIGN")
            {
                UnlockedStuffJustNow = false;

                if (!PlayingEvent && !_continuingCampaign)
                {
                    PlayNextEvent();
                }
            }

            if(to == "CAMPAIGN_CUP")
            {
                UnlockedStuffJustNow = false;

                if (!PlayingEvent && !_continuingCampaign)
                    UnlockEventsInCityView();
            }
        }

        /// <summary>
        /// The order of these calls sets the queue's priority. CanQueueNewEvents is checked again
        /// before each call, so once it turns false the remaining types are skipped. Bonus and
        /// final-city unlocks are queued only while CAMPAIGN_CUP is active, because they act on the
        /// current city through CityController and FinalCityViewModel.
        /// </summary>
        protected override void TryToQueueAwaitingEvents()
        {
            if (!CanQueueNewEvents()) return;
            SetCurrentController(this);

            if (CanQueueNewEvents())
                UnlockQueueActions[UnlockType.UnlockUpgrade].Invoke();

            if (CanQueueNewEvents())
                UnlockQueueActions[UnlockType.CupContratulations].Invoke();

            if (CanQueueNewEvents() && UIStateManager.IsStateActive("CAMPAIGN_CUP"))
                UnlockQueueActions[UnlockType.UnlockBonus].Invoke();

            if (CanQueueNewEvents())
                UnlockQueueActions[UnlockType.UnlockBonusPopupOnly].Invoke();

            if (CanQueueNewEvents())
                UnlockQueueActions[UnlockType.UnlockCup].Invoke();

            if (CanQueueNewEvents())
                UnlockQueueActions[UnlockType.UnlockCar].Invoke();

            if (CanQueueNewEvents())
                UnlockQueueActions[UnlockType.UnlockEndurancePopUp].Invoke();

            if (CanQueueNewEvents())
                UnlockQueueActions[UnlockType.UnlockTournamentCupPopUp].Invoke();

            if (CanQueueNewEvents())
                UnlockQueueActions[UnlockType.UnlockTournamentPopUp].Invoke();

            if (CanQueueNewEvents())
                UnlockQueueActions[UnlockType.UnlockLiveTrialsPopup].Invoke();

            if (CanQueueNewEvents())
                UnlockQueueActions[UnlockType.UnlockExtras].Invoke();

            if (CanQueueNewEvents() && UIStateManager.IsStateActive("CAMPAIGN_CUP"))
                UnlockQueueActions[UnlockType.UnlockFinalCity].Invoke();

            if (CanQueueNewEvents())
                UnlockQueueActions[UnlockType.UnlockFinalCityPopUp].Invoke();

            if (CanQueueNewEvents())
                UnlockQueueActions[UnlockType.UnlockCarSkin].Invoke();
        }
        
        /// <summary>
        /// Refreshes the queue, then starts the head event unless it is a CarUnlock; a CarUnlock at
        /// the head stays queued and is not started from the city view.
        /// </summary>
        private void UnlockEventsInCityView()
        {
            if (PlayingEvent) return;

            RefreshQueue();
            if (HasEventsToUnlock() && UnlockEventQueue.Peek() is not CarUnlock)
            {
                ManuallyPlayNextEvent();
            }
        }

        public void CloseCupProgressViewModel()
        {
            UIStateManager.DisableLayer(1);
        }

        /// <summary>
        /// Unsubscribes itself from OnCitySelected, so it runs at most once per subscription. The
        /// last selected city is toggled on only outside ExtraCampaign and only when the last
        /// finished event was not a BonusUnlock.
        /// </summary>
        void HandleCitySelection()
        {
            if (StaticData.SelectedGameMode != EGameMode.ExtraCampaign && LastFinishedEvent != typeof(BonusUnlock))
                GlobeState.Instance.CityController.ToggleCity(StaticData.LastSelectedCityIndex, true);

            GlobeState.Instance.CityController.OnCitySelected -= HandleCitySelection;
        }

        /// <summary>
        /// Finds the race's position in its city's RacesIds list; for example, with RacesIds [a, b,
        /// c], race b gives 1. When the race is not found, a warning is logged and 0 is returned,
        /// which falls back to the first track.
        /// </summary>
        private int GetTrackIndex(Race race)
        {
            City city = GameItemContainer.Instance.GetGameItem<City>(race.CityId);

            for (int i = 0; i < city.RacesIds.Count; ++i)
            {
                if (city.RacesIds[i] == race.ItemId)
                {
                    return i;
                }
            }

            Debug.LogWarning("[ProgressionUIController] Race ID not found in City, something wrong");
            return 0;
        }

        /// <summary>
        /// The count comes from the city's NumberOfRaces, not from the length of RacesIds.
        /// </summary>
        private int GetCityNumberofTracks(Race race)
        {
            City city = GameItemContainer.Instance.GetGameItem<City>(race.CityId);
            return city.NumberOfRaces;
        }

        /// <summary>
        /// Outside ExtraCampaign the queue is refreshed first. A pending head event is played
        /// directly unless it is a CarUnlock or one of the popup-only kinds; those stay queued and
        /// the campaign continues instead. From there, the target-after-race setting chooses the
        /// track and the bool passed to ContinueInsideCup.
        /// </summary>
        public void ContinueWorldTour()
        {
            if (StaticData.SelectedGameMode != EGameMode.ExtraCampaign)
                RefreshQueue();

            if (HasEventsToUnlock() && UnlockEventQueue.Peek() is not CarUnlock && UnlockEventQueue.Peek() is not BonusUnlockPopUpOnly && UnlockEventQueue.Peek() is not FinalCityUnlockPopUpOnly
                && UnlockEventQueue.Peek() is not (UnlockEndurancePopUp or UnlockTournamentPopUp or UnlockTournamentCupPopUp or UnlockLiveTrialsPopUp or UnlockExtrasPopUp))
            {
                ManuallyPlayNextEvent();
                return;
            }

            _continuingCampaign = true;
            Debug.Log("[Progression Controller] <b>Continuing Campaign</b>");
            var race = StaticData.Race;

            // Handed to ContinueInsideCup so that _continuingCampaign is cleared again when the
            // continuation ends its work.
            var onDestroy = new System.Action(() => { _continuingCampaign = false; });

            if (StaticData.ETargetScreenAfterRace == StaticData.ETargetAfterRace.Next)
            {
                // True only for a city index of at least 4 with race index 0; for example, city 4
                // with race 0 gives true, and city 3 with race 0 gives false.
                var hasJustPlayedFinalCityFirstRace = StaticData.LastSelectedCityIndex >= 4 && StaticData.LastSelectedRaceIndex == 0;

                StartCoroutine(ContinueInsideCup(StaticData.LastSelectedCityIndex, hasJustPlayedFinalCityFirstRace, HandleCitySelection, EGameMode.Campaign, onDestroy));
            }
            else if (StaticData.ETargetScreenAfterRace == StaticData.ETargetAfterRace.Same)
            {
                // Replaying the same race: NextRace points back at the track that was just played.
                var trackIndex = GetTrackIndex(race);
                TrackSelectionManager.Instance.NextRace = trackIndex;

                StartCoroutine(ContinueInsideCup(StaticData.LastSelectedCityIndex, true, HandleCitySelection, EGameMode.Campaign, onDestroy));
            }
            else
            {
                // Any other target: after a passed race, NextRace moves one track ahead. For
                // example, with 3 tracks, index 1 sets NextRace to 2, and index 2 makes 2 + 1 ==
                // 3, so the cup is continued with false and the method returns. A race that was
                // not passed leaves NextRace untouched and continues with true.
                if (HasPassedRace(StaticData.Race))
                {
                    var trackIndex = GetTrackIndex(race);
                    var totalTracks = GetCityNumberofTracks(race);

                    if (trackIndex + 1 < totalTracks)
                        TrackSelectionManager.Instance.NextRace = trackIndex + 1;

                    if (trackIndex + 1 == totalTracks)
                    {
                        StartCoroutine(ContinueInsideCup(StaticData.LastSelectedCityIndex, false, HandleCitySelection, EGameMode.Campaign, onDestroy));
                        return;
                    }
                }

                StartCoroutine(ContinueInsideCup(StaticData.LastSelectedCityIndex, true, HandleCitySelection, EGameMode.Campaign, onDestroy));
            }
        }

        /// <summary>
        /// Each nested event calls its matching wrapper at the end of ExecuteUnlockEvent, and the
        /// wrapper reports it through FinishEvent&lt;T&gt; with its own type.
        /// </summary>
        public void FinishCupUnlock() => FinishEvent<CupUnlock>();
        public void FinishBonusUnlock() => FinishEvent<BonusUnlock>();
        public void FinishBonusPopupOnlyUnlock() => FinishEvent<BonusUnlockPopUpOnly>();
        public void FinishFinalCityPopupOnlyUnlock() => FinishEvent<FinalCityUnlockPopUpOnly>();
        public void FinishUnlockFinalCity() => FinishEvent<FinalCityUnlock>();

        protected override void OnEventFinished()
        {
            // A finished bonus unlock is followed by a city selection attempt through
            // CitySelectorController.
            if (LastFinishedEvent == typeof(BonusUnlock))
            {
                CitySelectorController.Instance.TrySelectCityAfterUnlock();
            }
            // Cleared so a later finish is not taken for a bonus unlock.
            LastFinishedEvent = null;
        }

        /// <summary>
        /// Plays the unlock animation and popup for every cup the player has but has not yet seen
        /// unlock. The list is built in PrepareToUnlockEvent, so ExecuteUnlockEvent relies on that
        /// stage having run first.
        /// </summary>
        protected class CupUnlock : UnlockEvent
        {
            List<Cup> _cupsToUnlock;
            public override IEnumerator SetStateForUnlocking()
            {
                HoldLoadingFromHiding();
                // From the cup view, the camera returns to the globe and gets one second before
                // layer 1 is closed.
                if (UIStateManager.IsStateActive("CAMPAIGN_CUP"))
                {
                    WorldAnimationViewModel.Instance.BackToGlobeDuringEvent();
                    yield return new WaitForSeconds(1);
                }
                UIStateManager.DisableLayer(1);
                // Input stays blocked and audio paused until the map scene reports ready. Input is
                // released again in FinishUnlockEvent, and audio resumes after the snap.
                DisableInputStateBased.Instance.ForceBlockInput();
                DoctorAudio.TogglePlayback(false);
                yield return EventProxy.StartCoroutine(AwaitMapSceneRedy());
                UIStateManager.ChangeState("CAMPAIGN");

                // Right after game start, the extra 0.6 s wait comes before the snap. Otherwise, a
                // 1.5 s wait follows it instead.
                if (HasJustStartedTheGame())
                    yield return new WaitForSeconds(0.6f);

                GlobeState.Instance.CupController.SelectAndSnapToCup(StaticData.LastSelectedCup, true);
                UIStateManager.ChangeState("CAMPAIGN");
                AllowLoadingToHide();
                DoctorAudio.TogglePlayback(true);
                if (!HasJustStartedTheGame())
                    yield return new WaitForSeconds(1.5f);
            }

            public override IEnumerator PrepareToUnlockEvent()
            {
                var cupsList = GameItemContainer.Instance.GetCupsList();
                _cupsToUnlock = new List<Cup>();
                // Cups without a player record are skipped, as are cups whose unlock animation has
                // already been seen.
                for (int i = 0; i < cupsList.Count; i++)
                {
                    var playerCup = UserProfilePersistence.Instance.GetPlayerCup(cupsList[i].ItemId);
                    if (playerCup != null && !playerCup.HasSeenUnlockAnimation())
                    {
                        _cupsToUnlock.Add(cupsList[i]);
                    }
                }
                yield break;
            }

            public override IEnumerator ExecuteUnlockEvent()
            {
                // For each cup: snap, wait 1 s, unlock, wait 3 s, then show a popup and wait for
                // its callback. Input is unblocked only while the popup is up. With an empty list
                // the loop is skipped and the event finishes at once.
                foreach (var cup in _cupsToUnlock)
                {
                    UIStateManager.DisableLayer(1);
                    Debug.Log("Show Unlock Animation " + cup.ItemId);
                    GlobeState.Instance.CupController.SelectAndSnapToCup(cup, true);
                    yield return new WaitForSeconds(1f);
                    GlobeState.Instance.CupController.UnlockCup(cup);
                    yield return new WaitForSeconds(3f);
                    var canContinue = false;

                    var cupLocalized = TextLocalization.Localize(cup.ItemName);

                    UIStateManager.ShowUnlockPopup(EPopupType.EventUnlockCup, () => { canContinue = true; }, cupLocalized);
                    UIStateManager.ChangeState("UNLOCK_POPUP");
                    DisableInputStateBased.Instance.ForceUnlockInput();
                    yield return new WaitUntil(() => canContinue);
                    DisableInputStateBased.Instance.ForceBlockInput();
                    yield return new WaitForSeconds(0.3f);
                }
                
                Instance.FinishCupUnlock();
            }

            public override IEnumerator FinishUnlockEvent()
            {

                // Waits half a second, then releases the input block taken in
                // SetStateForUnlocking.
                yield return new WaitForSeconds(.5f);
                DisableInputStateBased.Instance.ForceUnlockInput();
            }
        }

        /// <summary>
        /// Unlocks the current city's bonus race on the globe, given the PlayerRace that
        /// HasToUnlockBonus returned when the event was queued.
        /// </summary>
        public class BonusUnlock : UnlockEvent
        {
            private readonly PlayerRace _bonusRace;

            public BonusUnlock(PlayerRace bonusRace)
            {
                _bonusRace = bonusRace;
            }

            public override IEnumerator SetStateForUnlocking()
            {
                HoldLoadingFromHiding();

                DisableInputStateBased.Instance.ForceBlockInput();
                DoctorAudio.TogglePlayback(false);
                yield return EventProxy.StartCoroutine(AwaitMapSceneRedy());
                UIStateManager.DisableLayer(1);
            }

            public override IEnumerator PrepareToUnlockEvent()
            {
                // Audio paused in SetStateForUnlocking resumes here. Select(null) clears any UI
                // selection before the animation.
                DoctorAudio.TogglePlayback(true);
                yield return new WaitForSeconds(0.9f);
                AllowLoadingToHide();
                SelectionHelper.Select(null);
            }

            public override IEnumerator ExecuteUnlockEvent()
            {
                yield return new WaitForSeconds(1f);
                GlobeState.Instance.CityController.UnlockCurrentBonus();
                DisableInputStateBased.Instance.ForceBlockInput();
                yield return new WaitForSeconds(1.9f);

                // The popup and tutorial appear only when this bonus race's notification has not
                // been seen. The bonus is marked as seen in either case.
                if (!_bonusRace.HasSeenUnlockNotification())
                {
                    var canContinue = false;

                    var raceItem = GameItemContainer.Instance.GetGameItem<Race>(_bonusRace.BaseGameItemId);
                    var cityitem = GameItemContainer.Instance.GetGameItem<City>(raceItem.CityId);
                    // The popup text is the localized name of the city that owns the bonus race.
                    var cupLocalized = TextLocalization.Localize(cityitem.ItemName);
                    
                    UIStateManager.ShowUnlockPopup(EPopupType.EventUnlockBonus, () => { canContinue = true; }, cupLocalized);
                    UIStateManager.ChangeState("UNLOCK_POPUP");
                    DisableInputStateBased.Instance.ForceUnlockInput();
                    yield return new WaitUntil(() => canContinue);
                    DisableInputStateBased.Instance.ForceBlockInput();

                    ShowTutorial();
                    // ShowTutorial sets IsShowing to true only when it opens the tutorial. If the
                    // flag is already false here, this wait ends at once.
                    yield return new WaitUntil(() => TutorialPopupGenericViewModel.IsShowing == false);
                }

                GlobeState.Instance.CityController.SetCurrentBonusAsSeen();

                Instance.FinishBonusUnlock();
            }

            public override IEnumerator FinishUnlockEvent()
            {
                DisableInputStateBased.Instance.ForceUnlockInput();

                yield break;
            }

            /// <summary>
            /// Shows the bonus tutorial at most once per profile: the seen flag is saved as soon as
            /// the tutorial is opened.
            /// </summary>
            private bool ShowTutorial()
            {
                if (!UserProfilePersistence.Instance.HasSeenBonusRaceTutorial())
                {
                    TutorialPopupGenericViewModel.IsShowing = true;

                    UIStateManager.ShowTutorialBonus();

                    UserProfilePersistence.Instance.SetHasSeenBonusRaceTutorial(true);
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Shows only the bonus popup over the UNLOCK_BG state, with no globe animation. The first
        /// and last stages fall back to the base implementation.
        /// </summary>
        public class BonusUnlockPopUpOnly : UnlockEvent
        {
            private readonly string _cityName;

            public BonusUnlockPopUpOnly(string cityName)
            {
                _cityName = cityName;
            }

            public override IEnumerator SetStateForUnlocking()
            {
                return base.SetStateForUnlocking();
            }

            public override IEnumerator PrepareToUnlockEvent()
            {
                HoldLoadingFromHiding();
                UIStateManager.ChangeState("UNLOCK_BG");
                yield return new WaitForSeconds(0.5f);
                AllowLoadingToHide();
            }

            public override IEnumerator ExecuteUnlockEvent()
            {
                var canContinue = false;

                var cupLocalized = TextLocalization.Localize(_cityName);
                
                UIStateManager.ShowUnlockPopup(EPopupType.EventUnlockBonus, () => { canContinue = true; }, cupLocalized);
                
                UIStateManager.ChangeState("UNLOCK_POPUP");
                DisableInputStateBased.Instance.ForceUnlockInput();
                // Input is left unblocked once the popup closes; nothing in this class blocks it
                // again.
                yield return new WaitUntil(() => canContinue);

                Instance.FinishBonusPopupOnlyUnlock();
            }

            public override IEnumerator FinishUnlockEvent()
            {
                return base.FinishUnlockEvent();
            }
        }

        /// <summary>
        /// Unlocks the final city on the globe. Setting LockedCity to false starts the change, and
        /// the popup is shown only if its notification is still unseen.
        /// </summary>
        protected class FinalCityUnlock : UnlockEvent
        {
            public override IEnumerator SetStateForUnlocking()
            {
                HoldLoadingFromHiding();

                DisableInputStateBased.Instance.ForceBlockInput();
                DoctorAudio.TogglePlayback(false);
                yield return EventProxy.StartCoroutine(AwaitMapSceneRedy());
                UIStateManager.DisableLayer(1);
            }

            public override IEnumerator PrepareToUnlockEvent()
            {
                DoctorAudio.TogglePlayback(true);
                yield return new WaitForSeconds(0.9f);
                AllowLoadingToHide();
            }

            public override IEnumerator ExecuteUnlockEvent()
            {
                CityPlacementManager.FinalCityViewModel.LockedCity.Value = false;

                DisableInputStateBased.Instance.ForceBlockInput();
                yield return new WaitForSeconds(2.6f);

                // The player's record for the last city is matched by BaseGameItemId against the
                // game's LastCity item.
                var lastCityItem = GameItemContainer.Instance.GetGameItem<City>(GameItemContainer.Instance.LastCity);
                var lastCityPlayerItem = UserProfilePersistence.Instance.UserProfile.Cities.Find(x => x.BaseGameItemId == lastCityItem.ItemId);

                if (!lastCityPlayerItem.HasSeenUnlockNotification())
                {
                    var canContinue = false;
                    var cupLocalized = TextLocalization.Localize(lastCityItem.ItemName);

                    UIStateManager.ShowUnlockPopup(EPopupType.FinalCityUnlocked, () => { canContinue = true; }, cupLocalized);
                    UIStateManager.ChangeState("UNLOCK_POPUP");
                    DisableInputStateBased.Instance.ForceUnlockInput();
                    yield return new WaitUntil(() => canContinue);
                }

                // Both flags are set whether or not the popup was shown.
                lastCityPlayerItem.SetUnlockAnimationAsSeen();
                lastCityPlayerItem.SetUnlockNotificationAsSeen();

                Instance.FinishUnlockFinalCity();
            }

            public override IEnumerator FinishUnlockEvent()
            {
                DisableInputStateBased.Instance.ForceUnlockInput();

                yield break;
            }

            private bool ShowTutorial()
            {
                if (!UserProfilePersistence.Instance.HasSeenBonusRaceTutorial())
                {
                    TutorialPopupGenericViewModel.IsShowing = true;

                    UIStateManager.ShowTutorialBonus();

                    UserProfilePersistence.Instance.SetHasSeenBonusRaceTutorial(true);
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Shows only the final-city popup over UNLOCK_BG. Unlike FinalCityUnlock, it marks just
        /// the notification as seen and leaves the unlock-animation flag as it was.
        /// </summary>
        protected class FinalCityUnlockPopUpOnly : UnlockEvent
        {
            public override IEnumerator SetStateForUnlocking()
            {
                return base.SetStateForUnlocking();
            }

            public override IEnumerator PrepareToUnlockEvent()
            {
                HoldLoadingFromHiding();
                UIStateManager.ChangeState("UNLOCK_BG");
                yield return new WaitForSeconds(0.5f);
                AllowLoadingToHide();
            }

            public override IEnumerator ExecuteUnlockEvent()
            {
                var canContinue = false;

                var lastCityItem = GameItemContainer.Instance.GetGameItem<City>(GameItemContainer.Instance.LastCity);
                var lastCityPlayerItem = UserProfilePersistence.Instance.UserProfile.Cities.Find(x => x.BaseGameItemId == lastCityItem.ItemId);
                
                var cupLocalized = TextLocalization.Localize(lastCityItem.ItemName);
                UIStateManager.ShowUnlockPopup(EPopupType.FinalCityUnlocked, () => { canContinue = true; }, cupLocalized);
                UIStateManager.ChangeState("UNLOCK_POPUP");
                
                DisableInputStateBased.Instance.ForceUnlockInput();
                yield return new WaitUntil(() => canContinue);

                lastCityPlayerItem.SetUnlockNotificationAsSeen();

                Instance.FinishFinalCityPopupOnlyUnlock();
            }

            public override IEnumerator FinishUnlockEvent()
            {
                return base.FinishUnlockEvent();
            }
        }
    }
}
