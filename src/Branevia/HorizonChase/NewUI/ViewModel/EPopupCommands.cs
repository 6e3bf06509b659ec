/*
 * Lists popup command sets. None is 0, and the rest count up from 1 to 4.
 */
namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public enum EPopupCommands
    {
        None = 0,
        Confirm,
        ConfirmCancel,
        Quit,
        Back
    }
}
