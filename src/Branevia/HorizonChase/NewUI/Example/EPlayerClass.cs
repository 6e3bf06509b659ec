/*
 * Lists four example classes, explicitly numbered 0 to 3.
 */
namespace Branevia.HorizonChase.NewUI.Example
{
    public enum EPlayerClass
    {
        Warrior = 0,
        Archer = 1,
        BlackMage = 2,
        WhiteMage = 3
    }
}
