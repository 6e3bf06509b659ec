/*
 * Serializable pulse vibration with one curve per motor. PadVibrationData stores it under every
 * listed feedback type.
 */
using System;
using System.Collections.Generic;

namespace Branevia.HorizonChase.Input.Model
{
    [Serializable]
    public class VibrationPulseData
    {
        public List<EHapticFeedbackType> FeedbackTypes;
        public VibrationCurve SmallMotor;
        public VibrationCurve BigMotor;
    }
}
