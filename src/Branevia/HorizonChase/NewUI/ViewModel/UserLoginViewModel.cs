using Branevia.UI.MVVM;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    /// <summary>
    /// The local multiplayer login screen (state USER_LOGIN).
    /// </summary>
    public class UserLoginViewModel : SingletonViewModel<UserLoginViewModel>
    {
        /// <summary>
        /// Set when the screen is reopened because a logged-in player's device changed.
        /// </summary>
        public bool IsReconfiguration { get; set; }
    }
}
