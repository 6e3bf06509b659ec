/// <summary>
/// Lists the upgradeable car stats, with None (0) before the nine real upgrade kinds.
/// </summary>
public enum UpgradeType
{
    None,
    MaxSpeed,
    CarAcceleration,
    Steering,
    NitroMaxSpeed,
    MaxSpeedWithNitro,
    NitroAcceleration,
    NitroDuration,
    NitroUses,
    MaxFuel
}
