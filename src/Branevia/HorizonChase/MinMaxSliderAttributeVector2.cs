/*
 * Stores a fixed Min and Max pair, set once in its constructor, for a property drawer to read.
 */
using UnityEngine;

namespace Branevia.HorizonChase
{
	public class MinMaxSliderAttributeVector2 : PropertyAttribute
	{
		public readonly float Max;
		public readonly float Min;

		public MinMaxSliderAttributeVector2(float min, float max)
		{
			this.Min = min;
			this.Max = max;
		}
	}
}
