/*
 * Shows and hides a list of scene objects as the UI enters and leaves one view state. The handler,
 * subscribed in Awake to UIManager's before-change event, activates every target when the new
 * state is TriggerState and deactivates them when the old one is. Each target changes after its
 * own delay, run as a coroutine on this component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.NewUI;
using Branevia.UI.Base;
using UnityEngine;

namespace Branevia.HorizonChase.PlanetMap
{
    public class CupInteractionSwitcher : MonoBehaviour
    {
        [UIState]
        public string TriggerState;

        public List<TargetObjectData> TargetObjects = new List<TargetObjectData>();

        private void Awake()
        {
            UIManager.Instance.OnBeforeViewStateChange += InstanceOnOnAfterViewStateChange;
        }

        private void OnDestroy()
        {
            UIManager.Instance.OnBeforeViewStateChange -= InstanceOnOnAfterViewStateChange;
        }

        /// <summary>
        /// If from and to are both TriggerState, activation is scheduled and then replaced by
        /// deactivation, because ToggleObjects stops pending coroutines.
        /// </summary>
        private void InstanceOnOnAfterViewStateChange(string from, string to, int layer, object context)
        {
            if (to == TriggerState)
            {
                ToggleObjects(true);
            }
            
            if (from == TriggerState)
            {
                ToggleObjects(false);
            }
        }

        private IEnumerator ToggleObjectRoutine(GameObject target, bool toggle, float delay)
        {
            // With no positive delay, the coroutine changes the object in the same frame that
            // StartCoroutine is called.
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            
            target.SetActive(toggle);
        }

        private void ToggleObjects(bool toggle)
        {
            // Cancels toggles still waiting from the previous transition, so a quick enter then
            // leave cannot reactivate objects late.
            StopAllCoroutines();
            
            for (int i = 0; i < TargetObjects.Count; i++)
            {
                var target = TargetObjects[i];
                
                float delay = toggle ? target.DelayToActivate : target.DelayToDeactivate;
                
                // Coroutines cannot start on an inactive object, so the change is applied at once.
                if (!gameObject.activeInHierarchy)
                {
                    target.Object.SetActive(toggle);
                    continue;
                }
                
                StartCoroutine(ToggleObjectRoutine(target.Object, toggle, delay));
            }
        }
        
        [Serializable]
        public class TargetObjectData
        {
            public GameObject Object;
            public float DelayToActivate;
            public float DelayToDeactivate;
        }
    }
}
