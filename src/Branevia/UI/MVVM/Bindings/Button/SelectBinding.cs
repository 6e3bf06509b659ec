/*
 * Runs the bound command when the object is selected, or when it is deselected if onDeselect is
 * set. It is skipped while a Selectable on the object is not interactable.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Branevia.UI.MVVM.Bindings.Button
{
	public class SelectBinding : CommandBinding, ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// Selects whether the command fires on select or on deselect; it never fires on both.
        /// </summary>
        public bool onDeselect = false;

        public void OnSelect(BaseEventData eventData)
        {
            if (onDeselect)
            {
                return;
            }

            Selectable selectable = GetComponent<Selectable>();

            if (selectable == null || selectable.IsInteractable())
            {
                Invoke();
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            if (!onDeselect)
            {
                return;
            }

            Selectable selectable = GetComponent<Selectable>();

            if (selectable == null || selectable.IsInteractable())
            {
                Invoke();
            }
        }
    }
}
