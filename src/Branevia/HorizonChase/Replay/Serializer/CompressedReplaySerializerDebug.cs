/*
 * Holds inspector curve fields and a static SetCurves hook that CompressedReplaySerializer calls
 * after every added sample.
 */
using UnityEngine;

namespace Branevia.HorizonChase.Replay.Serializer
{
    public class CompressedReplaySerializerDebug : MonoBehaviour
    {
        public AnimationCurve PositionCurve;
        public AnimationCurve OffsetCurve;
        
        private static CompressedReplaySerializerDebug _instance;

        public static void SetCurves(AnimationCurve positionCurve, AnimationCurve offsetCurve)
        {
        }
    }
}
