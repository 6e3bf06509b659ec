/*
 * Empty plain class in the replay namespace; it declares no members and derives from nothing.
 */
using UnityEngine;

namespace Branevia.HorizonChase.Replay {
    public class IReplayRecorder {}
}
