/*
 * Gives the axis a scrolling component moves along: Horizontal (0) or Vertical (1).
 */
namespace Branevia.HorizonChase.NewUI.Component
{
    public enum EScrollDirection
    {
        Horizontal,
        Vertical
    }
}
