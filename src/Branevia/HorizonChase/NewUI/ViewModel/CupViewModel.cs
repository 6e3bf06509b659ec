using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using Branevia.UI.MVVM;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.player.cup;
using Branevia.UI.Base;
using Branevia.HorizonChase.NewUI.Component;
using System.Diagnostics;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    /// <summary>
    /// Cup button on the world map. It shows the player's progress per city as one of four trophy
    /// states and sets a pole colour for the whole cup. It also shows or hides itself to follow the
    /// cup or race selected in tournament and endurance modes.
    /// </summary>
    public class CupViewModel : Branevia.UI.MVVM.ViewModel, ISubmitHandler, ISelectHandler
    {
        #region Fields

        public PropertyBinding<string> CupName;

        public PropertyBinding<int> CupPrice;

        public PropertyBinding<Texture> FlagTexture;

        public PropertyBinding<string> CityName;

        public PropertyBinding<bool> AvailableBinding;

        public PropertyBinding<bool> UnavailableBinding;

        public PropertyBinding<bool> HintBinding;

        public PropertyBinding<bool> HighlightedBinding;

        public PropertyBinding<bool> PressedBinding;

        public PropertyBinding<bool> VisibleBinding;

        /// <summary>
        /// For each of the four cities, UpdateCompletedStatus sets exactly one of the Uncompleted,
        /// Completed, Gold and ProGold flags. The prefixes First to Fourth map to cup.CityIds[0] to
        /// [3].
        /// </summary>
        public PropertyBinding<bool> FirstUncompleted;
        public PropertyBinding<bool> FirstCompleted;
        public PropertyBinding<bool> FirstGold;
        public PropertyBinding<bool> FirstProGold;

        public PropertyBinding<bool> FourthUncompleted;
        public PropertyBinding<bool> FourthCompleted;
        public PropertyBinding<bool> FourthGold;
        public PropertyBinding<bool> FourthProGold;

        public PropertyBinding<bool> SecondUncompleted;
        public PropertyBinding<bool> SecondCompleted;
        public PropertyBinding<bool> SecondGold;
        public PropertyBinding<bool> SecondProGold;

        public PropertyBinding<bool> ThirdUncompleted;
        public PropertyBinding<bool> ThirdCompleted;
        public PropertyBinding<bool> ThirdGold;
        public PropertyBinding<bool> ThirdProGold;

        /// <summary>
        /// Only one pole flag is true after UpdateCompletedStatus. Red means not every city is
        /// completed, blue means all are completed, golden means every city is gold or better, and
        /// pro means every city is pro gold.
        /// </summary>
        public PropertyBinding<bool> RedPole;
        public PropertyBinding<bool> BluePole;
        public PropertyBinding<bool> GoldenPole;
        public PropertyBinding<bool> ProPole;

        public PropertyBinding<bool> IsCampaign;
        public PropertyBinding<bool> IsTournament;
        public PropertyBinding<bool> IsEndurance;
        public PropertyBinding<bool> IsExtraCampaign;

        public PropertyBinding<bool> ShowBonusNotification;

        [NonSerialized]
        public Cup CupItem;

        [NonSerialized]
        public int CupIndex;

        public bool Available;

        public RuntimeAnimatorController DemoAnimController;

        /// <summary>
        /// Caches the mode last applied to the Is* bindings, so they are rewritten only when
        /// StaticData.SelectedGameMode changes.
        /// </summary>
        private EGameMode _lastGameMode;
        /// <summary>
        /// These record the last tournament cup and endurance race that were handled. Visibility is
        /// then recomputed only when the selection changes, not every frame.
        /// </summary>
        private Cup _lastSelectedCup;

        private Race _lastSelectedRace;

        /// <summary>
        /// The caches are keyed by City and shared by every cup view, so one lookup per city serves
        /// all instances. They keep stale results until FlushCaches or ResetPoint clears them after
        /// progress changes.
        /// </summary>
        private static readonly Dictionary<City, bool> _completedAllRacesCache = new Dictionary<City, bool>();
        private static readonly Dictionary<City, bool> _finishedFirstAllRacesCache = new Dictionary<City, bool>();
        private static readonly Dictionary<City, bool> _proOnAllRacesCache = new Dictionary<City, bool>();

        #endregion

        #region mono


        /// <summary>
        /// Pushes the selected game mode into the four mutually exclusive mode bindings.
        /// </summary>
        private void UpdateGameMode()
        {
            _lastGameMode = StaticData.SelectedGameMode;

            IsCampaign.Value = _lastGameMode == EGameMode.Campaign;
            IsTournament.Value = _lastGameMode == EGameMode.Tournament;
            IsEndurance.Value = _lastGameMode == EGameMode.Endurance;
            IsExtraCampaign.Value = _lastGameMode == EGameMode.ExtraCampaign;
        }

        /// <summary>
        /// Swaps the campaign animator to DemoAnimController. It is skipped when the grandparent
        /// object's name contains "01_california" or "Template", and also when there is no child
        /// named "campaign_template" or it has no Animator.
        /// </summary>
        public void ChangeAnimControllerToDemo()
        {
            if(transform.parent.parent.name.Contains("01_california") || transform.parent.parent.name.Contains("Template"))
        {
                return;
            }
                
            Transform campaign = this.transform.Find("campaign_template");
           
                if(campaign != null)
                {
                    Animator component = campaign.GetComponent<Animator>();

                    if(component != null)
                    {
                        component.runtimeAnimatorController = DemoAnimController;
                    }
                }
        }

        private void OnEnable()
        {
            // The mode can change while this object is disabled, and Update does not run then. So
            // the bindings are resynced here before the first frame is drawn.
            if (_lastGameMode != StaticData.SelectedGameMode)
            {
                UpdateGameMode();
            }
            // Unsubscribed in OnDisable, so a disabled or destroyed view never receives state
            // changes from the singleton UIManager.
            UIManager.Instance.OnAfterViewStateChange += InstanceOnOnAfterViewStateChange;
        }



        private void OnDisable()
        {
            UIManager.Instance.OnAfterViewStateChange -= InstanceOnOnAfterViewStateChange;
        }

        private void InstanceOnOnAfterViewStateChange(string @from, string to, int arg3, object arg4)
        {
            // Progress can change between visits to the campaign screens. Entering either of them
            // re-localizes the name and rebuilds the trophy state from fresh data.
            if (to == "CAMPAIGN" || to == "ROOKIE_CAMPAIGN")
            {

                if (CupItem != null)
                {

                    CupName.Value = LocalizationManager.GetPlanetCupLocalized(CupItem.ItemName, CupIndex);

                    ResetPoint();
                }

            }
        }


        /// <summary>
        /// Decides visibility every frame. In TOURNAMENT only the selected cup is shown. In
        /// ENDURANCE only the cup that owns the next race is shown, while the world animation is
        /// showing endurance. Every other state hides the view and forgets the selections.
        /// </summary>
        private void Update()
        {
            if (_lastGameMode != StaticData.SelectedGameMode)
            {
                UpdateGameMode();
            }

            var tournamentData = StaticData.GameModeData as TournamentGameModeData;

            var enduranceData = StaticData.GameModeData as EnduranceGameModeData;

            // CupItem is checked here so that an unset view does not compare as equal to a null
            // SelectedCup.
            if (tournamentData != null && UIStateManager.IsStateActive("TOURNAMENT") && CupItem != null)
            {
                if (_lastSelectedCup != tournamentData.SelectedCup)
                {
                    _lastSelectedCup = tournamentData.SelectedCup;
                    VisibleBinding.Value = _lastSelectedCup == CupItem;
                }
            }
            else if (enduranceData != null && UIStateManager.IsStateActive("ENDURANCE"))
            {
                // The next race is handled once per change. It is deferred until the endurance
                // animation is showing, so a change that arrives earlier is picked up later.
                if (enduranceData.NextRace != null && _lastSelectedRace != enduranceData.NextRace &&
                    WorldAnimationViewModel.Instance.IsShowingEndurance)
                {
                    _lastSelectedRace = enduranceData.NextRace;
                    var cup = GameItemContainer.Instance.GetGameItem<Cup>(_lastSelectedRace.CupId);

                    VisibleBinding.Value = cup == CupItem;

                    if (VisibleBinding.Value)
                    {
                        var city = GameItemContainer.Instance.GetGameItem<City>(_lastSelectedRace.CityId);
                        CityName.Value = LocalizationManager.GetCityName(city);
                    }
                }
                else if (enduranceData.NextRace == null ||
                         (!WorldAnimationViewModel.Instance.IsShowingEndurance && VisibleBinding.Value))
                {
                    VisibleBinding.Value = false;
                }
            }
            else
            {
                VisibleBinding.Value = false;
                // Clearing these means that returning to tournament or endurance counts as a new
                // selection, and visibility is recomputed on the first frame.
                _lastSelectedCup = null;
                _lastSelectedRace = null;
            }
        }

        #endregion

        #region MVVM actions

        public void OnSubmit(BaseEventData eventData)
        {
        }

        /// <summary>
        /// Rebuilds the trophy and pole state for the cup named by the grandparent object, not from
        /// CupItem. The cup must have at least four CityIds, because indices 0 to 3 and the bonus
        /// city at index 3 are read without checks.
        /// </summary>
        public void UpdateCompletedStatus()
        {
            var cupName = transform.parent.parent.name;
            var cup = GameItemContainer.Instance.GetGameItem<Cup>(cupName);

            ShowBonusNotification.Value = HasFirstPlaceInBonus(cup);

            // Each city uses a priority order: pro gold needs first place and pro score in every
            // race; gold needs first place everywhere; completed means every race is passed;
            // otherwise the city is uncompleted.
            FirstProGold.Value = false;
            SecondProGold.Value = false;
            ThirdProGold.Value = false;
            FourthProGold.Value = false;

            FirstUncompleted.Value = (!CompletedAllRaces(cup, 0)) && (!FinishedFirstAllRaces(cup, 0));
            bool completedFirstCity = CompletedAllRaces(cup, 0);
            FirstCompleted.Value = completedFirstCity && !FinishedFirstAllRaces(cup, 0);
            FirstGold.Value = FinishedFirstAllRaces(cup, 0) && !ProOnAllRaces(cup, 0);
            FirstProGold.Value = ProOnAllRaces(cup, 0) && FinishedFirstAllRaces(cup, 0);

            SecondUncompleted.Value = (!CompletedAllRaces(cup, 1)) && (!FinishedFirstAllRaces(cup, 1));
            bool completedSecondCity = CompletedAllRaces(cup, 1);
            SecondCompleted.Value = completedSecondCity && !FinishedFirstAllRaces(cup, 1);
            SecondGold.Value = FinishedFirstAllRaces(cup, 1) && !ProOnAllRaces(cup, 1);
            SecondProGold.Value = ProOnAllRaces(cup, 1) && FinishedFirstAllRaces(cup, 1);

            ThirdUncompleted.Value = (!CompletedAllRaces(cup, 2)) && (!FinishedFirstAllRaces(cup, 2));
            bool completedThirdCity = CompletedAllRaces(cup, 2);
            ThirdCompleted.Value = completedThirdCity && !FinishedFirstAllRaces(cup, 2);
            ThirdGold.Value = FinishedFirstAllRaces(cup, 2) && !ProOnAllRaces(cup, 2);
            ThirdProGold.Value = ProOnAllRaces(cup, 2) && FinishedFirstAllRaces(cup, 2);

            FourthUncompleted.Value = (!CompletedAllRaces(cup, 3)) && (!FinishedFirstAllRaces(cup, 3));
            bool completedFourthCity = CompletedAllRaces(cup, 3);
            FourthCompleted.Value = completedFourthCity && !FinishedFirstAllRaces(cup, 3);
            FourthGold.Value = FinishedFirstAllRaces(cup, 3) && !ProOnAllRaces(cup, 3);
            FourthProGold.Value = ProOnAllRaces(cup, 3) && FinishedFirstAllRaces(cup, 3);

            // In rookie mode there is one race per city. Each race overwrites only the First or
            // Second slot, chosen by index parity: odd indices go to First and even indices go to
            // Second. Rookie mode never sets Gold; a best position of 1 goes straight to ProGold.
            if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign && ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign)
            {
                var campaignData = ExtraCampaignGameModeData.GetLoadedCampaign().Data as RookieExtraCampaignData;
                var citiesInCup = campaignData.GetCitiesForCup(cup.ItemId);

                for (int i = 0; i < citiesInCup.Count; i++)
                {
                    var rookieRaceData = UserProfilePersistence.Instance.UserProfile.GetExtraCampaignSaveData(ExtraCampaignGameModeData.GetLoadedCampaign()).GetRaceData(citiesInCup[i].ExtraCampaignRace.RaceItemId);

                    if (i % 2 != 0)
                    {
                        FirstUncompleted.Value = rookieRaceData.BestPosition == 99;
                        FirstCompleted.Value = rookieRaceData.BestPosition != 99 && rookieRaceData.BestPosition != 1;
                        // These locals replace the regular-campaign results, so the pole is
                        // computed only from the rookie races.
                        completedFirstCity = rookieRaceData.BestPosition != 99;
                        FirstGold.Value = false;
                        FirstProGold.Value = rookieRaceData.BestPosition == 1;
                    }
                    else
                    {
                        SecondUncompleted.Value = rookieRaceData.BestPosition == 99;
                        SecondCompleted.Value = rookieRaceData.BestPosition != 99 && rookieRaceData.BestPosition != 1;
                        completedSecondCity = rookieRaceData.BestPosition != 99;
                        SecondGold.Value = false;
                        SecondProGold.Value = rookieRaceData.BestPosition == 1;             
                    }
                }

                UpdatePoleCompletedStatusRookieMode(completedFirstCity, completedSecondCity);
            }
            else if (completedFirstCity && completedSecondCity && completedThirdCity && completedFourthCity)
            {
                RedPole.Value = false;
                BluePole.Value = true;
                GoldenPole.Value = false;
                ProPole.Value = false;
                
                // Blue is the default once all cities are completed. Pro is checked before golden
                // because pro gold also passes the golden test.
                if (FirstProGold.Value && SecondProGold.Value && ThirdProGold.Value && FourthProGold.Value)
                {
                    RedPole.Value = false;
                    BluePole.Value = false;
                    GoldenPole.Value = false;
                    ProPole.Value = true;
                }
                else if ((FirstGold.Value || FirstProGold.Value) && (SecondGold.Value || SecondProGold.Value) && (ThirdGold.Value || ThirdProGold.Value) && (FourthGold.Value || FourthProGold.Value))
                {
                    RedPole.Value = false;
                    BluePole.Value = false;
                    GoldenPole.Value = true;
                }
            }
            else
            {
                RedPole.Value = true;
                BluePole.Value = false;
                GoldenPole.Value = false;
                ProPole.Value = false;
            }
        }
        
        /// <summary>
        /// Two-city version of the pole rules, used for rookie cups.
        /// </summary>
        private void UpdatePoleCompletedStatusRookieMode(bool firstCompleted, bool secondCompleted)
        {
            if (firstCompleted && secondCompleted)
            {
                RedPole.Value = false;
                BluePole.Value = true;
                GoldenPole.Value = false;
                ProPole.Value = false;

                if (FirstProGold.Value && SecondProGold.Value)
                {
                    RedPole.Value = false;
                    BluePole.Value = false;
                    GoldenPole.Value = false;
                    ProPole.Value = true;
                }
                else if ((FirstGold.Value || FirstProGold.Value) && (SecondGold.Value || SecondProGold.Value))
                {
                    RedPole.Value = false;
                    BluePole.Value = false;
                    GoldenPole.Value = true;
                }
            }
            else
            {
                RedPole.Value = true;
                BluePole.Value = false;
                GoldenPole.Value = false;
                ProPole.Value = false;
            }
        }

        /// <summary>
        /// Memoized check that the predicate holds for every race in the city. A race the player
        /// has no data for counts as failing. A city with no races counts as true. Results stay
        /// cached until the cache is cleared.
        /// </summary>
        private static bool GetCityData(City city, Predicate<com.branevia.retroracers.model.item.player.race.PlayerRace> getData, Dictionary<City, bool> cache)
        {
            bool completed;
            if (cache.TryGetValue(city, out completed))
            {
                return completed;
            }

            completed = true;

            foreach (var raceId in city.RacesIds)
            {
                var raceData = UserProfilePersistence.Instance.GetPlayerRace(raceId);
                if (raceData == null)
                {
                    completed = false;
                    break;
                }
                else
                {
                    if (!getData(raceData))
                    {
                        completed = false;
                        break;
                    }
                }
            }

            cache[city] = completed;

            return completed;
        }

        public static void FlushCaches()
        {
            _completedAllRacesCache.Clear();
            _finishedFirstAllRacesCache.Clear();
            _proOnAllRacesCache.Clear();
        }

        private bool CompletedAllRaces(Cup cup, int cityIndex)
        {
            var city = GameItemContainer.Instance.GetGameItem<City>(cup.CityIds[cityIndex]);
            return GetCityData(city, BaseProgressController<CampaignProgressController>.HasPassedRace, _completedAllRacesCache);
        }

        private bool FinishedFirstAllRaces(Cup cup, int cityIndex)
        {
            var city = GameItemContainer.Instance.GetGameItem<City>(cup.CityIds[cityIndex]);
            return GetCityData(city, playerRace => playerRace.BestPosition == 1, _finishedFirstAllRacesCache);
        }

        private bool ProOnAllRaces(Cup cup, int cityIndex)
        {
            var city = GameItemContainer.Instance.GetGameItem<City>(cup.CityIds[cityIndex]);
            return GetCityData(city, playerRace => playerRace.HasProScore, _proOnAllRacesCache);
        }

        private bool HasFirstPlaceInBonus(Cup cup)
        {
            var bonusCity = GameItemContainer.Instance.GetGameItem<City>(cup.CityIds[3]);

            var raceData = UserProfilePersistence.Instance.GetPlayerRace((bonusCity.RacesIds[0]));
            if (raceData != null)
            {
                return raceData.BestPosition == 0 || raceData.BestPosition > 3;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Clears the shared caches before rebuilding, so progress saved since the last visit is
        /// used. This also affects every other cup view.
        /// </summary>
        private void ResetPoint()
        {

            _completedAllRacesCache.Clear();
            _finishedFirstAllRacesCache.Clear();
            _proOnAllRacesCache.Clear();

            UpdateCompletedStatus();

            return;
        }

        #endregion
       

        /// <summary>
        /// Defaults to available. Only Campaign and the rookie extra campaign can lock the cup. An
        /// unlocked cup still shows as unavailable until its unlock animation has been marked as
        /// seen, so the animation can play first.
        /// </summary>
        public void ResetStatus()
        {
            AvailableBinding.Value = true;
            UnavailableBinding.Value = false;
            HintBinding.Value = false;
            HighlightedBinding.Value = false;

            if (StaticData.SelectedGameMode == EGameMode.Campaign)
            {

                if (UserProfilePersistence.Instance.HasCupUnlocked(CupItem))
                {

                    if (!UserProfilePersistence.Instance.GetPlayerCup(CupItem.ItemId).HasSeenUnlockAnimation())
                    {
                        AvailableBinding.Value = false;
                        UnavailableBinding.Value = true;
                        Available = false;

                    }
                    else
                    {
                        AvailableBinding.Value = true;
                        UnavailableBinding.Value = false;
                        Available = true;

                    }

                }
                else
                {
                    AvailableBinding.Value = false;
                    UnavailableBinding.Value = true;
                    Available = false;
                }

            }

            if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign && ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign)
            {

                if (UserProfilePersistence.Instance.HasRookieCupUnlocked(CupItem))

                {
                    var cup = UserProfilePersistence.Instance.GetRookieCup(CupItem.ItemId);

                    if (!cup.HasSeenUnlockAnimation())
                    {
                        AvailableBinding.Value = false;
                        UnavailableBinding.Value = true;
                        Available = false;

                    }
                    else
                    {
                        AvailableBinding.Value = true;
                        UnavailableBinding.Value = false;
                        Available = true;

                    }
                }
                else
                {
                    AvailableBinding.Value = false;
                    UnavailableBinding.Value = true;
                    Available = false;

                }


            }


        }

        /// <summary>
        /// Shows the cup as available and saves that the unlock animation has been seen, so
        /// ResetStatus keeps it available later. For rookie cups the unlock notification is marked
        /// as seen too.
        /// </summary>
        public void UnlockCup()
        {
            AvailableBinding.Value = true;
            Available = true;
            UnavailableBinding.Value = false;

            if(StaticData.SelectedGameMode == EGameMode.Campaign)
            UserProfilePersistence.Instance.GetPlayerCup(CupItem.ItemId).SetUnlockAnimationAsSeen();
            

            if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign && ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign)
            {
                PlayerCup playerCup = UserProfilePersistence.Instance.GetRookieCup(CupItem.ItemId);
                playerCup.SetUnlockAnimationAsSeen();
                playerCup.SetUnlockNotificationAsSeen();
            }
        }
        public void OnSelect(BaseEventData eventData)
        {
           Debug.Log("SELECT BABE");
        }

    }
}
