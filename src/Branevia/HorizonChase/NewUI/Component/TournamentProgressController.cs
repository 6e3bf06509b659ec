/*
 * Queues and plays unlock events for the tournament screen on top of BaseProgressController.
 * Whenever the UI reaches the TOURNAMENT state with no event playing, the next queued event is
 * played. Queueing runs the unlock checks in a fixed priority order.
 */
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.HorizonChase.Player.Persistence;
using Branevia.HorizonChase.PlanetMap;
using Branevia.UI.Base;
using com.branevia.retroracers.model.item.game.cup;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Component
{
    public class TournamentProgressController : BaseProgressController<TournamentProgressController>
    {
        private void Awake()
        {
            // The handler is subscribed here and removed in OnDestroy, so it lives exactly as long
            // as this object.
            Instance = this;
            UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
        }

        void OnDestroy()
        {
            UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
        }

        protected override void TryToQueueAwaitingEvents()
        {
            if (!InitializedCache)
            {
                InitializeCacheAndQueue();
            }

            if (!CanQueueNewEvents()) { return; }

            // Priority order is cup popup, tournament popup, car, endurance popup, extras, then
            // car skin. Each step re-tests CanQueueNewEvents, so a step that makes it false stops
            // the rest. UnlockQueueActions needs an entry for every key used, because the
            // dictionary indexer throws on a missing key.
            SetCurrentController(this);

            if (CanQueueNewEvents())
            {
                UnlockQueueActions[UnlockType.UnlockTournamentCupPopUp]();
            }

            if (CanQueueNewEvents())
            {
                UnlockQueueActions[UnlockType.UnlockTournamentPopUp]();
            }

            if (CanQueueNewEvents())
            {
                UnlockQueueActions[UnlockType.UnlockCar]();
            }

            if (CanQueueNewEvents())
            {
                UnlockQueueActions[UnlockType.UnlockEndurancePopUp]();
            }

            if (CanQueueNewEvents())
            {
                UnlockQueueActions[UnlockType.UnlockExtras]();
            }

            if (CanQueueNewEvents())
            {
                UnlockQueueActions[UnlockType.UnlockCarSkin]();
            }
        }

        private void OnAfterViewStateChange(string from, string to, int layer, object arg4)
        {
            if (to == "TOURNAMENT" && !PlayingEvent)
            {
                PlayNextEvent();
            }
        }
    }
}
