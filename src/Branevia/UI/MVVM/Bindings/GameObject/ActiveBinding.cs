/*
 * Activates or deactivates its own GameObject from a bound bool, reversed when _inverse is set.
 */
using Branevia.UI.MVVM.Attributes;
using JetBrains.Annotations;
using UnityEngine;

namespace Branevia.UI.MVVM.Bindings.GameObject
{
	[BindingTypes(typeof(bool))]
	public class ActiveBinding : Binding
	{
        [SerializeField]
        [UsedImplicitly]
	    private bool _inverse;

		protected override void SetValue(object val)
		{
		    if (val == null)
		    {
		        return;
		    }
		    // The unbox needs a boxed bool; any other non-null type throws InvalidCastException.
		    bool castVal = (bool) val;
		    gameObject.SetActive(_inverse ? !castVal : castVal);
		}
	}
}
