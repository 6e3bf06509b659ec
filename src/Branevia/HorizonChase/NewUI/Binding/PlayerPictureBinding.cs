/*
 * Shows the Picture of the bound IInputUser. While enabled, it listens to
 * InputHandler.OnUserDataUpdated and redraws when that event reports the same user object.
 */
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.UI.MVVM.Attributes;
using Branevia.UI.MVVM.Bindings.Graphic;

namespace Branevia.HorizonChase.NewUI.Binding
{
    [BindingTypes(typeof(IInputUser))]
    public class PlayerPictureBinding : ImageBinding
    {
        private IInputUser _currentUser;

        public PlayerPictureBinding(){}

        protected override void OnEnable()
        {
            base.OnEnable();
            
            InputHandler.Instance.OnUserDataUpdated += OnUserDataUpdated;
        }

        private void OnDisable()
        {
            InputHandler.Instance.OnUserDataUpdated -= OnUserDataUpdated;
        }

        private void OnUserDataUpdated(IInputUser inputUser)
        {
            // Compares references, since interfaces cannot overload ==; an update for any other
            // user is ignored.
            if (inputUser == _currentUser)
            {
                base.SetValue(_currentUser.Picture);
            }
        }

        protected override void SetValue(object val)
        {
            // A null or non-IInputUser value clears the tracked user and passes a null picture to
            // the base binding.
            _currentUser = val as IInputUser;
            base.SetValue(_currentUser?.Picture);
        }
    }
}
