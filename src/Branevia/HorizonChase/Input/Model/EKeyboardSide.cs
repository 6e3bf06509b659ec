/*
 * Left is 0 and Right is 1. Invalid is explicitly -1, outside both.
 */
namespace Branevia.HorizonChase.Input.Model
{
    public enum EKeyboardSide
    {
        Left,
        Right,
        Invalid = -1,
    }
}
