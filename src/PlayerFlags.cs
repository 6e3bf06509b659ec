/// <summary>
/// Gives one bit per player, 1, 2, 4 and 8, so players can be combined by OR.
/// </summary>
public enum PlayerFlags
{
    PLAYER_1 = 1 << 0,
    PLAYER_2 = 1 << 1,
    PLAYER_3 = 1 << 2,
    PLAYER_4 = 1 << 3
}
