using UnityEngine;

/// <summary>
/// Attribute for CarModelData properties, used to make it collapse
/// </summary>
public class CarModelDataAttribute : PropertyAttribute 
{
	/// <summary>
	/// Marker only; it carries no data.
	/// </summary>
	public CarModelDataAttribute()
	{
	}
}
