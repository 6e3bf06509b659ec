/*
 * Unlock popup that ignores confirm for three seconds after `Start` and then runs the submit
 * callback.
 */
using System.Collections;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.UI.MVVM;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class PopupUnlockEventSpecial : PopupBaseViewModel
    {
        private bool _canContinue;

        private IEnumerator Start()
        {
            _canContinue = false;
            // The wait uses scaled time, so a timeScale of zero keeps confirm locked.
            yield return new WaitForSeconds(3);
            _canContinue = true;
        }

        public override void Confirm()
        {
            if(!_canContinue)
                return;

            ActionSubmit.SafeCall();
        }
    }
}
