using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.UI.MVVM;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class VirtualKeyboardViewModel : Branevia.UI.MVVM.ViewModel, IPreLoad
    {
        public event Action OnEditFinished;
        public event Action OnEditCanceled;

        public ToggleGroup PicturesRoot;
        public PropertyBinding<bool> IsPs4;
        public PropertyBinding<bool> IsXbox;
        public PropertyBinding<bool> ShowKeyboardUp;
        public PropertyBinding<bool> ShowKeyboardDown;
        public PropertyBinding<bool> ShowKeys;
        public PropertyBinding<bool> IsUpperCase;

        private List<Toggle> _pictures = new List<Toggle>();
        private InputField _targetInputField;
        private Event _keyEvent;
        private bool _isUpperCase = false;
        private MenuInputActions _inputActions;
        private float _activationTime;
        private bool _justStarted;
        private UserLoginUserViewModel _currentTarget;
        private readonly List<Text> _buttonLabels = new List<Text>();


        public bool IsVisible
        {
            get
            {
                return ShowKeyboardUp.Value || ShowKeyboardDown.Value;
            }
        }


        public int SelectedAvatarId { get; private set; }

        public void Show(UserLoginUserViewModel target, bool showKeys)
        {
            Vector3 p = transform.localPosition;
            p.y = target.transform.localPosition.y;
            transform.localPosition = p;
            bool up = p.y > -100;
            ShowKeyboardUp.Value = !up;
            ShowKeyboardDown.Value = up;
            ShowKeys.Value = showKeys;
            SetCharacterCase(true);

            _currentTarget = target;
            var firstButton = GetComponentInChildren<ButtonStartsSelected>(true);
            _targetInputField.interactable = true;
            _activationTime = 0f;
            if (!showKeys)
            {
                SelectionHelper.Select (_targetInputField.gameObject);
            }
            else
            {
                _targetInputField.ActivateInputField();
                if (firstButton != null)
                {
                    StartCoroutine(SelectFirstButtonRoutine(firstButton.gameObject));
                }
            }
            int avId = target.User != null ? target.User.AvatarId-1 : 0;
            _pictures[avId].isOn = true;
            _justStarted = true;
        }

        private System.Collections.IEnumerator SelectFirstButtonRoutine(GameObject firstButton)
        {
            var animator = firstButton.GetComponent<Animator>();
            _targetInputField.MoveTextEnd(false);
            yield return new WaitUntil(() => animator.isInitialized);
            _targetInputField.MoveTextEnd(false);
            yield return null;
            _targetInputField.MoveTextEnd(false);
            yield return null;
            SelectionHelper.Select(firstButton);
            _targetInputField.MoveTextEnd(false);
        }

        public void Hide()
        {
            _targetInputField.DeactivateInputField();
            _targetInputField.interactable = false;

            ShowKeyboardUp.Value = false;
            ShowKeyboardDown.Value = false;
            InputHandler.Instance.SetFocusedPlayer(0);
        }

        public void SetInputActions(MenuInputActions inputActions)
        {
            InputDevice device = inputActions.Device;
            EControllerType nativeControllerType = ControllerTypeHelper.FromInControlDevice(device);
            IsPs4.Value = nativeControllerType == EControllerType.Playstation;
            IsXbox.Value = nativeControllerType == EControllerType.Xbox;
            _inputActions = inputActions;
            InputHandler.Instance.SetMenuActions(inputActions);
        }

        public void SetTargetInputField(InputField target)
        {
            _targetInputField = target;
        }

        public void PreLoad()
        {
            _keyEvent = new Event
            {
                type = EventType.KeyDown
            };
            Button[] buttons = GetComponentsInChildren<Button>(true);
            foreach (var b in buttons)
            {
                string lowerCaseBname = b.name.Trim().ToLowerInvariant();
                if (!lowerCaseBname.StartsWith("key_"))
                {
                    continue;
                }

                if (lowerCaseBname.EndsWith("backspace"))
                {
                    b.onClick.AddListener(() => SendKey(KeyCode.Backspace));
                }
                else if (lowerCaseBname.EndsWith("left"))
                {
                    b.onClick.AddListener(() => SendKey(KeyCode.LeftArrow));
                }
                else if (lowerCaseBname.EndsWith("right"))
                {
                    b.onClick.AddListener(() => SendKey(KeyCode.RightArrow));
                }
                else if (lowerCaseBname.EndsWith("space"))
                {
                    b.onClick.AddListener(() => SendKey(KeyCode.Space));
                }
                else if (lowerCaseBname.EndsWith("caps"))
                {
                    b.onClick.AddListener(ToggleCharacterCase);
                }
                else if (lowerCaseBname.EndsWith("confirm"))
                {
                    b.onClick.AddListener(() =>
                    {
                        OnEditFinished.SafeCall();
                        Hide();
                    });
                }
                else if (lowerCaseBname.EndsWith("discard"))
                {
                    b.onClick.AddListener(() =>
                    {
                        OnEditCanceled.SafeCall();
                        Hide();
                    }
                    );
                }
                else if (lowerCaseBname.EndsWith("-"))
                {
                    _buttonLabels.Add(b.GetComponentInChildren<Text>());
                    b.onClick.AddListener(() => SendCharacter(_isUpperCase ? '_' : '-'));
                }
                else if (lowerCaseBname.Length == 5)
                {
                    char character = lowerCaseBname[4];
                    _buttonLabels.AddRange(b.GetComponentsInChildren<Text>());
                    b.onClick.AddListener(() => SendCharacter(_isUpperCase ? char.ToUpperInvariant(character) : char.ToLowerInvariant(character)));
                }
            }
            _pictures = PicturesRoot.GetComponentsInChildren<Toggle>(true).ToList();
            foreach(Toggle pic in _pictures)
            {
                Toggle pictureLocal = pic;
                pic.onValueChanged.AddListener(delegate(bool isOn)
                {
                    if(isOn && _currentTarget != null)
                    {
                        int index = int.Parse(pictureLocal.name.Substring(pictureLocal.name.Length-2));
                        _currentTarget.SetAvatarId(index);
                        SelectedAvatarId = index;
                    }
                });
            }
        }

        private void Update()
        {

            if (_inputActions == null || _targetInputField == null || IsVisible == false)
            {
                return;
            }
            _activationTime += Time.unscaledDeltaTime;
            if (ShowKeys.Value)
            {
                string input = UnityEngine.Input.inputString;
                if (input.Length > 0 || UnityEngine.Input.GetKeyDown(KeyCode.LeftArrow) || UnityEngine.Input.GetKeyDown(KeyCode.RightArrow) || UnityEngine.Input.GetKeyDown(KeyCode.Backspace))
                {
                    _targetInputField.interactable = true;
                    SelectionHelper.Select(_targetInputField.gameObject);
                    ShowKeys.Value = false;
                }
                if (_activationTime > 0.3f &&
                    EventSystem.current.currentSelectedGameObject == _targetInputField.gameObject)
                {
#if !UNITY_STANDALONE
                    InputDevice device = _inputActions.Device;
                    if (device.AnyButtonWasPressed)
                    {
                        _targetInputField.interactable = false;
                        ShowKeys.Value = true;
                    }
#endif
                }
            }

            InputDevice device1 = _inputActions.Device;
            if (device1.LeftBumper.WasPressed)
            {
                SendKey(KeyCode.LeftArrow);
            }
            else if (device1.RightBumper.WasPressed)
            {
                SendKey(KeyCode.RightArrow);
            }
            else if (device1.Action2.WasPressed)
            {
                OnEditCanceled.SafeCall();
            }
            else if (device1.Action3.WasPressed)
            {
                SendKey(KeyCode.Backspace);
            }
            else if (device1.Action4.WasPressed)
            {
                SendKey(KeyCode.Space);
            }
            else if (device1.LeftTrigger.WasPressed || device1.LeftStickButton.WasPressed)
            {
                ToggleCharacterCase();
            }
            else if (device1.RightTrigger.WasPressed || device1.GetControl(InputControlType.Start).WasPressed || device1.GetControl(InputControlType.Menu).WasPressed)
            {
                OnEditFinished.SafeCall();
            }
        }

        private void ToggleCharacterCase()
        {
            SetCharacterCase(!_isUpperCase);
        }

        private void SetCharacterCase(bool upperCase)
        {
            _isUpperCase = upperCase;
            IsUpperCase.Value = upperCase;
            for (var i = 0; i < _buttonLabels.Count; i++)
            {
                var label = _buttonLabels[i];
                var character = label.transform.parent.name[4];
                if (character == '-')
                {
                    label.text = _isUpperCase ? "_" : "-";
                }
                else
                {
                    label.text = _isUpperCase ? char.ToUpperInvariant(character).ToString() : char.ToLowerInvariant(character).ToString();
                }
            }
        }

        private void SendCharacter(char character)
        {
            _justStarted = false;
            _keyEvent.character = character;
            _keyEvent.keyCode = (KeyCode)((int)KeyCode.A + (char.ToLowerInvariant(character) - 'a'));
            _targetInputField.ProcessEvent(_keyEvent);
            _targetInputField.ForceLabelUpdate();
        }

        private void SendKey(KeyCode keyCode)
        {
            if (_currentTarget.User == null && _justStarted && keyCode == KeyCode.Backspace)
            {
                _targetInputField.text = string.Empty;
            }
            _justStarted = false;
            _keyEvent.keyCode = keyCode;
            if (keyCode == KeyCode.Space)
            {
                _keyEvent.character = ' ';
            }
            _targetInputField.ProcessEvent(_keyEvent);
            _targetInputField.ForceLabelUpdate();
        }
    }
}
