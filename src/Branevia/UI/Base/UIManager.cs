using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Branevia.UI.Base.Config;
using UnityEngine;

namespace Branevia.UI.Base
{
    /// <summary>
    /// The UI state machine: each layer shows at most one state, and a state belongs to the layer
    /// that the views listing it declare in their ViewConfiguration. Changing a layer's state
    /// deactivates the views of that layer that do not list the new state, then activates those
    /// that do; views on other layers keep showing.
    /// </summary>
    public class UIManager
    {
        /// <summary>
        /// Layers 0 to 31; 31 is the top one (debug and message box).
        /// </summary>
        public const int LayerCount = 32;

        /// <summary>
        /// Passed to the events as the state of a layer that shows nothing, so handlers never get
        /// null. OrderedStates holds null there.
        /// </summary>
        public const string NoState = "NONE";

        public static UIManager Instance { get; } = new UIManager();

        /// <summary>
        /// (from, to, layer, context) before the layer's state changes; context is always null.
        /// </summary>
        public event Action<string, string, int, object> OnBeforeViewStateChange;
        public event Action<string, string, int, object> OnAfterViewStateChange;

        private readonly string[] _states = new string[LayerCount];
        private readonly Dictionary<string, int> _possibleStates = new Dictionary<string, int>();
        private readonly List<ViewConfiguration> _views = new List<ViewConfiguration>();

        private UIManager()
        {
            OrderedStates = new ReadOnlyCollection<string>(_states);
        }

        /// <summary>
        /// The state of each layer by layer index, null where the layer shows nothing.
        /// </summary>
        public ReadOnlyCollection<string> OrderedStates { get; }
        public IList<string> CurrentStates => OrderedStates;

        /// <summary>
        /// Every state some registered view shows, with its layer. States stay known after their
        /// views are destroyed.
        /// </summary>
        public IDictionary<string, int> PossibleStateMap => _possibleStates;

        /// <summary>
        /// Changing to the state already shown does nothing (no events). A state no view has declared
        /// is ignored.
        /// </summary>
        public void ChangeState(string state)
        {
            int layer;
            if (state == null || !_possibleStates.TryGetValue(state, out layer))
            {
                Debug.LogWarningFormat("[UIManager] No view shows the state '{0}'; ignored.", state);
                return;
            }

            if (_states[layer] != state)
            {
                SetLayerState(layer, state);
            }
        }

        /// <summary>
        /// Hides the layer's views; the events report NoState as the new state. An empty layer is
        /// left alone.
        /// </summary>
        public void DisableLayer(int layer)
        {
            if (layer >= 0 && layer < LayerCount && _states[layer] != null)
            {
                SetLayerState(layer, null);
            }
        }

        /// <summary>
        /// Called by BaseView on Awake: the view's states become known and it shows or hides at once
        /// by the current state of its layer.
        /// </summary>
        internal void Register(ViewConfiguration view)
        {
            _views.Add(view);
            foreach (string state in view.ShowOnStateList)
            {
                _possibleStates[state] = view.Layer;
            }

            view.gameObject.SetActive(view.ShowOnStateList.Contains(_states[view.Layer]));
        }

        internal void Unregister(ViewConfiguration view)
        {
            _views.Remove(view);
        }

        private void SetLayerState(int layer, string state)
        {
            string from = _states[layer] ?? NoState;
            OnBeforeViewStateChange?.Invoke(from, state ?? NoState, layer, null);

            _states[layer] = state;
            Show(layer, state, false);
            Show(layer, state, true);

            OnAfterViewStateChange?.Invoke(from, state ?? NoState, layer, null);
        }

        /// <summary>
        /// Indexed loop: views awakened by an activation register themselves during it.
        /// </summary>
        private void Show(int layer, string state, bool show)
        {
            for (int i = 0; i < _views.Count; i++)
            {
                ViewConfiguration view = _views[i];
                if (view != null && view.Layer == layer && view.ShowOnStateList.Contains(state) == show)
                {
                    view.gameObject.SetActive(show);
                }
            }
        }
    }
}
