/*
 * Returns to the previous UI screen through UIStateManager.ShowPrevious on every frame in which
 * the focused menu's cancel input was pressed.
 */
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Utilities
{
    public class BackToPreviousUIState : MonoBehaviour
    {
        private void Update()
        {
            if (InputHandler.Instance.FocusedMenuInputActions.CancelWasPressed)
            {
                UIStateManager.ShowPrevious();
            }
        }
    }
}
