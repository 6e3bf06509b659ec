/*
 * Each frame copies the color of the CopyFrom graphic onto this object's Graphic, which is fetched
 * on first use.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class GraphicColorCopier : MonoBehaviour
{
	public Graphic CopyFrom;

	private Graphic _graphic;

	void Update()
	{
		if (_graphic == null)
			_graphic = GetComponent<Graphic>();

		if (CopyFrom != null && _graphic != null)
		{
			_graphic.color = CopyFrom.color;
		}
	}
}
