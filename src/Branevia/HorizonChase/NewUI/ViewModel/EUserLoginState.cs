/*
 * Lists the login screen steps. Invalid is -1 and Off is 0, after which members count up from On
 * at 1 to DeleteCancelSelected at 9.
 */
namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public enum EUserLoginState
    {
        Invalid = -1,
        Off = 0,
        On,
        SelectPlayer,
        CreatingNewPlayer,
        PlayerSelected,
        EditSelected,
        DeleteSelected,
        EditPlayer,
        DeleteConfirmSelected,
        DeleteCancelSelected
    }
}
