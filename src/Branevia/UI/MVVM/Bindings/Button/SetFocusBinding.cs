/*
 * Selects its own GameObject from a bound value. A Signal is subscribed so that each dispatch
 * selects it, and a bool selects it once when true, or when false if _inverse is set.
 */
using Branevia.Messaging;
using Branevia.UI.MVVM.Attributes;
using UnityEngine;
using UnityEngine.EventSystems;

using Branevia.HorizonChase.NewUI.Utilities;

namespace Branevia.UI.MVVM.Bindings.Button
{
	[BindingTypes(typeof(bool), typeof(Signal))]
	public class SetFocusBinding : Binding
	{
		[SerializeField]
		private bool _inverse;

		private Signal _signal = null;

		protected override void SetValue(object val)
		{
			// Every value unhooks the old Signal, so a bool value also ends any earlier
			// subscription.
			if(_signal != null)
			{
				_signal.RemoveListener(SetFocus);
			}

			_signal = val as Signal;

			if(_signal != null)
			{
				_signal.AddListener(SetFocus);
			}
			else if(val is bool)
			{
				bool boolVal = (bool)val;

				if(_inverse)
				{
					boolVal = !boolVal;
				}

				if(boolVal)
				{
					SetFocus();
				}
			}
		}

		protected override void OnDestroy()
		{
			if(_signal != null)
			{
				_signal.RemoveListener(SetFocus);
			}

			base.OnDestroy();
		}

		void SetFocus()
		{
			// Skips the request while the EventSystem is already changing selection;
			// EventSystem.current must exist when this runs.
			if(EventSystem.current.alreadySelecting)
			{
				return;
			}

			SelectionHelper.Select(gameObject);
		}
	}
}
