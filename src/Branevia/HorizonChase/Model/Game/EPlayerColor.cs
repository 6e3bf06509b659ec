/*
 * Blue through Pink take 0 to 3. None is -1, outside that range.
 */
namespace Branevia.HorizonChase.Model.Game
{
    public enum EPlayerColor
    {
        Blue = 0,
        Red = 1,
        Green = 2,
        Pink = 3,
        None = -1
    }
}
