/*
 * Applies a bound Color to the Graphic on the same object. If no Graphic is present, Awake logs a
 * warning and later values are ignored.
 */
using UnityEngine;

using Branevia.UI.MVVM.Attributes;

namespace Branevia.UI.MVVM.Bindings.Graphic
{
	[BindingTypes(typeof(Color))]
	public class ColorBinding : Binding
	{
        private UnityEngine.UI.Graphic _graphic;

		protected override void Awake()
		{
			_graphic = GetComponent<UnityEngine.UI.Graphic>();
			if(_graphic == null)
			{
				Debug.LogWarning("Binding has no Graphic component to operate on - will be ignored", this);
			}

			base.Awake();
		}

        protected override void SetValue(object val)
		{
			// Values of any other type, Color32 included, are skipped.
			if(val is Color && _graphic != null)
			{
				_graphic.color = (Color)val;
			}
		}

	}
}
