// Stand-in for InControl's PlayerAction, PlayerOneAxisAction, PlayerTwoAxisAction and PlayerActionSet (InControl library).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using UnityEngine;

namespace InControl
{
	/// <summary>A named action whose value each tick is the strongest of its bindings, read from the owner's device.</summary>
	public class PlayerAction : OneAxisInputControl
	{
		readonly List<BindingSource> defaultBindings = new List<BindingSource>();
		readonly List<BindingSource> regularBindings = new List<BindingSource>();
		BindingListenOptions listenOptions;
		KeyCombo keyFound;
		InputControlType controlFound;
		int keyPhase, controlPhase;
		ulong lastInputTick;

		public PlayerAction(string name, PlayerActionSet owner)
		{
			Name = name;
			Owner = owner;
			Bindings = regularBindings.AsReadOnly();
			owner.AddPlayerAction(this);
		}

		public string Name { get; }
		public PlayerActionSet Owner { get; }
		public ReadOnlyCollection<BindingSource> Bindings { get; }
		public BindingSourceType LastInputType { get; private set; }
		public InputDevice Device { get; private set; }

		public BindingListenOptions ListenOptions
		{
			get => listenOptions ?? Owner.ListenOptions;
			set => listenOptions = value;
		}

		public void AddDefaultBinding(params Key[] keys) => AddDefaultBinding(new KeyBindingSource(keys));
		public void AddDefaultBinding(InputControlType control) => AddDefaultBinding(new DeviceBindingSource(control));

		/// <summary>Adds to the defaults (restored by ResetBindings) and to the current bindings; an equal binding is not added twice.</summary>
		public void AddDefaultBinding(BindingSource binding)
		{
			if (binding == null) return;
			if (binding.BoundTo != null) throw new InvalidOperationException("Binding source is already bound to action " + binding.BoundTo.Name);
			if (!defaultBindings.Contains(binding)) defaultBindings.Add(binding);
			if (!regularBindings.Contains(binding))
			{
				regularBindings.Add(binding);
				binding.BoundTo = this;
			}
		}

		public bool AddBinding(BindingSource binding)
		{
			if (binding == null || binding.BoundTo != null || regularBindings.Contains(binding)) return false;
			regularBindings.Add(binding);
			binding.BoundTo = this;
			return true;
		}

		public bool HasBinding(BindingSource binding) => binding != null && regularBindings.Contains(binding);

		public void RemoveBinding(BindingSource binding)
		{
			var index = binding == null ? -1 : regularBindings.IndexOf(binding);
			if (index < 0) return;
			regularBindings[index].BoundTo = null;
			regularBindings.RemoveAt(index);
		}

		public void ClearBindings()
		{
			foreach (var binding in regularBindings) binding.BoundTo = null;
			regularBindings.Clear();
		}

		public void ResetBindings()
		{
			StopListeningForBinding();
			ClearBindings();
			foreach (var binding in defaultBindings)
			{
				regularBindings.Add(binding);
				binding.BoundTo = this;
			}
		}

		/// <summary>Waits for all input to be released, then binds the next key or control pressed and released (see DetectBinding).</summary>
		public void ListenForBinding()
		{
			Owner.listenWithAction = this;
			keyPhase = controlPhase = 0;
			keyFound = new KeyCombo();
			controlFound = InputControlType.None;
		}

		public void StopListeningForBinding()
		{
			if (IsListeningForBinding) Owner.listenWithAction = null;
		}

		public bool IsListeningForBinding => Owner.listenWithAction == this;

		internal void Update(ulong tick, float deltaTime, InputDevice device)
		{
			Device = device;
			UpdateWithValue(0f, tick, deltaTime);
			foreach (var binding in regularBindings.ToArray())
			{
				if (UpdateWithValue(binding.GetValue(device), tick, deltaTime))
				{
					LastInputType = binding.BindingSourceType;
					lastInputTick = tick;
				}
			}
			Commit();
			Enabled = Owner.Enabled;
			if (IsListeningForBinding) DetectBinding();
		}

		internal bool HadInputAt(ulong tick) => lastInputTick == tick;

