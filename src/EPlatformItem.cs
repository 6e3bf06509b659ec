/// <summary>
/// Platform-specific things named in texts; the lower-case name starts the localisation key.
/// </summary>
public enum EPlatformItem
{
    Controller,
    VibrationFunction,
    Button
}
