/*
 * Sets a title binding from a serialized string and injects one PlayerInfo at a time from a list.
 * On Awake the first entry is injected. PreviousPlayer and NextPlayer step through the list with
 * wraparound and inject the new entry. When UpdateInRealTime is set, the current entry is
 * refreshed every frame.
 */
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using System.Collections.Generic;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Example
{
    [Injects(typeof(PlayerInfo))]
    public class ExampleViewModel : Branevia.UI.MVVM.ViewModel
    {
        public Branevia.UI.MVVM.ViewModel.PropertyBinding<string> ViewTitle;
        public string TitleToSet = "This is a Title";
        public List<PlayerInfo> Players = new List<PlayerInfo>();
        public bool UpdateInRealTime;

        private int _currentPlayer = 0;

        public ExampleViewModel() : base()
        {

        }

        protected override void Awake()
        {
            base.Awake();
            ViewTitle.Value = TitleToSet;
            UpdatePlayerInfo();
        }

        private void Update()
        {
            if (UpdateInRealTime && Players.Count > 0)
            {
                Players[_currentPlayer].ForceRefresh();
            }
        }

        private void UpdatePlayerInfo()
        {
            if (Players.Count == 0)
            {
                return;
            }
            this.InjectObject(Players[_currentPlayer]);
        }

        public void PreviousPlayer()
        {
            // Adding Count before the modulo keeps the result non-negative, because C# % keeps the
            // sign of the left operand; with 3 players, index 0 becomes (0 - 1 + 3) % 3 = 2.
            _currentPlayer = (_currentPlayer - 1 + Players.Count) % Players.Count;
            UpdatePlayerInfo();
        }

        public void NextPlayer()
        {
            // With 3 players, index 2 becomes (2 + 1) % 3 = 0, so stepping past the last player
            // returns to the first.
            _currentPlayer = (_currentPlayer + 1) % Players.Count;
            UpdatePlayerInfo();
        }
    }
}
