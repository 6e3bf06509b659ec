/*
 * One replay sample taken at Time, holding distance, a sideways offset and two event timestamps;
 * [Serializable] lets Unity serialize it.
 */
using System;

namespace Branevia.HorizonChase.Replay
{
    [Serializable]
    public struct ReplaySample
    {
        public float Time;
        public float Distance;
        public float XOffset;
        public EventTimeStamp AnimationState;
        public EventTimeStamp NitroAnimation;
    }
}
