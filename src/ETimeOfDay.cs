/// <summary>
/// Gives the time of day for a race: Day, Sunset or Night.
/// </summary>
public enum ETimeOfDay
{
	Day,
	Sunset,
	Night,
}
