/// <summary>
/// Gives a fixed set of named platforms. The private constructor means only the six static
/// instances exist, so two values can be compared by reference. The implicit conversion to string
/// returns the instance's Name, or null for a null reference.
/// </summary>
public class Platform
{
    private Platform(string name)
    {
        Name = name;
    }

    public string Name { get; private set; }

    public static implicit operator string(Platform plat) { return plat == null ? null : plat.Name; }

    public static readonly Platform Steam = new Platform("PC_Steam");
    public static readonly Platform Discord = new Platform("PC_Discord");
    public static readonly Platform Epic = new Platform("PC_Epic");
    public static readonly Platform PS4 = new Platform("PS4");
    public static readonly Platform XboxOne = new Platform("XboxOne");
    public static readonly Platform Switch = new Platform("Switch");
}
