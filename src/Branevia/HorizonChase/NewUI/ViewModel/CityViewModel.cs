/*
 * Drives one city button on the campaign map. SetupCity or SetupRookieCity first calls
 * ResetCityStatus, which rebuilds the index lookups and clears earlier state. It then picks a
 * layout (two- or three-race normal, special, bonus, locked final or rookie) and fills the bool
 * and sprite bindings from the player's saved best race positions. OnToggle later checks the UI
 * layer, game mode, unlock events and lock status, and either dispatches Pressed and forces the
 * toggle off, or records the city in StaticData and moves the UI to track or car selection. A
 * view-state listener added in OnEnable turns the toggle off again when the UI goes back from
 * those screens to the cup view.
 */
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.HorizonChase.PlanetMap;
using Branevia.UI.Base;
using com.branevia.platform;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.player.race;
using UnityEngine;
using Toggle = UnityEngine.UI.Toggle;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    /// <summary>
    /// The Setup methods write these bindings and the bound view reads them. A suffix of 2 or 3
    /// marks the binding used by the layout for a city with that many races.
    /// </summary>
    public class CityViewModel : Branevia.UI.MVVM.ViewModel
    {
        public PropertyBinding<string> Name;
        public PropertyBinding<string> BonusPrice;
        
        /// <summary>
        /// The end of Setup2Bases, Setup3Bases and SetupSpecialBase sets BaseIncomplete to false
        /// whenever it switches on one of the Complete, Gold or ProGold summary states.
        /// </summary>
        public PropertyBinding<bool> BaseIncomplete2;
        public PropertyBinding<bool> BaseIncomplete3;

        public PropertyBinding<bool> BaseComplete2;
        public PropertyBinding<bool> BaseComplete3;
        
        public PropertyBinding<bool> BaseCompleteGold2;
        public PropertyBinding<bool> BaseCompleteGold3;

        public PropertyBinding<bool> BaseCompleteProGold2;
        public PropertyBinding<bool> BaseCompleteProGold3;

        /// <summary>
        /// Per-race passed markers. The Setup loops reach them by race index through
        /// _passedDict2Base and _passedDict3Base.
        /// </summary>
        public PropertyBinding<bool> Passed1Base2;
        public PropertyBinding<bool> Passed2Base2;

        public PropertyBinding<bool> Passed1Base3;
        public PropertyBinding<bool> Passed2Base3;
        public PropertyBinding<bool> Passed3Base3;

        /// <summary>
        /// Bonus-city states. SetupBonus replaces BaseBonus with PassedBonus, or with
        /// PassedBonusGold for first place.
        /// </summary>
        public PropertyBinding<bool> BaseBonus;
        public PropertyBinding<bool> PassedBonus;
        public PropertyBinding<bool> PassedBonusWithUpgrade;
        public PropertyBinding<bool> PassedBonusGold;

        public PropertyBinding<bool> IsFinal;
        public PropertyBinding<bool> IsSpecialBinding;

        /// <summary>
        /// Trophy slots, indexed by race through _throphyList. SetupBonus uses only the first slot
        /// and the rookie layout only the second.
        /// </summary>
        public PropertyBinding<bool> FirstTrophy;
        public PropertyBinding<bool> SecondTrophy;
        public PropertyBinding<bool> ThirdTrophy;

        public PropertyBinding<Sprite> FirstTrophySprite;
        public PropertyBinding<Sprite> SecondTrophySprite;
        public PropertyBinding<Sprite> ThirdTrophySprite;
        
        /// <summary>
        /// At most one header is switched on per layout. ResetCityStatus clears the normal and
        /// bonus headers before each setup.
        /// </summary>
        public PropertyBinding<bool> NormalHeaderBinding;
        public PropertyBinding<bool> BonusHeaderBinding;
        public PropertyBinding<bool> SpecialHeaderBinding;

        public PropertyBinding<bool> LockedCity;

        /// <summary>
        /// OnEnable gives this a new Signal each time. OnToggle dispatches it when it refuses a
        /// press on a locked rookie, bonus or final city, and also after a successful rookie
        /// selection.
        /// </summary>
        public PropertyBinding<Messaging.Signal> Pressed;

        /// <summary>
        /// Set to "bonus_race" for bonus cities and to "final_city" for a final city that is still
        /// locked.
        /// </summary>
        public PropertyBinding<string> LockedRightSide;

        /// <summary>
        /// Medal sprites for bonus and special cities. Normal and rookie cities use the trophy
        /// sprites below, and ProScoreSprite replaces gold when a first place has a pro score.
        /// </summary>
        public Sprite BonusGoldSprite;
        public Sprite BonusSilverSprite;
        public Sprite BonusBronzeSprite;
        public Sprite ProScoreSprite;

        public Sprite GoldTrophySprite;
        public Sprite SilverTrophySprite;
        public Sprite BronzeTrophySprite;

        /// <summary>
        /// Looked up in GameItemContainer as a City and written to StaticData.SelectedCity on
        /// selection.
        /// </summary>
        public string CityId;

        /// <summary>
        /// Copied to StaticData.LastSelectedCityIndex on selection. In rookie mode it also feeds
        /// the race index.
        /// </summary>
        public int Index;

        /// <summary>
        /// Set to true by SetupCity for bonus cities.
        /// </summary>
        public bool IsBonus;

        /// <summary>
        /// Shown for special cities while the player's "gaucho_player" car is not unlocked.
        /// </summary>
        [SerializeField]
        private GameObject SpecialCityCarUnlockBox;
        
        /// <summary>
        /// Rebuilt by ResetCityStatus from the current binding fields, so the Setup loops can
        /// address the Passed bindings by race index (0 to 2, or 0 to 1).
        /// </summary>
        private Dictionary<int, PropertyBinding<bool>> _passedDict3Base;
        private Dictionary<int, PropertyBinding<bool>> _passedDict2Base;
        /// <summary>
        /// Parallel lists that map race index 0 to 2 onto the trophy visibility bindings and their
        /// sprite bindings.
        /// </summary>
        private List<PropertyBinding<bool>> _throphyList;
        private List<PropertyBinding<Sprite>> _throphySpriteList;

        public CityViewModel()
        {
        }

        /// <summary>
        /// Checks run in order, and every refusal forces the toggle off so a rejected press never
        /// leaves the button looking selected.
        /// </summary>
        public void OnToggle(bool toggle)
        {
            // While layer 1 is the top active UI layer, no city can be picked.
            if (UIStateManager.GetTopActiveLayer() == 1)
            {
                GetComponent<Toggle>().isOn = false;
                return;
            }
            
            // Outside extra campaign mode, a selection is only accepted while the CAMPAIGN_CUP
            // state is active.
            if (StaticData.SelectedGameMode != EGameMode.ExtraCampaign && !UIStateManager.IsStateActive("CAMPAIGN_CUP"))
            {
                GetComponent<Toggle>().isOn = false;
                return;
            }
            
            // Presses are ignored while the campaign unlock event is playing.
            if (BaseProgressController<CampaignProgressController>.IsPlayingUnlockEvent)
            {
                GetComponent<Toggle>().isOn = false;
                return;
            }

            // Rookie campaign cities skip the bonus and final-city checks. A locked one only
            // dispatches Pressed; an unlocked one goes through OnToggleRookieModeCity.
            if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign
                && ExtraCampaignGameModeData.GetLoadedCampaign() == ExtraCampaign.RookieModeCampaign)
            {
                if (LockedCity.Value)
                {
                    Pressed.Value.Dispatch();
                    GetComponent<Toggle>().isOn = false;
                    return;
                }

                GetComponent<Toggle>().isOn = toggle;
                OnToggleRookieModeCity(toggle);
                return;
            }

            // The result is used without a null check, so CityId must name a loaded City.
            var city = GameItemContainer.Instance.GetGameItem<City>(CityId);
            // A bonus city whose first race the player does not own is refused and reported
            // through Pressed.
            if (city.IsBonus && !UserProfilePersistence.Instance.HasPlayerRaceItem(city.RacesIds[0]))
            {
                Pressed.Value.Dispatch();

                GetComponent<Toggle>().isOn = false;
                return;
            }

            // The last city is refused in the same way until GameCompletionUtils reports it as
            // available.
            if (GameCompletionUtils.IsThisLastCity(city.ItemId) && !GameCompletionUtils.IsLastCityAvailable())
            {
                Pressed.Value.Dispatch();
                
                GetComponent<Toggle>().isOn = false;
                return;
            }


            // Past every check, the toggle takes the requested state.
            GetComponent<Toggle>().isOn = toggle;
            
            if (toggle)
            {
                // The previous selection is saved before it is overwritten. The globe is then
                // flagged as having a selected city, and the UI moves to track selection.
                StaticData.LastSelectedCity = StaticData.SelectedCity;
                StaticData.SelectedCity = CityId;
                StaticData.LastSelectedCityIndex = Index;

                GlobeState.Instance.HasCitySelected = true;
                UIStateManager.ChangeState("TRACK_SELECTION");
            }
            else
            {
                // Deselecting makes the toggle interactive again.
                GetComponent<Toggle>().interactable = true;
            }
        }

        /// <summary>
        /// Does the same StaticData bookkeeping as OnToggle, but selects a race through
        /// ExtraCampaignViewModel and goes to car selection instead of track selection.
        /// </summary>
        public void OnToggleRookieModeCity(bool toggle)
        {
            if (toggle)
            {
                StaticData.LastSelectedCity = StaticData.SelectedCity;
                StaticData.SelectedCity = CityId;
                StaticData.LastSelectedCityIndex = Index;

                GlobeState.Instance.HasCitySelected = true;

                // Adds two to the city index for each rookie cup animation step beyond the first.
                // For example, city index 1 with anim index 3 gives 1 + 2 * (3 - 1) = 5.
                int raceIndex =
                    StaticData.LastSelectedCityIndex + (2 * (StaticData.LastSelectedRookieCupAnimIndex - 1));

                Branevia.UI.MVVM.SingletonViewModel<ExtraCampaignViewModel>.Instance.SetCurrentRace(raceIndex, false);
                UIStateManager.ChangeState("CAR_SELECTION");

                // Unlike the normal campaign path, a successful selection here also dispatches
                // Pressed.
                Pressed.Value.Dispatch();
            }
            else
            {
                GetComponent<Toggle>().interactable = true;
            }
        }

        /// <summary>
        /// The listener is added here and removed in OnDisable, so only enabled buttons react to
        /// state changes.
        /// </summary>
        private void OnEnable()
        {
            UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;

            Pressed.Value = new Messaging.Signal();
        }

        /// <summary>
        /// Going back from track selection to the cup, or from car selection to the rookie cup,
        /// clears the selection so no city stays highlighted.
        /// </summary>
        void OnAfterViewStateChange(string previous, string next, int layer, object arg4)
        {
            // && binds tighter than ||, so this matches either of the two exact state pairs.
            if (previous == "TRACK_SELECTION" && next == "CAMPAIGN_CUP"
                || previous == "CAR_SELECTION" && next == "ROOKIE_CAMPAIGN_CUP")
            {
                ToggleOff();
            }
        }

        private void OnDisable()
        {
            UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
        }

        /// <summary>
        /// Also clears the globe's selected-city flag that OnToggle sets.
        /// </summary>
        public void ToggleOff()
        {
            GetComponent<Toggle>().isOn = false;
            GlobeState.Instance.HasCitySelected = false;
        }

        public void Select()
        {
            SelectionHelper.Select(gameObject);
        }

        /// <summary>
        /// ResetCityStatus must build the lookups first. This clears the passed flags and trophy
        /// visibility, but leaves the trophy sprites as they are.
        /// </summary>
        private void ResetAllDictionariesItems()
        {
            foreach (var item in _passedDict3Base)
            {
                item.Value.Value = false;
            }

            foreach (var item in _passedDict2Base)
            {
                item.Value.Value = false;
            }

            foreach (var item in _throphyList)
            {
                item.Value = false;
            }
        }

        /// <summary>
        /// Rookie cities use the three-race bindings and the middle trophy slot. A city that is not
        /// a RookieCity gets only the reset and the normal header.
        /// </summary>
        public void SetupRookieCity(City city)
        {
            ResetCityStatus();

            NormalHeaderBinding.Value = true;

            var rookieCity = city as RookieCity;

            if (rookieCity != null)
            {
                SetupRookieToggle(rookieCity);
            }
        }

        private void SetupRookieToggle(City city)
        {
            // The race is found by the city's position in the rookie campaign's city list, so the
            // city must be in CampaignCities for the index into RaceList to be valid.
            var campaignData = ExtraCampaign.RookieModeCampaign.Data as RookieExtraCampaignData;
            var cityIndex = campaignData.CampaignCities.IndexOf(city as RookieCity);
            var raceId = campaignData.configPrefab.RaceList[cityIndex].RaceItemId;
            
            ExtraCampaignSaveData.ExtraCampaignRaceSaveData raceSaveData =
                UserProfilePersistence.Instance.UserProfile.GetExtraCampaignSaveData
                    (ExtraCampaign.RookieModeCampaign).GetRaceData(raceId);

            NormalHeaderBinding.Value = true;
            
            // These defaults describe a locked, incomplete city. They change only when the city is
            // unlocked and its unlock animation has been seen.
            var baseIncomplete = false;
            var locked = true;
            var baseComplete = false;
            var gold = false;

            if (UserProfilePersistence.Instance.HasRookieCityUnlocked(city))
            {
                var playerCity =
                    UserProfilePersistence.Instance.GetRookieCity(city.ItemId);

                // An unlocked city whose unlock animation has not been seen yet still shows as
                // locked and incomplete.
                if (!playerCity.HasSeenUnlockAnimation())
                {
                    locked = true;
                    baseIncomplete = true;
                }
                else
                {
                    locked = false;
                    // A best position of 1 gives the gold state, 99 keeps the city incomplete, and
                    // any other value shows it as complete.
                    if (raceSaveData.BestPosition == 1)
                    {
                        gold = true;
                    }
                    else if (raceSaveData.BestPosition != 99)
                    {
                        baseComplete = true;
                    }
                    else
                    {
                        baseIncomplete = true;
                    }
                }
            }
            else
            {
                locked = true;
                baseIncomplete = true;
            }

            // Positions 1 to 3 show the middle trophy with the matching medal, whatever the lock
            // state.
            if (raceSaveData.BestPosition > 0 && raceSaveData.BestPosition < 4)
            {
                SecondTrophy.Value = true;
                switch (raceSaveData.BestPosition)
                {
                    case 1:
                        SecondTrophySprite.Value = GoldTrophySprite;
                        break;
                    case 2:
                        SecondTrophySprite.Value = SilverTrophySprite;
                        break;
                    case 3:
                        SecondTrophySprite.Value = BronzeTrophySprite;
                        break;
                }
            }

            // Gold maps to BaseCompleteProGold3, not BaseCompleteGold3.
            LockedCity.Value = locked;

            BaseIncomplete3.Value = baseIncomplete;

            BaseComplete3.Value = baseComplete;

            BaseCompleteProGold3.Value = gold;
        }

        /// <summary>
        /// Steps run in this order: reset; then the final-city gate, which may take over and
        /// return; then exactly one of the bonus, special or normal layouts. TokenCost is written
        /// first as the price, and SetupLastCity may replace it.
        /// </summary>
        public void SetupCity(City city)
        {
            ResetCityStatus();
            
            BonusPrice.Value = city.TokenCost.ToString();

            // Race ids containing "backup" are dropped, so the race count and the indexes used by
            // the Setup methods leave them out.
            var filteredRaces =
                city.RacesIds.FindAll(x => !x.Contains("backup"));

            // The final city shows the locked layout until the player has at least LastCityCost
            // tokens and has seen its unlock animation. For example, 40 tokens against a cost of
            // 50 gives the locked layout.
            if (city.IsFinalCity)
            {
                bool hasEnoughTokens = UserProfilePersistence.Instance.UserProfile.NumberOfTokens >=
                                       GameItemContainer.Instance.LastCityCost;

                var playerCity = UserProfilePersistence.Instance.UserProfile.Cities.Find(x =>
                    x.BaseGameItemId == GameItemContainer.Instance.LastCity);

                if (!hasEnoughTokens || !playerCity.HasSeenUnlockAnimation())
                {
                    SetupLastCity();
                    return;
                }
            }


            // Bonus cities fill their bindings through SetupBonus. The lock then depends on owning
            // the first race id from the unfiltered list and on having seen that race's unlock
            // animation.
            if (city.IsBonus)
            {
                LockedRightSide.Value = "bonus_race";
                IsBonus = true;
                BonusHeaderBinding.Value = true;

                BaseBonus.Value = true;

                SetupBonus(filteredRaces);

                if (!UserProfilePersistence.Instance.HasPlayerRaceItem(city.RacesIds[0]))
                {
                    LockedCity.Value = true;
                }
                else
                {
                    var playerRace = UserProfilePersistence.Instance.GetPlayerRace(city.RacesIds[0]);

                    if (!playerRace.HasSeenUnlockAnimation())
                    {
                        LockedCity.Value = true;
                    }
                    else
                    {
                        LockedCity.Value = false;
                    }
                }
            }
            else if (city.IsSpecial)
            {
                // Special cities start in the two-race incomplete state before SetupSpecialBase
                // reads the results.
                IsSpecialBinding.Value = true;
                SpecialHeaderBinding.Value = true;
                
                BaseIncomplete2.Value = true;
                
                SetupSpecialBase(filteredRaces);

                // Looks for the "gaucho_player" item among the player's cars. If no such item
                // exists, carUnlocked stays false and the unlock box is shown.
                var playerItems = new List<PlayerCarModel>(PlayerItemContainer.Instance.GetPlayerItemsByType<PlayerCarModel>());

                var carUnlocked = false;
                foreach (var playerItem in playerItems)
                {
                    if (playerItem.ItemName == "gaucho_player")
                    {
                        carUnlocked = UserProfilePersistence.Instance.HasCarUnlocked(playerItem);
                        break;
                    }
                }

                SpecialCityCarUnlockBox.SetActive(!carUnlocked);
            }
            else
            {
                // Only two or three filtered races get a layout. Any other count leaves just the
                // reset state.
                switch (filteredRaces.Count)
                {
                    case 2:

                        NormalHeaderBinding.Value = true;

                        BaseIncomplete2.Value = true;

                        Setup2Bases(filteredRaces);

                        break;
                    case 3:

                        NormalHeaderBinding.Value = true;
                        
                        BaseIncomplete3.Value = true;

                        Setup3Bases(filteredRaces);

                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the index lookups from the current binding fields and clears the completion,
        /// passed, bonus-passed, normal and bonus header, and final bindings. LockedCity,
        /// BaseIncomplete, BaseBonus, PassedBonusWithUpgrade, the special bindings and the sprites
        /// are not touched here.
        /// </summary>
        private void ResetCityStatus()
        {
            _passedDict3Base = new Dictionary<int, PropertyBinding<bool>>
            {
                {0, Passed1Base3},
                {1, Passed2Base3},
                {2, Passed3Base3}
            };

            _passedDict2Base = new Dictionary<int, PropertyBinding<bool>>
            {
                {0, Passed1Base2},
                {1, Passed2Base2}
            };

            _throphyList = new List<PropertyBinding<bool>>
            {
                FirstTrophy,
                SecondTrophy,
                ThirdTrophy
            };
            
            _throphySpriteList = new List<PropertyBinding<Sprite>>
            {
                FirstTrophySprite,
                SecondTrophySprite,
                ThirdTrophySprite
            };
            
            ResetAllDictionariesItems();

            BaseComplete3.Value = false;

            BaseComplete2.Value = false;

            BaseCompleteGold2.Value = false;

            BaseCompleteGold3.Value = false;

            BaseCompleteProGold2.Value = false;

            BaseCompleteProGold3.Value = false;

            Passed1Base2.Value = false;

            Passed2Base2.Value = false;

            Passed1Base3.Value = false;

            Passed2Base3.Value = false;

            Passed3Base3.Value = false;

            PassedBonus.Value = false;

            PassedBonusGold.Value = false;

            NormalHeaderBinding.Value = false;
            BonusHeaderBinding.Value = false;

            IsFinal.Value = false;
        }

        /// <summary>
        /// The locked final-city look: incomplete three-race slots, the bonus header instead of the
        /// normal one, and the last city's token cost as the price.
        /// </summary>
        private void SetupLastCity()
        {
            LockedCity.Value = true;

            BaseIncomplete3.Value = true;

            BonusHeaderBinding.Value = true;
            NormalHeaderBinding.Value = false;

            BonusPrice.Value = GameItemContainer.Instance.LastCityCost.ToString();

            LockedRightSide.Value = "final_city";
        }

        /// <summary>
        /// Goes through the races counting passed results (best position 1 to 5), golds (position
        /// 1), and gold with a pro score, while setting per-race passed flags and trophies. It then
        /// picks the summary state.
        /// </summary>
        private void Setup2Bases(List<string> races)
        {
            var gold = 0;
            var passed = 0;
            var bestPositionGold = 0;
            for (var i = 0; i < races.Count; i++)
            {
                var race = races[i];
                var playerRace = UserProfilePersistence.Instance.GetPlayerRace(race);
                // A race missing from the profile stops the scan. The city stays incomplete, with
                // only the earlier races marked.
                if (playerRace == null)
                {
                    return;
                }

                if (playerRace.BestPosition < 6 && playerRace.BestPosition != 0)
                {
                    _passedDict2Base[i].Value = true;
                    passed++;

                    if (playerRace.BestPosition == 1)
                    {
                        gold++;
                        if (playerRace.HasProScore)
                        {
                            bestPositionGold++;
                        }
                    }

                    // Positions 1 to 3 show a trophy; positions 4 and 5 count as passed without
                    // one.
                    if (playerRace.BestPosition < 4)
                    {
                        _throphyList[i].Value = true;
                    }

                    switch (playerRace.BestPosition)
                    {
                        case 1:
                            if (playerRace.HasProScore)
                            {
                                _throphySpriteList[i].Value = ProScoreSprite;
                            }
                            else
                            {
                                _throphySpriteList[i].Value = GoldTrophySprite;
                            }

                            break;
                        case 2:
                            _throphySpriteList[i].Value = SilverTrophySprite;
                            break;
                        case 3:
                            _throphySpriteList[i].Value = BronzeTrophySprite;
                            break;
                    }

                }
            }

            // Two golds without both pro scores give the gold state, and two golds with both give
            // pro gold; either one hides the per-race passed flags.
            if (gold == 2 && bestPositionGold != 2)
            {
                BaseIncomplete2.Value = false;

                _passedDict2Base[0].Value = false;
                _passedDict2Base[1].Value = false;

                BaseCompleteGold2.Value = true;
            }
            if (gold == 2 && bestPositionGold == 2)
            {
                BaseIncomplete2.Value = false;

                _passedDict2Base[0].Value = false;
                _passedDict2Base[1].Value = false;

                BaseCompleteGold2.Value = false;
                BaseCompleteProGold2.Value = true;
            }
            // Both races passed without two golds gives the complete state, with both passed flags
            // on. For example, positions 1 and 2 give passed 2 and gold 1, so the city shows as
            // complete.
            if (passed == 2 && gold != 2)
            {
                BaseIncomplete2.Value = false;

                _passedDict2Base[0].Value = true;
                _passedDict2Base[1].Value = true;
            
                BaseComplete2.Value = true;
            }
        }

        /// <summary>
        /// Works like Setup2Bases but uses bonus medal sprites and ignores pro scores. Two golds
        /// show the pro gold state and call PlayerItemValidator.GiveCar for "gaucho".
        /// </summary>
        private void SetupSpecialBase(List<string> races)
        {
            var gold = 0;
            var passed = 0;
            for (int i = 0; i < races.Count; i++)
            {
                var race = races[i];
                var playerRace = UserProfilePersistence.Instance.GetPlayerRace(race);
                if (playerRace == null)
                {
                    return;
                }

                if (playerRace.BestPosition < 6 && playerRace.BestPosition != 0)
                {
                    // Uses the two-race lookup, so the special city needs at most two filtered
                    // races.
                    _passedDict2Base[i].Value = true;
                    passed++;

                    if (playerRace.BestPosition == 1)
                    {
                        gold++;
                    }

                    if (playerRace.BestPosition < 4)
                    {
                        _throphyList[i].Value = true;
                    }

                    switch (playerRace.BestPosition)
                    {
                        case 1:
                            _throphySpriteList[i].Value = BonusGoldSprite;
                            break;
                        case 2:
                            _throphySpriteList[i].Value = BonusSilverSprite;
                            break;
                        case 3:
                            _throphySpriteList[i].Value = BonusBronzeSprite;
                            break;
                    }

                }
            }

            if (gold == 2)
            {
                BaseIncomplete2.Value = false;

                _passedDict2Base[0].Value = false;
                _passedDict2Base[1].Value = false;

                BaseCompleteGold2.Value = false;
                BaseCompleteProGold2.Value = true;

                PlayerItemValidator.GiveCar("gaucho", true, true);
            }

            if (passed == 2 && gold != 2)
            {
                BaseIncomplete2.Value = false;

                _passedDict2Base[0].Value = true;
                _passedDict2Base[1].Value = true;

                BaseComplete2.Value = true;
            }
        }

        /// <summary>
        /// Unlike Setup2Bases, a pro score counts for any passed race, not only first place.
        /// Completion without all golds also clears the per-race passed flags instead of setting
        /// them.
        /// </summary>
        private void Setup3Bases(List<string> races)
        {
            var gold = 0;
            var passed = 0;
            var bestPositionGold = 0;
            for (var i = 0; i < races.Count; i++)
            {
                var race = races[i];
                var playerRace = UserProfilePersistence.Instance.GetPlayerRace(race);
                if (playerRace == null)
                {
                    return;
                }

                if (playerRace.BestPosition < 6 && playerRace.BestPosition != 0)
                {
                    _passedDict3Base[i].Value = true;
                    passed++;

                    if (playerRace.BestPosition == 1)
                    {
                        gold++;
                    }
                    
                    // For example, positions 1, 1 and 1 with two pro scores give gold 3 and
                    // bestPositionGold 2, so the plain gold state is chosen.
                    if (playerRace.HasProScore)
                    {
                        bestPositionGold++;
                    }

                    if (playerRace.BestPosition < 4)
                    {
                        _throphyList[i].Value = true;
                    }

                    switch (playerRace.BestPosition)
                    {
                        case 1:
                            if (playerRace.HasProScore)
                            {
                                _throphySpriteList[i].Value = ProScoreSprite;
                            }
                            else
                            {
                                _throphySpriteList[i].Value = GoldTrophySprite;
                            }

                            break;
                        case 2:
                            _throphySpriteList[i].Value = SilverTrophySprite;
                            break;
                        case 3:
                            _throphySpriteList[i].Value = BronzeTrophySprite;
                            break;
                    }
                }
                else
                {
                    // A race outside positions 1 to 5 clears its own passed marker.
                    _passedDict3Base[i].Value = false;
                }
            }

            if (gold == 3 && bestPositionGold != 3)
            {
                BaseIncomplete3.Value = false;

                _passedDict3Base[0].Value = false;
                _passedDict3Base[1].Value = false;
                _passedDict3Base[2].Value = false;

                BaseCompleteGold3.Value = true;
            }
            
            if (gold == 3 && bestPositionGold == 3)
            {
                BaseIncomplete3.Value = false;

                _passedDict3Base[0].Value = false;
                _passedDict3Base[1].Value = false;
                _passedDict3Base[2].Value = false;

                BaseCompleteGold3.Value = false;
                BaseCompleteProGold3.Value = true;
            }

            // All three races passed but not all gold shows the complete state, with every
            // per-race marker off.
            if (passed == 3 && gold != 3)
            {
                BaseIncomplete3.Value = false;

                _passedDict3Base[0].Value = false;
                _passedDict3Base[1].Value = false;
                _passedDict3Base[2].Value = false;
                
                BaseComplete3.Value = true;
            }
        }

        /// <summary>
        /// Only the first filtered race counts, so the list must not be empty. Positions 1 to 3
        /// replace the base bonus look with passed (positions 2 and 3) or passed gold (position 1),
        /// and show the first trophy with a bonus medal.
        /// </summary>
        private void SetupBonus(List<string> races)
        {
            var race = races[0];
            var playerRace = UserProfilePersistence.Instance.GetPlayerRace(race);
            if (playerRace == null)
            {
                return;
            }

            if (playerRace.BestPosition <= 3 && playerRace.BestPosition != 0)
            {
                BaseBonus.Value = false;
                PassedBonus.Value = true;

                if (playerRace.BestPosition == 1)
                {
                    PassedBonus.Value = false;
                    PassedBonusGold.Value = true;
                }
                
                if (playerRace.BestPosition <= 3)
                {
                    PassedBonusWithUpgrade.Value = true;
                }

                FirstTrophy.Value = true;

                switch (playerRace.BestPosition)
                {
                    case 1:
                        FirstTrophySprite.Value = BonusGoldSprite;
                        break;
                    case 2:
                        FirstTrophySprite.Value = BonusSilverSprite;
                        break;
                    case 3:
                        FirstTrophySprite.Value = BonusBronzeSprite;
                        break;
                }
            }
            else
            {
                // Positions 0 and 4 or higher keep BaseBonus as SetupCity set it.
                PassedBonus.Value = false;
            }
        }
    }
}
