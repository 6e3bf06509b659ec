/*
 * Binding model for one row of an options screen, and its type decides which public constructor
 * applies. A dotted slider holds a value from 0 to 1. A dropdown or left/right picker holds an
 * index into a list of option strings. An input-button list shows the bindings of one input
 * action. Each public constructor first runs the shared private one and then throws
 * ArgumentException if the type does not fit its arguments. Changes report back through the value,
 * index or mapping callback passed in. Rebinding listens through InControl for the next key or
 * control, then turns UI input back on and rebuilds the listed buttons.
 */
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using InControl;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.ModelBinding
{
    [Serializable, BindingModel]
    public class OptionsItemModelBinding : BaseModelBinding, IDisposable
    {
        public EOptionsItemType Type;
        public string Name;
        
        /// <summary>
        /// Display copy of _originalOptions that UpdateTexts rebuilds; it stays null for slider and
        /// button-list rows.
        /// </summary>
        public List<string> Options;

        public bool ShouldLocalizeOptions;
        public EInputAction MappedAction;
        
        [ExcludeFromBinding] 
        public PlayerAction MappedBindings;

        public PlayerInfoModelBinding PlayerInfo;
        
        private readonly string _originalName;
        private readonly List<string> _originalOptions;
        private readonly bool _shouldLocalizeName;
        private readonly bool _shouldLocalizeOptions;


        public Dropdown dropdown;
        public bool SelectionForced;

        private readonly Action<int> _onSelectedIndexChanged;
        private readonly Action<float> _onCurrentValueChanged;
        private readonly Action _onOptionSelected;
        private readonly Action _onOptionDeselected;
        private readonly Action<EInputAction, PlayerAction> _onMappingChanged;

        /// <summary>
        /// Buttons shown for MappedAction, limited to the player's device class; UpdateButtons
        /// rebuilds this list.
        /// </summary>
        public List<InputButton> MappedButtons = new List<InputButton>();

        private OptionsItemModelBinding(string name, EOptionsItemType type, bool shouldLocalizeName)
        {
            _originalName = name;
            _shouldLocalizeName = shouldLocalizeName;
            Type = type;

            // At this point _originalOptions is not set yet, so Options stays null. The list
            // constructor calls UpdateTexts again once the options are in place.
            UpdateTexts();
        }

        public OptionsItemModelBinding(string name, EOptionsItemType type, float defaultValue, Action<float> onCurrentValueChanged, bool shouldLocalizeName, Action onOptionSelected = null, Action onOptionDeselected = null)
            : this(name, type, shouldLocalizeName)
        {
            if (type != EOptionsItemType.DottedSlider)
            {
                throw new ArgumentException("Invalid parameters for type");
            }

            CurrentValue = defaultValue;
            _onCurrentValueChanged = onCurrentValueChanged;
            _onOptionSelected = onOptionSelected;
            _onOptionDeselected = onOptionDeselected;
        }

        public OptionsItemModelBinding(string name, EOptionsItemType type, IEnumerable<string> options, int defaultIndex, Action<int> onSelectedIndexChanged, bool shouldLocalizeName, bool shouldLocalizeOptions)
            : this(name, type, shouldLocalizeName)
        {
            if (type != EOptionsItemType.Dropdown && type != EOptionsItemType.LeftRight)
            {
                throw new ArgumentException("Invalid parameters for type");
            }

            // ToList takes a copy, so later changes to the passed sequence do not reach this row.
            _originalOptions = options.ToList();
            _shouldLocalizeOptions = shouldLocalizeOptions;

            // defaultIndex is not range-checked here; SelectedOption only raises negative values
            // to 0.
            SelectedOptionIndex = defaultIndex;
            _onSelectedIndexChanged = onSelectedIndexChanged;

            UpdateTexts();
        }

        public OptionsItemModelBinding(string name, EOptionsItemType type, PlayerInfoModelBinding playerInfo, EInputAction action, PlayerAction bindings, Action<EInputAction, PlayerAction> onCurrentValueChanged, bool shouldLocalizeName)
            : this(name, type, shouldLocalizeName)
        {
            if (type != EOptionsItemType.InputButtonList)
            {
                throw new ArgumentException("Invalid parameters for type");
            }

            MappedAction = action;
            MappedBindings = bindings;
            _onMappingChanged = onCurrentValueChanged;
            PlayerInfo = playerInfo;

            UpdateButtons();
        }

        public int SelectedOptionIndex { get; private set; }
        /// <summary>
        /// The index held before the last change made through SetSelectedIndex;
        /// RollbackDropdownSelection returns to it.
        /// </summary>
        public int RollbackSelectionIndex { get; private set; }

        public string SelectedOption
        {
            get
            {
                // Reading the property with a negative index resets the stored index to 0 as a
                // side effect.
                if (SelectedOptionIndex < 0)
                {
                    SelectedOptionIndex = 0;
                }

                if (Options != null && Options.Count > 0)
                {
                    return Options[SelectedOptionIndex];
                }

                return null;
            }
        }

        public float CurrentValue { get; private set; }

        public void SetSelectedIndex(int index, bool wrap = true, bool notify = true)
        {
            int newIndex;
            if (wrap)
            {
                // Wrapping with 4 options: -1 becomes (-1 + 4) % 4 = 3, and 4 becomes 0.
                newIndex = (index + Options.Count) % Options.Count;
            }
            else
            {
                // Clamping with 4 options: -1 becomes 0 and 4 becomes 3.
                newIndex = Mathf.Clamp(index, 0, Options.Count - 1);
            }

            // Selecting the current index does nothing: no notify, no callback, and the rollback
            // index stays as it was.
            if (newIndex != SelectedOptionIndex)
            {
                RollbackSelectionIndex = SelectedOptionIndex;
                SelectedOptionIndex = newIndex;
                // notify only controls the view refresh. The owner's callback below still fires.
                if(notify)
                    NotifyChanges();
                _onSelectedIndexChanged.SafeCall(SelectedOptionIndex);
            }
        }

        public void SelectPrevious(bool wrap = true, bool notify = true) => SetSelectedIndex(SelectedOptionIndex - 1, wrap, notify);

        public void SelectNext(bool wrap = true, bool notify = true) => SetSelectedIndex(SelectedOptionIndex + 1, wrap, notify);

        public void RollbackDropdownSelection()
        {
            // Unlike SetSelectedIndex, this call and ForceSelection skip _onSelectedIndexChanged
            // and leave RollbackSelectionIndex unchanged. SelectionForced is set in both and is
            // not cleared anywhere in this class.
            SelectionForced = true;
            SelectedOptionIndex = RollbackSelectionIndex;
            NotifyChanges();
        }

        public void ForceSelection(int index)
        {
            SelectionForced = true;
            SelectedOptionIndex = index;
            NotifyChanges();
        }

        public void IncrementValue(float offset)
        {
            // The value stays within 0 to 1; for example, 0.9 plus 0.2 gives 1.0.
            CurrentValue = Mathf.Clamp01(CurrentValue + offset);
            _onCurrentValueChanged.SafeCall(CurrentValue);
        }

        public void ListenForInputBinding()
        {
            if (MappedBindings == null)
            {
                return;
            }

            // At most two bindings of each source type are kept for the action.
            MappedBindings.ListenOptions.MaxAllowedBindingsPerType = 2;
            // With the UI input module off, the press being captured is not also handled as menu
            // navigation.
            UIUtils.InControlInputModule.enabled = false;
            UIUtils.InControlInputModule.allowMouseInput = false;
            // Only input from the kind of device the player is currently using is accepted.
            MappedBindings.ListenOptions.IncludeKeys = PlayerInfo.CurrentDevice.DeviceClass == InputDeviceClass.Keyboard;
            MappedBindings.ListenOptions.IncludeControllers = PlayerInfo.CurrentDevice.DeviceClass == InputDeviceClass.Controller;
            // The handler is added on each listen and removed in OnBindingAdded or Dispose.
            MappedBindings.ListenOptions.OnBindingAdded += OnBindingAdded;
            MappedBindings.ListenForBinding();
        }

        private void OnBindingAdded(PlayerAction playerAction, BindingSource bindingSource)
        {
            // UI input is turned back on before the refresh and the mapping callback run.
            StopListeningForInputBinding();
            MappedBindings.ListenOptions.OnBindingAdded -= OnBindingAdded;
            ForceRefresh();
            _onMappingChanged.SafeCall(MappedAction, MappedBindings);
        }

        public void StopListeningForInputBinding()
        {
            UIUtils.InControlInputModule.enabled = true;
            UIUtils.InControlInputModule.allowMouseInput = true;
            // Both keys and controllers are accepted again after listening ends.
            MappedBindings.ListenOptions.IncludeKeys = true;
            MappedBindings.ListenOptions.IncludeControllers = true;
        }

        public void OnSelect() => _onOptionSelected?.Invoke();

        public void OnDeselect() => _onOptionDeselected?.Invoke();

        private void UpdateButtons()
        {
            if (Type != EOptionsItemType.InputButtonList)
            {
                return;
            }

            var focusedPlayer = InputHandler.Instance.FocusedPlayer;
            if (focusedPlayer == null)
            {
                return;
            }

            // The focused player only decides whether buttons are rebuilt. The device class comes
            // from this row's PlayerInfo.
            var deviceClass = PlayerInfo.InputHandler.User.CurrentDevice.DeviceClass;

            MappedButtons.Clear();

            // A keyboard shows only key bindings, and any other device class shows only bindings
            // that are not key bindings.
            foreach (var input in MappedBindings.Bindings)
            {
                if (deviceClass == InputDeviceClass.Keyboard)
                {
                    if (input.BindingSourceType != BindingSourceType.KeyBindingSource)
                    {
                        continue;
                    }
                }
                else if (input.BindingSourceType == BindingSourceType.KeyBindingSource)
                {
                    continue;
                }

                MappedButtons.Add(new InputButton(input));
                // Bound views are notified once for each added button. If no binding matches,
                // nothing is notified here.
                NotifyChanges();
            }
        }

        public void UpdateTexts()
        {
            // Texts are always built from the stored originals, so repeated calls never localize
            // an already localized string.
            Name = _shouldLocalizeName ? TextLocalization.Localize(_originalName) : _originalName;

            if (_originalOptions != null)
            {
                Options = _originalOptions.Select(option => _shouldLocalizeOptions ? TextLocalization.Localize(option) : option).ToList();
            }

            NotifyChanges();
        }

        public void ForceRefresh()
        {
            NotifyChanges();
            // Notifies first and then rebuilds the buttons, and UpdateButtons notifies again for
            // each button it adds.
            UpdateButtons();
        }

        public void MappingChange() => _onMappingChanged.SafeCall(MappedAction, MappedBindings);

        public void Dispose()
        {
            // The only cleanup is removing the pending binding listener, so a row thrown away
            // mid-listen gets no later callback.
            if (MappedBindings != null)
            { 
                MappedBindings.ListenOptions.OnBindingAdded -= OnBindingAdded;
            }
        }
    }
}
