/*
 * Options row for rebinding an input action. Submit or click starts listening: other input is
 * blocked, the binding UI is shown, bumper navigation is disabled, "pressed_binding" is triggered,
 * and the model listens for a new binding. Listening ends when a binding is added, when a reserved
 * menu-type binding is pressed, or when the row is disabled. StopListening restores the UI, then
 * unblocks input and reselects this row a frame later.
 */
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.UI.MVVM.Attributes;
using Branevia.Util;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Branevia.HorizonChase.NewUI.Component
{
    [BindingTypes(typeof(OptionsItemModelBinding))]
    public class InputBindingOptionsItemBinding : BaseOptionsItemBinding, ISubmitHandler, IPointerClickHandler
    {
		public NavigableStateToggleGroup BumperController;
		public GameObject BindingActionsRoot;

		/// <summary>
		/// Guards against starting twice and makes StopListening do nothing unless a listen is
		/// active.
		/// </summary>
		private bool _isWaitingForInput = false;

        private void OnDisable()
        {
            StopListening();
        }

		public void OnSubmit(BaseEventData eventData)
		{
			AssignButton();
		}
		
		public void OnPointerClick(PointerEventData eventData)
		{
			AssignButton();
		}
		
		private void AssignButton()
		{
            StartListening();
		}

		private void StartListening()
		{
			// Rebinding cannot start while the "POPUP_GENERIC" UI state is active.
			if (!_isWaitingForInput && !UIStateManager.IsStateActive("POPUP_GENERIC"))
			{
				_isWaitingForInput = true;
				// float.MaxValue keeps input blocked until UnblockInput is called from
				// StopListening.
				DisableInputStateBased.Instance.BlockDelayed(float.MaxValue);

                if (BindingActionsRoot != null)
				{
					BindingActionsRoot.SetActive(true);
				}
				
				if (BumperController != null)
				{
					BumperController.enabled = false;
				}
				
				Animator animator = GetComponent<Animator>();
				if (animator != null)
				{
					animator.SetTrigger("pressed_binding");
				}

                _itemData.ListenForInputBinding();

                // Handlers are attached to the model's ListenOptions each time listening starts.
                _itemData.MappedBindings.ListenOptions.OnBindingAdded += (action, binding) =>
				{
					StopListening();
				}; 
				
				_itemData.MappedBindings.ListenOptions.OnBindingFound += (action, binding) =>
				{
                    // Escape and the Options, Menu, Back, Start, Plus and Minus controls cannot be
                    // bound. Such a press cancels listening and returns false to reject the
                    // binding; any other binding returns true and is accepted.
                    if (binding == new KeyBindingSource(Key.Escape) ||
                        binding == new DeviceBindingSource(InputControlType.Options) ||
                        binding == new DeviceBindingSource(InputControlType.Menu) ||
                        binding == new DeviceBindingSource(InputControlType.Back) ||
                        binding == new DeviceBindingSource(InputControlType.Start) ||
                        binding == new DeviceBindingSource(InputControlType.Plus) ||
                        binding == new DeviceBindingSource(InputControlType.Minus))
                    {
                        // Stops the action's listen and the model's listen before restoring the
                        // UI.
                        action.StopListeningForBinding();
                        _itemData.StopListeningForInputBinding();

                        StopListening();

                        return false;
                    }

					return true;
				};            
			}
		}

		private void StopListening()
		{
			if (_isWaitingForInput)
			{
				_isWaitingForInput = false;
				
                if (BindingActionsRoot != null)
				{
					BindingActionsRoot.SetActive(false);
				}
								
				if (BumperController != null)
				{
					BumperController.enabled = true;
				}
				
				Animator animator = GetComponent<Animator>();
				if (animator != null)
				{
					// A second "pressed_binding" trigger is fired only while the animator is still
					// in "wait_input".
					if (animator.GetCurrentAnimatorStateInfo(0).IsName("wait_input"))
					{
						animator.SetTrigger("pressed_binding");
					}
				}
				
				// Unblocking input and reselecting this row both run a frame later through
				// EventProxy.InvokeNextFrame rather than at once.
				EventProxy.InvokeNextFrame(() =>
				{
					DisableInputStateBased.Instance.UnblockInput();
				});

				EventProxy.InvokeNextFrame(() =>
				{
					EventSystem.current.SetSelectedGameObject(this.gameObject);
				});
			}
        }
    }
}
