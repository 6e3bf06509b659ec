/*
 * Maps a profile button state to two animator booleans on the same game object: "is_highlighted"
 * for states at or above `Highlighted` in the enum's order, and "is_active" only for `Active`.
 */
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
[BindingTypes(typeof(EProfileButtonState))]
public class ProfileButtonBinding : Branevia.UI.MVVM.Binding {

	protected override void SetValue(object obj)
	{
		var value = (EProfileButtonState)obj;
		var animator = GetComponent<Animator>();
		animator.SetBool("is_highlighted", value >= EProfileButtonState.Highlighted);
		animator.SetBool("is_active", value == EProfileButtonState.Active);
	}

}
}
