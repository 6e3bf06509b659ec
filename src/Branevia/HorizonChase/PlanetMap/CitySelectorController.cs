/*
 * Drives gamepad selection of the cities of one cup on the planet map. HandleCupSelection rebuilds
 * the list of CityViewModel objects and GlobeCupAngle navigation helpers from the scene hierarchy.
 * Update turns shoulder buttons, the D-pad and the analog stick into a city index, which
 * SelectCity hands to the EventSystem. A remembered index survives trips to other screens: view
 * state changes and the closing of UI layer 1 start coroutines that reselect a city after a delay,
 * using either the stored index or the bonus city. Awake publishes the component through the
 * static Instance field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.HorizonChase.Data;
using Branevia.UI.Base;
using com.branevia.retroracers.model.item.game.city;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Branevia.HorizonChase.PlanetMap
{
    public class CitySelectorController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; with several instances, the last one to wake is stored.
        /// </summary>
        public static CitySelectorController Instance;
        
        public WorldAnimationViewModel TargetViewModel;
        public CupSelectorController CupSelector;

        public List<Transform> CityParents;
        /// <summary>
        /// Filled by HandleCupSelection; it keeps its earlier value when the scanned cup has no
        /// bonus city.
        /// </summary>
        public CityViewModel CurrentBonusCity;
        
        public Action OnCitySelected;

        private List<CityViewModel> _cityList = new List<CityViewModel>();
        /// <summary>
        /// Read with the same _cityIndex as _cityList, so its entries are expected to line up city
        /// by city; Update bounds-checks it separately.
        /// </summary>
        private List<GlobeCupAngle> _cityAngleControlList = new List<GlobeCupAngle>();

        /// <summary>
        /// Index stored by SetNextCityToSelect and consumed by the reselect coroutines while
        /// _loadFromSaved is true.
        /// </summary>
        private int _cityToSelect;
        private int _rookieCityToSelect;
        private bool _loadFromSaved;
        private int _cityIndex;

        private Vector2 _controllerInput;

        /// <summary>
        /// Latch that lets one push of the analog stick make one selection; it clears once the
        /// stick returns under the 0.2 dead zone.
        /// </summary>
        private bool _moved;

        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            // Each subscription here is removed in OnDisable, and the two must stay paired so a
            // disabled controller gets no callbacks.
            UIStateManager.OnAfterDisableLayer += UIStateManagerOnAfterDisableLayer;
            UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
        }

        private void OnAfterViewStateChange(string from, string to, int arg3, object arg4)
        {
            // On return to a cup screen from track or car selection, the current index is saved
            // before SelectFirstCityDelayed resets _cityIndex to 0, so the saved city is restored
            // after the delay.
            if ((from == "TRACK_SELECTION" && to == "CAMPAIGN_CUP")
                || (from == "CAR_SELECTION" && to == "ROOKIE_CAMPAIGN_CUP"))
            {
                SetNextCityToSelect(_cityIndex);
                StartCoroutine(SelectFirstCityDelayed());
            }
        }

        private void OnDisable()
        {
            UIStateManager.OnAfterDisableLayer -= UIStateManagerOnAfterDisableLayer;
            UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
        }

        public void OnSelect()
        {
        }

        public void OnBack()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            
            // With a city open, Back closes it and reselects the same city; otherwise it leaves
            // the cup through CupSelector's zoom-out coroutine.
            if (GlobeState.Instance.HasCitySelected)
            {
                ToggleOffCity(_cityIndex);
                SelectCity(_cityIndex);
            }
            else
            {
                StartCoroutine(CupSelector.ZoomOut());
            }
        }

        private void Update()
        {
            // Navigation only runs on the base UI layer, inside a cup with no city open, no unlock
            // event playing and input not blocked.
            if (UIStateManager.GetTopActiveLayer() != 0)
                return;

            if (CampaignProgressController.IsPlayingUnlockEvent)
                return;
            
            if (!GlobeState.Instance.InsideCup)
            {
                return;
            }

            if (GlobeState.Instance.HasCitySelected)
            {
                return;
            }

            if (InputHandler.IsInputBlocked || UIStateManager.GetTopActiveLayer() > 0)
                return;

            var inputs = InputHandler.Instance.FocusedMenuInputActions;
            
            if (inputs == null)
                return;
            
            _controllerInput = inputs.AnalogMovement;

            bool isRight = inputs.DigitalRight.WasPressed;
            bool isUp = inputs.DigitalUp.WasPressed;
            bool isDown = inputs.DigitalDown.WasPressed;
            bool isLeft = inputs.DigitalLeft.WasPressed;

            bool isL1 = inputs.LeftShoulder.WasPressed;
            bool isR1 = inputs.RightShoulder.WasPressed;

            // Both shoulders pressed in one frame step back and then forward, ending on the
            // starting index unless it sat at an end.
            if (isL1)
            {
                PreviousCity();
            }

            if (isR1)
            {
                NextCity();
            }

            // D-pad targets come from the GlobeCupAngle at the current index. When several
            // directions are pressed, Left wins over Right, then Up, then Down.
            if (_cityIndex < _cityAngleControlList.Count)
            {
                var dpad = _cityAngleControlList[_cityIndex].DPadTargets;
                
                Transform selected = null;
                
                if (isLeft)
                {
                    selected = dpad.Left;
                }
                else if (isRight)
                {
                    selected = dpad.Right;
                }
                else if (isUp)
                {
                    selected = dpad.Up;
                }
                else if (isDown)
                {
                    selected = dpad.Down;
                }

                if (selected != null)
                {
                    SelectCityByName(selected.name);
                }
            }
            
            // Magnitudes under 0.2 re-arm the latch; exactly 0.2 neither re-arms nor selects.
            if (_controllerInput.magnitude < 0.2f)
            {
                _moved = false;
            }

            if (_controllerInput.magnitude > 0.2f)
            {
                if (!_moved && _cityIndex < _cityAngleControlList.Count)
                {
                    // This uses the same bounds check as above, since it needs a
                    // GlobeCupAngle at _cityIndex.
                    var currentCity = _cityAngleControlList[_cityIndex].GetSelectedCityOnDemand();
                    SelectCityByName(currentCity.name);
                }

                _moved = true;
            }
        }

        private void NextCity()
        {
            // Clamped, not wrapped: with four cities, index 3 stays 3. Expects a non-empty
            // _cityList, since an empty one would give -1.
            _cityIndex++;
            if (_cityIndex > _cityList.Count - 1)
            {
                _cityIndex = _cityList.Count - 1;
            }

            SelectCity(_cityIndex);
        }

        private void PreviousCity()
        {
            _cityIndex--;
            if (_cityIndex < 0)
            {
                _cityIndex = 0;
            }

            SelectCity(_cityIndex);
        }

        private void SelectCityByName(string cityName)
        {
            // Matches the name against each city's parent object. The first match ends the search,
            // and no match leaves the selection unchanged.
            for (int i = 0; i < _cityList.Count; i++)
            {
                var city = _cityList[i];
                if (city.transform.parent.name == cityName)
                {
                    SelectCity(i);
                    return;
                }
            }
        }
        
        private void SelectCityByViewModel(CityViewModel viewModel)
        {
            // Does not stop at the first match, so each matching entry is selected in turn.
            for (var i = 0; i < _cityList.Count; i++)
            {
                var city = _cityList[i];
                if (city == viewModel)
                {
                    SelectCity(i);
                }
            }
        }

        private void SelectCity(int index)
        {
            // The index is stored even when the early return below skips the selection, so
            // OnCitySelected fires only when the EventSystem's selected object actually changes.
            _cityIndex = index;

            var current = EventSystem.current.currentSelectedGameObject;
            
            if (current != null && current == _cityList[index].gameObject)
                return;
            
            _cityList[index].Select();

            OnCitySelected.SafeCall();
        }

        public void ToggleCity(int index, bool toggle)
        {
            _cityList[index].OnToggle(toggle);
        }

        private void ToggleOffCity(int index)
        {
            _cityList[index].ToggleOff();
        }

        private void DeselectAll()
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        public void SetCurrentBonusAsSeen()
        {
            // Requires CurrentBonusCity to be set by HandleCupSelection and a City whose RacesIds
            // has at least one entry; only the first race is marked.
            City city = GameItemContainer.Instance.GetGameItem<City>(CurrentBonusCity.CityId);
            
            UserProfilePersistence.Instance.GetPlayerRace(city.RacesIds[0]).SetUnlockAnimationAsSeen();
            UserProfilePersistence.Instance.GetPlayerRace(city.RacesIds[0]).SetUnlockNotificationAsSeen();
        }

        public void UnlockCurrentBonus()
        {
            CurrentBonusCity.LockedCity.Value = false;
        }

        public void HandleCupSelection(int cupId, bool selectFirstCity = true)
        {
            // Fresh lists replace the old ones, so indices from the previous cup no longer apply.
            _cityList = new List<CityViewModel>();
            _cityAngleControlList = new List<GlobeCupAngle>();
            
            Transform cities = CityParents[cupId].transform.Find("cities");
            // The rookie extra campaign reads its cities from the sibling "cities_rookie" group
            // instead.
            if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign &&
                ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign)
            {
                cities = CityParents[cupId].transform.Find("cities_rookie");
            }
            // Cities are grandchildren of the group: each child is a container whose own children
            // may carry a CityViewModel, a GlobeCupAngle or both. Each city found is made
            // interactable, and when several are bonus cities, the last one scanned is kept.
            for (int j = 0; j < cities.childCount; j++)
            {
                for (int i = 0; i < cities.GetChild(j).childCount; i++)
                {
                    if (cities.GetChild(j).GetChild(i).GetComponent<CityViewModel>() != null)
                    {
                        _cityList.Add(cities.GetChild(j).GetChild(i).GetComponent<CityViewModel>());
                        cities.GetChild(j).GetChild(i).GetComponent<Selectable>().interactable = true;
                        
                        if (cities.GetChild(j).GetChild(i).GetComponent<CityViewModel>().IsBonus)
                        {
                            CurrentBonusCity = cities.GetChild(j).GetChild(i).GetComponent<CityViewModel>();
                        }
                    }

                    if (cities.GetChild(j).GetChild(i).GetComponent<GlobeCupAngle>() != null)
                    {
                        _cityAngleControlList.Add(cities.GetChild(j).GetChild(i).GetComponent<GlobeCupAngle>());
                    }
                }
            }
            
            if (selectFirstCity)
            StartCoroutine(SelectFirstCityDelayed());
        }

        private IEnumerator SelectFirstCityDelayed()
        {
            // Reset before the wait, which is why OnAfterViewStateChange saves the index first.
            _cityIndex = 0;
            
            // WaitForSeconds uses scaled time, so a zero time scale holds the selection back.
            yield return new WaitForSeconds(0.3f);

            // Leaving early keeps _loadFromSaved set, so a later coroutine can still use the saved
            // index.
            if (CampaignProgressController.IsPlayingUnlockEvent)
                yield break;
            if (RookieProgressController.GetInstance().PlayingEvent)
                yield break;
            
            // Clearing the EventSystem selection first keeps SelectCity from skipping a city that
            // is already selected.
            DeselectAll();
            if (_loadFromSaved)
            {
                SelectCity(_cityToSelect);
                SelectCity(_rookieCityToSelect);
                _loadFromSaved = false;
            }
            else
            {
                SelectCity(0);
            }
        }
        
        private IEnumerator SelectCityAfterUnlock()
        {
            // The event type is captured before waiting for the end of the frame; the checks after
            // the wait use this captured value.
            var currentEventType = CampaignProgressController.Instance.GetCurrentEventType();
            
            yield return new WaitForEndOfFrame();

            if (CampaignProgressController.IsPlayingUnlockEvent)
                yield break;
            if (RookieProgressController.GetInstance().PlayingEvent)
                yield break;
            
            // A bonus unlock focuses the bonus city. A pop-up-only bonus returns to the saved
            // index but leaves _loadFromSaved set. Otherwise the saved index is used once, or else
            // the first city.
            if (currentEventType == typeof(CampaignProgressController.BonusUnlock))
            {
                SelectCityByViewModel(CurrentBonusCity);
            }
            else if (currentEventType == typeof(CampaignProgressController.BonusUnlockPopUpOnly))
            {
                SelectCity(_cityToSelect);
            }
            else if (_loadFromSaved)
            {
                SelectCity(_cityToSelect);
                _loadFromSaved = false;
            }
            else
            {
                SelectCity(0);
            }
        }

        public void TrySelectCityAfterUnlock()
        {
            StartCoroutine(SelectCityAfterUnlock());
        }

        public void SetNextCityToSelect(int cityIndex)
        {
            // The normal and rookie slots take the same index, and the flag makes the next
            // reselect coroutine use it.
            _cityToSelect = cityIndex;
            _rookieCityToSelect = cityIndex;
            _loadFromSaved = true;
        }

        private void UIStateManagerOnAfterDisableLayer(int layerIndex)
        {
            // Only layer 1 closing over a cup screen triggers reselection.
            if (layerIndex != 1)
                return;
            
            if (UIStateManager.IsStateActive("CAMPAIGN_CUP") || UIStateManager.IsStateActive("ROOKIE_CAMPAIGN_CUP"))
            {
                StartCoroutine(SelectCityAfterUnlock());
            }
        }
    }
}
