/*
 * Identifies controller families by spaced values, and both Switch layouts share the 4000 block.
 */
namespace Branevia.HorizonChase.Input.Model
{
    public enum EControllerType
    {
        None = 0,
        Keyboard = 1000,
        Playstation = 2000,
        Xbox = 3000,
        SwitchFull = 4000,
        SwitchJoyCon = 4001
    }
}
