/*
 * Shows key legends for one target player. It builds one item binding per configured key display,
 * optionally filtered by ShowOnlyList, then switches items on or off as the manager's active lists
 * change. Items send clicks back through IKeyDisplayActionReceiver, so the manager runs the
 * command for this view's player with simulated UI events. Turning an item on waits until input is
 * close to unblocking, and Update re-checks this every frame.
 */
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.UI;
using Branevia.HorizonChase.NewUI.Binding;
using Branevia.Pattern.Singleton;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;

namespace Branevia.HorizonChase.NewUI.ScreenMappedActions
{
    public class ScreenMappedLegendViewModel : Branevia.UI.MVVM.ViewModel, IKeyDisplayActionReceiver
    {
        /// <summary>
        /// In seconds: an item only turns on once input unblocks in under this time; turning off is
        /// immediate.
        /// </summary>
        const float _showLegendAheadTime = 0.3f;

        /// <summary>
        /// Static, so a refresh started by any legend view makes calls from every instance return
        /// until it ends; both exit paths reset it.
        /// </summary>
        private static bool _isRefreshingActions;

        public ETargetPlayer TargetPlayer;

        [KeyDisplayCommandAttribute] public List<string> ShowOnlyList = new List<string>();

        public PropertyBinding<List<KeyDisplayItemModelBinding>> AllActions;

        public void RefreshActions(bool force = false)
        {
            if (_isRefreshingActions)
            {
                return;
            }

            _isRefreshingActions = true;

            // For a specific player, that player's menu actions are pushed so button icons built
            // during the refresh show that player's buttons.
            if (TargetPlayer != ETargetPlayer.FocusedPlayer)
            {
                //TargetPlayer has 1 based index
                int playerIndex = ((int) TargetPlayer - 1);

                // Example: PlayerThree gives index 2; with two players, 2 > 1, so it returns and
                // AllActions stays as it was, possibly null.
                if (playerIndex > InputHandler.Instance.Players.Count - 1)
                {
                    _isRefreshingActions = false;
                    return;
                }

                MenuInputActions actions = InputHandler.Instance.Players[playerIndex].MenuActions;
                InputButtonIconBinding.PushMenuActions(actions);
            }

            // Built once unless forced; items follow the config's KeyDisplays order, not Index.
            if (force || AllActions.Value == null)
            {
                if (ShowOnlyList.Count == 0)
                {
                    AllActions.Value = SingletonResourceScriptableObject<KeyDisplayConfigData>.Instance.KeyDisplays
                        .Select(keyData => new KeyDisplayItemModelBinding(this, keyData)).ToList();
                }
                else
                {
                    AllActions.Value = SingletonResourceScriptableObject<KeyDisplayConfigData>.Instance.KeyDisplays
                        .Where(kd => ShowOnlyList.Contains(kd.Id))
                        .Select(keyData => new KeyDisplayItemModelBinding(this, keyData)).ToList();
                }
            }

            // Only popped when a player's actions were pushed above.
            if (TargetPlayer != ETargetPlayer.FocusedPlayer)
            {
                InputButtonIconBinding.PopMenuActions();
            }

            _isRefreshingActions = false;
        }

        private void OnEnable()
        {
            // Refresh comes before subscribing, and the current list is applied at once, because
            // the events only report later changes.
            RefreshActions();

            ScreenMappedActionsManager.OnMappedActionsUpdated += OnMappedActionsUpdated;
            ScreenMappedActionsManager.OnMappedActionUpdated += OnMappedActionUpdated;

            OnMappedActionsUpdated(TargetPlayer, ScreenMappedActionsManager.GetActiveActions(TargetPlayer));
        }

        private void OnDisable()
        {
            ScreenMappedActionsManager.OnMappedActionsUpdated -= OnMappedActionsUpdated;
            ScreenMappedActionsManager.OnMappedActionUpdated -= OnMappedActionUpdated;
        }

        /// <summary>
        /// Re-checks each item every frame so that items waiting on input unblock switch on once
        /// the remaining time drops below the threshold.
        /// </summary>
        void Update()
        {
            if (AllActions.Value == null)
                return;

            for (var i = 0; i < AllActions.Value.Count; i++)
            {
                AllActions.Value[i].UpdateActiveState();
            }
        }

        public void Invoke(KeyDisplayDataItem item, bool simulateEvents)
        {
            ScreenMappedActionsManager.Invoke(TargetPlayer, item, simulateEvents);
        }

        /// <summary>
        /// Sets every item from the full list: items in it turn on and all others turn off.
        /// </summary>
        private void OnMappedActionsUpdated(ETargetPlayer targetPlayer, IList<KeyDisplayDataItem> actions)
        {
            if (targetPlayer != TargetPlayer)
                return;

            // AllActions is null if the early return in RefreshActions was taken.
            if (AllActions.Value == null)
                return;

            for (var i = 0; i < AllActions.Value.Count; i++)
            {
                if (actions.Contains(AllActions.Value[i].DataItem))
                {
                    AllActions.Value[i].SetActive(true);
                }
                else
                {
                    AllActions.Value[i].SetActive(false);
                }
            }
        }

        private void OnMappedActionUpdated(ETargetPlayer targetPlayer, KeyDisplayDataItem action, bool active)
        {
            if (targetPlayer != TargetPlayer)
                return;

            if (AllActions.Value == null)
                return;

            for (var i = 0; i < AllActions.Value.Count; i++)
            {
                // Matched by ==; any item holding that same data item is updated.
                if (AllActions.Value[i].DataItem == action)
                {
                    AllActions.Value[i].SetActive(active);
                }
            }
        }

        /// <summary>
        /// Wraps one key display entry. Active is what the view shows; _targetActive is what was
        /// last requested and may not be shown yet.
        /// </summary>
        [BindingModel]
        public class KeyDisplayItemModelBinding : BaseModelBinding
        {
            public readonly KeyDisplayDataItem DataItem;

            private bool _targetActive;

            private readonly IKeyDisplayActionReceiver _owner;

            public KeyDisplayItemModelBinding(IKeyDisplayActionReceiver owner, KeyDisplayDataItem dataItem)
            {
                _owner   = owner;
                DataItem = dataItem;
            }

            public bool Active
            {
                get;
                private set;
            }

            /// <summary>
            /// Shown only while active, so hidden legends are never pending on screen.
            /// </summary>
            public bool Visible => Active;

            public string LocalizationKey
            {
                get { return DataItem.LocalizationKey; }
            }

            public InputButton Button
            {
                get { return DataItem.Button; }
            }

            /// <summary>
            /// Clicks on an item that is not active are ignored.
            /// </summary>
            public void InvokeOnClick()
            {
                if (Active)
                {
                    _owner.Invoke(DataItem, true);
                }
            }

            public void Invoke()
            {
                if (Active)
                {
                    _owner.Invoke(DataItem, true);
                }
            }

            public void SetActive(bool active)
            {
                _targetActive = active;
                UpdateActiveState();
            }

            /// <summary>
            /// Example: SetActive(true) with 1.0 s until input unblocks leaves Active false; later
            /// Update calls apply it once the time falls to about 0.2 s, then NotifyChanges updates
            /// the bindings. SetActive(false) applies at once.
            /// </summary>
            public void UpdateActiveState()
            {
                if (_targetActive == Active)
                {
                    return;
                }

                if (_targetActive == false || InputHandler.TimeUntilInputUnblock < _showLegendAheadTime)
                {
                    Active = _targetActive;
                    NotifyChanges();
                }
            }
        }
    }
}
