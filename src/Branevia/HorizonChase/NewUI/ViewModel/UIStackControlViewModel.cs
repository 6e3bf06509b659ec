/*
 * Gives UI elements one command that logs the attempt and asks UIStateManager to go back to the
 * previous UI state.
 */
using UnityEngine;
using Branevia.UI.MVVM;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class UIStackControlViewModel : Branevia.UI.MVVM.ViewModel
    {
        public UIStackControlViewModel() { }

        public void PreviousState()
        {
            Debug.Log("[UIStackControlViewModel] Trying to Reach Previous UI State");

            UIStateManager.ShowPrevious();
        }
    }
}
