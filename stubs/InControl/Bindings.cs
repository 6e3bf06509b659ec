// Stand-in for InControl's BindingSource, KeyBindingSource, DeviceBindingSource, BindingSourceType and BindingListenOptions (InControl library).
using System;
using System.IO;

namespace InControl
{
	public enum BindingSourceType { None, DeviceBindingSource, KeyBindingSource, MouseBindingSource, UnknownDeviceBindingSource }

	/// <summary>Something an action reads its value from. Two sources are equal when they are of one type and name the same input.</summary>
	public abstract class BindingSource : IEquatable<BindingSource>
	{
		public PlayerAction BoundTo { get; internal set; }

		public abstract float GetValue(InputDevice inputDevice);
		public abstract bool GetState(InputDevice inputDevice);
		public abstract BindingSourceType BindingSourceType { get; }
		public abstract InputDeviceClass DeviceClass { get; }
		public abstract InputDeviceStyle DeviceStyle { get; }
		public abstract bool Equals(BindingSource other);
		public abstract void Save(BinaryWriter writer);
		public abstract void Load(BinaryReader reader);

		public override bool Equals(object obj) => obj is BindingSource other && Equals(other);
		public override int GetHashCode() => (int)BindingSourceType;

		public static bool operator ==(BindingSource a, BindingSource b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (a is null || b is null || a.BindingSourceType != b.BindingSourceType) return false;
			return a.Equals(b);
		}

		public static bool operator !=(BindingSource a, BindingSource b) => !(a == b);
	}

	/// <summary>A key combination; pressed while every key of it is held.</summary>
	public class KeyBindingSource : BindingSource
	{
		public KeyCombo Control { get; protected set; }

		internal KeyBindingSource() { }
		public KeyBindingSource(KeyCombo keyCombo) { Control = keyCombo; }
		public KeyBindingSource(params Key[] keys) { Control = new KeyCombo(keys); }

		public override float GetValue(InputDevice inputDevice) => GetState(inputDevice) ? 1f : 0f;
		public override bool GetState(InputDevice inputDevice) => Control.IsPressed;
		public override BindingSourceType BindingSourceType => BindingSourceType.KeyBindingSource;
		public override InputDeviceClass DeviceClass => InputDeviceClass.Keyboard;
		public override InputDeviceStyle DeviceStyle => InputDeviceStyle.Unknown;
		public override bool Equals(BindingSource other) => other is KeyBindingSource key && key.Control == Control;
		public override int GetHashCode() => Control.GetHashCode();
		public override void Save(BinaryWriter writer) => Control.Save(writer);
		public override void Load(BinaryReader reader) { var combo = new KeyCombo(); combo.Load(reader); Control = combo; }
	}

	/// <summary>One control of the device the action reads.</summary>
	public class DeviceBindingSource : BindingSource
	{
		public InputControlType Control { get; protected set; }

		internal DeviceBindingSource() { }
		public DeviceBindingSource(InputControlType control) { Control = control; }

		public override float GetValue(InputDevice inputDevice) => inputDevice == null ? 0f : inputDevice.GetControl(Control).Value;
		public override bool GetState(InputDevice inputDevice) => GetValue(inputDevice) != 0f;
		public override BindingSourceType BindingSourceType => BindingSourceType.DeviceBindingSource;
		public override InputDeviceClass DeviceClass => BoundTo?.Device?.DeviceClass ?? InputDeviceClass.Unknown;
		public override InputDeviceStyle DeviceStyle => BoundTo?.Device?.DeviceStyle ?? InputDeviceStyle.Unknown;
		public override bool Equals(BindingSource other) => other is DeviceBindingSource device && device.Control == Control;
		public override int GetHashCode() => (int)Control;
		public override void Save(BinaryWriter writer) => writer.Write((int)Control);
		public override void Load(BinaryReader reader) { Control = (InputControlType)reader.ReadInt32(); }
	}

	/// <summary>What PlayerAction.ListenForBinding accepts and whom it tells.</summary>
	public class BindingListenOptions
	{
		public bool IncludeControllers = true;
		public bool IncludeKeys = true;
		public bool IncludeModifiersAsFirstClassKeys;
		public int MaxAllowedBindings;
		public int MaxAllowedBindingsPerType;
		public bool UnsetDuplicateBindingsOnSet;
		/// <summary>Called with each binding found; returning false rejects it.</summary>
		public Func<PlayerAction, BindingSource, bool> OnBindingFound;
		public Action<PlayerAction, BindingSource> OnBindingAdded;
	}
}
