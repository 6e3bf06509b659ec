/*
 * Copies a bound float into the CanvasGroup alpha on the same object. If that component is absent,
 * Awake logs a warning and every later value is ignored.
 */
using Branevia.UI.MVVM.Attributes;
using UnityEngine;

namespace Branevia.HorizonChase.Common.MVVM.Bindings.Canvas
{
	[BindingTypes(typeof(float))]
	public class CanvasGroupAlphaBinding : Branevia.UI.MVVM.Binding
	{
		UnityEngine.CanvasGroup _canvasGroup;

		protected override void Awake()
		{
			_canvasGroup = GetComponent<UnityEngine.CanvasGroup>();
			if(_canvasGroup == null)
			{
				Debug.LogWarning("Binding has no CanvasGroup component to operate on - will be ignored", this);
			}

			base.Awake();
		}

        protected override void SetValue(object val)
		{
			// Boxed ints or doubles fail the is-float test and are ignored.
			if(val is float && _canvasGroup != null)
			{
				_canvasGroup.alpha = (float)val;
			}
		}
	}
}
