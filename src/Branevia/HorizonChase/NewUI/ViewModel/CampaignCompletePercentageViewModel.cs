/*
 * On enable, fills the Description binding with localized text picked by the current campaign
 * ending type. It fills the Percentage binding with the formatted completion percentage.
 */
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Data;
using Branevia.UI.MVVM;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
  public class CampaignCompletePercentageViewModel : Branevia.UI.MVVM.ViewModel
  {
    public Branevia.UI.MVVM.ViewModel.PropertyBinding<string> Description;
    public Branevia.UI.MVVM.ViewModel.PropertyBinding<string> Percentage;

    private void OnEnable()
    {
      // Any ending type other than the three listed leaves Description unchanged.
      switch (CampaignEndingManager.CurrentEndingType)
      {
        case CampaignEndingManager.EndingType.Easy:
          Description.Value = TextLocalization.Localize("endgame_world_tour_text");
          break;
        case CampaignEndingManager.EndingType.Medium:
          Description.Value = TextLocalization.Localize("endgame_all_gold_text");
          break;
        case CampaignEndingManager.EndingType.Hard:
          Description.Value = TextLocalization.Localize("endgame_all_super_text");
          break;
      }

      // Without game mode data, Percentage keeps its previous value, while Description has already
      // been set above.
      if (StaticData.GameModeData == null)
      {
        return;
      }

      Percentage.Value = LocalizationManager.GetCompletionPercentage(StaticData.GameModeData.CompletionPercentage);
    }
  }
}
