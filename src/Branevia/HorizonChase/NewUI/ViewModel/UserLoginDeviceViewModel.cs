/*
 * Holds the bindable display state for one input device on the login screen: its name, its kind,
 * its on and assigned flags, and its player color. SetDevice, SetState and SetColor are
 * independent, and each rewrites its own group of flags from one argument.
 */
using UnityEngine;
using Branevia.UI.MVVM;
using InControl;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.Game;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class UserLoginDeviceViewModel : Branevia.UI.MVVM.ViewModel
    {
		public PropertyBinding<string> DeviceName;
		public PropertyBinding<bool> IsOn;
		public PropertyBinding<bool> IsAssigned;

		public PropertyBinding<bool> IsColorBlue;
		public PropertyBinding<bool> IsColorRed;
		public PropertyBinding<bool> IsColorGreen;
		public PropertyBinding<bool> IsColorPurple;
		public PropertyBinding<bool> IsColorWhite;

		public PropertyBinding<bool> IsController;
		public PropertyBinding<bool> IsKeyboardLeft;
		public PropertyBinding<bool> IsKeyboardRight;

		public PropertyBinding<Branevia.Messaging.Signal> OnDeviceKeyPressed;

		public InputDevice Device { get; private set; }

		public void SetDevice(InputDevice device)
		{
			this.Device = device;
			this.DeviceName.Value = device.Name;
			// This is true only for the Controller device class.
			this.IsController.Value = device.DeviceClass == InputDeviceClass.Controller;
			// The as cast yields null for anything that is not a KeyboardDevice, so controllers
			// and other devices get false for both side flags.
			KeyboardDevice keyboard = device as KeyboardDevice;
			this.IsKeyboardLeft.Value = (keyboard != null && keyboard.Side == EKeyboardSide.Left);
			this.IsKeyboardRight.Value = (keyboard != null && keyboard.Side == EKeyboardSide.Right);
		}

		public void SetState(EUserLoginState state)
		{
			// Uses enum order: each state at or after On counts as on, and each at or after
			// PlayerSelected counts as assigned.
			this.IsOn.Value = state >= EUserLoginState.On;
			this.IsAssigned.Value = state >= EUserLoginState.PlayerSelected;
		}

		public void SetColor(EPlayerColor color)
		{
			// Blue, Red, Green, Pink and None each set exactly one flag. Pink drives IsColorPurple
			// and None drives IsColorWhite, while any other color leaves all five false.
			this.IsColorBlue.Value = (color == EPlayerColor.Blue);
			this.IsColorRed.Value = (color == EPlayerColor.Red);
			this.IsColorGreen.Value = (color == EPlayerColor.Green);
			this.IsColorPurple.Value = (color == EPlayerColor.Pink);
			this.IsColorWhite.Value = (color == EPlayerColor.None);
		}
    }
}
