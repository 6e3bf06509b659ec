/*
 * Sets an Image's fill amount from a bound float or int, either directly or as a count of steps
 * divided by NumberOfSteps.
 */
using Branevia.UI.MVVM.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.UI.MVVM.Bindings.Graphic
{
	[BindingTypes(typeof(float), typeof(int))]
	public class FillAmountBinding : Binding
	{
		public bool StepBased;
        public int NumberOfSteps;

		protected UnityEngine.UI.Image _image;

		protected override void Awake()
		{
			_image = GetComponent<UnityEngine.UI.Image>();
		    base.Awake();
		}

		protected override void SetValue(object val)
		{
		    if (val == null)
		    {
		        return;
		    }

		    if (_image != null)
			{

				if (!StepBased)
				{
					// Without steps the value is converted to float directly; int and float both work.
					_image.fillAmount = System.Convert.ToSingle( val );
				}
				else
				{
					// Example: NumberOfSteps 4 and a value of 3 give 0.75. With NumberOfSteps at 0
					// or below the divisor is 1, so the raw value is used; the Image clamps the
					// result to 0..1.
					_image.fillAmount = System.Convert.ToSingle( val ) / (NumberOfSteps > 0 ? NumberOfSteps : 1f);
				}
			}
		}
	}
}
