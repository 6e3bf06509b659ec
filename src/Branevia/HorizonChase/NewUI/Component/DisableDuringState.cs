/*
 * Hides its own GameObject when the UI finishes changing to one of the listed states, and shows it
 * again on a change to any unlisted state, but only if it was the one that hid the object. The
 * subscription lives in Awake and OnDestroy rather than OnEnable and OnDisable, so the handler
 * keeps receiving state changes while the object is inactive.
 */
using System.Collections.Generic;
using Branevia.UI.Base;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Component
{
    public class DisableDuringState : MonoBehaviour
    {
        [UIState]
        public List<string> StatesToDisable = new List<string>();

        /// <summary>
        /// Separates hiding done by this component from deactivation done by other code, which this
        /// component never undoes.
        /// </summary>
        private bool _disabledByState;

        void Awake()
        {
            UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
        }

        void OnDestroy()
        {
            UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
        }

        private void OnAfterViewStateChange(string from, string to, int arg3, object arg4)
        {
            // Disable if enabled and need to disable
            if (gameObject.activeSelf && StatesToDisable.Contains(to))
            {
                _disabledByState = true;
                gameObject.SetActive(false);
            }
            // Enable if was disabled by state and this state must have inner contents enabled
            else if (_disabledByState && !StatesToDisable.Contains(to))
            {
                _disabledByState = false;
                gameObject.SetActive(true);
            }
        }
    }
}
