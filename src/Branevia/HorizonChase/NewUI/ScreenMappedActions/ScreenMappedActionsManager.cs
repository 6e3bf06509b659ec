/*
 * Links menu button presses to on-screen commands and keeps a list of active key legends for each
 * player slot. PreLoad builds the state-to-commands map and the five per-player lists, and must
 * run before anything reads _currentCommandsMap. Enabled ScreenMappedAction components register in
 * a static registry keyed by command id. Before a UI state change, the topmost relevant state
 * fills the focused player's legend list and the explicit player lists are emptied, and listeners
 * hear through the static events. Each frame Update polls every player with active legends, and
 * Invoke sends the first press to the first matching action shown in the top state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.DataStructures;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.UI;
using Branevia.Pattern.Singleton;
using Branevia.UI;
using Branevia.UI.Base;
using Branevia.UI.Base.Config;
using Branevia.Util;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Branevia.HorizonChase.NewUI.ScreenMappedActions
{
    public class ScreenMappedActionsManager : MonoBehaviour, IPreLoad
    {
        [Serializable]
        public class StateKeyDisplayMapItem
        {
            [UIStateAttribute] public string StateName;

            [KeyDisplayCommandAttribute] public List<string> Commands;
        }

        /// <summary>
        /// The state on this layer is passed over when choosing which state's legends to show.
        /// </summary>
        private const int MessageBoxLayer = 31;

        public List<StateKeyDisplayMapItem> KeyDisplayForStates;

        /// <summary>
        /// Raised with a player's whole list whenever RefreshList rebuilds it.
        /// </summary>
        public static Action<ETargetPlayer, IList<KeyDisplayDataItem>>                    OnMappedActionsUpdated;
        /// <summary>
        /// Raised by ToggleCommand for one item, with the requested active flag.
        /// </summary>
        public static Action<ETargetPlayer, KeyDisplayDataItem, /*Active*/   bool>         OnMappedActionUpdated;

        /// <summary>
        /// Several actions can share one command id; Invoke tries them in registration order.
        /// </summary>
        private static readonly AutoDictionary<string, List<ScreenMappedAction>> _enabledCommands = new AutoDictionary<string, List<ScreenMappedAction>>();
        /// <summary>
        /// Reused buffer: Invoke copies the registered actions here so the loop walks a snapshot,
        /// not the live list that OnEnable and OnDisable change.
        /// </summary>
        private static readonly List<ScreenMappedAction>                         _tempActions      = new List<ScreenMappedAction>();
        /// <summary>
        /// Indexed by the ETargetPlayer value, five slots; null until PreLoad runs.
        /// </summary>
        private static          List<KeyDisplayDataItem>[]                       _currentCommandsMap;

        private Dictionary<string, StateKeyDisplayMapItem> _stateMap;

        /// <summary>
        /// Polling order in Update: the focused player first, then players one to four.
        /// </summary>
        readonly ETargetPlayer[] _allPlayers = new[]
        {
            ETargetPlayer.FocusedPlayer,
            ETargetPlayer.PlayerOne,
            ETargetPlayer.PlayerTwo,
            ETargetPlayer.PlayerThree,
            ETargetPlayer.PlayerFour,
        };

        InputHandler _inputHandler;

        public static void RegisterAction(ScreenMappedAction action)
        {
            _enabledCommands.Get(action.KeyDisplayCommand).Add(action);
        }

        public static void UnregisterAction(ScreenMappedAction action)
        {
            _enabledCommands.Get(action.KeyDisplayCommand).Remove(action);
        }

        public static void ToggleCommand(string id, bool active)
        {
            ToggleCommand(ETargetPlayer.FocusedPlayer, id, active);
        }

        /// <summary>
        /// Adds or removes one legend, then sorts the list by Index. Example: a list with Index 1
        /// and 4 plus an item with Index 2 becomes 1, 2, 4. Listeners are notified even when the
        /// item was already in the requested state.
        /// </summary>
        public static void ToggleCommand(ETargetPlayer player, string id, bool active)
        {
            var currentCommands = _currentCommandsMap[(int) player];
            var keyDisplayItem  = SingletonResourceScriptableObject<KeyDisplayConfigData>.Instance.GetKeyDisplayData(id);

            if (active && !currentCommands.Contains(keyDisplayItem))
            {
                currentCommands.Add(keyDisplayItem);
            }
            else if (!active && currentCommands.Contains(keyDisplayItem))
            {
                currentCommands.Remove(keyDisplayItem);
            }

            currentCommands.Sort((a, b) => a.Index.CompareTo(b.Index));

            OnMappedActionUpdated.SafeCall(player, keyDisplayItem, active);
        }

        /// <summary>
        /// With simulateEvents, also sends Submit or Cancel to the last selected UI object first.
        /// It then runs at most one registered action for the item: the first whose
        /// ViewConfiguration lists the top active state and whose root targets this player.
        /// </summary>
        public static void Invoke(ETargetPlayer player, KeyDisplayDataItem item, bool simulateEvents = false)
        {
            if (InputHandler.IsInputBlocked)
                return;

            if (simulateEvents &&
                InputModuleController.LastSelected != null &&
                item.Button.MenuAction != EMenuAction.None)
            {
                // The focused player's one-input-per-frame check runs here as well as in the loop
                // below.
                if (player == ETargetPlayer.FocusedPlayer &&
                    !UIStateManager.CheckOneInputPerFrame(item.Button.MenuAction))
                {
                    return;
                }

                var eventData = new BaseEventData(EventSystem.current);

                switch (item.Button.MenuAction)
                {
                    case EMenuAction.Submit:
                        ExecuteEvents.Execute(InputModuleController.LastSelected, eventData, ExecuteEvents.submitHandler);
                        break;
                    case EMenuAction.Cancel:
                        ExecuteEvents.Execute(InputModuleController.LastSelected, eventData, ExecuteEvents.cancelHandler);
                        break;
                }
            }

            _tempActions.Clear();
            _tempActions.AddRange(_enabledCommands.Get(item.Id));

            string topState = UIStateManager.GetTopActiveState();

            foreach (var action in _tempActions)
            {
                if (!action.GetComponentInParent<ViewConfiguration>().ShowOnStateList.Contains(topState))
                {
                    continue;
                }

                if (!action.HasTargetMethodForPlayer(player))
                {
                    continue;
                }

                // A failed per-frame check ends the whole call; later candidates are not tried.
                if (!UIStateManager.CheckOneInputPerFrame(player, item.Button.MenuAction))
                {
                    return;
                }

                action.ExecuteAction(player);

                // Only the first matching action runs.
                break;
            }
        }

        /// <summary>
        /// Refills the player's existing list in place rather than replacing it, so lists returned
        /// by GetActiveActions stay current. Null ids leave it empty.
        /// </summary>
        private void RefreshList(ETargetPlayer player, IList<string> ids)
        {
            var currentCommands = _currentCommandsMap[(int) player];
            currentCommands.Clear();

            if (ids != null)
            {
                for (var i = 0; i < ids.Count; i++)
                {
                    currentCommands.Add(SingletonResourceScriptableObject<KeyDisplayConfigData>.Instance.GetKeyDisplayData(ids[i]));
                }
            }

            OnMappedActionsUpdated.SafeCall(player, currentCommands);
        }

        public static IList<KeyDisplayDataItem> GetActiveActions(ETargetPlayer player)
        {
            // Returns the live list, not a copy; callers see later changes.
            return _currentCommandsMap[(int) player];
        }

        private void OnEnable()
        {
            UIManager.Instance.OnBeforeViewStateChange += OnBeforeViewStateChange;
        }

        private void OnDisable()
        {
            UIManager.Instance.OnBeforeViewStateChange -= OnBeforeViewStateChange;
        }

        // Before the new state's views are enabled, so that the legends they toggle in OnEnable stay.
        private void OnBeforeViewStateChange(string fromState, string toState, int layer, object context)
        {
            // Builds the layer stack as it will look after the change, then walks from the top
            // layer down. Empty layers and the message box layer are skipped, and layer 0 is
            // always used. Example: states TITLE, empty, OPTIONS_GENERAL with layer 2 changing to
            // NoState gives TITLE, empty, null; layers 2 and 1 are skipped, so TITLE's commands,
            // if mapped, become the focused legends.
            var states = new List<string>(UIManager.Instance.OrderedStates);
            // NoState becomes null so that layer counts as empty in the walk.
            states[layer] = toState == UIManager.NoState ? null : toState;
            for (int l = states.Count - 1; l >= 0; l--)
            {
                if (l > 0 && (string.IsNullOrEmpty(states[l]) || l == MessageBoxLayer)) continue;

                StateKeyDisplayMapItem keyMap;
                if (!string.IsNullOrEmpty(states[l]) && _stateMap.TryGetValue(states[l], out keyMap))
                {
                    RefreshList(ETargetPlayer.FocusedPlayer, keyMap.Commands);
                }
                else
                {
                    RefreshList(ETargetPlayer.FocusedPlayer, null);
                }

                // Legend lists for individual players are always emptied on a state change.
                RefreshList(ETargetPlayer.PlayerOne,   null);
                RefreshList(ETargetPlayer.PlayerTwo,   null);
                RefreshList(ETargetPlayer.PlayerThree, null);
                RefreshList(ETargetPlayer.PlayerFour,  null);
                // Only the topmost chosen layer decides the legends.
                break;
            }
        }

        /// <summary>
        /// InputHandler is fetched lazily because it may not exist yet; until it does, nothing is
        /// polled.
        /// </summary>
        void Update()
        {
            if (_inputHandler == null)
                _inputHandler = InputHandler.Instance;

            if (_inputHandler == null)
                return;

            if (InputHandler.IsInputBlocked)
                return;

            for (int p = 0; p < _allPlayers.Length; p++)
            {
                var player = _allPlayers[p];

                var actions = _currentCommandsMap[(int) player];
                if (actions.Count == 0)
                    continue;

                MenuInputActions menuInputActions = null;

                if (player == ETargetPlayer.FocusedPlayer)
                {
                    menuInputActions = _inputHandler.FocusedMenuInputActions;
                }
                else
                {
                    //ETargetPlayer has 1 based index
                    int playerIndex = ((int) player - 1);

                    // Example: PlayerThree gives 3 - 1 = 2, so at least three players must be
                    // present, or this slot is skipped.
                    if (playerIndex >= 0 && playerIndex < _inputHandler.Players.Count)
                        menuInputActions = _inputHandler.Players[playerIndex].MenuActions;
                    else
                        continue;
                }

                for (int i = 0; i < actions.Count; i++)
                {
                    var button = actions[i].Button;
                    // The first pressed legend button per player wins; the rest of that player's
                    // list is not checked this frame.
                    if (menuInputActions != null && menuInputActions.WasPressed(button, actions[i].NetworkRestricted))
                    {
                        Invoke(player, actions[i]);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Switches the object off now and back on next frame, so OnEnable runs again one frame
        /// later, after the map and lists below exist. Calling PreLoad again replaces the static
        /// lists and drops any current legend state.
        /// </summary>
        public void PreLoad()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }

            //Reactivate that thing after creation
            EventProxy.InvokeNextFrame(() => { gameObject.SetActive(true); });

            _stateMap = new Dictionary<string, StateKeyDisplayMapItem>();
            foreach (var map in KeyDisplayForStates)
            {
                // Dictionary.Add throws on a duplicate StateName, so each state may be listed
                // once.
                _stateMap.Add(map.StateName, map);
            }

            // Five slots, one per value in _allPlayers; each gets its own empty list.
            _currentCommandsMap = new List<KeyDisplayDataItem>[5];
            foreach (var p in _allPlayers)
            {
                _currentCommandsMap[(int) p] = new List<KeyDisplayDataItem>();
            }
        }
    }
}
