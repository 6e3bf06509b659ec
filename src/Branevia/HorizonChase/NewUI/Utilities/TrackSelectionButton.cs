/*
 * Forwards the select, pointer-enter, submit and deselect callbacks of this object to four
 * argument-less UnityEvents, which can be wired in the inspector or from code. The event data is
 * dropped.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Branevia.HorizonChase.NewUI.Utilities
{
    public class TrackSelectionButton : MonoBehaviour, ISelectHandler, IPointerEnterHandler, ISubmitHandler,IDeselectHandler
    {
		public UnityEvent Select = new UnityEvent();
		public UnityEvent PointerEnter = new UnityEvent();
		public UnityEvent Submit = new UnityEvent();
		public UnityEvent Deselect = new UnityEvent();
		
		public void OnSelect(BaseEventData eventData)
		{
			Select.Invoke();
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			PointerEnter.Invoke();
		}

		public void OnSubmit(BaseEventData eventData)
		{
			Submit.Invoke();
		}

		public void OnDeselect(BaseEventData eventData)
		{
			Deselect.Invoke();
		}
    }
}
