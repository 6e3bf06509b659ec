/*
 * Drives the tournament cup picker: it lists the cups of the chosen difficulty with their
 * availability and best-finish trophy, tracks one selected cup, and starts the tournament on it. A
 * selection comes either from clicking a cup binding, which calls SelectCup, or from left/right
 * menu input in Update, which steps the index with wrap-around. Both paths go through
 * SelectCupIndex, which updates the highlight, writes SelectedCup into the shared
 * TournamentGameModeData and raises OnSelectCup. The static events raised afterwards are what
 * TournamentRacesViewModel uses to refresh its race list. The last selected index is remembered
 * across enables and reset to -1 on the move from TOURNAMENT_SELECTION to TOURNAMENT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Model.Game;
using Branevia.UI.Base;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using com.branevia.retroracers.model.item.game.cup;
using InControl;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class TournamentCupModelBinding : BaseModelBinding
    {
        public bool IsSelected { get; private set; }

        public bool IsAvailable;

        public bool HasTrophy;
        public Sprite TrophySprite;
        public Color TrophyColor;

        [ExcludeFromBinding]
        public Cup Cup;

        /// <summary>
        /// The selector that created this binding; SelectCup forwards to it.
        /// </summary>
        private readonly TournamentSelectorViewModel _owner;

        public TournamentCupModelBinding (TournamentSelectorViewModel owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Only available cups respond to clicks. Locked ones can still be reached with left/right
        /// input, and StartTournament refuses them.
        /// </summary>
        public void SelectCup()
        {
            if (IsAvailable)
            {
                _owner.SelectCup(this);
            }
        }

        /// <summary>
        /// Both mark methods return early when the flag is unchanged, so NotifyChanges fires only
        /// on a real change.
        /// </summary>
        public void MarkAsSelected()
        {
            if (IsSelected)
            {
                return;
            }

            IsSelected = true;
            NotifyChanges();
        }

        public void MarkAsNotSelected()
        {
            if (!IsSelected)
            {
                return;
            }

            IsSelected = false;
            NotifyChanges();
        }
    }

    public class TournamentSelectorViewModel : Branevia.UI.MVVM.ViewModel
    {
        #region Bindings

        public PropertyBinding<string> SelectedCupCompoundName;
        public PropertyBinding<List<TournamentCupModelBinding>> CupDataList;
        public PropertyBinding<List<TournamentCupModelBinding>> UnlockedCups;

        public Sprite GoldTrophy;
        public Sprite SilverTrophy;
        public Sprite BronzeTrophy;

        public Color GoldColor;
        public Color SilverColor;
        public Color BronzeColor;

        #endregion

        #region Unity Callbacks

        private void Start ()
        {
            // Before the change, so the remembered cup is dropped before OnEnable lists the cups.
            UIManager.Instance.OnBeforeViewStateChange += OnAfterViewStateChange;
        }

        private void OnEnable()
        {
            _gameModeData = (TournamentGameModeData)StaticData.GameModeData;

            if (_gameModeData == null)
            {
                return;
            }

            // SelectedCup is cleared before the rebuild, so it stays null if no cup ends up
            // selected below.
            _gameModeData.SelectedCup = null;

            List<TournamentCupModelBinding> cups = new List<TournamentCupModelBinding>();

            foreach (TournamentGameModeData.CupAvailabilityInfo cup in _gameModeData.AvailableCups)
            {
                // Only cups matching the stored Difficulty are listed, so list indices count
                // within that difficulty.
                if (cup.Difficulty != _gameModeData.Difficulty)
                {
                    continue;
                }

                // Availability is recomputed on every enable before it is copied into the binding.
                cup.RefreshAvailabilityInfo();

                TournamentCupModelBinding cupModelBinding = new TournamentCupModelBinding(this)
                {
                    Cup = cup.Cup,
                    IsAvailable = cup.IsAvailable
                };

                // A best position of 1, 2 or 3 picks the gold, silver or bronze sprite and color.
                // Any other value shows no trophy.
                switch (cup.BestPosition)
                {
                    case 1:
                        cupModelBinding.HasTrophy = true;
                        cupModelBinding.TrophySprite = GoldTrophy;
                        cupModelBinding.TrophyColor = GoldColor;
                        break;
                    case 2:
                        cupModelBinding.HasTrophy = true;
                        cupModelBinding.TrophySprite = SilverTrophy;
                        cupModelBinding.TrophyColor = SilverColor;
                        break;
                    case 3:
                        cupModelBinding.HasTrophy = true;
                        cupModelBinding.TrophySprite = BronzeTrophy;
                        cupModelBinding.TrophyColor = BronzeColor;
                        break;
                    default:
                        cupModelBinding.HasTrophy = false;
                        break;
                }
                
                cups.Add(cupModelBinding);
            }

            CupDataList.Value = cups;

            // _cachedCupIndex holds the last selected index. As an int field it starts at 0, so it
            // is -1 only after OnAfterViewStateChange has reset it. In that case the first
            // available cup is chosen, or nothing is selected if no cup is available.
            if (_cachedCupIndex != -1)
            {
                SelectCupIndex(_cachedCupIndex);
            }
            else
            {
                var firstCup = CupDataList.Value.FirstOrDefault(c => c.IsAvailable);
                if (firstCup != null)
                {
                    SelectCup(firstCup);
                }
            }
            
            // While this screen is shown, hovering moves focus and focus is not restored
            // automatically; OnDisable sets both flags back.
            InputModuleController.FocusMouseOnHover = true;
            InputModuleController.AutoRestoreFocus = false;

            // This subscription is made on each enable and removed in OnDisable, in addition to
            // the one made once in Start.
            UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
        }

        private void UIStateManagerOnOnAfterDisableLayer(int i)
        {
            if (i == 1 && _cachedCupIndex == -1)
            {
                SelectCupIndex(1);
                SelectCupIndex(0);
            }
        }

        private void OnDisable()
        {
            // Clearing the list and setting the world tournament value to 0 leaves no cup shown
            // while the screen is off.
            CupDataList.Value = null;

            InputModuleController.FocusMouseOnHover = false;
            InputModuleController.AutoRestoreFocus = true;
            WorldAnimationViewModel.Instance.SetTournamentInt(0);

            UIStateManager.OnAfterDisableLayer -= UIStateManagerOnOnAfterDisableLayer;
            UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
        }

        private void OnAfterViewStateChange(string from, string to, int layer, object context)
        {
            if (from == "TOURNAMENT_SELECTION" && to == "TOURNAMENT")
            {
                // Moving forward into the tournament drops the remembered cup (another level's
                // index), so this visit starts at the first available cup.
                _cachedCupIndex = -1;
            }
        }

        private void Update()
        {
            // Input is handled only when layer 0 is the top active layer, the same guard that
            // StartTournament and Back use.
            if (UIStateManager.GetTopActiveLayer() != 0)
            {
                return;
            }
            
            if (InputHandler.Instance == null)
            {
                return;
            }

            MenuInputActions inputActions = InputHandler.Instance.FocusedMenuInputActions;

            if (inputActions.Left.WasPressed)
            {
                // The index and SelectedCup are updated before the event is raised, so
                // TournamentRacesViewModel reads the new cup when it handles
                // OnPreviousCupSelected.
                IncrementSelectedCupIndex(-1);
                OnPreviousCupSelected.SafeCall();
            }
            else if (inputActions.Right.WasPressed)
            {
                IncrementSelectedCupIndex(1);    
                OnNextCupSelected.SafeCall();
            }
        }

        #endregion

        #region Events

        public static event Action OnPreviousCupSelected;
        public static event Action OnNextCupSelected;
        public static event Action OnSpecificCupSelected;
        public static event Action<bool, string> OnSelectCup;
        #endregion

        #region Actions
        
        /// <summary>
        /// Looks the binding up by its position in the list. The index-based path raises
        /// OnSelectCup before OnSpecificCupSelected fires.
        /// </summary>
        public void SelectCup(TournamentCupModelBinding sender)
        {
            SelectCupIndex(CupDataList.Value.IndexOf(sender));
            OnSpecificCupSelected.SafeCall();
        }

        private void IncrementSelectedCupIndex(int increment, int wrapCount = 0)
        {
            // With wrapCount at its default of 0, this returns only for an empty list, which
            // avoids a modulo by zero.
            int count = CupDataList.Value.Count;
            if (wrapCount >= count)
            {
                return;
            }

            // Adding count keeps the left operand non-negative, since C#'s % keeps the sign of the
            // dividend. With 5 cups, index 0 and increment -1 give (0 - 1 + 5) % 5 = 4, and index
            // 4 with +1 gives 10 % 5 = 0.
            _selectedCupIndex = (_selectedCupIndex + increment + count) % count;

            SelectCupIndex(_selectedCupIndex);
        }
        
        private void SelectCupIndex (int index)
        {
            _selectedCupIndex = index;

            // _currentSelected is null on the first selection. After that, the previous highlight
            // is cleared before the new one is set.
            if (_currentSelected != null)
            {
                _currentSelected.MarkAsNotSelected();
            }

            _currentSelected = CupDataList.Value[_selectedCupIndex];
            _currentSelected.MarkAsSelected();
            // The races view puts this previous cup's compound name into the unlock condition.
            // Index 3 passes the name of the cup at index 2, and index 0 clamps to 0 and passes
            // its own name.
            int previousIndex = Mathf.Clamp(_selectedCupIndex - 1, 0, 12);
            OnSelectCup.SafeCall(_currentSelected.IsAvailable, LocalizationManager.GetCompoundCupName(CupDataList.Value[previousIndex].Cup));
            
            _gameModeData.SelectedCup = _currentSelected.Cup;
            SelectedCupCompoundName.Value = LocalizationManager.GetCompoundCupName(_currentSelected.Cup);
            // The world animation value is the index plus one, so the first cup sends 1 and index
            // 2 sends 3. 0 is set only by OnDisable and Back.
            WorldAnimationViewModel.Instance.SetTournamentInt(1 + _selectedCupIndex);
            // Remembered so that the next OnEnable reselects this cup, unless the forward move
            // into TOURNAMENT resets it.
            _cachedCupIndex = _selectedCupIndex;
        }

        public void StartTournament ()
        {
            if (UIStateManager.GetTopActiveLayer() != 0)
            {
                return;
            }

            // A locked cup can be highlighted with left/right input, so starting is refused here.
            if (!_currentSelected.IsAvailable)
            {
                return;
            }

            UIStateManager.ShowNext ();
            // ShowNext runs first, and then the parent canvas's OnTournamentSelected signal is
            // dispatched.
            GetComponentInParent<UICanvasViewModel>().OnTournamentSelected.Value.Dispatch();
        }

        public void Back ()
        {
            if (UIStateManager.GetTopActiveLayer() != 0)
            {
                return;
            }

            // Resets the world animation value before returning to the previous state.
            WorldAnimationViewModel.Instance.SetTournamentInt(0);
            UIStateManager.ShowPrevious ();
        }
        #endregion

        private TournamentGameModeData _gameModeData;
        /// <summary>
        /// _selectedCupIndex is the live selection. _cachedCupIndex is kept for the next OnEnable,
        /// where -1 means pick the first available cup.
        /// </summary>
        private int _selectedCupIndex;
        private int _cachedCupIndex;
        private TournamentCupModelBinding _currentSelected;
    }
}
