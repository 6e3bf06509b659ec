/*
 * Names where on a controller a haptic effect plays: the centre, a fixed side, or a side relative
 * to the action.
 */
namespace Branevia.HorizonChase.Input
{
    public enum EHapticFeedbackSide
    {
        Center,
        Left,
        Right,
        ActionSide,
        ActionOppositeSide
    }
}
