/*
 * Lists the connected players, and when one is chosen shows that player's rebindable input actions
 * and per-user options such as vibration and steering wheel sensitivity. Players come from
 * InputHandler and are rebuilt whenever its player list changes; each PlayerInfoModelBinding
 * reports selection through OnPlayerSelected. The selected player is held in CurrentPlayer and
 * observed through IModelObserver, so its data changes rebuild the binding list. DeselectUser
 * saves that player's bindings and tears the selection down; it runs when the options state is
 * left or a system overlay appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Input.Platform;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.UI.Base;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using Branevia.Util;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	[Injects(typeof(PlayerInfoModelBinding))]
	public class ControlsOptionsViewModel : SingletonViewModel<ControlsOptionsViewModel>, IModelObserver
	{
		public GameObject RefreshPlayersRoot;
		public PropertyBinding<List<PlayerInfoModelBinding>> Players;
		public PropertyBinding<bool> IsPlayerSelected;
		public PropertyBinding<PlayerInfoModelBinding> CurrentPlayer;
		public PropertyBinding<List<OptionsItemModelBinding>> InputBindings;
		public PropertyBinding<List<OptionsItemModelBinding>> Items;
		
		
		/// <summary>
		/// Stored option indices or values read when a player is selected, taken from the user
		/// profile or input mapping.
		/// </summary>
		private int _startingRumble;
		private int _startingControllerSpeaker;
		private float _startingSteeringWheelSensitivity;
		
		public bool IsShowingPlayerInputs { get; private set; }

		/// <summary>
		/// Subscribed while enabled only, so a disabled view gets no device type notifications.
		/// </summary>
		private void OnEnable()
		{
			InputHandler.Instance.OnFocusedDeviceTypeChanged += OnFocusedDeviceTypeChanged;
		}

		private void OnDisable()
		{
			InputHandler.Instance.OnFocusedDeviceTypeChanged -= OnFocusedDeviceTypeChanged;
		}

		/// <summary>
		/// Each player entry is refreshed so its display follows the newly focused device type.
		/// </summary>
		private void OnFocusedDeviceTypeChanged()
		{
			if(Players.Value == null)
				return;

			foreach (var player in Players.Value)
			{
				player.ForceRefresh();
			}
		}
		
		private void RefreshPlayers()
		{
			// Captured before the list is rebuilt, so the check reflects whether focus was inside
			// this view when the refresh began.
			var currentSelectedGameObject = EventSystem.current.currentSelectedGameObject;
			var isSelectedPlayer = currentSelectedGameObject != null && currentSelectedGameObject.transform.IsChildOf(transform);

			if (Players.Value != null)
			{
				// Old entries are unhooked so replaced bindings can no longer trigger a selection.
				foreach (var player in Players.Value)
				{
					player.OnPlayerSelected -= OnPlayerSelected;
				}
			}
			
			Players.Value = InputHandler.Instance.Players
				.Select(player => new PlayerInfoModelBinding(player, this)).ToList();
			
			foreach (var player in Players.Value)
			{
				player.OnPlayerSelected += OnPlayerSelected;
			}

			// Deactivating and reactivating the root makes its components run OnDisable and
			// OnEnable again against the new list.
			if (RefreshPlayersRoot != null)
			{
				RefreshPlayersRoot.SetActive(false);
				RefreshPlayersRoot.SetActive(true);
			}

			// Focus was inside this view, so it is handed to the options menu instead of being
			// left on a rebuilt entry.
			if (isSelectedPlayer)
			{
				OptionsMenuViewModel.Instance.Select();
			}
		}
		
		public override void PreLoad()
		{
			base.PreLoad();

			UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
			// The first refresh and the player list subscription both wait a frame; later list
			// changes then rebuild through RefreshPlayers.
			EventProxy.InvokeNextFrame(() =>
			{
				RefreshPlayers();
				InputHandler.Instance.OnPlayerListChanged += RefreshPlayers;
			});
		}

		public void DeselectUser()
		{
			IsShowingPlayerInputs = false;
			if (CurrentPlayer.Value != null)
			{
				// Bindings are saved before CurrentPlayer is cleared, since after that the player
				// is no longer reachable here.
				CurrentPlayer.Value.SaveBindings();
			}

			IsPlayerSelected.Value = false;
			CurrentPlayer.Value = null;
			DisposeBindings();
			
			ScreenMappedActionsManager.ToggleCommand("edit", false);
			ScreenMappedActionsManager.ToggleCommand("reset_bindings", false);
		}

		private void Update()
		{
			// Checked every frame, so an open system overlay ends an active selection.
			if (IsPlayerSelected.Value && InputHandler.Instance.Platform.IsSystemOverlayActive)
			{
				DeselectUser();
			}
		}

		private void OnPlayerSelected(PlayerInfoModelBinding playerInfo)
		{
			if (CurrentPlayer.Value != null)
			{
				// Only the current player stays subscribed, so OnDataChanged hears from at most
				// one player.
				CurrentPlayer.Value.Unsubscribe(this);
			}

			playerInfo.Subscribe(this);
			InjectObject(playerInfo);
			CurrentPlayer.Value = playerInfo;
			IsPlayerSelected.Value = true;
			
			// Bindings are built a frame later, reading whatever CurrentPlayer holds at that time.
			EventProxy.InvokeNextFrame(()=>
			{
				PopulateBindings(CurrentPlayer.Value);
			});

			ScreenMappedActionsManager.ToggleCommand("edit", true);
			ScreenMappedActionsManager.ToggleCommand("reset_bindings", true);

			var user = CurrentPlayer.Value.User;
			// FindIndex turns the stored flag into the on/off list index, so an enabled rumble
			// starts on "on".
			_startingRumble = FindIndex(UserProfilePersistence.Instance.GetRumble(user));
			_startingControllerSpeaker = FindIndex(UserProfilePersistence.Instance.GetControllerSpeakerOn(user));
			var items = new List<OptionsItemModelBinding>();
			items.Add(new OptionsItemModelBinding(LocalizationManager.GetPlatformItemName(EPlatformItem.VibrationFunction), EOptionsItemType.LeftRight, new List<string> { "on", "off" }, _startingRumble, HandleRumbleSelected, false, true));

			// The sensitivity slider is added only when the user has a steering wheel.
			if (CurrentPlayer.Value.User.SteeringWheel != null)
			{
				_startingSteeringWheelSensitivity = playerInfo.InputMapping.SteeringWheelSensitivity;
				items.Add(new OptionsItemModelBinding("steering_wheel_sensitivity", EOptionsItemType.DottedSlider, _startingSteeringWheelSensitivity, HandleSteeringWheelSensitivityChanged, true));
			}
			
			Items.Value = items;
			IsShowingPlayerInputs = true;
		}

		private void HandleRumbleSelected(int index)
		{
			// Index 0 is "on", the inverse of FindIndex.
			UserProfilePersistence.Instance.SetRumble(CurrentPlayer.Value.User, index == 0);
		}

		private void HandleControllerSpeakerChanged(int index)
		{
			AudioManager.SetControllerSpeaker(index == 0);
			UserProfilePersistence.Instance.SetControllerSpeakerOn(CurrentPlayer.Value.User, index == 0);
		}
		
		private void HandleSteeringWheelSensitivityChanged(float value)
		{
			CurrentPlayer.Value.InputMapping.SteeringWheelSensitivity = value;
		}

		private int FindIndex(bool value)
		{
			// The list order matches: true gives !true, false, converted to 0 ("on"); false gives
			// 1 ("off").
			return Convert.ToInt16(!value); //0 is true, 1 is false
		}

		private void OnAfterViewStateChange(string fromState, string toState, int layer, object context)
		{
			// Leaving the controls options state deselects the player, which also saves their
			// bindings.
			if (fromState == "OPTIONS_CONTROLS")
			{
				DeselectUser();
			}
		}

		public void OnDataChanged(object data)
		{
			var playerInfo = data as PlayerInfoModelBinding;
			// Changes from players other than the current one are ignored.
			if (playerInfo == null || playerInfo != CurrentPlayer.Value)
				return;
			
			EventProxy.InvokeNextFrame(() =>
			{
				PopulateBindings(CurrentPlayer.Value);
			});
		}

		private void HandleBindingUpdated(Input.Model.EInputAction action, InControl.PlayerAction bindings)
		{
			PopulateBindings(CurrentPlayer.Value);
		}

		private void DisposeBindings()
		{
			if (InputBindings.Value != null)
			{
				for (var i = 0; i < InputBindings.Value.Count; i++)
				{
					InputBindings.Value[i].Dispose();
				}
			}
		}

		private void PopulateBindings(PlayerInfoModelBinding playerInfo)
		{
			// Previous items are disposed before the new list replaces them.
			DisposeBindings();
			
			var inputBindings = new List<OptionsItemModelBinding>();
			var actionMap = playerInfo.InputHandler.GameplayActions.ActionMap;
			foreach (var pair in actionMap)
			{
				var actionKey = pair.Key;
				var action = pair.Value;
				
				// Pause gets no entry, so it cannot be rebound here.
				if(actionKey == Input.Model.EInputAction.Pause)
					continue;
				
				// The lower-cased key forms the item's nickname, so an action named SteerLeft
				// gives "input_steerleft".
				var nickname = "input_" + actionKey.ToString().ToLowerInvariant();
				inputBindings.Add(new OptionsItemModelBinding(nickname, EOptionsItemType.InputButtonList, playerInfo, actionKey, action, HandleBindingUpdated, true));
			}

			InputBindings.Value = inputBindings;
		}

		public void RefreshPlayerInputs(PlayerInfoModelBinding playerInfo)
		{
			InputBindings.Value[0].MappingChange();
		}

	}
}
