// Stand-in for InControl's InputControlType, OneAxisInputControl, InputControl and TwoAxisInputControl (InControl library).
using System;
using UnityEngine;

namespace InControl
{
	public enum InputControlType
	{
		None = 0,
		LeftStickUp = 1, LeftStickDown, LeftStickLeft, LeftStickRight, LeftStickButton,
		RightStickUp, RightStickDown, RightStickLeft, RightStickRight, RightStickButton,
		DPadUp, DPadDown, DPadLeft, DPadRight, LeftTrigger, RightTrigger, LeftBumper, RightBumper,
		Action1, Action2, Action3, Action4, TouchPadButton,
		Back = 100, Start, Select, System, Options, Pause, Menu, Share, Home, View, Power, Capture, Assistant, Plus, Minus
	}

	/// <summary>
	/// One analog value with a pressed state. Each tick, UpdateWithValue keeps the largest magnitude offered and Commit makes it
	/// current; the previous tick's value then becomes the last state, so WasPressed/WasReleased hold for the one tick of the change.
	/// </summary>
	public class OneAxisInputControl
	{
		ulong pendingTick;
		float nextValue, thisValue;
		bool thisState, lastState, hasChanged;
		internal bool Enabled = true;
		internal virtual bool IsNullControl => false;

		public float StateThreshold { get; set; }
		public ulong UpdateTick { get; protected set; }


		/// <summary>
		/// The value is stored as given and deltaTime is never used, so no dead zones or
		/// sensitivity smoothing apply here, unlike InControl's control, which processes the raw
		/// value with them first.
		/// </summary>
		public bool UpdateWithValue(float value, ulong updateTick, float deltaTime)
		{
			if (IsNullControl) return false;
			if (updateTick > pendingTick)
			{
				lastState = thisState;
				nextValue = 0f;
				pendingTick = updateTick;
			}
			if (Math.Abs(value) <= Math.Abs(nextValue)) return false;
			nextValue = value;
			return true;
		}

		public void Commit()
		{
			if (IsNullControl) return;
			var lastValue = thisValue;
			thisValue = nextValue;
			thisState = Math.Abs(thisValue) > StateThreshold;
			hasChanged = thisState != lastState || thisValue != lastValue;
			if (hasChanged) UpdateTick = pendingTick;
		}

		public void CommitWithValue(float value, ulong updateTick, float deltaTime)
		{
			UpdateWithValue(value, updateTick, deltaTime);
			Commit();
		}

		public float Value => Enabled ? thisValue : 0f;
		public bool State => Enabled && thisState;
		public bool LastState => Enabled && lastState;
		public bool IsPressed => State;
		public bool WasPressed => Enabled && thisState && !lastState;
		public bool WasReleased => Enabled && !thisState && lastState;
		public bool HasChanged => Enabled && hasChanged;

		public static implicit operator bool(OneAxisInputControl control) => control.State;
		public static implicit operator float(OneAxisInputControl control) => control.Value;
	}

	/// <summary>A device's control for one InputControlType; Null stands for a control the device lacks.</summary>
	public class InputControl : OneAxisInputControl
	{
		public static readonly InputControl Null = new InputControl(InputControlType.None);

		public InputControl(InputControlType target) { Target = target; }

		public InputControlType Target { get; }
		internal override bool IsNullControl => ReferenceEquals(this, Null);
		public bool IsButton => Target >= InputControlType.Action1 && Target <= InputControlType.Action4;
	}

	/// <summary>A stick or pad direction: X/Y with Left/Right/Up/Down halves, updated once per tick from two axes.</summary>
	public class TwoAxisInputControl
	{
		bool thisState, lastState;
		Vector2 lastValue;

		public readonly OneAxisInputControl Left = new OneAxisInputControl(), Right = new OneAxisInputControl();
		public readonly OneAxisInputControl Up = new OneAxisInputControl(), Down = new OneAxisInputControl();

		public float X { get; protected set; }
		public float Y { get; protected set; }
		public ulong UpdateTick { get; protected set; }
		public bool HasChanged { get; protected set; }

		public float StateThreshold
		{
			get => Left.StateThreshold;
			set => Left.StateThreshold = Right.StateThreshold = Up.StateThreshold = Down.StateThreshold = value;
		}

		public void UpdateWithAxes(float x, float y, ulong updateTick, float deltaTime)
		{
			lastState = thisState;
			lastValue = Value;
			X = x;
			Y = y;
			Left.CommitWithValue(Math.Max(0f, -x), updateTick, deltaTime);
			Right.CommitWithValue(Math.Max(0f, x), updateTick, deltaTime);
			Up.CommitWithValue(Math.Max(0f, y), updateTick, deltaTime);
			Down.CommitWithValue(Math.Max(0f, -y), updateTick, deltaTime);
			thisState = Left.State || Right.State || Up.State || Down.State;
			HasChanged = thisState != lastState || x != lastValue.x || y != lastValue.y;
			if (HasChanged) UpdateTick = updateTick;
		}

		public Vector2 Value => new Vector2(X, Y);
		public Vector2 Vector => Value;
		public bool State => thisState;
		public bool LastState => lastState;
		public bool IsPressed => thisState;
		public bool WasPressed => thisState && !lastState;
		public bool WasReleased => !thisState && lastState;

		public static implicit operator bool(TwoAxisInputControl control) => control.thisState;
		public static implicit operator Vector2(TwoAxisInputControl control) => control.Value;
		public static implicit operator Vector3(TwoAxisInputControl control) => new Vector3(control.X, control.Y, 0f);
	}
}
