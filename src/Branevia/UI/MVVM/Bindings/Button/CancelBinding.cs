/*
 * Runs the bound command on a cancel event when the object is interactable or has no Selectable.
 * Invoke is handed to EventProxy.InvokeNextFrame instead of being called inside the event.
 */
using Branevia.Util;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Branevia.UI.MVVM.Bindings.Button
{
    public class CancelBinding : CommandBinding, ICancelHandler
    {
        public void OnCancel(BaseEventData eventData)
        {
            Selectable selectable = GetComponent<Selectable>();

            if (selectable == null || selectable.IsInteractable())
            {
                EventProxy.InvokeNextFrame(Invoke);
            }
        }
    }
}
