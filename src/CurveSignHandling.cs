/// <summary>
/// Which side of a curve its signs stand on.
/// </summary>
public enum CurveSignHandling
{
    Outside,
    Inside,
    Both
}
