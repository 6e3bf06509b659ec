/*
 * On each enable, if the profile has an upgrade waiting to be chosen, this opens the new-upgrade
 * rewards screen from the map after a 0.25 second delay.
 */
using Branevia.UI.MVVM;
using Branevia.Util;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class ScreenMapViewModel : UI.MVVM.ViewModel
    {
        void OnEnable()
        {
            OpenUpgradeSelection();
        }

        private void OpenUpgradeSelection()
        {
            if (UserProfilePersistence.Instance.UserProfile.HasPendingUpgrade)
            {
                EventProxy.InvokeLater(0.25f, UIStateManager.ShowRewardsNewUpgradeFromMap, false);
            }
        }
    }
}
