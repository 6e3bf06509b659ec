using UnityEngine;

namespace Branevia.Util
{
    /// <summary>
    /// Sends whether this component is active and enabled to the GameObjectStateObservers with the
    /// same Index.
    /// </summary>
    public class GameObjectStateDispatcher : MonoBehaviour
    {
        public int Index;

        /// <summary>
        /// Moves to the player's own index range and sends the current state there.
        /// </summary>
        public void OffsetIndexForPlayer(int playerId)
        {
            Index += playerId * GameObjectStateObserver.PlayerIndexStep;
            GameObjectStateObserver.Dispatch(Index, isActiveAndEnabled);
        }

        private void OnEnable()
        {
            GameObjectStateObserver.Dispatch(Index, true);
        }

        private void OnDisable()
        {
            GameObjectStateObserver.Dispatch(Index, false);
        }
    }
}