		void DetectBinding()
		{
			var options = ListenOptions;
			var binding = ListenForKey(options) ?? ListenForControl(options);
			if (binding == null) return;
			if (options.OnBindingFound != null && !options.OnBindingFound(this, binding)) return;
			if (HasBinding(binding))
			{
				StopListeningForBinding();
				return;
			}
			if (options.UnsetDuplicateBindingsOnSet)
				foreach (var action in Owner.Actions) action.RemoveBinding(binding);
			if (Owner.Actions.Any(action => action.HasBinding(binding))) return;
			StopListeningForBinding();
			if (options.MaxAllowedBindingsPerType > 0)
			{
				while (regularBindings.Count(b => b.BindingSourceType == binding.BindingSourceType) >= options.MaxAllowedBindingsPerType)
					RemoveBinding(regularBindings.First(b => b.BindingSourceType == binding.BindingSourceType));
			}
			else if (options.MaxAllowedBindings > 0)
			{
				while (regularBindings.Count >= options.MaxAllowedBindings) RemoveBinding(regularBindings[0]);
			}
			AddBinding(binding);
			options.OnBindingAdded?.Invoke(this, binding);
		}

		BindingSource ListenForKey(BindingListenOptions options)
		{
			if (!options.IncludeKeys) return null;
			if (keyPhase == 2 && !keyFound.IsPressed)
			{
				var found = new KeyBindingSource(keyFound);
				keyPhase = 0;
				return found;
			}
			var combo = KeyCombo.Detect(options.IncludeModifiersAsFirstClassKeys);
			if (combo.IncludeCount == 0) { if (keyPhase == 0) keyPhase = 1; }
			else if (keyPhase == 1) { keyFound = combo; keyPhase = 2; }
			return null;
		}

		BindingSource ListenForControl(BindingListenOptions options)
		{
			if (!options.IncludeControllers || Device == null) return null;
			if (controlPhase == 2 && Math.Abs(Device.GetControl(controlFound).Value) < 0.5f)
			{
				var found = new DeviceBindingSource(controlFound);
				controlPhase = 0;
				return found;
			}
			var control = InputControlType.None;
			foreach (InputControlType type in Enum.GetValues(typeof(InputControlType)))
				if (type != InputControlType.None && Math.Abs(Device.GetControl(type).Value) >= 0.5f) { control = type; break; }
			if (control == InputControlType.None) { if (controlPhase == 0) controlPhase = 1; }
			else if (controlPhase == 1) { controlFound = control; controlPhase = 2; }
			return null;
		}

		internal void Save(BinaryWriter writer)
		{
			writer.Write(Name);
			writer.Write(regularBindings.Count);
			foreach (var binding in regularBindings)
			{
				writer.Write((int)binding.BindingSourceType);
				binding.Save(writer);
			}
		}

		internal static List<BindingSource> LoadBindings(BinaryReader reader)
		{
			var bindings = new List<BindingSource>();
			for (var count = reader.ReadInt32(); count > 0; count--)
			{
				var binding = InputManager.CreateBindingSource((BindingSourceType)reader.ReadInt32());
				binding.Load(reader);
				bindings.Add(binding);
			}
			return bindings;
		}
	}

	/// <summary>-1..1 from a negative and a positive action: the stronger side wins, equal sides give 0.</summary>
	public class PlayerOneAxisAction : OneAxisInputControl
	{
		readonly PlayerAction negativeAction, positiveAction;

		internal PlayerOneAxisAction(PlayerAction negativeAction, PlayerAction positiveAction)
		{
			this.negativeAction = negativeAction;
			this.positiveAction = positiveAction;
		}

		internal void Update(ulong tick, float deltaTime) => CommitWithValue(PlayerActionSet.ValueFromSides(negativeAction.Value, positiveAction.Value), tick, deltaTime);
	}

	public class PlayerTwoAxisAction : TwoAxisInputControl
	{
		readonly PlayerAction negativeX, positiveX, negativeY, positiveY;

		internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
		{
			this.negativeX = negativeX;
			this.positiveX = positiveX;
			this.negativeY = negativeY;
			this.positiveY = positiveY;
		}

