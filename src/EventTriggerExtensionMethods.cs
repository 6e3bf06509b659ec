/*
 * Extension methods that clear, add and remove EventTrigger entries by event type. Each action is
 * passed through Encapsulate<BaseEventData>() before it is added or removed as a listener, and
 * every method does nothing when the trigger is null.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Branevia.Utilities.Extensions;


public static class EventTriggerExtensionMethods
{
	public static void ClearTriggers (this EventTrigger p_trigger, params EventTriggerType[] p_types)
	{
		if (p_trigger != null)
		{
			for (int i = 0; i < p_types.Length; i++)
			{
				p_trigger.triggers.RemoveAll(
					(EventTrigger.Entry a) =>
					{
						// RemoveAll runs the predicate immediately, so the captured loop index
						// still holds the current type.
						return a.eventID == p_types[i];
					});
			}
		}
	}

	public static void AddTrigger(this EventTrigger p_trigger, EventTriggerType p_type, params UnityAction[] p_onTrigger)
	{
		if (p_trigger != null)
		{
			for (int i = 0; i < p_onTrigger.Length; i++)
			{
				if (p_onTrigger[i] != null)
				{
					// Each action gets its own entry, so two actions for one type give two
					// entries.
					EventTrigger.Entry entry = new EventTrigger.Entry();
					entry.eventID = p_type;
					entry.callback.AddListener(p_onTrigger[i].Encapsulate<BaseEventData>());
					p_trigger.triggers.Add(entry);
				}
			}
		}
	}

	public static void RemoveTrigger(this EventTrigger p_trigger, EventTriggerType p_type, params UnityAction[] p_onTrigger)
	{
		if (p_trigger == null)
			return;

		for (int i = 0; i < p_trigger.triggers.Count; i++)
		{
			EventTrigger.Entry eventTrigger = p_trigger.triggers[i];
			if (eventTrigger.eventID != p_type)
				continue;

			for (int j = 0; j < p_onTrigger.Length; j++)
			{
				// Listeners are removed from matching entries, but the entries themselves stay in
				// the triggers list.
				eventTrigger.callback.RemoveListener(p_onTrigger[j].Encapsulate<BaseEventData>());
			}
		}
	}
}
