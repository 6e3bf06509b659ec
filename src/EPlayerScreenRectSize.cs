/// <summary>
/// Gives the share of the screen a player's view takes: full, half, quarter or none.
/// </summary>
public enum EPlayerScreenRectSize
{
    None,
    Full,
    Half,
    Quarter
}
