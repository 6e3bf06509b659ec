/*
 * Runs the rookie-mode unlock sequence. Checks against the player's rookie profile queue cup, city
 * and driver-license unlock events, and the base controller plays them when the UI enters the
 * rookie campaign states. Each event is a nested UnlockEvent whose coroutines set up the globe and
 * input, play an animation or popup, and then report back through the static instance so
 * OnEventFinished can restore input. Input is force-blocked through an event and released only
 * where the player must act, such as dismissing a popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Branevia;
using Branevia.HorizonChase;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.HorizonChase.Player.Persistence;
using Branevia.HorizonChase.PlanetMap;
using Branevia.Sound;
using Branevia.UI.Base;
using Branevia.Util;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.player.city;
using com.branevia.retroracers.model.item.player.cup;
using UnityEngine;

public class RookieProgressController : BaseProgressController<RookieProgressController>
{
    /// <summary>
    /// Kept apart from the base Instance so the nested events can reach this controller through
    /// GetInstance. It is null once the controller is destroyed.
    /// </summary>
    private static RookieProgressController RookieInstance;

    void Awake()
    {
        RookieInstance = this;
        UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
    }

    void OnDestroy()
    {
        RookieInstance = null;
        UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
    }

    public static RookieProgressController GetInstance()
    {
        return RookieInstance;
    }

    private void OnAfterViewStateChange(string from, string to, int layer, object arg4)
    {
        // Entering either the campaign globe or the cup view starts the next event, provided none
        // is already playing.
        if (to == "ROOKIE_CAMPAIGN" && !PlayingEvent)
        {
            PlayNextEvent();
        }

        if (to == "ROOKIE_CAMPAIGN_CUP" && !PlayingEvent)
        {
            PlayNextEvent();
        }
    }

    public void ContinueRookieMode()
    {
        // The queue is refreshed first so its head reflects current progress. A pending cup or
        // license unlock at the head plays right away instead of entering the cup. Any other head,
        // or an empty queue, continues inside the cup.
        RefreshQueue();

        if (HasEventsToUnlock())
        {
            if (UnlockEventQueue.Peek() is RookieCupUnlock)
            {
                ManuallyPlayNextEvent();
                return;
            }

            if (UnlockEventQueue.Peek() is DriverLicenseUnlock)
            {
                ManuallyPlayNextEvent();
                return;
            }
        }

        StartCoroutine(ContinueInsideCup(0, false, null, Branevia.HorizonChase.Model.Game.EGameMode.ExtraCampaign));
    }
    
    //#####################################
    //## QUEUE MANAGEMENT #################
    //#####################################

    protected override void InitializeCacheAndQueue()
    {
        // Set first so TryToQueueAwaitingEvents builds the dictionary only once. Each action
        // enqueues its event only when its check passes.
        InitializedCache = true;
        UnlockEventQueue = new Queue<UnlockEvent>();
        UnlockQueueActions = new Dictionary<UnlockType, Action>();

        UnlockQueueActions.Add(UnlockType.UnlockRookieCup, () =>
        {
            if (HasToUnlockRookieCup())
            {
                Debug.Log("[RookieProgressController] Queueing <b> Rookie Cup Unlock </b>");
                // Turned off as soon as a cup unlock is queued, since the cup unlock event does
                // its own snapping to cups.
                StaticData.ShouldSelectAndSnapToLastCup = false;
                UnlockEventQueue.Enqueue(new RookieCupUnlock());
            }
            
        });

        UnlockQueueActions.Add(UnlockType.UnlockRookieCity, () =>
        {
            if (HasToUnlockRookieCity())
            {
                Debug.Log("[RookieProgressController] Queueing <b> Rookie City Unlock </b>");
                UnlockEventQueue.Enqueue(new RookieCityUnlock());
            }
            
        });
        
        UnlockQueueActions.Add(UnlockType.UnlockDriverLicense, () =>
        {
            if (HasToUnlockDriverLicense())
            {
                Debug.Log("[RookieProgressController] Queueing <b> Driver License Unlock </b>");
                UnlockEventQueue.Enqueue(new DriverLicenseUnlock());
            }
            
        });
    }
    
    protected override void TryToQueueAwaitingEvents()
    {
        if (!InitializedCache)
        {
            InitializeCacheAndQueue();
        }
    
        if (!CanQueueNewEvents()) { return; }
    
        // Order sets priority: cup, then city, then license. Each step re-checks
        // CanQueueNewEvents, so a step that stops queueing skips the rest.
        SetCurrentController(this);

        if (CanQueueNewEvents())
        {
            UnlockQueueActions[UnlockType.UnlockRookieCup]();
        }

        if (CanQueueNewEvents())
        {
            UnlockQueueActions[UnlockType.UnlockRookieCity]();
        }

        if (CanQueueNewEvents())
        {
            UnlockQueueActions[UnlockType.UnlockDriverLicense]();
        }
    }
    
    //#################################
    //## CHECK UNLOCK METHODS ###########
    //#################################

    private bool HasToUnlockRookieCup()
    {
        // A campaign whose data is not RookieExtraCampaignData never queues a cup unlock.
        // Otherwise, a single profile cup whose unlock animation has not been seen is enough; an
        // empty cup list gives false.
        RookieExtraCampaignData rookieData = ExtraCampaign.RookieModeCampaign.Data as RookieExtraCampaignData;

        if (rookieData == null)
        {
            return false;
        }
        
        var activeCups = UserProfilePersistence.Instance.UserProfile.RookieModeUserData.Cups;

        foreach (var activeCup in activeCups)
        {
            if (!activeCup.HasSeenUnlockAnimation())
            {
                return true;
            }
        }

        return false;
    }
    
    private bool HasToUnlockRookieCity()
    {
        // Cities unlock only while the cup view is the top state, and only for the last selected
        // cup. An unseen city that belongs to another cup leaves this false.
        if (UIStateManager.GetTopActiveState() != "ROOKIE_CAMPAIGN_CUP")
        {
            return false;
        }
        
        RookieExtraCampaignData rookieData = ExtraCampaign.RookieModeCampaign.Data as RookieExtraCampaignData;

        if (rookieData == null)
        {
            return false;
        }
        
        var activeCities = UserProfilePersistence.Instance.UserProfile.RookieModeUserData.Cities;
        
        foreach (var playerCity in activeCities)
        {
            if (!playerCity.HasSeenUnlockAnimation())
            {
                RookieCity rookieCity = rookieData.CampaignCities.Find(x => x.ItemId == playerCity.BaseGameItemId);
                if (rookieCity.CupId == StaticData.LastSelectedCup.ItemId)
                {
                    return true;
                }
            }
        }
        
        return false;
    }

    private bool HasToUnlockDriverLicense()
    {
        RookieExtraCampaignData rookieData = ExtraCampaign.RookieModeCampaign.Data as RookieExtraCampaignData;

        if (rookieData == null)
        {
            return false;
        }

        int completedRaces = rookieData.GetCompletedRacesNumber();

        // Threshold of 24 completed races. For example, 23 gives false; 24 or more gives true
        // until the seen flag is set, which DriverLicenseUnlock.ExecuteUnlockEvent does.
        if (completedRaces >= 24 && !UserProfilePersistence.Instance.UserProfile.RookieModeUserData.HasSeenDriverLicenseUnlockAnimation)
        {
            return true;
        }

        return false;
    }
    
    //#################################
    //## FINISH UNLOCK METHODS #########
    //#################################

    public void FinishCityUnlock()
    {
        // Reports the city event as finished through the base FinishEvent; RookieCityUnlock calls
        // this at the end of its animation.
        FinishEvent<RookieCityUnlock>();
    }

    public void FinishCupUnlock()
    {
        FinishEvent<RookieCupUnlock>();
    }

    protected override void OnEventFinished()
    {
        // Only after a city unlock is the city selector given 1 as its next city and asked to
        // select it. Every run releases input and clears LastFinishedEvent.
        if (LastFinishedEvent == typeof(RookieCityUnlock))
        {
            CitySelectorController.Instance.SetNextCityToSelect(1);
            CitySelectorController.Instance.TrySelectCityAfterUnlock();
        }
        
        DisableInputStateBased.Instance.ForceUnlockInput();
        LastFinishedEvent = null;
    }

    
    //#################################
    //## EVENTS ########################
    //#################################

    protected class RookieCityUnlock : UnlockEvent
    {
        public override IEnumerator SetStateForUnlocking()
        {
            // Keeps the loading screen up, blocks input and pauses audio while waiting for the map
            // scene, then disables layer 1.
            HoldLoadingFromHiding();
            DisableInputStateBased.Instance.ForceBlockInput();
            DoctorAudio.TogglePlayback(false);
            
            yield return EventProxy.StartCoroutine(AwaitMapSceneRedy());
            UIStateManager.DisableLayer(1);
            
            yield break;
        }

        public override IEnumerator PrepareToUnlockEvent()
        {
            DoctorAudio.TogglePlayback(true);
            // Audio resumes and the UI selection is cleared before the animation starts.
            SelectionHelper.Select(null);
            yield break;
        }

        public override IEnumerator ExecuteUnlockEvent()
        {
            RookieExtraCampaignData rookieData = ExtraCampaign.RookieModeCampaign.Data as RookieExtraCampaignData;
            
            if (rookieData == null)
            {
                yield break;
            }
            
            var activeCities = UserProfilePersistence.Instance.UserProfile.RookieModeUserData.Cities;
            
            CityViewModel cityToUnlocked = null;
            PlayerCity playerCityToUnlocked = null;
            
            // The loop has no break, so if several unseen cities of the last selected cup qualify,
            // the last one in the list is the one unlocked.
            foreach (var playerCity in activeCities)
            {
                if (!playerCity.HasSeenUnlockAnimation())
                {
                    RookieCity rookieCity = rookieData.CampaignCities.Find(x => x.ItemId == playerCity.BaseGameItemId);
                    if (rookieCity.CupId == StaticData.LastSelectedCup.ItemId)
                    {
                        playerCityToUnlocked = playerCity;
                        cityToUnlocked = CityPlacementManager.Instance.GetCityViewModel(rookieCity.ItemId);
                    }
                }
            }
            
            // Without a match, the coroutine ends without calling FinishCityUnlock.
            if (cityToUnlocked == null)
            {
                yield break;
            }

            // The seen flag is set before the 1.3 s wait, so the city is recorded as unlocked
            // before the event finishes.
            playerCityToUnlocked.SetUnlockAnimationAsSeen();
            cityToUnlocked.LockedCity.Value = false;
            yield return new WaitForSeconds(1.3f);
            
            RookieProgressController.GetInstance().FinishCityUnlock();
        }

        public override IEnumerator FinishUnlockEvent()
        {
            DisableInputStateBased.Instance.ForceUnlockInput();
            
            yield break;
        }
        /// <summary>
        /// The first call shows the bonus race tutorial, records it as seen and returns true; later
        /// calls return false.
        /// </summary>
        bool ShowTutorial()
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

    public class RookieCupUnlock : UnlockEvent
    {
        /// <summary>
        /// Filled by PrepareToUnlockEvent and walked by ExecuteUnlockEvent, so those two must run
        /// in that order.
        /// </summary>
        private List<Cup> _cupsToUnlock;

        public override IEnumerator SetStateForUnlocking()
        {
            DisableInputStateBased.Instance.ForceBlockInput();
            HoldLoadingFromHiding();
            
            // Coming from the cup view, the globe is shown and there is a 1 s pause before layer 1
            // is disabled.
            if (UIStateManager.IsStateActive("ROOKIE_CAMPAIGN_CUP"))
            {
                WorldAnimationViewModel.Instance.BackToGlobeDuringEvent();
                yield return new WaitForSeconds(1f);
            }
            
            UIStateManager.DisableLayer(1);
            DoctorAudio.TogglePlayback(false);
            yield return EventProxy.StartCoroutine(AwaitMapSceneRedy());
            UIStateManager.ChangeState("ROOKIE_CAMPAIGN");
            
            
            
            
            // A fresh start waits 0.6 s before snapping to the last selected cup. Otherwise a 1.5
            // s pause comes after the loading screen is released.
            if (HasJustStartedTheGame())
            {
                yield return new WaitForSeconds(0.6f);
            }
            
            GlobeState.Instance.CupController.SelectAndSnapToCup(StaticData.LastSelectedCup, true);
            UIStateManager.ChangeState("ROOKIE_CAMPAIGN");
            AllowLoadingToHide();
            
            // Input is blocked again after the state change and loading release, and stays blocked
            // going into the event.
            DisableInputStateBased.Instance.ForceBlockInput();
            DoctorAudio.TogglePlayback(true);
            
            if (!HasJustStartedTheGame())
            {
                yield return new WaitForSeconds(1.5f);
            }
        }
        
        public override IEnumerator PrepareToUnlockEvent()
        {
            DisableInputStateBased.Instance.ForceBlockInput();
            
            var staticCups = GameItemContainer.Instance.GetCupsList();

            _cupsToUnlock = new List<Cup>();
            
            
            var activeCups = UserProfilePersistence.Instance.UserProfile.RookieModeUserData.Cups;
        
            foreach (var activeCup in activeCups)
            {
                if (!activeCup.HasSeenUnlockAnimation())
                {
                    // Each unseen profile cup is mapped to its static Cup by item id. A cup with
                    // no static match adds null.
                    _cupsToUnlock.Add(staticCups.Find(x => x.ItemId == activeCup.BaseGameItemId));
                }
            }
            
            yield break;
        }

        public override IEnumerator ExecuteUnlockEvent()
        {
            foreach (var cup in _cupsToUnlock)
            {
                // For each cup: block input, snap to the cup, wait 1 s, play the unlock, wait 3 s,
                // then show a popup with the localized cup name.
                DisableInputStateBased.Instance.ForceBlockInput();
                UIStateManager.DisableLayer(1);
                
                Debug.Log("Show Unlock Animation " + cup.ItemId);

                GlobeState.Instance.CupController.SelectAndSnapToCup(cup, true);
                yield return new WaitForSeconds(1f);
                GlobeState.Instance.CupController.UnlockCup(cup);
                
                yield return new WaitForSeconds(3f);
                
                var canContinue = false;

                string cupLocalized = TextLocalization.Localize(cup.ItemName);

                
                // clicked makes the popup callback act only on its first call; that call re-blocks
                // input and releases the WaitUntil below.
                var clicked = false;
                UIStateManager.ShowUnlockPopup(EPopupType.EventUnlockCup, () =>
                {
                    if (!clicked)
                    {
                        DisableInputStateBased.Instance.ForceBlockInput();
                        canContinue = true;
                        clicked = true;
                    }
                }, cupLocalized);
                
                UIStateManager.ChangeState("UNLOCK_POPUP");
                // Input is released only after the popup state is shown, so the player can dismiss
                // it.
                DisableInputStateBased.Instance.ForceUnlockInput();
                
                yield return new WaitUntil(() => canContinue);
                yield return new WaitForSeconds(0.3f);
            }
            
            RookieProgressController.GetInstance().FinishCupUnlock();
        }
        
        public override IEnumerator FinishUnlockEvent()
        {
            // Waits 0.5 s before input is released.
            yield return new WaitForSeconds(0.5f);
            DisableInputStateBased.Instance.ForceUnlockInput();
        }
    }
    
    protected class DriverLicenseUnlock : UnlockEvent
    {
        public override IEnumerator SetStateForUnlocking()
        {
            DisableInputStateBased.Instance.ForceBlockInput();
            HoldLoadingFromHiding();
            // Same globe setup as RookieCupUnlock, without the audio changes.
            if (UIStateManager.IsStateActive("ROOKIE_CAMPAIGN_CUP"))
            {
                WorldAnimationViewModel.Instance.BackToGlobeDuringEvent();
                yield return new WaitForSeconds(1f);
            }
            
            UIStateManager.DisableLayer(1);
            yield return EventProxy.StartCoroutine(AwaitMapSceneRedy());
            UIStateManager.ChangeState("ROOKIE_CAMPAIGN");

            if (HasJustStartedTheGame())
            {
                yield return new WaitForSeconds(0.6f);
            }
            
            GlobeState.Instance.CupController.SelectAndSnapToCup(StaticData.LastSelectedCup, true);
            UIStateManager.ChangeState("ROOKIE_CAMPAIGN");
            AllowLoadingToHide();
            
            DisableInputStateBased.Instance.ForceBlockInput();

            if (!HasJustStartedTheGame())
            {
                yield return new WaitForSeconds(1.5f);
            }
        }

        public override IEnumerator PrepareToUnlockEvent()
        {
            DisableInputStateBased.Instance.ForceBlockInput();
            yield break;
        }

        public override IEnumerator ExecuteUnlockEvent()
        {
            DisableInputStateBased.Instance.ForceBlockInput();
            UIStateManager.DisableLayer(1);
            
            yield return new WaitForSeconds(1f);

            UIStateManager.ChangeState("ROOKIE_DRIVERS_LICENSE_RECEIVE");
            // Input is released for the license screen. The seen flag, today's local day, month
            // and year, and a new 10-character ID are written to the rookie profile.
            DisableInputStateBased.Instance.ForceUnlockInput();
            
            UserProfilePersistence.Instance.UserProfile.RookieModeUserData.HasSeenDriverLicenseUnlockAnimation = true;

            UserProfilePersistence.Instance.UserProfile.RookieModeUserData.DriverLicenseDay = System.DateTime.Now.Day;
            UserProfilePersistence.Instance.UserProfile.RookieModeUserData.DriverLicenseMonth = System.DateTime.Now.Month;
            UserProfilePersistence.Instance.UserProfile.RookieModeUserData.DriverLicenseYear = System.DateTime.Now.Year;

            UserProfilePersistence.Instance.UserProfile.RookieModeUserData.DriverLicenseID = RandomDriverLicenseID(10);
            
            // A 2 s pause comes before the check that waits for the screen to close.
            yield return new WaitForSeconds(2f);
            // The event ends when the player closes the license screen.
            yield return new WaitWhile(() => UIStateManager.IsStateActive("ROOKIE_DRIVERS_LICENSE_RECEIVE"));
            RookieProgressController.GetInstance().FinishEvent<DriverLicenseUnlock>();
        }

        public override IEnumerator FinishUnlockEvent()
        {
            yield return new WaitForSeconds(0.5f);
            DisableInputStateBased.Instance.ForceUnlockInput();
        }

        /// <summary>
        /// Builds Length random characters, each a digit 0 to 9 or a capital B to Y. Next(48, 90)
        /// yields 48 to 89, and the inner loop redraws any value from 58 to 65.
        /// </summary>
        private static string RandomDriverLicenseID(int Length)
        {
            var _rdString = string.Empty;
            System.Random _rdm = new System.Random();

            for (int i = 0; i < Length; i++)
            {
                var number = _rdm.Next(48, 90);
                while (number > 57 && number <= 65)
                {
                    number = _rdm.Next(48, 90);
                }

                // A dot follows odd positions other than 3 and the last one. With Length 10, dots
                // follow positions 1, 5 and 7, giving the pattern XX.XXXX.XX.XX of 13 characters.
                if (i % 2 != 0 && i != 2 && i != 3 && i != Length - 1)
                {
                    _rdString += Convert.ToChar(number);
                    _rdString += ".";
                }
                else
                {
                    _rdString += Convert.ToChar(number);
                }
            }
        
            return _rdString;
        }
    }
}
