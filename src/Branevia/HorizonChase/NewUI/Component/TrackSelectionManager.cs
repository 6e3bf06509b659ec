/*
 * Drives the track picker for one city. At preload it clones three normal cards and one bonus card
 * from hidden templates, binds each clone to a render texture and a hover handler, and indexes the
 * race UI assets by name. Each time the picker state is entered, SetupTrackButtons fills
 * ActiveTemplates with the cards for the selected city's races, locks cards from the first race
 * the player has no record of, and picks the starting card. The backdrop follows the hovered or
 * selected card through UpdateHeader. Ghost controls read and write the shared StaticData ghost
 * flag and filter, save them to the user profile, and show or hide the matching screen commands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.HorizonChase.Replay;
using Branevia.HorizonChase.Replay.Platform;
using Branevia.UI.Base;
using Branevia.UI.MVVM;
using Branevia.Util;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.game.race.ui;
using com.branevia.retroracers.model.item.player.race;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Branevia.HorizonChase.NewUI.Component
{
    public class TrackSelectionManager : SingletonViewModel<TrackSelectionManager>
    {
        /// <summary>
        /// Other code raises these. OnEnable attaches handlers that apply each change to every card
        /// in ActiveTemplates, and OnDisable clears the actions to null.
        /// </summary>
        public static Action OnUpdateZAxisHeight;
        public static Action OnUpdateMiniMapScale;
        public static Action OnUpdateMiniMapPivot;
        
        [Header("Templates")]
        public TrackSelectionViewModel NormalTemplate;
        public TrackSelectionViewModel BonusTemplate;
        
        [Header("City Header")]
        public Text CityName;

        public EnvironmentManager EnvManager;

        public List<RaceUIData> UiData;
        public List<AnimationClip> EnvData;
        
        public RaceConditionsMapping ConditionsMapping;

        [Header("Weather")]
        [Header("Weather/Time Sprites")]
        public Sprite SnowySprite;

        public Sprite RainSprite;
        public Sprite CloudySprite;
        
        [Header("Time")]
        public Sprite DaySprite;
        public Sprite NightSprite;
        public Sprite SunsetSprite;

        /// <summary>
        /// Both maps are built in PreLoad from the sprite fields. The time map holds only Day,
        /// Sunset and Night. The weather map maps None to null directly, so asking for None returns
        /// null without logging an error.
        /// </summary>
        private Dictionary<ETimeOfDay, Sprite> _timeOfDayDict;
        private Dictionary<EWeather, Sprite> _weatherDict;
        
        [Header("Locked Header Data")] 
        public AnimationClip LockedClip;

        [Header("Ghost Config")] 
        public int MinPositionToUnlockGhost = 5;

        public PropertyBinding<bool> GhostEnabled;

        public Action OnSetupTrackButtons;

        /// <summary>
        /// Holds the cards on screen, in race order. SetupTrackButtons rebuilds it, and
        /// UpdateHeader, navigation and the hover handlers all use the same index into it.
        /// </summary>
        public List<TrackSelectionViewModel> ActiveTemplates = new List<TrackSelectionViewModel>();

        /// <summary>
        /// Keyed by each RaceUIData asset's name. A race finds its entry through RaceUIDataPath, so
        /// that path must equal the name of an asset in UiData.
        /// </summary>
        public readonly Dictionary<string, RaceUIData> UIDataDict = new Dictionary<string, RaceUIData>();

        private CanvasGroup _canvasGroup;

        public bool GhostEnabledFromTrack { get; private set; }

        [Header("Render Textures")]
        public List<RenderTexture> RenderTextureList = new List<RenderTexture>();

        [Header("Trophy Sprites & Colors")] 
        public List<Sprite> TrophySpriteList = new List<Sprite>();
        public List<Color> TrophyColorList = new List<Color>();

        public PropertyBinding<bool> SpecialCity;
        /// <summary>
        /// Filled once in PreLoad with three normal cards and one bonus card, which are reused for
        /// every city.
        /// </summary>
        private readonly List<TrackSelectionViewModel> _normalTemplateList = new List<TrackSelectionViewModel>();
        private readonly List<TrackSelectionViewModel> _bonusTemplateList = new List<TrackSelectionViewModel>();

        public override void PreLoad()
        {
            // The three normal cards match the three-track limit that SetupTrackButtons enforces.
            // Card i uses render texture i and the bonus card uses the fourth, so
            // RenderTextureList needs at least four entries.
            base.PreLoad();
            // Normal Template
            for (int i = 0; i < 3; i++)
            {
                
                // Each clone goes under the template's own parent. The template itself is
                // deactivated after the loop, so only the clones are seen.
                var templateGo = Instantiate(NormalTemplate, NormalTemplate.transform.parent);
                templateGo.gameObject.SetActive(true);
                templateGo.name = "Template " + i;
                _normalTemplateList.Add(templateGo);
                
                templateGo.Initialize(RenderTextureList[i], this, i);
                // Hovering card i refreshes the backdrop from ActiveTemplates[i]. This lines up
                // because SetupTrackButtons adds normal cards to ActiveTemplates in the same
                // order.
                SetupEventTrigger(templateGo.gameObject, i);

                templateGo.Hide();
            }

            NormalTemplate.gameObject.SetActive(false);
            
            // Bonus Template
            var bonusTemplateGo = Instantiate(BonusTemplate, BonusTemplate.transform.parent);
            bonusTemplateGo.gameObject.SetActive(true);
            bonusTemplateGo.name = "Template Bonus";
            _bonusTemplateList.Add(bonusTemplateGo);

            // The bonus card gets index 0 for both its setup and its hover handler. In a bonus
            // city it is the only active card, so ActiveTemplates[0] is the bonus card itself.
            bonusTemplateGo.Initialize(RenderTextureList[3], this, 0);
            bonusTemplateGo.Hide();

            BonusTemplate.gameObject.SetActive(false);
            
            SetupEventTrigger(bonusTemplateGo.gameObject, 0);
            
            // Saving the UIDATAs
            foreach (var uiData in UiData)
            {
                // Dictionary.Add throws if two UiData assets share a name.
                UIDataDict.Add(uiData.name, uiData);
            }
            
            EnvManager = FindObjectOfType<EnvironmentManager>();
            
            ConditionsMapping = RaceConditionsMapping.PreloadInstance();
            
            _timeOfDayDict = new Dictionary<ETimeOfDay, Sprite>
            {
                { ETimeOfDay.Day, DaySprite },
                { ETimeOfDay.Sunset, SunsetSprite }, { ETimeOfDay.Night, NightSprite },
            };

            _weatherDict = new Dictionary<EWeather, Sprite>
            {
                { EWeather.Cloudy, CloudySprite }, {EWeather.Rain, RainSprite}, {EWeather.Snow, SnowySprite}, {EWeather.None, null }
            };

            ReplayTotalTimeData.Init();
            
            // The canvas starts disabled, and Update turns it back on only while the child
            // CanvasGroup is visible.
            var canvas = GetComponent<Canvas>();
            canvas.enabled = false;
            // Passing true also finds a CanvasGroup on an inactive child.
            _canvasGroup = GetComponentInChildren<CanvasGroup>(true);
        }

        private void SetupEventTrigger(GameObject template, int index)
        {
            UnityAction buttonAction = () =>
            {
                UpdateHeader(index);
            };
            
            template.GetComponent<TrackSelectionButton>().PointerEnter.AddListener(buttonAction);
        }

        /// <summary>
        /// Both sprite getters check their map first, so a value with no entry logs an error and
        /// returns null instead of throwing.
        /// </summary>
        public Sprite GetTimeOfDaySprite(ETimeOfDay timeOfDay)
        {
            if (!_timeOfDayDict.ContainsKey(timeOfDay))
            {
                Debug.LogError("[Track Selection] Something Wrong with Time of Day");
                return null;
            }
            
            return _timeOfDayDict[timeOfDay];
        }
        
        public Sprite GetWeatherSprite(EWeather weather)
        {
            if (!_weatherDict.ContainsKey(weather))
            {
                Debug.LogError("[Track Selection] Something Wrong with Weather");
                return null;
            }
            
            return _weatherDict[weather];
        }
        
        /// <summary>
        /// Read-once: the getter returns the stored index and clears it, so a second read returns
        /// null. SetupTrackButtons consumes it to choose the starting card.
        /// </summary>
        public int? NextRace { 
            get
            {
                var tmp = _nextRace;
                _nextRace = null;
                return tmp;
            }
            set { _nextRace = value; }
        }
        private int? _nextRace;

        /// <summary>
        /// Read-once like NextRace: reading the value resets it to false.
        /// </summary>
        public bool ComingFromCarSelection { 
            get
            {
                var tmp = _comingFromCarSelection;
                _comingFromCarSelection = false;
                return tmp;
            }
            set { _comingFromCarSelection = value;} 
        }

        private bool _comingFromCarSelection;

        /// <summary>
        /// Handlers attached here are removed or cleared in OnDisable. If the picker is already
        /// among the current states, the cards are built right away, even though no state-change
        /// event arrives.
        /// </summary>
        private void OnEnable()
        {
            OnUpdateZAxisHeight += HandleUpdateZAxis;
            OnUpdateMiniMapScale += HandleUpdateMiniMapScale;
            OnUpdateMiniMapPivot += HandleUpdateMiniMapPivot;
            
            UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
            
            if (UIManager.Instance.CurrentStates.Contains("TRACK_SELECTION"))
            {
                LoadTracks();
            }
            
            // Each enable starts a new CheckActiveRoutine.
            StartCoroutine(CheckActiveRoutine());
        }
        
        private void OnAfterViewStateChange(string from, string to, int arg3, object arg4)
        {
            // Leaving the picker clears the UI selection and the input history, and resets
            // _loadedTracks so the next visit rebuilds the cards. The cards themselves are hidden
            // only after a 0.5 s delay.
            if (from == "TRACK_SELECTION")
            {
                EventSystem.current.SetSelectedGameObject(null);
                InputModuleController.FlushHistory();
                _loadedTracks = false;
                
                EventProxy.InvokeLater(0.5f, () =>
                {
                    for (int i = 0; i < ActiveTemplates.Count; i++)
                    {
                        ActiveTemplates[i].Hide();
                    }
                });                
            }
            
            if (to == "TRACK_SELECTION")
            {
                LoadTracks();
            }
            
            // This runs one frame after every transition, so the check sees the state stack after
            // the change. Only when the picker is on top does the first selected card set the
            // ghost toggle, based on whether its ghost is unlocked.
            EventProxy.InvokeNextFrame(() =>
            {
                // If state is the Track selection, set the GhostFromTrack enabled
                if (UIStateManager.GetTopActiveState() == "TRACK_SELECTION")
                {
                    for (int i = 0; i < ActiveTemplates.Count; i++)
                    {
                        if (ActiveTemplates[i].IsSelected)
                        {
                            ToggleGhostFromTrack(ActiveTemplates[i].HasUnlockedGhost());
                            break;
                        }
                    }
                }
            });
        }

        private void Update()
        {
            // The canvas is disabled while the group's alpha is at or below 0.001, so a fully
            // faded picker is not drawn. It is drawn again once a fade raises alpha above that
            // value.
            var canvas = GetComponent<Canvas>();
            canvas.enabled = _canvasGroup.alpha > 0.001f;
        }

        /// <summary>
        /// Guards LoadTracks so it runs once per visit to the picker. OnDisable and leaving the
        /// picker reset it, so the next load rebuilds the cards for whichever city is current.
        /// </summary>
        bool _loadedTracks;
        
        private void OnDisable()
        {
            // Assigning null removes every subscriber of these static actions, not only this
            // object's handlers.
            OnUpdateZAxisHeight = null;
            OnUpdateMiniMapScale = null;
            OnUpdateMiniMapPivot = null;
            _loadedTracks = false;
            UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
        }
        
        /// <summary>
        /// If OnEnable and an entry state change both call this during one visit, the cards are
        /// built only once.
        /// </summary>
        private void LoadTracks()
        {
            if(_loadedTracks)
                return;
            
            SetupTrackButtons();
            
            // The ghost flag and filter are copied from the profile after the cards are built,
            // overwriting whatever StaticData held before.
            StaticData.GhostEnabled = UserProfilePersistence.Instance.UserProfile.GhostEnabled;
            
            StaticData.GhostFilter = UserProfilePersistence.Instance.UserProfile.GhostFilter;

            _loadedTracks = true;
        }

        private IEnumerator RefreshNavigationRoutine()
        {
            // wait for layer 0
            yield return new WaitUntil(() => UIStateManager.GetTopActiveLayer() == 0);
            
            // Each card receives its index and the whole list, so navigation links follow
            // ActiveTemplates order.
            for (int i = 0; i < ActiveTemplates.Count; i++)
            {
                ActiveTemplates[i].SetNavigation(i, ActiveTemplates);
            }
        }
        
        public void RefreshNavigation()
        {
            EventProxy.StartCoroutine(RefreshNavigationRoutine());
        }

        private void SetupTrackButtons()
        {
            bool shouldBlock = false;

            // This is computed before anything else changes; it decides below whether a pending
            // NextRace is honoured.
            bool changingCity = StaticData.SelectedCity != StaticData.LastSelectedCity; 
            
            var city = StaticData.SelectedCity;
            
            var races = GameItemContainer.Instance.GetRacesList().FindAll(x => x.CityId == city);

            // Only three normal cards exist. A city with more races logs each race and returns,
            // leaving the previous city's cards and ActiveTemplates as they were.
            if (races.Count > 3)
            {
                Debug.LogError("[Track Selection] No City should have more than 3 tracks - <b>" + city + "</b>");
                foreach (var race in races)
                {
                    Debug.LogError("[Track Selection] Tried to load <b>" + race.ItemId + "</b>");
                }
                
                return;
            }

            var currentCity = GameItemContainer.Instance.GetCitiesList().Find(x => x.ItemId == city);

            if (currentCity == null)
            {
                Debug.LogError("[Track Selection] City item <b>" + city + "</b> could not be found");
                return;
            }
            
            CityName.text = TextLocalization.Localize($"{currentCity.ItemName}");
            
            // The list is cleared only after the checks above pass, so an early return keeps the
            // previous list.
            ActiveTemplates.Clear();

            var cityData = GameItemContainer.Instance.GetCitiesList().Find(x => x.ItemId == city);

            SpecialCity.Value = cityData.IsSpecial;
            
            // A bonus city shows the bonus card for races[0] and hides all normal cards, so it
            // needs at least one race. Otherwise normal card i shows race i, and the spare normal
            // cards and the bonus card are hidden. For example, two races fill cards 0 and 1 and
            // hide card 2.
            if (cityData.IsBonus)
            {
                for (int i = 0; i < _bonusTemplateList.Count; i++)
                {
                    var trackSelection = _bonusTemplateList[i];
                    trackSelection.Show();
                    trackSelection.UpdateValues(races[i]);
                    SetUIData(trackSelection);
                    trackSelection.SetWeather();
                    
                    ActiveTemplates.Add(trackSelection);
                }

                for (int i = 0; i < _normalTemplateList.Count; i++)
                {
                    _normalTemplateList[i].Hide();
                }
            }
            else
            {
                for (int i = 0; i < races.Count; i++)
                {
                    var trackSelection = _normalTemplateList[i];
                    trackSelection.Show();
                    trackSelection.UpdateValues(races[i]);
                    SetUIData(trackSelection);
                    
                    trackSelection.SetWeather();
				    
                    ActiveTemplates.Add(trackSelection);
                }
                
                for (var i = races.Count; i < _normalTemplateList.Count; i++)
                {
                    _normalTemplateList[i].Hide();
                }
                
                for (int i = 0; i < _bonusTemplateList.Count; i++)
                {
                    _bonusTemplateList[i].Hide();
                }
            }

            // Once one race has no player record, shouldBlock stays true, so that card and every
            // later card are blocked. For example, records for races 0 and 2 but not race 1 give
            // unlocked, blocked, blocked. races[i] matches ActiveTemplates[i] because both loops
            // above add cards in race order.
            for (var i = 0; i < ActiveTemplates.Count; i++)
            {
                ActiveTemplates[i].SetNavigation(i, ActiveTemplates);
                
                var userRaceProfile = UserProfilePersistence.Instance.GetPlayerRace(races[i].ItemId);
                
                if(userRaceProfile == null)
                    shouldBlock = true;
                
                if (shouldBlock)
                {
                    ActiveTemplates[i].SetBlockedTrack();
                }
                else
                {
                    ActiveTemplates[i].SetUnlockedTrack();
                }
            }

            // Reading NextRace here clears it. With no pending index, the first card is selected.
            // A pending index is also replaced by the first card when the city changed and the
            // player is not returning from car selection. The ComingFromCarSelection getter, which
            // clears that flag, runs only when changingCity is true.
            var nextRace = NextRace;

            if (nextRace == null)
            {
                ActiveTemplates[0].SetAsSelectedDelayed();              
            }
            else if(changingCity && !ComingFromCarSelection)
            {
               ActiveTemplates[0].SetAsSelectedDelayed();
            }
            else
            {
                ActiveTemplates[nextRace.Value].SetAsSelectedDelayed();
            }
            
            // The backdrop is taken from the first card here, whichever card was selected.
            UpdateHeader(0);

            OnSetupTrackButtons.SafeCall();
        }
        
        /// <summary>
        /// Both width setters keep the current height and change only the width: 864 here, 1212 in
        /// SetLargeWidth.
        /// </summary>
        private void SetNormalWidth(TrackSelectionViewModel trackSelectionViewModel)
        {
            var sizeDelta = trackSelectionViewModel.GetComponent<RectTransform>().sizeDelta;
            trackSelectionViewModel.GetComponent<RectTransform>().sizeDelta = new Vector2(864f, sizeDelta.y);
        }

        private void SetLargeWidth(TrackSelectionViewModel trackSelectionViewModel)
        {
            var sizeDelta = trackSelectionViewModel.GetComponent<RectTransform>().sizeDelta;
            trackSelectionViewModel.GetComponent<RectTransform>().sizeDelta = new Vector2(1212f, sizeDelta.y);
        }

        private void SetUIData(TrackSelectionViewModel trackSelectionViewModel)
        {
            // RaceUIDataPath must name an entry in UIDataDict; otherwise the dictionary indexer
            // throws KeyNotFoundException.
            var viewUIID = trackSelectionViewModel.CurrentRace.RaceUIDataPath;

            var uiData = UIDataDict[viewUIID];
            
            trackSelectionViewModel.UIData = uiData;
        }
        
        
        private void UpdateHeader(int i)
        {
            // This runs as a coroutine so the background can be applied after the frame in which
            // the animation was set.
            EventProxy.StartCoroutine(InternalUpdateHeader(i));
        }

        private IEnumerator InternalUpdateHeader(int i)
        {
            // Without a LockedClip, a blocked card shows the tutorial_ui animation and background,
            // so that key must exist in UIDataDict. With a LockedClip, a blocked card plays that
            // clip but still shows its own race's background.
            if (LockedClip == null && ActiveTemplates[i].IsBlocked)
            {
                var uiData = UIDataDict["tutorial_ui"];

                EnvManager.SetAnimation(uiData.EnvironmentAnimation);
                // In both branches the background is set only after the end of the frame that
                // applied the animation.
                yield return new WaitForEndOfFrame();
                
                EnvManager.SetBackground(uiData.DayTexture, uiData.NightTexture, uiData.AlphaTexture);
                yield break;
            }
            
            var viewUIID = ActiveTemplates[i].CurrentRace.RaceUIDataPath;

            var currUIData = UIDataDict[viewUIID];
            
            EnvManager.SetAnimation(ActiveTemplates[i].IsBlocked ? LockedClip : currUIData.EnvironmentAnimation);
            
            yield return new WaitForEndOfFrame();
            
            EnvManager.SetBackground(currUIData.DayTexture, currUIData.NightTexture, currUIData.AlphaTexture);
        }

        public void BackToMap()
        {
            UIStateManager.ShowPrevious();
        }

        public Action<bool> OnGhostEnabled { get; set; }

        /// <summary>
        /// GhostEnabledFromTrack is true only when this track's ghost is unlocked and ghosts are on
        /// globally. A locked ghost hides all four ghost commands and leaves the saved setting
        /// alone. An unlocked ghost reapplies the current setting through EnableGhost or
        /// DisableGhost, which also save it and refresh the commands.
        /// </summary>
        public void ToggleGhostFromTrack(bool ghostUnlocked)
        {
            GhostEnabledFromTrack = ghostUnlocked && StaticData.GhostEnabled;
            
            // Disable all ghost buttons
            if (!ghostUnlocked)
            {
                ScreenMappedActionsManager.ToggleCommand("enable_ghost", false);
                ScreenMappedActionsManager.ToggleCommand("disable_ghost", false);
                ScreenMappedActionsManager.ToggleCommand("show_friends", false);
                ScreenMappedActionsManager.ToggleCommand("show_global", false);
            }
            else if (StaticData.GhostEnabled)
            {
                EnableGhost();
            }
            else
            {
                DisableGhost();
            }
        }

        /// <summary>
        /// The steps run in this order: store the filter, save it, queue a command refresh, then
        /// have every active card reload its ghosts for the new filter.
        /// </summary>
        public void SetGhostFilter(EOnlineUserFilter filter)
        {
            StaticData.GhostFilter = filter;
            
            UserProfilePersistence.Instance.SetGhostFilter(StaticData.GhostFilter);
            
            RefreshGhostKeys();
			
			for (int i = 0; i < ActiveTemplates.Count; i++)
			    ActiveTemplates[i].RefreshGhosts();
        }

        public void ShowFriends()
        {
            SetGhostFilter(EOnlineUserFilter.Friends);
        }
         
        
        public void ShowGlobal()
        {
            SetGhostFilter(EOnlineUserFilter.Global);
        }

        /// <summary>
        /// The command update is deferred to the end of the frame.
        /// </summary>
        public void RefreshGhostKeys()
        {
            EventProxy.InvokeAtEndOfFrame(RefreshGhostKeysDelayed);
        }

        private void RefreshGhostKeysDelayed()
        {
            // With ghosts off, only enable_ghost is offered. With ghosts on, disable_ghost is
            // offered, and each filter command appears only when the player is online, network
            // features are allowed, and that filter is not already active. For example, online
            // with the Global filter shows show_friends and hides show_global.
            if (!StaticData.GhostEnabled)
            {
                ScreenMappedActionsManager.ToggleCommand("enable_ghost", true);
                ScreenMappedActionsManager.ToggleCommand("disable_ghost", false);
                ScreenMappedActionsManager.ToggleCommand("show_friends", false);
                ScreenMappedActionsManager.ToggleCommand("show_global", false);
            }
            else
            {
                var online = InputHandler.Instance.Platform.IsOnline;
                var canUseNetworkFeatures = InputHandler.Instance.Platform.CanUseNetworkFeatures;
                
                SwitchLog.Log("[TrackSelection] Refreshing Ghosts, IsOnline: " + online + " CanUseNetworkFeatures: " + canUseNetworkFeatures);
                
                ScreenMappedActionsManager.ToggleCommand("enable_ghost", false);
                ScreenMappedActionsManager.ToggleCommand("disable_ghost", true);
                ScreenMappedActionsManager.ToggleCommand("show_friends", online && canUseNetworkFeatures && StaticData.GhostFilter != EOnlineUserFilter.Friends);
                ScreenMappedActionsManager.ToggleCommand("show_global", online && canUseNetworkFeatures && StaticData.GhostFilter != EOnlineUserFilter.Global);
            }
        }

        /// <summary>
        /// EnableGhost and DisableGhost keep StaticData, the GhostEnabled binding,
        /// GhostEnabledFromTrack and the saved profile in step. Each then refreshes the commands,
        /// notifies OnGhostEnabled and sets the network-restricted flag to match.
        /// </summary>
        public void EnableGhost()
        {
            StaticData.GhostEnabled = GhostEnabled.Value = true;
            GhostEnabledFromTrack = true;
            UserProfilePersistence.Instance.SetGhostEnabled(true);
            
            RefreshGhostKeys();

            OnGhostEnabled.SafeCall(true);
            
            InputHandler.Instance.IsNetworkRestrictedScreen = true;
        }
        
        public void DisableGhost()
        {
            StaticData.GhostEnabled = GhostEnabled.Value = false;
            GhostEnabledFromTrack = false;
            UserProfilePersistence.Instance.SetGhostEnabled(false);
            
            RefreshGhostKeys();
            
            OnGhostEnabled.SafeCall(false);
            
            InputHandler.Instance.IsNetworkRestrictedScreen = false;
        }

        private void HandleUpdateZAxis()
        {
            for (int i = 0; i < ActiveTemplates.Count; i++)
            {
                ActiveTemplates[i].UpdateTrackZAxis();
            }
        }

        private void HandleUpdateMiniMapScale()
        {
            for (int i = 0; i < ActiveTemplates.Count; i++)
            {
                MinimapManager.UpdateMiniMapScale(ActiveTemplates[i].CurrentRace, ActiveTemplates[i].MiniMapParent, ActiveTemplates[i].MiniMapShadow);
            }
        }

        private void HandleUpdateMiniMapPivot()
        {
            for (var i = 0; i < ActiveTemplates.Count; i++)
            {
                ActiveTemplates[i].ApplyMiniMapPivotAdjust();
            }
        }

        /// <summary>
        /// The card that matches model updates the backdrop with its own index. Every other card
        /// goes back to its normal animation with its ghost slider reset and its arrows off. A
        /// model not in ActiveTemplates resets every card and leaves the backdrop unchanged.
        /// </summary>
        public void DeselectAllBut(TrackSelectionViewModel model)
         {
             for (var i = 0; i < ActiveTemplates.Count; i++)
             {
                 var script = ActiveTemplates[i];
        
                 if (script == model)
                 {
                     UpdateHeader(i);
                 }
                 else
                 {
                     script.SetNormalAnimation();
                     script.ResetGhostSlider();
                     script.DisableAllArrows();
                 }
             }
         }

        /// <summary>
        /// After a 1 s delay, this checks every 1.2 s whether the picker is active with no card
        /// selected. If so, it selects the first card and waits an extra period, so the next check
        /// comes 2.4 s later. The loop never exits on its own.
        /// </summary>
        private IEnumerator CheckActiveRoutine()
        {
            yield return new WaitForSeconds(1f);
            
            var period = new WaitForSeconds(1.2f);
            
            while (true)
            {
                if (UIStateManager.IsStateActive("TRACK_SELECTION"))
                {
                    var noOneSelected = true;
                    for (var i = 0; i < ActiveTemplates.Count; i++)
                    {
                        var script = ActiveTemplates[i];

                        if (!script.IsSelected)
                            continue;

                        noOneSelected = false;
                        break;
                    }

                    if (noOneSelected)
                    {
                        if(ActiveTemplates.Count > 0)
                        {
                            ActiveTemplates[0].SetAsSelectedDelayed();
                            yield return period;
                        }
                    }
                }
                
                
                yield return period;
            }            
        }
    }
}
