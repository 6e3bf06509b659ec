/*
 * Runs the bound command on pointer enter, or on pointer exit when OnHoverOut is set, while the
 * object is interactable or has no Selectable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Branevia.UI.MVVM.Bindings.Button
{
    public class HoverBinding : CommandBinding, IPointerEnterHandler, IPointerExitHandler
	{
        /// <summary>
        /// This one flag picks a single edge, so the binding fires on enter or on exit, never on
        /// both.
        /// </summary>
        public bool OnHoverOut = false;

		public void OnPointerEnter(PointerEventData eventData)
		{
		    if (OnHoverOut)
		    {
		        return;
		    }

			Selectable selectable = GetComponent<Selectable>();

			if(selectable == null || selectable.IsInteractable())
			{
				Invoke();
			}
		}

        public void OnPointerExit(PointerEventData eventData)
		{
		    if (!OnHoverOut)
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
