/*
 * Runs the bound command on a pointer click when the object is interactable or has no Selectable.
 * It can optionally drop clicks where the pointer moved too far between press and release.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Branevia.UI.MVVM.Bindings.Button
{
    public class ClickBinding : CommandBinding, IPointerClickHandler
	{
        [Tooltip("If the pointer moves significantly after going down, should we ignore the click?")]
        [SerializeField]
        private bool _ignoreIfPointerMoved;

        public void OnPointerClick(PointerEventData eventData)
		{
			Selectable selectable = GetComponent<Selectable>();

			if(selectable == null || selectable.IsInteractable())
			{
                if (_ignoreIfPointerMoved)
                {
                    // The threshold is 3% of screen width: 57.6 px on a 1920 px screen. A move of
                    // (40, 45) gives 3625, more than 57.6 squared (3317.76), so that click is
                    // dropped; comparing squares avoids a square root.
                    float pixelDistance = Screen.width * 0.03f;

                    float dist2 = (eventData.pressPosition - eventData.position).sqrMagnitude;

                    if (dist2 > pixelDistance * pixelDistance)
                    {
                        return;
                    }
                }

                Invoke();
			}
		}
	}
}
