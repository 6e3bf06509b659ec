/*
 * Shows the races of the cup currently chosen on the tournament selector, together with whether
 * that cup is locked and what unlocks it. TournamentRacesViewModel listens to
 * TournamentSelectorViewModel's static events. On each cup change it dispatches a left or right
 * signal, copies SelectedCup from the shared TournamentGameModeData and rebuilds RaceDataList.
 * Each race becomes a TournamentRaceModelBinding, which resolves its city and race names at once
 * and loads the track icon in a coroutine. The old bindings' coroutines are stopped before a new
 * list replaces them and when the view is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Branevia.Animation;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.Messaging;
using Branevia.Pattern.Singleton;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using Branevia.Util;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.race;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class TournamentRaceModelBinding : BaseModelBinding, IDisposable
    {
        #region Constructors

        public TournamentRaceModelBinding(Race race)
        {
            City raceCity = GameItemContainer.Instance.GetGameItem<City>(race.CityId);

            CityName = LocalizationManager.GetCityName(raceCity);
            RaceName = LocalizationManager.GetRaceName(race);

            _imageLoadCoroutine = EventProxy.StartCoroutine(LoadImageRoutine(race.ItemId));
        }
        /// <summary>
        /// Polls the loader at the end of each frame until IsLoaded is true, then stores the
        /// texture and calls NotifyChanges so bound views pick up the image. Until then
        /// RaceBackground stays null.
        /// </summary>
        private IEnumerator LoadImageRoutine(string trackId)
        {
            ImageLoader.ImageLoadData imageData = ImageLoader.LoadTrackIcon(trackId);
            WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();

            while (!imageData.IsLoaded)
            {
                yield return endOfFrame;
            }

            RaceBackground = imageData.Texture;
            NotifyChanges();
        }

        #endregion

        #region Fields

        public Texture2D RaceBackground;
        public string CityName;
        public string RaceName;

        /// <summary>
        /// Handle of the icon coroutine, kept so that Dispose can stop it when the binding is
        /// discarded before the icon arrives.
        /// </summary>
        private readonly Coroutine _imageLoadCoroutine;

        #endregion

        public void Dispose()
        {
            if (_imageLoadCoroutine != null)
            {
                EventProxy.StopCoroutine(_imageLoadCoroutine);
            }
        }
    }

    public class TournamentRacesViewModel : SingletonViewModel<TournamentRacesViewModel>, IAnimatorStateExitHandler,
        IAnimatorStateEnterHandler
    {
        #region Bindings

        public PropertyBinding<List<TournamentRaceModelBinding>> RaceDataList;

        public PropertyBinding<Signal> OnCupChangedLeft;
        public PropertyBinding<Signal> OnCupChangedRight;

        public PropertyBinding<bool> Locked;
        public PropertyBinding<string> UnlockCondition;

        #endregion

        #region Fields

        private TournamentGameModeData _gameModeData;
        private Cup _currentCup;

        public Action<PropertyBinding<string>> OnSelectedCup;

        #endregion

        #region Unity Callbacks

        protected override void Awake()
        {
            base.Awake();
            // These handlers are added in Awake and removed in OnDestroy rather than on each
            // enable, so cup changes keep reaching this view while it is disabled. Removing them
            // in OnDestroy stops the static events from keeping a destroyed instance referenced.
            TournamentSelectorViewModel.OnPreviousCupSelected += OnPreviousCupSelected;
            TournamentSelectorViewModel.OnNextCupSelected += OnNextCupSelected;
            TournamentSelectorViewModel.OnSpecificCupSelected += OnSpecificCupSelected;
            TournamentSelectorViewModel.OnSelectCup += OnSelectCup;
        }

        private void OnEnable()
        {
            // This is a direct cast, so a non-tournament game mode throws here instead of yielding
            // null.
            _gameModeData = (TournamentGameModeData) StaticData.GameModeData;
            _currentCup = _gameModeData.SelectedCup;

            RefreshRacesInfo();
        }

        public UserProfile.ETournamentMode? GetDifficulty()
        {
            // Returns null until OnEnable has run, since _gameModeData is only set there.
            return _gameModeData?.Difficulty;
        }

        /// <summary>
        /// The selector calls this on every selection with the cup's availability and the compound
        /// name of the cup before it; selecting the fourth cup, for example, passes the third cup's
        /// name. That name fills the localized tournament_locked_condition format, and the
        /// UnlockCondition binding is then handed to OnSelectedCup listeners.
        /// </summary>
        private void OnSelectCup(bool isAvailable, string lastCupSelected)
        {
            string localizedUnlockCondition = TextLocalization.Localize("tournament_locked_condition");
            UnlockCondition.Value = string.Format(localizedUnlockCondition, lastCupSelected);
            Locked.Value = !isAvailable;

            OnSelectedCup.SafeCall(UnlockCondition);
        }

        private void OnDisable()
        {
            AbortImagesLoading();
        }

        private void OnDestroy()
        {
            TournamentSelectorViewModel.OnPreviousCupSelected -= OnPreviousCupSelected;
            TournamentSelectorViewModel.OnNextCupSelected -= OnNextCupSelected;
            TournamentSelectorViewModel.OnSpecificCupSelected -= OnSpecificCupSelected;
            TournamentSelectorViewModel.OnSelectCup -= OnSelectCup;
        }

        #endregion

        #region Events

        private void OnPreviousCupSelected()
        {
            // The signal is dispatched before the list is rebuilt. The selector has already
            // written the new SelectedCup when it raises this event, so reading it here gets the
            // new cup.
            OnCupChangedRight.Value.Dispatch();
            _currentCup = _gameModeData.SelectedCup;

            RefreshRacesInfo();
        }

        private void OnNextCupSelected()
        {
            OnCupChangedLeft.Value.Dispatch();
            _currentCup = _gameModeData.SelectedCup;

            RefreshRacesInfo();
        }

        private void OnSpecificCupSelected()
        {
            // The direction comes from positions in AvailableCups. Moving from index 1 to 3
            // dispatches the right signal. An equal or lower index dispatches the left one, as
            // does a new cup that is not found (-1).
            int previousIndex = GetCupIndex(_currentCup);
            int currentIndex = GetCupIndex(_gameModeData.SelectedCup);

            if (previousIndex < currentIndex)
            {
                OnCupChangedRight.Value.Dispatch();
            }
            else
            {
                OnCupChangedLeft.Value.Dispatch();
            }

            _currentCup = _gameModeData.SelectedCup;

            RefreshRacesInfo();
        }

        private int GetCupIndex(Cup cup)
        {
            // A linear scan that compares Cup references and returns -1 when no entry's Cup equals
            // the argument.
            for (int i = 0; i < _gameModeData.AvailableCups.Count; i++)
            {
                if (_gameModeData.AvailableCups[i].Cup == cup)
                {
                    return i;
                }
            }

            return -1;
        }
        #endregion

        #region Actions

        private void AbortImagesLoading()
        {
            // The list is null before the first refresh. Each binding's Dispose stops its pending
            // icon load.
            if (RaceDataList.Value != null)
            {
                for (int i = 0; i < RaceDataList.Value.Count; i++)
                {
                    RaceDataList.Value[i].Dispose();
                }
            }
        }

        private void RefreshRacesInfo()
        {
            // When no cup is selected (the selector clears SelectedCup on enable), the previous
            // race list stays in place.
            if (_currentCup == null)
            {
                return;
            }

            // Race lists come from the tournament config keyed by both the cup's ItemId and the
            // difficulty, so the same cup can show different races per difficulty.
            var cupData =
                SingletonResourceScriptableObject<TournamentConfigData>.Instance.GetCupData(_currentCup.ItemId,
                    _gameModeData.Difficulty);

            // The old coroutines are stopped before the list is replaced, so bindings that are no
            // longer displayed stop loading icons.
            AbortImagesLoading();

            // Each race id is resolved to a Race item and wrapped in a new binding, whose
            // constructor starts its icon load immediately.
            RaceDataList.Value =
                cupData.Races.Select(raceId => GameItemContainer.Instance.GetGameItem<Race>(raceId))
                       .Select(race => new TournamentRaceModelBinding(race))
                       .ToList();
        }
        #endregion

        #region Animations

        public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        #endregion
    }
}
