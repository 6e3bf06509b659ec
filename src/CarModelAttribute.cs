using UnityEngine;

/// <summary>
/// Attribute for CarModel comboBox in the inspector
/// </summary>
public class CarModelAttribute : PropertyAttribute 
{
	public CarModelDataList CarList;

	/// <summary>
	/// Reads the data list singleton when the attribute is created.
	/// </summary>
	public CarModelAttribute()
	{
		CarList = CarModelDataList.Instance;
	}
}
