/*
 * Sets the Selectable's interactable flag from a bound bool, optionally inverted. If the object
 * has a DisableAnimatorWhenNotInteractable, it is given the same final state first.
 */
using Branevia.HorizonChase.NewUI.Component;
using Branevia.UI.MVVM.Attributes;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.UI.MVVM.Bindings.Button
{
	[BindingTypes(typeof(bool))]
	public class InteractiveBinding : Binding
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

			Selectable selectable = GetComponent<Selectable>();
			if(selectable != null)
			{
				bool interactable = System.Convert.ToBoolean(val);
				bool finalInteractable = _inverse ? !interactable : interactable;
				var disableAnim = GetComponent<DisableAnimatorWhenNotInteractable>();
				// Unity's object truth test is false for a missing or destroyed component.
				if ( disableAnim )
				{
					disableAnim.RefreshState( finalInteractable );
				}
				selectable.interactable = finalInteractable;
			}
		}
	}
}
