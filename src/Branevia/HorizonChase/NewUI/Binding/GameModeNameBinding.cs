/*
 * Shows the bound EGameMode value as text by passing the name from
 * LocalizationManager.GetGameModeName to the base text binding.
 */
using Branevia.HorizonChase.Model.Game;
using Branevia.UI.MVVM.Attributes;
using Branevia.UI.MVVM.Bindings.Text;
namespace Branevia.HorizonChase.NewUI.Binding
{
    [BindingTypes(typeof(EGameMode))]
    public class GameModeNameBinding : TextBinding
    {
        public GameModeNameBinding(){}

        protected override void SetValue(object val)
        {
            // The unboxing cast throws if the bound value is null or is not an EGameMode.
            base.SetValue(LocalizationManager.GetGameModeName((EGameMode)val));
        }
    }
}
