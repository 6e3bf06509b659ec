/*
 * Popup that blocks input for a short delay after it appears and after it closes. `Update` counts
 * an optional countdown down in unscaled time, writes the rounded-up seconds under the body text,
 * and cancels once the time runs out. `Confirm`, `Cancel` and `Abort` each run their callback and
 * then switch off the `PopUp2` layer on the next frame.
 */
using Branevia.HorizonChase.Model.UI;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.UI.MVVM;
using Branevia.Util;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class PopupGenericViewModel : PopupBaseViewModel
    {
		public float InputBlockTimeOnShow = .5f;
		public float InputBlockTimeOnHide = .5f;

		protected override void OnEnable()
        {
            base.OnEnable();
            DisableInputStateBased.Instance.BlockDelayed( InputBlockTimeOnShow );
        }

        private void Update()
        {
            if (CurrentPopupData == null) return;

            // The check `TimeRemaining >= 0` makes `Cancel` fire only once, on the frame the time
            // drops below zero.
            if (TimeRemaining >= 0f && CurrentPopupData.ShowCountdown)
            {
                TimeRemaining -= UnityEngine.Time.unscaledDeltaTime;
                if (TimeRemaining < 0f)
                {
                    Cancel();
                }
                // Rounding up shows 3 for 2.3 seconds remaining and 0 once the time is slightly
                // below zero; `BodyTextBuffer` keeps the number from piling up.
                BodyText.Value = BodyTextBuffer + "\n\n " + (UnityEngine.Mathf.CeilToInt(TimeRemaining));
            }
        }

        public override void Confirm()
        {
            ActionSubmit.SafeCall();
            // The layer is switched off one frame later, after the callback has run in this frame.
            EventProxy.InvokeNextFrame(() => { UIStateManager.DisableLayer(LayersEnum.PopUp2); });

			DisableInputStateBased.Instance.BlockDelayed( InputBlockTimeOnHide );
		}
        
        public override void Cancel()
        {
            ActionCancel.SafeCall();
            EventProxy.InvokeNextFrame(() => { UIStateManager.DisableLayer(LayersEnum.PopUp2); });

			DisableInputStateBased.Instance.BlockDelayed( InputBlockTimeOnHide );
		}

        public override void Abort()
        {
            ActionAbort.SafeCall();
            EventProxy.InvokeNextFrame(() => { UIStateManager.DisableLayer(LayersEnum.PopUp2); });

			DisableInputStateBased.Instance.BlockDelayed( InputBlockTimeOnHide );
		}
    }
}
