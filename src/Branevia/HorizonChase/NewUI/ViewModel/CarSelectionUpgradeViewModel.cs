/*
 * Drives one upgrade button on car selection by mapping signal bindings to Animator trigger names,
 * clearing those triggers, and refreshing the disabled state from the player's unlocked upgrades.
 * InstantiateSignals must run before ResetTrigger or ResetAllNormalTriggers, because both look up
 * names in the dictionary it fills.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Branevia.UI.MVVM;
using com.branevia.retroracers.model.item;
using com.branevia.retroracers.model.item.game.upgrade;
using Branevia.Messaging;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class CarSelectionUpgradeViewModel : Branevia.UI.MVVM.ViewModel
	{
		public Upgrade UpgradeItem;

		public PropertyBinding<Signal> Normal = new PropertyBinding<Signal>();
		public PropertyBinding<Signal> Highlighted = new PropertyBinding<Signal>();
		public PropertyBinding<Signal> Pressed = new PropertyBinding<Signal>();
		public PropertyBinding<bool> Disabled = new PropertyBinding<bool>();
		public PropertyBinding<Sprite> UpgradeIcon = new PropertyBinding<Sprite>();
		public PropertyBinding<bool> Special = new PropertyBinding<bool>();

		/// <summary>
		/// Keys are the binding objects themselves, so only Normal, Highlighted and Pressed resolve
		/// after InstantiateSignals; any other binding throws KeyNotFoundException.
		/// </summary>
		Dictionary<PropertyBinding<Signal>, string> _signalTriggerDict = new Dictionary<PropertyBinding<Signal>, string>();

		bool _initialized;
		Animator _animator;
		public Animator Animator
		{
			get
			{
				// The GetComponent result is cached, and while no Animator is found it is looked
				// up again on each access.
				if (_animator == null)
				{
					_animator = GetComponent<Animator>();
					return _animator;
				}
				else
					return _animator;
			}
		}

		public void InstantiateSignals()
		{
			// The guard stops a second call from adding duplicate keys, which would make
			// Dictionary.Add throw.
			if (_initialized)
				return;
			_initialized = true;

			Normal.Value = new Signal();
			Highlighted.Value = new Signal();
			Pressed.Value = new Signal();
			// Starts disabled until ResetAllNormalTriggers re-evaluates unlock state.
			Disabled.Value = true;

			_signalTriggerDict.Add(Normal, "Normal");
			_signalTriggerDict.Add(Highlighted, "Highlighted");
			_signalTriggerDict.Add(Pressed, "Pressed");
		}

		public void ResetTrigger(PropertyBinding<Signal> signal)
		{
			Animator.ResetTrigger(_signalTriggerDict[signal]);
		}

		public void ResetAllNormalTriggers()
		{
			// Inactive objects are skipped entirely, so neither triggers nor Disabled change.
			if (gameObject.activeInHierarchy == false)
				return;

			Animator.ResetTrigger(_signalTriggerDict[Normal]);
			Animator.ResetTrigger(_signalTriggerDict[Highlighted]);
			Animator.ResetTrigger(_signalTriggerDict[Pressed]);

			// Tournament upgrades and modes that override upgrades keep their current Disabled
			// value; otherwise it becomes true when the upgrade is locked.
			if (UpgradeItem.Mode != Upgrade.UpgradeMode.Tournament && Data.StaticData.GameModeData.OverrideUpgrade == false)
				Disabled.Value = !UserProfilePersistence.Instance.HasUnlockedUpgradeById(UpgradeItem.ItemId);
		}

		public bool Obtained()
		{
			return UserProfilePersistence.Instance.HasUnlockedUpgradeById(UpgradeItem.ItemId);
		}
	}
}
