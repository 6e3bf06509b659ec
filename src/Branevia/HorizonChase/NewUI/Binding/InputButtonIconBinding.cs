/*
 * Draws an InputButton either as a controller button sprite or as key text. The device comes from
 * the button's own binding source when it has one. Otherwise it comes from the active menu
 * actions' device or the active device, and falls back to the right-side keyboard. A static pushed
 * MenuInputActions, shared by every instance, replaces the focused menu actions. Pushing or
 * popping it raises OnFocusedDeviceTypeChanged, and every enabled instance then redraws its last
 * button through SetValue. After the visuals are chosen, the "or" separator is shown only if a
 * later sibling is active, and the ContentSizeFitter can be re-run.
 */
using System.Collections;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using InControl;
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.Binding
{
    [BindingTypes(typeof(InputButton))]
    public class InputButtonIconBinding : UI.MVVM.Binding
    {
        /// <summary>
        /// Two display roots: SingleCharacterRoot and MultiCharacterRoot are swapped on text
        /// length, and only when both are assigned.
        /// </summary>
        public GameObject SingleCharacterRoot;
        public GameObject MultiCharacterRoot;
        /// <summary>
        /// RegularKeyRoot is for normal buttons and keys; TriggersRoot is for shoulder buttons.
        /// Both are hidden when nothing can be drawn.
        /// </summary>
        public GameObject RegularKeyRoot;
        public GameObject TriggersRoot;

        /// <summary>
        /// Size variant passed to ControllerButtonImageMapping.GetImage when the joystick sprite is
        /// looked up.
        /// </summary>
        public ImageSize ImageSize;

        public Image IconImage;
        public Image ShoulderImage;
        public Image ButtonBackgroundImage;
        public Text SingleCharacterText;
        public Text MultiCharacterText;
        public GameObject DirectionPivot;
        public GameObject OrPivot;

        /// <summary>
        /// When true, each SetValue re-runs the ContentSizeFitter through LayoutReordering and then
        /// leaves it disabled.
        /// </summary>
        public bool ResetContentSizeFitter = false;

        /// <summary>
        /// Last InputButton given to SetValue, replayed when the focused device type changes; null
        /// until a button has been bound.
        /// </summary>
        private InputButton _currentValue;
        /// <summary>
        /// Set while HandleFocusedDeviceTypeChanged redraws, so a nested raise of the event during
        /// that redraw is ignored.
        /// </summary>
        private bool _handlingFocusedDeviceTypeChanged;

        /// <summary>
        /// Static, so one push affects every instance; while non-null it takes precedence over
        /// InputHandler.Instance.FocusedMenuInputActions.
        /// </summary>
        private static MenuInputActions _pushedMenuActions;

        public static void PushMenuActions(MenuInputActions actions)
        {
            _pushedMenuActions = actions;
            // Re-raising the device event is what makes already-visible bindings redraw against
            // the pushed actions.
            InputHandler.Instance.OnFocusedDeviceTypeChanged.SafeCall();
        }

        public static void PopMenuActions()
        {
            _pushedMenuActions = null;
            // Clearing the pushed actions and re-raising the event puts every instance back on the
            // focused menu actions.
            InputHandler.Instance.OnFocusedDeviceTypeChanged.SafeCall();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Subscribed per enable and removed in OnDisable, so only enabled bindings react to
            // device changes.
            InputHandler.Instance.OnFocusedDeviceTypeChanged += HandleFocusedDeviceTypeChanged;
        }

        private void OnDisable()
        {
            InputHandler.Instance.OnFocusedDeviceTypeChanged -= HandleFocusedDeviceTypeChanged;
        }

        private void HandleFocusedDeviceTypeChanged()
        {
            if (_handlingFocusedDeviceTypeChanged)
            {
                return;
            }

            // Bindings inside a legend whose TargetPlayer is above zero keep their current icon;
            // only those with no legend, or with target player 0, follow the focused device.
            var legend = GetComponentInParent<ScreenMappedActions.ScreenMappedLegendViewModel>();
            if (legend != null && (int)legend.TargetPlayer > 0)
            {
                return;
            }

            _handlingFocusedDeviceTypeChanged = true;
            // If no button was ever bound, _currentValue is null; SetValue then skips the icon
            // logic but still updates OrPivot and starts the layout coroutine.
            SetValue(_currentValue);
            _handlingFocusedDeviceTypeChanged = false;
        }

        protected override void SetValue(object obj)
        {
            base.SetValue(obj);

            if (obj is InputButton button)
            {
                // The value is stored before the early returns below, so a later device change can
                // still redraw it once InputHandler and menu actions exist.
                _currentValue = button;
                bool multiCharacter = false;
                string buttonText = null;

                // These returns also skip the OrPivot update and the layout coroutine.
                if (InputHandler.Instance == null) return;
                MenuInputActions activeMenuActions = _pushedMenuActions ?? InputHandler.Instance.FocusedMenuInputActions;
                if (activeMenuActions == null) return;

                InputDeviceStyle deviceStyle;
                InputDeviceClass deviceClass;
                InputDevice nonNullDevice = null;
                // Without a binding source the device is resolved in order: menu actions device,
                // then the active device, then KeyboardDevice.RightSide if it is still null or
                // InputDevice.Null. With a binding source, nonNullDevice stays null.
                if (button.BindingSource == null)
                {
                    nonNullDevice = activeMenuActions.Device ?? InputHandler.Instance.ActiveDevice;
                    if (nonNullDevice == null || nonNullDevice == InputDevice.Null)
                    {
                        nonNullDevice = KeyboardDevice.RightSide;
                    }
                    deviceStyle = nonNullDevice.DeviceStyle;
                    deviceClass = nonNullDevice.DeviceClass;
                }
                else
                {
                    deviceStyle = button.BindingSource.DeviceStyle;
                    deviceClass = button.BindingSource.DeviceClass;
                }

                EControllerType controllerType =
                    ControllerTypeHelper.FromInControlDeviceStyle(deviceStyle, deviceClass, nonNullDevice);
                InputControlType inputControlToShow = button.Button;
                Key keyboardKey = button.KeyboardKey;

                // Submit and Cancel ignore the button's own control and key and show whatever the
                // active menu actions map to those actions; every other action keeps the button's
                // values.
                switch (button.MenuAction)
                {
                    case EMenuAction.Submit:
                        activeMenuActions.GetSubmitButtons(out inputControlToShow, out keyboardKey);
                        break;

                    case EMenuAction.Cancel:
                        activeMenuActions.GetCancelButtons(out inputControlToShow, out keyboardKey);
                        break;
                }

                // The joystick branch needs both a real control and a joystick controller type;
                // otherwise a keyboard key is tried.
                if (inputControlToShow != InputControlType.None && controllerType.IsJoystick())
                {
                    // Joystick button
                    bool hasFlatShapes;
                    // hasFlatShapes set by the lookup turns the button background image off below.
                    Sprite image = ControllerButtonImageMapping.GetImage(controllerType, inputControlToShow,
                        ImageSize, out hasFlatShapes);

                    // The text and the icon are exclusive: the text is shown only when no sprite
                    // was found.
                    if (SingleCharacterText != null)
                    {
                        SingleCharacterText.gameObject.SetActive(image == null);
                    }

                    if (IconImage != null)
                    {
                        IconImage.gameObject.SetActive(image != null);
                    }

                    if (ButtonBackgroundImage != null)
                    {
                        ButtonBackgroundImage.enabled = !hasFlatShapes;
                    }

                    // Shoulder buttons are drawn under TriggersRoot instead of RegularKeyRoot.
                    bool isShoulderButton = InputButton.IsShoulderButton(inputControlToShow);

                    if (RegularKeyRoot != null)
                    {
                        RegularKeyRoot.gameObject.SetActive(!isShoulderButton);
                    }

                    if (TriggersRoot != null)
                    {
                        TriggersRoot.gameObject.SetActive(isShoulderButton);
                    }

                    if (image != null)
                    {
                        if (IconImage != null)
                        {
                            IconImage.sprite = image;
                            IconImage.SetNativeSize();
                        }

                        if (ShoulderImage != null)
                        {
                            ShoulderImage.sprite = image;
                            ShoulderImage.SetNativeSize();
                        }
                    }
                    else
                    {
                        // The fallback text is the control's enum name in upper case; for example,
                        // Action1 gives "ACTION1", which has more than one character and so uses
                        // the multi-character text.
                        buttonText = inputControlToShow.ToString().ToUpperInvariant();
                    }

                    // Rotation is about Z from an up-pointing graphic: up 0, down 180, left 90,
                    // right 270 (positive Z turns counter-clockwise in Unity). Any other control
                    // hides the pivot.
                    if (DirectionPivot != null)
                    {
                        switch (inputControlToShow)
                        {
                            case InputControlType.LeftStickUp:
                            case InputControlType.RightStickUp:
                            case InputControlType.DPadUp:
                                DirectionPivot.SetActive(true);
                                DirectionPivot.transform.localRotation = Quaternion.Euler(0, 0, 0);
                                break;

                            case InputControlType.LeftStickDown:
                            case InputControlType.RightStickDown:
                            case InputControlType.DPadDown:
                                DirectionPivot.SetActive(true);
                                DirectionPivot.transform.localRotation = Quaternion.Euler(0, 0, 180f);
                                break;

                            case InputControlType.LeftStickLeft:
                            case InputControlType.RightStickLeft:
                            case InputControlType.DPadLeft:
                                DirectionPivot.SetActive(true);
                                DirectionPivot.transform.localRotation = Quaternion.Euler(0, 0, 90f);
                                break;

                            case InputControlType.LeftStickRight:
                            case InputControlType.RightStickRight:
                            case InputControlType.DPadRight:
                                DirectionPivot.SetActive(true);
                                DirectionPivot.transform.localRotation = Quaternion.Euler(0, 0, 270f);
                                break;

                            default:
                                DirectionPivot.SetActive(false);
                                break;
                        }
                    }
                }
                else if (keyboardKey != Key.None && controllerType.IsKeyboard())
                {
                    // Keyboard
                    buttonText = GetKeyName(keyboardKey);

                    if (SingleCharacterText != null)
                    {
                        SingleCharacterText.gameObject.SetActive(true);
                    }

                    if (IconImage != null)
                    {
                        IconImage.gameObject.SetActive(false);
                    }

                    if (RegularKeyRoot != null)
                    {
                        RegularKeyRoot.gameObject.SetActive(true);
                    }
                    if (TriggersRoot != null)
                    {
                        TriggersRoot.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Nothing
                    if (RegularKeyRoot != null)
                    {
                        RegularKeyRoot.gameObject.SetActive(false);
                    }
                    if (TriggersRoot != null)
                    {
                        TriggersRoot.gameObject.SetActive(false);
                    }
                }

                // Null, empty or one-character text counts as single-character. For example, KeyA
                // gives "a" (single) and Escape gives "ESC" (multi).
                if (!string.IsNullOrEmpty(buttonText))
                {
                    multiCharacter = buttonText.Length > 1;
                }

                // Only the chosen text component is written; the other keeps whatever text it had
                // before.
                if (multiCharacter)
                {
                    if (MultiCharacterText != null)
                    {
                        MultiCharacterText.text = buttonText;
                    }
                }
                else
                {
                    if (SingleCharacterText != null)
                    {
                        SingleCharacterText.text = buttonText;
                    }
                }

                // Activate root display
                if (SingleCharacterRoot != null && MultiCharacterRoot != null)
                {
                    SingleCharacterRoot.SetActive(!multiCharacter);
                    MultiCharacterRoot.SetActive(multiCharacter);
                }
            }

            // Runs for any bound value, not just InputButton.
            if (OrPivot != null)
            {
                OrPivot.SetActive(!IsLastActiveSibling());
            }

            // Starts a new coroutine on every SetValue.
            StartCoroutine(LayoutReordering());
        }

        /// <summary>
        /// Turning the fitter off and on forces a fresh size calculation. After the end of the
        /// frame it is left disabled, so the size stays fixed until the next SetValue enables it
        /// again.
        /// </summary>
        IEnumerator LayoutReordering()
        {
            ContentSizeFitter csf = GetComponent<ContentSizeFitter>();
            if (ResetContentSizeFitter && csf != null)
            {
                csf.enabled = false;
                csf.enabled = true;
                yield return new WaitForEndOfFrame();
                csf.enabled = false;
            }
        }

        /// <summary>
        /// Returns false as soon as any later sibling is active in the hierarchy. For example, with
        /// siblings [A, this, B inactive] it returns true. The transform must have a parent.
        /// </summary>
        private bool IsLastActiveSibling()
        {
            for (var i = transform.GetSiblingIndex() + 1; i < transform.parent.childCount; ++i)
            {
                if (transform.parent.GetChild(i).gameObject.activeInHierarchy) return false;
            }

            return true;
        }

        /// <summary>
        /// Works from the lower-cased enum name, so prefix checks and substrings are lower case.
        /// </summary>
        private static string GetKeyName(Key key)
        {
            string keyName = key.ToString().ToLowerInvariant();
            if (keyName.StartsWith("key"))
            {
                // Letter keys lose the prefix and stay lower case; for example, KeyA becomes
                // "keya" and then "a".
                return keyName.Substring(3);
            }

            if (keyName.StartsWith("pad"))
            {
                // The localized numpad format is upper-cased and then filled with the key's
                // symbol; for example, Pad5 inserts "5" and PadDivide inserts "/".
                string numPadFormat = TextLocalization.Localize("keyboard_numpad_format").ToUpperInvariant();
                string content;
                switch (key)
                {
                    case Key.PadDivide:
                        content = "/";
                        break;

                    case Key.PadMultiply:
                        content = "*";
                        break;

                    case Key.PadMinus:
                        content = "-";
                        break;

                    case Key.PadPlus:
                        content = "+";
                        break;

                    case Key.PadEnter:
                        content = "ENTER";
                        break;

                    case Key.PadPeriod:
                        content = ".";
                        break;

                    default:
                        content = keyName.Substring(3);
                        break;
                }

                return string.Format(numPadFormat, content);
            }

            switch (key)
            {
                case Key.Escape:
                    return "ESC";

                case Key.Backquote:
                    return "`";

                case Key.Minus:
                    return "-";

                case Key.Equals:
                    return "=";

                case Key.LeftBracket:
                    return "[";

                case Key.RightBracket:
                    return "]";

                case Key.Backslash:
                    return "\\";

                case Key.Semicolon:
                    return ";";

                case Key.Quote:
                    return "'";

                case Key.Return:
                    return "ENTER";

                case Key.Comma:
                    return ",";

                case Key.Period:
                    return ".";

                case Key.Slash:
                    return "/";

                default:
                    // Other keys look up "keyboard_" plus the lower-case name (Space gives
                    // "keyboard_space"). The upper-cased translation is used when one exists,
                    // otherwise the upper-cased enum name.
                    var localizationKey = "keyboard_" + keyName;
                    if (TextLocalization.Exists(localizationKey))
                    {
                        return TextLocalization.Localize(localizationKey).ToUpperInvariant();
                    }
                    return key.ToString().ToUpperInvariant();
            }
        }
    }
}
