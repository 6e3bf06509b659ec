/*
 * Shows the split-screen border overlay that matches the player count, and shows none for a single
 * player. Borders refresh when the input handler reports a player list change and are forced on
 * enable. An unforced refresh during a race is ignored, so the borders stay fixed once a race has
 * started. Outside a race they are shown only while the CAR_SELECTION state is active.
 */
using UnityEngine;
using Branevia.HorizonChase.Data;

namespace Branevia.HorizonChase.NewUI.Component
{
    public class GameplayBordersManager : MonoBehaviour
    {
        public GameObject BordersFor2Players;
        public GameObject BordersFor3Players;
        public GameObject BordersFor4Players;

        public static GameplayBordersManager Instance;

        void Awake()
        {
            Instance = this;
        }

        void OnEnable()
        {
            InputHandler.Instance.OnPlayerListChanged += UpdateBorders;

            // Forcing applies the layout even if the object is enabled mid-race.
            UpdateBorders(true);
        }

        /// <summary>
        /// This overload never forces, so during a race it does nothing.
        /// </summary>
        public void UpdateBorders()
        {
            UpdateBorders(false);
        }

        public void UpdateBorders(bool force)
        {
            if (StaticData.IsInRace && !force)
            {
                return;
            }

            // Outside a race and away from car selection, all three overlays are hidden whatever
            // the player count.
            if (!StaticData.IsInRace && !UIStateManager.IsStateActive("CAR_SELECTION"))
            {
                BordersFor2Players.SetActive(false);
                BordersFor3Players.SetActive(false);
                BordersFor4Players.SetActive(false);
                return;
            }

            int players = StaticData.NumPlayers;
            // The single-display cheat counts as one player, which hides every overlay.
            if (RRApplication.Instance != null && RRApplication.Instance.Configuration.CheatJustOneDisplay)
            {
                players = 1;
            }

            // Only one overlay can be active; for 1 player, or any count above 4, all three end up
            // off.
            BordersFor2Players.SetActive(players == 2);
            BordersFor3Players.SetActive(players == 3);
            BordersFor4Players.SetActive(players == 4);
        }

        void OnDisable()
        {
            InputHandler.Instance.OnPlayerListChanged -= UpdateBorders;
        }
    }
}
