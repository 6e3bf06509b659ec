public static class SpeedConverterUtils
{
    public enum SpeedUnity
    {
        KilometersPerHour,
        MilesPerHour
    }

    private const float KilometersPerMile = 1.609344f;
    private const float MetersPerSecondToKilometersPerHour = 3.6f;

    public static float ConvertSpeed(SpeedUnity from, SpeedUnity to, float value)
    {
        if (from == to)
            return value;
        // With only two units, any other pair is this one: 100 km/h gives about 62.14 mph.
        return to == SpeedUnity.MilesPerHour ? value / KilometersPerMile : value * KilometersPerMile;
    }

    public static float ConvertMetersPerSecondTo(SpeedUnity unit, float metersPerSecond)
    {
        // Example: 10 m/s is 36 km/h, about 22.37 mph.
        return ConvertSpeed(SpeedUnity.KilometersPerHour, unit, metersPerSecond * MetersPerSecondToKilometersPerHour);
    }
}
