/*
 * Empty ScriptableObject type in the replay namespace; it declares no members of its own.
 */
using UnityEngine;

namespace Branevia.HorizonChase.Replay {
    public class IReplayPlayer : ScriptableObject {}
}
