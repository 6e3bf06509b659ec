/*
 * Queues endurance-mode unlock events and starts playing them when the UI arrives at
 * ENDURANCE_SELECTION. Queuing is attempted in a fixed order: the endurance pop-up, then cars,
 * extras and car skins. Before each step it checks again whether new events may be queued, so an
 * earlier step can stop the later ones.
 */
using Branevia.UI.Base;

namespace Branevia.HorizonChase.NewUI.Component
{
    public class EnduranceProgressController : BaseProgressController<EnduranceProgressController>
    {
        protected override void TryToQueueAwaitingEvents()
        {
            // The cache and queue are built on first use rather than at Awake.
            if (!InitializedCache)
            {
                InitializeCacheAndQueue();
            }

            if (!CanQueueNewEvents())
            {
                return;
            }

            // This controller is registered as the current one before any unlock action is
            // invoked.
            SetCurrentController(this);

            // Each step repeats the check because the previous action may have changed whether
            // more events can be queued.
            if (CanQueueNewEvents())
            {
                UnlockQueueActions[UnlockType.UnlockEndurancePopUp].Invoke();
            }

            if (CanQueueNewEvents())
            {
                UnlockQueueActions[UnlockType.UnlockCar].Invoke();
            }

            if (CanQueueNewEvents())
            {
                UnlockQueueActions[UnlockType.UnlockExtras].Invoke();
            }

            if (CanQueueNewEvents())
            {
                UnlockQueueActions[UnlockType.UnlockCarSkin].Invoke();
            }
        }

        private void Awake()
        {
            // Instance is set here and the state listener stays subscribed until OnDestroy, so it
            // also works while the object is disabled.
            Instance = this;
            UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
        }

        void OnDestroy()
        {
            UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
        }

        private void OnAfterViewStateChange(string from, string to, int layer, object arg4)
        {
            // The PlayingEvent guard keeps a second event from starting while one is still
            // playing.
            if (to == "ENDURANCE_SELECTION" && !PlayingEvent)
            {
                PlayNextEvent();
            }
        }
    }
}
