/*
 * Lists the visual states of a profile button: Normal, Highlighted and Active.
 */
namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public enum EProfileButtonState
    {
        Normal,
        Highlighted,
        Active
    }
}
