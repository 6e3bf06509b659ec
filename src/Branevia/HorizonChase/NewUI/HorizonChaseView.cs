/*
 * Turns off keyboard and gamepad navigation on every child Selectable while the UI's top active
 * state is not in this view's ViewConfiguration.ShowOnStateList, and puts back the saved modes
 * when it is. The check runs on enable and after every view-state change that UIManager reports.
 * Separately, when DisableDuringGameplay is set, the view hides its own GameObject as a race scene
 * starts loading. It shows the GameObject again when a non-race scene loads, but only if it was
 * the one that hid it. Saved navigation modes stay in _disabledSelectables between a disable and
 * the next enable.
 */
using Branevia.DataStructures;
using Branevia.HorizonChase.Manager;
using Branevia.UI.Base;
using Branevia.UI.Base.Config;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI
{
    public class HorizonChaseView : BaseView<BaseController>
    {
        public bool DisableDuringGameplay;

        /// <summary>
        /// Maps each selectable whose navigation was switched off to the mode it had before.
        /// ToggleNavigation(false) fills it and ToggleNavigation(true) restores from it and empties
        /// it.
        /// </summary>
        private readonly Dictionary<Selectable, Navigation.Mode> _disabledSelectables = new AutoDictionary<Selectable, Navigation.Mode>();
        /// <summary>
        /// Reused buffer for GetComponentsInChildren, so each refresh fills the same list instead
        /// of building a new one.
        /// </summary>
        private readonly List<Selectable> _tempSelectableList = new List<Selectable>();

        /// <summary>
        /// True only while this view hid itself for a race, so a view that was already inactive for
        /// another reason is not switched on when the race ends.
        /// </summary>
        private bool _disabledByGameplay;

        public void RegisterClone(Selectable original, Selectable cloned)
        {
            // A copy is made only when the original is currently disabled, so the clone's
            // navigation is restored to the original's saved mode on the next enable.
            if (_disabledSelectables.ContainsKey(original))
            {
                _disabledSelectables[cloned] = _disabledSelectables[original];
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // These subscriptions are undone in OnDestroy, so destroyed views stop receiving state
            // and loading events.
            UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
            LoadingManager.Instance.OnLoadingStart += OnLoadingStart;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
            LoadingManager.Instance.OnLoadingStart -= OnLoadingStart;
        }

        private void OnLoadingStart(HorizonScene scene)
        {
            // The activeSelf check means a view that was already hidden never sets
            // _disabledByGameplay, so the else branch will not show it afterwards.
            if (scene.IsRace && DisableDuringGameplay && gameObject.activeSelf)
            {
                _disabledByGameplay = true;
                gameObject.SetActive(false);
            }
            else if (!scene.IsRace && _disabledByGameplay)
            {
                _disabledByGameplay = false;
                gameObject.SetActive(true);
            }
        }

        private void OnEnable() => RefreshState();

        private void OnAfterViewStateChange(string previousState, string newState, int layer, object context) => RefreshState();

        private void RefreshState()
        {
            var viewConfigs = GetComponent<ViewConfiguration>();
            if (viewConfigs.ShowOnStateList.Contains(UIStateManager.GetTopActiveState()))
            {
                ToggleNavigation(true);
            }
            else
            {
                ToggleNavigation(false);
            }
        }

        private void ToggleNavigation(bool enable)
        {
            _tempSelectableList.Clear();
            // includeInactive is true, so children that are currently inactive also get their
            // navigation switched off and recorded.
            GetComponentsInChildren(true, _tempSelectableList);
            if (!enable)
            {
                for (int i = 0; i < _tempSelectableList.Count; i++)
                {
                    var navigation = _tempSelectableList[i].navigation;
                    // Selectables already at None are skipped. A second disable pass therefore
                    // cannot overwrite a saved mode with None, and selectables that started at
                    // None stay that way after enable.
                    if (navigation.mode != Navigation.Mode.None)
                    {
                        _disabledSelectables[_tempSelectableList[i]] = navigation.mode;
                        navigation.mode = Navigation.Mode.None;
                        _tempSelectableList[i].navigation = navigation;
                    }
                }
            }
            else
            {
                foreach (var obj in _disabledSelectables)
                {
                    // Selectables destroyed since they were recorded compare equal to null in
                    // Unity and are skipped.
                    if (obj.Key == null)
                        continue;

                    var navigation = obj.Key.navigation;
                    navigation.mode = obj.Value;
                    obj.Key.navigation = navigation;
                }
                // The dictionary is emptied after restoring, so the next disable pass records
                // fresh modes.
                _disabledSelectables.Clear();
            }
        }
    }
}
