/*
 * Runs the bound command on a submit event, deferred through EventProxy.InvokeNextFrame, unless a
 * Selectable on the object reports it is not interactable.
 */
using Branevia.Util;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Branevia.UI.MVVM.Bindings.Button
{
	public class SubmitBinding : CommandBinding, ISubmitHandler
	{
		public void OnSubmit(BaseEventData eventData)
		{
			Selectable selectable = GetComponent<Selectable>();

			if(selectable == null || selectable.IsInteractable())
			{
				EventProxy.InvokeNextFrame(Invoke);
			}
		}
	}
}
