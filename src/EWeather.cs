/// <summary>
/// Lists track weather kinds. None, at 0, is the default.
/// </summary>
public enum EWeather
{
	None,
	Rain,
	Snow,
	Cloudy,
}
