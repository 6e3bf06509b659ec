using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.UI.Base;
using Branevia.UI.MVVM;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    /// <summary>
    /// Manages player display screen bindings
    /// </summary>
    public class PlayerDisplayViewModel : Branevia.UI.MVVM.ViewModel
    {
        public PropertyBinding<List<PlayerDisplayBinding>> PlayersInputState;
        public PropertyBinding<bool> ShowChangeGrip;

        /// <summary>
        /// List of PlayerDisplayBindings.
        /// </summary>
        private readonly List<PlayerDisplayBinding> players =
            new List<PlayerDisplayBinding>
            {
                new PlayerDisplayBinding(),
                new PlayerDisplayBinding(),
                new PlayerDisplayBinding(),
                new PlayerDisplayBinding()
            };

        /// <summary>
        /// Flag to register when it has already hied itself. It means it should bring it self back when the state changes again
        /// </summary>
        private bool _wasHidden;

        /// <summary>
        /// Does any initialization neeeded for OnEnable
        /// </summary>
        private void OnEnable()
        {
            _wasHidden = false;

            // update player list
            PlayerListUpdate();
        }

        /// <summary>
        /// Unregisters from event;
        /// </summary>
        private void OnDestroy()
        {
            InputHandler.Instance.OnPlayerListChanged -= PlayerListUpdate;
            UIManager.Instance.OnAfterViewStateChange -= OnViewStateChange;
        }

        /// <summary>
        /// Initialize Variables and register events
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            InputHandler.Instance.OnPlayerListChanged += PlayerListUpdate;
            UIManager.Instance.OnAfterViewStateChange += OnViewStateChange;

            PlayerListUpdate();
        }

        private void OnViewStateChange(string from, string to, int layer, object obj)
        {
            // Only base-layer transitions are handled, with the credits menu as the one exception
            // whatever its layer.
            if (layer <= 0 || to == "CREDITS_MENU")
            {
                // see if we entered the car selection
                if (from == "CAR_SELECTION" || to == "CAR_SELECTION")
                {
                    // refresh player list
                    PlayerListUpdate();
                }

                // refresh visibility
                RefreshVisibleState(to == "CAR_SELECTION");
            }
        }

        /// <summary>
        /// When the car selection is hidden, we animate the line down.
        /// When the car selection is brought back, we animate the line back up.
        /// </summary>
        /// <param name="enteredCarSelection">If it is called because we enter the Car Selection, we hide the player line.</param>
        private void RefreshVisibleState(bool enteredCarSelection = false)
        {
            var numPlayers = StaticData.NumPlayers;

            // car selection not in stack & shall bring myself bottom
            if (
                (numPlayers > 0 && enteredCarSelection) ||
                UIStateManager.IsStateActive("CREDITS_MENU")
            )
            {
                // Sets _wasHidden so that a later state change knows to play the matching
                // bottom_in trigger.
                GetComponent<Animator>().SetTrigger("bottom_out");
                _wasHidden = true; // this is important to know that it has to bring itself back.
            }
            else if (_wasHidden)
            {
                _wasHidden = false;
                GetComponent<Animator>().SetTrigger("bottom_in");
            }
        }

        /// <summary>
        /// This function updates whether or not a player has connected or
        /// not as the players connect and disconnect.
        /// </summary>
        private void PlayerListUpdate()
        {
            var numPlayers = InputHandler.Instance.Players.Count;

            for (int i = 0; i < 4; i++)
            {
                players[i].User = i < numPlayers ? InputHandler.Instance.Players[i].User : null;
                // With three or four players in car selection every slot is hidden, which forces
                // connected, next and disconnected to false.
                players[i].isHidden = numPlayers > 2 && UIStateManager.IsStateActive("CAR_SELECTION");
                players[i].isConnected = (numPlayers > i) && !players[i].isHidden;
                // Exactly one slot is marked next, the first free one; with four players none is.
                players[i].isNext = (numPlayers == i) && !players[i].isHidden;
                // Slots after the next one count as disconnected; for example with 1 player, slot
                // 0 is connected, 1 is next, and 2 and 3 are disconnected.
                players[i].isDisconnected = (numPlayers < i) && !players[i].isHidden;
                players[i].Name = (i < numPlayers) ? InputHandler.Instance.Players[i].User.Name : "CPU";
            }

            // The same list instance is assigned each time, so the ForceUpdate loop below is what
            // tells each bound line that its contents changed.
            PlayersInputState.Value = players;

            // force update of elements.
            for (int i = 0; i < 4; i++)
            {
                players[i].ForceUpdate();
            }
        }
    }
}
