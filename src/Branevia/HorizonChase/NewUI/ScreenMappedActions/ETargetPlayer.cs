/*
 * FocusedPlayer is 0, so PlayerOne to PlayerFour match their numbers 1 to 4. None is -1.
 */
namespace Branevia.HorizonChase.NewUI.ScreenMappedActions
{
    public enum ETargetPlayer
    {
        None = -1,
        FocusedPlayer = 0,
        PlayerOne = 1,
        PlayerTwo = 2,
        PlayerThree = 3,
        PlayerFour = 4

    }
}
