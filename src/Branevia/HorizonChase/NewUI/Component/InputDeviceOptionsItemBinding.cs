/*
 * Options row for assigning a player's input device. Submit or click enters a waiting state: the
 * binding UI is shown, bumper navigation is disabled, "pressed_binding" is triggered, and the
 * bound PlayerInfoModelBinding listens for a device. When a device is found, listening stops and
 * the model is refreshed. Disabling the row also stops listening.
 */
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;

namespace Branevia.HorizonChase.NewUI.Component
{
    [BindingTypes(typeof(PlayerInfoModelBinding))]
    public class InputDeviceOptionsItemBinding : UI.MVVM.Binding, ISubmitHandler, IPointerClickHandler
    {
		public NavigableStateToggleGroup BumperController;
		public GameObject BindingActionsRoot;

		private bool _isWaitingForInput = false;
		private PlayerInfoModelBinding _playerInfo;

        public InputDeviceOptionsItemBinding()
        {
            
        }

        /// <summary>
        /// Only stores the player info and draws nothing; a non-PlayerInfoModelBinding value stores
        /// null.
        /// </summary>
        protected override void SetValue(object obj)
        {
            _playerInfo = obj as PlayerInfoModelBinding;
        }

        private void OnDisable()
        {
            StopListening();
        }

        public void OnSubmit(BaseEventData eventData)
		{
			StartListening();
		}
		
		public void OnPointerClick(PointerEventData eventData)
		{
			StartListening();
		}

        private void StartListening()
		{
			if (!_isWaitingForInput)
			{
				_isWaitingForInput = true;
				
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

                // With no player info bound, nothing is listened for, so the waiting state ends
                // only through OnDisable.
                if (_playerInfo != null)
                {
                    _playerInfo.ListenForDevice(foundInput =>
                    {
                        StopListening();

                        // Checked again because SetValue may have replaced or cleared the player
                        // info while listening.
                        if (_playerInfo != null)
                        {
                            _playerInfo.ForceRefresh();
                        }
                    });
                }
			}
		}
		
		/// <summary>
		/// Runs its whole body without checking _isWaitingForInput, so OnDisable always tells the
		/// model to stop listening for a device.
		/// </summary>
		private void StopListening()
		{
			_isWaitingForInput = false;

            if (_playerInfo != null)
            {
                _playerInfo.StopListeningForDevice();
            }
            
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
				// The trigger is fired again only while the animator is still in "wait_input".
				if (animator.GetCurrentAnimatorStateInfo(0).IsName("wait_input"))
				{
					animator.SetTrigger("pressed_binding");
				}
			}
        }
    }
}
