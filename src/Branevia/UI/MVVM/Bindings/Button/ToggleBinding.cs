/*
 * Writes a bound bool, optionally inverted, to the Toggle on the same object; non-bool values and
 * a missing Toggle are ignored.
 */
using Branevia.UI.MVVM.Attributes;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.UI.MVVM.Bindings.Button
{
	[BindingTypes(typeof(bool))]
	public class ToggleBinding : Binding
	{
        [SerializeField]
        [UsedImplicitly]
	    private bool _inverse;

		protected override void SetValue(object val)
		{
		    if (!(val is bool))
		    {
		        return;
		    }
			Toggle toggle = GetComponent<Toggle>();
			if(toggle != null)
			{
			    bool toggleValue = System.Convert.ToBoolean(val);
				// Assigning isOn runs the Toggle's value-changed handlers when the state actually
				// changes.
				toggle.isOn = _inverse ? !toggleValue : toggleValue;
			}
		}
	}
}
