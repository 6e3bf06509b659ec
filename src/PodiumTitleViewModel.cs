/*
 * Sets `IsEndurance` on each enable from the game mode currently selected in `StaticData`.
 */
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.UI.MVVM;
// ReSharper disable CheckNamespace

public class PodiumTitleViewModel : ViewModel
{
    public PropertyBinding<bool> IsEndurance;

    private void OnEnable()
    {
        IsEndurance.Value = StaticData.SelectedGameMode == EGameMode.Endurance;
    }
}
