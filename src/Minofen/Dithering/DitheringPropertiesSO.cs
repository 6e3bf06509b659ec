/*
 * Enums naming three dithering pattern kinds and four line directions.
 */
using UnityEngine;

namespace Minofen.Dithering
{
	public enum LineDirection
	{
		Vertical,
		Horizontal,
		Slope45,
		Slope135,
	}

	public enum PatternType
	{
		Noise,
		Dots,
		Lines,
	}
}
