using UnityEngine;

namespace Minofen.Dithering
{
	/// <summary>
	/// A dither pattern asset used by the Stylizer.
	/// </summary>
	public class Pattern : ScriptableObject
	{
	}
}
