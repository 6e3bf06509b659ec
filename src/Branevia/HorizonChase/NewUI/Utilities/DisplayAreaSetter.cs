/*
 * Shrinks its RectTransform uniformly to 1 minus BorderSize, in edit mode too, and recomputes only
 * when BorderSize changes. For example, 0.05 gives a scale of 0.95, and the -1 starting value
 * forces the first update.
 */
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Utilities
{
	[RequireComponent(typeof(RectTransform))]
	[ExecuteInEditMode]
	public class DisplayAreaSetter : MonoBehaviour
	{
		[Range(0f, 0.1f)]
		public float BorderSize;
		public float BorderMultiplier = 0.8f;

		private float _lastBorderSize = -1f;

		private void Update()
		{
			if (BorderSize != _lastBorderSize)
			{
				_lastBorderSize = BorderSize;
				transform.localScale = (1f - BorderSize) * Vector3.one;
			}
		}
	}
}
