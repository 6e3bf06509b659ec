// Stand-in for InControl's InputManager and InControlManager (InControl library); no native input, pads are attached by the host.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
	/// <summary>
	/// Attached devices and the active one, ticked once per frame by InControlManager: devices take their held control values, the
	/// device that changed last becomes active, then every PlayerActionSet reads its bindings.
	/// </summary>
	public static class InputManager
	{
		static readonly List<InputDevice> devices = new List<InputDevice>();
		static readonly List<PlayerActionSet> actionSets = new List<PlayerActionSet>();
		static readonly Dictionary<BindingSourceType, Func<BindingSource>> loadTypes = new Dictionary<BindingSourceType, Func<BindingSource>>();
		static InputDevice activeDevice;

		public static event Action<InputDevice> OnDeviceAttached;
		public static event Action<InputDevice> OnDeviceDetached;
		public static event Action<InputDevice> OnActiveDeviceChanged;

		public static readonly ReadOnlyCollection<InputDevice> Devices = devices.AsReadOnly();
		public static bool Enabled = true;
		public static ulong CurrentTick { get; private set; }

		public static InputDevice ActiveDevice
		{
			get => activeDevice ?? InputDevice.Null;
			private set
			{
				if (activeDevice == value) return;
				activeDevice = value;
				OnActiveDeviceChanged?.Invoke(ActiveDevice);
			}
		}

		public static void AttachDevice(InputDevice device)
		{
			if (device == null || devices.Contains(device)) return;
			devices.Add(device);
			device.OnAttached();
			OnDeviceAttached?.Invoke(device);
			if (activeDevice == null) ActiveDevice = device;
		}

		public static void DetachDevice(InputDevice device)
		{
			if (!devices.Remove(device)) return;
			device.OnDetached();
			if (activeDevice == device) ActiveDevice = null;
			OnDeviceDetached?.Invoke(device);
		}

		/// <summary>Saved bindings of this type are loaded as T (the game's own key binding source).</summary>
		public static void RegisterCustomLoadBindingType<T>(BindingSourceType type) where T : BindingSource, new()
		{
			loadTypes[type] = () => new T();
		}

		internal static BindingSource CreateBindingSource(BindingSourceType type)
		{
			if (loadTypes.TryGetValue(type, out var create)) return create();
			switch (type)
			{
				case BindingSourceType.DeviceBindingSource: return new DeviceBindingSource();
				case BindingSourceType.KeyBindingSource: return new KeyBindingSource();
				default: throw new InvalidOperationException("Don't know how to load BindingSourceType: " + type);
			}
		}

		internal static void AttachPlayerActionSet(PlayerActionSet set) { if (!actionSets.Contains(set)) actionSets.Add(set); }
		internal static void DetachPlayerActionSet(PlayerActionSet set) { actionSets.Remove(set); }

		/// <summary>One input tick; InControlManager calls it once per frame.</summary>
		public static void UpdateInternal()
		{
			if (!Enabled) return;
			var tick = ++CurrentTick;
			var deltaTime = Time.unscaledDeltaTime;
			foreach (var device in devices.ToArray()) device.Update(tick, deltaTime);
			foreach (var device in devices)
				if (device.LastChangeTick > ActiveDevice.LastChangeTick) ActiveDevice = device;
			foreach (var set in actionSets.ToArray()) set.Update(tick, deltaTime);
		}
	}

	/// <summary>The object that ticks InputManager each frame.</summary>
	public class InControlManager : MonoBehaviour
	{
		static int lastFrame = -1;

		public bool logDebugInfo;
		public bool enableNativeInput;
		public bool nativeInputEnableXInput;

		void OnEnable()
		{
			// No native pads here (enableNativeInput/nativeInputEnableXInput are kept as set): pads come from InputManager.AttachDevice.
			lastFrame = -1; // the frame count starts again when the player loop is reset
			if (logDebugInfo) Debug.Log("InControl: input manager started with " + InputManager.Devices.Count + " device(s).");
		}

		void Update()
		{
			if (lastFrame == Time.frameCount) return;
			lastFrame = Time.frameCount;
			InputManager.UpdateInternal();
		}
	}
}
