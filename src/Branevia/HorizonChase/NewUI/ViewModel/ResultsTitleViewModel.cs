/*
 * Sets the results title on enable: the localized current race name in Extra Campaign, and
 * otherwise the localized city and race names of StaticData.Race joined as "City - Race".
 */
using Branevia.UI.MVVM;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    using Data;
    using Model.Game;
    using com.branevia.retroracers.model.item.game.city;
    using com.branevia.retroracers.model.item.game.race;

    public class ResultsTitleViewModel : Branevia.UI.MVVM.ViewModel
    {
        public PropertyBinding<string> CityAndTrackName;

        public ResultsTitleViewModel()
        {
        }

        private void OnEnable()
        {
            if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign) {
                this.CityAndTrackName.Value = TextLocalization.Localize(ExtraCampaignGameModeData.GetInstance().CurrentRace.RaceName);
            }else {
                Race raceData   = StaticData.Race;
                // The city is found by the race's CityId in the game item container, so its
                // localized name can precede the track name.
                City city       = GameItemContainer.Instance.GetGameItem<City>(raceData.CityId);
                string raceName = LocalizationManager.GetRaceName(raceData);
                string cityName = LocalizationManager.GetCityName(city);
                CityAndTrackName.Value = string.Format("{0} - {1}", cityName, raceName);
            }
        }
    }
}
