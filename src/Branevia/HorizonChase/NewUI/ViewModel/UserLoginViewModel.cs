using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Input.Platform;
using Branevia.HorizonChase.Input.Platform.Pc;
using Branevia.HorizonChase.Model.Game;
using Branevia.UI.Base;
using Branevia.UI.MVVM;
using Branevia.Util;
using InControl;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    /// <summary>
    /// The local multiplayer login screen (state USER_LOGIN). Every pad and both keyboard halves are listed; a key press on a
    /// device joins it with a colour, its up/down keys browse the local profiles (and a new-profile entry), submit logs the
    /// profile in on that device, and submit again continues once enough players are in. Cancel steps back, and from a device
    /// that has not joined leaves the screen.
    /// </summary>
    public class UserLoginViewModel : SingletonViewModel<UserLoginViewModel>
    {
        /// <summary>
        /// Inactive items cloned once per device and per profile; without them plain items are made under this screen.
        /// </summary>
        public UserLoginDeviceViewModel DeviceTemplate;
        public UserLoginUserViewModel UserTemplate;
        /// <summary>
        /// Names a profile being edited; without it the item's InputField is typed into and submit or cancel ends the edit.
        /// </summary>
        public VirtualKeyboardViewModel Keyboard;
        public int MinPlayers = 2;

        public PropertyBinding<bool> CanContinue;

        /// <summary>
        /// Set when the screen is reopened because a logged-in player's device changed.
        /// </summary>
        public bool IsReconfiguration { get; set; }

        /// <summary>
        /// One per listed device: its item, its own menu actions, and what it has picked so far.
        /// </summary>
        private class Slot
        {
            public UserLoginDeviceViewModel View;
            public MenuInputActions Actions;
            public EUserLoginState State;
            public EPlayerColor Color = EPlayerColor.None;
            public int Highlighted;
            public PcInputUser User;
        }

        private readonly List<Slot> _slots = new List<Slot>();
        private readonly List<UserLoginUserViewModel> _users = new List<UserLoginUserViewModel>();
        private int _editFinishedFrame = -1;

        private static PcInputPlatform Platform { get { return InputHandler.Instance.Platform as PcInputPlatform; } }

        public override void PreLoad()
        {
            base.PreLoad();
            UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
            InputManager.OnDeviceAttached += RefreshIfShown;
            InputManager.OnDeviceDetached += RefreshIfShown;
            if (Keyboard != null)
            {
                Keyboard.OnEditFinished += () => FinishEdit(_slots.FirstOrDefault(slot => slot.State == EUserLoginState.EditPlayer), true);
                Keyboard.OnEditCanceled += () => FinishEdit(_slots.FirstOrDefault(slot => slot.State == EUserLoginState.EditPlayer), false);
            }
        }

        private void OnDestroy()
        {
            UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
            InputManager.OnDeviceAttached -= RefreshIfShown;
            InputManager.OnDeviceDetached -= RefreshIfShown;
        }

        private void OnAfterViewStateChange(string fromState, string toState, int layer, object context)
        {
            // The screen is filled one frame after it shows, once ShowUserLogin has set IsReconfiguration.
            // Devices answer here, not the menu beneath.
            if ((toState == "USER_LOGIN" || fromState == "USER_LOGIN") && UIUtils.InControlInputModule != null)
                UIUtils.InControlInputModule.enabled = toState != "USER_LOGIN";
            if (toState == "USER_LOGIN")
                EventProxy.InvokeNextFrame(() => Refresh(IsReconfiguration ? Platform.LoggedInUsers.Cast<PcInputUser>() : new PcInputUser[0]));
        }

        private void RefreshIfShown(InputDevice device)
        {
            if (UIStateManager.IsStateActive("USER_LOGIN"))
                Refresh(_slots.Where(slot => slot.User != null).Select(slot => slot.User).ToList());
        }

        /// <summary>
        /// Lists the attached pads and the two keyboard halves, and the saved profiles plus a new-profile entry. Players already
        /// given (picked here, or already logged in when reconfiguring) keep their device if it is still listed.
        /// </summary>
        private void Refresh(IEnumerable<PcInputUser> players)
        {
            var kept = players.ToList();
            foreach (var slot in _slots)
            {
                slot.Actions.Destroy();
                Destroy(slot.View.gameObject);
            }
            _slots.Clear();
            foreach (var user in _users)
                Destroy(user.gameObject);
            _users.Clear();

            var devices = InputManager.Devices.Where(device => !(device is KeyboardDevice)).Cast<InputDevice>().ToList();
            devices.Add(KeyboardDevice.LeftSide);
            devices.Add(KeyboardDevice.RightSide);
            foreach (var device in devices)
            {
                var slot = new Slot { View = CreateItem(DeviceTemplate), Actions = new MenuInputActions(device) };
                slot.Actions.SetDefaultActions(device, Platform.ShouldInvertConfirmAndCancelButtons, false);
                slot.View.SetDevice(device);
                slot.User = kept.FirstOrDefault(user => user.CurrentDevice == device);
                if (slot.User != null)
                {
                    slot.State = EUserLoginState.PlayerSelected;
                    slot.Color = slot.User.Color;
                }
                _slots.Add(slot);
            }

            foreach (var user in Platform.SavedUsers.Where(user => user != null).Concat(new PcInputUser[] { null }))
            {
                var item = CreateItem(UserTemplate);
                item.SetUser(user);
                _users.Add(item);
            }
            RefreshViews();
        }

        private T CreateItem<T>(T template) where T : UnityEngine.Component
        {
            T item = template != null ? Instantiate(template, template.transform.parent) : new GameObject(typeof(T).Name).AddComponent<T>();
            if (template == null)
                item.transform.SetParent(transform, false);
            item.gameObject.SetActive(true);
            return item;
        }

        private void Update()
        {
            for (int i = 0; i < _slots.Count; i++)
                HandleInput(_slots[i]);
        }

        private void HandleInput(Slot slot)
        {
            var actions = slot.Actions;
            if (slot.State == EUserLoginState.EditPlayer)
            {
                // With the on-screen keyboard its own events end the edit.
                if (Keyboard == null && (actions.SubmitWasPressed || actions.CancelWasPressed))
                    FinishEdit(slot, actions.SubmitWasPressed);
            }
            else if (slot.State >= EUserLoginState.EditSelected)
            {
                HandleProfileButtons(slot);
            }
            else if (actions.CancelWasPressed)
            {
                slot.View.OnDeviceKeyPressed.Value.Dispatch();
                Cancel(slot);
            }
            else if (slot.State == EUserLoginState.Off)
            {
                var keyboard = slot.View.Device as KeyboardDevice;
                if (keyboard != null ? keyboard.AnyKeyWasPressed : slot.View.Device.AnyButtonWasPressed)
                {
                    slot.View.OnDeviceKeyPressed.Value.Dispatch();
                    Join(slot);
                }
            }
            else if (actions.SubmitWasPressed)
            {
                slot.View.OnDeviceKeyPressed.Value.Dispatch();
                if (slot.State == EUserLoginState.SelectPlayer)
                    SelectUser(slot);
                else if (slot.State == EUserLoginState.PlayerSelected && CanContinue.Value)
                    Continue();
            }
            else if (slot.State == EUserLoginState.SelectPlayer && (actions.Up.WasPressed || actions.Down.WasPressed))
            {
                MoveHighlight(slot, actions.Up.WasPressed ? -1 : 1);
            }
            else if (slot.State == EUserLoginState.SelectPlayer && actions.Right.WasPressed && _users[slot.Highlighted].CanEdit.Value
                && _slots.All(other => other.User != _users[slot.Highlighted].User))
            {
                // A local profile no device has picked offers its edit and delete buttons to the right.
                slot.State = EUserLoginState.EditSelected;
                RefreshViews();
            }
        }

        /// <summary>
        /// Left/right walk the highlighted profile's buttons (edit, delete; confirm and cancel once delete asks), submit presses
        /// one, cancel steps back.
        /// </summary>
        private void HandleProfileButtons(Slot slot)
        {
            var actions = slot.Actions;
            var state = slot.State;
            if (Time.frameCount == _editFinishedFrame)
                return; // the press that ended an edit on the keyboard
            bool right = actions.Right.WasPressed;
            if (actions.CancelWasPressed)
                state = state >= EUserLoginState.DeleteConfirmSelected ? EUserLoginState.DeleteSelected : EUserLoginState.SelectPlayer;
            else if (right || actions.Left.WasPressed)
            {
                if (state == EUserLoginState.EditSelected)
                    state = right ? EUserLoginState.DeleteSelected : EUserLoginState.SelectPlayer;
                else if (state == EUserLoginState.DeleteSelected)
                    state = right ? state : EUserLoginState.EditSelected;
                else
                    state = right ? EUserLoginState.DeleteCancelSelected : EUserLoginState.DeleteConfirmSelected;
            }
            else if (actions.SubmitWasPressed)
            {
                if (state == EUserLoginState.EditSelected)
                    state = StartEdit(slot, _users[slot.Highlighted]);
                else if (state == EUserLoginState.DeleteSelected)
                    state = EUserLoginState.DeleteCancelSelected;
                else if (state == EUserLoginState.DeleteConfirmSelected)
                    state = Delete(slot);
                else
                    state = EUserLoginState.DeleteSelected;
            }
            else
                return;
            slot.View.OnDeviceKeyPressed.Value.Dispatch();
            slot.State = state;
            RefreshViews();
        }

        // Opens the profile's name field (on the virtual keyboard, which one device at a time can hold).
        private EUserLoginState StartEdit(Slot slot, UserLoginUserViewModel item)
        {
            var field = item.InputField;
            if (field == null || (Keyboard != null && Keyboard.IsVisible))
                return EUserLoginState.EditSelected;
            field.text = item.User.Name;
            if (Keyboard == null)
                field.ActivateInputField();
            else
            {
                Keyboard.SetTargetInputField(field);
                Keyboard.SetInputActions(slot.Actions);
                Keyboard.Show(item, !(slot.View.Device is KeyboardDevice));
            }
            return EUserLoginState.EditPlayer;
        }

        // A confirmed, non-empty name (and the avatar picked on the keyboard) is saved through the platform.
        private void FinishEdit(Slot slot, bool confirm)
        {
            if (slot == null)
                return;
            var item = _users[slot.Highlighted];
            var name = item.InputField.text.Trim();
            if (confirm && name.Length > 0)
            {
                item.User.Name = name;
                if (Keyboard != null && Keyboard.SelectedAvatarId > 0)
                    item.User.AvatarId = Keyboard.SelectedAvatarId;
                Platform.SaveUsers();
            }
            if (Keyboard != null)
                Keyboard.Hide();
            item.InputField.DeactivateInputField();
            item.RefreshNameAndPicture();
            slot.State = EUserLoginState.EditSelected;
            _editFinishedFrame = Time.frameCount;
            RefreshViews();
        }

        // Deletes the highlighted profile unless a device picked it meanwhile; devices highlighting it move on.
        private EUserLoginState Delete(Slot slot)
        {
            int index = slot.Highlighted;
            var item = _users[index];
            if (_slots.Any(other => other.User == item.User))
                return EUserLoginState.DeleteSelected;
            Platform.DeleteUser(item.User);
            _users.RemoveAt(index);
            Destroy(item.gameObject);
            foreach (var other in _slots.Where(other => other.Highlighted >= index))
            {
                if (other.Highlighted-- == index && other.User == null && other.State >= EUserLoginState.SelectPlayer)
                {
                    other.State = EUserLoginState.SelectPlayer;
                    MoveHighlight(other, 1);
                }
            }
            return EUserLoginState.SelectPlayer;
        }

        /// <summary>
        /// The device gets the first colour no other joined device has; with all four taken it cannot join.
        /// </summary>
        private void Join(Slot slot)
        {
            var color = new[] { EPlayerColor.Blue, EPlayerColor.Red, EPlayerColor.Green, EPlayerColor.Pink }
                .Where(c => _slots.All(other => other.Color != c)).DefaultIfEmpty(EPlayerColor.None).First();
            if (color == EPlayerColor.None)
                return;
            slot.Color = color;
            slot.State = EUserLoginState.SelectPlayer;
            slot.Highlighted = -1;
            MoveHighlight(slot, 1);
        }

        /// <summary>
        /// Moves to the next entry whose profile no other device has picked (the new-profile entry is always free).
        /// </summary>
        private void MoveHighlight(Slot slot, int step)
        {
            for (int index = slot.Highlighted + step; index >= 0 && index < _users.Count; index += step)
            {
                if (_users[index].User == null || _slots.All(other => other.User != _users[index].User))
                {
                    slot.Highlighted = index;
                    break;
                }
            }
            RefreshViews();
        }

        /// <summary>
        /// Logs the highlighted profile (a new one with the default name for the new-profile entry) in on this device.
        /// </summary>
        private void SelectUser(Slot slot)
        {
            var user = _users[slot.Highlighted].User;
            if (user != null && _slots.Any(other => other.User == user))
                return;
            if (user == null)
            {
                user = Platform.CreateNewUser();
                var item = CreateItem(UserTemplate);
                item.SetUser(user);
                _users.Insert(_users.Count - 1, item);
            }
            user.CurrentDevice = slot.View.Device;
            user.Color = slot.Color;
            slot.User = user;
            slot.State = EUserLoginState.PlayerSelected;
            UpdateLoggedInUsers();
        }

        private void Cancel(Slot slot)
        {
            switch (slot.State)
            {
                case EUserLoginState.PlayerSelected:
                    slot.User = null;
                    slot.State = EUserLoginState.SelectPlayer;
                    UpdateLoggedInUsers();
                    break;
                case EUserLoginState.SelectPlayer:
                    slot.State = EUserLoginState.Off;
                    slot.Color = EPlayerColor.None;
                    RefreshViews();
                    break;
                default:
                    // A reconfiguration has to end with the players rebound, so only a fresh login can be left, back to the
                    // player count screen beneath.
                    if (!IsReconfiguration)
                        UIStateManager.DisableLayer(UILayers.UserLogin);
                    break;
            }
        }

        /// <summary>
        /// The platform's logged-in users (and with them InputHandler.Players and StaticData.NumPlayers) follow the picks here, in
        /// colour order.
        /// </summary>
        private void UpdateLoggedInUsers()
        {
            Platform.ShouldDetectDeviceForDefaultPlayer = false;
            Platform.UpdateLoggedInUsers(_slots.Where(slot => slot.User != null).OrderBy(slot => slot.Color).Select(slot => (IInputUser)slot.User).ToList());
            RefreshViews();
        }

        /// <summary>
        /// A reconfiguration goes back to what the screen covered (the race or menu); a fresh login goes on to mode selection,
        /// as a single player does.
        /// </summary>
        private void Continue()
        {
            UIStateManager.DisableLayer(UILayers.UserLogin);
            if (!IsReconfiguration)
                UIStateManager.ShowModeSelection();
            IsReconfiguration = false;
        }

        private void RefreshViews()
        {
            CanContinue.Value = _slots.Count(slot => slot.User != null) >= MinPlayers;
            foreach (var slot in _slots)
            {
                slot.View.SetState(slot.State);
                slot.View.SetColor(slot.Color);
            }
            for (int i = 0; i < _users.Count; i++)
            {
                var slot = _slots.FirstOrDefault(s => s.State >= EUserLoginState.SelectPlayer && (s.User != null ? s.User == _users[i].User : s.Highlighted == i));
                _users[i].SetState(slot != null ? slot.State : EUserLoginState.Off, slot != null);
                _users[i].SetColor(slot != null ? slot.Color : EPlayerColor.None);
            }
        }
    }
}
