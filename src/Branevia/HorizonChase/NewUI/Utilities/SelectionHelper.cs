/*
 * Selects a UI object in the current EventSystem one frame after the request and sends it a select
 * event. Static state, shared by all callers, keeps at most one request pending.
 */
using Branevia.Util;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Branevia.HorizonChase.NewUI.Utilities
{
	public static class SelectionHelper
	{
		private static GameObject _lastTarget;
		private static Coroutine _lastCoroutine;

		public static void Select(GameObject targetObject)
		{
			if (EventSystem.current == null)
				return;

			// If a request for the same target is pending, this call is ignored; a pending request
			// for another target is cancelled.
			if (_lastCoroutine != null)
			{
				if (_lastTarget != targetObject)
					EventProxy.StopCoroutine(_lastCoroutine);
				else
					return;
			}

			if (EventSystem.current.alreadySelecting)
				return;

			// The current selection is cleared at once; a null target stops here and leaves
			// nothing selected.
			EventSystem.current.SetSelectedGameObject(null);

			if (targetObject == null)
			{
				_lastCoroutine = null;
				return;
			}

			_lastTarget = targetObject;
			_lastCoroutine = EventProxy.InvokeNextFrame(() =>
			{
				// Cleared first so that a later Select is not treated as pending.
				_lastCoroutine = null;

				if (EventSystem.current == null)
					return;

				var data = new BaseEventData(EventSystem.current);
				EventSystem.current.SetSelectedGameObject(targetObject);

				ExecuteEvents.Execute(targetObject, data, ExecuteEvents.selectHandler);	// calls OnSelect function in targetObject

				var toggleGroup = targetObject.GetComponent<NavigableStateToggleGroup>();	// custom behaviour
                if (toggleGroup !=  null)
                {
                    toggleGroup.OnSelect(data);
                }
			});
		}
	}
}
