/*
 * Lists the bindable driving actions, followed by Pause and Honk. None is 0.
 */
namespace Branevia.HorizonChase.Input.Model
{
    public enum EInputAction
    {
        None,
        Left,
        Right,
        Accelerate,
        Brake,
        Nitro,
        ShiftUp,
        ShiftDown,

        Pause,
        Honk,
    }
}
