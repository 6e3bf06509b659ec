/*
 * Lists the titles a race's play can earn, explicitly numbered 1 to 12 after None at 0, so
 * reordering keeps every number.
 */
namespace Branevia.HorizonChase.Model.Game
{
    public enum EGameplayTitle
    {
        None = 0,
        BlindDriver = 1,
        WhichWay = 2,
        RearEnder = 3,
        Pusher = 4,
        Greedy = 5,
        NitroSaver = 6,
        FuelSaver = 7,
        Hyperspeed = 8,
        FailedNitro = 9,
        Cautious = 10,
        Unfriendly = 11,
        Tourist = 12
    }
}
