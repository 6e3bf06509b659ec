// Stand-in for InControl's InputDevice, InputDeviceClass and InputDeviceStyle (InControl library).
using System;

namespace InControl
{
	public enum InputDeviceClass { Unknown, Controller, Remote, Keyboard, Mouse }

	public enum InputDeviceStyle
	{
		Unknown, Generic, Xbox360, XboxOne, PlayStation2, PlayStation3, PlayStation4, PlayStationVita, PlayStationMove, NintendoSwitch, Steam
	}

	/// <summary>
	/// A device and its controls. A pad made with the name constructor has every control; whoever plays the hardware's part holds a
	/// control at a value with SetControl, attaches the pad with InputManager.AttachDevice, and each tick the controls take the held values.
	/// </summary>
	public class InputDevice
	{
		public static readonly InputDevice Null = new InputDevice { Name = "None" };

		const int ControlCount = (int)InputControlType.Minus + 1;
		readonly InputControl[] controls = new InputControl[ControlCount];
		readonly float[] held = new float[ControlCount];

		public readonly TwoAxisInputControl LeftStick = new TwoAxisInputControl();
		public readonly TwoAxisInputControl RightStick = new TwoAxisInputControl();
		public readonly TwoAxisInputControl DPad = new TwoAxisInputControl();

		public InputDevice() { Name = ""; }

		public InputDevice(string name, InputDeviceStyle style = InputDeviceStyle.Unknown) : this()
		{
			Name = name;
			DeviceClass = InputDeviceClass.Controller;
			DeviceStyle = style;
			foreach (InputControlType type in Enum.GetValues(typeof(InputControlType)))
				if (type != InputControlType.None) controls[(int)type] = new InputControl(type);
		}

		public string Name { get; protected set; }
		public InputDeviceClass DeviceClass { get; protected set; }
		public InputDeviceStyle DeviceStyle { get; protected set; }
		public bool IsAttached { get; internal set; }
		public ulong LastChangeTick { get; private set; }
		public bool IsActive => InputManager.ActiveDevice == this;
		public float LeftMotor { get; private set; }
		public float RightMotor { get; private set; }

		public void OnAttached() { IsAttached = true; }
		internal void OnDetached() { IsAttached = false; }

		public InputControl GetControl(InputControlType type)
		{
			var index = (int)type;
			return index >= 0 && index < ControlCount ? controls[index] ?? InputControl.Null : InputControl.Null;
		}

		public InputControl this[InputControlType type] => GetControl(type);

		/// <summary>Holds a control at a value (1 = pressed, 0 = released) from the next tick on.</summary>
		public void SetControl(InputControlType type, float value)
		{
			if (GetControl(type) != InputControl.Null) held[(int)type] = value;
		}

		public virtual void Vibrate(float leftMotor, float rightMotor)
		{
			LeftMotor = leftMotor;
			RightMotor = rightMotor;
		}

		internal void Update(ulong tick, float deltaTime)
		{
			var changed = false;
			for (var i = 0; i < ControlCount; i++)
			{
				if (controls[i] == null) continue;
				controls[i].CommitWithValue(held[i], tick, deltaTime);
				changed |= controls[i].HasChanged;
			}
			LeftStick.UpdateWithAxes(Axis(InputControlType.LeftStickLeft, InputControlType.LeftStickRight), Axis(InputControlType.LeftStickDown, InputControlType.LeftStickUp), tick, deltaTime);
			RightStick.UpdateWithAxes(Axis(InputControlType.RightStickLeft, InputControlType.RightStickRight), Axis(InputControlType.RightStickDown, InputControlType.RightStickUp), tick, deltaTime);
			DPad.UpdateWithAxes(Axis(InputControlType.DPadLeft, InputControlType.DPadRight), Axis(InputControlType.DPadDown, InputControlType.DPadUp), tick, deltaTime);
			if (changed) LastChangeTick = tick;
		}

		float Axis(InputControlType negative, InputControlType positive) => GetControl(positive).Value - GetControl(negative).Value;

		public bool AnyButtonWasPressed => Array.Exists(controls, c => c != null && c.IsButton && c.WasPressed);

		public InputControl LeftStickUp => GetControl(InputControlType.LeftStickUp);
		public InputControl LeftStickDown => GetControl(InputControlType.LeftStickDown);
		public InputControl LeftStickLeft => GetControl(InputControlType.LeftStickLeft);
		public InputControl LeftStickRight => GetControl(InputControlType.LeftStickRight);
		public InputControl LeftStickButton => GetControl(InputControlType.LeftStickButton);
		public InputControl DPadUp => GetControl(InputControlType.DPadUp);
		public InputControl DPadDown => GetControl(InputControlType.DPadDown);
		public InputControl DPadLeft => GetControl(InputControlType.DPadLeft);
		public InputControl DPadRight => GetControl(InputControlType.DPadRight);
		public InputControl LeftTrigger => GetControl(InputControlType.LeftTrigger);
		public InputControl RightTrigger => GetControl(InputControlType.RightTrigger);
		public InputControl LeftBumper => GetControl(InputControlType.LeftBumper);
		public InputControl RightBumper => GetControl(InputControlType.RightBumper);
		public InputControl Action1 => GetControl(InputControlType.Action1);
		public InputControl Action2 => GetControl(InputControlType.Action2);
		public InputControl Action3 => GetControl(InputControlType.Action3);
		public InputControl Action4 => GetControl(InputControlType.Action4);
	}
}
