using System.Collections.Generic;
using UnityEngine;

namespace Branevia.Util
{
    /// <summary>
    /// Activates or deactivates Target as the GameObjectStateDispatcher with the same Index is
    /// enabled or disabled. The copies of a model made for each player keep apart through
    /// OffsetIndexForPlayer.
    /// </summary>
    public class GameObjectStateObserver : MonoBehaviour
    {
        /// <summary>
        /// Index distance between players' copies; the indices of one model stay below it.
        /// </summary>
        public const int PlayerIndexStep = 1000;

        private static readonly List<GameObjectStateObserver> _observers = new List<GameObjectStateObserver>();

        public int Index;
        public GameObject Target;

        public void OffsetIndexForPlayer(int playerId)
        {
            Index += playerId * PlayerIndexStep;
        }

        /// <summary>
        /// Indexed loop: observers awakened by an activation register themselves during it.
        /// </summary>
        public static void Dispatch(int index, bool active)
        {
            for (int i = 0; i < _observers.Count; i++)
            {
                if (_observers[i].Index == index && _observers[i].Target != null)
                {
                    _observers[i].Target.SetActive(active);
                }
            }
        }

        private void Awake()
        {
            _observers.Add(this);
        }

        private void OnDestroy()
        {
            _observers.Remove(this);
        }
    }
}
