/*
 * Lists menu actions a player can trigger. None, at 0, is the default.
 */
namespace Branevia.HorizonChase.Input.Model
{
    public enum EMenuAction
    {
        None,
        Submit,
        Cancel
    }
}
