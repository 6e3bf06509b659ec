/*
 * Holds one player slot's state for a display line; callers set the fields directly, then call
 * ForceUpdate so bound views refresh.
 */
using Branevia.HorizonChase.Model.Game;
using Branevia.UI.MVVM;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    /// <summary>
    /// Player line displayer data
    /// </summary>
    public class PlayerDisplayBinding : BaseModelBinding
    {
        public Input.Model.IInputUser User;

        /// <summary>
        /// Falls back to Blue when no user is assigned to the slot.
        /// </summary>
        public EPlayerColor Color =>
            User != null ? User.Color : EPlayerColor.Blue;

        public string Name;

        public bool isNext;

        public bool isDisconnected;

        public bool isHidden;

        public bool isConnected;

        public void ForceUpdate()
        {
            NotifyChanges();
        }
    }
}
