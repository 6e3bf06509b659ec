/*
 * Holds one podium slot's bound values and fills them from a `PlayerDisplayBinding`, deriving
 * `IsPlayer` from whether a user is attached.
 */
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.Game;
using Branevia.UI.MVVM;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class PodiumPlayerViewModel : Branevia.UI.MVVM.ViewModel
    {
        public PropertyBinding<IInputUser> User; 
        public PropertyBinding<EPlayerColor> Color;
        public PropertyBinding<bool> IsPlayer;
        public PropertyBinding<string> PlayerName;

        public override void SetData(object data)
        {
            // Null data, or data of any other type, returns early and leaves the bindings as they
            // were.
            var model = data as PlayerDisplayBinding;

            if (model == null)
            {
                return;
            }

            Color.Value = model.Color;
            User.Value = model.User;
            // The podium passes a null user for non-player racers, so those slots show `IsPlayer`
            // as false.
            IsPlayer.Value = model.User != null;
            PlayerName.Value = model.Name;
        }
    }
}