		internal void Update(ulong tick, float deltaTime)
		{
			UpdateWithAxes(PlayerActionSet.ValueFromSides(negativeX.Value, positiveX.Value), PlayerActionSet.ValueFromSides(negativeY.Value, positiveY.Value), tick, deltaTime);
		}
	}

	/// <summary>A player's actions, read each tick from Device (or, when it is null, InputManager.ActiveDevice); Save/Load keep the bindings.</summary>
	public abstract class PlayerActionSet
	{
		readonly List<PlayerAction> actions = new List<PlayerAction>();
		readonly List<PlayerOneAxisAction> oneAxisActions = new List<PlayerOneAxisAction>();
		readonly List<PlayerTwoAxisAction> twoAxisActions = new List<PlayerTwoAxisAction>();
		internal PlayerAction listenWithAction;

		protected PlayerActionSet()
		{
			Actions = actions.AsReadOnly();
			InputManager.AttachPlayerActionSet(this);
		}

		public InputDevice Device { get; set; }
		public bool Enabled { get; set; } = true;
		public ReadOnlyCollection<PlayerAction> Actions { get; }
		public BindingListenOptions ListenOptions { get; set; } = new BindingListenOptions();
		public BindingSourceType LastInputType { get; private set; }
		public InputDevice ActiveDevice => Device ?? InputManager.ActiveDevice;

		internal void AddPlayerAction(PlayerAction action) => actions.Add(action);

		protected PlayerAction CreatePlayerAction(string name) => new PlayerAction(name, this);

		protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction)
		{
			var action = new PlayerOneAxisAction(negativeAction, positiveAction);
			oneAxisActions.Add(action);
			return action;
		}

		protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
		{
			var action = new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
			twoAxisActions.Add(action);
			return action;
		}

		internal static float ValueFromSides(float negative, float positive)
		{
			negative = Math.Abs(negative);
			positive = Math.Abs(positive);
			if (Math.Abs(negative - positive) < 1e-6f) return 0f;
			return negative > positive ? -negative : positive;
		}

		internal void Update(ulong tick, float deltaTime)
		{
			var device = ActiveDevice;
			foreach (var action in actions.ToArray())
			{
				action.Update(tick, deltaTime, device);
				if (action.HadInputAt(tick)) LastInputType = action.LastInputType;
			}
			foreach (var action in oneAxisActions) action.Update(tick, deltaTime);
			foreach (var action in twoAxisActions) action.Update(tick, deltaTime);
		}

		/// <summary>Every action back to its default bindings.</summary>
		public void Reset()
		{
			foreach (var action in actions) action.ResetBindings();
		}

		public void Destroy() => InputManager.DetachPlayerActionSet(this);

		/// <summary>The bindings of every action as base64 text ("BIND", version, then per action its name and bindings).</summary>
		public string Save()
		{
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream, System.Text.Encoding.UTF8))
			{
				writer.Write((byte)'B'); writer.Write((byte)'I'); writer.Write((byte)'N'); writer.Write((byte)'D');
				writer.Write((ushort)2);
				writer.Write(actions.Count);
				foreach (var action in actions) action.Save(writer);
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		/// <summary>Replaces the bindings of the actions named in data; on bad data logs an error and resets to the defaults.</summary>
		public void Load(string data)
		{
			if (data == null) return;
			try
			{
				using (var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(data)), System.Text.Encoding.UTF8))
				{
					if (reader.ReadUInt32() != 0x444E4942) throw new InvalidDataException("Unknown data format.");
					if (reader.ReadUInt16() != 2) throw new InvalidDataException("Unknown data format version.");
					var count = reader.ReadInt32();
					for (var i = 0; i < count; i++)
					{
						var name = reader.ReadString();
						var bindings = PlayerAction.LoadBindings(reader);
						var action = actions.FirstOrDefault(a => a.Name == name);
						if (action == null) continue;
						action.ClearBindings();
						foreach (var binding in bindings) action.AddBinding(binding);
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Provided state could not be loaded:\n" + e.Message);
				Reset();
			}
		}
	}
}
