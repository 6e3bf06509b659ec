/*
 * Serializable settings for a constant vibration. PadVibrationData stores each entry under every
 * type listed in FeedbackTypes.
 */
using System;
using System.Collections.Generic;

namespace Branevia.HorizonChase.Input.Model
{
    [Serializable]
    public class ConstantVibrationData
    {
        public List<EHapticFeedbackType> FeedbackTypes;
        public float SmallMotor;
        public float BigMotor;
        public float FadeTime;
    }
}
