/*
 * Lets the player pick an endurance difficulty. The view model builds one item binding per
 * configured endurance. Selecting an available item records it as `_lastSelected` and calls
 * `StartEndurance`, which stores the difficulty and moves to the next UI state, but only when no
 * layer is above layer 0. Focus returns to `_lastSelected` when the screen is re-enabled.
 * Otherwise the first item is focused after 0.2 s, and this is retried whenever an overlay layer
 * closes. View-state changes clear `_lastSelected` on a fresh entry from mode selection and adjust
 * the selected object around unlock screens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.Pattern.Singleton;
using Branevia.Util;
using Branevia.Messaging;
using Branevia.UI.Base;
using Branevia.UI.MVVM;
using InControl;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class EnduranceItemModelBinding : BaseModelBinding
	{
		/// <summary>
		/// Locked items ignore `Select`.
		/// </summary>
		public bool IsAvailable;
		public int RaceCount;
		public UserProfile.EEnduranceMode Difficulty;
		public string UnlockCondition;
		public Signal SetFocus;
		private readonly EnduranceSelectorViewModel _owner;

		public string DifficultyName => LocalizationManager.GetDifficultyName(Difficulty);

		public EnduranceItemModelBinding(EnduranceSelectorViewModel owner)
		{
			_owner = owner;
			SetFocus = new Signal();
		}

		public void Select()
		{
			if (!IsAvailable) return;
			// Stored on the owner so focus returns to this item when the selector is enabled
			// again.
			_owner._lastSelected = this;
			_owner.StartEndurance(Difficulty);
		}
	}
	public class EnduranceSelectorViewModel : Branevia.UI.MVVM.ViewModel
	{
		public PropertyBinding<List<EnduranceItemModelBinding>> EndurancesDataList;

		private EnduranceGameModeData _gameModeData;
		private CollectionBinding _collectionBinding;

		public EnduranceItemModelBinding _lastSelected;

		private void OnEnable()
		{
			// This subscription is kept while disabled, because OnDisable only detaches
			// OnAfterDisableLayer. It is removed on destroy.
			UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
			UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
			_collectionBinding = GetComponentInChildren<CollectionBinding>();

			_gameModeData = (EnduranceGameModeData)StaticData.GameModeData;
			// Without endurance game mode data, no list is built and no focus is set.
			if (_gameModeData == null) return;

			// Built in config order; locked items get their text from `GetLockedConditionText`.
			EndurancesDataList.Value = SingletonResourceScriptableObject<EnduranceConfigData>.Instance.EndurancesData
			    .Select(enduranceData => new EnduranceItemModelBinding(this)
			    {
				    IsAvailable = UserProfilePersistence.Instance.IsEnduranceUnlocked(enduranceData.Difficulty),
					Difficulty = enduranceData.Difficulty,
				    RaceCount = enduranceData.RaceCount,
					UnlockCondition = GetLockedConditionText(enduranceData.Difficulty)
				}).ToList();

			// Removed again in `OnDisable`, so it is active only while the selector is enabled.
			UIStateManager.OnAfterDisableLayer += UIStateManagerOnOnAfterDisableLayer;

			if (_lastSelected != null)
			{
				_lastSelected.SetFocus.Dispatch();
			}
			else
			{
				StartCoroutine(TryToFocusFirstItem());
			}
		}

		private void UIStateManagerOnOnAfterDisableLayer(int i)
		{
			if (_lastSelected != null)
				return;

			StartCoroutine(TryToFocusFirstItem());
		}

		private void OnDisable()
		{
			UIStateManager.OnAfterDisableLayer -= UIStateManagerOnOnAfterDisableLayer;
		}

		private void OnDestroy()
		{
			UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
		}

		private IEnumerator TryToFocusFirstItem()
		{
			yield return new WaitForSeconds(0.2f);

			// Focus is set only if layer 0 is on top after the delay, so a popup opened meanwhile
			// keeps its focus.
			if (UIStateManager.GetTopActiveLayer() != 0)
				yield break;

			EndurancesDataList.Value[0].SetFocus.Dispatch();
		}

		private string GetLockedConditionText(UserProfile.EEnduranceMode mode)
		{
			// Only `Races36` and `RacesAll` have unlock texts. `None`, `Races12` and `Any` fall
			// through to the fixed fallback string, and values outside the enum throw.
			switch (mode)
			{
				case UserProfile.EEnduranceMode.None:
					break;
				case UserProfile.EEnduranceMode.Races12:
					break;
				case UserProfile.EEnduranceMode.Races36:
					return TextLocalization.Localize("endurance_locked_medium_condition");
				case UserProfile.EEnduranceMode.RacesAll:
					return TextLocalization.Localize("endurance_locked_long_condition");
				case UserProfile.EEnduranceMode.Any:
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
			}

			return "no key found";
		}

		public void StartEndurance(UserProfile.EEnduranceMode difficulty)
		{
			// Ignored while any layer above 0, such as a popup, is active.
			if (UIStateManager.GetTopActiveLayer() != 0)
				return;
			_gameModeData.Difficulty = difficulty;
			UIStateManager.ShowNext();
		}

		public void Back()
		{
			if (UIStateManager.GetTopActiveLayer() != 0)
				return;

			UIStateManager.ShowPrevious();
		}
		private void OnAfterViewStateChange(string fromState, string toState, int layer, object context)
		{
			if (fromState == "MODE_SELECTION" && toState == "ENDURANCE_SELECTION")
			{
				// A fresh entry from mode selection forgets the previous choice, so the first item
				// gets focus.
				_lastSelected = null;
			}

			ManageSelectionDuringUnlockPopup(fromState, toState);
		}

		private void ManageSelectionDuringUnlockPopup(string fromState, string toState)
		{
			bool isGoingBackToEnduranceMenuAfterUnlock = fromState == "UNLOCK_CAR"
			                                             || fromState == "UNLOCK_POPUP" || fromState == "UNLOCK_POPUP_SPECIAL";
			bool isGoingToUnlockScreen = toState == "UNLOCK_CAR"
			                             || toState == "UNLOCK_POPUP" || toState == "UNLOCK_POPUP_SPECIAL";

			// Coming back from an unlock screen selects the first child of the collection; the
			// loop breaks after one child and does nothing if there are none.
			if (isGoingBackToEnduranceMenuAfterUnlock)
			{
				foreach (Transform child in _collectionBinding.transform)
				{
					EventSystem.current.SetSelectedGameObject(child.gameObject);
					break;
				}
			}
			else if (isGoingToUnlockScreen)
			{
				// Going to an unlock screen clears selection. For the two popup states, the
				// confirm command is enabled again 2 seconds later.
				EventSystem.current.SetSelectedGameObject(null);

				if (toState != "UNLOCK_CAR")
					EventProxy.InvokeLater((2f), () =>
					{
						NewUI.ScreenMappedActions.ScreenMappedActionsManager.ToggleCommand(
							"confirm",
							true
						);
					}, false);
			}
		}
	}
}
