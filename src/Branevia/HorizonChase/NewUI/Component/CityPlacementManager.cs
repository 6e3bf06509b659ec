/*
 * Spawns a city marker view for every configured slot on the standard campaign map and on the
 * rookie map, and pairs each view with the city item that feeds it. Start runs as a coroutine that
 * builds the campaign views first, then the rookie views, which it builds only when the rookie
 * campaign data has the expected type. When the UI is about to enter CAMPAIGN_TRANSITION, the
 * selected game mode decides which set is shown and refreshed, and the other set is hidden. The
 * singleton Instance and the static FinalCityViewModel let other code reach this manager and the
 * last campaign city's view.
 */
using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.UI.Base;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Component
{
    public class CityPlacementManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so whichever instance woke last is the one returned.
        /// </summary>
        public static CityPlacementManager Instance;
        public GameObject Template;
        public GameObject TemplateFinal;
        public GameObject TemplateRookie;

        /// <summary>
        /// Each entry groups the city slots of one cup, and each slot's Parent transform name
        /// doubles as the city item id used to look up its data.
        /// </summary>
        public List<CupCities> CampaignCitiesList = new List<CupCities>();
        public List<CupCities> RookieModeCitiesList = new List<CupCities>();

        /// <summary>
        /// Filled once in Start, then iterated to refresh or toggle the campaign views, so the
        /// views only exist after Start has run.
        /// </summary>
        private readonly Dictionary<CityViewModel, com.branevia.retroracers.model.item.game.city.City>
            _campaignCityViewDictionary =
                new Dictionary<CityViewModel, com.branevia.retroracers.model.item.game.city.City>();

        private readonly Dictionary<CityViewModel, com.branevia.retroracers.model.item.game.city.City>
            _rookieModeCityViewDictionary =
                new Dictionary<CityViewModel, com.branevia.retroracers.model.item.game.city.City>();

        /// <summary>
        /// Holds only rookie cities, keyed by item id, and is the sole source for GetCityViewModel.
        /// </summary>
        private readonly Dictionary<string, CityViewModel> _rookieIdViewModelDictionary =
            new Dictionary<string, CityViewModel>();

        /// <summary>
        /// Static, so it keeps the last assigned view across instances until Start runs again.
        /// </summary>
        public static CityViewModel FinalCityViewModel;

        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            // Subscribing here relies on UIManager.Instance already existing when this component
            // is enabled.
            UIManager.Instance.OnBeforeViewStateChange += InstanceOnBeforeViewStateChange;
        }

        private void OnDisable()
        {
            UIManager.Instance.OnBeforeViewStateChange -= InstanceOnBeforeViewStateChange;
        }

        private IEnumerator Start()
        {
            for (var i = 0; i < CampaignCitiesList.Count; i++)
            {
                for (var j = 0; j < CampaignCitiesList[i].CityList.Count; j++)
                {
                    var cityData = CampaignCitiesList[i].CityList[j];
                    // The item is looked up by the slot transform's name, so scene object names
                    // must equal city item ids.
                    var data = GameItemContainer.Instance.GetGameItem<com.branevia.retroracers.model.item.game.city.City>(
                        cityData.Parent.name);
                    var prefab = data.IsFinalCity ? TemplateFinal : Template;
                    // The view is parented directly to the slot transform, and the three resets
                    // below make it sit exactly on the slot whatever the prefab's stored transform
                    // is.
                    var viewModel = Instantiate(prefab, cityData.Parent).GetComponent<CityViewModel>();
                    viewModel.transform.localScale = Vector3.one;
                    viewModel.transform.localPosition = Vector3.zero;
                    viewModel.transform.localRotation = Quaternion.identity;
                    viewModel.CityId = cityData.Parent.name;
                    // Index restarts at 0 for each cup, e.g. the third city of the second cup gets
                    // Index 2, not its position across all cups.
                    viewModel.Index = j;
                    viewModel.Name.Value = data.ItemName;
                    viewModel.gameObject.SetActive(true);
                    _campaignCityViewDictionary.Add(viewModel, data);

                    // If several views match LastCity, the last one visited keeps the static
                    // reference.
                    if (viewModel.CityId == GameItemContainer.Instance.LastCity)
                    {
                        FinalCityViewModel = viewModel;
                    }
                }
            }


            // The as-cast yields null for any other data type, and then yield break ends the
            // coroutine with only the campaign views built.
            var extraData = ExtraCampaign.RookieModeCampaign.Data as RookieExtraCampaignData;

            if (extraData == null)
            {
                yield break;
            }


            for (var i = 0; i < RookieModeCitiesList.Count; i++)
            {
                for (var j = 0; j < RookieModeCitiesList[i].CityList.Count; j++)
                {
                    var cityData = RookieModeCitiesList[i].CityList[j];
                    // Rookie city data comes from the extra campaign's own city list, matched by
                    // ItemId against the slot name, not from GameItemContainer.
                    var data = extraData.CampaignCities.Find(x => x.ItemId == cityData.Parent.name);
                    var prefab = TemplateRookie;
                    var viewModel = Instantiate(prefab, cityData.Parent).GetComponent<CityViewModel>();
                    viewModel.transform.localScale = Vector3.one;
                    viewModel.transform.localPosition = Vector3.zero;
                    viewModel.transform.localRotation = Quaternion.identity;
                    viewModel.CityId = cityData.Parent.name;
                    viewModel.Index = j;
                    viewModel.Name.Value = data.ItemName;
                    viewModel.gameObject.SetActive(true);
                    _rookieModeCityViewDictionary.Add(viewModel, data);
                    // Dictionary.Add throws if two rookie slots share a name, which would stop the
                    // coroutine partway through building.
                    _rookieIdViewModelDictionary.Add(data.ItemId, viewModel);
                }
            }
        }


        private void UpdateCampaignCityView()
        {
            // The empty check covers a transition that arrives before Start has filled the
            // dictionary.
            if (_campaignCityViewDictionary.Count == 0)
            {
                return;
            }

            foreach (var pair in _campaignCityViewDictionary)
            {
                // Setup is applied again on every entry into the campaign transition, using the
                // same item paired at creation.
                pair.Key.SetupCity(pair.Value);
            }
        }

        private void UpdateRookCampaignCityView()
        {
            if (_rookieModeCityViewDictionary.Count == 0)
            {
                return;
            }

            foreach (var pair in _rookieModeCityViewDictionary)
            {
                pair.Key.SetupRookieCity(pair.Value);
            }
        }

        private void ToggleCampaignCities(bool toggle)
        {
            foreach (var pair in _campaignCityViewDictionary)
            {
                pair.Key.gameObject.SetActive(toggle);
            }
        }

        private void ToggleRookieCities(bool toggle)
        {
            foreach (var pair in _rookieModeCityViewDictionary)
            {
                pair.Key.gameObject.SetActive(toggle);
            }
        }


        private void InstanceOnBeforeViewStateChange(string current, string next, int layer, object arg4)
        {
            // Only the target state is checked, so this runs however CAMPAIGN_TRANSITION is
            // reached.
            if (next == "CAMPAIGN_TRANSITION")
            {
                // Every mode other than ExtraCampaign gets the standard campaign cities, and the
                // other set is hidden before the shown set is refreshed.
                if (StaticData.SelectedGameMode != Model.Game.EGameMode.ExtraCampaign)
                {
                    ToggleRookieCities(false);
                    ToggleCampaignCities(true);
                    UpdateCampaignCityView();
                }
                else
                {
                    ToggleRookieCities(true);
                    ToggleCampaignCities(false);
                    UpdateRookCampaignCityView();
                }
            }
        }

        public CityViewModel GetCityViewModel(string cityItemId)
        {
            // Indexing throws KeyNotFoundException for an unknown id, and only rookie city ids are
            // ever registered.
            return _rookieIdViewModelDictionary[cityItemId];
        }

        /// <summary>
        /// Serializable so cups and their city slots can be edited in the Inspector.
        /// </summary>
        [System.Serializable]
        public class CupCities
        {
            public string Name;
            public List<CityData> CityList = new List<CityData>();
        }

        [System.Serializable]
        public class CityData
        {
            public Transform Parent;
        }
    }
}
