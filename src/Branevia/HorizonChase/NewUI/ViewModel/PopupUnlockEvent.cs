/*
 * Unlock popup whose confirm only runs the submit callback and leaves closing to that callback.
 */
using Branevia.HorizonChase.Model.UI;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.UI.MVVM;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class PopupUnlockEvent : PopupBaseViewModel
    {
        public override void Confirm()
        {
            ActionSubmit.SafeCall();
        }
    }
}
