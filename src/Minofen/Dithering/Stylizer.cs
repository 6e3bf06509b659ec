using UnityEngine;

namespace Minofen.Dithering
{
	/// <summary>
	/// Dithering image effect on a camera; Pattern is the dither pattern it draws with.
	/// </summary>
	public class Stylizer : MonoBehaviour
	{
		public Pattern Pattern;
	}
}
