using System;

/// <summary>
/// Weather and time of day that an environment animation shows, named by the clip's name.
/// The default value is a clear day.
/// </summary>
[Serializable]
public struct RaceConditions
{
    public string Environment;
    public EWeather Weather;
    public ETimeOfDay TimeOfDay;
}
